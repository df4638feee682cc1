/*
 * Loads the shop catalogue and the player's gift config from a remote database and tells observers
 * through events. Loading starts only once both the app config and a sign-in result have arrived.
 * OnConnectingEnd and OnSignIn/OnSingInFailed may come in either order, and whichever arrives
 * second starts GetShopConfig if the manager is not yet initialized. A downloaded shop config is
 * cached in the local ShopConfigDB, and that cache (or an empty config) is used when the download
 * fails or finds nothing. Later callbacks attach categories or mark bundles as loaded on
 * individual books, and onBookReady is raised when a book reports it is ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Configs;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.LocalDataBase;
using DeltaDNA;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.AssetBundles.Database;
using Assets._CrimeStories._Scripts.Data;
using Assets._CrimeStories._Scripts.Helpers;
using Assets._CrimeStories._Scripts.Infrastructure;
using Assets._CrimeStories._Scripts.Observers;
using Firebase.Auth;
using UnityEngine;
namespace Assets._CrimeStories._Scripts.Managers
{
    internal class ShopConfigManager :
        ManagerBase,
        AuthManager.IOnSingIn,
        AuthManager.IOnSingInFailed,
        DeltaDNAManager.IConnectingEnd,
        DeltaDNAManager.IOnGetBookConfig,
        AssetBundleManager.IGetBundle,
        MenuManager.IRemoveGiftfromServer
    {
        public interface IException : IEventObserver { void ConfigOnException( Exception e); }

        public interface IDownloadConfigStart : IEventObserver
        {
            void OnDownloadConfigStart();
        }

        public interface IDownloadConfigEnd : IEventObserver
        {
            void OnDownloadConfigEnd(ShopConfig shopConfig);
        }

        public interface IOnBookReady : IEventObserver
        {
            void OnBookReady(BookConfig bookConfig);
        }

        public interface IDownloadGiftConfigEnd : IEventObserver
        {
            void OnDownloadGiftConfigEnd(GiftConfig giftConfig);
        }

        /// <summary>
        /// Each event starts with a no-op handler, so raising it with no subscribers never meets a
        /// null delegate. The attribute names the observer interface the event maps to.
        /// </summary>
        [EventObservable(typeof(IException))]
        private event Action<Exception> ConfigOnException = (a) => { };

        [EventObservable(typeof(IDownloadConfigStart))]
        private event Action OnDownloadConfigStart = () => { };

        [EventObservable(typeof(IDownloadConfigEnd))]
        private event Action<ShopConfig> OnDownloadConfigEnd = (a) => { };

        [EventObservable(typeof(IOnBookReady))]
        private event Action<BookConfig> onBookReady = (a) => { };

        [EventObservable(typeof(IDownloadGiftConfigEnd))]
        private event Action<GiftConfig> OnDownloadGiftConfigEnd = (a) => { };

        private GoogleDatabase Database { get; set; }
        private ShopConfigDB DB { get; set; }

        private ShopConfig ShopConfig { get; set; }
        private AppConfig AppConfig { get; set; }

        private bool IsAuth { get; set; }

        private GiftConfig GiftConfig { get; set; }

        protected override void Awake()
        {
            // The database gets this component's StartCoroutine, so its loads run as coroutines
            // tied to this object.
            Database = new GoogleDatabase(StartCoroutine);
            DB = new ShopConfigDB();

            // IsAuth stays false until a sign-in result, success or failure, arrives.
            IsAuth = false;
            base.Awake();
        }
        protected override void OnDestroy()
        {
            // Closes the local cache when the manager goes away.
            if (DB != null)
            {
                DB.Close();
            }

            base.OnDestroy();
        }
        /// <summary>
        /// Init does no work beyond yielding once; the manager reaches Initialized later, from the
        /// load callbacks.
        /// </summary>
        public override IEnumerator Init()
        {
            yield return null;
        }

        private void GetGiftsConfig(string PlayerID)
        {
            // The gift config is stored even when the result is null, but observers hear only
            // about a non-null one. A failed load is just logged, with no fallback.
            Database.Load<GiftConfig>(PlayerID,
                giftConfig =>
                {
                    Debug.Log("Try download gift config for user: " + PlayerID);
                    GiftConfig = giftConfig;
                    if (giftConfig != null)
                        OnDownloadGiftConfigEnd(giftConfig);
                },
                exception => { Debug.LogError("Can't download gift config for user: " + PlayerID + " " + exception.Message); }, null);
        }

        private void GetShopConfig(AppConfig appConfig)
        {
            // Observers hear the start before the asynchronous load is issued.
            OnDownloadConfigStart();

            Database.Load<ShopConfig>(
                  appConfig.ShopConfigID
                , shopConfig =>
                {
                    ShopConfig = shopConfig;
                    // A missing remote config is reported as an exception. The manager then falls
                    // back to the local copy and still completes initialization, so startup is not
                    // blocked.
                    if (shopConfig == null)
                    {
                        Debug.LogWarning(string.Format("Books config {0} not found", appConfig.ShopConfigID));
                        ConfigOnException(new Exception(string.Format("Books config {0} not found", appConfig.ShopConfigID)));

                        TryLoadLoacal(appConfig.ShopConfigID);

                        Initilize();
                        return;
                    }

                    // The config is stored under its ShopConfigID, the same key TryLoadLoacal
                    // reads back on a later failed start.
                    ShopConfig.Init();
                    DB.GetTable<ShopConfig>().Add(ShopConfig, appConfig.ShopConfigID);

                    Initilize();
                }
                , exception =>
                {
                    // A load error takes the same fallback path as a missing config.
                    ConfigOnException(exception);
                    Debug.LogErrorFormat("Get Books throw exceptions {0}", exception);

                    TryLoadLoacal(appConfig.ShopConfigID);

                    Initilize();
                },null);
        }

        /// <summary>
        /// Whether or not the cache has an entry, ShopConfig ends up non-null and initialized
        /// before Initilize raises the end event.
        /// </summary>
        private void TryLoadLoacal(string configID)
        {
            ShopConfig = DB.GetTable<ShopConfig>().Get(configID);
            if (ShopConfig == null)
                ShopConfig = new ShopConfig();
            
            ShopConfig.Init();
        }
        private void Initilize()
        {
            // The state is set before the event, so observers see Initialized and the guards in
            // the sign-in and connect handlers stop further loads.
            InitializationState.Value = EManagerInitState.Initialized;
            OnDownloadConfigEnd(ShopConfig);
        }


        public void OnConnectingEnd(AppConfig parameters)
        {
            AppConfig = parameters;
            // The load starts here only if the sign-in result came first; otherwise OnSignIn or
            // OnSingInFailed starts it.
            if (IsAuth && InitializationState.Value != EManagerInitState.Initialized)
                GetShopConfig(parameters);
        }

        public void OnSignIn(FirebaseUser user)
        {
            IsAuth = true;

            if (AppConfig != null && InitializationState.Value != EManagerInitState.Initialized)
                GetShopConfig(AppConfig);

            // Gift config is per player, so it is fetched only when an actual user is present.
            if(user != null)
                GetGiftsConfig(user.UserId);
        }

        public void OnSingInFailed(Exception exception)
        {
            // A failed sign-in still counts as auth-resolved, so the shop config loads without a
            // user, but no gift config is requested.
            IsAuth = true;
            if(AppConfig != null && InitializationState.Value != EManagerInitState.Initialized)
                GetShopConfig(AppConfig);
        }

        public void OnGetBookConfig(string bookID, BookDeltaConfig categories)
        {
            // Book IDs the shop config doesn't know are ignored.
            var book = ShopConfig.GetConfig(bookID);
            if (book != null)
            {
                book.BookCategories = categories;
                // OnGetBundle does the same check, so the event comes from whichever update finds
                // the book ready.
                if (book.IsReady)
                    onBookReady(book);
            }
        }
        public void OnGetBundle(BundleInfo bundleInfo)
        {
            // Bundles not mapped to a shop book are ignored.
            if (ShopConfig.ShopBundlesInfo.ContainsKey(bundleInfo))
            {
                var book = ShopConfig.ShopBundlesInfo[bundleInfo];
                book.BundleLoaded = true;
                if (book.IsReady)
                    onBookReady(book);
            }
        }

        public void RemoveGiftfromServer(GiftConfig conf)
        {
            // The outcome is only logged; the GiftConfig held by this manager is left as is.
            Database.Delete<GiftConfig>(conf.ID, () => { Debug.Log("Remove gift from server: Success"); },
                                                 (x) => { Debug.Log("Remove gift from server: Fail -> " + x.Message); }, null);
        }
    }
}
