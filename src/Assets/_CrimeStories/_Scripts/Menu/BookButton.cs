/*
 * A book cover button that shows the title, cover, reading progress and a new flag. Set hides the
 * object, fills the fields and starts loading the cover. When the sprite arrives, Show turns the
 * button on and plays the show animation. Progress and the new flag come from delegates, so
 * UpdateUI can read them again later. Show and Hide store callbacks that OnShowInvoke and
 * OnHideInvoke run.
 */
using System;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    class BookButton : BaseCategoryButton
    {
        Action OnShow = () => { };
        Action OnHide = () => { };
        private int ChaperCount { get; set; }
        public Func<int> CurrentChapter { get; set; }

        public Func<bool> IsNew { get; set; }

        [SerializeField] private TextMeshProUGUI title = null;
        [SerializeField] private Image progress = null;
        [SerializeField] private Image backProgress = null;
        [SerializeField] private Image Cover = null;
        [SerializeField] private GameObject NewBanner = null;
        [SerializeField] private GameObject ProgressBar = null;
        [SerializeField] private Animator Animator = null;

        private void Awake()
        {
            // This default makes progress read 0 until Set supplies a real source.
            CurrentChapter = () => { return 0; };
        }

        public override void Clear()
        {
            Book = null;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // The new flag is hidden on the tap before the base hands the book to the click
            // callback.
            NewBanner.SetActive(false);
            base.OnPointerClick(eventData);
        }
        public void Set(BookConfig book, Action<BookConfig> onPointerClick, Func<int> currentChapter, bool showProgress, Func<bool> isNew)
        {
            this.Book = book;
            CurrentChapter = currentChapter;
            SetProgress(CurrentChapter(), book.MaxChapterCount);

            // The button stays hidden until the cover sprite callback calls Show.
            gameObject.SetActive(false);
           
            gameObject.name = title.text = book.BookName;
            ResourceManager.Instance.LoadPromoArtImage(book.PromoArt, book.Cover, (s) =>
            {
                // Unity's overloaded null check covers a button that was destroyed before the load
                // finished.
                if (Cover)
                {
                    Cover.sprite = s;
                }
                Show(() => { });
            });
            IsNew = isNew;
            NewBanner.SetActive(IsNew.Invoke());
            ProgressBar.SetActive(showProgress);

            // The base sets OnClick and assigns Book a second time.
            base.Set(book, onPointerClick, 0); 
        }

        public override void LoadUI(bool isLight)
        {
            Color newColor = UnityEngine.Color.white;

            bool result = ColorUtility.TryParseHtmlString(isLight ? "#E29300" : "#A61678", out newColor);
            this.progress.color = newColor;
            
            this.backProgress.color = isLight ? Color.white : Color.black;

            result = ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out newColor);
            this.title.color = newColor;
        }

        private void SetProgress(float currentChapter, float maxChapter)
        {
            // Both values arrive as floats, so chapter 3 of 10 fills 0.3 rather than truncating to
            // 0.
            this.progress.fillAmount = currentChapter / maxChapter;
        }

        public override void  UpdateUI()
        {
            NewBanner.SetActive(IsNew.Invoke());
            SetProgress(CurrentChapter(), this.Book.MaxChapterCount);
        }

        public override void Show(Action onShow)
        {
            // This is the same destroyed-object check as in Set, since Show is reached from the
            // asynchronous cover callback.
            if (this != null)
            {
                gameObject.SetActive(true);
                Animator.Play("book_button_show_01");
                OnShow = onShow;
            }

        }

        public override void Hide(Action onHide)
        {
            Animator.Play("book_button_hide_01");
            OnHide = onHide;
        }

        public void OnHideInvoke()
        {
            OnHide();
        }


        public void OnShowInvoke()
        {
            OnShow();
        }
    }
}
