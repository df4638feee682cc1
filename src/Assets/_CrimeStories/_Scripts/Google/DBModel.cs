using System;

namespace Assets._CrimeStories._Scripts.Google
{
    /// <summary>
    /// A database record: stored at table GetTableName() under its ID.
    /// </summary>
    [Serializable]
    public abstract class DBModel
    {
        public string ID;

        public abstract string GetTableName();
    }
}
