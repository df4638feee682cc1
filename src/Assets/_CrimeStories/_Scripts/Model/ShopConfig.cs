/*
 * Holds the shop's configuration record: the shop UI bundle, the localization bundle and the list
 * of book configs, stored under the "shop_config" table name. ShopBundlesInfo lazily builds a
 * lookup from each book's promo art bundle to its book. AllInfo is a coroutine that gathers the
 * shop bundle plus every bundle each book reports, then de-duplicates them with
 * BundleInfoComparer. Book lookups and bundle maps all read the same Books list.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class ShopConfig : DBModel
    {
        public Bundle ShopBunde = new Bundle("shop_01", "1");
        public Bundle Localization = new Bundle("localization_eng_01", "1");
        public List<BookConfig> Books = new List<BookConfig>();

        public bool alwaysBundleDownload = false;

        public bool autoOldRemove = true;

        /// <summary>
        /// Chains to the parameterless constructor first, so Init runs before ID is assigned.
        /// </summary>
        public ShopConfig(string id) : this()
        {
            ID = id;
        }

        public ShopConfig()
        {
            Init();
        }

        private Dictionary<BundleInfo, BookConfig> shopBundlesInfo;

        public Dictionary<BundleInfo, BookConfig> ShopBundlesInfo
        {
            get
            {
                // Built once on first read and cached; books added to Books afterwards are not
                // reflected until the field is reset.
                if (shopBundlesInfo == null) shopBundlesInfo = GetShopBundlesInfo();
                return shopBundlesInfo;
            }
        }

        public void Init()
        {
            foreach (var book in Books)
            {
                book.Init();
            }
        }

        public override string GetTableName()
        {
            return "shop_config";
        }

        /// <summary>
        /// Returns the first book whose ID matches, or null when none does.
        /// </summary>
        public BookConfig GetConfig(string id)
        {
            return Books.Find(x => x.ID == id);
        }

        public BundleInfo ShopBundleInfo()
        {
            return new BundleInfo(ShopBunde, BundleType.UI);
        }
        public BundleInfo LocalizationBundleInfo()
        {
            return new BundleInfo(Localization, BundleType.Localization);
        }
        private Dictionary<BundleInfo, BookConfig> GetShopBundlesInfo()
        {
            Dictionary<BundleInfo, BookConfig> ret = new Dictionary<BundleInfo, BookConfig>(new BundleInfoComparer());
            foreach (var book in Books)
            {
                // Add throws if two books return promo art infos that BundleInfoComparer treats as
                // equal, so each book needs distinct promo art.
                ret.Add(book.PromoArtInfo(), book);
            }
            return ret;
        }

        public IEnumerator AllInfo(Action<List<BundleInfo>> onCollect)
        {
            List<BundleInfo> all = new List<BundleInfo>();
            all.Add(ShopBundleInfo());
            foreach (var bookConfig in Books)
            {
                // Each book's own coroutine is yielded so it can finish before the next book
                // starts; its callback appends that book's bundles to the shared list.
                yield return bookConfig.AllInfo((List<BundleInfo> bundles) => { all.AddRange(bundles); });
                yield return null;
            }
            // Distinct keeps the first occurrence, so the shop bundle stays at the front. The
            // localization bundle is not part of this list.
            onCollect(all.Distinct(new BundleInfoComparer()).ToList());
        }
    }
}
