/*
 * Holds app-wide settings for keys, diamonds, notifications, theme and book catalogues, starting
 * from fixed defaults that the dictionary constructor overrides key by key. Compound values such
 * as tiers and rate-us entries arrive as strings split on ";?/". Categories and featured books
 * come as numbered keys, read up to a count key. Per-book configs are added later through
 * AddBookCategories. Lookups on tiers, books and chapters return fallbacks instead of throwing for
 * unknown keys.
 */
using System;
using UnityEngine;
using System.IO;
using Assets._CrimeStories._Scripts.Database.Instances;
using System.Linq;
using System.Collections.Generic;

namespace Assets._CrimeStories._Scripts.Model
{
    [System.Serializable]
    public class AppConfig: BaseDeltaModel, IStreamSerializable<AppConfig>
    {
        string booksConfigID;

        /// <summary>
        /// Maps a zero-based tier index to its price; the defaults map each of 0 to 6 to itself.
        /// </summary>
        Dictionary<int, long> diamondsTiers;

        long keysCooldown;
        long keysLimit;
        long dailyDiamondReward;
        long subscriptionKeysCooldown;
        long subscriptionKeysLimit;

        bool maintenanceUpdate;

        long tiercount;
        long diamondStartValue;
        TimeSpan afterLeavingGameNotify;
        /// <summary>
        /// Day 1 is Monday, counted from the week's Monday, and the minute is counted from
        /// midnight; both feed GetWeeklyNotifiTime.
        /// </summary>
        long dayOfWeekWeeklyNotifi;
        long minuteOfDayWeeklyNotifi;

        bool lightUIMenu;
        string startingBook;
        bool firstPremiumChoiceRewardEnabled;
        long firstPremiumChoiceRewardAmount;
        string firstPremiumChoiceRewardMessage;

        Dictionary<int, BookCategory> categories;
        Dictionary<string, FeaturedBook> featured;

        Dictionary<string, BookDeltaConfig> bookConfigs;
        Dictionary<string, List<int>> rateUsBook;


        /// <summary>
        /// WeeklyNotifiTime is fixed here from the current clock and the defaults, and it does not
        /// move as time passes.
        /// </summary>
        public AppConfig()
        {
            booksConfigID = "dev_04";
            diamondsTiers = new Dictionary<int, long>() { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 } };
            tiercount = diamondsTiers.Count;

            keysCooldown = 3600;
            keysLimit = 2;
            dailyDiamondReward = 1;
            subscriptionKeysCooldown = 1800;
            subscriptionKeysLimit = 4;
            diamondStartValue = 20;
            featured = new Dictionary<string, FeaturedBook>();
            categories = new Dictionary<int, BookCategory>();
            bookConfigs = new Dictionary<string, BookDeltaConfig>();
            rateUsBook = new Dictionary<string, List<int>>();
            afterLeavingGameNotify = TimeSpan.FromMinutes(15);
            dayOfWeekWeeklyNotifi = 5;
            minuteOfDayWeeklyNotifi = 12 * 60;
            WeeklyNotifiTime = GetWeeklyNotifiTime();
        }
        public AppConfig(string configID)
            : this()
        {
            booksConfigID = configID;
        }

