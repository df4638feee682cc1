/*
 * Parses a featured-book entry from a string of two ";?/"-separated fields, book ID then order.
 * Any other field count leaves an empty ID and order 0, and a non-numeric order also gives 0.
 */
using System;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class FeaturedBook : BaseDeltaModel
    {
        string id = string.Empty;
        long order;

        public FeaturedBook(string deltaData)
        {
            var separator = new string[] { ";?/" };
            var parts = deltaData.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 2)
            {
                id = parts[0];
                long.TryParse(parts[1], out order);
            }
        }

        public string ID
        {
            get { return id; }
        }

        public int Order
        {
            get { return (int)order; }
        }
    }
}
