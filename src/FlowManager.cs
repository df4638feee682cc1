/*
 * Runs the reading of a branching story chapter. LoadBook loads the chapter through
 * ResourceManager, restores or seeds the Lua variables and picks the starting conversation and
 * entry. NextDialogue then follows links through the dialogue database, and RunFunction invokes
 * the handlers registered for the function of each non-group entry it reaches. The position
 * (conversation title, dialogue id and Lua variables) is written into the matching ReadedBook in
 * the model and saved. A reactive queue of hide animations fires a one-shot AfterHideAction when
 * it empties. Init must run before LoadBook because it creates the reactive properties and the
 * action dictionary; ShopConfig arrives through OnDownloadConfigEnd.
 */
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reached through the static Instance set in Awake; receives the shop config as a download-end
/// observer.
/// </summary>
public class FlowManager : ManagerBase, ShopConfigManager.IDownloadConfigEnd, IEventObserver
{
    public interface IChapterEnd : IEventObserver
    {
        /// <summary>
        /// nextStepName is the NextStepName of the BookEnd entry that ended the chapter; a later
        /// chapter's LoadBook starts from it.
        /// </summary>
        void OnChapterEnd(BookConfig bookConfig, ChapterConfig chapterConfig, string nextStepName);
    }

    public interface ILoadBook : IEventObserver
    {
        /// <summary>
        /// Raised once the chapter asset is loaded, with chapterConfig.UnicID(bookConfig), the book
        /// id, the chapter bundles and the book's UI bundle.
        /// </summary>
        void OnLoadBook(string unicID, string bookID, List<Bundle> assets, Bundle ui);
    }

    public interface INoEnoughPoints : IEventObserver
    {
        void NoEnoughPoints();
    }

    public interface IOnPremiumParticlesEnabled : IEventObserver
    {
        void EnableParticles(bool enable);
    }

    public interface IOnFlashParticlesEnabled : IEventObserver
    {
        void EnableFlashParticles(bool enable);
    }

    public interface IOpenPreviousBookPanel : IEventObserver
    {
        void OpenPreviousBookPanel();
    }

    public interface IWardrobeOpen : IEventObserver
    {
        void WardrobeOpen();
    }

    public interface IStepChapter : IEventObserver
    {
        /// <summary>
        /// Raised only when NextDialogue follows an explicitly passed link.
        /// </summary>
        void OnSteptChapter(string bookID, string chapterID, int chapterNumber, string stepTechnicalID, string stepPhrase);
    }

    /// <summary>
    /// Each event starts with an empty lambda so that raising it with no subscribers does not
    /// throw; the attribute tags it with the observer interface whose method it matches.
    /// </summary>
    [EventObservable(typeof(IChapterEnd))]
    private event Action<BookConfig, ChapterConfig, string> OnChapterEnd = (a, b, c) => { };

    [EventObservable(typeof(IOnPremiumParticlesEnabled))]
    private event Action<bool> EnableParticles = a => { };

    [EventObservable(typeof(IOnFlashParticlesEnabled))]
    private event Action<bool> EnableFlashParticles = a => { };

    [EventObservable(typeof(IOpenPreviousBookPanel))]
    private event Action OpenPreviousBookPanel = () => { };

    [EventObservable(typeof(IWardrobeOpen))]
    private event Action WardrobeOpen = () => { };

    [EventObservable(typeof(IStepChapter))]
    private event Action<string, string,int, string, string> OnSteptChapter = (a, b, c, d, e) => { };

    private ShopConfig ShopConfig { get; set; }

    public BookConfig BookConfig { get; set; }
    public ChapterConfig ChapterConfig { get; set; }


    public BookComponent actualBook;
    public DialogueDatabase actualDatabase;
    public ReadedBook readedBook;


    public ReadedBook previousBook;
    public BookConfig previousBookConfig;
    /// <summary>
    /// The reading position; both are null until Init creates them.
    /// </summary>
    public ReactiveProperty<Conversation> actualConversation;
    public ReactiveProperty<DialogueEntry> currentDialogue;

