/*
 * Builds and animates the dialogue choice menu. For each outgoing link it makes an option showing
 * the destination entry's menu text, grows the buttons in one by one, then either re-enables input
 * or runs a countdown bar. A choice or the countdown's end calls DisableAndRemove, which stops the
 * countdown and shrinks and destroys the buttons. Shared coroutine handles let a new build cancel
 * a pending hide and let a choice cancel the countdown.
 */
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Messaging;
using Assets._CrimeStories._Scripts.Observers.Methods;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Linq;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class MenuComponent : MonoBehaviour, ModelManager.IOnDiamondsChange, IEventObserver
{
    const string circlePostfix = "valuta_circle";
    const string backgroundPostfix = "diamond_background";
    const string currencyPostfix = "icon_03";
    const string timeeventPostfix = "QTE_color";
    const string timeeventBarPostfix = "QTE_circle";
    public GameObject DialogueOptionPrefab;
    public GameObject OptionsContainer;
    public GameObject DiamondsCounter;
    public TMPro.TextMeshProUGUI DiamondsValue;
    public UnityEngine.UI.Image CurrencyImage;
    public UnityEngine.UI.Image BackgroundImage;
    public UnityEngine.UI.Image TimeEventBackground;
    public UnityEngine.UI.Image TimeEventBar;
    /// <summary>
    /// Running countdown started by AnimateShow; DisableAndRemove stops it so that a choice made
    /// before expiry does not also follow lastlink.
    /// </summary>
    Coroutine timerCoroutine;
    /// <summary>
    /// Running hide animation. Both build methods stop it first, because it ends by destroying
    /// every child of the container, which would include the new buttons.
    /// </summary>
    Coroutine hideCor;
    /// <summary>
    /// Final outgoing link of the timed entry, followed by TimeEventAnimation when the countdown
    /// expires.
    /// </summary>
    Link lastlink;

    private void Awake()
    {
        // Registration waits for the managers' pre-init step, where this adds itself as an event
        // observer.
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
    }

    private void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }
    /// <summary>
    /// Sprite loads complete through callbacks, so the images may update after this returns; both
    /// build methods call it on every build.
    /// </summary>
    public void InitGraphicsElements()
    {
        ResourceManager.Instance.LoadUIElements(currencyPostfix, s =>
        {
            CurrencyImage.sprite = s;
         });
        ResourceManager.Instance.LoadUIElements(backgroundPostfix, s =>
        {
            BackgroundImage.sprite = s;          
        });
        ResourceManager.Instance.LoadUIElements(timeeventPostfix, s =>
        {
            TimeEventBackground.sprite = s;
        });
        ResourceManager.Instance.LoadUIElements(timeeventBarPostfix, s =>
        {
            TimeEventBar.sprite = s;
        });
    }

    /// <summary>
    /// Zero means not yet captured, so the first build records the menu's local position to restore
    /// for non-car speakers.
    /// </summary>
    Vector3 startPosition; 
    public void CreateOptionButtons(DialogueEntry currentDialogue, bool hideLast = true)
    {
        InitGraphicsElements();
        int optionsCount = 0;
        DialogueOptionsComponent lastOption = null;
        Actor act = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
        if (startPosition == Vector3.zero)
        {
            startPosition = gameObject.transform.localPosition;
        }
        // Menus for an actor of type Car are centred on the parent; any other actor, or an unknown
        // one, gets the recorded position back.
        if (act != null && act.Type == ActorType.Car)
        {
           
            gameObject.transform.localPosition = new Vector3(0f,0f);
        }
        else
        {
            gameObject.transform.localPosition = startPosition; 
        }
        if (hideCor!=null)
        {
            StopCoroutine(hideCor);
        }       
        DiamondsCounter.SetActive(false);
        TimeEventBackground.gameObject.SetActive(false);
        // Destroy takes effect at the end of the frame, and AnimateShow waits a second before
        // growing children, so the old buttons are gone by then.
        foreach (Transform child in OptionsContainer.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var link in currentDialogue.outgoingLinks)
        {
            var component = Instantiate(DialogueOptionPrefab, OptionsContainer.transform).GetComponent<DialogueOptionsComponent>();
            // The destination conversation and entry must exist, because the FirstOrDefault
            // results are dereferenced directly.
            var text = FlowManager.Instance.actualDatabase.conversations.Where(x => x.id == link.destinationConversationID).FirstOrDefault()
                            .dialogueEntries
                            .Where(x => x.id == link.destinationDialogueID).FirstOrDefault()
                            .MenuText;
              
            text = FlowManager.Instance.ReplaceVariablesInText(text);

            var condition = FlowManager.Instance.CheckIsCondition(link);
            // The counter appears once any link passes CheckIsCondition while neededCurrency
            // contains Diamonds, and nothing inside the loop hides it again.
            if (FlowManager.Instance.neededCurrency.Contains("Diamonds")&& condition)
            {
                DiamondsCounter.SetActive(true);
            }
            DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();
            // Only options whose InitOption returns true are counted, and lastOption ends up as
            // the last such option.
            if (component.InitOption(text, link, condition, DisableAndRemove))
            {
                optionsCount++;
                lastOption = component;
            }
        }

        // With one counted option or none, and with hideLast set, that option and the counter are
        // hidden, but the show animation still runs.
        if (optionsCount <= 1 && hideLast)
        {
            if (lastOption != null)
            {
                lastOption.gameObject.SetActive(false);
            }
            DiamondsCounter.SetActive(false);
        }

        StartCoroutine(AnimateShow(false));
    }

    /// <summary>
    /// In this timed version, when HideLastOptionForTime is set, the final link gets no button but
    /// is still taken on timeout. InitOption's result is ignored, and the counter shows whenever a
    /// shown link's condition holds.
    /// </summary>
    public void CreateOptionButtonsWithTime(DialogueEntry currentDialogue)
    {
        InitGraphicsElements();
        int optionsCount = 0;
        Actor act = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
        if (startPosition == Vector3.zero)
        {
            startPosition = gameObject.transform.localPosition;
        }
        if (act != null && act.Type == ActorType.Car)
        {
           
            gameObject.transform.localPosition = new Vector3(0f, 0f);
        }
        else
        {
            gameObject.transform.localPosition = startPosition;
        }
        if (hideCor != null)
        {
            StopCoroutine(hideCor);
        }        
        DiamondsCounter.SetActive(false);
        TimeEventBackground.gameObject.SetActive(false);
        foreach (Transform child in OptionsContainer.transform)
        {
            Destroy(child.gameObject);
        }
        // Last throws when the entry has no outgoing links.
        lastlink = currentDialogue.outgoingLinks.Last();
        foreach (var link in currentDialogue.outgoingLinks)
        {
            
            if (!currentDialogue.HideLastOptionForTime || link != lastlink)
            {
                optionsCount++;
                var component = Instantiate(DialogueOptionPrefab, OptionsContainer.transform).GetComponent<DialogueOptionsComponent>();
                var text = FlowManager.Instance.actualDatabase.conversations.Where(x => x.id == link.destinationConversationID).FirstOrDefault()
                                .dialogueEntries
                                .Where(x => x.id == link.destinationDialogueID).FirstOrDefault()
                                .MenuText;
                text = FlowManager.Instance.ReplaceVariablesInText(text);
                var condition = FlowManager.Instance.CheckIsCondition(link);
                if (condition)
                {
                    DiamondsCounter.SetActive(true);
                }
                DiamondsValue.text = ModelManager.Instance.Model.Diamonds.ToString();
                component.InitOption(text, link, condition, DisableAndRemove);
            }
        }
        StartCoroutine(AnimateShow(true));
    }

    /// <summary>
    /// Each option gets this as its callback, and the countdown calls it on expiry.
    /// </summary>
    public void DisableAndRemove()
    {
        if (timerCoroutine!=null)
        {
            StopCoroutine(timerCoroutine);
        }        
        hideCor = StartCoroutine(AnimateHide());
    }

    /// <summary>
    /// Fills the bar from 0 to 1 over the given number of seconds; for example, a time of 4 gives a
    /// rate of 0.25 per second. A time of 0 makes the rate infinite, so the countdown finishes
    /// after one frame.
    /// </summary>
    IEnumerator TimeEventAnimation(float time)
    {      
        TimeEventBar.fillAmount = 0f;
        TimeEventBackground.gameObject.SetActive(true);
        FlowManager.Instance.disableInput = false;
        float rateInit = 1 / time;
        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime * rateInit;
            TimeEventBar.fillAmount = Mathf.Lerp(0, 1, t);
            yield return null;
        }      

        // On expiry the final link is followed, even if it was hidden, and then the menu is
        // removed.
        FlowManager.Instance.NextDialogue(lastlink);
        DisableAndRemove();       
    }

    /// <summary>
    /// After a one-second pause, each option in turn grows from zero with BackOut easing at rate 5,
    /// about 0.2 seconds apiece. Three options therefore take about 0.6 seconds, and then the
    /// counter grows the same way.
    /// </summary>
    IEnumerator AnimateShow(bool timeEvent)
    {
        var rateInit = 5f;
        var t = 0.0f;
        foreach (Transform child in OptionsContainer.transform)
        {
            child.localScale = Vector3.zero;
        }
        DiamondsCounter.transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(1);
        foreach (Transform child in OptionsContainer.transform)
        {
            rateInit = 5f;
            t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime * rateInit;
                child.localScale = Tween.Lerp(Vector3.zero, Vector3.one, t, Easing.BackOut);
               yield return null;
            }
        }

        rateInit = 5f;
        t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime * rateInit;
            DiamondsCounter.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, t, Easing.BackOut);
            yield return null;
        }

        if (timeEvent)
        {
            // The countdown length comes from FlowManager's current dialogue at this moment, not
            // from the entry passed to the build method.
            timerCoroutine = StartCoroutine(TimeEventAnimation(FlowManager.Instance.currentDialogue.Value.Time));
        }
        else
        {
            FlowManager.Instance.disableInput = false;
        }
        // Passes the currency icon's world position to FlowManager once the menu is fully shown.
        FlowManager.Instance.currentDiamondCounterPosition = CurrencyImage.transform.position;
    }

    /// <summary>
    /// After 0.13 seconds the counter and timer are hidden, and all options shrink together at rate
    /// 3.33, taking about 0.3 seconds, before they are destroyed.
    /// </summary>
    IEnumerator AnimateHide()
    {
        var rateInit = 5f;
        var t = 0.0f;
        yield return new WaitForSeconds(.13f);
        rateInit = 3.3333333f;
        t = 0.0f;
        DiamondsCounter.SetActive(false);
        TimeEventBackground.gameObject.SetActive(false);
        while (t < 1.0f)
        {
            t += Time.deltaTime * rateInit;
            foreach (Transform child in OptionsContainer.transform)
            {
                child.localScale = Tween.Lerp(Vector3.one, Vector3.zero, t);
            }
            yield return null;
        }
        foreach (Transform child in OptionsContainer.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Called through ModelManager.IOnDiamondsChange so the counter text follows the model's
    /// diamond count.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        DiamondsValue.text = diamonds.ToString();
    }
}