        public AppConfig(Dictionary<string, object> parameters)
           : this()
        {
            TryGetValue("book_config_id", parameters, ref booksConfigID);

            string extendedString = string.Empty;

            // If diamonds_tiers is missing, the default tiers stay.
            if (TryGetValue("diamonds_tiers", parameters, ref extendedString))
                diamondsTiers = CreateTiersDictionary(extendedString);

            TryGetValue("maintenance_update", parameters, ref maintenanceUpdate);
            TryGetValue("light_UIMenu", parameters, ref lightUIMenu);

            TryGetValue("keys_cooldown", parameters, ref keysCooldown);
            TryGetValue("keys_limit", parameters, ref keysLimit);
            TryGetValue("daily_diamond_reward", parameters, ref dailyDiamondReward);
            TryGetValue("subscription_key_cooldown", parameters, ref subscriptionKeysCooldown);
            TryGetValue("subscription_keys_limit", parameters, ref subscriptionKeysLimit);
            TryGetValue("diamond_start_value", parameters, ref diamondStartValue);
            TryGetValue("startingBook", parameters, ref startingBook);

            // The parameter is in minutes: 30 gives a 30-minute delay.
            long afterLeavingGameNotifyTemp = 0;
            if (TryGetValue("notify_after_leaving_game_timespan", parameters, ref afterLeavingGameNotifyTemp))
            {
                afterLeavingGameNotify = TimeSpan.FromMinutes(afterLeavingGameNotifyTemp);
            }
            TryGetValue("notify_weakly_day_of_week", parameters, ref dayOfWeekWeeklyNotifi);
            TryGetValue("notify_weakly_minute_of_day", parameters, ref minuteOfDayWeeklyNotifi);
            // Recomputed after the day and minute keys are read, because the default constructor
            // computed it from the defaults.
            WeeklyNotifiTime = GetWeeklyNotifiTime();

            long bookCategoryCount = 0;
            TryGetValue("book_category_count", parameters, ref bookCategoryCount);
            // Keys run from 1 to the count, so count 3 reads book_category_1 through
            // book_category_3, and with no count key the loop does not run. A later entry with the
            // same ID replaces the earlier one.
            for (int i = 1; i <= bookCategoryCount; i++)
            {
                // A missing key is skipped.
                if (!TryGetValue(string.Format("book_category_{0}", i), parameters, ref extendedString))
                    continue;
                BookCategory bookCategory = new BookCategory(extendedString);
                if (Categories.ContainsKey(bookCategory.ID))
                {
                    Categories.Remove(bookCategory.ID);
                }
                Categories.Add(bookCategory.ID, bookCategory);
            }

            long featuredBookCount = 0;
            TryGetValue("book_featured_count", parameters, ref featuredBookCount);
            // Uses the same numbered scheme as the categories, keyed by featured book ID.
            for (int i = 1; i <= featuredBookCount; i++)
            {
                if (!TryGetValue(string.Format("book_featured_{0}", i), parameters, ref extendedString))
                    continue;
                FeaturedBook featuredBook = new FeaturedBook(extendedString);
                if (Featured.ContainsKey(featuredBook.ID))
                {
                    Featured.Remove(featuredBook.ID);
                }
                Featured.Add(featuredBook.ID, featuredBook);
            }


            long rateUsBookCount = 0;
            TryGetValue("rate_us_book_count", parameters, ref rateUsBookCount);
            for (int i = 1; i <= rateUsBookCount; i++)
            {
                if (!TryGetValue(string.Format("rate_us_book_{0}", i), parameters, ref extendedString))
                    continue;
                string id = string.Empty;
                // An entry like "bookA;?/5" adds chapter 5 to bookA's list. Several entries for
                // one book accumulate, and an entry with no valid chapter still registers the book
                // with an empty list.
                string[] rateUs = extendedString.Split(new string[] { ";?/" }, StringSplitOptions.RemoveEmptyEntries);
                if (rateUs.Length > 0)
                {
                    id = rateUs[0];
                    if (!RateUsBook.ContainsKey(id))
                    {
                        RateUsBook.Add(id, new List<int>());
                    }
                    long chapterNumer = 0;
                    if (rateUs.Length > 1 && long.TryParse(rateUs[1], out chapterNumer))
                        RateUsBook[id].Add((int)chapterNumer);
                }
            }
        }

        #region Properties
        public string ShopConfigID
        {
            get
            {
                return booksConfigID;
            }
        }
        public long KeysCooldown
        {
            get
            {
                return keysCooldown;
            }
        }

        public long KeysLimit
        {
            get
            {
                return keysLimit;
            }
        }

        public long DailyDiamondReward
        {
            get
            {
                return dailyDiamondReward;
            }
        }

        public long SubscriptionKeysCooldown
        {
            get
            {
                return subscriptionKeysCooldown;
            }
        }

        public long SubscriptionKeysLimit
        {
            get
            {
                return subscriptionKeysLimit;
            }
        }

        public bool MaintenanceUpdate
        {
            get
            {
                return maintenanceUpdate;
            }
        }
        public bool LightUIMenu
        {
            get
            {
                return lightUIMenu;
            }
        }
        public Dictionary<int, BookCategory> Categories
        {
            get
            {
                return categories;
            }
        }
        public Dictionary<string, FeaturedBook> Featured
        {
            get
            {
                return featured;
            }
        }

        public Dictionary<string, BookDeltaConfig> BookConfigs
        {
            get
            {
                return bookConfigs;
            }
        }
        public Dictionary<string, List<int>> RateUsBook
        {
            get
            {
                return rateUsBook;
            }
        }
        /// <summary>
        /// Computed from DateTime.Now on every read, in local time.
        /// </summary>
        public DateTime AfterLeavingGameNotifyTime
        {
            get
            {
                return DateTime.Now + afterLeavingGameNotify;
            }
        }
        public DateTime WeeklyNotifiTime
        {
            get; private set;
        }
        public long DiamondStartValue
        {
            get
            {
                return diamondStartValue;
            }
        }
        public string StartingBook
        {
            get
            {
                return startingBook;
            }
        }
        public bool FirstPremiumChoiceRewardEnabled
        {
            get
            {
                return firstPremiumChoiceRewardEnabled;
            }
        }

        public long FirstPremiumChoiceRewardAmount
        {
            get
            {
                return firstPremiumChoiceRewardAmount;
            }
        }

