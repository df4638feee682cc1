/*
 * Detail popup for one book. It lists the book's chapters in a snapping scroll view, marks each
 * chapter passed, playable, active, unlock or lock, and routes play, close, reset and favourite
 * actions to callbacks. Set must run first: it stores the callbacks and the book, works out the
 * chapter to resume, discards the previous scroll view and starts loading the poster. The poster
 * callback calls Show, which builds the chapter previews into the fresh scroll view, picks the
 * start item and fades the panel in. Hide fades the panel out and deactivates it.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Tweener;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ScrollSnaps;

namespace Assets._CrimeStories._Scripts.Menu
{
    class BookPanel : MonoBehaviour
    {
        [SerializeField] private Button resetButton = null;
        [SerializeField] private Button closeButton = null;
        [SerializeField] private MessageBox messeageBox = null;
        [SerializeField] private ChapterPreview chapterPrefab = null;
        [SerializeField] private DirectionalScrollSnap scrollSnap = null;
        [SerializeField] private GameObject favMessageObject = null;
        [SerializeField] private TextMeshProUGUI favMessageText = null;

        private Coroutine favCoroutine;
        private BookConfig book;
        private BookDeltaConfig delta;
        /// <summary>
        /// The 1-based chapter to resume. Set writes it, and Show reads it for the chapter states
        /// and the start item.
        /// </summary>
        private int ChapterNumber;
        private Sprite posterSprite;
        /// <summary>
        /// The callbacks start as no-ops, so a press before Set does nothing.
        /// </summary>
        Action<string> OnPlay = (a) => { };
        Action OnClose = () => { };
        Action<string> ReloadFav = (a) => { };
        Action<string> OnReset = (string a) => { };
        Action<string> OnResetChapter = (string a) => { };
        public Func<string, bool> OnAddToFavorite = (string s) => { return false; };
        List<ChapterPreview> chapterList = new List<ChapterPreview>();
        /// <summary>
        /// The scroll view copy built for the current book. Set destroys the previous copy so old
        /// previews don't pile up.
        /// </summary>
        private DirectionalScrollSnap scrollSnapInst = null;
        private string BookID { get; set; }

        void Awake()
        {
            // Close() calls the OnClose that the last Set put in place.
            closeButton.onClick.AddListener(Close);
        }

        public void Close()
        {
            OnClose();
        }

        public void OnPlayButton()
        {
            OnPlay(BookID);
        }

        public void OnResetClick()
        {
            // A placeholder text stays if its lookup has not called back by the time
            // messeageBox.Show runs, because the lambdas write to these locals.
            string title = "title";
            string desc = "desc";
            string yes = "yes";
            string no = "no";
            string prev = "yes";
            string cur = "no";
            LocalizationManager.Instance.GetValueForKey("Key_RestartTitle", (val) => { title = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RestartDesc", (val) => { desc = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RestartConfirm", (val) => { yes = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RestartClose", (val) => { no = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RestartChapPrev", (val) => { prev = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RestartChapCur", (val) => { cur = val; });

            var lastBook = ModelManager.Instance.Model.GetLastReadChapter(BookID);

            // The seventh argument says whether a read record exists. The label is the
            // current-chapter text when that record is unfinished and the previous-chapter text
            // otherwise, and ResetChapter goes with it as its callback.
            messeageBox.Show(title, desc, yes, no, OnResetConfirm, OnResetCancel, lastBook != null,
                lastBook != null && !lastBook.BookWasFinished ? cur : prev, ResetChapter, true);
        }

        public void OnResetConfirm()
        {
            OnReset(BookID);
        }

        public void OnResetCancel()
        {

        }

        public void ResetChapter()
        {
            OnResetChapter(BookID);
        }

        public void Set(BookConfig book, BookDeltaConfig deltaConfig, int chapterCount, BookPanelActions actions, bool isLight)
        {

            // The panel is kept hidden until Show activates it once the poster has loaded.
            this.gameObject.SetActive(false);

            // Reset the chapter preview
            if (this.scrollSnapInst != null)
            {
                Destroy(this.scrollSnapInst.gameObject);
            }
            this.chapterList.Clear();
            delta = deltaConfig;
            this.OnPlay = actions.OnPlay;
            this.OnClose = actions.OnClose;
            this.OnReset = actions.OnReset;
            this.OnResetChapter = actions.OnResetChapter;
            this.OnAddToFavorite = actions.AddToFavorite;
            this.ReloadFav = actions.ReloadShop;
            this.book = book;
            this.BookID = book.ID;

            var lastBook = ModelManager.Instance.Model.GetLastReadChapter(BookID);
            // Example: a finished record for chapter 2 gives 3, an unfinished one gives 2, and no
            // record gives 1.
            ChapterNumber = 1;

            if (lastBook != null)
                ChapterNumber = lastBook.BookWasFinished ? lastBook.ChapterNumber + 1 : lastBook.ChapterNumber;

            // Show runs from this callback, so the chapter list is built only after the poster
            // sprite is known. Show also relies on scrollSnapInst below being the new copy.
            ResourceManager.Instance.LoadPromoArtImage(book.PromoArt, book.Poster, (s) => {
                this.posterSprite = s;
                Show(isLight);
            });

            scrollSnapInst = Instantiate<DirectionalScrollSnap>(scrollSnap, this.gameObject.transform);

            LoadUI(isLight);
        }

        public void Show(bool isLight)
        {
            var lastBook = ModelManager.Instance.Model.GetLastReadChapter(BookID);

            // This is true when there is no record, or while chapter 1 is still in progress.
            bool isFirstTime = lastBook == null || lastBook.ChapterNumber == 1 && !lastBook.BookWasFinished;

            int chapterNumber = 0;
            bool playable = false;

            if (lastBook != null)
            {
                chapterNumber = lastBook.BookWasFinished ? lastBook.ChapterNumber + 1 : lastBook.ChapterNumber;
                // A purchase counts only if it matches the book and the chapter to resume, and
                // sits at conversation 0 and dialogue 0.
                playable = ModelManager.Instance.Model.SavedPurchases != null
                           && ModelManager.Instance.Model.SavedPurchases.Exists(
                               x => x.BookID == lastBook.BookID
                                    && x.ChapterNumber == this.ChapterNumber
                                    && x.ConversationID == 0
                                    && x.DialogueID == 0);
            }

            bool isFav = ModelManager.Instance.Model.BookInFavourites(this.BookID);

            for (int i = 0; i < book.Chapters.Count; i++)
            {
                // Example with ChapterNumber 3: indexes 0 and 1 are Passed, and index 3 onward is
                // Lock. Index 2 is Playable if the record is unfinished, otherwise Active on a
                // first visit or a matching purchase, otherwise Unlock.
                EChapterState state = i < this.ChapterNumber - 1
                    ? EChapterState.Passed
                    : i == this.ChapterNumber - 1
                           ? lastBook != null && !lastBook.BookWasFinished
                                 ? EChapterState.Playable
                                 : isFirstTime || playable
                                       ? EChapterState.Active
                                       : EChapterState.Unlock
                           : EChapterState.Lock;

                ChapterPreview chapter = Instantiate(this.chapterPrefab, this.scrollSnapInst.content.transform);
                chapter.Init(book.BookName, book.Chapters[i].Description, i + 1, book.Chapters.Count, book.MaxChapterCount, state, isFav,
                    this.posterSprite, OnPlayButton, this.FavouriteClick, this.delta);
                chapterList.Add(chapter);
                chapter.LoadUI(isLight);
            }

            // Set the initial position for the scroll
            if (this.ChapterNumber - 1 < this.chapterList.Count)
            {
                this.scrollSnapInst.startItem = this.chapterList[ChapterNumber - 1].transform as RectTransform;
            }
            else
            {
                this.scrollSnapInst.startItem = this.chapterList[chapterList.Count - 1].transform as RectTransform;
            }

            // The favourite message starts invisible for each book shown.
            this.favMessageObject.GetComponent<CanvasGroup>().alpha = 0;

            this.gameObject.SetActive(true);
            StartCoroutine(ShowAnimation());
        }

        public void LoadUI(bool isLight)
        {
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.repeatIcon, isLight, (UnityEngine.Sprite sprite) =>
            {
                this.resetButton.GetComponent<Image>().sprite = sprite;
            });
        }

        public void Hide()
        {
            // StartCoroutine fails on an inactive GameObject, so a panel that is already hidden is
            // left alone.
            if(this.gameObject.activeInHierarchy)
                StartCoroutine(HideAnimation());
        }

        public void FavouriteClick()
        {
            // A true result picks the added message and false picks the removed one.
            if (OnAddToFavorite(this.BookID))
            {
                LocalizationManager.Instance.GetValueForKey("Key_FavInfo", (val) => { this.favMessageText.text = val; });
            }
            else
            {
                LocalizationManager.Instance.GetValueForKey("Key_FavRemove", (val) => { this.favMessageText.text = val; });
            }

            this.ReloadFav(this.BookID);
            // A running message is stopped first so two fades don't fight over the alpha.
            if (this.favCoroutine != null)
                StopCoroutine(this.favCoroutine);

            this.favCoroutine = StartCoroutine(ShowFavMessage());
        }

        IEnumerator ShowFavMessage()
        {
            CanvasGroup canvas = this.favMessageObject.GetComponent<CanvasGroup>();
            {
                // A rate of 3.33 per second makes each fade last about 0.3 s, on either side of a
                // 1.4 s hold.
                float rateInit = 3.3333333f;
                float ti = 0.0f;
                while (ti < 1.0f)
                {
                    ti += Time.deltaTime * rateInit;
                    canvas.alpha = Mathf.Lerp(0.0f, 1.0f, ti);
                    yield return null;
                }
            }

            yield return new WaitForSeconds(1.4f);

            {
                float rateInit = 3.3333333f;
                float ti = 0.0f;
                while (ti < 1.0f)
                {
                    ti += Time.deltaTime * rateInit;
                    canvas.alpha = Mathf.Lerp(1.0f, 0.0f, ti);
                    yield return null;
                }
            }
        }

        IEnumerator ShowAnimation()
        {
            CanvasGroup can = GetComponent<CanvasGroup>();

            {
                // A rate of 6.67 gives a fade of about 0.15 s. The scale pop from 0.8 to 1 uses
                // only the first half of that time, through ti * 2.
                float rateInit = 6.666666666f;
                float ti = 0.0f;
                while (ti < 1.0f)
                {
                    ti += Time.deltaTime * rateInit;
                    can.alpha = Mathf.Lerp(0.0f, 1.0f, ti);

                    if(ti * 2 <= 1.0f)
                    {
                        gameObject.transform.localScale = Tween.Lerp(new Vector3(0.8f, 0.8f), Vector3.one, ti * 2, Easing.BackOut);
                    } else
                    {
                        gameObject.transform.localScale = Vector3.one;
                    }
                    yield return null;
                }
            }

            // Pins the final scale and alpha wherever the last frame left them.
            gameObject.transform.localScale = Vector3.one;
            can.alpha = 1.0f;
        }

        IEnumerator HideAnimation()
        {
            CanvasGroup can = GetComponent<CanvasGroup>();

            {
                float rateInit = 6.666666666f;
                float ti = 0.0f;
                while (ti < 1.0f)
                {
                    ti += Time.deltaTime * rateInit;
                    can.alpha = Mathf.Lerp(1.0f, 0.0f, ti);

                    // The shrink uses only the second half: (ti - 0.5) * 2 maps the range 0.5 to 1
                    // onto 0 to 1.
                    if (ti >= 0.5f)
                    {
                        gameObject.transform.localScale = Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f), (ti - 0.5f) * 2, Easing.BackIn);
                    }
                    yield return null;
                }
            }

            // The panel is deactivated only after the fade, so it stays visible while it animates.
            gameObject.SetActive(false);
        }
    }
}
