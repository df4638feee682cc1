/*
 * One category header in the browse list. Set writes its title, and LoadUI recolours it and swaps
 * the arrow sprite for the theme. OnClick runs whatever actions were added to onClick, Show and
 * Hide call their callbacks at once, and Clear does nothing.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    class BrowseCategoryPanel : BaseUI
    {

        [SerializeField] private TMPro.TextMeshProUGUI title = null;
        [SerializeField] private UnityEngine.UI.Image line = null;
        [SerializeField] private UnityEngine.UI.Image arrow = null;
        [SerializeField] private RectTransform rectTransform = null;
        bool IsLight = true;
        /// <summary>
        /// This is a multicast action, and BrowseCategoriesPanel adds a handler to it with +=.
        /// </summary>
        public Action onClick;
        public void Set(string name)
        {
            this.title.text = name;
        }

        public void DisableLine()
        {
            this.line.enabled = false;
        }

        public void LoadUI(bool isLight)
        {
            Color newColor = UnityEngine.Color.grey;

            bool result = ColorUtility.TryParseHtmlString(isLight ? "#E29300" : "#FFFFFF", out newColor);
            this.title.color = newColor;
            // The arrow sprite is set when the load calls back, so it can change after LoadUI
            // returns.
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.iconDown, isLight, (UnityEngine.Sprite sprite) =>
            {
                this.arrow.sprite = sprite;
            });
            IsLight = isLight;

        }

        /// <summary>
        /// Only the width changes; the height is kept from sizeDelta.
        /// </summary>
        public void ResizeToScreenSize(float x)
        {
            (this.transform as RectTransform).sizeDelta = new Vector2(x, (this.transform as RectTransform).sizeDelta.y);
        }

        public override void Show(Action onShow)
        {
            onShow();
        }

        public override void Hide(Action onHide)
        {
            onHide();
        }

        public void OnClick()
        {
            onClick();
        }

        public override void Clear()
        {
        }
    }
}