        public string FirstPremiumChoiceRewardMessage
        {
            get
            {
                return firstPremiumChoiceRewardMessage;
            }
        }
        /// <summary>
        /// Reading this inserts the default category under key 0 when it is absent, so the getter
        /// mutates Categories.
        /// </summary>
        public BookCategory MyBookCategory
        {
            get
            {
                if (!Categories.ContainsKey(0))
                {
                    Categories.Add(0, BookCategory.DefaultMyBookCategories);
                }
                return Categories[0];
            }
        }
        /// <summary>
        /// Same lazy insert as MyBookCategory, under key 1.
        /// </summary>
        public BookCategory RecommendationsCategory
        {
            get
            {
                if (!Categories.ContainsKey(1))
                {
                    Categories.Add(1, BookCategory.DefaultRecommendationsCategories);
                }
                return Categories[1];
            }
        }
        #endregion

        /// <summary>
        /// Each index follows the position among non-empty segments. For example, "10;?/20;?/x"
        /// gives {0:10, 1:20, 2:0}, because a failed parse leaves 0. Empty segments are dropped and
        /// take no index.
        /// </summary>
        private Dictionary<int, long> CreateTiersDictionary(string deltaData)
        {
            Dictionary<int, long> dictionary = new Dictionary<int, long>();
            var numberStrings = deltaData.Split(new string[] { ";?/" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < numberStrings.Length; i++)
            {
                long number = 0;
                long.TryParse(numberStrings[i], out number);
                dictionary.Add(i, number);
            }
            return dictionary;
        }

        public int GetTierValue(int tier)
        {
            // Tiers are 1-based for callers: tier 1 reads index 0. Tier 0 is free, and unknown
            // tiers return 0.
            tier -= 1;
            // With the default tiers, GetTierValue(3) reads index 2 and returns 2.
            if (diamondsTiers.ContainsKey(tier))
            {
                return (int)diamondsTiers[tier];
            }
            return 0;
        }
        /// <summary>
        /// Any config already stored for the book is replaced. Bind receives this object's
        /// Categories dictionary itself, not a copy.
        /// </summary>
        public void AddBookCategories(string bookID, BookDeltaConfig bookCategories)
        {
            if (BookConfigs.ContainsKey(bookID))
            {
                BookConfigs.Remove(bookID);
            }
            bookCategories.Bind(Categories);
            BookConfigs.Add(bookID, bookCategories);
        }



        public override Stream Serialize()
        {
            return base.Serialize();
        }

        /// <summary>
        /// Hides the base method with new and casts its result, so the cast throws if the stream
        /// yields another type.
        /// </summary>
        public new AppConfig Deserialzie(Stream stream)
        {
            return (AppConfig)base.Deserialzie(stream);
        }

        public void SetConfigID(string id)
        {
            booksConfigID = id;
        }

        /// <summary>
        /// True only when the book has a rate-us list that contains this chapter.
        /// </summary>
        public bool ShouldOpenRateUs(string bookID, int chapterNumer)
        {
            return RateUsBook.ContainsKey(bookID) && RateUsBook[bookID].Contains(chapterNumer);
        }

        /// <summary>
        /// Unknown books are reported unavailable, with a release time one day from now.
        /// </summary>
        public bool IsChapterAvailable(string bookID, int chapterNumer, out DateTime releaseTime)
        {
            if (BookConfigs.ContainsKey(bookID))
            {
                return BookConfigs[bookID].IsChapterAvailable(chapterNumer, out releaseTime);
            }
            else
            {
                releaseTime = DateTime.Now.AddDays(1);
                return false;
            }
        }

        public BookDeltaConfig GetConfig(string id)
        {
            if (BookConfigs.ContainsKey(id))
            {
                return BookConfigs[id];
            }
            return null;
        }

        /// <summary>
        /// Moves back to this week's Monday at midnight, then forward by day-1 days and the minute
        /// offset. With day 5 and minute 720 on a Wednesday at 10:00, diff is (7+2)%7 = 2; Monday
        /// 00:00 plus 4 days is Friday, and 720 more minutes give Friday 12:00. Sunday gives diff
        /// 6, so Sunday counts as the week's last day. The result may already be in the past.
        /// </summary>
        private DateTime GetWeeklyNotifiTime()
        {
            DateTime weekEnd = DateTime.Now;
            int diff = (7 + (weekEnd.DayOfWeek - DayOfWeek.Monday)) % 7;
            weekEnd = weekEnd.AddDays(-1 * diff).Date;
            weekEnd = weekEnd.AddDays(dayOfWeekWeeklyNotifi - 1);
            weekEnd = weekEnd.AddMinutes(minuteOfDayWeeklyNotifi);
            return weekEnd;
        }
    }
}
