/*
 * Shows a confirmation popup with an accept button and a back button, themed for light or dark UI.
 * Show fills the texts, rewires the accept, back and background buttons, registers Hide with
 * InputManager, and starts the fade-in. Accept runs acceptAction, while back and background taps
 * both run backAction. Every path goes through Hide, which clears the listeners and starts the
 * fade-out before the caller's action runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Database.Instances;
using Assets._CrimeStories._Scripts.InApp;
using Assets._CrimeStories._Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    public class PopupwithImage : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TextMeshProUGUI message;
        [SerializeField] Button accept;
        [SerializeField] TextMeshProUGUI acceptText;
        [SerializeField] Button back;
        [SerializeField] TextMeshProUGUI backText;
        [SerializeField] Button backgroundButton;
        /// <summary>
        /// LoadUI skips goTo and acceptImage when they are null, but always writes frame.
        /// </summary>
        public Image frame;
        public Image acceptImage;
        public Image goTo;
        /// <summary>
        /// redText fills the accept label and blueText the back label. Leaving blueText at its
        /// default empties the back label instead of keeping an old text.
        /// </summary>
        public void Show(string title, string message, string redText, Action acceptAction, string blueText = "", Action backAction = null)
        {
            // Hide is handed to InputManager, so a close request from outside takes the same path
            // as the buttons.
            InputManager.OnOpenWindow(Hide);
            this.title.text = title;
            this.message.text = message;
            acceptText.text = redText;
            backText.text = blueText;
            // A missing backAction becomes a no-op, so the back and background listeners can call
            // it without a null check.
            backAction = backAction ?? (() => { });

            // All three are cleared first because listeners persist on the buttons; without this,
            // a second Show would stack handlers and run actions twice.
            accept.onClick.RemoveAllListeners();
            back.onClick.RemoveAllListeners();
            backgroundButton.onClick.RemoveAllListeners();
            accept.onClick.AddListener(() =>
            {
                // Hide runs first, so the popup is already closing and unregistered from
                // InputManager while acceptAction runs.
                Hide();
                acceptAction();
            });
            back.onClick.AddListener(() =>
            {
                Hide();
                backAction();
            });
            backgroundButton.onClick.AddListener(() =>
            {
                Hide();
                backAction();
            });
            gameObject.SetActive(true);
            StartCoroutine(ShowAnimation());
        }

        /// <summary>
        /// Sprites arrive through ResourceManager callbacks. Only the message color changes, chosen
        /// by the theme flag, and the Color.grey start value is replaced by the out parameter.
        /// </summary>
        public void LoadUI(bool isLight)
        {
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.framePopup, isLight, (sprite) =>
            {
                frame.sprite = sprite;
            });
            if (goTo != null)
            {
                ResourceManager.Instance.LoadUIMenu(UIMenuNames.midButton, isLight, (sprite) =>
                {
                    goTo.sprite = sprite;
                });
            }
            if (acceptImage != null)
            {
                ResourceManager.Instance.LoadUIMenu(UIMenuNames.acceptIcon, isLight, (sprite) =>
                {
                    acceptImage.sprite = sprite;
                });
            }
            Color buttonColor = Color.grey;
            bool result = ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out buttonColor);
            message.color = buttonColor;
        }
        /// <summary>
        /// Fades in over about 0.15 s, as ti grows by roughly 6.67 per second. The scale goes from
        /// 0.8 to 1 with BackOut easing during the first half, then holds at 1.
        /// </summary>
        private IEnumerator ShowAnimation()
        {
            CanvasGroup can = GetComponent<CanvasGroup>();

            float rateInit = 200f / 30f;
            float ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                can.alpha = Mathf.Lerp(0, 1, ti);
                if (ti * 2 <= 1)
                {
                    gameObject.transform.localScale = Tweener.Tween.Lerp(new Vector3(0.8f, 0.8f), Vector3.one, ti*2, Tweener.Easing.BackOut);
                }
                else
                {
                    gameObject.transform.localScale = Vector3.one;
                }
                yield return null;
            }
            gameObject.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// All three listeners are removed here, so a second tap during the fade-out does nothing;
        /// the next Show adds them again.
        /// </summary>
        private void Hide()
        {
            InputManager.OnCloseWindow();
            backgroundButton.onClick.RemoveAllListeners();
            accept.onClick.RemoveAllListeners();
            back.onClick.RemoveAllListeners();
            StartCoroutine(HideAnimation());
        }
        /// <summary>
        /// Alpha falls over the whole run, while the scale shrinks toward 0.8 only after the
        /// halfway point. Deactivating the object at the end keeps the popup hidden until the next
        /// Show.
        /// </summary>
        private IEnumerator HideAnimation()
        {
            CanvasGroup can = GetComponent<CanvasGroup>();
            float rateInit = 200f / 30f;
            float ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                can.alpha = Mathf.Lerp(1, 0, ti);
                if (ti >= 0.5f)
                    gameObject.transform.localScale = Tweener.Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f), (ti-0.5f)*2, Tweener.Easing.BackIn);
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
