using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    /// <summary>
    /// Local cache of downloaded bundles.
    /// </summary>
    internal interface AssetBundleDB
    {
        bool Exist(BundleInfo bundleInfo);

        /// <summary>
        /// AssetBundleManager counts a null bundle with no onFail call as invalid data.
        /// </summary>
        IEnumerator Load(BundleInfo bundleInfo, Action<AssetBundle> onSuccess, Action<Exception> onFail);

        IEnumerator Load(Stream assetBundle, Action<AssetBundle> onSuccess, uint crc = 0);

        /// <summary>
        /// buffLength defaults to 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        IEnumerator Save(BundleInfo bundleInfo, Stream assetBundle, Action onSave, uint buffLength = 1024 * 1024);

        IEnumerator Save(BundleInfo bundleInfo, byte[] assetBundle, Action onSave);

        void Delete(BundleInfo bundleInfo);
    }
}
