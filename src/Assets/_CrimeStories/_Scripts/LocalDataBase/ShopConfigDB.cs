/*
 * Opens books.db and registers a single ShopConfig table stored through DBTableJsonBlob.
 */
using Assets._CrimeStories._Scripts.Model;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    internal class ShopConfigDB : LocalDB
    {
        public ShopConfigDB() : base("books.db")
        {
            AddTable<ShopConfig, DBTableJsonBlob<ShopConfig>>();
        }
    }
}
