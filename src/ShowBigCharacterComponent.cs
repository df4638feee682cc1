/*
 * Shows a large character portrait with the current dialogue line and one or two reply buttons,
 * charging diamonds for paid replies. Each Init stores the actor, subscribes SetupView to
 * FlowManager's AfterHideAction and starts the hide of the previous screen. SetupView then reads
 * the current dialogue entry, loads sprites, prices the replies from the entry's outgoing links
 * and calls Show. Show joins FlowManager's animation queue and runs ShowAnimation, which waits for
 * the portrait layers before scaling the panels in. A reply click spends diamonds if needed, then
 * HideAnimation scales everything out and passes the chosen link to NextDialogue, while the shared
 * animating flag blocks clicks during any coroutine.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using Tweener;
using TMPro;

public class ShowBigCharacterComponent : MonoBehaviour, IAnimateObject
{
    /// <summary>
    /// Sprite names passed to ResourceManager.LoadUIElements; currencyPostfix is loaded three
    /// times, once for each currency image.
    /// </summary>
    private const string framePostfix = "background_customization";
    private const string buttonPostfix = "button_dark";
    private const string arrowPostfix = "arrow_01";
    private const string backgroundPostfix = "diamond_background";
    private const string backgroundPayPostfix = "buy_button_dark";
    private const string conditionDisablePostfix = "buy_button_inactive_dark";
    private const string currencyPostfix = "icon_03";

    public GameObject LayerContainer;
    public Canvas Canvas;
    public List<Image> Layers;
    public TextMeshProUGUI Text;
    public TextMeshProUGUI ButtonText;
    public TextMeshProUGUI ButtonText2;
    public GameObject Button2;
    public Image CloudImage;
    public Image ConfirmButton;
    public Image ConfirmButton2;
    public GameObject DiamondsCounter;
    public GameObject PaidOptions1;
    public GameObject PaidOptions2;
    public TextMeshProUGUI DiamondsValue;
    public Image CurrencyImage;
    public Image BackgroundImage;
    public TextMeshProUGUI DiamondsCost1;
    public TextMeshProUGUI DiamondsCost2;
    public Image CurrencyImageOnButton1;
    public Image CurrencyImageOnButton2;
    public GameObject ShowButton;
    public Image Flash;
    /// <summary>
    /// Set by Init; when true the hide fades the Flash overlay from opaque to clear and drops the
    /// layer container's alpha to 0 at once instead of fading it.
    /// </summary>
    private bool showFlash;
    private List<BallComponent> Balls = new List<BallComponent>();
    private bool enableOption = true;
    private bool animating;
    /// <summary>
    /// Reset to 0 in SetupView and read only as the link index when the first reply's purchase is
    /// saved.
    /// </summary>
    private int index;
    /// <summary>
    /// Each Init sets one of Actor and ActorDialog and clears the other; LoadAssets and
    /// ShowAnimation branch on whether Actor is null.
    /// </summary>
    private ActorCustomization Actor;
    private Actor ActorDialog;
    /// <summary>
    /// Entry being shown, set at the start of SetupView; its outgoing links become the reply
    /// buttons and LoadAssets reads its Humor.
    /// </summary>
    private DialogueEntry actual;
    /// <summary>
    /// Captured after the first show and restored on later ones; a zero value counts as not yet
    /// captured.
    /// </summary>
    private Vector3 center;
    private Vector3 centerCloud;
    /// <summary>
    /// Diamond price of each reply after the tier lookup, or 0 when free or already bought; the
    /// click handlers check and spend these.
    /// </summary>
    private int cost1;
    private int cost2;
    /// <summary>
    /// Copied from the entry in SetupView and passed to EnablePremiumParticles once the show
    /// animation ends.
    /// </summary>
    private bool premiumParticle;

    /// <summary>
    /// SetupView runs only as FlowManager's after-hide callback, so the view is built once the
    /// current screen has hidden.
    /// </summary>
    public void Init(ActorCustomization actor, bool showFlash)
    {
        Actor = actor;
        ActorDialog = null;
        this.showFlash = showFlash;
        FlowManager.Instance.AfterHideAction += SetupView;
        FlowManager.Instance.RunHideAnimation(true);
    }

    public void Init(Actor actor, bool showFlash)
    {
        ActorDialog = actor;
        Actor = null;
        this.showFlash = showFlash;
        FlowManager.Instance.AfterHideAction += SetupView;
        FlowManager.Instance.RunHideAnimation(true);
    }

    /// <summary>
    /// Sprites arrive through callbacks; each portrait callback activates its layer, and
    /// ShowAnimation polls those active states to know when loading is done.
    /// </summary>
    private void LoadAssets()
    {
        var actorBase = Actor;
        ResourceManager.Instance.LoadUIElements(framePostfix, (s) =>
        {
            CloudImage.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, (s) =>
        {
            CurrencyImage.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, (s) =>
        {
            CurrencyImageOnButton1.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, (s) =>
        {
            CurrencyImageOnButton2.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(backgroundPostfix, (s) =>
        {
            BackgroundImage.sprite = s;
        });
        DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();

        if (actorBase != null)
        {
            // Happy humour picks the layer-1 image with "_customhappy" appended, so a name such as
            // "hero" loads "hero_customhappy".
            if (actual.Humor == Humor.Happy)
            {
                ResourceManager.Instance.LoadCustomImage(actorBase.TechnicalName, actorBase.imageNameForLayer1 + "_customhappy", 1, (s) =>
                {
                    Layers[0].sprite = s;
                    Layers[0].gameObject.SetActive(true);
                }, true);
            }
            else
            {
                ResourceManager.Instance.LoadCustomImage(actorBase.TechnicalName, actorBase.imageNameForLayer1, 1, (s) =>
                {
                    Layers[0].sprite = s;
                    Layers[0].gameObject.SetActive(true);
                }, true);
            }

            // Layers 2 and 3 are optional; with an empty name the layer stays hidden from
            // SetupView and ShowAnimation does not wait for it.
            if (!string.IsNullOrEmpty(actorBase.imageNameForLayer2))
            {
                ResourceManager.Instance.LoadCustomImage(actorBase.TechnicalName, actorBase.imageNameForLayer2, 2, (s) =>
                {
                    Layers[1].sprite = s;
                    Layers[1].gameObject.SetActive(true);
                }, true);
            }
            if (!string.IsNullOrEmpty(actorBase.imageNameForLayer3))
            {
                ResourceManager.Instance.LoadCustomImage(actorBase.TechnicalName, actorBase.imageNameForLayer3, 3, (s) =>
                {
                    Layers[2].sprite = s;
                    Layers[2].gameObject.SetActive(true);
                }, true);
            }
        }
        else
        {
            // A dialogue actor has one big image, so only layer 0 is loaded and the other two are
            // switched off.
            ResourceManager.Instance.LoadDialogImage(ActorDialog.TechnicalName, ActorDialog.GetSpriteNameForBigImage(), (s) =>
            {
                Layers[0].sprite = s;
                Layers[0].gameObject.SetActive(true);
            });
            Layers[1].gameObject.SetActive(false);
            Layers[2].gameObject.SetActive(false);
        }
    }

    private void SetupView()
    {
        actual = FlowManager.Instance.currentDialogue.Value;
        // Hiding all layers before loading makes ShowAnimation wait for this actor's sprites
        // rather than see layers left active by a previous one.
        Layers[0].gameObject.SetActive(false);
        Layers[1].gameObject.SetActive(false);
        Layers[2].gameObject.SetActive(false);
        LoadAssets();
        premiumParticle = actual.ShowApproveParticle;
        Text.text = actual.DialogueText;

        index = 0;

        // The container starts invisible; ShowAnimation fades its alpha up to 1.
        LayerContainer.GetComponent<CanvasGroup>().alpha = 0;

        var scaler = GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = ((float)Screen.width) / ((float)Screen.height);
        // With a 1080x1920 reference (0.5625) a 1080x2400 screen gives 0.45, which is narrower, so
        // matching shifts to 0.75 toward height; both hide coroutines set it back to 0.
        if (inputRatio < mainRatio)
        {
            scaler.matchWidthOrHeight = 0.75f;
        }

        Button2.SetActive(false);
        // The first link's destination is looked up by id in the current conversation; the entry
        // must exist because its Cost, id and MenuText are read right after.
        var responseDialog = FlowManager.Instance.actualConversation.Value.dialogueEntries.Where(x => x.id == actual.outgoingLinks[0].destinationDialogueID).FirstOrDefault();
        // The entry's Cost is a tier that DeltaParameters turns into a diamond amount.
        cost1 = ModelManager.Instance.DeltaParameters.GetTierValue(responseDialog.Cost);

        // A reply bought before is free: its price shows 0, the plain button sprite is used and
        // the paid panel is hidden.
        if (FlowManager.Instance.CheckPurchaseWasBought(responseDialog.id))
        {
            cost1 = 0;
        }
        DiamondsCost1.text = cost1.ToString();
        ResourceManager.Instance.LoadUIElements(cost1 > 0 ? backgroundPayPostfix : buttonPostfix, (s) =>
        {
            ConfirmButton.sprite = s;
        });
        PaidOptions1.SetActive(cost1 > 0);
        // The counter shows when either reply costs something; the second-reply branch can only
        // switch it on, never off.
        DiamondsCounter.SetActive(cost1 > 0);

        ButtonText.text = responseDialog.MenuText;
        // A second button appears only when the entry has more than one link; links beyond the
        // second are not shown.
        if (actual.outgoingLinks.Count > 1)
        {
            responseDialog = FlowManager.Instance.actualConversation.Value.dialogueEntries.Where(x => x.id == actual.outgoingLinks[1].destinationDialogueID).FirstOrDefault();
            ButtonText2.text = responseDialog.MenuText;

            cost2 = ModelManager.Instance.DeltaParameters.GetTierValue(responseDialog.Cost);
            if (FlowManager.Instance.CheckPurchaseWasBought(responseDialog.id))
            {
                cost2 = 0;
            }
            DiamondsCost2.text = cost2.ToString();
            PaidOptions2.SetActive(cost2 > 0);
            if (cost2 > 0)
            {
                DiamondsCounter.SetActive(true);
            }
            ResourceManager.Instance.LoadUIElements(cost2 > 0 ? backgroundPayPostfix : buttonPostfix, (s) =>
            {
                ConfirmButton2.sprite = s;
            });
            Button2.SetActive(true);
        }

        gameObject.SetActive(true);
        Show();
    }

    public void FirstOptionClikc()
    {
        // CanSpendDiamond is checked even for a free reply, so a cost of 0 has to pass it. A tap
        // while the screen is still animating, such as a second tap during the hide, does nothing.
        if (animating || !ModelManager.Instance.CanSpendDiamond(cost1))
        {
            return;
        }

        // The spent balance is written to the Lua variable GlobalData.Diamonds so dialogue
        // conditions read the new value, and the purchase is saved by destination id so the reply
        // is free next time.
        if (cost1 > 0)
        {
            ModelManager.Instance.SpendDiamond(cost1);
            DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);
            FlowManager.Instance.SavePurchase(actual.outgoingLinks[index].destinationDialogueID, string.Empty);
        }

        // The conversation moves on through this link only after HideAnimation finishes.
        StartCoroutine(HideAnimation(actual.outgoingLinks[0]));
    }

    public void SecondOptionClikc()
    {
        if (animating || !ModelManager.Instance.CanSpendDiamond(cost2))
        {
            return;
        }

        if (cost2 > 0)
        {
            ModelManager.Instance.SpendDiamond(cost2);
            DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);
            FlowManager.Instance.SavePurchase(actual.outgoingLinks[1].destinationDialogueID, string.Empty);
        }

        StartCoroutine(HideAnimation(actual.outgoingLinks[1]));
    }

    /// <summary>
    /// Stops every coroutine on this component, including a running show or reply hide, then scales
    /// out quickly if visible; unlike a reply click this does not advance the dialogue.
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
    /// Must follow SetupView, since ShowAnimation relies on the layers and costs it prepared.
    /// </summary>
    public void Show()
    {
        FlowManager.Instance.AddAnimationToQueQue(this);
        StartCoroutine(ShowAnimation());
    }

    private IEnumerator ShowAnimation()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        Flash.color = new Color(1f, 1f, 1f, 0f);

        CloudImage.transform.localScale = Vector3.zero;
        BackgroundImage.transform.localScale = Vector3.zero;
        ConfirmButton.transform.localScale = Vector3.zero;
        ConfirmButton2.transform.localScale = Vector3.zero;

        PaidOptions1.transform.localScale = Vector3.zero;
        PaidOptions2.transform.localScale = Vector3.zero;

        var allIsReady = false;
        while(!allIsReady)
        {
            // Layer 0 must be active; for a customization actor, layers 2 and 3 must be active too
            // when they have image names, so the loop yields each frame until every needed sprite
            // has loaded.
            allIsReady = Layers[0].IsActive() && (Actor == null || (string.IsNullOrEmpty(Actor.imageNameForLayer2) || Layers[1].IsActive()) && (string.IsNullOrEmpty(Actor.imageNameForLayer3) || Layers[2].IsActive()));
            yield return null;
        }
        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        while (ti < 1f)
        {
            // A rate of 5 brings ti to 1 in about 0.2 s, about 12 frames at 60 fps; ti can pass 1
            // on the last frame, which Vector3.Lerp and Mathf.Lerp clamp.
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            PaidOptions1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            canvas.alpha = Mathf.Lerp(0f, 1f, ti);
            yield return null;
        }

        FlowManager.Instance.EnablePremiumParticles(premiumParticle);

        // The first completed show records the layout positions, and later shows snap the
        // container and cloud back to them.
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
    }

    private IEnumerator HideAnimation(Link outgoingLink)
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        // Price panels are switched off at once, so they disappear before the rest scales out.
        PaidOptions1.SetActive(false);
        PaidOptions2.SetActive(false);
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            PaidOptions1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            if (showFlash)
            {
                Flash.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, ti));
                canvas.alpha = 0f;
            }
            else
            {
                canvas.alpha = Mathf.Lerp(1f, 0f, ti);
            }

            yield return null;
        }

        Flash.color = new Color(1f, 1f, 1f, 0f);
        
        gameObject.SetActive(false);
        var scaler = GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = ((float)Screen.width) / ((float)Screen.height);
        if (inputRatio < mainRatio)
        {
            // Undoes the 0.75 height matching set in SetupView for narrow screens.
            scaler.matchWidthOrHeight = 0f;
        }

        // Particles stay on for the whole fade and are switched off only before the next dialogue
        // starts.
        FlowManager.Instance.EnablePremiumParticles(false);
        FlowManager.Instance.NextDialogue(outgoingLink);
        animating = false;
    }

    /// <summary>
    /// Same scale-out as HideAnimation without the flash, and it ends without calling NextDialogue;
    /// particles are switched off at the start instead of the end.
    /// </summary>
    private IEnumerator HideFast()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        var canvas = LayerContainer.GetComponent<CanvasGroup>();
        PaidOptions1.SetActive(false);
        PaidOptions2.SetActive(false);

        FlowManager.Instance.EnablePremiumParticles(false);
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            PaidOptions1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            canvas.alpha = Mathf.Lerp(1f, 0f, ti);
            yield return null;
        }
        
        gameObject.SetActive(false);
        var scaler = GetComponentInParent<CanvasScaler>();
        float mainRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float inputRatio = ((float)Screen.width) / ((float)Screen.height);
        if (inputRatio < mainRatio)
        {
            scaler.matchWidthOrHeight = 0f;
        }

        animating = false;
    }

    /// <summary>
    /// Shrinks the panels and buttons but leaves the portrait layers and canvas alpha as they are,
    /// so only the character stays on screen until ShowButton brings them back through ShowForLook.
    /// </summary>
    private IEnumerator HideForLookAnimation()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            ConfirmButton2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            PaidOptions1.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);
            PaidOptions2.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, ti);

            yield return null;
        }
        ShowButton.SetActive(true);
        animating = false;
    }

    private IEnumerator ShowForLookAnimation()
    {
        animating = true;
        float rateInit = 5f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            BackgroundImage.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            ConfirmButton2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            PaidOptions1.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);
            PaidOptions2.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, ti);

            yield return null;
        }
        animating = false;
    }

    public void HideForLook()
    {
        StartCoroutine(HideForLookAnimation());
    }

    public void ShowForLook()
    {
        ShowButton.SetActive(false);
        StartCoroutine(ShowForLookAnimation());
    }

    /// <summary>
    /// Updates only the counter text; the cost checks read the model, not this value.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        DiamondsValue.text = diamonds.ToString();
    }
}