    /// <summary>
    /// Passed to DialogueLua when adding and removing the chat-mapper variables of a database.
    /// </summary>
    private List<DialogueDatabase> loadedDatabases = new List<DialogueDatabase>();

    /// <summary>
    /// Filled by CheckIsCondition from the last Condition or Continue entry it examined and kept
    /// until another such entry overwrites them.
    /// </summary>
    public int neededAmount;
    public string neededCurrency = string.Empty;
    public string neededString = "aaa";
    public bool showOptionWhenUnavailable = true;

    private const string diamondsVariableName = "GlobalData.Diamonds";
    private const string previousBookVariableName = "GlobalData.WasPreviousBookFinished";

    public bool showApprovedIcon;
    public bool disableInput;
    public bool isInTextingMode;
    public bool isInBrowserMode;
    public bool waitForActorHide;
    public bool isInBackToShop;


    /// <summary>
    /// One multicast delegate per ArticyFunction, built by RegisterAction and invoked by
    /// RunFunction.
    /// </summary>
    public Dictionary<ArticyFunction, Action> actions;

    /// <summary>
    /// Animations waiting to finish hiding; when the count drops to zero, OnHideAnimationFinished
    /// runs.
    /// </summary>
    public ReactiveCollection<IAnimateObject> elementsToHide = new ReactiveCollection<IAnimateObject>();

    [EventObservable(typeof(ILoadBook))]
    private event Action<string, string, List<Bundle>, Bundle> onLoadBook = (a, b, c, d) => { };
    [EventObservable(typeof(INoEnoughPoints))]
    private event Action NoEnoughPoints = () => { };
    public List<Sprite> defaultSetupForCharacter;

    /// <summary>
    /// Callbacks assigned from outside; WardrobeButtonEnable and BackToShopAction are invoked
    /// without a null check, so they must be set before RunFunction or OpenPreviousBook run.
    /// </summary>
    public Action InitVariable;
    public Action UpdateVariable;
    public Action LoadSavedEnviroment;
    public Action AfterHideAction;
    public Action<bool> WardrobeButtonEnable;
    public Action ShowWardrobeAction;
    public Action BackToShopAction;
    public Action WardrobeAction;
    public Action EnableHUD;
    public Action NoMoney;

    /// <summary>
    /// Round-robin counter shared by every call of GetRandomchoiceIndex.
    /// </summary>
    private int randomChoiceIndex;
    public Vector3 currentDiamondCounterPosition;
    public Vector3 currentTicketsCounterPosition;
    public override IEnumerator Init()
    {
        // Unity reads this in seconds, so the screen may dim after two minutes without input.
        Screen.sleepTimeout = 120;
        actualConversation = new ReactiveProperty<Conversation>();
        currentDialogue = new ReactiveProperty<DialogueEntry>();
        // Copies the event's delegate as it is now; handlers added to WardrobeOpen later are not
        // part of WardrobeAction.
        WardrobeAction = WardrobeOpen;
        actions = new Dictionary<ArticyFunction, Action>();
        InitializationState.Value = EManagerInitState.Initialized;
        // With false the current count is not emitted on subscribe, so only a real change down to
        // zero triggers the finish handler.
        elementsToHide.ObserveCountChanged(false)
                .Where(count => count == 0)
                .Subscribe(_ => OnHideAnimationFinished());
        yield return null;
    }

    /// <summary>
    /// Hiding elements call this when done; removing the last one fires OnHideAnimationFinished
    /// through the Init subscription.
    /// </summary>
    public void RemoveAnimationFromQueQue(IAnimateObject me)
    {
        elementsToHide.Remove(me);
    }

    public void AddAnimationToQueQue(IAnimateObject me)
    {
        elementsToHide.Add(me);
    }

    protected override void OnDestroy()
    {
        // Disposing the collection ends the count stream and with it the Init subscription.
        elementsToHide.Dispose();
    }

