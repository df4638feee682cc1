/*
 * Drives a modal dialog with yes, no and an optional third button, fading and scaling it in and
 * out. Show fills the texts and rewires every button so that it closes the dialog and runs one
 * caller action. It also registers ClosePopup with InputManager, then activates the object and
 * starts the show animation. Each button listener removes all the button listeners before running
 * its action, so only one action fires per Show. LoadUI swaps sprites and text colors for the
 * light or dark theme, independently of Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Database.Instances;
using Assets._CrimeStories._Scripts.InApp;
using Assets._CrimeStories._Scripts.Main;
using Assets._CrimeStories._Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    class MessageBox : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI message;
        [SerializeField] private Button yes;
        [SerializeField] private TextMeshProUGUI yesText;
        [SerializeField] private Button no;
        [SerializeField] private TextMeshProUGUI noText;
        [SerializeField] private Button option;
        [SerializeField] private TextMeshProUGUI optionText;
        [SerializeField] private Button backgroundButton;
        [SerializeField] private Image frame;
        [SerializeField] private Image yesImage;
        [SerializeField] private Image noImage;
        [SerializeField] private Image optionImage;
        public void Show(string title, string message, string yesText, string noText,Action yesAction, Action noAction,bool isOptionalAction = false,string optionalButtonText="",Action optionalAction = null, bool isNoAction = true)
        {
            // Hands ClosePopup to InputManager; every button path balances this by calling
            // OnCloseWindow.
            InputManager.OnOpenWindow(ClosePopup);
            this.title.text = title;
            this.message.text = message;
            this.yesText.text = yesText;
            // Background taps are cleared and no listener is added back, so tapping outside the
            // dialog does nothing.
            if (backgroundButton)
                backgroundButton.onClick.RemoveAllListeners();
            yes.onClick.RemoveAllListeners();
            // The listener removes the buttons' listeners before running yesAction, so a second tap
            // during the hide animation does nothing.
            yes.onClick.AddListener(()=> {
                InputManager.OnCloseWindow();
                StartCoroutine(HideAnimation());
                yes.onClick.RemoveAllListeners();
                no.onClick.RemoveAllListeners();
                if (option) option.onClick.RemoveAllListeners();
                yesAction();
            });
            // With isNoAction false the "no" button keeps the text an earlier Show left on it, and
            // no listener.
            no.onClick.RemoveAllListeners();
            if (isNoAction)
            {
                this.noText.text = noText;
                no.onClick.AddListener(() => {
                    InputManager.OnCloseWindow();
                    StartCoroutine(HideAnimation());
                    no.onClick.RemoveAllListeners();
                    yes.onClick.RemoveAllListeners();
                    if (option) option.onClick.RemoveAllListeners();
                    noAction();
                });
            }
            // The third button is shown or hidden on every call, so an optional button from an
            // earlier call does not linger. While hidden, any old listeners on it cannot receive
            // taps.
            if (option)
                option.gameObject.SetActive(isOptionalAction);
            if (isOptionalAction)
            {
                this.optionText.text = optionalButtonText;
                option.onClick.RemoveAllListeners();
                option.onClick.AddListener(() => {
                    InputManager.OnCloseWindow();
                    StartCoroutine(HideAnimation());
                    option.onClick.RemoveAllListeners();
                    yes.onClick.RemoveAllListeners();
                    no.onClick.RemoveAllListeners();
                    optionalAction();
                });
            }
            // The object is activated before StartCoroutine because Unity cannot start a coroutine
            // on an inactive GameObject.
            gameObject.SetActive(true);
            StartCoroutine(ShowAnimation());
        }

        /// <summary>
        /// Each sprite is assigned in a callback whenever ResourceManager delivers it. The yes
        /// button takes the cancel sprite, while no and option share the midButton sprite.
        /// </summary>
        public void LoadUI(bool isLight)
        {
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.cancel, isLight, (sprite) =>
            {
                yesImage.sprite = sprite;
            });
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.midButton, isLight, (sprite) =>
            {
                noImage.sprite = sprite;
            });
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.midButton, isLight, (sprite) =>
            {
                optionImage.sprite = sprite;
            });
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.framePopup, isLight, (sprite) =>
            {
                frame.sprite = sprite;
            });
            Color buttonColor = Color.white;
            // The message and the no label share one text color chosen by the theme flag; the yes
            // and option labels keep theirs.
            bool result = ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out buttonColor);
            message.color = buttonColor;
            noText.color = buttonColor;
        }
        /// <summary>
        /// Invoking no.onClick reuses the no listener, so a close through InputManager behaves
        /// exactly like tapping no. With isNoAction false, or after any button was tapped, no
        /// listener is attached and this call does nothing.
        /// </summary>
        public void ClosePopup()
        {
            // The "no" click calls InputManager.OnCloseWindow.
            no.onClick.Invoke();
        }
        /// <summary>
        /// Progress ti grows by about 6.67 per second of frame time, so the fade takes roughly 0.15
        /// s at any frame rate. Alpha follows ti over the whole run. The scale goes from 0.8 to 1
        /// with BackOut easing in the first half, about 0.075 s, then stays at 1.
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
                else{
                    gameObject.transform.localScale = Vector3.one;
                }
                yield return null;
            }
            gameObject.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Uses the same 0.15 s timing in reverse. Alpha falls from 1 to 0 throughout, while the
        /// scale holds until ti reaches 0.5 and then shrinks toward 0.8 with BackIn easing.
        /// Deactivating the object at the end also stops any coroutine still running on it.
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
                    gameObject.transform.localScale = Tweener.Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f), (ti - 0.5f) * 2, Tweener.Easing.BackIn);
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
