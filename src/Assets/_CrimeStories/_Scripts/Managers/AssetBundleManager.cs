/*
 * Loads asset bundles into memory, first fetching any that are not cached (or every one, when
 * AlwaysBundleDownload is set) through HttpDownloader and saving them with AssetBundleDB. Loaded
 * bundles are kept in one dictionary on the instance set in Awake, and every static method reads
 * it, so Awake must run before any of them. When the shop config arrives, OnDownloadConfigEnd
 * loads the resident and shop bundles and only then marks the manager Initialized. Each load
 * raises start, progress, per-bundle, error and end events to observers. The unload methods drop
 * bundles from memory, and optionally from the cache, but always spare Resident.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Managers
{
    /// <summary>
    /// Keeps the loaded bundles. A bundle not in the local cache is downloaded from storage at
    /// {GoogleStorage.URL}android/{BundleInfo.Path} and cached in persistentDataPath/bundles first.
    /// </summary>
    internal class AssetBundleManager : ManagerBase, ShopConfigManager.IDownloadConfigEnd
    {
        public interface IGetBundle : IEventObserver
        {
            void OnGetBundle(BundleInfo bundleInfo);
        }

        public interface IException : IEventObserver
        {
            void OnDownloadAssetsException(Exception exception);
        }

        public interface IProgress : IEventObserver
        {
            void OnDownloadAssetsProgress(float value);
        }

        public interface IDownloadStart : IEventObserver
        {
            void OnDownloadAssetsStart(bool loading);
        }

        public interface IDownloadEnd : IEventObserver
        {
            void OnDownloadAssetsEnd();
        }

        [EventObservable(typeof(IGetBundle))]
        private event Action<BundleInfo> onGetBundle = a => { };

        [EventObservable(typeof(IException))]
        private event Action<Exception> onException = a => { };

        [EventObservable(typeof(IProgress))]
        private event Action<float> onProgress = a => { };

        [EventObservable(typeof(IDownloadStart))]
        private event Action<bool> onDownloadStart = a => { };

        [EventObservable(typeof(IDownloadEnd))]
        private event Action onDownloadEnd = () => { };

        /// <summary>
        /// Set in Awake; the static methods dereference it without a check.
        /// </summary>
        public static AssetBundleManager instance;

        /// <summary>
        /// Downloads every bundle again even when it is cached.
        /// </summary>
        public bool AlwaysBundleDownload { get; set; }

        private AssetBundleDB DB { get; set; }

        private HttpDownloader Downloader { get; set; }

        /// <summary>
        /// The comparer makes two BundleInfo objects for the same bundle share one entry;
        /// LoadBundles and UnloadAllExcept use the same comparer for Distinct and Contains.
        /// </summary>
        private Dictionary<BundleInfo, AssetBundle> Bundles { get; } = new Dictionary<BundleInfo, AssetBundle>(new BundleInfoComparer());

        /// <summary>
        /// The catalogue's shop UI and localization bundles: only the boot loads them, so the unloads keep them.
        /// </summary>
        private List<BundleInfo> Resident { get; set; } = new List<BundleInfo>();

        protected override void Awake()
        {
            instance = this;
            DB = new AssetBundleFileDB(Path.Combine(Application.persistentDataPath, "bundles"));
            // Passing this component's StartCoroutine makes the downloader's coroutines run on
            // this MonoBehaviour.
            Downloader = new HttpDownloader(GoogleStorage.URL + "android/", StartCoroutine);
            base.Awake();
        }

        /// <summary>
        /// Ready once the catalogue's shop bundles are loaded (OnDownloadConfigEnd), so the start
        /// can open a book.
        /// </summary>
        public override IEnumerator Init()
        {
            // Init only yields one frame and leaves InitializationState unchanged; the callback
            // passed to Load sets it.
            yield return null;
        }

        public void OnDownloadConfigEnd(ShopConfig shopConfig)
        {
            // Replaced each time a config arrives, so the bundles in the previous Resident list
            // lose their protection from unloads.
            Resident = new List<BundleInfo> { shopConfig.ShopBundleInfo(), shopConfig.LocalizationBundleInfo() };
            var bundles = new List<BundleInfo>(Resident);
            // Bundles listed both here and in Resident are merged by the Distinct in LoadBundles.
            bundles.AddRange(shopConfig.ShopBundlesInfo.Keys);
            // No onError is given, so a failed bundle is skipped and the manager still becomes
            // Initialized without it.
            Load(bundles, () => InitializationState.Value = EManagerInitState.Initialized);
        }

        public static AssetBundle GetAssetBundle(BundleInfo bundleInfo)
        {
            AssetBundle bundle;
            // Gives null for a bundle that was never loaded, failed or has been unloaded.
            return instance.Bundles.TryGetValue(bundleInfo, out bundle) ? bundle : null;
        }

        public static bool HasBundle(BundleInfo bundleInfo)
        {
            return instance.Bundles.ContainsKey(bundleInfo);
        }

        /// <summary>
        /// done runs once every bundle is loaded. A failed bundle is reported to IException; with
        /// onError it also stops the load and done is not called, without it the load goes on.
        /// </summary>
        public static void Load(List<BundleInfo> bundles, Action done, Action<float> progress = null, Action<BundleInfo, Exception> onError = null)
        {
            instance.StartCoroutine(instance.LoadBundles(bundles, done, progress, onError));
        }

        public static void UnloadAll(bool unloadAllLoadedObjects, bool deleteCached)
        {
            // An empty keep list still spares the Resident bundles.
            UnloadAllExcept(new List<BundleInfo>(), unloadAllLoadedObjects, deleteCached);
        }

        public static void UnloadAllExcept(List<BundleInfo> keep, bool unloadAllLoadedObjects, bool deleteCached)
        {
            var comparer = new BundleInfoComparer();
            // ToList copies the matching keys first; removing from Bundles while enumerating its
            // Keys would throw InvalidOperationException.
            foreach (var info in instance.Bundles.Keys.Where(b => !keep.Contains(b, comparer) && !instance.Resident.Contains(b, comparer)).ToList())
            {
                // With true, objects already loaded from the bundle are destroyed as well; with
                // false, they stay usable.
                instance.Bundles[info].Unload(unloadAllLoadedObjects);
                instance.Bundles.Remove(info);
                // Deleting the cached file means the next Load of this bundle downloads it again.
                if (deleteCached)
                    instance.DB.Delete(info);
            }
        }

        private IEnumerator LoadBundles(List<BundleInfo> bundles, Action done, Action<float> progress, Action<BundleInfo, Exception> onError)
        {
            // Loaded bundles are skipped and duplicates merged; if nothing is left, the loop is
            // skipped and onDownloadStart(true), onDownloadEnd and done all run at once.
            var toLoad = bundles.Where(b => !Bundles.ContainsKey(b)).Distinct(new BundleInfoComparer()).ToList();
            var toDownload = toLoad.Where(b => AlwaysBundleDownload || !DB.Exist(b)).ToList();
            // True when none of the bundles to load needs a download.
            onDownloadStart(toDownload.Count == 0);

            for (int i = 0; i < toLoad.Count; i++)
            {
                var info = toLoad[i];
                Exception error = null;
                AssetBundle bundle = null;
                if (toDownload.Contains(info))
                {
                    Stream stream = null;
                    Downloader.DownloadFileByStream(info.Path, s => stream = s, e => error = e, (current, max) =>
                    {
                        // With 4 bundles, i = 1 and half of its file received, this reports (1 +
                        // 0.5) / 4 = 0.375.
                        Progress(progress, (i + (float)current / max) / toLoad.Count);
                    });
                    // Waits a frame at a time until one of the two callbacks has run.
                    while (stream == null && error == null)
                    {
                        yield return null;
                    }
                    if (error == null)
                    {
                        // Yielding the returned enumerator runs the save as a nested coroutine, so
                        // DB.Load below starts only after it ends.
                        yield return DB.Save(info, stream, () => { });
                    }
                }
                if (error == null)
                {
                    yield return DB.Load(info, b => bundle = b, e => error = e);
                }
                // A load that reports neither a bundle nor an error is treated as a failure and
                // named by the bundle's ToString.
                if (error == null && bundle == null)
                {
                    error = new InvalidDataException(info.ToString());
                }

                if (error != null)
                {
                    onException(error);
                    if (onError != null)
                    {
                        // onDownloadEnd runs before onError and done is never called; bundles
                        // loaded earlier in this call stay in Bundles.
                        onDownloadEnd();
                        onError(info, error);
                        yield break;
                    }
                    // The failed bundle gets no entry, no onGetBundle and no progress step.
                    continue;
                }

                // The indexer, unlike Add, does not throw if a second Load running at the same
                // time has already stored this bundle.
                Bundles[info] = bundle;
                // After the second of 4 bundles (i = 1) this reports 2 / 4 = 0.5.
                Progress(progress, (i + 1f) / toLoad.Count);
                onGetBundle(info);
            }

            onDownloadEnd();
            done();
        }

        private void Progress(Action<float> progress, float value)
        {
            // Observers get each value before the caller's optional callback.
            onProgress(value);
            progress?.Invoke(value);
        }
    }
}