    protected override void Awake()
    {
        // Each Awake overwrites Instance, so the last FlowManager to awake is the one reached
        // statically.
        Instance = this;
        base.Awake();
    }
    public static FlowManager Instance { get; private set; }
    public void LoadBook(BookConfig bookConfig, ChapterConfig chapterConfig)
    {
        isInBackToShop = false;
        // The previous chapter's database variables are removed before the new chapter's are set
        // up.
        if (actualDatabase != null)
        {
            DialogueLua.RemoveChatMapperVariables(actualDatabase, loadedDatabases);
        }
        BookConfig = bookConfig;
        ChapterConfig = chapterConfig;
        // The load completes in a callback, so everything below runs only after the chapter asset
        // arrives.
        ResourceManager.Instance.LoadBookFromAssets(chapterConfig.BookInfo(), (book) =>
        {
            actualBook = book;
            actualDatabase = actualBook.BookDatabase;

            onLoadBook(chapterConfig.UnicID(bookConfig), bookConfig.ID, chapterConfig.Bundles, bookConfig.UI);

            DialogueLua.InitializeChatMapperVariables();
            // The saved record for this book and the loaded chapter number, or null if it was
            // never started.
            readedBook = ModelManager.Instance.Model.Books.Where(x => x.BookID == bookConfig.ID && x.ChapterNumber == actualBook.ChapterNumber).FirstOrDefault();
            // An unfinished record is resumed: its Lua state is replayed, diamonds are overwritten
            // with the model value, and the saved entry's function is run directly instead of
            // advancing past it.
            if (readedBook != null && !readedBook.BookWasFinished)
            {
                Lua.Run(readedBook.VariablesForLua);
                DialogueLua.SetVariable(diamondsVariableName, ModelManager.Instance.Model.Diamonds);
                actualConversation.Value = actualDatabase.GetConversation(readedBook.ActualStep);
                currentDialogue.Value = actualConversation.Value.dialogueEntries.Where(x => x.id == readedBook.ActualDialogID).FirstOrDefault();
                ModelManager.Instance.Model.ActualBook = readedBook;
                if (LoadSavedEnviroment != null)
                {
                    LoadSavedEnviroment();
                }
                RunFunction();
            }
            else
            {
                ReadedBook previousChapter = null;
                // Chapter 1 (or lower) starts from fresh database variables at the book's start
                // step.
                if (actualBook.ChapterNumber <= 1)
                {
                    DialogueLua.AddChatMapperVariables(actualDatabase, loadedDatabases);
                    actualConversation.Value = actualDatabase.GetConversation(actualBook.BookStartStep);
                    if (!string.IsNullOrEmpty(actualBook.PreviousBookID))
                    {
                        var previousBookConfig = ShopConfig.GetConfig(actualBook.PreviousBookID);
                        if (previousBookConfig != null)
                        {
                            // A previous book counts as finished only if the record of its last
                            // chapter (MaxChapterCount) has BookWasFinished set.
                            previousBook = ModelManager.Instance.Model.Books.Where(x => x.BookID == actualBook.PreviousBookID && x.ChapterNumber == previousBookConfig.MaxChapterCount).FirstOrDefault();
                            DialogueLua.SetVariable(previousBookVariableName, (previousBook != null && previousBook.BookWasFinished));
                        }
                    }
                }
                else
                {
                    // A later chapter inherits the Lua state of chapter N-1 and starts at the step
                    // that chapter ended on, falling back to the start step if no conversation has
                    // that name.
                    previousChapter = ModelManager.Instance.Model.Books.Where(x => x.BookID == bookConfig.ID && x.ChapterNumber == (chapterConfig.ChapterNumber - 1)).FirstOrDefault();
                    Lua.Run(previousChapter.VariablesForLua);
                    DialogueLua.SetVariable(diamondsVariableName, ModelManager.Instance.Model.Diamonds);
                    actualConversation.Value = actualDatabase.GetConversation(previousChapter.NextStepName);
                    if (actualConversation.Value == null)
                    {
                        actualConversation.Value = actualDatabase.GetConversation(actualBook.BookStartStep);
                    }
                }
                // A new record is created, or a finished one is reset; for example replaying a
                // finished chapter 3 clears its actors, wardrobe, names and items, then copies
                // them from chapter 2.
                if (readedBook == null)
                {
                    var newBook = new ReadedBook(bookConfig, chapterConfig, actualConversation.Value.Title, actualBook.BookStartStep);
                    ModelManager.Instance.Model.AddBook(newBook);
                    readedBook = newBook;
                }
                else
                {
                    readedBook.BookWasFinished = false;
                    readedBook.Actors.Clear();
                    readedBook.WardrobeElements.Clear();
                    readedBook.ActorsNames.Clear();
                    readedBook.CollectedItems.Clear();
                    readedBook.WardrobeEnabled = false;
                }
                if (previousChapter != null)
                {
                    // Actors, wardrobe elements and names are cloned item by item, while collected
                    // items are added as the same references.
                    readedBook.Actors.AddRange(previousChapter.Actors.Select(item => (ActorCustomization)item.Clone()).ToList());
                    readedBook.WardrobeElements.AddRange(previousChapter.WardrobeElements.Select(item => (WardrobeForActor)item.Clone()).ToList());
                    readedBook.ActorsNames.AddRange(previousChapter.ActorsNames.Select(item => (ActorNameContainer)item.Clone()).ToList());
                    readedBook.CollectedItems.AddRange(previousChapter.CollectedItems);
                    readedBook.WardrobeEnabled = previousChapter.WardrobeEnabled;
                }



                // Entry 0 becomes the position only as the launch point: NextDialogue advances
                // along its first link, so entry 0's own function is not run.
                if (actualConversation.Value != null && actualConversation.Value.dialogueEntries.Count > 0)
                {
                    currentDialogue.Value = actualConversation.Value.dialogueEntries[0];
                }


                NextDialogue();
                ModelManager.Instance.Model.ActualBook = readedBook;

                // Writes the position into readedBook, which is already in the model at this
                // point.
                SaveCurrentProgress();
            }
            if (InitVariable != null)
            {
                InitVariable();
            }
            if(EnableHUD != null)
            {
                EnableHUD();
            }

            ModelManager.Instance.SaveGame();
        });
    }

