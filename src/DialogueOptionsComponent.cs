/*
 * Sets up one dialogue choice button and handles clicks on it. InitOption fills in the text and
 * link, then reads a Dialogue System Lua variable named by FlowManager to decide three things:
 * whether the choice is usable, which sprites to load, and whether to keep the object at all. The
 * variable's type picks the rule: bool and string variables act as plain conditions, and numbers
 * are compared against FlowManager's needed amount. OnButtonClick relies on the enableOption and
 * isDiamonds values that InitOption leaves behind, so InitOption must run first.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using TMPro;
using Tweener;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogueOptionsComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// These are sprite keys for ResourceManager.LoadUIElements: the currency icon, the plain
    /// background, and the diamond, variable and inactive paid-option backgrounds.
    /// </summary>
    private const string currencyPostfix = "icon_03";
    private const string backgroundPostfix = "button";
    private const string conditionPostfix = "buy_button";
    private const string conditionforVariablePostfix = "buy_2_button";
    private const string conditionDisablePostfix = "buy_button_inactive";
    public TextMeshProUGUI textDialogue;
    public GameObject paidOptions;
    public Image Currency;
    public TextMeshProUGUI Amount;
    public Button button;
    public Link OutgoingLink;
    /// <summary>
    /// It starts true, so an option that is not paid stays clickable.
    /// </summary>
    private bool enableOption = true;
    /// <summary>
    /// When true, OnButtonClick checks the diamond balance before moving on.
    /// </summary>
    private bool isDiamonds = false;

    private System.Action disableAction;

    /// <summary>
    /// Returns false when the option was rejected and its GameObject destroyed, and true when the
    /// option stays.
    /// </summary>
    public bool InitOption(string text, Link outgoingLink, bool isPaidOption = false, System.Action disable = null)
    {
        textDialogue.text = text;
        OutgoingLink = outgoingLink;
        disableAction = disable;
        paidOptions.SetActive(isPaidOption);

        Image buttonImage = gameObject.GetComponent<Image>();
        if (isPaidOption)
        {
            // For a bool variable, the sign of neededAmount picks the unlocking value. For
            // example, amount 1 with the variable true enables the option, and so does amount 0
            // with the variable false.
            if (DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).isBool)
            {
                var isTrue = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asBool;
                enableOption = FlowManager.Instance.neededAmount > 0 && isTrue ||
                               FlowManager.Instance.neededAmount <= 0 && !isTrue;

                // Condition-only options never show a price, and an unmet condition removes them
                // even when showOptionWhenUnavailable is set.
                paidOptions.SetActive(false);
                if (enableOption)
                {
                    ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { buttonImage.sprite = s; });
                }
                else
                {
                    Destroy(gameObject);
                    return false;
                }
            }
            else if (DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).isString)
            {
                // The variable is lower-cased, so it matches neededString only if neededString is
                // lower case. A positive amount requires the two to be equal, and zero or less
                // requires them to differ.
                var valueForCheck = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).AsString.ToLower();
                enableOption = FlowManager.Instance.neededAmount > 0 &&
                               valueForCheck == FlowManager.Instance.neededString ||
                               FlowManager.Instance.neededAmount <= 0 && valueForCheck != FlowManager.Instance.neededString;

                paidOptions.SetActive(false);
                if (enableOption)
                {
                    ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { buttonImage.sprite = s; });
                }
                else
                {
                    Destroy(gameObject);
                    return false;
                }
            }
            else
            {
                // A non-negative amount is a minimum: amount 5 needs a value of at least 5.
                if (FlowManager.Instance.neededAmount >= 0)
                {
                    enableOption =
                        DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asInt >=
                        FlowManager.Instance.neededAmount;
                }
                else
                {
                    // A negative amount becomes an upper bound: amount -3 enables the option only
                    // while the value is below 3.
                    enableOption =
                        DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asInt <
                        (-1) * FlowManager.Instance.neededAmount;
                }

                // A name with no dot, or whose second part contains "Diamonds", counts as
                // diamonds. This also guarantees that split[1] exists in the image branch below.
                var split = FlowManager.Instance.neededCurrency.Split('.');
                isDiamonds = (split.Length <= 1 || split[1].Contains("Diamonds"));
                var isOnScreen = FlowManager.Instance.neededCurrency.Contains("ShowOnScreen");
                if (!isDiamonds && isOnScreen)
                {
                    ResourceManager.Instance.LoadVarImage(split[1], s => { Currency.sprite = s; });
                }
                else if (isDiamonds)
                {
                    ResourceManager.Instance.LoadUIElements(currencyPostfix, s => { Currency.sprite = s; });
                    // Diamond options are always marked usable here; whether the player can pay is
                    // checked in OnButtonClick.
                    enableOption = true;
                }

                // A hidden non-diamond variable shows no price. It keeps the plain background only
                // if it is usable or unavailable options are shown.
                if (!isDiamonds && !isOnScreen)
                {
                    if (enableOption || FlowManager.Instance.showOptionWhenUnavailable)
                    {
                        ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { buttonImage.sprite = s; });
                    }

                    paidOptions.SetActive(false);
                }
                else
                {
                    // Uses the diamond or variable sprite when the option is usable, otherwise the
                    // inactive sprite. The amount text is white only on a usable non-diamond
                    // button.
                    ResourceManager.Instance.LoadUIElements(enableOption
                            ? isDiamonds ? conditionPostfix : conditionforVariablePostfix
                            : conditionDisablePostfix,
                        s => { buttonImage.sprite = s; });
                    Amount.text = FlowManager.Instance.neededAmount.ToString();
                    Amount.color = enableOption ? (isDiamonds ? Color.black : Color.white) : Color.black;
                }

                // When unavailable options are kept, a click on one reports the shortage instead
                // of advancing.
                if (!enableOption && !FlowManager.Instance.showOptionWhenUnavailable)
                {
                    Destroy(gameObject);
                    return false;
                }
            }
        }
        else
        {
            ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { buttonImage.sprite = s; });
        }

        return true;
    }

    public void OnButtonClick()
    {
        if (FlowManager.Instance.disableInput) return;
        if (enableOption)
        {
            // With too few diamonds the click does nothing, not even show the shortage message.
            if (isDiamonds && !ModelManager.Instance.CanSpendDiamond(FlowManager.Instance.neededAmount))
                return;

            // Setting the flag before advancing blocks any further option click for as long as it
            // stays set.
            FlowManager.Instance.disableInput = true;
            disableAction?.Invoke();
            FlowManager.Instance.NextDialogue(OutgoingLink);
        }
        else
        {
            Debug.Log("You don't have enough currency");
            FlowManager.Instance.NoPointsForThisChoice();
        }
    }

    /// <summary>
    /// Both pointer handlers share this handle. Stopping the running coroutine before starting the
    /// next keeps press and release from writing localScale at once.
    /// </summary>
    private Coroutine scaleAnim;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (scaleAnim != null)
        {
            StopCoroutine(scaleAnim);
        }

        scaleAnim = StartCoroutine(PointerDown());
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (scaleAnim != null)
        {
            StopCoroutine(scaleAnim);
        }

        scaleAnim = StartCoroutine(PointerUp());
    }

    /// <summary>
    /// At rate 20, ti reaches 1 after about 0.05 s. PointerUp runs the same curve back to full
    /// size.
    /// </summary>
    private IEnumerator PointerDown()
    {
        float rateInit = 20;
        float ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localScale =
                Tween.Lerp(Vector3.one, new Vector3(0.98f, 0.95f), ti);
            yield return null;
        }
    }

    private IEnumerator PointerUp()
    {
        float rateInit = 20;
        float ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localScale =
                Tween.Lerp(new Vector3(0.98f, 0.95f), Vector3.one, ti);
            yield return null;
        }
    }

    private IEnumerator ClickAnimation()
    {
        float rateInit = 10;
        float ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localScale =
                Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f), ti);
            yield return null;
        }

        rateInit = 20f / 3f;
        ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localScale = Tween.Lerp(new Vector3(0.8f, 0.8f), Vector3.one, ti, Easing.BackOut);
            yield return null;
        }
    }
}
