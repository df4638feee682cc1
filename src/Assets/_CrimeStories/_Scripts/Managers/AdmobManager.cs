/*
 * Loads and shows rewarded video ads through the Google Mobile Ads API and rebroadcasts each ad
 * callback to observer interfaces. Init waits for MenuManager, initializes the SDK, forwards every
 * RewardBasedVideoAd event into a concurrent queue and requests the first ad. Update then runs one
 * queued action per frame, so observer events are raised from Unity's update loop. The manager
 * implements the close and load-failure observer interfaces to request the next ad. It receives
 * Settings through OnLoadSettings, which OnOpenAdd needs before it can decide whether to offer an
 * ad.
 */
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Managers
{
    internal class AdmobManager : ManagerBase, 
                                  AdmobManager.IAdFailedToLoad,
                                  AdmobManager.IAdClosed,
                                  CheatManager.IOnOpenAd,
                                  MenuManager.IOpenAdd,
                                  SettingsManager.ILoadSettings
    {
        #region IAdLoaded Observe
        public interface IAdLoaded : IEventObserver
        {
            void OnAdLoaded(object sender, EventArgs args);
        }

        [EventObservable(typeof(IAdLoaded))]
        event Action<object, EventArgs> onAdLoaded = (a, b) => { };
        #endregion

        #region IAdFailedToLoad Observe
        public interface IAdFailedToLoad : IEventObserver
        {
            void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args);
        }

        [EventObservable(typeof(IAdFailedToLoad))]
        event Action<object, AdFailedToLoadEventArgs> onAdFailedToLoad = (a, b) => { };
        #endregion

        #region IAdOpening Observe
        public interface IAdOpening : IEventObserver
        {
            void OnAdOpening(object sender, EventArgs args);
        }

        [EventObservable(typeof(IAdOpening))]
        event Action<object, EventArgs> onAdOpening = (a, b) => { };
        #endregion

        #region IAdStarted Observe
        public interface IAdStarted : IEventObserver
        {
            void OnAdStarted(object sender, EventArgs args);
        }

        [EventObservable(typeof(IAdStarted))]
        event Action<object, EventArgs> onAdStarted = (a, b) => { };
        #endregion

        #region IAdRewarded Observe
        public interface IAdRewarded : IEventObserver
        {
            void OnAdRewarded(object sender, Reward reward);
        }

        [EventObservable(typeof(IAdRewarded))]
        event Action<object, Reward> onAdRewarded = (a, b) => { };
        #endregion
        #region IAdClosed Observe
        public interface IAdClosed : IEventObserver
        {
            void OnAdClosed(object sender, EventArgs args);
        }

        [EventObservable(typeof(IAdClosed))]
        event Action<object, EventArgs> onAdClosed = (a, b) => { };
        #endregion
        #region IAdLeavingApplication Observe
        public interface IAdLeavingApplication : IEventObserver
        {
            void OnAdLeavingApplication(object sender, EventArgs args);
        }

        [EventObservable(typeof(IAdLeavingApplication))]
        event Action<object, EventArgs> onAdLeavingApplication = (a, b) => { };
        #endregion

        #region IShouldOpenAd Observe
        public interface IShouldOpenAd : IEventObserver
        {
            void ShouldOpenAd(Action onOpen, Action OnClose);
        }

        [EventObservable(typeof(IShouldOpenAd))]
        event Action<Action, Action> ShouldOpenAd = (a, b) => { };
        #endregion

        /// <summary>
        /// Filled by SDK callbacks and by WaitAndRun, and drained by Update. A concurrent queue
        /// lets producers enqueue from any thread.
        /// </summary>
        ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();

        const string APP_ID = "YOUR_ADMOB_APP_ID";

        const string AD_UNIT_ID = "YOUR_ADMOB_AD_UNIT_ID";

        [SerializeField]
        private bool adMobEnable = true;

        private RewardBasedVideoAd RewardBasedVideo { get; set; }

        private Settings Settings { get; set; }

        public override IEnumerator Init()
        {
            yield return WaitForManager<MenuManager>();

            MobileAds.Initialize(APP_ID);
            RewardBasedVideo = RewardBasedVideoAd.Instance;

            // Each handler enqueues a closure that captures sender and args instead of raising the
            // event directly, which defers the observers to Update.
            RewardBasedVideo.OnAdLoaded += (sender, args) => Actions.Enqueue(() => onAdLoaded(sender, args));
            RewardBasedVideo.OnAdFailedToLoad += (sender, args) => Actions.Enqueue(() => onAdFailedToLoad(sender, args));
            RewardBasedVideo.OnAdOpening += (sender, args) => Actions.Enqueue(() => onAdOpening(sender, args));
            RewardBasedVideo.OnAdStarted += (sender, args) => Actions.Enqueue(() => onAdStarted(sender, args));
            RewardBasedVideo.OnAdRewarded += (sender, args) => Actions.Enqueue(() => onAdRewarded(sender, args));
            RewardBasedVideo.OnAdClosed += (sender, args) => Actions.Enqueue(() => onAdClosed(sender, args));
            RewardBasedVideo.OnAdLeavingApplication += (sender, args) => Actions.Enqueue(() => onAdLeavingApplication(sender, args));

            RequestRewardBasedVideo();

            // The manager is marked initialized right after the first request is sent, without
            // waiting for the ad to load.
            InitializationState.Value = EManagerInitState.Initialized;

            yield return null;
        }

        private void RequestRewardBasedVideo()
        {
            // When adMobEnable is off, no ad is requested here, and that includes the requests
            // made after a close or a load failure.
            if (adMobEnable)
            {
                AdRequest request = new AdRequest.Builder().Build();
                RewardBasedVideo.LoadAd(request, AD_UNIT_ID);
            }
        }

        public void OnAdClosed(object sender, EventArgs args)
        {
            // Requests a replacement as soon as an ad closes, so the next one can load in the
            // meantime.
            RequestRewardBasedVideo();
        }

        public void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            // Retries the load after 30 seconds rather than immediately.
            WaitAndRun(RequestRewardBasedVideo, 30);
        }

        public void OnLoadSettings(Settings settings)
        {
            Settings = settings;
        }

        private IEnumerator _WaitAndRun(Action action, float time)
        {
            yield return new WaitForSeconds(time);
            action();
        }

        private void WaitAndRun(Action action, float time)
        {
            // Starting the coroutine is itself queued, so StartCoroutine is called from Update.
            Actions.Enqueue(() => StartCoroutine(_WaitAndRun(action, time)));
        }

        private void Update()
        {
            // At most one action runs per frame. If several callbacks arrive together, they drain
            // over consecutive frames.
            if (Actions.TryDequeue(out Action action))
            {
                action();
            }
        }

        public void CheatOpenAd()
        {
            // Shows an ad only if one has already loaded; otherwise the call does nothing.
            if (RewardBasedVideo.IsLoaded())
            {
                RewardBasedVideo.Show();
            }
        }

        public void OnOpenAdd(Action onNoOpen)
        {
            // Settings stays null until OnLoadSettings has run, so this relies on settings having
            // loaded first. When rewards are off or no ad is ready, onNoOpen is called at once.
            if(Settings.EarnRewards)
            {
                if (RewardBasedVideo.IsLoaded())
                {
                    // The caller's onNoOpen goes in as the second action, so observers receive it
                    // as the close callback.
                    ShouldOpenAd(() => RewardBasedVideo.Show(), onNoOpen);
                }
                else
                {
                    onNoOpen();
                }
            }
            else
            {
                onNoOpen();
            }
        }
    }
}