    public void OnDownloadConfigEnd(ShopConfig shopConfig)
    {
        ShopConfig = shopConfig;
    }

    /// <summary>
    /// With no link the current entry's first outgoing link is followed; a passed link marks a
    /// player step and raises the step event.
    /// </summary>
    public void NextDialogue(Link outgoingLink = null)
    {
        bool checkForStep = outgoingLink != null;
        if (outgoingLink == null)
        {
            outgoingLink = currentDialogue.Value.outgoingLinks[0];
        }

        // Taken from the entry being left: progress is saved only when leaving a non-group entry.
        var waitForNextStep = !currentDialogue.Value.isGroup;
        actualConversation.Value = actualDatabase.conversations.Where(x => x.id == outgoingLink.destinationConversationID).FirstOrDefault();
        currentDialogue.Value = actualConversation.Value.dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault();

        // Group entries are passed through by their first link until a non-group entry is reached.
        while (currentDialogue.Value.isGroup)
        {
            outgoingLink = currentDialogue.Value.outgoingLinks[0];
            actualConversation.Value = actualDatabase.conversations.Where(x => x.id == outgoingLink.destinationConversationID).FirstOrDefault();
            currentDialogue.Value = actualConversation.Value.dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault();
        }

        // Cheat skipping auto-advances through single-link entries, and in ChapterSkip through
        // branches too; it stops at BookEnd, NameInput and Minigame, at a ChapterSkip branch
        // holding a Condition option, and in SkipToChoiceWithScenes also at Choice, Wardrobe,
        // AddCharacter and Background.
        if (CheatManager.Instance != null && CheatManager.Instance.skipMode > SkipMode.Instant && currentDialogue.Value.outgoingLinks.Count == 1)
        {
            while (currentDialogue.Value.outgoingLinks.Count == 1 || CheatManager.Instance.skipMode == SkipMode.ChapterSkip)
            {
                if (CheatManager.Instance.skipMode == SkipMode.ChapterSkip && currentDialogue.Value.outgoingLinks.Count > 1 && CheckForConditionOptions()) break;
                if (currentDialogue.Value.FunctionID == ArticyFunction.BookEnd || currentDialogue.Value.FunctionID == ArticyFunction.NameInput || currentDialogue.Value.FunctionID == ArticyFunction.Minigame)
                {
                    break;
                }
                if (CheatManager.Instance.skipMode == SkipMode.SkipToChoiceWithScenes)
                {
                    if (currentDialogue.Value.FunctionID == ArticyFunction.Choice) break;
                    else if (currentDialogue.Value.FunctionID == ArticyFunction.Wardrobe) break;
                    else if (currentDialogue.Value.FunctionID == ArticyFunction.AddCharacter) break;
                    else if (currentDialogue.Value.FunctionID == ArticyFunction.Background) break;
                }
                foreach (var item in currentDialogue.Value.outgoingLinks)
                {
                    // Called for its side effect of filling the needed fields; the result is
                    // ignored.
                    CheckIsCondition(item);

                }
                // Branches are taken in turn; with three links and the counter at 0 the picks run
                // 1, 2, 0.
                outgoingLink = currentDialogue.Value.outgoingLinks[GetRandomchoiceIndex(currentDialogue.Value.outgoingLinks.Count)];
                actualConversation.Value = actualDatabase.conversations.Where(x => x.id == outgoingLink.destinationConversationID).FirstOrDefault();
                currentDialogue.Value = actualConversation.Value.dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault();
            }
        }

        if (!currentDialogue.Value.isGroup)
        {
            // AddStepInformationToDeltaDNA reads currentDialogue, so it must run after the move to
            // the new entry.
            if (checkForStep)
            {
                AddStepInformationToDeltaDNA();
            }
            RunFunction();
        }
        if (UpdateVariable != null)
        {
            UpdateVariable();
        }

        if (waitForNextStep)
        {
            SaveCurrentProgress();
        }
    }

