/*
 * Shows a dialogue choice as a popup of option items, one per outgoing link of the current
 * dialogue entry, with an optional confirmation button that can carry a diamond cost.
 * CreateOptionButtons stores the entry and hooks Show onto FlowManager's AfterHideAction. Show
 * then registers with the animation queue, runs SetupView to build the items and start their image
 * loads, and runs ShowAnimation, which waits for every image before scaling the popup in and
 * starting a countdown when the entry has a time. Picking an option either advances at once or
 * brings up the confirmation button, and OnConfirmationClick charges diamonds before advancing.
 * Hide scales everything out, destroys the items and leaves the queue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class SelectItemComponent : MonoBehaviour, IAnimateObject
{
    private const string framePostfix = "plot_info_popup";
    /// <summary>
    /// Keys passed to ResourceManager.LoadUIElements for the plain button, paid button, inactive
    /// button, currency icon and countdown sprites.
    /// </summary>
    private const string backgroundPostfix = "button";
    private const string backgroundPayPostfix = "buy_button";
    private const string conditionDisablePostfix = "buy_button_inactive";
    private const string currencyPostfix = "icon_03";
    private const string timeeventPostfix = "QTE_color";
    private const string timeeventBarPostfix = "QTE_circle";
    public TextMeshProUGUI description;
    public GameObject itemPrefab;
    public GameObject itemContainer;
    public Image frameImage;
    public GameObject confirmationButton;
    public TextMeshProUGUI confirmationLabel;
    public TextMeshProUGUI DiamondsCost;
    public Image CurrencyImageOnButton;
    public TextMeshProUGUI DiamondsValue;
    public Image CurrencyImage;
    public GameObject DiamondsCounter;
    public GameObject DiamondsOnButton;
    public Image TimeEventBackground;
    public Image TimeEventBar;
    public Image Shadow;
    public GameObject selectItemContainer;

    private DialogueEntry currentDialogue;
    /// <summary>
    /// Entry behind the option picked when confirmation is required; OnConfirmationClick reads its
    /// Cost and id.
    /// </summary>
    private DialogueEntry nextDialogueOnConfirmation;
    /// <summary>
    /// Index into currentDialogue.outgoingLinks of the option awaiting confirmation.
    /// </summary>
    private int ConfirmationIndex;
    private bool needConfirmation;
    /// <summary>
    /// Holds the final outgoing link after SetupView's loop; the countdown follows it when time
    /// runs out.
    /// </summary>
    private Link lastLink;
    private Coroutine countdown;
    /// <summary>
    /// Countdown length in seconds, taken from the entry's Time; zero or less means no countdown.
    /// </summary>
    private float time;
    /// <summary>
    /// Used as a counter of pending item image loads: SetupView adds one entry per item, each load
    /// callback removes one, and ShowAnimation waits until it is empty.
    /// </summary>
    private List<bool> spritesLoaded = new List<bool>();

    /// <summary>
    /// Stores the entry and subscribes Show to AfterHideAction before starting the hide run, so the
    /// view is built through that action.
    /// </summary>
    public void CreateOptionButtons(DialogueEntry current)
    {
        currentDialogue = current;
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }

    private void SetupView()
    {
        // Cleared first so ShowAnimation waits only on loads started by this setup.
        spritesLoaded.Clear();
        time = 0;
        ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { confirmationButton.GetComponent<Image>().sprite = s; });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, s =>
        {
            CurrencyImageOnButton.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(currencyPostfix, s =>
        {
            CurrencyImage.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(timeeventPostfix, s =>
        {
            TimeEventBackground.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(timeeventBarPostfix, s =>
        {
            TimeEventBar.sprite = s;
        });
        DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();

        gameObject.SetActive(true);

        description.text = currentDialogue.DialogueText;
        needConfirmation = currentDialogue.NeedConfirmation;
        // The countdown ring stays hidden until TimeEventAnimation turns it on.
        TimeEventBackground.gameObject.SetActive(false);
        int count = 0;
        foreach (var item in currentDialogue.outgoingLinks)
        {
            // count is the item's 1-based position, passed to Init together with the total link
            // count.
            count++;
            spritesLoaded.Add(false);
            var optioncomponent = Instantiate(itemPrefab, selectItemContainer.transform).GetComponent<ItemOptionComponent>();
            // Resolves the link's target entry by conversation id, then dialogue id; both must
            // exist in actualDatabase, since the results are dereferenced directly.
            var dialog = FlowManager.Instance.actualDatabase.conversations.Where(x => x.id == item.destinationConversationID)
                         .FirstOrDefault().dialogueEntries.Where(x => x.id == item.destinationDialogueID)
                         .FirstOrDefault();
            var resourceid = dialog.Image;
            var humor = dialog.Humor;
            var cost = dialog.Cost;
            // An option is premium when its Cost maps to a positive tier value.
            var isPremium = ModelManager.Instance.DeltaParameters.GetTierValue(cost) > 0;
            optioncomponent.Init(count, currentDialogue.outgoingLinks.Count, OnClick,isPremium,humor);
            ResourceManager.Instance.LoadItemImage(resourceid, s =>
            {
                optioncomponent.itemImage.sprite = s;
                // Removes one entry no matter which item finished, so only the number of pending
                // loads matters.
                spritesLoaded.RemoveAt(0);
            });
            lastLink = item;
        }
        // Zero scale hides the confirmation button and diamond counters until an option is picked.
        confirmationButton.transform.localScale = Vector3.zero;
        DiamondsCounter.transform.localScale = Vector3.zero;
        DiamondsOnButton.transform.localScale = Vector3.zero;
        time = currentDialogue.Time;
    }

    private void OnClick(int index)
    {
        if (!needConfirmation)
        {
            FlowManager.Instance.NextDialogue(currentDialogue.outgoingLinks[index]);
        }
        else
        {
            // Children are copied to a list first, because reparenting while enumerating a
            // transform changes the collection being walked.
            List<Transform> childs = new List<Transform>();
            foreach (Transform item in selectItemContainer.transform)
            {
                childs.Add(item);
            }

            // Every option moves to itemContainer, then only the one whose index matches moves
            // back, leaving the chosen item in selectItemContainer.
            foreach (var item in childs)
            {
                item.SetParent(itemContainer.transform);
            }

            foreach (Transform item in itemContainer.transform)
            {
                if (item.GetComponent<ItemOptionComponent>().index == index)
                {
                    item.SetParent(selectItemContainer.transform);
                }
            }
            ConfirmationIndex = index;
            var nextid = currentDialogue.outgoingLinks[index];
            var next = FlowManager.Instance.actualDatabase.conversations.Where(x => x.id == nextid.destinationConversationID).FirstOrDefault().dialogueEntries.Where(x => x.id == nextid.destinationDialogueID).FirstOrDefault();
            nextDialogueOnConfirmation = next;
            // A bought option has its entry's Cost set to 0 on the shared entry object, so later
            // tier lookups use a cost of 0.
            if(FlowManager.Instance.CheckPurchaseWasBought(next.id)){
                next.Cost = 0;
            } 
            StartCoroutine(ShowButtonAnimation(next));
        }
    }

    /// <summary>
    /// Does nothing when CanSpendDiamond rejects the tier cost; otherwise it charges only for a
    /// positive, not yet bought cost, mirrors the new balance into the Lua variable
    /// GlobalData.Diamonds, records the purchase, and follows the link at ConfirmationIndex.
    /// </summary>
    public void OnConfirmationClick()
    {
        int aCost = 0;
        aCost = ModelManager.Instance.DeltaParameters.GetTierValue(nextDialogueOnConfirmation.Cost);
        if (
            ModelManager.Instance.CanSpendDiamond(aCost)
        )
        {
            if (nextDialogueOnConfirmation.Cost > 0 && !FlowManager.Instance.CheckPurchaseWasBought(nextDialogueOnConfirmation.id))
            {
                ModelManager.Instance.SpendDiamond(aCost);
                PixelCrushers.DialogueSystem.DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);
                FlowManager.Instance.SavePurchase(nextDialogueOnConfirmation.id,string.Empty);
            }
            FlowManager.Instance.NextDialogue(currentDialogue.outgoingLinks[ConfirmationIndex]);
        }
    }

    private IEnumerator ShowButtonAnimation(DialogueEntry next)
    {
        float rateInit = 5f;
        float ti = 0f;
        // A scale above 0.5 means a previous pick left the button shown, so it shrinks first; at
        // rate 5 that takes about 0.2 seconds.
        if (confirmationButton.transform.localScale.x > 0.5)
        {
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                confirmationButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
                DiamondsCounter.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
                DiamondsOnButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
                yield return null;
            }
        }

        int tierCost = ModelManager.Instance.DeltaParameters.GetTierValue(nextDialogueOnConfirmation.Cost);
        // Counters show for any nonzero tier cost.
        var isPaidOption = tierCost != 0;
        bool haveEnough = true;

        DiamondsCounter.SetActive(isPaidOption);
        DiamondsOnButton.SetActive(isPaidOption);
        // With haveEnough true, a positive tier cost picks the paid button sprite, and anything
        // else the plain button sprite.
        ResourceManager.Instance.LoadUIElements(
                    tierCost > 0 ? haveEnough ? backgroundPayPostfix : conditionDisablePostfix : backgroundPostfix,
                     sprite =>
                     {
                         confirmationButton.GetComponent<Image>().sprite = sprite;
                     }
                );
        DiamondsCost.text = tierCost.ToString();
        confirmationLabel.text = FlowManager.Instance.ReplaceVariablesInText(next.MenuText);
        DiamondsCost.text = tierCost.ToString();

        // Rate 10/3 grows the button over about 0.3 seconds with back-out easing.
        rateInit = 10f / 3f;
        ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            confirmationButton.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            DiamondsCounter.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            DiamondsOnButton.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            yield return null;
        }
        // Publishes the currency icon's world position to FlowManager once the button is fully
        // shown.
        FlowManager.Instance.currentDiamondCounterPosition = CurrencyImage.transform.position;
    }

    public void Hide()
    {
        StartCoroutine(HideAnimation());
    }

    /// <summary>
    /// Reached through AfterHideAction after CreateOptionButtons; registers in the queue before
    /// building the view.
    /// </summary>
    public void Show()
    {
        FlowManager.Instance.AddAnimationToQueQue(this);
        SetupView();
        StartCoroutine(ShowAnimation());
    }

    /// <summary>
    /// Both containers are emptied because the chosen option may sit in selectItemContainer and the
    /// rest in itemContainer.
    /// </summary>
    private void DestroyAllOptions()
    {
        foreach (Transform item in selectItemContainer.transform)
        {
            Destroy(item.gameObject);
        }
        foreach (Transform item in itemContainer.transform)
        {
            Destroy(item.gameObject);
        }
    }

    private IEnumerator ShowAnimation()
    {
        selectItemContainer.transform.localScale = Vector3.zero;
        itemContainer.transform.localScale = Vector3.zero;
        frameImage.transform.localScale = Vector3.zero;

        Shadow.color = new Color(0, 0, 0, 0);

        // After a 0.2 second pause, the scale-in waits until every item image has loaded.
        yield return new WaitForSeconds(0.2f);

        // Rate 2.5 runs the scale-in over about 0.4 seconds, while the shadow fades to alpha 0.8.
        float rateInit = 2.5f;
        float ti = 0f;
        while (spritesLoaded.Count > 0)
        {
            yield return null;
        }
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            itemContainer.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            selectItemContainer.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            frameImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            Shadow.color = new Color(0, 0, 0, Mathf.Lerp(0f, 0.8f, ti));
            yield return null;
        }

        // The countdown starts only after the scale-in finishes and only for a positive time.
        if (time > 0f)
        {
            countdown = StartCoroutine(TimeEventAnimation(time));
        }
    }

    private IEnumerator HideAnimation()
    {
        // Stopping the countdown keeps it from advancing the dialogue after the popup starts
        // hiding.
        if (countdown != null)
        {
            StopCoroutine(countdown);
        }
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            itemContainer.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            selectItemContainer.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            frameImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            Shadow.color = new Color(0, 0, 0, Mathf.Lerp(0.8f, 0f, ti));
            confirmationButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            DiamondsCounter.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            DiamondsOnButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            yield return null;
        }
        DestroyAllOptions();
        gameObject.SetActive(false);
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }

    /// <summary>
    /// rateInit is 1/time, so the bar fills in time seconds; for time 4, ti grows 0.25 per second.
    /// When full, the dialogue follows lastLink.
    /// </summary>
    private IEnumerator TimeEventAnimation(float time)
    {
        TimeEventBar.fillAmount = 0f;
        TimeEventBackground.gameObject.SetActive(true);

        float rateInit = 1f / time;

        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            TimeEventBar.fillAmount = Mathf.Lerp(0f, 1f, ti);
            yield return null;
        }
        FlowManager.Instance.NextDialogue(lastLink);
    }

    /// <summary>
    /// Reads the balance from the model rather than from the argument.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();
    }
}
