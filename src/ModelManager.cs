/*
 * Keeps the player's save (Model, a PlayerData) and its diamonds and keys, and stores it in
 * PlayerPrefs and in a remote database keyed by the signed-in user ID. Init builds the database
 * client, restores a saved string list, then loads the save; the load callback marks the manager
 * initialized, raises onLoadSave and starts KeyChecker. Sign-in and link callbacks switch UserID
 * and, when the account differs from the save, fetch the remote save and raise onSelectModel so a
 * listener picks local or remote. Currency methods change Model and raise observable events. Code
 * that reads DeltaParameters needs OnConnectingEnd to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Commons;
using Assets._CrimeStories._Scripts.Controllers.Games;
using Assets._CrimeStories._Scripts.Controllers.Logic;
using Assets._CrimeStories._Scripts.Controllers.Loggers;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Firebase.Auth;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Random = UnityEngine.Random;


internal class ModelManager : SerializeManager<PlayerData>,
    SerializeManager<PlayerData>.ICreateNewSave,
    AuthManager.IOnSingIn,
    AuthManager.IOnSignInSocials,
    AuthManager.IOnSignInFacebook,
    AuthManager.IOnLinkInFacebook,
    AuthManager.IOnUnLinkFacebook,
    AuthManager.IOnLinkInSocials,
    DeltaDNAManager.IConnectingEnd,
    DeltaDNAManager.IGetDeltaDNAUserID,
    FlowManager.IChapterEnd,
    ShopConfigManager.IDownloadConfigEnd,
    IEventObserver
{
    /// <summary>
    /// Written only by GetDeltaDNAUserID.
    /// </summary>
    public string DeltaID;

    public GiftConfig Gift;

    /// <summary>
    /// When false, SaveGame returns at once, so neither the save list nor the save itself is
    /// written.
    /// </summary>
    [SerializeField] private bool ShouldSave = true;

    /// <summary>
    /// Minimum gap in milliseconds between two unforced remote saves; see the private SaveRemote.
    /// </summary>
    [SerializeField] private float RemoveSaveInterval = 2000f;

    /// <summary>
    /// Persisted to PlayerPrefs under the "debug_saves" keys by SaveSavesToPrefs and restored by
    /// LoadSavesFromPrefs.
    /// </summary>
    public List<string> Saves = new List<string>();
    private ShopConfig ShopConfig { get; set; }
    private string UserID { get; set; }
    private GoogleDatabase Database { get; set; }


    /// <summary>
    /// Time of the last remote save that was started. Init sets it to MinValue, so the first
    /// unforced save is never throttled.
    /// </summary>
    private DateTime LaseSaveTime { get; set; }

    /// <summary>
    /// Stays null until OnConnectingEnd runs. KeyChecker waits for it, but IsKeyLimit dereferences
    /// it directly.
    /// </summary>
    public AppConfig DeltaParameters { get; private set; }

    public static ModelManager Instance { get; private set; }

#pragma warning disable 67
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check. The first
    /// action passed keeps the local save and the second adopts the remote one.
    /// </summary>
    [EventObservable(typeof(ISelectModel))]
    private event Action<Action, Action> onSelectModel = (a, b) => { };

    [EventObservable(typeof(IChangeModel))]
    private event Action<PlayerData> onChangeModel = a => { };

    [EventObservable(typeof(IOnRemoteSaveAvailabe))]
    private event Action onRemoteSaveAvailabe = () => { };

    [EventObservable(typeof(IOnSpendDiamond))]
    private event Action<ReadedBook, int> onSpendDiamond = (a, b) => { };

    [EventObservable(typeof(IOnDiamondsChange))]
    private event Action<int> OnDiamondsChange = delegate(int a) { };

    [EventObservable(typeof(IOnDiamondsBuy))]
    private event Action<int, int> OnDiamondsBuy = (a, b) => { };

    [EventObservable(typeof(IOnTicketssBuy))]
    private event Action<int, int> OnTicketsBuy = (a, b) => { };

    
    [EventObservable(typeof(IOnSpendKeys))]
    private event Action<ReadedBook, int> onSpendKeys = (a, b) => { };

    [EventObservable(typeof(IOnKeysChange))]
    private event Action<int> OnKeysChange = delegate(int a) { };
    
    [EventObservable(typeof(INoDiamonds))]
    private event Action OnNoDiamonds = () => { };
    

    [EventObservable(typeof(IOnCooldownTimeChange))]
    private event Action<int> OnCooldownTimeChange = delegate(int a) { };

    [EventObservable(typeof(ILoadSave))]
    private event Action<PlayerData> onLoadSave = a => { };
#pragma warning restore 67

    /// <summary>
    /// Initialized is set inside Load's callback, not when this coroutine finishes. Anything
    /// waiting on InitializationState therefore waits for the load itself.
    /// </summary>
    public override IEnumerator Init()
    {
        LaseSaveTime = DateTime.MinValue;


        Database = new GoogleDatabase(StartCoroutine,
            "https://game-db-dev.example/");

        LoadSavesFromPrefs();

        Load(() =>
        {
            InitializationState.Value = EManagerInitState.Initialized;
            onLoadSave(Model);
            StartCoroutine(KeyChecker());
        });


        yield return null;
    }

    /// <summary>
    /// UserID starts empty, so LoadRemote reports a failure until a sign-in callback sets an ID.
    /// </summary>
    protected override void Awake()
    {
        UserID = string.Empty;
        Instance = this;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// Passes UserID as the remote ID, and SaveRemote skips the remote write while it is empty.
    /// forceRemote bypasses the RemoveSaveInterval throttle.
    /// </summary>
    public void SaveGame(bool forceRemote = false)
    {
        if (!ShouldSave)
            return;

        SaveSavesToPrefs();

        Save(forceRemote, UserID,
            () => { Debug.Log("Save player data success!"); });
    }


    /// <summary>
    /// Runs once per second for the life of the manager and refills keys up to KeysLimit. Example:
    /// cooldown 60, limit 5, Keys 2, last use 150 s ago. 150 &gt; 60 gives 3 keys, 150 &gt; 120
    /// gives 4, and 150 &gt; 180 fails, so the loop stops. LastKeyUsage is then reset to now.
    /// </summary>
    private IEnumerator KeyChecker()
    {
        while (true)
        {
            if (DeltaParameters != null && Model!=null && Model.Keys < DeltaParameters.KeysLimit)
            {
                if (DateTime.Now.Subtract(Model.LastKeyUsage) > TimeSpan.FromSeconds(DeltaParameters.KeysCooldown))
                {
                    Model.Keys++;

                    int counter = 2;
                    // The n-th extra key needs n × KeysCooldown seconds since LastKeyUsage, and
                    // the loop never goes past KeysLimit.
                    while (Model.Keys < DeltaParameters.KeysLimit)
                    {
                        if (DateTime.Now.Subtract(Model.LastKeyUsage) >
                            TimeSpan.FromSeconds(counter * DeltaParameters.KeysCooldown))
                        {
                            Model.Keys++;
                        }
                        else
                        {
                            break;
                        }

                        counter++;
                    }

                    // Restarting the clock here means the next key is one full cooldown from now.
                    Model.LastKeyUsage = DateTime.Now;

                    OnKeysChange(Model.Keys);

                    if (OnCooldownTimeChange != null)
                    {
                        OnCooldownTimeChange(0);
                    }
                }
                else
                {
                    if (OnCooldownTimeChange != null)
                    {
                        // Remaining seconds until the next key. For example, cooldown 60 with 45 s
                        // elapsed reports 15.
                        OnCooldownTimeChange((int) DeltaParameters.KeysCooldown -
                                             (int) DateTime.Now.Subtract(Model.LastKeyUsage).TotalSeconds);
                    }
                }
            }

            yield return new WaitForSeconds(1);
        }
    }


    /// <summary>
    /// With no signed-in user, onFailure receives a NullReferenceException naming UserID and the
    /// database is not contacted.
    /// </summary>
    protected override IEnumerator LoadRemote(Action<PlayerData> onSuccess, Action<Exception> onFailure)
    {
        if (string.IsNullOrEmpty(UserID))
        {
            onFailure(new NullReferenceException("UserID"));
        }
        else
        {
            Database.Load(UserID, onSuccess, onFailure);
        }

        yield return null;
    }

    /// <summary>
    /// When remoteID is empty, nothing happens and neither callback is ever invoked.
    /// </summary>
    protected override IEnumerator SaveRemote(bool force, string remoteID, Action onSuccess,
        Action<Exception> onFailure)
    {
        if (!string.IsNullOrEmpty(remoteID))
        {
            SaveRemote(force, remoteID, Model, onSuccess, onFailure);
            yield return null;
        }
    }

    /// <summary>
    /// An unforced save within RemoveSaveInterval of the previous one returns silently, without
    /// calling onSuccess or onFailure. The timestamp is taken before the database call, so a save
    /// that later fails still counts toward the throttle.
    /// </summary>
    private void SaveRemote(bool forece, string remoteID, PlayerData model, Action onSuccess,
        Action<Exception> onFailure)
    {
        if (!forece)
        {
            if ((DateTime.Now - LaseSaveTime).TotalMilliseconds < RemoveSaveInterval)
            {
                return;
            }
        }

        LaseSaveTime = DateTime.Now;

        Debug.LogFormat("Start remote save {0} {1}", LaseSaveTime, remoteID);
        Model.ID = remoteID;
        Database.Save(Model, onSuccess, onFailure);
    }

    //called remote delete
    [MethodObservable(typeof(IDeleteRemoteSave))]
    private void DeleteRemoteSave()
    {
        // Does nothing when no user is signed in. The result is only logged.
        if (!string.IsNullOrEmpty(UserID))
        {
            Database.Delete<PlayerData>(UserID, () => { Debug.Log("DELETE REMOTE success!"); },
                exp => { Debug.LogError(string.Format("DELETE REMOTE throw exception {0}", exp)); });
        }
    }


    /// <summary>
    /// A failed check raises OnNoDiamonds through CanSpendDiamond. A successful spend raises
    /// onSpendDiamond only: it neither saves nor raises OnDiamondsChange.
    /// </summary>
    public bool SpendDiamond(int diamonds)
    {
        if (CanSpendDiamond(diamonds))
        {
            Model.Diamonds -= diamonds;
            onSpendDiamond(Model.ActualBook, diamonds);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike CanSpendKeys, a shortfall here notifies OnNoDiamonds listeners, so a plain check can
    /// trigger the no-diamonds flow.
    /// </summary>
    public bool CanSpendDiamond(int diamonds)
    {
        if (Model.Diamonds >= diamonds)
            return true;
        OnNoDiamonds();
        return false;
    }

    /// <summary>
    /// Forces a remote save so the granted diamonds bypass the throttle.
    /// </summary>
    public void AddDiamond(int diamonds)
    {
        Model.Diamonds += diamonds;
        SaveGame(true);
        OnDiamondsChange(Model.Diamonds);
    }

    public void UpdateTopLabels()
    {
        OnDiamondsChange(Model.Diamonds);
        OnKeysChange(Model.Keys);
    }

    /// <summary>
    /// Pushes the given value to listeners without touching Model.
    /// </summary>
    public void UpdateTopLabels(int value, bool isDiamonds)
    {
        if (isDiamonds)
        {
            OnDiamondsChange(value);
        }
        else
        {
            OnKeysChange(value);
        }
    }

    /// <summary>
    /// Amounts of zero or less are ignored. Listeners get the new total first, then the amount
    /// bought.
    /// </summary>
    public void BuyDiamonds(int diamonds)
    {
        if (diamonds > 0)
        {
            Model.Diamonds += diamonds;
            SaveGame(true);
            OnDiamondsBuy(Model.Diamonds, diamonds);
        }
    }

    public void BuyTickets(int tickets)
    {
        if (tickets > 0)
        {
            Model.Keys += tickets;
            SaveGame(true);
            OnTicketsBuy(Model.Keys, tickets);
        }
    }


    /// <summary>
    /// When readedBook is null, Model.ActualBook is reported instead; after OnChapterEnd that is
    /// null too.
    /// </summary>
    public bool SpendKeys(int keys, ReadedBook readedBook=null)
    {
        if (CanSpendKeys(keys))
        {
            Model.Keys -= keys;
            
            onSpendKeys(readedBook != null ? readedBook : Model.ActualBook, keys);
            
            return true;
        }

        return false;
    }

    public bool CanSpendKeys(int Keys)
    {
        return Model.Keys >= Keys;
    }

    public void AddKeys(int keys)
    {
        Model.Keys += keys;
        SaveGame(true);
        OnKeysChange(Model.Keys);
    }

    public void AddRewardAfterChapter()
    {
        AddDiamond(1);
    }

    public void AddRewardAfterAds()
    {
        AddDiamond(1);
    }

    /// <summary>
    /// Throws if called before OnConnectingEnd, because DeltaParameters is still null then.
    /// </summary>
    public bool IsKeyLimit()
    {
        return Model.Keys >= DeltaParameters.KeysLimit;
    }

    private void SetUserID(string value)
    {
        Debug.LogFormat("SetUserID({0})", value);

        UserID = value;
        // Model may still be null if this runs before the save has loaded.
        if (Model != null) Model.ID = value;

        if (!string.IsNullOrEmpty(value))
            onRemoteSaveAvailabe();
    }

    /// <summary>
    /// If the save has no Google ID yet and already belongs to this user, the ID is adopted
    /// directly. If it holds a different Google ID, the remote save is fetched and the choice is
    /// offered. A matching ID needs nothing. SetUserID runs right away, before any remote load
    /// finishes.
    /// </summary>
    public void OnSignIn(FirebaseUser user)
    {
        string newID = user.UserId;
        UserID = newID;

        Debug.LogFormat("OnSignIn oldID: [{0}] newID: [{1}]", Model.GoogleID, newID);

        if (string.IsNullOrEmpty(Model.GoogleID) && Model.ID == newID)
        {
            Model.GoogleID = newID;
        }
        else if (Model.GoogleID != newID)
        {
            GetRemoteAndTryChange(newID, () => { Model.GoogleID = newID; }, () => { Model.GoogleID = newID; },
                () => { Model.GoogleID = newID; });
        }

        SetUserID(newID);
    }

    public void OnUnLinkFacebook(FirebaseUser user)
    {
        // Only clears the stored ID: UserID stays as it was and nothing is saved.
        Model.FacebookID = string.Empty;
    }

    /// <summary>
    /// Same branching as OnSignIn, but it does not call SetUserID, so Model.ID is not updated and
    /// onRemoteSaveAvailabe is not raised. When no remote save exists, the noSave action records
    /// the ID and saves.
    /// </summary>
    public void OnLinkInFacebook(FirebaseUser user)
    {
        Debug.LogFormat("OnLinkInFacebook oldID: [{0}] newID: [{1}]", Model.FacebookID, user.UserId);

        UserID = user.UserId;

        if (string.IsNullOrEmpty(Model.FacebookID) && Model.ID == user.UserId)
        {
            Model.FacebookID = user.UserId;
        }
        else if (Model.FacebookID != user.UserId)
        {
            GetRemoteAndTryChange(user.UserId,
                () =>
                {
                    Model.FacebookID = user.UserId;
                    SaveGame();
                },
                () => { Model.FacebookID = user.UserId; }, () => { Model.FacebookID = user.UserId; });
        }
    }


    /// <summary>
    /// Same flow as OnLinkInFacebook; both record the account in Model.FacebookID.
    /// </summary>
    public void OnSignInFacebook(FirebaseUser user)
    {
        Debug.LogFormat("OnSignInFacebook oldID: [{0}] newID: [{1}]", Model.FacebookID, user.UserId);

        UserID = user.UserId;

        if (string.IsNullOrEmpty(Model.FacebookID) && Model.ID == UserID)
        {
            Model.FacebookID = UserID;
        }
        else if (Model.FacebookID != user.UserId)
        {
            GetRemoteAndTryChange(user.UserId,
                () =>
                {
                    Model.FacebookID = user.UserId;
                    SaveGame();
                },
                () => { Model.FacebookID = user.UserId; }, () => { Model.FacebookID = user.UserId; });
        }
    }

    /// <summary>
    /// Same flow as the Facebook handlers, but it records the account in Model.SocialsID.
    /// </summary>
    public void OnSignInSocials(FirebaseUser user)
    {
        Debug.LogFormat("OnSignInSocials oldID: [{0}] newID: [{1}]", Model.SocialsID, user.UserId);

        UserID = user.UserId;

        if (string.IsNullOrEmpty(Model.SocialsID) && Model.ID == UserID)
        {
            Model.SocialsID = UserID;
        }
        else if (Model.SocialsID != user.UserId)
        {
            GetRemoteAndTryChange(user.UserId,
                () =>
                {
                    Model.SocialsID = user.UserId;
                    SaveGame();
                },
                () => { Model.SocialsID = user.UserId; }, () => { Model.SocialsID = user.UserId; });
        }
    }

    public void OnLinkInSocials(FirebaseUser user)
    {
        Debug.LogFormat("OnLinkInSocial oldID: [{0}] newID: [{1}]", Model.SocialsID, user.UserId);

        UserID = user.UserId;

        if (string.IsNullOrEmpty(Model.SocialsID) && Model.ID == UserID)
        {
            Model.SocialsID = UserID;
        }
        else if (Model.SocialsID != user.UserId)
        {
            GetRemoteAndTryChange(user.UserId,
                () =>
                {
                    Model.SocialsID = user.UserId;
                    SaveGame();
                },
                () => { Model.SocialsID = user.UserId; }, () => { Model.SocialsID = user.UserId; });
        }
    }

    /// <summary>
    /// Loads the save stored under ID. If one exists, the decision goes to onSelectModel listeners.
    /// If none exists or the load fails, noSave runs. Callers set UserID to ID beforehand, so the
    /// SaveGame after either choice writes under that ID, and it is unforced, so the throttle
    /// applies.
    /// </summary>
    private void GetRemoteAndTryChange(string ID, Action noSave, Action onGetSave = null, Action onSelectLocal = null)
    {
        if (onGetSave == null)
            onGetSave = () => { };

        Database.Load<PlayerData>(ID,
            data =>
            {
                if (data != null)
                {
                    Debug.LogFormat("Get remote save {0} {1} {2}", data.ID, data.FacebookID, data.GoogleID);
                    onSelectModel(
                        () =>
                        {
                            Debug.Log("KEEP LOCAL SAVE");
                            onSelectLocal();
                            SaveGame();
                        },
                        () =>
                        {
                            Debug.Log("SET REMOTE SAVE");
                            // Replaces the whole in-memory save with the remote one before the ID
                            // callback and onChangeModel run, so both see the new Model.
                            Model = data;
                            onGetSave();
                            onChangeModel(Model);
                            SaveGame();
                        });
                }
                else
                {
                    noSave();
                }
            }, exc =>
            {
                Debug.LogErrorFormat("OnSignIn_get_remote_save: {0}", exc);
                noSave();
            });
    }

    /// <summary>
    /// Persists a freshly created save right away.
    /// </summary>
    public void OnCreateNewSave(PlayerData playerData)
    {
        SaveGame();
    }

    public void OnConnectingEnd(AppConfig parameters)
    {
        DeltaParameters = parameters;

        // Only a new save receives the configured starting diamonds, and the flag is cleared so a
        // later config delivery cannot reset the balance.
        if (Model.isNewModel)
        {
            Model.Diamonds = (int) DeltaParameters.DiamondStartValue;
            Model.isNewModel = false;
            OnDiamondsChange(Model.Diamonds);
        }
    }


    /// <summary>
    /// Requires an active book. The finish data is written before CheckForBookCompletion reads it,
    /// and ActualBook is cleared only afterwards.
    /// </summary>
    public void OnChapterEnd(BookConfig bookConfig, ChapterConfig chapterConfig, string nextStepName)
    {
        Model.ActualBook.NextStepName = nextStepName;
        Model.ActualBook.BookWasFinished = true;
        Model.CheckForBookCompletion(bookConfig, chapterConfig);
        Model.ActualBook = null;
        Instance.SaveGame();
    }


    public void LoadSavesFromPrefs()
    {
        Saves = new List<string>();

        // A missing count reads as 0, which leaves the list empty.
        var cnt = PlayerPrefs.GetInt("debug_saves");
        for (int i = 0; i < cnt; i++)
        {
            Saves.Add(PlayerPrefs.GetString("debug_saves_" + i));
        }
    }

    /// <summary>
    /// An empty list writes nothing, so the stored count keeps its previous value.
    /// </summary>
    public void SaveSavesToPrefs()
    {
        if (Saves != null && Saves.Count > 0)
        {
            PlayerPrefs.SetInt("debug_saves", Saves.Count);

            for (int i = 0; i < Saves.Count; i++)
            {
                PlayerPrefs.SetString("debug_saves_" + i, Saves[i]);
            }
        }
    }


    public void GetDeltaDNAUserID(string id)
    {
        DeltaID = id;
    }


    /// <summary>
    /// Needs Model to be loaded, since completed books are recomputed against the new shop config.
    /// </summary>
    public void OnDownloadConfigEnd(ShopConfig shopConfig)
    {
        ShopConfig = shopConfig;
        Model.UpdateCompletedBooks(ShopConfig);
    }

    public interface IChangeModel : IEventObserver
    {
        void OnChangeModel(PlayerData save);
    }

    /// <summary>
    /// Method-observer contract paired with the MethodObservable attribute on DeleteRemoteSave.
    /// </summary>
    public interface IDeleteRemoteSave : IMethodObserver
    {
        Action DeleteRemoteSave { get; set; }
    }

    public interface ILoadSave : IEventObserver
    {
        void OnLoadSave(PlayerData save);
    }

    public interface INoDiamonds : IEventObserver
    {
        void OnNoDiamonds();
    }

    /// <summary>
    /// Receives the seconds left until the next key, or 0 when keys were just granted.
    /// </summary>
    public interface IOnCooldownTimeChange : IEventObserver
    {
        void OnCooldownTimeChange(int seconds);
    }

    public interface IOnDiamondsBuy : IEventObserver
    {
        void OnDiamondsBuy(int diamondsAfterBuy, int diamondsPurchased);
    }

    public interface IOnDiamondsChange : IEventObserver
    {
        void OnDiamondsChange(int diamonds);
    }

    public interface IOnKeysChange : IEventObserver
    {
        void OnKeysChange(int keys);
    }

    public interface IOnRemoteSaveAvailabe : IEventObserver
    {
        void OnRemoteSaveAvailabe();
    }

    public interface IOnSpendDiamond : IEventObserver
    {
        void OnSpendDiamond(ReadedBook book, int diamonds);
    }

    public interface IOnSpendKeys : IEventObserver
    {
        void OnSpendKeys(ReadedBook book, int keys);
    }

    public interface IOnTicketssBuy : IEventObserver
    {
        void OnTicketsBuy(int ticketsAfterBuy, int ticketsPurchased);
    }

    /// <summary>
    /// The listener decides by invoking keepLocal or getRemote. If it invokes neither, the current
    /// Model stays and nothing is saved.
    /// </summary>
    public interface ISelectModel : IEventObserver
    {
        void OnSelectModel(Action keepLocal, Action getRemote);
    }
}
