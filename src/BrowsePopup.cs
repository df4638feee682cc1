/*
 * Runs a browse popup that lists book categories and, on request, the books of one chosen
 * category, tinting its backgrounds for a light or dark theme. Show fills the categories panel
 * from the presenter's dictionary, applies the theme and then makes the popup visible.
 * UpdateBookPage switches the page controller to "BooksPage" and rebuilds the book list, reusing
 * the theme flag stored by Show. UpdateBook refreshes one already listed book.
 */
using Assets._CrimeStories._Scripts.DB;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Managers.Models;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Presenters;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BrowsePopup : MonoBehaviour
{
    [SerializeField]
    private PagesControllerComponent pagesController;
    [SerializeField]
    private MenuPresenter menuPresenter;
    [SerializeField]
    private CategoryPanel selectedCategoryBooksPanel;
    [SerializeField]
    private BrowseCategoriesPanel browseCategoriesPanel;
    [SerializeField]
    public List<Image> backs;
    [SerializeField]
    private GameObject myBooksInfo;
    private bool IsLight;
    private GameObject myBookInfo;
    private void Awake()
    {
        // Starts hidden so the popup appears only through Show.
        this.gameObject.SetActive(false);
    }

    public void Show(bool isLight)
    {
        this.IsLight = isLight;
        // Setup categories
        var data = this.menuPresenter.bookCategoriesDictionary;
        this.browseCategoriesPanel.SetCategories(data);

        this.selectedCategoryBooksPanel.SetupContents();

        this.LoadUI(isLight);
        this.gameObject.SetActive(true);
    }

    public void LoadUI(bool isLight)
    {
        var color = Color.white;
        // The light theme uses a near-white hex value and the dark theme a near-black one, and
        // that color is applied to every image in backs.
        var ok = ColorUtility.TryParseHtmlString(isLight ? "#EBEDED" : "#191919", out color);
        foreach (var back in this.backs)
        {
            back.color = color;
        }
        this.browseCategoriesPanel.LoadUI(isLight);
    }

    public void Hide()
    {
        Destroy(myBookInfo);
        this.selectedCategoryBooksPanel.ClearNoAnim();
        this.gameObject.SetActive(false);
    }

    public void UpdateBookPage(int categoryID)
    {
        if (myBookInfo != null) Destroy(myBookInfo);
        pagesController.GoToPage("BooksPage");
        // Clears the list first so that books from the previously shown category do not remain.
        this.selectedCategoryBooksPanel.ClearNoAnim();
        var books = this.menuPresenter.GetBooksFromCategory(categoryID);
        if (books.Count > 0)
        {
            // The title is taken from the first book's category name, so an empty category shows a
            // fixed message instead.
            this.selectedCategoryBooksPanel.title.text = books[0].BookCategory.Name;
        }
        else
        {
            this.selectedCategoryBooksPanel.title.text = "No books in this category";
        }
        foreach (var book in books)
        {
            this.selectedCategoryBooksPanel.AddBook(book);
        }
        this.selectedCategoryBooksPanel.LoadUI(IsLight);
    }
    public void UpdateBook(string bookID)
    {
        // Only books currently in the panel are refreshed; any other ID is ignored.
        if (this.selectedCategoryBooksPanel.Exists(bookID))
        {
            this.selectedCategoryBooksPanel.Get(bookID).UpdateUI();
        }
    }
}
