/*
 * Opens deltadna.db and registers a single AppConfig table stored as stream-serialized blobs.
 */
using Assets._CrimeStories._Scripts.Model;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    internal class DeltaDNADB : LocalDB
    {
        public DeltaDNADB() : base("deltadna.db")
        {
            AddTable<AppConfig, DBTableStreamSerializer<AppConfig>>();
        }
    }
}
