/*
 * Shows dialogue entries as a chat-style list of message bubbles on a canvas that fades in and
 * out. Once all managers report ready, it registers start, show-line and end actions with
 * FlowManager. Starting saves the title and the viewing actor into the current book and queues
 * Show after FlowManager's hide animation. Each displayed entry becomes a right or left bubble and
 * is appended to the book's saved history. If a line arrives while texting mode is off, that
 * history is replayed before the current entry. Taps go through NextCoroutine, which skips an
 * animating bubble, follows a single link, or builds option buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UniRx;
using UnityEngine;

public class TextingPresenter : MonoBehaviour, IAnimateObject
{
    public CanvasGroup canvas;
    public TextingMenuComponent menuComponent;

    public TextingMessageComponent messageLeftPrefab;
    public TextingMessageComponent messageRightPrefab;
    public GameObject nextButton;

    public TextMeshProUGUI conversationName;
    public GameObject messageContainer;
    public GameObject space;
    public TextMeshProUGUI tapMessage;
    public GameObject topBar;

    /// <summary>
    /// Most recently created bubble; NextCoroutine checks its dots to decide whether a tap only
    /// skips its animation.
    /// </summary>
    TextingMessageComponent actualFragment;
    /// <summary>
    /// Actor whose messages go on the right; set by StartTexting or StartFromHistory before any
    /// bubble is built.
    /// </summary>
    Actor whoSeeScreen;
    /// <summary>
    /// Speaker of the previous bubble, used to group consecutive messages from the same actor
    /// without a spacer.
    /// </summary>
    Actor oldActor;

    /// <summary>
    /// Subscriptions made in Bind, disposed in Unbind when the object is destroyed.
    /// </summary>
    readonly List<IDisposable> binds = new List<IDisposable>();

    protected void Awake()
    {
        // The canvas starts transparent and inactive; ShowTexting activates it and fades it in.
        canvas.alpha = 0;
        canvas.gameObject.SetActive(false);
        Bind();
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    void Start()
    {
        var screenHeight = (canvas.transform as RectTransform).rect.height;
        var safeAreaHeight = (Screen.height - Screen.safeArea.height) / (Screen.height / screenHeight * 2f);
        if(safeAreaHeight < 0)
        {
            safeAreaHeight = 0;
        }

        safeAreaHeight = 100f;
        (topBar.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, safeAreaHeight + (topBar.transform as RectTransform).rect.height);
    }

    void Bind()
    {
        // Where(a => a) skips false values, so the flow actions are registered only after the
        // managers, including FlowManager.Instance, report ready.
        binds.Add(
            InitGameBehaviour.AllManagersInitialized.Where(a => a).Subscribe(_ =>
            {
                RegisterFunctions();
            }));
    }

    void Unbind()
    {
        // Walks backwards so that RemoveAt never shifts an entry that has not been disposed yet.
        for(int i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.TextingStart, StartTexting);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogInTexting, ShowDialogInTexting);
        FlowManager.Instance.RegisterAction(ArticyFunction.TextingEnd, EndTexting);
    }

    public void Hide()
    {
        // Leaves texting mode and drops any option buttons before the fade-out coroutine starts.
        FlowManager.Instance.isInTextingMode = false;
        menuComponent.OptionsContainer.Clear();
        StartCoroutine(HideTexting());
    }

    public void Show()
    {
        StartCoroutine(ShowTexting(false));
    }

    public void ShowFromHistory()
    {
        StartCoroutine(ShowTexting(true));
    }

    void StartTexting()
    {
        // The entry that starts texting carries the conversation title in its DialogueText and the
        // viewing actor in its ActorID.
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        FlowManager.Instance.isInTextingMode = true;
        conversationName.text = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.DialogueText);
        // Title and viewer id are saved into the book so StartFromHistory and LoadTextsFromHistory
        // can rebuild the screen later.
        ModelManager.Instance.Model.ActualBook.conversationTextingTitle = conversationName.text;
        ModelManager.Instance.Model.ActualBook.whoSeeScreenInTexting = currentDialogue.ActorID;
        whoSeeScreen = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
        // If the actor id matches no database actor, only an error is logged, and isInTextingMode
        // stays true with no screen shown.
        if(whoSeeScreen != null)
        {
            // Show runs once FlowManager's hide animation finishes.
            FlowManager.Instance.AfterHideAction += Show;
            FlowManager.Instance.RunHideAnimation();
        }
        else
        {
            Debug.LogError("Can't recognize actor whoes should watch at screen.");
        }
    }

    /// <summary>
    /// Same as StartTexting, but it resolves the viewer from the saved id and replays the saved
    /// history instead of advancing the dialogue.
    /// </summary>
    void StartFromHistory()
    {
        FlowManager.Instance.isInTextingMode = true;
        var book = ModelManager.Instance.Model.ActualBook;

        whoSeeScreen = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == book.whoSeeScreenInTexting).FirstOrDefault();
        if(whoSeeScreen != null)
        {
            FlowManager.Instance.AfterHideAction += ShowFromHistory;
            FlowManager.Instance.RunHideAnimation();
        }
        else
        {
            Debug.LogError("Can't recognize actor whoes should watch at screen.");
        }
    }

    void EndTexting()
    {
        FlowManager.Instance.isInTextingMode = false;
        ModelManager.Instance.Model.ActualBook.conversationTextingTitle = string.Empty;
        // Clears the saved title and history so a later conversation does not replay these
        // messages; null-conditional because the list may never have been created.
        ModelManager.Instance.Model.ActualBook.oldTextsInTexting?.Clear();
        GoToNextDialogue();
    }

    void ShowDialogInTexting()
    {
        // Texting mode is off here when a show-line action arrives without a preceding start, so
        // the view is rebuilt from the book's saved title, viewer and history.
        if(!FlowManager.Instance.isInTextingMode)
        {
            FlowManager.Instance.isInTextingMode = true;
            StartFromHistory();
        }
        else
        {
            var currentDialogue = FlowManager.Instance.currentDialogue.Value;
            ShowDialogueFragment(currentDialogue);
        }
    }

    /// <summary>
    /// Adds one bubble for the entry and records it in the book's history.
    /// </summary>
    void ShowDialogueFragment(DialogueEntry currentDialogue)
    {
        tapMessage.text = "Tap to continue";
        var message = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.DialogueText);
        // Falls back to MenuText when the entry has no DialogueText.
        if(string.IsNullOrEmpty(message))
        {
            message = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.MenuText);
        }

        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
        // isOld is true when the same actor spoke last. For speakers A, A, B this gives: spacer,
        // A, A (old), spacer, B.
        var isOld = oldActor == actor;
        oldActor = actor;
        if(!isOld)
        {
            Instantiate(space, messageContainer.transform);
        }
        // Messages from the viewing actor use the right prefab, and all others use the left one.
        actualFragment = Instantiate(actor == whoSeeScreen? messageRightPrefab: messageLeftPrefab, messageContainer.transform);

        Color color = Color.white;
        if(actor != whoSeeScreen && !string.IsNullOrEmpty(currentDialogue.BackColor))
        {
            ColorUtility.TryParseHtmlString(currentDialogue.BackColor, out color);
        }

        color = Color.white;

        var name = actor.Name;
        // A display name saved in readedBook's ActorsNames for this actor's technical name
        // overrides the database name.
        var container = FlowManager.Instance.readedBook.ActorsNames.Where(x => x.TechnicalID == actor.TechnicalName).FirstOrDefault();
        if(container != null)
        {
            name = container.CurrentName;
        }

        actualFragment.Init(name, message, isOld, color, true, nextButton);

        // Stores the raw BackColor string rather than the parsed color, so the replay parses it
        // again.
        var textingData = new TextingData()
        {
            actorName = name,
            message = message,
            isOld = isOld,
            isPlayer = actor == whoSeeScreen,
            color = currentDialogue.BackColor
        };

        if(ModelManager.Instance.Model.ActualBook.oldTextsInTexting == null)
        {
            ModelManager.Instance.Model.ActualBook.oldTextsInTexting = new List<TextingData>();
        }
        ModelManager.Instance.Model.ActualBook.oldTextsInTexting.Add(textingData);
    }

    void LoadTextsFromHistory()
    {
        var book = ModelManager.Instance.Model.ActualBook;

        // Rebuilds the bubbles saved in the book, then shows the current entry on top of them.
        conversationName.text = book.conversationTextingTitle;

        // The history list may be null in saved data, as in ShowDialogueFragment.
        if(book.oldTextsInTexting == null)
        {
            book.oldTextsInTexting = new List<TextingData>();
        }
        // The closing ShowDialogueFragment call appends a fresh record for the current entry, so
        // the last saved record is removed first to avoid counting it twice.
        if(book.oldTextsInTexting.Count > 0)
        {
            book.oldTextsInTexting.RemoveAt(book.oldTextsInTexting.Count - 1);
        }


        foreach(var text in book.oldTextsInTexting)
        {
            // Spacers are recreated from the saved isOld flags, just as in live display.
            if(!text.isOld)
            {
                Instantiate(space, messageContainer.transform);
            }

            Color color = Color.white;
            if(!text.isPlayer && !string.IsNullOrEmpty(text.color))
            {
                ColorUtility.TryParseHtmlString(text.color, out color);
            }

            color = Color.white;

            var fragment = Instantiate(text.isPlayer ? messageRightPrefab : messageLeftPrefab, messageContainer.transform);

            // Replayed bubbles get false and no next button, unlike the live call in
            // ShowDialogueFragment.
            fragment.Init(text.actorName, text.message, text.isOld, color, false, null);
        }

        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        ShowDialogueFragment(currentDialogue);
    }

    public void GoToNextDialogue()
    {
        StartCoroutine(NextCoroutine());
    }

    void DisableAllViews()
    {
        nextButton.SetActive(false);
    }

    IEnumerator NextCoroutine()
    {
        // Waits one frame before checking the fragment and option state.
        yield return null;

        // While the latest bubble still shows its dots, a tap only skips its animation and does
        // not advance.
        if(actualFragment != null && actualFragment.dots.gameObject.activeInHierarchy)
        {
            actualFragment.Skip();
            yield break;
        }

        // With exactly one outgoing link the dialogue advances directly. With zero links neither
        // branch advances, so nothing happens.
        if(FlowManager.Instance.currentDialogue.Value.outgoingLinks.Count == 1)
        {
            DisableAllViews();
            FlowManager.Instance.NextDialogue();
        }
        else
        {
            // Option buttons are built only once, when several links exist and none are shown yet;
            // the tap prompt changes and the next button is hidden.
            if(menuComponent.OptionsContainer.Count == 0 && FlowManager.Instance.currentDialogue.Value.outgoingLinks.Count > 1)
            {
                tapMessage.text = "Select one option";
                menuComponent.CreateOptionButtons(FlowManager.Instance.currentDialogue.Value, messageContainer.transform);
                nextButton.SetActive(false);
            }

            // Lets the option container settle for a frame before its count is read.
            yield return null;

            // When exactly one option is in the container, its link is followed without asking,
            // and the buttons are destroyed first.
            if(menuComponent.OptionsContainer.Count == 1)
            {
                var link = menuComponent.OptionsContainer[0].GetComponent<TextingOptionComponent>().OutgoingLink;
                DisableAllViews();

                foreach(var item in menuComponent.OptionsContainer)
                {
                    Destroy(item.gameObject);
                }

                FlowManager.Instance.NextDialogue(link);
            }

        }
    }

    IEnumerator ShowTexting(bool loadHistory)
    {
        yield return null;

        // Registers with FlowManager's animation queue; HideTexting removes it again at the end.
        FlowManager.Instance.AddAnimationToQueQue(this);

        canvas.gameObject.SetActive(true);
        canvas.alpha = 0;
        canvas.transform.localScale = Vector3.zero;

        // ti grows by deltaTime times 2, so the fade and scale-up take about half a second. At 60
        // fps that is about 15 frames, each adding about 0.033.
        float rateInit = 2;
        float ti = 0;
        while(ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            canvas.alpha = Mathf.Lerp(0, 1, ti);
            canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.zero, Vector3.one, ti);
            yield return null;
        }

        // The last step can push ti past 1, so the final scale and alpha are set exactly.
        canvas.transform.localScale = Vector3.one;
        canvas.alpha = 1;
        canvas.interactable = true;

        // A fresh start advances the dialogue, while a history start replays the saved bubbles
        // instead.
        if(!loadHistory)
        {
            GoToNextDialogue();
        }
        else
        {
            LoadTextsFromHistory();
        }
    }

    IEnumerator HideTexting()
    {
        yield return null;

        // Mirrors ShowTexting: about half a second from full to zero.
        float rateInit = 2;
        float ti = 0;
        while(ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            canvas.alpha = Mathf.Lerp(1, 0, ti);
            canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.one, Vector3.zero, ti);
            yield return null;
        }
        // Scale goes back to one once the canvas is invisible.
        canvas.transform.localScale = Vector3.one;

        foreach(Transform item in messageContainer.transform)
        {
            // All bubbles and spacers are destroyed, so the next session starts empty.
            Destroy(item.gameObject);
        }

        canvas.alpha = 0;
        canvas.interactable = false;

        FlowManager.Instance.RemoveAnimationFromQueQue(this);
        canvas.gameObject.SetActive(false);
    }

}
