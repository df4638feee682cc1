/*
 * Names an asset bundle and its version. CombinedName joins them as version then name, so version
 * "12" and name "ui" give "12/ui".
 */
using System;

using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class Bundle
    {
        public string Name = string.Empty;
        public string Version = string.Empty;

        public Bundle()
        {
        }

        public Bundle(string name, string version)
        {
            this.Name = name;
            this.Version = version;
        }

        public string CombinedName
        {
            get { return string.Format("{0}/{1}", Version, Name); }
        }

    }
}
