/*
 * Main scrolling list of book category rows keyed by category ID, with a promo banner row stored
 * under its own key. Each added book goes to the row of its category, and that row is created,
 * sized and sorted into place on demand. Removals and UI refreshes are sent out to every row.
 * AddMyBookCategories builds a taller row with an info element inside.
 */
using System;
using Assets._CrimeStories._Scripts.Managers.Models;
using Assets._CrimeStories._Scripts.Model;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Menu
{
    class CategoriesPanel : ScrollablePanel<BaseCategoryPanel, int>
    {
        /// <summary>
        /// The fixed key and order under which the banner row is stored.
        /// </summary>
        private const int bannerID = -1;
        private const int bannerOrder = 0;
        [SerializeField] private CanvasGroup canvasGroup = null;
        [SerializeField] private BannerCategory promoCategory = null;
        [SerializeField] private GameObject myBooksInfo = null;

        public bool Interactable { get { return this.canvasGroup.interactable; } set { this.canvasGroup.interactable = value; } }
        /// <summary>
        /// Interactable and Alpha pass straight through to canvasGroup.
        /// </summary>
        public float Alpha { get { return this.canvasGroup.alpha; } set { this.canvasGroup.alpha = value; } }

        public void AddMyBookCategories(BookCategory category)
        {
            if (!this.Exists(category.ID))
            {
                var group = AddCategory(category);
                // The row grows by 20 units, so a row 300 high becomes 320.
                float height = (group.transform as RectTransform).rect.height;
                (group.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height+20);
                Instantiate<GameObject>(myBooksInfo, this.Get(category.ID).content);
                this.Sort();
            }
        }

        public void AddBook(AddBookData data)
        {
            if (!this.Exists(data.BookCategory.ID))
            {
                AddCategory(data.BookCategory);
            }
            
            // This dispatches to the row's own AddBook, so a banner row and a category row each
            // handle the book in their own way.
            this.Get(data.BookCategory.ID).AddBook(data);
        }

        public void RemoveBook(string id)
        {
            // Every row is asked, so a book shown in several categories leaves all of them.
            foreach (var key in this.Objects.Keys)
            {
                var v = this.Objects[key];
                v.RemoveBook(id);
            }
        }

        public void RemoveBookFromCategory(string id, int categoryID)
        {
            if (this.Exists(categoryID))
            {
                this.Get(categoryID).RemoveBook(id);
            }
        }

        public void ClearCategory(int categoryID)
        {
            if (this.Exists(categoryID))
            {
                this.Get(categoryID).Clear();
            }
        }

        public void UpdateBook(string bookID)
        {
            foreach (var key in this.Objects.Keys)
            {
                var v = this.Objects[key];

                // Only rows that hold the book refresh it, and the same book may appear in several
                // rows.
                if (v.Exists(bookID))
                    v.Get(bookID).UpdateUI();
            }
        }

        private BaseCategoryPanel AddCategory(BookCategory category)
        {
            BaseCategoryPanel controller = CreateEmpty();
            controller.Set(category.Name);
            this.Add(controller, category.ID, category.Order);
            // New rows take the canvas group's width.
            controller.ResizeToScreenSize(((this.canvasGroup.transform as RectTransform)).rect.width);
            this.Sort();
            return controller;
        }

        public void LoadUI(bool isLight)
        {
            if (this.Objects != null)
            {
                foreach (var category in this.Objects)
                {
                    category.Value.LoadUI(isLight);
                }
            }
        }

        public void AddBanners(AddBookData addBookData)
        {
            if (!this.Exists(bannerID))
            {
                // The banner row is built straight from the banner prefab rather than through
                // CreateEmpty, and it is not re-sorted here.
                var banners = Instantiate(promoCategory);
                banners.ResizeToScreenSize(((this.canvasGroup.transform as RectTransform)).rect.width);
                Add(banners, bannerID, bannerOrder);
            }

            // Later calls only add to the existing banner row.
            this.Get(bannerID).AddBook(addBookData);
        }

        public override void Show(Action onShow)
        {
            onShow();
        }

        public override void Hide(Action onHide)
        {
            onHide();
        }

        public void ResizeToSafeArea(float height)
        {
            (this.gameObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}
