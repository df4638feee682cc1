/*
 * Shows a reward popup, either from menus through one of the Init overloads or inside a dialogue
 * through InGameInit, which waits for the flow's hide animation before calling Show. Closing runs
 * the caller's callback, then spawns up to fifty flying icons, counting the reward label down and
 * the currency counter up as each icon lands. Afterwards a menu popup fades out and opens any
 * stored next panel, while an in-game popup hands control back to the dialogue flow. The fields
 * startPosition, reward and rewardMax carry state from setup through closing.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets._CrimeStories._Scripts.Managers;
using PixelCrushers.DialogueSystem;
using Assets._CrimeStories._Scripts.AssetBundles;
using Tweener;

public class RewardPopup : MonoBehaviour, IAnimateObject
{
    public TextMeshProUGUI rewardLabel;
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI description;
    public GameObject diamond;
    public CanvasGroup can;
    public Image frame;
    public Image accept;
    public Image currency;
    public TextMeshProUGUI beforeReward;
    public FlyingDiamondComponent diamondPrefab;
    public GameObject currencyCounter;
    public TextMeshProUGUI currencyValue;
    public Image currentCurrencyImage;

    public bool isDiamonds;
    /// <summary>
    /// Zero means the diamond's original position has not been captured yet; it is recorded on the
    /// first close and restored by every later setup.
    /// </summary>
    private Vector3 startPosition;
    private Action openNextPanel;
    private Action onCloseAction;
    private bool inGame;
    private int reward = 1;

    private int flyingObjectsCounter;
    /// <summary>
    /// Number of icons spawned, which is reward capped at 50. It is kept as a float so that reward
    /// / rewardMax divides without truncation.
    /// </summary>
    private float rewardMax;

    public void Init(int ChapterNumber, Action openNextChapter, Action closeAction)
    {
        inGame = false;
        if (currencyCounter != null)
        {
            currencyCounter.SetActive(false);
        }
        // Registers ClosePopup with InputManager; ClosePopup balances this with OnCloseWindow only
        // when inGame is false.
        InputManager.OnOpenWindow(ClosePopup);
        openNextPanel = openNextChapter;
        onCloseAction = closeAction;
        can.alpha = 1;
        gameObject.transform.localScale = Vector3.one;
        if (startPosition != Vector3.zero)
        {
            diamond.transform.localPosition = startPosition;
        }
        reward = 1;
        rewardLabel.text = reward.ToString();
        // The title is formatted with whatever ChString holds when string.Format runs, so the
        // localized text is used only if the lookup callback has already fired; otherwise the key
        // itself is formatted.
        string ChString = "Key_ChComTitle";
        LocalizationManager.Instance.GetValueForKey("Key_ChComTitle", val => { ChString = val; });
        titleLabel.text = string.Format(ChString, ChapterNumber);
        accept.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The light theme gets the orange and navy colours, otherwise white and grey. Because myCol is
    /// reused, description takes the same colour as rewardLabel.
    /// </summary>
    public void LoadUI(bool isLight)
    {
        Color myCol;
        ColorUtility.TryParseHtmlString(isLight?"#F5A000":"#FFFFFF", out myCol);
        beforeReward.color = myCol;
        ColorUtility.TryParseHtmlString(isLight?"#29284E":"#737373", out myCol);
        rewardLabel.color = myCol;
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.icon03, isLight, sprite => { currency.sprite = sprite;});
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.acceptIcon, isLight, sprite => { accept.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.framePopup, isLight, sprite => { frame.sprite = sprite; });
        description.color = myCol;
    }

    public void Init(Action closeAction)
    {
        inGame = false;
        if (currencyCounter != null)
        {
            currencyCounter.SetActive(false);
        }
        InputManager.OnOpenWindow(ClosePopup);
        onCloseAction = closeAction;
        can.alpha = 1;
        gameObject.transform.localScale = Vector3.one;
        if (startPosition != Vector3.zero)
        {
            diamond.transform.localPosition = startPosition;
        }
        reward = 1;
        rewardLabel.text = reward.ToString();
        accept.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The isDiamonds parameter only picks the word in the description; the isDiamonds field, which
    /// decides which counter the landing icons update, stays unchanged.
    /// </summary>
    public void Init(bool isDiamonds, int rewardAmount, Action closeAction)
    {
        inGame = false;
        if (currencyCounter != null)
        {
            currencyCounter.SetActive(false);
        }
        InputManager.OnOpenWindow(ClosePopup);
        onCloseAction = closeAction;
        can.alpha = 1;
        gameObject.transform.localScale = Vector3.one;
        if (startPosition != Vector3.zero)
        {
            diamond.transform.localPosition = startPosition;
        }
        reward = rewardAmount;
        rewardLabel.text = reward.ToString();
        // "D" and "T" end up in the description if those lookups have not completed before the
        // Key_PurchaseDesc callback formats it.
        string diam = "D";
        string tick = "T";
        LocalizationManager.Instance.GetValueForKey("Key_Diamonds", val => { diam = val; });
        LocalizationManager.Instance.GetValueForKey("Key_Tickets", val => { tick = val; });
        LocalizationManager.Instance.GetValueForKey("Key_PurchaseComplete", val => { titleLabel.text = val; });
        LocalizationManager.Instance.GetValueForKey("Key_PurchaseDesc", val => { description.text = string.Format(val, isDiamonds? diam : tick); });
        LocalizationManager.Instance.GetValueForKey("Key_YouPurchased", val => { beforeReward.text = val; });

        accept.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    public void Init(int rewardAmount, string message, Action closeAction)
    {
        inGame = false;
        if (currencyCounter != null)
        {
            currencyCounter.SetActive(false);
        }
        InputManager.OnOpenWindow(ClosePopup);
        onCloseAction = closeAction;
        can.alpha = 1;
        gameObject.transform.localScale = Vector3.one;
        if (startPosition != Vector3.zero)
        {
            diamond.transform.localPosition = startPosition;
        }
        reward = rewardAmount;
        rewardLabel.text = reward.ToString();
        LocalizationManager.Instance.GetValueForKey("Key_ExtraGift", val => { titleLabel.text = val; });
        description.text = message;
        LocalizationManager.Instance.GetValueForKey("Key_GiftYouGet", val => { beforeReward.text = val; });
        accept.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the other setups, this does not register with InputManager, matching ClosePopup,
    /// which skips OnCloseWindow when inGame is true.
    /// </summary>
    public void InGameInit(DialogueEntry dialogueEntry, Action onClose)
    {
        inGame = true;
        if (currencyCounter != null)
        {
            currencyCounter.SetActive(true);
        }
        if (isDiamonds)
        {
            currencyValue.text = ModelManager.Instance.Model.Diamonds.ToString();
            reward = dialogueEntry.Diamonds;
            FlowManager.Instance.currentDiamondCounterPosition = currentCurrencyImage.transform.position;
        }
        else
        {
            currencyValue.text = ModelManager.Instance.Model.Keys.ToString();
            reward = dialogueEntry.Tickets;
            FlowManager.Instance.currentTicketsCounterPosition = currentCurrencyImage.transform.position;
        }
        onCloseAction = onClose;
        can.alpha = 1;
        gameObject.transform.localScale = Vector3.one;
        if (startPosition != Vector3.zero)
        {
            diamond.transform.localPosition = startPosition;
        }
        rewardLabel.text = reward.ToString();
        titleLabel.text = dialogueEntry.Header;
        description.text = dialogueEntry.Description;
        LocalizationManager.Instance.GetValueForKey("Key_GiftYouGet", val => { beforeReward.text = val; });
        // The popup is not shown here. Show is subscribed to AfterHideAction and runs once the
        // flow's hide animation finishes.
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }

    public void ClosePopup()
    {
        if (!inGame)
        {
            InputManager.OnCloseWindow();
        }
        // The close callback fires before any animation, so callers react at once rather than
        // after the icons land.
        onCloseAction();
        StartCoroutine(HideWithRewardAnimation());
    }

    private IEnumerator HideWithRewardAnimation()
    {
        flyingObjectsCounter = 0;
        if (startPosition == Vector3.zero)
        {
            startPosition = diamond.transform.localPosition;
        }
        accept.gameObject.SetActive(false);
        // Larger rewards are spread across at most 50 icons; a reward of 120 gives a step of 2.4
        // per icon.
        rewardMax = reward;
        if (rewardMax > 50)
        {
            rewardMax = 50;
        }
        for (int i = 1; i <= rewardMax; i++)
        {
            FlyingDiamondComponent flyingDiamond = Instantiate(diamondPrefab, can.transform);
            flyingDiamond.transform.position = (diamond.transform as RectTransform).position;
            flyingDiamond.Fly(new Vector3((can.transform as RectTransform).rect.width / 2, (can.transform as RectTransform).rect.height / 2), OnflyingObjectDestroy);
            // The label counts down by the scaled step: with reward 120, i = 1 shows 118 and i =
            // 50 shows 0. Waiting 1 / rewardMax seconds keeps the whole spawn near one second. A
            // reward of 0 skips the loop and leaves the label as it is.
            int newReward = reward - (int)(i * (reward / rewardMax));
            rewardLabel.text = newReward.ToString();
            yield return new WaitForSeconds(1 / rewardMax);
        }
        // Gives the remaining icons time to land before the popup moves on.
        yield return new WaitForSeconds(1.5f);
        if (inGame)
            FlowManager.Instance.NextDialogue(null);
        else
            StartCoroutine(HideAnimator());
    }

    /// <summary>
    /// Called as each flying icon is destroyed. The count it shows is the model value minus the
    /// reward plus the share already landed, so it relies on the model already including the
    /// reward.
    /// </summary>
    private void OnflyingObjectDestroy()
    {
        flyingObjectsCounter++;
        // Only reached when 50 icons were spawned. The 50th landing shows the exact model value
        // instead of the float-stepped estimate.
        if (flyingObjectsCounter >= 50)
        {
            if (inGame)
            {
                if (isDiamonds)
                {
                    currencyValue.text = ModelManager.Instance.Model.Diamonds.ToString();
                }
                else
                {
                    currencyValue.text = ModelManager.Instance.Model.Keys.ToString();
                }
            }
            else
            {
                ModelManager.Instance.UpdateTopLabels();
            }
        }
        else
        {
            int count;
            if (isDiamonds)
            {
                // For rewards under 50 the step is 1. With reward 10 and 110 diamonds, the first
                // landing shows 101 and the tenth shows 110.
                count = ModelManager.Instance.Model.Diamonds - reward + (int)(flyingObjectsCounter * (reward / rewardMax));
            }
            else
            {
                count = ModelManager.Instance.Model.Keys - reward + (int)(flyingObjectsCounter * (reward / rewardMax));
            }
            if (inGame)
            {
                currencyValue.text = count.ToString();
            }
            else
            {
                ModelManager.Instance.UpdateTopLabels(count, isDiamonds);
            }
        }
    }

    public void Hide()
    {
        StartCoroutine(HideAnimator());
    }

    public void Show()
    {
        // Joins FlowManager's animation queue; HideAnimator removes it again when it finishes.
        FlowManager.Instance.AddAnimationToQueQue(this);
        can.alpha = 0;
        accept.gameObject.SetActive(true);
        gameObject.SetActive(true);
        StartCoroutine(ShowAnimator());
    }

    private IEnumerator ShowAnimator()
    {
        gameObject.transform.localScale = new Vector3(0.7f, 0.7f);
        // Fades in over 0.35 seconds while scaling from 0.7 to full size.
        var rateInit = 1 / 0.35f;
        var ti = 0f;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            can.alpha = Mathf.Lerp(0, 1, ti);
            gameObject.transform.localScale = Tween.Lerp(new Vector3(0.7f, 0.7f), Vector3.one, ti, Easing.SineIn);
            yield return null;
        }
    }

    private IEnumerator HideAnimator()
    {
        gameObject.transform.localScale = new Vector3(1, 1);
        // Fades out over 0.15 seconds. The shrink to 0.8 starts halfway, and (ti - 0.5) * 2 maps
        // the second half onto 0..1, so ti = 0.75 gives 0.5.
        var rateInit = 1 / 0.15f;
        var ti = 0f;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            can.alpha = Mathf.Lerp(1, 0, ti);
            if (ti >= 0.5f)
            {
                gameObject.transform.localScale = Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f), (ti - 0.5f) * 2, Easing.BackIn);
            }
            yield return null;
        }
        // Only the chapter Init sets openNextPanel, and no overload clears it, so a callback
        // stored earlier still runs after later popups close.
        if (openNextPanel != null)
        {
            openNextPanel();
        }
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
        gameObject.SetActive(false);
    }
}
