/*
 * Scrolling list of category headers used for browsing, keyed by category name. SetCategories
 * rebuilds the list from a map of book lists, taking the category of each non-empty list's first
 * entry. It then hides the top header's line and sizes every header to the panel width. Clicking a
 * header asks the browse popup for that category's book page by ID.
 */
using System;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Managers.Models;
using Assets._CrimeStories._Scripts.Model;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Menu
{
    class BrowseCategoriesPanel : ScrollablePanel<BrowseCategoryPanel, string>
    {
        [SerializeField] private CanvasGroup canvasGroup = null;
        [SerializeField] private GameObject categoryPrefab = null;
        [SerializeField] private BrowsePopup browsePopup = null;

        /// <summary>
        /// Interactable and Alpha pass straight through to canvasGroup.
        /// </summary>
        public bool Interactable { get { return this.canvasGroup.interactable; } set { this.canvasGroup.interactable = value; } }
        public float Alpha { get { return this.canvasGroup.alpha; } set { this.canvasGroup.alpha = value; } }


        private BrowseCategoryPanel AddCategory(BookCategory category)
        {
            BrowseCategoryPanel controller = CreateEmpty();
            controller.Set(category.Name);
            // The header is keyed by name, while the click handler below uses the category ID.
            this.Add(controller, category.Name, category.Order);
            controller.onClick += () => { browsePopup.UpdateBookPage(category.ID); };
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
        public void SetCategories(Dictionary<int, List<AddBookData>> dict)
        {
            
            // Existing headers are dropped without animation before the rebuild.
            ClearNoAnim();
            foreach (var key in dict.Keys)
            {
                var bookCategoryList = dict[key];
                // Empty lists are skipped, so a category with no books gets no header.
                if (bookCategoryList.Count > 0)
                {
                    var addBookData = bookCategoryList[0];
                    var bookCategory = addBookData.BookCategory;
                    AddCategory(bookCategory);
                }
            }
            // The top child of content loses its divider line.
            content.GetChild(0).gameObject.GetComponent<BrowseCategoryPanel>().DisableLine();
            ResizeCategories();
        }

        public void ResizeCategories()
        {
            foreach (var key in this.Objects.Keys)
            {
                var v = this.Objects[key];
                // Each header takes the canvas group's current width.
                v.ResizeToScreenSize(((this.canvasGroup.transform as RectTransform)).rect.width);
            }
        }
    }
}
