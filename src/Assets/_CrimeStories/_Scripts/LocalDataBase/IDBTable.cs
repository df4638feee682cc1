using System.Collections.Generic;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    public interface IDBTable<T, TKey>
    {
        bool Contains(TKey id);

        /// <summary>
        /// The object comes first and its key second, unlike the other members that take only the
        /// key.
        /// </summary>
        void Add(T obj, TKey id);

        T Get(TKey id);

        void Remove(TKey id);

        List<T> All();

        List<TKey> AllID();

        void Clear();
    }
}
