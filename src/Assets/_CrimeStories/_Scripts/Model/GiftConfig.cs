/*
 * Records a gift for a player in the gift_config table. The ID constructor uses the same value for
 * the record ID and for PlayerID, and gives the gift a fresh GUID, so two gifts made for one
 * player get distinct giftIDs.
 */
using System;

using Assets._CrimeStories._Scripts.Google;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class GiftConfig : DBModel
    {
        public string PlayerID;
        public string giftID;
        public bool isDiamondsGift;
        public int rewardAmount;
        public string messageForUser;

        public GiftConfig()
        {
        }

        public GiftConfig(string id) : this()
        {
            this.ID = id;
            this.PlayerID = id;
            this.giftID = Guid.NewGuid().ToString();
        }

        public override string GetTableName()
        {
            return "gift_config";
        }
    }
}
