/*
 * Holds per-book settings read from a flat parameter dictionary: category ordering, recommended
 * book IDs and chapter release dates. Each list is encoded as a count key plus 1-based indexed
 * keys, for example book_category_count with book_category_id_1 and book_category_order_1. Bind
 * later turns the map from category ID to order into a map keyed by BookCategory objects.
 * IsChapterAvailable checks the release dates against the local clock.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class BookDeltaConfig : BaseDeltaModel
    {
        Dictionary<int, int> categoryOrder;
        List<string> recommendations;
        Dictionary<int, DateTime> chapterRelease;

        public BookDeltaConfig()
        {
            categoryOrder = new Dictionary<int, int>();
            Categories = new Dictionary<BookCategory, int>();
            recommendations = new List<string>();
            chapterRelease = new Dictionary<int, DateTime>();
        }

        /// <summary>
        /// Numeric values are read as long, which is the exact type TryGetValue must match. A
        /// missing count key leaves 0, and its loop then does nothing.
        /// </summary>
        public BookDeltaConfig(Dictionary<string, object> parameters) : this()
        {
            long categoriesCount = 0;
            TryGetValue("book_category_count", parameters, ref categoriesCount);
            for (int i = 1; i <= categoriesCount; i++)
            {
                long categoryID = -1;
                // An entry is taken only when its ID is present and not seen before, so the first
                // duplicate wins. Example: count 2, with id_1 = 5, order_1 = 3 and id_2 = 5, gives
                // just {5: 3}.
                if (TryGetValue(string.Format("book_category_id_{0}", i), parameters, ref categoryID) && !CategoryOrder.ContainsKey((int)categoryID))
                {
                    // A missing order keeps int.MaxValue, which matches what the indexer returns
                    // for unknown categories.
                    long categoryOrder = int.MaxValue;
                    TryGetValue(string.Format("book_category_order_{0}", i), parameters, ref categoryOrder);
                    CategoryOrder.Add((int)categoryID, (int)categoryOrder);
                }
            }

            long recommendationsCount = 0;
            TryGetValue("book_recommendations_count", parameters, ref recommendationsCount);
            for (int i = 1; i <= recommendationsCount; i++)
            {
                string id = string.Empty;
                if (TryGetValue(string.Format("book_recommendations_id_{0}", i), parameters, ref id))
                {
                    recommendations.Add(id);
                }
            }
            long releaseCount = 0;
            TryGetValue("chapter_release_count", parameters, ref releaseCount);
            for (int i = 1; i <= releaseCount; i++)
            {
                long number = 0;
                if (TryGetValue(string.Format("chapter_release_number_{0}", i), parameters, ref number))
                {
                    string time = string.Empty;
                    DateTime releaseTime;
                    // Both the date key and DateTime.TryParse must succeed. A later entry with the
                    // same chapter number overwrites an earlier one.
                    if (TryGetValue(string.Format("chapter_release_date_{0}", i), parameters, ref time) && DateTime.TryParse(time, out releaseTime))
                    {
                        ChapterReleaseDate[(int)number] = releaseTime;
                    }
                }
            }
        }

        public Dictionary<BookCategory, int> Categories { get; private set; }

        public Dictionary<int, int> CategoryOrder
        {
            get { return categoryOrder; }
        }

        public Dictionary<int, DateTime> ChapterReleaseDate
        {
            get { return chapterRelease; }
            private set { chapterRelease = value; }
        }

        public int this[int categoryID]
        {
            get
            {
                if (CategoryOrder.ContainsKey(categoryID))
                {
                    return CategoryOrder[categoryID];
                }
                else
                {
                    return int.MaxValue;
                }
            }
        }

        public List<string> Recommendations
        {
            get { return recommendations; }
        }

        /// <summary>
        /// Categories absent from the given map are skipped. BookCategory does not override
        /// equality, so the resulting keys compare by object reference.
        /// </summary>
        public void Bind(Dictionary<int, BookCategory> categories)
        {
            foreach (var cat in CategoryOrder)
            {
                if (categories.ContainsKey(cat.Key))
                {
                    Categories[categories[cat.Key]] = cat.Value;
                }
            }
        }

        /// <summary>
        /// A chapter with no release entry counts as available, with releaseTime set to now.
        /// Otherwise the chapter is available only if its release time is earlier than
        /// DateTime.Now.
        /// </summary>
        public bool IsChapterAvailable(int chapterNumber, out DateTime releaseTime)
        {
            if (ChapterReleaseDate.ContainsKey(chapterNumber))
            {
                releaseTime = ChapterReleaseDate[chapterNumber];
                return releaseTime < DateTime.Now;
            }
            else
            {
                releaseTime = DateTime.Now;
                return true;
            }

        }
    }
}
