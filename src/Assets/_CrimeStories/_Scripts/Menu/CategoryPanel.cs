/*
 * Keeps one BookButton per book ID in a titled, scrollable category panel, using
 * BaseCategoryPanel's Exists, Get, Add, Remove, Sort and Objects. AddBook creates a button or
 * moves an existing one, then re-sorts. LoadUI recolours the title and every button, and it stores
 * the theme so that buttons added later match. ResizeToScreenSize sets the width and resets the
 * scroll position one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    class CategoryPanel : BaseCategoryPanel
    {
        [SerializeField]
        public TextMeshProUGUI title;
        [SerializeField]
        private ScrollRect scroll;
        [SerializeField]
        private Image line;
        /// <summary>
        /// Theme given to buttons created in AddBook. It stays true until LoadUI is first called.
        /// </summary>
        private bool IsLight = true;


        public override void AddBook(Managers.Models.AddBookData data)
        {
            if (!Exists(data.BookConfig.ID))
            {
                // CreateEmpty must return a BookButton, or the as-cast gives null and Set throws.
                BookButton button = CreateEmpty() as BookButton;
                button.Set(data.BookConfig, data.OnClick, data.CurrentChapter, data.ShowProgres, data.IsNew);
                Add(button, data.BookConfig.ID, data.Order);
                button.LoadUI(IsLight);
            }
            else
            {
                // A duplicate ID never creates a second button; the existing one is moved to the
                // new order and refreshed.
                var ob = Get(data.BookConfig.ID);
                ob.SetPosition(data.Order);
                ob.UpdateUI();
            }
            // Runs on both branches so that a new or moved button takes its place by data.Order.
            Sort();
        }

        public override void Set(string name)
        {
            title.text = name;
            base.Set(name);
        }

        public override void LoadUI(bool isLight)
        {
            Color color = Color.grey;
            bool success = ColorUtility.TryParseHtmlString(isLight ? "#E29300" : "#FFFFFF", out color);
            this.title.color = color;
            IsLight = isLight;
            foreach (var ob in Objects)
            {
                ob.Value.LoadUI(isLight);
            }
        }

        public override void ResizeToScreenSize(float x)
        {
            (transform as RectTransform).sizeDelta = new Vector2(x, (transform as RectTransform).sizeDelta.y);
            StartCoroutine(_LateUpdate());
        }

        IEnumerator _LateUpdate()
        {
            // Resumes on the next frame, so the scroll reset comes after the width change.
            yield return null;
            scroll.normalizedPosition = Vector2.zero;
        }

        public override void RemoveBook(string id)
        {
            Remove(id);
        }

        public override void Show(Action onShow)
        {
            onShow();
        }

        public override void Hide(Action onHide)
        {
            onHide();
        }

        public void ClearContent()
        {
            // Destroys every direct child of the panel's transform. Entries held in Objects are
            // left as they are.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

}
