/*
 * Describes one book: its UI and promo-art bundles, image names and chapter list, stored under the
 * book_config table. Init must run once the chapters are loaded, so that each ChapterConfig
 * carries the book's UI BundleInfo, which ChapterConfig.AllInfo then includes. AllInfo gathers the
 * bundle descriptions of the book and every chapter as a coroutine and hands the de-duplicated
 * list to a callback. IsReady combines two values set from outside: the bundle-loaded flag and the
 * attached per-book remote configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class BookConfig : DBModel
    {
        public Bundle UI;
        public Bundle PromoArt;
        public string BookName;
        public int MaxChapterCount;
        public string Cover;
        public string Poster;
        public string Loading;
        public string Banner;
        public string BannerForPhone;

        public List<ChapterConfig> Chapters = new List<ChapterConfig>();

        public BookConfig()
        {
            UI = new Bundle();
            PromoArt = new Bundle();

            BundleLoaded = false;
            BookCategories = null;
        }

        public BookConfig(string id) : this()
        {
            this.ID = id;
        }

        public BookDeltaConfig BookCategories
        {
            get;
            set;
        }

        public bool BundleLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor leaves both unset, so a new config is not ready until a caller sets
        /// BundleLoaded and BookCategories.
        /// </summary>
        public bool IsReady
        {
            get { return BundleLoaded && BookCategories != null; }
        }

        public bool IsDummy
        {
            get
            {
                return Chapters.Count == 0;
            }
        }

        public void Init()
        {
            foreach (var chapter in Chapters)
            {
                chapter.UIInfo = UIInfo();
            }
        }

        /// <summary>
        /// Joins the book ID and the chapter number, so book "b1" with chapter 3 gives "b1_3".
        /// ChapterConfig.UnicID uses the same format.
        /// </summary>
        public string UnicChapterID(ChapterConfig chapter)
        {
            return string.Format("{0}_{1}", ID, chapter.ChapterNumber);
        }

        public override string GetTableName()
        {
            return "book_config";
        }

        public BundleInfo PromoArtInfo()
        {
            return new BundleInfo(PromoArt, BundleType.PromoArt);
        }

        public BundleInfo UIInfo()
        {
            return new BundleInfo(UI, BundleType.UI);
        }

        public ChapterConfig GetConfig(string id)
        {
            return Chapters.Find(x => x.ID == id);
        }

        /// <summary>
        /// Looks up the chapter with the smallest number. The IsDummy check matters because Min
        /// throws on an empty list.
        /// </summary>
        public ChapterConfig First()
        {
            return IsDummy ? null : GetConfig(Chapters.Min(x => x.ChapterNumber));
        }

        public ChapterConfig GetConfig(int chapterNumber)
        {
            return Chapters.Find(x => x.ChapterNumber == chapterNumber);
        }

        /// <summary>
        /// Yields one frame per chapter to spread the work. The callback runs only after the last
        /// chapter, with duplicates removed by BundleInfoComparer. The chapter entries hold
        /// whatever UIInfo Init assigned.
        /// </summary>
        public IEnumerator AllInfo(Action<List<BundleInfo>> onCollect)
        {
            var all = new List<BundleInfo>() { PromoArtInfo(), UIInfo() };
            foreach (var chapter in Chapters)
            {
                all.AddRange(chapter.AllInfo());
                yield return null;
            }

            onCollect.Invoke(all.Distinct(new BundleInfoComparer()).ToList());
        }
    }
}
