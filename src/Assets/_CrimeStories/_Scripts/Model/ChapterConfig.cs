/*
 * Describes one chapter of a book, stored under the chapter_config table: its number, asset
 * bundles, story bundle and description. AllInfo lists the chapter's bundle descriptions, each
 * tagged with a BundleType, for BookConfig.AllInfo to merge.
 */
using System;
using System.Collections.Generic;

using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class ChapterConfig : DBModel
    {
        public List<Bundle> Bundles;
        public Bundle Book;
        public int ChapterNumber;
        public List<int> UsedTiers;
        [TextArea(3, 10)]
        public string Description;

        /// <summary>
        /// Assigned by BookConfig.Init; until then it holds null.
        /// </summary>
        private BundleInfo uiInfo;

        public ChapterConfig()
        {
            Book = new Bundle();
            Bundles = new List<Bundle>();
        }

        /// <summary>
        /// Only this constructor sets UsedTiers; the parameterless one leaves it null.
        /// </summary>
        public ChapterConfig(string id, int number, List<int> usedTiers) : this()
        {
            this.ID = id;
            this.ChapterNumber = number;
            UsedTiers = usedTiers;
        }

        public BundleInfo UIInfo
        {
            get { return uiInfo; }
            set { uiInfo = value; }
        }

        public string UnicID(BookConfig book)
        {
            return string.Format("{0}_{1}", book.ID, ChapterNumber);
        }

        public override string GetTableName()
        {
            return "chapter_config";
        }

        public List<BundleInfo> AssetInfo()
        {
            var all = new List<BundleInfo>();
            foreach (var bundle in Bundles)
            {
                all.Add(new BundleInfo(bundle, BundleType.Assets));
            }
            return all;
        }

        public BundleInfo BookInfo()
        {
            return new BundleInfo(Book, BundleType.Book);
        }

        /// <summary>
        /// The list holds one entry per asset bundle, then the story bundle, then UIInfo.
        /// </summary>
        public List<BundleInfo> AllInfo()
        {
            var all = AssetInfo();
            all.Add(BookInfo());
            all.Add(UIInfo);

            return all;
        }
    }
}
