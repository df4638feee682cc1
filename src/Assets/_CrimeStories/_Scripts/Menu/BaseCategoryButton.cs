/*
 * Base for a clickable book button. Set stores a book config and a callback, a pointer click hands
 * that book back to the callback, and Clear drops both.
 */
using Assets._CrimeStories._Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets._CrimeStories._Scripts.Menu
{
    abstract class BaseCategoryButton : BaseUI, IPointerClickHandler
    {
        protected BookConfig Book { get; set; }
        protected Action<BookConfig> OnClick { get; set; }

        /// <summary>
        /// width is not used here, and subclasses may size themselves with it.
        /// </summary>
        public virtual void Set(BookConfig book, Action<BookConfig> onClick, float width = 0)
        {
            this.Book = book;
            this.OnClick = onClick;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick(Book);
        }

        public override void Clear()
        {
            Book = null;
            OnClick = null;
        }
        public abstract void UpdateUI();

        public virtual void LoadUI(bool isLight)
        {
        }
    }
}
