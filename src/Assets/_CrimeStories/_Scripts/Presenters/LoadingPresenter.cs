/*
 * Drives the loading overlay: it shows when a connection, config download or asset download
 * starts, mirrors asset progress as a percentage and a fill bar, and fades out after assets
 * finish. It registers itself as an event observer once, through the first ManagerBase.OnPreInit
 * call, and then reacts to the manager callbacks. Show and Hide share two coroutine handles: Show
 * cancels a pending fade and restarts the spinner, while Hide starts a delayed fade whose end
 * resets the labels and deactivates the group. Localized strings, including up to ten tips, arrive
 * through OnGetLocalizationValue and are read later when labels, tips or the maintenance box are
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Presenters
{
    internal class LoadingPresenter : MonoSingleton<LoadingPresenter>, AssetBundleManager.IProgress,
                                      AssetBundleManager.IDownloadStart, AssetBundleManager.IDownloadEnd,
                                      DeltaDNAManager.IConnectingStart, DeltaDNAManager.IConnectingEnd,
                                      DeltaDNAManager.IMaintenanceUpdate, LocalizationManager.IGetLocalizationValue,
                                      MenuManager.IException, MenuManager.IChangeLoadingScreen,
                                      ShopConfigManager.IDownloadConfigStart, ShopConfigManager.IDownloadConfigEnd,
                                      IEventObserver
    {
        [SerializeField]
        private CanvasGroup    group;
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private TextMeshProUGUI progress;
        [SerializeField]
        private Image          loadingScreen;
        [SerializeField]
        private Image          progressbar;
        [SerializeField]
        private CanvasGroup    canvasForStartBack;
        [SerializeField]
        private CanvasGroup    canvasForLogo;
        [SerializeField]
        private Image          circle;
        [SerializeField]
        private MessageBox     messageBox;
        [SerializeField]
        private TextMeshProUGUI tipsLabel;

        /// <summary>
        /// Label text captured in Awake; it is restored after connecting, after the config download
        /// and when a fade finishes.
        /// </summary>
        private string startText;
        /// <summary>
        /// Handle of the spinning-circle coroutine; null means it is not running, which lets Show
        /// avoid starting a second rotation.
        /// </summary>
        private Coroutine _animation = null;
        /// <summary>
        /// Last fade started by Hide; Show stops it so that a load beginning during the fade does
        /// not get reset and hidden.
        /// </summary>
        private Coroutine hideCoroutine;
        /// <summary>
        /// Filled by OnGetLocalizationValue; one entry is picked at random whenever the loading
        /// screen sprite changes.
        /// </summary>
        private List<string> tips = new List<string>();

        private Sprite DefaultLoading { get; set; }

        /// <summary>
        /// True until some OnDownloadAssetsStart call passes false; it selects the loading or the
        /// downloading label.
        /// </summary>
        private bool IsLoadingOnly { get; set; }

        #region RUNTIME

        protected override void Awake()
        {
            base.Awake();

            // The handler removes itself after its first call, so the presenter is added as an
            // observer only once.
            ManagerBase.OnPreInit += ManagerBase_OnPreInit;

            // Start state: the loading group is hidden and the logo and start background are
            // visible.
            group            .gameObject.SetActive(false);
            canvasForLogo    .gameObject.SetActive(true);
            canvasForStartBack.gameObject.SetActive(true);

            startText           = text.text;
            progressbar.fillAmount = 0f;
            IsLoadingOnly       = true;

            if (_animation != null)
            {
                StopCoroutine(_animation);
            }

            _animation = StartCoroutine(AnimateCircle());
        }

        private void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<Observers.Methods.IMethodObserver> addMethodObserver)
        {
            addEventObserver(this);

            ManagerBase.OnPreInit -= ManagerBase_OnPreInit;
        }

        #endregion

        #region AssetBundleManager

        public void OnDownloadAssetsProgress(float value)
        {
            // For example, value 0.456 gives 45.6 and prints "46%"; the bar expects the same 0 to
            // 1 value.
            progress.text = string.Format("{0:0}%", value * 100f);

            progressbar.fillAmount = value;
        }

        #endregion

        #region MenuManager

        public void MenuManagerOnException(Exception e)
        {
            Debug.Log(e);
        }

        public void OnChangeLoadingScreen(Sprite sprite)
        {
            progressbar.fillAmount = 0f;
            loadingScreen.sprite = sprite;

            // Switching to a loading screen swaps the logo and start background for the loading
            // group.
            group            .gameObject.SetActive(true);
            canvasForLogo    .gameObject.SetActive(false);
            canvasForStartBack.gameObject.SetActive(false);

            // Random.value can return exactly 1, which would give index Count; that case wraps to
            // 0. With 3 tips, 0.5 gives index 1 and 1.0 gives index 0.
            if (tips.Count > 0)
            {
                var tipIndex = (int) (UnityEngine.Random.value * tips.Count);
                if (tipIndex == tips.Count) tipIndex = 0;

                tipsLabel.text = tips[tipIndex];
            }
        }

        #endregion

        #region DeltaDNAManager

        public void OnConnectingEnd(AppConfig parameters)
        {
            text.text     = startText;
            progress.text = "0%";
        }

        public void OnConnectingStart()
        {
            Show();
        }

        #endregion

        #region ShopManager

        public void OnDownloadAssetsEnd()
        {
            IsLoadingOnly = true;

            Hide();

            // The logo and start background come back immediately while only the loading group
            // fades out, and the circle stops spinning until the next Show.
            canvasForLogo.gameObject.SetActive(true);
            canvasForStartBack.gameObject.SetActive(true);

            if (_animation != null)
            {
                StopCoroutine(_animation);
                _animation = null;
            }
        }

        public void OnDownloadAssetsStart(bool loading)
        {
            // Once any start call passes false, IsLoadingOnly stays false until assets end, so the label
            // keeps showing the downloading text.
            IsLoadingOnly &= loading;

            // The label changes only once OnChangeLoadingScreen has hidden the start background;
            // while the start background is active the text stays as it is.
            if (!canvasForStartBack.gameObject.activeInHierarchy)
            {
                text.text = IsLoadingOnly ? LoadingStr : DownloadingStr;
            }

            Show();
        }

        public void OnDownloadConfigEnd(ShopConfig shopConfig)
        {
            text.text     = startText;
            progress.text = "0%";
        }

        public void OnDownloadConfigStart()
        {
            Show();
        }

        #endregion

        private void Show()
        {
            // Only alphas and interaction are restored here; the group object's active state is
            // left unchanged.
            canvasForStartBack.alpha = canvasForLogo.alpha = group.alpha = 1f;
            canvasForLogo.interactable = canvasForStartBack.interactable = true;
            canvasForLogo.blocksRaycasts = canvasForStartBack.blocksRaycasts = true;
            if (_animation == null)
            {
                _animation = StartCoroutine(AnimateCircle());
            }

            // This cancels a fade still in progress so its callback does not reset the text or
            // deactivate the group.
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
            }
        }

        private void Hide()
        {
            // The logo and start background vanish at once, while the loading group fades in the
            // coroutine below.
            canvasForLogo.alpha = canvasForStartBack.alpha = 0f;
            canvasForLogo.interactable = canvasForStartBack.interactable = false;
            canvasForLogo.blocksRaycasts = canvasForStartBack.blocksRaycasts = false;

            hideCoroutine = StartCoroutine(HideAnimation(() =>
            {
                text.text        = startText;
                progress.text    = "0%";
                progressbar.fillAmount = 0f;

                group.gameObject.SetActive(false);
            }));
        }

        /// <summary>
        /// Each inner pass lasts about one second and turns the circle one full turn clockwise; the
        /// outer loop never ends, so only StopCoroutine halts it.
        /// </summary>
        public IEnumerator AnimateCircle()
        {
            while (true)
            {
                var rateInit = 1f;
                var ti = 0f;
                while (ti < 1f)
                {
                    ti += Time.deltaTime * rateInit;
                    circle.transform.Rotate(Vector3.forward, -360 * Time.deltaTime * rateInit);

                    yield return null;
                }
            }
        }

        public IEnumerator HideAnimation(Action afterHide)
        {
            // Ten end-of-frame waits pass before the fade starts, which gives a Show in those
            // frames the chance to cancel it.
            for (var i = 0; i < 10; i++)
            {
                yield return new WaitForEndOfFrame();
            }

            // At a rate of 3.33 per second, ti reaches 1 after about 0.3 s; any overshoot past 1
            // is clamped by Lerp.
            var rateInit = 3.333333333f;
            var ti       = 0f;

            group.alpha = 1f;

            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;

                //We can animate "ti" from 0 to 1 with any easing we want.
                group.alpha = Mathf.Lerp(1f, 0f, ti);

                yield return null;
            }

            // This runs only if the coroutine was not stopped by Show first.
            afterHide();
        }

        public void OnGetLocalizationValue(Action<string, Action<string>> GetValue)
        {
            tips.Clear(); //Clear needed as localization values are requested multiple times to catch changes

            GetValue("loading_key" , val => LoadingStr    = val);
            GetValue("downloading_key" , val => DownloadingStr = val);
            GetValue("button_ok"    , val => ButtonOk         = val);
            GetValue("maintenance_update_title", val => UpdateTitle   = val);
            GetValue("maintenance_update_desc" , val => UpdateDesc    = val);

            // Keys tips0 through tips9 are requested; null or empty values are skipped, so between
            // 0 and 10 tips can be stored.
            for( int i=0; i<10; ++i )
            {
                GetValue("tips"+i , val=>{
                    if( !string.IsNullOrEmpty(val) )
                        tips.Add(val);
                });
            }
        }

        public void OnMaintenanceUpdate(Action action)
        {
            // The same OK label and the same action are passed in both paired slots, so either
            // button runs the action.
            messageBox.Show(UpdateTitle, UpdateDesc, ButtonOk, ButtonOk, action, action);
        }

        /// <summary>
        /// These are set by the OnGetLocalizationValue callbacks and stay null until those
        /// callbacks run.
        /// </summary>
        private string LoadingStr     { get; set; }
        private string DownloadingStr { get; set; }
        private string ButtonOk       { get; set; }
        private string UpdateTitle    { get; set; }
        private string UpdateDesc     { get; set; }
    }
}
