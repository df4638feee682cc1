/*
 * Keeps a keyed set of child UI items cloned from one prefab and parented under content. The
 * dictionary is created in Awake, so Add, Get, Remove and Sort need Awake to have run, while Clear
 * and ClearNoAnim tolerate a null dictionary. Removing an item clears it, then destroys it either
 * after its hide animation or at once.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Menu
{
    abstract class ScrollablePanel<T,Y> : BaseUI where T :BaseUI
    {
        [SerializeField]
        public Transform content;
        [SerializeField]
        T prefab;
        protected Dictionary<Y, T> Objects { get; set; }
        protected virtual void Awake()
        {
            SetupContents();
        }

        public void SetupContents()
        {
            Objects = new Dictionary<Y, T>();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key and runs before SetParent, so a duplicate is
        /// never parented.
        /// </summary>
        public void Add(T obj, Y index, int position = int.MaxValue)
        {
            Objects.Add(index, obj);
            obj.SetParent(content, position,false);
        }

        /// <summary>
        /// The clone is not registered here; callers pass it to Add to track it.
        /// </summary>
        public T CreateEmpty()
        {
            return Instantiate(prefab);
        }

        public bool Exists(Y index)
        {
            return Objects.ContainsKey(index);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key, so check Exists first.
        /// </summary>
        public T Get(Y index)
        {
            return Objects[index];
        }

        /// <summary>
        /// Unknown keys are ignored. The entry leaves the dictionary at once, but the object is
        /// destroyed only when its hide callback fires.
        /// </summary>
        public void Remove(Y index)
        {
            if (Exists(index))
            {
                var bookObj = Objects[index];
                Objects.Remove(index);
                bookObj.Clear();
                bookObj.Hide(() => { Destroy(bookObj.gameObject); });
            }
        }

        public override void Clear()
        {
            if (Objects == null)
                return;
            // The dictionary is only read during the loop and replaced afterwards, because
            // removing entries inside the foreach would throw.
            foreach (var item in Objects.Keys)
            {
                var bookObj = Objects[item];
                bookObj.Clear();
                bookObj.Hide(() => { bookObj.transform.SetParent(null); Destroy(bookObj.gameObject); });
            }
            Objects = new Dictionary<Y, T>();
        }
        public void ClearNoAnim()
        {
            if (Objects == null)
                return;
            foreach (var item in Objects.Keys)
            {
                var bookObj = Objects[item];
                bookObj.Clear();
                bookObj.transform.SetParent(null);
                Destroy(bookObj.gameObject);
            }
            Objects = new Dictionary<Y, T>();
        }

        /// <summary>
        /// Calls UpdatePosition on each item in ascending Position order.
        /// </summary>
        public void Sort()
        {
            foreach (var item in Objects.Values.OrderBy(x => x.Position))
            {
                item.UpdatePosition();
            }
        }
    }
}
