/*
 * Runs a full-screen wardrobe where the player restyles an actor's outfit (layer 2) or hairstyle
 * (layer 3), sometimes paying diamonds. Init stores the actor and wardrobe, then SetupView loads
 * the actor's current layer sprites and starts ShowAnimation, which waits for those layers before
 * scaling the UI in. Three panels are swapped by SwtichCategory, always inside a ChangeCategory
 * transition: categories (1), a paged list of four option buttons (2), and a carousel (3) whose
 * index walks the parallel lists filled by SetupCustomizationOption. Confirming writes the chosen
 * image name onto the actor, spends any cost, and runs HideAnimation, which ends by calling
 * SetupView again. The shared animating flag blocks arrow, swipe, confirm and look input while a
 * gated coroutine runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Tweener;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer-down and pointer-up handlers at the end of the class turn a horizontal drag into the
/// same previous or next steps as the arrow buttons.
/// </summary>
public class WardrobeCustomizationComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IAnimateObject
{
    /// <summary>
    /// Each postfix is a key passed to ResourceManager.LoadUIElements, and the callback puts the
    /// returned sprite on one image. The gold button marks list entries with a price tier above
    /// zero. The confirm button uses the pay sprite when the player can afford a paid item, the
    /// inactive sprite when they cannot, and the dark button sprite for free items.
    /// </summary>
    const string framePostfix = "background_customization";

    const string buttonPostfix = "button_dark";
    const string buttongoldPostfix = "button_gold";
    const string arrowPostfix = "arrow_01";
    const string backgroundPostfix = "diamond_background";
    const string backgroundPayPostfix = "buy_button_dark";
    const string conditionDisablePostfix = "buy_button_inactive_dark";
    const string currencyPostfix = "icon_03";
    public GameObject LayerContainer;
    public Canvas Canvas;
    /// <summary>
    /// Layer n of the actor is drawn by Layers[n - 1], so at least three images are expected.
    /// ShowAnimation treats a layer as loaded once its image is active.
    /// </summary>
    public List<Image> Layers;
    /// <summary>
    /// Overlay that fades in over the character after a confirmed choice. OnOkButtonClick fills it
    /// from the layer-1 image name plus the "_customhappy" suffix.
    /// </summary>
    public Image LayerHappy;

    public TextMeshProUGUI Text;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI ButtonText;

    public Image CloudImage;
    public Image ArrowRight;
    public Image ArrowLeft;
    public Image ConfirmButton;
    public GameObject DiamondsCounter;
    public GameObject PaidOptions;
    public TextMeshProUGUI DiamondsValue;
    public Image CurrencyImage;
    public Image BackgroundImage;
    public Image CircleImage;
    public TextMeshProUGUI DiamondsCost;
    public Image CurrencyImageOnButton;

    public GameObject BallContainer;
    public GameObject BallPrefab;

    /// <summary>
    /// Activated when HideForLookAnimation finishes. ShowForLook deactivates it again before
    /// bringing the UI back.
    /// </summary>
    public GameObject ShowButton;

    /// <summary>
    /// Stays at alpha 0 except while ShowFavMessage fades it in and out after a confirmed choice.
    /// </summary>
    public CanvasGroup ChoosenInfo;

    public Image BigBackButton;
    public TextMeshProUGUI BigBackButtonText;
    public Image BackToStoryButton;
    public Image LayerOption1;
    public Image LayerOption2;
    public Image SmallBackButton;
    public Image NextButton;
    public Image Option1;
    public Image Option2;
    public Image Option3;
    public Image Option4;

    public TextMeshProUGUI Option1Text;
    public TextMeshProUGUI Option2Text;
    public TextMeshProUGUI Option3Text;
    public TextMeshProUGUI Option4Text;

    public TextMeshProUGUI TitleOption;
    public TextMeshProUGUI NextPageCounterText;

    /// <summary>
    /// Only one of these panels, or the carousel pair below, is active at a time. SwtichCategory
    /// chooses between them.
    /// </summary>
    public GameObject SelectCategory;
    public GameObject SelectOption;

    public GameObject CustomizationUIElements;
    public GameObject CustomizationCloudInside;

    /// <summary>
    /// Full-screen white image whose alpha is animated for flashes. Every show, hide or transition
    /// leaves it at alpha 0.
    /// </summary>
    public Image WhiteCover;

    /// <summary>
    /// True while a show, hide, carousel or category transition runs. The arrow, swipe, confirm and
    /// look handlers do nothing while it is set.
    /// </summary>
    bool animating = false;
    bool isInHair = false;
    /// <summary>
    /// Position of the carousel item on display. It indexes SpritesToChoose, SpritesNames,
    /// SpritesCost, Titles, TextDescription and Balls, which share one order.
    /// </summary>
    int index;
    /// <summary>
    /// Layer that OnOkButtonClick writes to. SelectOutfits sets it to 2 and SelectHairstyles sets
    /// it to 3, before the options that lead to the carousel are shown.
    /// </summary>
    int layerToSet;
    int layerToSet2;
    /// <summary>
    /// Zero-based page of the option list. Page p shows elements 4p to 4p+3.
    /// </summary>
    int currentPage = 0;

    /// <summary>
    /// Parallel lists, one entry per item of the chosen layer, rebuilt by SetupCustomizationOption.
    /// The sprite entries fill in as async loads return.
    /// </summary>
    List<Sprite> SpritesToChoose;
    List<string> SpritesNames;
    List<string> TextDescription;
    List<string> Titles;
    List<int> SpritesCost;
    /// <summary>
    /// One indicator per carousel item, created by InitBalls. The entry at index is the active one.
    /// </summary>
    List<BallComponent> Balls = new List<BallComponent>();
    ActorCustomization Actor;
    /// <summary>
    /// Resting local positions of the character layers and the cloud, captured once in
    /// ShowAnimation. Animate slides each element one canvas width away from these points and back.
    /// </summary>
    Vector3 center;
    Vector3 centerCloud;
    bool enableOption = true;
    WardrobeForActor wardrobe;
    /// <summary>
    /// Callbacks from the owner that switch particle effects on or off. flash runs during the
    /// confirm hide, and premium is on only while a paid item rests in the carousel.
    /// </summary>
    Action<bool> flashParticleAction;
    Action<bool> premiumParticleAction;

    /// <summary>
    /// Entry point: the callbacks and targets must be set here before any other public method runs,
    /// because they are all read without a null check. SetupView(true) gives the first show a
    /// 1.5-second delay.
    /// </summary>
    public void Init(ActorCustomization actor, WardrobeForActor wardrobeForActor, Action<bool> flash, Action<bool> premium)
    {
        flashParticleAction = flash;
        premiumParticleAction = premium;
        Actor = actor;
        wardrobe = wardrobeForActor;
        SetupView(true);
    }

    /// <summary>
    /// Requests every UI sprite and the actor's saved layer images. Each request only assigns its
    /// sprite in a callback, so nothing here waits for a load to finish.
    /// </summary>
    void LoadAssets()
    {
        var actor = Actor;

        ResourceManager.Instance.LoadUIElements(framePostfix, (Sprite s) =>
        {
            CloudImage.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(arrowPostfix, (Sprite s) =>
        {
            ArrowLeft.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(arrowPostfix, (Sprite s) =>
        {
            ArrowRight.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            ConfirmButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            BigBackButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            BackToStoryButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            LayerOption1.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            LayerOption2.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            SmallBackButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            NextButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            Option1.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            Option2.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            Option3.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (Sprite s) =>
        {
            Option4.sprite = s;
        });

        ResourceManager.Instance.LoadUIElements(currencyPostfix, (Sprite s) =>
        {
            CurrencyImage.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, (Sprite s) =>
        {
            CurrencyImageOnButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(backgroundPostfix, (Sprite s) =>
        {
            BackgroundImage.sprite = s;
        });
        // Shows the balance held now. Later changes reach the label through OnDiamondsChange.
        DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();

        // Layer 1 is always requested. Its callback activates the image, which ShowAnimation's
        // wait loop needs before the UI appears.
        ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer1, 1, (Sprite s) =>
        {
            Layers[0].sprite = s;
            Layers[0].gameObject.SetActive(true);
        });
        // Layers 2 and 3 are requested only when the actor has an image name for them.
        // ShowAnimation's wait loop skips a layer whose name is empty, so it cannot hang on one.
        if (!string.IsNullOrEmpty(actor.imageNameForLayer2))
        {
            ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer2, 2, (Sprite s) =>
            {
                Layers[1].sprite = s;
                Layers[1].gameObject.SetActive(true);
            });
        }

        if (!string.IsNullOrEmpty(actor.imageNameForLayer3))
        {
            ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer3, 3, (Sprite s) =>
            {
                Layers[2].sprite = s;
                Layers[2].gameObject.SetActive(true);
            });
        }
    }

    /// <summary>
    /// Resets the component to the category panel and starts the show. It runs from Init and again
    /// at the end of HideAnimation, so every confirmed choice reopens the wardrobe from the top.
    /// </summary>
    void SetupView(bool withdelay = false)
    {
        // The layers are hidden before LoadAssets so that ShowAnimation waits for fresh loads and
        // not for images left active by the last session.
        Layers[0].gameObject.SetActive(false);
        Layers[1].gameObject.SetActive(false);
        Layers[2].gameObject.SetActive(false);
        LoadAssets();
        index = 0;

        var actorInDatabase = FlowManager.Instance.actualDatabase.actors.Where(x => x.TechnicalName == Actor.TechnicalName).FirstOrDefault();

        // New empty lists are created here. SetupCustomizationOption later clears and refills them
        // rather than replacing them.
        SpritesToChoose = new List<Sprite>();
        SpritesNames = new List<string>();
        TextDescription = new List<string>();
        Titles = new List<string>();
        SpritesCost = new List<int>();

        SelectCategory.SetActive(true);
        SelectOption.SetActive(false);
        CustomizationCloudInside.SetActive(false);
        CustomizationUIElements.SetActive(false);

        // The character stays invisible until ShowAnimation fades this group to 1.
        LayerContainer.GetComponent<CanvasGroup>().alpha = 0f;

        // On screens narrower than the reference aspect, the scaler leans toward height matching.
        // For example, a 1080x1920 reference gives 0.5625 and a 1080x2400 screen gives 0.45, so
        // 0.75 is used. Both hide coroutines set it back to 0.
        CanvasScaler scaler = base.GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = (float)Screen.width / (float)Screen.height;
        if (inputRatio < mainRatio)
        {
            scaler.matchWidthOrHeight = 0.75f;
        }

        gameObject.SetActive(true);
        StartCoroutine(ShowAnimation(withdelay));
    }

    /// <summary>
    /// Opens the outfit list. The paging state and buttons are set up now, and the panel switch and
    /// title happen in the middle of the transition, while the UI is shrunk.
    /// </summary>
    public void SelectOutfits()
    {
        isInHair = false;
        currentPage = 0;
        layerToSet = 2;
        // Paging is needed only with more than four items.
        NextButton.gameObject.SetActive(wardrobe.Layer2Elements.Count > 4);
        // Page count is (count - 1) / 4 + 1 in integer division. For example, 9 items give 8 / 4 +
        // 1 = 3 pages, shown as "1/3".
        NextPageCounterText.text = $"{currentPage + 1}/{((wardrobe.Layer2Elements.Count - 1) / 4 + 1)}";

        FillOptionsButtons(wardrobe.Layer2Elements, 2);

        StartCoroutine(ChangeCategory(() =>
        {
            SwtichCategory(2);
            LocalizationManager.Instance.GetValueForKey("War_Key_Outfits", (string val) =>
            {
                TitleOption.text = val;
            });
        }, false));
    }

    /// <summary>
    /// Same flow as SelectOutfits, but for the hairstyle list, which is layer 3.
    /// </summary>
    public void SelectHairstyles()
    {
        isInHair = true;
        currentPage = 0;
        NextButton.gameObject.SetActive(wardrobe.Layer3Elements.Count > 4);
        NextPageCounterText.text = $"{currentPage + 1}/{((wardrobe.Layer3Elements.Count - 1) / 4 + 1)}";
        layerToSet = 3;

        FillOptionsButtons(wardrobe.Layer3Elements, 3);

        StartCoroutine(ChangeCategory(() =>
        {
            SwtichCategory(2);
            LocalizationManager.Instance.GetValueForKey("War_Key_Hairstyles", (string val) =>
            {
                TitleOption.text = val;
            });
        }, false));
    }

    /// <summary>
    /// Page changes run through ChangeCategory so that the buttons are refilled while they are
    /// scaled down.
    /// </summary>
    public void NextPage()
    {
        StartCoroutine(ChangeCategory(() =>
        {
            NextPageSetup();
        }, false));
    }

    /// <summary>
    /// Returns to the category panel. The preview sprites and layer images are left as they are.
    /// </summary>
    public void BackToCategories()
    {
        StartCoroutine(ChangeCategory(() =>
        {
            SwtichCategory(1);
        }, false));
    }

    /// <summary>
    /// Leaves the carousel for the option list. While the UI is hidden, it reloads layers 2 and 3
    /// from the actor's saved image names. This puts back what the carousel replaced on Layers
    /// without confirming anything.
    /// </summary>
    public void BackToSelectOption()
    {
        StartCoroutine(ChangeCategory(() =>
        {
            SwtichCategory(2);
            var actor = Actor;
            
            if (!string.IsNullOrEmpty(actor.imageNameForLayer2))
            {
                ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer2, 2, (Sprite s) =>
                {
                    Layers[1].sprite = s;
                    Layers[1].gameObject.SetActive(true);
                });
            }

            if (!string.IsNullOrEmpty(actor.imageNameForLayer3))
            {
                ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer3, 3, (Sprite s) =>
                {
                    Layers[2].sprite = s;
                    Layers[2].gameObject.SetActive(true);
                });
            }
        }, true));
        
        // Runs at once, not after the transition, so the premium effect stops as soon as the
        // button is pressed.
        premiumParticleAction(false);
    }

    /// <summary>
    /// HideFast(true) calls FlowManager.BackFromWardrobe after the hide finishes.
    /// </summary>
    public void BAckToStory()
    {
        StartCoroutine(HideFast(true));
    }

    #region Next Page Functions
    /// <summary>
    /// Moves to the next page, wrapping back to the first after the last one. For example, with 9
    /// items on page 1, 9 &gt; 8 gives page 2. On page 2, 9 &gt; 12 is false, so the page resets to
    /// 0.
    /// </summary>
    void NextPageSetup()
    {
        if (isInHair)
        {
            if (wardrobe.Layer3Elements.Count > (currentPage + 1) * 4)
                currentPage++;
            else
                currentPage = 0;
            NextButton.gameObject.SetActive(wardrobe.Layer3Elements.Count > 4);
            NextPageCounterText.text = $"{currentPage + 1}/{((wardrobe.Layer3Elements.Count - 1) / 4 + 1)}";
            FillOptionsButtons(wardrobe.Layer3Elements, 3);
        }
        else
        {
            if (wardrobe.Layer2Elements.Count > (currentPage + 1) * 4)
                currentPage++;
            else
                currentPage = 0;
            NextButton.gameObject.SetActive(wardrobe.Layer2Elements.Count > 4);
            NextPageCounterText.text = $"{currentPage + 1}/{((wardrobe.Layer2Elements.Count - 1) / 4 + 1)}";
            FillOptionsButtons(wardrobe.Layer2Elements, 2);
        }
    }

    /// <summary>
    /// Maps the four buttons to the four slots of currentPage. SetOptionButton hides the slots past
    /// the end of the list.
    /// </summary>
    void FillOptionsButtons(List<WardrobeItem> elements, int layer)
    {
        SetOptionButton(Option1, Option1Text, elements, layer, currentPage * 4);
        SetOptionButton(Option2, Option2Text, elements, layer, currentPage * 4 + 1);
        SetOptionButton(Option3, Option3Text, elements, layer, currentPage * 4 + 2);
        SetOptionButton(Option4, Option4Text, elements, layer, currentPage * 4 + 3);
    }

    /// <summary>
    /// Sets up one option button: its click target, its label and its frame sprite.
    /// </summary>
    void SetOptionButton(Image option, TextMeshProUGUI label, List<WardrobeItem> elements, int layer, int itemIndex)
    {
        // Hidden first, so a slot with no item at itemIndex stays hidden. This happens on the last
        // page when the count is not a multiple of 4.
        option.gameObject.SetActive(false);
        if (elements.Count > itemIndex)
        {
            var button = option.GetComponent<Button>();
            // The same buttons are reused on every page and in both categories. Clearing the
            // listeners stops one click from running the handlers left by earlier fills.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // itemIndex is captured by value for each button. The lambda selects that exact
                // item, even after the page changes.
                SetupCustomizationOption(layer, elements[itemIndex]);
            });
            // The title is put in lower case, then its first letter is raised. For example, "RED
            // DRESS" becomes "Red dress". The check protects an empty title from indexing [0].
            label.text = elements[itemIndex].Title.ToLower();
            if (!string.IsNullOrEmpty(label.text))
            {
                label.text = char.ToUpperInvariant(label.text[0]) + label.text.Remove(0, 1);
            }
            var priceTier = 0;
            // The item's raw Cost is turned into a tier by DeltaParameters. A tier above 0 gives
            // the option a gold frame.
            priceTier = ModelManager.Instance.DeltaParameters.GetTierValue(elements[itemIndex].Cost);

            ResourceManager.Instance.LoadUIElements(priceTier > 0 ? buttongoldPostfix : buttonPostfix, (Sprite s) =>
            {
                option.sprite = s;
            });
            option.gameObject.SetActive(true);
        }
    }

    #endregion

    #region Choose Option functions
    /// <summary>
    /// Builds the carousel for a whole layer, starting at the clicked item. The parameter
    /// layerToSet shadows the field of the same name, and it chooses the item list, the sprite
    /// layer and the back-button text. The field keeps the value set by SelectOutfits or
    /// SelectHairstyles.
    /// </summary>
    void SetupCustomizationOption(int layerToSet, WardrobeItem selectedItem)
    {
        premiumParticleAction(false);

        // The indicators from a previous visit are dropped. Destroy takes effect at the end of the
        // frame, so the list is cleared separately and InitBalls starts from index 0.
        Balls.Clear();
        foreach (Transform ball in BallContainer.transform)
            GameObject.Destroy(ball.gameObject);

        // Any layer value other than 2 reads the layer-3 list.
        var layerItems = layerToSet == 2 ? wardrobe.Layer2Elements : wardrobe.Layer3Elements;
        SpritesToChoose.Clear();
        SpritesNames.Clear();
        SpritesCost.Clear();
        Titles.Clear();
        TextDescription.Clear();
        int itemIndex = 0;
        foreach (WardrobeItem wardrobeItem in layerItems)
        {
            // Each sprite goes to its item's slot, so the list stays aligned with the names and prices
            // whatever order the loads finish in.
            int slot = SpritesToChoose.Count;
            SpritesToChoose.Add(null);
            ResourceManager.Instance.LoadCustomImage(Actor.TechnicalName, wardrobeItem.ImageName, layerToSet, (Sprite s) =>
            {
                SpritesToChoose[slot] = s;
            });
            SpritesNames.Add(wardrobeItem.ImageName);
            // A paid item already bought is priced 0, so choosing it again is free and shows no
            // diamond counter. Free items and unbought paid items keep their tier value.
            if (wardrobeItem.Cost > 0 && FlowManager.Instance.CheckCustomizationItemWasBought(0, wardrobeItem.ImageName))
            {
                SpritesCost.Add(0);
            }
            else
            {
                var priceTier = 0;
                priceTier = ModelManager.Instance.DeltaParameters.GetTierValue(wardrobeItem.Cost);
                SpritesCost.Add(priceTier);
            }
                
            TextDescription.Add(wardrobeItem.Description);
            Titles.Add(wardrobeItem.Title);
            // The carousel opens on the clicked item, matched by ImageName.
            if (wardrobeItem.ImageName == selectedItem.ImageName)
            {
                index = itemIndex;
            }
            itemIndex++;
        }

        Text.text = selectedItem.Description;
        Title.text = selectedItem.Title;

        // "Back" is the default, kept unless a localization callback has assigned its value by the
        // time BigBackButtonText is set.
        string backHS = "Back";
        string backOut = "Back";
        LocalizationManager.Instance.GetValueForKey("War_Key_BackToHS", (string val) =>
        {
            backHS = val;
        });
        LocalizationManager.Instance.GetValueForKey("War_Key_BackToOUT", (string val) =>
        {
            backOut = val;
        });

        BigBackButtonText.text = layerToSet == 3 ? backHS : backOut;

        // Needs index to be within the list built above, because it activates Balls[index].
        InitBalls();

        // The diamond counter and the paid panel show only when the current item has a price above
        // 0.
        DiamondsCounter.SetActive((SpritesCost[index] > 0));
        PaidOptions.SetActive((SpritesCost[index] > 0));

        // This sets the MonoBehaviour's enabled flag. A paid item the player cannot afford gets the
        // inactive buy button.
        enabled = true;
        // Confirm sprite by price and balance. For example, a cost of 30 with 20 diamonds gives
        // the inactive sprite, and 30 with 50 gives the pay sprite. A cost of 0 gives the plain
        // button.
        ResourceManager.Instance.LoadUIElements(
            SpritesCost[index] > 0 ? ModelManager.Instance.Model.Diamonds >= SpritesCost[index] ? backgroundPayPostfix
                : conditionDisablePostfix : buttonPostfix,
            (Sprite s) => { ConfirmButton.sprite = s; });
        DiamondsCost.text = SpritesCost[index].ToString();
        
        premiumParticleAction(SpritesCost[index] > 0);
        
        // The carousel panel appears under a white-cover transition. The clicked item's image is
        // loaded onto its layer while the screen is covered.
        StartCoroutine(ChangeCategory(() =>
        {
            SwtichCategory(3);
            ResourceManager.Instance.LoadCustomImage(Actor.TechnicalName, selectedItem.ImageName, layerToSet, (Sprite s) =>
            {
                Layers[layerToSet - 1].sprite = s;
                Layers[layerToSet - 1].gameObject.SetActive(true);
            });
        }, true));
    }

    /// <summary>
    /// 1 shows the categories, 2 the option list, and 3 the carousel cloud with its UI. Any other
    /// value hides all of them.
    /// </summary>
    void SwtichCategory(int categoryNum)
    {
        SelectCategory.SetActive(categoryNum == 1);
        SelectOption.SetActive(categoryNum == 2);
        CustomizationCloudInside.SetActive(categoryNum == 3);
        CustomizationUIElements.SetActive(categoryNum == 3);
    }
    
    /// <summary>
    /// Adds one indicator per item, all off, then lights the one at index. It adds to Balls without
    /// clearing it, so the caller must clear it first.
    /// </summary>
    void InitBalls()
    {
        for (int i = 0; i < SpritesNames.Count; i++)
        {
            Balls.Add(Instantiate(BallPrefab, BallContainer.transform).GetComponent<BallComponent>());
            Balls[i].Create();
            Balls[i].TurnOff();
        }
        Balls[index].Activate();
    }

    /// <summary>
    /// Turns every indicator off, then lights the one for the new index.
    /// </summary>
    void UpdateBalls()
    {
        for (int i = 0; i < SpritesNames.Count; i++)
        {
            Balls[i].TurnOff();
        }
        Balls[index].Activate();
    }

    /// <summary>
    /// Applies the carousel item, but only when no animation is running and ModelManager allows
    /// spending its price. The tier value in SpritesCost is both what is checked and what is spent.
    /// </summary>
    public void OnOkButtonClick()
    {
        if (!animating && enabled && ModelManager.Instance.CanSpendDiamond(SpritesCost[index]))
        {
            // The field, not SetupCustomizationOption's parameter, chooses which actor image name
            // changes. Any other value changes no name.
            switch (layerToSet)
            {
                case 1:
                    Actor.imageNameForLayer1 = SpritesNames[index];
                    break;
                case 2:
                    Actor.imageNameForLayer2 = SpritesNames[index];
                    break;
                case 3:
                    Actor.imageNameForLayer3 = SpritesNames[index];
                    break;
                default:
                    break;
            }
            // Only paid items spend diamonds. The new balance is copied into the Dialogue System's
            // Lua variable "GlobalData.Diamonds", and the purchase is recorded so that
            // SetupCustomizationOption prices the item at 0 from then on.
            if (SpritesCost[index] > 0)
            {
                ModelManager.Instance.SpendDiamond(SpritesCost[index]);
                PixelCrushers.DialogueSystem.DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);
                FlowManager.Instance.SavePurchase(0, SpritesNames[index]);
            }
            
            premiumParticleAction(false);
            
            // The chosen index is kept for HideAnimation, where a value of 0 or more starts the
            // favourite message. index itself goes back to 0 for the next session.
            int tempIndex = index;
            index = 0;
                        
            // The happy image name comes from the layer-1 name plus "_customhappy". HideAnimation
            // fades it in.
            ResourceManager.Instance.LoadCustomImage(Actor.TechnicalName, Actor.imageNameForLayer1 + "_customhappy", 1, (Sprite s) =>
            {
                LayerHappy.sprite = s;
                LayerHappy.gameObject.SetActive(true);
            });

            StartCoroutine(HideAnimation(tempIndex));
        }
    }

    /// <summary>
    /// Next item, wrapping from the last to index 0. Animate(false) slides the current look off to
    /// the left.
    /// </summary>
    public void OnRightButtonClick()
    {
        if (!animating)
        {
            animating = true;
            index++;
            if (index >= SpritesToChoose.Count)
                index = 0;
            UpdateBalls();
            StartCoroutine(Animate(false));
        }
    }

    /// <summary>
    /// Previous item, wrapping from 0 to the last index. Animate(true) slides the current look off
    /// to the right.
    /// </summary>
    public void OnLeftButtonClick()
    {
        if (!animating)
        {
            animating = true;
            index--;
            if (index < 0)
                index = SpritesToChoose.Count - 1;
            UpdateBalls();
            StartCoroutine(Animate(true));
        }
    }

    /// <summary>
    /// Two-phase carousel swap. The layers and cloud slide out one canvas width, the sprite and
    /// price UI change, then the layers slide back in from the other side while the cloud grows
    /// back. The caller sets animating, and this clears it at the end.
    /// </summary>
    IEnumerator Animate(bool right)
    {
        premiumParticleAction(false);
        
        // ti grows by deltaTime times this rate, so each phase takes about 1 / 2.857, or 0.35
        // seconds.
        float rateInit = 2.8571428571428571428571428571429f;
        float ti = 0;
        float width = (Canvas.transform as RectTransform).rect.width;
        // With right set, the old look leaves toward +width and the new one enters from -width, so
        // both move the same way across the screen.
        var dest = new Vector3(right ? center.x + width : center.x - width, center.y);
        var start = new Vector3(right ? center.x - width : center.x + width, center.y);
        var destCloud = new Vector3(right ? centerCloud.x + width : centerCloud.x - width, centerCloud.y);
        var startCloud = new Vector3(right ? centerCloud.x - width : centerCloud.x + width, centerCloud.y);
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            LayerContainer.transform.localPosition = Tween.Lerp(center, dest, ti, Easing.CubicIn);
            CloudImage.transform.localPosition = Tween.Lerp(centerCloud, destCloud, ti, Easing.CubicIn);
            // The background and paid panel shrink only in the second half of the exit. The value
            // ti2 * 2 maps ti from 0.5 to 1 onto 0 to 1.
            if (ti > 0.5)
            {
                float ti2 = ti - 0.5f;
                BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti2 * 2);
                PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti2 * 2);
            }
            yield return null;
        }
        // The sprite is swapped only after the outgoing slide, so the new look never shows while
        // the old one is still moving off-screen. SpritesToChoose is filled by async load
        // callbacks, so an item whose load has not returned yet has no sprite.
        Layers[layerToSet - 1].sprite = SpritesToChoose[index];
        // Sets the MonoBehaviour's enabled flag, which OnOkButtonClick requires.
        enabled = true;

        // Same sprite choice as in SetupCustomizationOption, made again for the new item.
        ResourceManager.Instance.LoadUIElements(
            SpritesCost[index] > 0 ? ModelManager.Instance.Model.Diamonds >= SpritesCost[index] ? backgroundPayPostfix
                : conditionDisablePostfix : buttonPostfix,
            (Sprite s) => { ConfirmButton.sprite = s; });
        DiamondsCounter.SetActive((SpritesCost[index] > 0));
        PaidOptions.SetActive((SpritesCost[index] > 0));
        DiamondsCost.text = SpritesCost[index].ToString();
        Text.text = TextDescription[index];
        Title.text = Titles[index];

        ti = 0;
        // The cloud is put back at its rest point at once. In this phase it only grows from scale
        // zero.
        CloudImage.transform.localPosition = centerCloud;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            LayerContainer.transform.localPosition = Tween.Lerp(start, center, ti, Easing.CubicOut);
            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            // The background and paid panel grow back during the first half of the entry, the
            // reverse of the exit.
            if (ti < 0.5)
            {
                float ti2 = ti;
                BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti2 * 2);
                PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti2 * 2);
            }
            yield return null;
        }

        // The premium effect comes back only if the new item is paid and not yet bought.
        premiumParticleAction(SpritesCost[index] > 0);
        
        animating = false;
    }
    
    /// <summary>
    /// Runs two back-to-back timers of about 0.2 seconds each, without changing any field or
    /// visual.
    /// </summary>
    IEnumerator CostAnimation()
    {
        float rateInit = 5f;
        float ti = 0;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            yield return null;
        }

        rateInit = 5f;
        ti = 0;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            yield return null;
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, so any running animation ends where it is. The fast
    /// hide is started only if the object is active, because Unity cannot start a coroutine on an
    /// inactive GameObject.
    /// </summary>
    public void Hide()
    {
        StopAllCoroutines();
        if (gameObject.activeInHierarchy)
            StartCoroutine(HideFast());
    }

    public void Show()
    {
        StartCoroutine(ShowAnimation());
    }
    
    /// <summary>
    /// Pops the wardrobe UI in over about 0.2 seconds, after an optional 1.5-second delay and after
    /// the actor's layers are active. It sets every animated element to scale zero first, so
    /// elements left half-scaled by an interrupted coroutine still start from nothing.
    /// </summary>
    IEnumerator ShowAnimation(bool delayed = false)
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        // The white cover, the happy overlay and the favourite message are reset here because
        // HideAnimation leaves them visible or unfinished.
        WhiteCover.color = new Color(1, 1, 1, 0);
        LayerHappy.gameObject.SetActive(false);

        ChoosenInfo.alpha = 0f;
        CloudImage.transform.localScale = Vector3.zero;
        ArrowLeft.transform.localScale = Vector3.zero;
        ArrowRight.transform.localScale = Vector3.zero;
        BackgroundImage.transform.localScale = Vector3.zero;
        ConfirmButton.transform.localScale = Vector3.zero;
        PaidOptions.transform.localScale = Vector3.zero;
        BackToStoryButton.transform.localScale = Vector3.zero;
        LayerOption1.transform.localScale = Vector3.zero;
        LayerOption2.transform.localScale = Vector3.zero;
        BigBackButton.transform.localScale = Vector3.zero;
        SmallBackButton.transform.localScale = Vector3.zero;
        NextButton.transform.localScale = Vector3.zero;
        Option1.transform.localScale = Vector3.zero;
        Option2.transform.localScale = Vector3.zero;
        Option3.transform.localScale = Vector3.zero;
        Option4.transform.localScale = Vector3.zero;
        
        if (delayed)
            yield return new WaitForSeconds(1.5f);

        //Wait for Layers to load
        bool allIsReady = false;

        // This waits until each layer that the actor has an image for is active. A layer-2 or
        // layer-3 layer with no image name is never reactivated, so it is not waited for.
        while (!allIsReady)
        {
            allIsReady = Layers[0].IsActive() && (Layers[1].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer2)) && (Layers[2].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer3));
            yield return null;
        }

        // The character group fades in together with the pop, starting from the 0 set in
        // SetupView.
        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            // The left arrow uses a mirrored scale of -1 on x, so it reuses the right-arrow sprite
            // turned to face left.
            ArrowLeft.transform.localScale = Tween.Lerp(Vector3.zero, new Vector3(-1f, 1f, 1f), ti, Easing.BackOut);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            canvas.alpha = Mathf.Lerp(0, 1, ti);
            yield return null;
        }

        // The final values are set exactly after the loop, because the last frame usually pushes
        // ti past 1.
        CloudImage.transform.localScale = Vector3.one;
        ArrowLeft.transform.localScale = new Vector3(-1f, 1f, 1f);
        ArrowRight.transform.localScale = Vector3.one;
        BackgroundImage.transform.localScale = Vector3.one;
        ConfirmButton.transform.localScale = Vector3.one;
        PaidOptions.transform.localScale = Vector3.one;
        BackToStoryButton.transform.localScale = Vector3.one;
        LayerOption1.transform.localScale = Vector3.one;
        LayerOption2.transform.localScale = Vector3.one;
        BigBackButton.transform.localScale = Vector3.one;
        SmallBackButton.transform.localScale = Vector3.one;
        NextButton.transform.localScale = Vector3.one;
        Option1.transform.localScale = Vector3.one;
        Option2.transform.localScale = Vector3.one;
        Option3.transform.localScale = Vector3.one;
        Option4.transform.localScale = Vector3.one;

        // Vector3.zero marks a rest position that has not been captured yet. The first show
        // records the layout position, and later shows put the elements back at it after an
        // Animate was interrupted.
        if (center == Vector3.zero)
        {
            center = LayerContainer.transform.localPosition;
        }
        else
        {
            LayerContainer.transform.localPosition = center;
        }
        if (centerCloud == Vector3.zero)
        {
            centerCloud = CloudImage.transform.localPosition;
        }
        else
        {
            CloudImage.transform.localPosition = centerCloud;
        }
        animating = false;

        // Gives FlowManager the currency icon's world position once the UI has reached its final
        // size.
        FlowManager.Instance.currentDiamondCounterPosition = CurrencyImage.transform.position;
    }

    /// <summary>
    /// Hide after a confirmed choice. A white flash fades out while the UI shrinks and the happy
    /// overlay fades in. After a 0.8-second hold the character fades out, and the component resets
    /// itself through SetupView. An index of 0 or more also starts the favourite message.
    /// </summary>
    IEnumerator HideAnimation(int index = -1)
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        var canvas = LayerContainer.GetComponent<CanvasGroup>();

        // The paid panel is switched off at once, so its price does not stay on screen during the
        // flash.
        PaidOptions.SetActive(false);
        LayerHappy.color = new Color(1, 1, 1, 0);
        
        premiumParticleAction(false);
        flashParticleAction(true);
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            // The cover starts near full white on the first frame and fades to clear over about
            // 0.2 seconds. This is what makes the flash.
            WhiteCover.color = new Color(1, 1, 1, Mathf.Lerp(1, 0, ti));
            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            
            LayerHappy.color = new Color(1, 1, 1, Mathf.Lerp(0, 1, ti));
            yield return null;
        }

        WhiteCover.color = new Color(1, 1, 1, 0);
        LayerHappy.color = new Color(1, 1, 1, 1);

        Balls.Clear();
        foreach (Transform ball in BallContainer.transform)
            GameObject.Destroy(ball.gameObject);

        // Runs alongside this coroutine. It fades ChoosenInfo in, holds it for 0.6 seconds and
        // fades it out.
        if (index >= 0)
            StartCoroutine(ShowFavMessage());

        yield return new WaitForSeconds(0.8f);

        rateInit = 5f;
        ti = 0;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            canvas.alpha = Mathf.Lerp(1, 0, ti);
            yield return null;
        }

        flashParticleAction(false);

        // Deactivating the object stops coroutines on this component. The rest of this step still
        // runs, because a coroutine keeps going until its next yield.
        gameObject.SetActive(false);
        LayerHappy.gameObject.SetActive(false);
        // Undoes the 0.75 height match that SetupView set for narrow screens.
        CanvasScaler scaler = base.GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = (float)Screen.width / (float)Screen.height;
        if (inputRatio < mainRatio)
        {
            scaler.matchWidthOrHeight = 0f;
        }
        animating = false;

        // Reactivates the object and starts a fresh ShowAnimation with no delay. The wardrobe
        // reopens on the category panel with the actor's updated images.
        SetupView(false);
    }

    /// <summary>
    /// Shrinks the UI and fades out the character together over about 0.2 seconds, with no flash or
    /// hold. With backToStory set, it hands control back to FlowManager after the object is
    /// deactivated.
    /// </summary>
    IEnumerator HideFast(bool backToStory = false)
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        var canvas = LayerContainer.GetComponent<CanvasGroup>();

        PaidOptions.SetActive(false);

        premiumParticleAction(false);
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            canvas.alpha = Mathf.Lerp(1, 0, ti);
            yield return null;
        }

        // The indicators are removed so that the next carousel visit starts with an empty
        // container.
        Balls.Clear();
        foreach (Transform ball in BallContainer.transform)
            GameObject.Destroy(ball.gameObject);

        gameObject.SetActive(false);
        CanvasScaler scaler = base.GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = (float)Screen.width / (float)Screen.height;
        if (inputRatio < mainRatio)
        {
            scaler.matchWidthOrHeight = 0f;
        }
        animating = false;

        // This runs after SetActive(false), in the same step, before the coroutine ends.
        if (backToStory)
            FlowManager.Instance.BackFromWardrobe();
    }

    /// <summary>
    /// The message fades in over about 0.2 seconds, holds for 0.6 seconds and fades out over about
    /// 0.2 seconds. Alpha ends at exactly 0 because the last frame can push ti past 1.
    /// </summary>
    IEnumerator ShowFavMessage()
    {
        var canvas = ChoosenInfo;
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            canvas.alpha = Mathf.Lerp(0, 1, ti);
            yield return null;
        }
        yield return new WaitForSeconds(0.6f);

        rateInit = 5f;
        ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            canvas.alpha = Mathf.Lerp(1, 0, ti);
            yield return null;
        }
        canvas.alpha = 0;
    }

    /// <summary>
    /// Shared panel transition. The controls shrink over about 0.2 seconds, actionAfterHide runs
    /// while they are at scale zero, then they grow back. The white cover, when used, fades in and
    /// out at the same time, hiding layer swaps made in the action. The cloud is not scaled here.
    /// This sets animating itself and does not check it on entry.
    /// </summary>
    IEnumerator ChangeCategory(Action actionAfterHide, bool withWhiteCover)
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            if (withWhiteCover)
                WhiteCover.color = new Color(1, 1, 1, Mathf.Lerp(0, 1, ti));

            yield return null;
        }

        // Panel switches, button refills and layer loads done here happen while the controls are
        // invisible.
        actionAfterHide();

        rateInit = 5f;
        ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            ArrowLeft.transform.localScale = Tween.Lerp(Vector3.zero, new Vector3(-1f, 1f, 1f), ti, Easing.BackOut);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            if (withWhiteCover)
                WhiteCover.color = new Color(1, 1, 1, Mathf.Lerp(1, 0, ti));

            yield return null;
        }

        // The cover is forced clear even when withWhiteCover is false.
        WhiteCover.color = new Color(1, 1, 1, 0);
        animating = false;
    }
    #endregion

    /// <summary>
    /// Shrinks the cloud and every control so the character can be seen alone, then shows
    /// ShowButton so the player can bring the UI back.
    /// </summary>
    IEnumerator HideForLookAnimation()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            yield return null;
        }

        ShowButton.SetActive(true);
        animating = false;
    }

    /// <summary>
    /// Reverse of HideForLookAnimation. It pops the cloud and arrows back with a BackOut ease and
    /// scales the other controls linearly.
    /// </summary>
    IEnumerator ShowForLookAnimation()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            ArrowLeft.transform.localScale = Tween.Lerp(Vector3.zero, new Vector3(-1f, 1f, 1f), ti, Easing.BackOut);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            BackToStoryButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            LayerOption2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            BigBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            SmallBackButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            NextButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option3.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            Option4.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            yield return null;
        }
        animating = false;
    }

    /// <summary>
    /// Ignored while another gated animation runs, so the hide cannot fight a transition that is
    /// scaling the same elements.
    /// </summary>
    public void HideForLook()
    {
        if (!animating)
            StartCoroutine(HideForLookAnimation());
    }

    public void ShowForLook()
    {
        if (!animating)
        {
            ShowButton.SetActive(false);
            StartCoroutine(ShowForLookAnimation());
        }
    }

    /// <summary>
    /// Updates only the label. The confirm sprite chosen earlier for affordability stays as it is
    /// until the next carousel change.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        DiamondsValue.text = diamonds.ToString();
    }

    /// <summary>
    /// Screen position where the current press began, stored by OnPointerDown and read by
    /// OnPointerUp.
    /// </summary>
    Vector3 positionDown;

    public void OnPointerDown(PointerEventData eventData)
    {
        positionDown = eventData.pointerCurrentRaycast.screenPosition;
    }

    /// <summary>
    /// Horizontal drag only: the vertical part is ignored. A drag of more than 35 screen units to
    /// the right goes to the previous item, and one to the left goes to the next item. For example,
    /// pressing at x 100 and releasing at x 150 gives 50, which steps back.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        Vector3 positionUp = eventData.pointerCurrentRaycast.screenPosition;
        Vector3 direction = (positionUp - positionDown);
        if (direction.x > 35f)
        {
            OnLeftButtonClick();
        }
        else if (direction.x < -35f)
        {
            OnRightButtonClick();
        }
    }
}