    /// <summary>
    /// True if any outgoing link leads to a Condition entry; the local currentDialogue hides the
    /// reactive field inside the loop.
    /// </summary>
    private bool CheckForConditionOptions()
    {
        foreach (var item in currentDialogue.Value.outgoingLinks)
        {
            var conversation = actualDatabase.conversations.Where(x => x.id == item.destinationConversationID).FirstOrDefault();
            var currentDialogue = conversation.dialogueEntries.Where(x => x.id == item.destinationDialogueID).FirstOrDefault();
            if (currentDialogue.FunctionID == ArticyFunction.Condition)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Not random: the shared counter is incremented and wrapped to zero at maxIndex. With the
    /// counter at 2 and maxIndex 2 it becomes 3 and wraps to 0; maxIndex 1 returns 0 without
    /// touching it.
    /// </summary>
    private int GetRandomchoiceIndex(int maxIndex)
    {
        if (maxIndex == 1)
            return 0;
        else
        {
            randomChoiceIndex++;
            if (randomChoiceIndex >= maxIndex)
            {
                randomChoiceIndex = 0;
            }
            return randomChoiceIndex;
        }
    }

    /// <summary>
    /// The flag is stored for the hide handlers to read; with nothing queued, the after-hide action
    /// runs at once.
    /// </summary>
    public void RunHideAnimation(bool waitForActorHide = false)
    {
        this.waitForActorHide = waitForActorHide;
        if (elementsToHide.Count == 0)
        {
            OnHideAnimationFinished();
            return;
        }
        // Walking backwards keeps indices valid if an element removes itself from the collection
        // during Hide.
        for (int i = elementsToHide.Count - 1; i >= 0; i--)
        {
            elementsToHide[i].Hide();
        }
    }
    public void EnablePremiumParticles(bool enable)
    {
        EnableParticles(enable);
    }

    public void EnableBurstParticles(bool enable)
    {
        EnableFlashParticles(enable);
    }

    /// <summary>
    /// AfterHideAction is one-shot: it is cleared after each run.
    /// </summary>
    private void OnHideAnimationFinished()
    {
        if (AfterHideAction != null)
        {
            AfterHideAction();
        }
        AfterHideAction = null;
    }

    

    /// <summary>
    /// The purchase is keyed by book, chapter, current conversation and dialogue id; the list is
    /// created on first use and written to disk only by a later SaveGame.
    /// </summary>
    public void SavePurchase(int dialogueID, string itemName = "")
    {

        SavedPurchases savedPurchases = new SavedPurchases
        {
            BookID = readedBook.BookID,
            ChapterNumber = readedBook.ChapterNumber,
            ConversationID = actualConversation.Value.id,
            DialogueID = dialogueID,
            ItemName = itemName,
        };
        if(ModelManager.Instance.Model.SavedPurchases == null)
        {
            ModelManager.Instance.Model.SavedPurchases = new List<SavedPurchases>();
        }
        ModelManager.Instance.Model.SavedPurchases.Add(savedPurchases);
    }

    /// <summary>
    /// Matches on the same four keys that SavePurchase stores.
    /// </summary>
    public bool CheckPurchaseWasBought(int dialogueID)
    {
        if(ModelManager.Instance.Model.SavedPurchases == null)
        {
            return false;
        }

        return ModelManager.Instance.Model.SavedPurchases.Exists(x => x.BookID == readedBook.BookID && x.ChapterNumber == readedBook.ChapterNumber && x.ConversationID == actualConversation.Value.id && x.DialogueID == dialogueID);
    }

    /// <summary>
    /// Ignores chapter and conversation: an item name bought anywhere in the book counts.
    /// </summary>
    public bool CheckCustomizationItemWasBought(int dialogueID, string itemName)
    {
        if (ModelManager.Instance.Model.SavedPurchases == null)
        {
            return false;
        }

        return ModelManager.Instance.Model.SavedPurchases.Exists(x => x.BookID == readedBook.BookID && x.ItemName == itemName);
    }

    /// <summary>
    /// Expects the record for the current book and chapter to exist, as LoadBook creates it first.
    /// </summary>
    private void SaveCurrentProgress()
    {
        var progres = ModelManager.Instance.Model.Books.Where(x => x.BookID == BookConfig.ID && x.ChapterNumber == actualBook.ChapterNumber).FirstOrDefault();
        progres.ActualStep = actualConversation.Value.Title;
        progres.ActualDialogID = currentDialogue.Value.id;
        progres.VariablesForLua = SaveManager.ReturnVariableData();
        ModelManager.Instance.SaveGame();

    }

    /// <summary>
    /// Resolves the link's target entry. A Condition copies its requirement, lowercasing
    /// NeededString and keeping the old one when it is null. A Continue already bought returns
    /// false without updating; otherwise its cost is mapped through the tier table. Returns true
    /// for Condition or Continue.
    /// </summary>
    public bool CheckIsCondition(Link outgoingLink)
    {
        var conversation = actualDatabase.conversations.Where(x => x.id == outgoingLink.destinationConversationID).FirstOrDefault();
        var currentDialogue = conversation.dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault();
        if (currentDialogue.FunctionID == ArticyFunction.Condition)
        {
            neededCurrency = currentDialogue.VariableName;
            neededAmount = currentDialogue.NeededValue;
            if (currentDialogue.NeededString != null)
                neededString = currentDialogue.NeededString.ToLower();
            showOptionWhenUnavailable = currentDialogue.ShowWhenUnavailable;
        }
        if (currentDialogue.FunctionID == ArticyFunction.Continue)
        {
            if (CheckPurchaseWasBought(currentDialogue.id)) return false;
            neededCurrency = currentDialogue.VariableName;
            neededAmount = currentDialogue.Cost;
            neededAmount = ModelManager.Instance.DeltaParameters.GetTierValue(currentDialogue.Cost);
        }

        return currentDialogue.FunctionID == ArticyFunction.Continue || currentDialogue.FunctionID == ArticyFunction.Condition;
    }

    /// <summary>
    /// += builds a new delegate, so the combined one is stored back under the type; handlers then
    /// run in registration order.
    /// </summary>
    public void RegisterAction(ArticyFunction type, Action action)
    {
        if (actions.TryGetValue(type, out Action _action))
        {
            actions.Remove(type);
            _action += action;
            actions.Add(type, _action);
        }
        else
        {
            actions.Add(type, action);
        }
    }

    /// <summary>
    /// Reapplies the saved environment and reruns the current entry's function without advancing.
    /// </summary>
    public void BackFromWardrobe()
    {
        if(LoadSavedEnviroment != null)
        {
            LoadSavedEnviroment();
        }
        RunFunction();
    }

    public void AddStepInformationToDeltaDNA()
    {
       // The step phrase prefers MenuText, then DialogueText, and is empty when both are missing.
       string stepPhrase = string.Empty;
        if(!string.IsNullOrEmpty(currentDialogue.Value.MenuText))
        {
            stepPhrase = currentDialogue.Value.MenuText;
        }
        else if (!string.IsNullOrEmpty(currentDialogue.Value.DialogueText))
        {
            stepPhrase = currentDialogue.Value.DialogueText;
        }
        OnSteptChapter(readedBook.BookID,readedBook.ChapterID,readedBook.ChapterNumber,currentDialogue.Value.ArticyId, stepPhrase);
    }

    /// <summary>
    /// The wardrobe button is disabled first; registered handlers then run before the built-in
    /// handling of BookEnd, previousBook and hasPreviousBook.
    /// </summary>
    private void RunFunction()
    {
        
        ArticyFunction function = currentDialogue.Value.FunctionID;
        Debug.Log(function.ToString());
        WardrobeButtonEnable(false);
        if (actions.TryGetValue(function, out Action action))
        {
            action();
        }
        switch (function)
        {
            case ArticyFunction.BookEnd:
                OnChapterEnd(BookConfig, ChapterConfig, currentDialogue.Value.NextStepName);
                break;
            case ArticyFunction.previousBook:
                LoadDataFromPreviousBook();
                break;
            case ArticyFunction.hasPreviousBook:
                OpenPreviousBook();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Replays the previous book's Lua state when found, then advances in every case.
    /// </summary>
    private void LoadDataFromPreviousBook()
    {
        if (!string.IsNullOrEmpty(actualBook.PreviousBookID))
        {
            var previousBookConfig = ShopConfig.GetConfig(actualBook.PreviousBookID);
            // The previous book's data is taken from its last chapter; when there is no such
            // config or record, reading simply goes on without it.
            previousBook = ModelManager.Instance.Model.Books.Where(x => x.BookID == actualBook.PreviousBookID && x.ChapterNumber == previousBookConfig?.MaxChapterCount).FirstOrDefault();
            if (previousBook != null)
            {
                Lua.Run(previousBook.VariablesForLua);
            }
        }
        NextDialogue();
    }


    private void OpenPreviousBook()
    {
        if (!string.IsNullOrEmpty(actualBook.PreviousBookID))
        {
            // Stored so the previous-book panel can read it after the return to the shop.
            previousBookConfig = ShopConfig.GetConfig(actualBook.PreviousBookID);

            BackToShopAction();
            OpenPreviousBookPanel();
        }
    }

    public void NoPointsForThisChoice()
    {
        NoEnoughPoints();
    }

    /// <summary>
    /// Replaces each "V:name;" marker with the Lua variable's string value. For "Hi V:Name; !" with
    /// Name set to Ann, the removed span is 4 + 3 characters (the name plus "V:" and ";"), giving
    /// "Hi Ann !". A "V:" without a later ";" ends the loop.
    /// </summary>
    public string ReplaceVariablesInText(string text)
    {
        string resultText = text;
        int searchFrom = 0;
        while (resultText.IndexOf("V:", searchFrom) >= 0 && resultText.IndexOf(";", resultText.IndexOf("V:", searchFrom)) >= 0)
        {
            text = resultText;
            int variableNameStart = text.IndexOf("V:", searchFrom);
            string varible = text.Remove(0, variableNameStart + 2);
            string variableName = varible.Split(new char[] { ';' })[0];
            // The search goes on after the inserted value, so a value holding "V:" is left as it is.
            string value = DialogueLua.GetVariable(variableName).asString;
            resultText = text.Remove(variableNameStart, variableName.Length + 3).Insert(variableNameStart, value);
            searchFrom = variableNameStart + value.Length;
        }

        return resultText;
    }
}
