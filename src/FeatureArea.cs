/*
 * Shows the next chapter of one book in a ChapterPreview and sizes itself from that preview. Init
 * works out the chapter to show and its state from the last read chapter and saved purchases, and
 * it stores the book, delta, actions and theme. UpdateButtonState repeats that calculation from
 * the stored values, so Init must run first. LoadUI forwards theme changes to the preview.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FeatureArea : MonoBehaviour
{
    public ChapterPreview chapterPreview;
    private BookConfig config;
    private BookDeltaConfig delta;
    private BookPanelActions cashedActions;
    private bool cashedIsLight;

    // Start is called before the first frame update
    void Start()
    {
        

    }

    // Update is called once per frame
    void Update()
    {
       
    }

    public void LoadUI(bool isLight)
    {
        cashedIsLight = isLight;
        chapterPreview.LoadUIForFeatureArea(isLight);
    }

    public void Init(BookConfig book, BookDeltaConfig deltaConfig, int chapterCount, BookPanelActions actions, bool isLight)
    {
        config = book;
        delta = deltaConfig;
        cashedActions = actions;
        cashedIsLight = isLight;
        ReadedBook lastBook = ModelManager.Instance.Model.GetLastReadChapter(book.ID);

        // True when nothing has been read yet, or when chapter 1 is read but not finished.
        bool isStarted = lastBook == null || (lastBook.ChapterNumber == 1 && !lastBook.BookWasFinished);
        bool isShouldPay = false;
        int ChapterNumber = 1;
        if (lastBook != null)
        {
            // A finished chapter moves on to the next one. Finishing chapter 3 gives 4, while
            // chapter 3 in progress stays 3.
            ChapterNumber = lastBook.BookWasFinished ? lastBook.ChapterNumber + 1 : lastBook.ChapterNumber;
            // A purchase counts only for this book and chapter with DialogueID and ConversationID
            // both 0.
            isShouldPay = ModelManager.Instance.Model.SavedPurchases != null && ModelManager.Instance.Model.SavedPurchases.Exists(x => x.BookID == lastBook.BookID && x.ChapterNumber == ChapterNumber && x.DialogueID == 0 && x.ConversationID == 0);
        }
        // The code is 4 if the chapter number passes MaxChapterCount, 2 for an unfinished read, 0
        // when isStarted or isShouldPay holds, and 1 otherwise. With chapter 3 finished and
        // MaxChapterCount 3, the number 4 gives code 4. With MaxChapterCount 10 and no purchase
        // for chapter 4, it gives code 1. Nothing read gives 0.
        EChapterState state = (EChapterState)(book.MaxChapterCount < ChapterNumber ? 4 : (lastBook != null && !lastBook.BookWasFinished) ? 2 : isStarted || isShouldPay ? 0 : 1);

        // The clamp comes after the state is chosen, so a finished book still shows its last
        // chapter's description. Chapters must not be empty, or the index below is -1.
        if (ChapterNumber > book.Chapters.Count)
        {
            ChapterNumber = book.Chapters.Count;
        }

        chapterPreview.InitForFeatureArea(book, book.Chapters[ChapterNumber - 1].Description, ChapterNumber, state, () => { actions.OnPlay.Invoke(book.ID); }, deltaConfig, isLight, (gameObject.transform as RectTransform).rect.width);

        chapterPreview.LoadUIForFeatureArea(isLight);


        // The feature area is made 165 units taller than the preview.
        ResizeHeight((chapterPreview.transform as RectTransform).sizeDelta.y + 165);
    }

    public void UpdateButtonState()
    {
        ReadedBook lastBook = ModelManager.Instance.Model.GetLastReadChapter(config.ID);

        bool isStarted = lastBook == null || (lastBook.ChapterNumber == 1 && !lastBook.BookWasFinished);
        bool isShouldPay = false;
        int ChapterNumber = 1;
        if (lastBook != null)
        {
            ChapterNumber = lastBook.BookWasFinished ? lastBook.ChapterNumber + 1 : lastBook.ChapterNumber;
            isShouldPay = ModelManager.Instance.Model.SavedPurchases != null && ModelManager.Instance.Model.SavedPurchases.Exists(x => x.BookID == lastBook.BookID && x.ChapterNumber == ChapterNumber && x.ConversationID == 0 && x.DialogueID == 0);
        }
        // Same state rule as Init, built from the values Init stored.
        EChapterState state = (EChapterState)(config.MaxChapterCount < ChapterNumber ? 4 : (lastBook != null && !lastBook.BookWasFinished) ? 2 : isStarted || isShouldPay ? 0 : 1);

        if (ChapterNumber > config.Chapters.Count)
        {
            ChapterNumber = config.Chapters.Count;
        }

        chapterPreview.UpdateButtonState(config, config.Chapters[ChapterNumber - 1].Description, ChapterNumber, state, () => { cashedActions.OnPlay.Invoke(config.ID); }, delta, cashedIsLight);
    }

    public void ResizeHeight(float y)
    {
        (transform as RectTransform).sizeDelta = new Vector2((transform as RectTransform).sizeDelta.x, y);
    }

    public void ResizeToScreenSize(float x)
    {
        (transform as RectTransform).sizeDelta = new Vector2(x, (transform as RectTransform).sizeDelta.y);
        float screenRatio = (float)Screen.height / (float)Screen.width;
        float ratio = 1.55f;
        if (screenRatio > 1.4545455f)
        {
            ratio = 1.05f;
        }
    }



}
