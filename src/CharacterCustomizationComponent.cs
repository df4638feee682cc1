/*
 * Runs a character customization screen: the player pages through alternative images for one
 * character layer (and, when set, a second layer), pays diamonds for priced options, and confirms
 * one choice to continue the conversation. Init subscribes SetupView to FlowManager's after-hide
 * event and starts that hide. SetupView builds parallel option lists from the current dialogue
 * entry's outgoing links, loads their sprites asynchronously, and calls Show, whose animation
 * waits until the actor's layer images are loaded. Arrow buttons and swipes move the shared index
 * and run Animate, which slides the character out, swaps sprites and slides back in, while the
 * animating flag blocks further input. Confirming writes the chosen image names into the
 * ActorCustomization, spends diamonds, and plays HideAnimation, which ends by calling NextDialogue
 * with the chosen link; Hide closes the screen without a choice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Tweener;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Receives pointer down and up events to detect horizontal swipes, and is registered as an
/// IAnimateObject in FlowManager's animation queue while shown.
/// </summary>
public class CharacterCustomizationComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IAnimateObject
{
    public GameObject LayerContainer;
    public Canvas Canvas;

    public List<Image> Layers;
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

    public GameObject ShowButton;
    public CanvasGroup ChoosenInfo;
    public Image Flash;

    /// <summary>
    /// Names of UI sprites passed to ResourceManager.LoadUIElements. buttonPostfix,
    /// backgroundPayPostfix and conditionDisablePostfix select the confirm button look for a free
    /// option, an affordable paid option and an unaffordable paid option.
    /// </summary>
    private const string framePostfix = "background_customization";
    private const string buttonPostfix = "button_dark";

    private const string arrowPostfix = "arrow_01";
    private const string backgroundPostfix = "diamond_background";
    private const string backgroundPayPostfix = "buy_button_dark";
    private const string conditionDisablePostfix = "buy_button_inactive_dark";
    private const string currencyPostfix = "icon_03";

    /// <summary>
    /// True while the show, slide and hide coroutines run; the arrow, swipe, confirm and look
    /// handlers do nothing while it is set.
    /// </summary>
    private bool animating;
    /// <summary>
    /// Position of the displayed option, valid for all the parallel option lists at once.
    /// </summary>
    private int index;
    /// <summary>
    /// One-based layer number from the dialogue entry; 1, 2 and 3 map to Layers[0..2] and to
    /// imageNameForLayer1..3.
    /// </summary>
    private int layerToSet;
    /// <summary>
    /// Second layer changed together with the first; zero or less means no second layer.
    /// </summary>
    private int layerToSet2;
    /// <summary>
    /// Parallel lists: option i sits at position i in SpritesToChoose, SpritesNames, SpritesLinks,
    /// TextDescription, Titles and SpritesCost, and in SpritesToChoose2 and SpritesNames2 only when
    /// layerToSet2 &gt; 0.
    /// </summary>
    private List<Sprite> SpritesToChoose;
    private List<Sprite> SpritesToChoose2;
    private List<string> SpritesNames;
    private List<Link> SpritesLinks;
    private List<string> SpritesNames2;
    private List<string> TextDescription;
    private List<string> Titles;
    /// <summary>
    /// Diamonds to pay per option; 0 marks an option already bought.
    /// </summary>
    private List<int> SpritesCost;
    private ActorCustomization Actor;
    /// <summary>
    /// Dialogue entry whose outgoing links provide the options.
    /// </summary>
    private DialogueEntry actual;
    /// <summary>
    /// One page indicator per option; emptied by both hide paths so InitBalls can fill it from
    /// position 0 again.
    /// </summary>
    private List<BallComponent> Balls = new List<BallComponent>();
    private bool enableOption = true;

    /// <summary>
    /// Resting positions of the layer container and the cloud, captured on the first show;
    /// Vector3.zero means not yet captured.
    /// </summary>
    private Vector3 center;
    private Vector3 centerCloud;

    /// <summary>
    /// Keeps the actor whose image names are edited and defers building the view until FlowManager
    /// reports its hide has finished.
    /// </summary>
    public void Init(ActorCustomization actor)
    {
        Actor = actor;
        FlowManager.Instance.AfterHideAction += SetupView;

        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    /// Starts all sprite loads for the frame, arrows, buttons and currency icons, and for the
    /// actor's current layer images. Each layer callback assigns the sprite and activates that
    /// layer, which ShowAnimation's wait depends on.
    /// </summary>
    private void LoadAssets()
    {
        var actor = Actor;

        ResourceManager.Instance.LoadUIElements(framePostfix, s => CloudImage.sprite = s);
        ResourceManager.Instance.LoadUIElements(arrowPostfix, s => ArrowLeft.sprite = s);
        ResourceManager.Instance.LoadUIElements(arrowPostfix, s => ArrowRight.sprite = s);
        ResourceManager.Instance.LoadUIElements(buttonPostfix, s => ConfirmButton.sprite = s);
        ResourceManager.Instance.LoadUIElements(currencyPostfix, s => CurrencyImage.sprite = s);
        ResourceManager.Instance.LoadUIElements(currencyPostfix, s => CurrencyImageOnButton.sprite = s);
        ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => BackgroundImage.sprite = s);

        DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();

        // Layer 1 is always requested; layers 2 and 3 only when the actor names an image for them,
        // so an unnamed layer stays inactive.
        ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer1, 1, s =>
        {
            Layers[0].sprite = s;
            Layers[0].gameObject.SetActive(true);
        }, true);

        if (!string.IsNullOrEmpty(actor.imageNameForLayer2))
        {
            ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer2, 2, s =>
            {
                Layers[1].sprite = s;
                Layers[1].gameObject.SetActive(true);
            }, true);
        }

        if (!string.IsNullOrEmpty(actor.imageNameForLayer3))
        {
            ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, actor.imageNameForLayer3, 3, s =>
            {
                Layers[2].sprite = s;
                Layers[2].gameObject.SetActive(true);
            }, true);
        }
    }

    /// <summary>
    /// Builds the option lists for the current dialogue entry, sets the texts, indicators and
    /// button for option 0, adapts the canvas scaling to the screen shape and starts the show
    /// animation.
    /// </summary>
    private void SetupView()
    {
        // Switching the layers off before the loads start makes ShowAnimation wait for the new
        // images instead of passing on layers left active from an earlier show.
        Layers[0].gameObject.SetActive(false);
        Layers[1].gameObject.SetActive(false);
        Layers[2].gameObject.SetActive(false);

        LoadAssets();

        actual = FlowManager.Instance.currentDialogue.Value;

        ButtonText.text = actual.DialogueText;
        
        index = 0;

        // The database actor speaking this entry supplies the technical name used to load the
        // option images.
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == actual.ActorID).FirstOrDefault();

        SpritesToChoose = new List<Sprite>();
        SpritesNames = new List<string>();
        SpritesLinks = new List<Link>();

        SpritesToChoose2 = new List<Sprite>();
        SpritesNames2 = new List<string>();

        TextDescription = new List<string>();
        Titles = new List<string>();
        SpritesCost = new List<int>();

        layerToSet = actual.Layer;
        layerToSet2 = actual.LayerSecond;

        // Links whose destination entry has no image are skipped, so an option's position can
        // differ from its link's position; SpritesLinks keeps the link for each option.
        foreach (var item in actual.outgoingLinks)
        {
            var entry = FlowManager.Instance.actualConversation.Value.dialogueEntries
                .Where(x => x.id == item.destinationDialogueID)
                .FirstOrDefault();

            if (entry != null && entry.Image != null)
            {
                // Each sprite goes to its option's slot, so the lists stay aligned whatever order
                // the loads finish in.
                int slot = SpritesToChoose.Count;
                SpritesToChoose.Add(null);
                ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, entry.Image, layerToSet, s =>
                {
                    SpritesToChoose[slot] = s;
                }, true);
                SpritesNames.Add(entry.Image);
                SpritesLinks.Add(item);

                // The second layer list gets a slot only when a second layer is set, so it stays
                // empty otherwise and is read only under the same condition.
                if (layerToSet2 > 0)
                {
                    SpritesToChoose2.Add(null);
                    ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, entry.ImageSecond, layerToSet2, s =>
                    {
                        SpritesToChoose2[slot] = s;
                    }, true);
                    SpritesNames2.Add(entry.ImageSecond);
                }

                // A paid option the player already bought costs 0; any other option's Cost is
                // turned into a diamond amount through GetTierValue.
                if (entry.Cost > 0 &&
                    FlowManager.Instance.CheckCustomizationItemWasBought(entry.id, entry.Image))
                {
                    SpritesCost.Add(0);
                }
                else
                {
                    int targetIndex = 0;

                    targetIndex = ModelManager.Instance.DeltaParameters.GetTierValue(entry.Cost);

                    SpritesCost.Add(targetIndex);
                }
                TextDescription.Add(entry.DialogueText);
                Titles.Add(entry.MenuText);
            }
        }

        // Needs at least one option with an image; with none, reading position 0 here throws.
        Text.text = TextDescription[index];
        Title.text = Titles[index];

        InitBalls();

        var enable = SpritesCost[index] > 0;

        DiamondsCounter.SetActive(enable);
        PaidOptions.SetActive(enable);
        FlowManager.Instance.EnablePremiumParticles(SpritesCost[index] > 0);

        enabled = true;
        // Paid and affordable gives the pay button, paid but unaffordable gives the inactive
        // button, free gives the plain button. For example a cost of 50 with 30 diamonds selects
        // conditionDisablePostfix.
        ResourceManager.Instance.LoadUIElements(SpritesCost[index] > 0 ? ModelManager.Instance.Model.Diamonds >= SpritesCost[index] ? backgroundPayPostfix : conditionDisablePostfix : buttonPostfix, s =>
        {
            ConfirmButton.sprite = s;
        });

        DiamondsCost.text = SpritesCost[index].ToString();
        // The layer container starts transparent and ShowAnimation fades it in.
        LayerContainer.GetComponent<CanvasGroup>().alpha = 0;

        // On screens narrower than the reference shape, scaling shifts toward matching height. For
        // example a 1920 by 1080 reference gives a ratio of about 1.78; a 1440 by 1080 screen
        // gives 1.33, so the match becomes 0.75. Both hide paths set it back to 0.
        var canvasScaler = GetComponentInParent<CanvasScaler>();
        var mainRatio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
        var inputRatio = ((float)Screen.width / (float)Screen.height);

        if (inputRatio < mainRatio)
        {
            canvasScaler.matchWidthOrHeight = 0.75f;
        }

        gameObject.SetActive(true);

        Show();
    }

    /// <summary>
    /// Creates one indicator per option and lights the current one; relies on Balls being empty,
    /// since it addresses the new ones as Balls[i] from 0.
    /// </summary>
    private void InitBalls()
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
    /// Turns every indicator off and lights only the one at index.
    /// </summary>
    private void UpdateBalls()
    {
        for (int i = 0; i < SpritesNames.Count; i++)
        {
            Balls[i].TurnOff();
        }

        Balls[index].Activate();
    }

    /// <summary>
    /// Applies the displayed option: needs no running animation, the component enabled, and
    /// CanSpendDiamond to accept the option's cost, which for a free option is 0.
    /// </summary>
    public void OnOkButtonClick()
    {
        if (!animating && enabled && ModelManager.Instance.CanSpendDiamond(SpritesCost[index]))
        {
            // Layer numbers outside 1 to 3 change no image name.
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
            }

            if (layerToSet2 > 0)
            {
                switch (layerToSet2)
                {
                    case 1:
                        Actor.imageNameForLayer1 = SpritesNames2[index];
                        break;
                    case 2:
                        Actor.imageNameForLayer2 = SpritesNames2[index];
                        break;
                    case 3:
                        Actor.imageNameForLayer3 = SpritesNames2[index];
                        break;
                }
            }

            // Only paid options spend diamonds and are recorded as bought; SavePurchase stores the
            // same destination id and image name that SetupView checks, so the option is free on a
            // later visit.
            if (SpritesCost[index] > 0)
            {
                ModelManager.Instance.SpendDiamond(SpritesCost[index]);
                // Keeps the Lua variable used by the dialogue system equal to the model's diamond
                // count after spending.
                DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);

                FlowManager.Instance.SavePurchase(SpritesLinks[index].destinationDialogueID, SpritesNames[index]);
            }

            // The chosen position is passed to HideAnimation, which needs it for NextDialogue
            // after index is reset to 0.
            int tempIndex = index;
            index = 0;

            // Loads the happy variant of the layer 1 image, whose name may have just been set
            // above; HideAnimation waits until this callback activates LayerHappy.
            ResourceManager.Instance.LoadCustomImage(Actor.TechnicalName, Actor.imageNameForLayer1 + "_customhappy", 1, s =>
            {
                LayerHappy.sprite = s;
                LayerHappy.gameObject.SetActive(true);
            }, true);

            StartCoroutine(HideAnimation(tempIndex));
        }
    }

    /// <summary>
    /// Moves to the next option with wrap-around. With 3 options, index 2 becomes 3, which is out
    /// of range, so it returns to 0.
    /// </summary>
    public void OnRightButtonClick()
    {
        if (!animating)
        {
            animating = true;

            index = (index + 1);

            if (index >= SpritesToChoose.Count)
            {
                index = 0;
            }

            UpdateBalls();

            // False slides the current image out to the left, and the next one enters from the
            // right.
            StartCoroutine(Animate(false));
        }
    }

    /// <summary>
    /// Moves to the previous option with wrap-around; with 3 options, index 0 becomes -1 and wraps
    /// to 2.
    /// </summary>
    public void OnLeftButtonClick()
    {
        if (!animating)
        {
            animating = true;

            index = (index - 1);

            if (index < 0)
            {
                index = SpritesToChoose.Count - 1;
            }

            UpdateBalls();

            StartCoroutine(Animate(true));
        }
    }

    /// <summary>
    /// Two timed phases of about 0.35 s each: the character and cloud slide out by one canvas width
    /// with the option panels shrinking, the sprites and texts switch to index, then the character
    /// slides in from the opposite side while the cloud pops back at its center. The caller sets
    /// animating, and this clears it at the end.
    /// </summary>
    private IEnumerator Animate(bool right)
    {
        FlowManager.Instance.EnablePremiumParticles(false);

        // ti grows by deltaTime / 0.35, so each loop lasts about 0.35 s regardless of frame rate.
        var rateInit = 1f / 0.35f;
        float ti = 0;

        var width = (Canvas.transform as RectTransform).rect.width;

        // right = true moves the content out to the right and brings the new content in from the
        // left.
        Vector3 dest = new Vector3(right ? center.x + width : center.x - width, center.y);
        Vector3 start = new Vector3(right ? center.x - width : center.x + width, center.y);

        Vector3 destCloud = new Vector3(right ? centerCloud.x + width : centerCloud.x - width, centerCloud.y);
        Vector3 startCloud = new Vector3(right ? centerCloud.x - width : centerCloud.x + width, centerCloud.y);

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            LayerContainer.transform.localPosition = Tween.Lerp(center, dest, ti, Easing.CubicIn);
            CloudImage.transform.localPosition = Tween.Lerp(centerCloud, destCloud, ti, Easing.CubicIn);

            // The panels shrink only in the second half: at ti 0.75, t is 0.25 and the scale
            // factor 0.5, reaching zero at ti 1.
            if (ti > 0.5)
            {
                float t = ti - 0.5f;

                BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t * 2f);
                PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t * 2f);
            }

            yield return null;
        }

        // The swap happens while the character is off screen, so the change is not visible.
        Layers[layerToSet - 1].sprite = SpritesToChoose[index];

        if (layerToSet2 > 0)
        {
            Layers[layerToSet2 - 1].sprite = SpritesToChoose2[index];
        }

        enabled = true;
        ResourceManager.Instance.LoadUIElements(SpritesCost[index] > 0 ? ModelManager.Instance.Model.Diamonds >= SpritesCost[index] ? backgroundPayPostfix : conditionDisablePostfix : buttonPostfix, s =>
        {
            ConfirmButton.sprite = s;
        });

        DiamondsCounter.SetActive(SpritesCost[index] > 0);
        PaidOptions.SetActive(SpritesCost[index] > 0);

        DiamondsCost.text = SpritesCost[index].ToString();
        Text.text = TextDescription[index];
        Title.text = Titles[index];

        // The cloud jumps back to its center while its scale animates from zero, so it reappears
        // in place instead of sliding.
        ti = 0;
        CloudImage.transform.localPosition = centerCloud;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            LayerContainer.transform.localPosition = Tween.Lerp(start, center, ti, Easing.CubicOut);
            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);

            // The panels grow during the first half: at ti 0.25 the factor is 0.5. PaidOptions is
            // forced to full size afterwards.
            if (ti < 0.5)
            {
                float t = ti;

                BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t * 2f);
                PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t * 2f);
            }
            else
            {
                PaidOptions.transform.localScale = Vector3.one;
            }

            yield return null;
        }

        // Premium particles, switched off at the start, come back only for a paid option.
        FlowManager.Instance.EnablePremiumParticles(SpritesCost[index] > 0);
        animating = false;
    }

    private IEnumerator CostAnimation()
    {
        var rateInit = 5f;
        float ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            yield return null;
        }

        rateInit = 5f;
        ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            yield return null;
        }
    }

    /// <summary>
    /// Closes the screen without a choice: stops running animations and, when the object is active,
    /// plays the quick hide; coroutines cannot be started on an inactive object, so otherwise only
    /// the queue entry is removed.
    /// </summary>
    public void Hide()
    {
        StopAllCoroutines();

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(HideFast());
        }

        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }

    /// <summary>
    /// Registers with FlowManager's animation queue and plays the opening animation.
    /// </summary>
    public void Show()
    {
        FlowManager.Instance.AddAnimationToQueQue(this);

        StartCoroutine(ShowAnimation());
    }

    /// <summary>
    /// Resets the effect images and scales all controls to zero, waits until the actor's named
    /// layers are loaded, then pops them in over about 0.2 s. ti can pass 1 on the last frame;
    /// Mathf.Lerp and Vector3.Lerp clamp it.
    /// </summary>
    private IEnumerator ShowAnimation()
    {
        animating = true;

        var rateInit = 5f;
        float ti = 0;

        LayerHappy.gameObject.SetActive(false);
        Flash.color = new Color(1, 1, 1, 0f);

        ChoosenInfo.alpha = 0;

        CloudImage.transform.localScale = Vector3.zero;
        ArrowLeft.transform.localScale = Vector3.zero;
        ArrowRight.transform.localScale = Vector3.zero;
        BackgroundImage.transform.localScale = Vector3.zero;
        ConfirmButton.transform.localScale = Vector3.zero;
        PaidOptions.transform.localScale = Vector3.zero;

        bool allIsReady = false;

        while (!allIsReady)
        {
            // Waits until each layer image that the actor names is active. The load callbacks in
            // LoadAssets switch them on; a layer with no image name stays off.
            allIsReady = Layers[0].IsActive() && (Layers[1].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer2)) && (Layers[2].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer3));
            yield return null;
        }

        var canvas = LayerContainer.GetComponent<CanvasGroup>();

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            // The left arrow uses the right arrow's sprite, so its x scale ends at -1 to mirror
            // it.
            ArrowLeft.transform.localScale = Tween.Lerp(Vector3.zero, new Vector3(-1f, 1f, 1f), ti, Easing.BackOut);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            canvas.alpha = Mathf.Lerp(0f, 1f, ti);

            yield return null;
        }

        PaidOptions.transform.localScale = Vector3.one;

        // The first show records the resting positions used by Animate; later shows put the
        // objects back at them.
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

        // Publishes the currency icon's world position to FlowManager.
        FlowManager.Instance.currentDiamondCounterPosition = CurrencyImage.transform.position;

        animating = false;
    }

    /// <summary>
    /// Plays the confirmation effect and closes the screen. The parameter shadows the index field
    /// and holds the chosen option; with -1 no message is shown and the dialogue does not advance.
    /// </summary>
    private IEnumerator HideAnimation(int index = -1)
    {
        animating = true;

        var rateInit = 5f;
        float ti = 0;
        // The happy image starts transparent and fades in while the other controls shrink.
        LayerHappy.color = new Color(1, 1, 1, 0);

        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        PaidOptions.SetActive(false);

        bool allIsReady = false;

        while (!allIsReady)
        {
            // Also waits for the happy image requested in OnOkButtonClick. A layer that had no image
            // name when the screen showed stays off, also when this choice has just named it.
            allIsReady = Layers[0].IsActive() && (Layers[1].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer2) || layerToSet == 2 || layerToSet2 == 2)
                && (Layers[2].IsActive() || string.IsNullOrEmpty(Actor.imageNameForLayer3) || layerToSet == 3 || layerToSet2 == 3) && LayerHappy.IsActive();
            yield return null;
        }

        FlowManager.Instance.EnablePremiumParticles(false);
        FlowManager.Instance.EnableBurstParticles(true);

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            // The flash starts fully opaque and fades out over about 0.2 s alongside the shrinking
            // controls.
            Flash.color = new Color(1, 1, 1, Mathf.Lerp(1f, 0f, ti));

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            LayerHappy.color = new Color(1, 1, 1, Mathf.Lerp(0f, 1f, ti));

            yield return null;
        }

        Flash.color = new Color(1, 1, 1, 0f);
        LayerHappy.color = new Color(1, 1, 1, 1);

        // Clearing the list and destroying the indicator objects lets the next InitBalls start
        // again at position 0.
        Balls.Clear();

        foreach (Transform child in BallContainer.transform)
        {
            Destroy(child.gameObject);
        }

        if (index >= 0)
        {
            StartCoroutine(ShowFavMessage());
        }

        // Holds the happy image for 0.8 s before the character fades out.
        yield return new WaitForSeconds(0.8f);

        rateInit = 5f;
        ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            canvas.alpha = Mathf.Lerp(1f, 0f, ti);

            yield return null;
        }

        FlowManager.Instance.EnableBurstParticles(false);

        // Deactivating the object stops this coroutine from being resumed, but nothing below
        // yields, so the remaining steps still run in this frame; a yield added after this line
        // would stop them.
        gameObject.SetActive(false);
        LayerHappy.gameObject.SetActive(false);

        var canvasScaler = GetComponentInParent<CanvasScaler>();
        var mainRatio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
        var inputRatio = ((float)Screen.width / (float)Screen.height);

        if (inputRatio < mainRatio)
        {
            canvasScaler.matchWidthOrHeight = 0;
        }

        if (index >= 0)
        {
            // Continues the conversation along the link of the chosen option.
            FlowManager.Instance.NextDialogue(SpritesLinks[index]);
        }

        animating = false;
    }

    /// <summary>
    /// Closes the screen in about 0.2 s, shrinking the controls and fading the character together,
    /// without particles, messages or advancing the dialogue.
    /// </summary>
    private IEnumerator HideFast()
    {
        animating = true;

        var rateInit = 5f;
        float ti = 0;

        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        PaidOptions.SetActive(false);
        FlowManager.Instance.EnablePremiumParticles(false);

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            canvas.alpha = Mathf.Lerp(1f, 0f, ti);

            yield return null;
        }

        Balls.Clear();

        foreach (Transform child in BallContainer.transform)
        {
            Destroy(child.gameObject);
        }

        gameObject.SetActive(false);

        var canvasScaler = GetComponentInParent<CanvasScaler>();
        var mainRatio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
        var inputRatio = ((float)Screen.width / (float)Screen.height);

        if (inputRatio < mainRatio)
        {
            canvasScaler.matchWidthOrHeight = 0;
        }

        animating = false;
    }

    /// <summary>
    /// Fades the chosen-info group in over about 0.2 s, holds it for 0.6 s and fades it out again.
    /// </summary>
    private IEnumerator ShowFavMessage()
    {
        var canvas = ChoosenInfo;

        var rateInit = 5f;
        float ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            canvas.alpha = Mathf.Lerp(0f, 1f, ti);

            yield return null;
        }

        yield return new WaitForSeconds(0.6f);

        rateInit = 5f;
        ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            canvas.alpha = Mathf.Lerp(1f, 0f, ti);

            yield return null;
        }

        canvas.alpha = 0;
    }

    /// <summary>
    /// Shrinks the controls so only the character stays visible, then shows the button that brings
    /// them back through ShowForLook.
    /// </summary>
    private IEnumerator HideForLookAnimation()
    {
        animating = true;

        var rateInit = 5f;
        float ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            ArrowLeft.transform.localScale = Tween.Lerp(new Vector3(-1f, 1f, 1f), Vector3.zero, ti);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            yield return null;
        }

        ShowButton.SetActive(true);

        animating = false;
    }

    /// <summary>
    /// Pops the controls back in with the same easing as ShowAnimation, leaving the character and
    /// layer container untouched.
    /// </summary>
    private IEnumerator ShowForLookAnimation()
    {
        animating = true;

        var rateInit = 5f;
        float ti = 0;

        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            ArrowLeft.transform.localScale = Tween.Lerp(Vector3.zero, new Vector3(-1f, 1f, 1f), ti, Easing.BackOut);
            ArrowRight.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            yield return null;
        }

        PaidOptions.transform.localScale = Vector3.one;

        animating = false;
    }

    public void HideForLook()
    {
        if (!animating)
        {
            StartCoroutine(HideForLookAnimation());
        }
    }

    /// <summary>
    /// The return button is hidden at once so it cannot be pressed again during the pop-in.
    /// </summary>
    public void ShowForLook()
    {
        if (!animating)
        {
            ShowButton.SetActive(false);

            StartCoroutine(ShowForLookAnimation());
        }
    }

    /// <summary>
    /// Updates the displayed diamond count.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        DiamondsValue.text = diamonds.ToString();
    }

    /// <summary>
    /// Screen position where the last press began, compared on release to detect a swipe.
    /// </summary>
    private Vector3 positionDown;

    public void OnPointerDown(PointerEventData eventData)
    {
        positionDown = eventData.pointerCurrentRaycast.screenPosition;
    }

    /// <summary>
    /// A horizontal move of more than 35 pixels counts as a swipe. Moving from x 100 to x 160 gives
    /// 60, so the previous option slides in, following the finger to the right; moves of 35 pixels
    /// or less do nothing.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        Vector3 positionUp = eventData.pointerCurrentRaycast.screenPosition;

        var direction = positionUp - positionDown;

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
