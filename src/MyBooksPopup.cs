/*
 * Shows the player's library popup with two lists, completed books and favourites, plus counters
 * for finished books and chapters. Show rebuilds everything: it clears old entries, scans every
 * category in the menu presenter once per book ID to fill the completed list and totals, and adds
 * favourites. LoadUI then colours the popup and writes the counters. Hide and ClearBooks tear the
 * lists down again, while UpdateBook, AddToFavourites and RemoveFromFavourites patch single
 * entries while the popup is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TMPro;
using System.Linq;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Presenters;
using Assets._CrimeStories._Scripts.Managers.Models;
using UnityEngine.UI;
using Assets._CrimeStories._Scripts.Menu;

public class MyBooksPopup : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI booksCompletedLabel;
    [SerializeField] TextMeshProUGUI chaptersCompletedLabel;

    [SerializeField] MenuPresenter menuPresenter;
    [SerializeField] CategoryPanel favouriteBooks;
    [SerializeField] CategoryPanel completedBooks;
    [SerializeField] GameObject favouriteBooksContent;
    [SerializeField] GameObject completedBooksContent;

    [SerializeField] public List<Image> backs;
    [SerializeField] public Image icon;
    [SerializeField] public List<TextMeshProUGUI> mainLabels;
    [SerializeField] public List<TextMeshProUGUI> descLabels;

    [SerializeField] GameObject favouritesBookInfo;
    [SerializeField] GameObject completedBookInfo;

    /// <summary>
    /// Theme flag stored by Show and passed on to both category panels in LoadUI.
    /// </summary>
    bool IsLight;
    int booksCompleteCounter;
    int chaptersCompleteCounter;

    /// <summary>
    /// Info rows cloned into each panel on Show and destroyed in ClearBooks.
    /// </summary>
    GameObject completedMyBookInfo;
    GameObject favMyBookInfo;

    /// <summary>
    /// Counters are written first, so they show the totals Show has just computed; the three
    /// TryParseHtmlString calls pick light or dark colours for backgrounds, titles and
    /// descriptions.
    /// </summary>
    public void LoadUI(bool isLight)
    {
        UpdateCounters();

        var col = Color.white;
        var res = ColorUtility.TryParseHtmlString(isLight ? "#EBEDED" : "#191919", out col);
        foreach (var back in backs)
        {
            back.color = col;
        }

        foreach (var label in mainLabels)
        {
            res = ColorUtility.TryParseHtmlString(isLight ? "#F5A000" : "#FFFFFF", out col);
            label.color = col;
        }

        foreach (var label in descLabels)
        {
            res = ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out col);
            label.color = col;
        }

        completedBooks.LoadUI(IsLight);
        favouriteBooks.LoadUI(IsLight);
    }

    /// <summary>
    /// Starts hidden until Show is called.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Show(bool isLight)
    {
        ClearBooks();
        IsLight = isLight;
        booksCompleteCounter = 0;
        chaptersCompleteCounter = 0;
        completedBooks.SetupContents();
        favouriteBooks.SetupContents();

        // A book can sit in several categories, so IDs already seen are skipped to keep it from
        // being listed or counted twice.
        List<string> countedBookIDs = new List<string>();
        var dict = menuPresenter.bookCategoriesDictionary;
        var completeList = ModelManager.Instance.Model.CompletedBooksList;
        foreach (var item in dict.Values)
        {
            foreach (var book in item)
            {
                if (!countedBookIDs.Contains(book.BookConfig.ID))
                {
                    countedBookIDs.Add(book.BookConfig.ID);
                    var completeBook = completeList.Find(x => x.bookID == book.BookConfig.ID);
                    if (completeBook != null)
                    {
                        // A book counts as completed only when its finished chapters equal its
                        // chapter total and that total is above zero; for example, 3 of 5 chapters
                        // adds 3 to the chapter count but does not list the book.
                        if (completeBook.chaptersIDs.Count == book.BookConfig.MaxChapterCount && completeBook.chaptersIDs.Count > 0)
                        {
                            completedBooks.AddBook(book);
                            booksCompleteCounter++;
                        }
                        chaptersCompleteCounter += completeBook.chaptersIDs.Count;
                    }
                }
            }
        }

        foreach (var item in menuPresenter.favouritesBooksList)
        {
            favouriteBooks.AddBook(item);
        }
        LoadUI(isLight);

        gameObject.SetActive(true);

        // Cloned after the books are added, so each info row lands as the last child of its panel.
        completedMyBookInfo = Instantiate(completedBookInfo, completedBooks.content);
        favMyBookInfo = Instantiate(favouritesBookInfo, favouriteBooks.content);
    }

    void UpdateCounters()
    {
        // The localized text arrives through a callback and the counter is appended straight after
        // it, so a counter of 4 ends the label with 4.
        LocalizationManager.Instance.GetValueForKey("Key_BookCompleted", val =>
        {
            booksCompletedLabel.text = val + booksCompleteCounter;
        });

        LocalizationManager.Instance.GetValueForKey("Key_ChaptersCompleted", val =>
        {
            chaptersCompletedLabel.text = val + chaptersCompleteCounter;
        });
    }

    void ClearBooks()
    {
        // Walks a copy of the children, because detaching one shifts the rest and would skip the
        // next.
        foreach (Transform child in favouriteBooksContent.transform.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);
            // Destroy only takes effect at the end of the frame, so detaching empties the content
            // right away for the rows Show adds next.
            child.parent = null;
        }

        foreach (Transform child in completedBooksContent.transform.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);
            child.parent = null;
        }
        Destroy(completedMyBookInfo);
        Destroy(favMyBookInfo);
        completedBooks.ClearNoAnim();
        favouriteBooks.ClearNoAnim();
    }

    public void Hide()
    {
        ClearBooks();
        gameObject.SetActive(false);
    }

    public void UpdateBook(string bookID)
    {
        if (favouriteBooks.Exists(bookID))
        {
            favouriteBooks.Get(bookID).UpdateUI();
        }

        if (completedBooks.Exists(bookID))
        {
            completedBooks.Get(bookID).UpdateUI();
        }
    }

    public void RemoveFromFavourites(string bookID)
    {
        // Both favourite methods do nothing if the panel reference is missing, and they skip IDs
        // that are already absent or already present.
        if (favouriteBooks == null)
        {
            return;
        }
        if (favouriteBooks.Exists(bookID))
        {
            favouriteBooks.RemoveBook(bookID);
        }
    }

    public void AddToFavourites(AddBookData bookData)
    {
        if (favouriteBooks == null)
        {
            return;
        }
        if (!favouriteBooks.Exists(bookData.BookConfig.ID))
        {
            favouriteBooks.AddBook(bookData);
        }
    }
}
