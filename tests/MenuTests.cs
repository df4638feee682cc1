// The menu on the sample catalogue (book_01: two chapters, featured, on shelf 2; book_02: one chapter, on
// shelves 2 and 3), driven through the handlers its buttons call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Presenters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameRun;

public class MenuTests
{
    /// <summary>
    /// InputManager's private static stack, read by reflection; it is the live instance, so Clear
    /// and the count checks act on the game's own state.
    /// </summary>
    internal static readonly Stack<Action> BackStack = (Stack<Action>)typeof(InputManager).GetField("BackButtonStack", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

    /// <summary>
    /// The field may hold a GameObject or a component; either way its own activeSelf is read, not
    /// whether its parents are active.
    /// </summary>
    static bool Shown(object o, string name) => (Get<object>(o, name) as GameObject ?? ((Component)Get<object>(o, name)).gameObject).activeSelf;

    static MenuPresenter Menu => MenuPresenter.I;
    static PlayerData Model => ModelManager.Instance.Model;
    static BookPanel Panel => Get<BookPanel>(Menu, "bookPanel");
    static List<ChapterPreview> Cards => Get<List<ChapterPreview>>(Panel, "chapterList");
    static MessageBox PanelBox => Get<MessageBox>(Panel, "messeageBox");
    /// <summary>
    /// Items are kept in a dictionary field named Objects, keyed by category number for the menu's
    /// rows and by book ID for a row's tiles.
    /// </summary>
    static IDictionary Items(object panel) => Get<IDictionary>(panel, "Objects");
    /// <summary>
    /// The rows used here are -1 for the banner, 0 for favourite books, and 2 and 3 from the sample
    /// catalogue.
    /// </summary>
    static BaseCategoryPanel Shelf(int category) => (BaseCategoryPanel)Items(Get<object>(Menu, "Categories"))[category];

    /// <summary>
    /// Boot waits only for the managers, so this also waits until row 3 exists and shows book_02;
    /// the pattern keeps the condition false, not throwing, while Objects is null.
    /// </summary>
    static GameRun Start(GameRun run = null)
    {
        BackStack.Clear();
        run ??= new GameRun();
        Assert.True(run.RunUntil(() => Items(Get<object>(Menu, "Categories")) is { } rows && rows.Contains(3) && Shelf(3).Exists("book_02")), run.Log.ToString());
        return run;
    }

    /// <summary>
    /// Runs one simulated second, then boots over the same save folder and server, so only what the
    /// game saved carries over.
    /// </summary>
    static void Restart(GameRun run)
    {
        run.RunFor(1);
        run.Boot();
        Start(run);
    }

    /// <summary>
    /// Taps the tile on shelf 2 as a pointer would, waits up to 2 simulated seconds for the panel
    /// and its cards, then runs 0.3 s more.
    /// </summary>
    static void OpenPanel(GameRun run, string book)
    {
        ((BaseCategoryButton)Items(Shelf(2))[book]).OnPointerClick(null);
        Assert.True(run.RunUntil(() => Panel.gameObject.activeSelf && Cards.Count > 0, 2), run.Log.ToString());
        run.RunFor(0.3f);
    }

    static void Escape(GameRun run)
    {
        EngineLoop.PressKey(KeyCode.Escape);
        run.RunFor(0.3f);
    }

    /// <summary>
    /// For example, Read("book_01", 2, false) gives ChapterID book_01_ch2, chapter 2, not finished.
    /// </summary>
    static ReadedBook Read(string book, int chapter, bool finished) =>
        new ReadedBook { BookID = book, ChapterID = book + "_ch" + chapter, ChapterNumber = chapter, BookWasFinished = finished };

    [Fact]
    public void BookTileOpensItsPanelWithAChapterCardPerChapterInItsState()
    {
        using var run = new GameRun(boot: false);
        // This engagement file keeps book_01 on category 2 and releases its chapter 2 on
        // 2099-01-01, so that chapter starts locked by date.
        File.WriteAllText(Path.Combine(run.ServerData, "engage", "book_01.json"),
            "{\"parameters\":{\"book_category_count\":1,\"book_category_id_1\":2,\"book_category_order_1\":1," +
            "\"chapter_release_count\":1,\"chapter_release_number_1\":2,\"chapter_release_date_1\":\"2099-01-01\"}}");
        run.Boot();
        Start(run);

        OpenPanel(run, "book_01");
        Assert.Equal(2, Cards.Count);
        Assert.True(Shown(Cards[0], "playButton"));                        // active: first read
        Assert.True(Shown(Cards[1], "grey"));                              // locked: after the current one
        Assert.Equal("Key ChAirs 01-01-2099", Get<TextMeshProUGUI>(Cards[1], "ReleaseLabel").text);  // locked by release date
        Assert.True(Shown(Cards[1], "lockedButton"));
        Assert.False(Shown(Cards[1], "unlockedButtons"));

        // A tap on the locked chapter does nothing.
        Get<Button>(Cards[1], "playButton").onClick.Invoke();
        run.RunFor(0.5f);
        Assert.True(Panel.gameObject.activeSelf);
        // Nothing was recorded as read, so the tap started no chapter.
        Assert.Empty(Model.Books);

        Get<Button>(Panel, "closeButton").onClick.Invoke();
        run.RunFor(0.3f);
        Assert.False(Panel.gameObject.activeSelf);
        // The close button also removes the panel's back-button entry.
        Assert.Empty(BackStack);

        Model.Books.Add(Read("book_01", 1, false));
        OpenPanel(run, "book_01");
        Assert.True(Shown(Cards[0], "playButton"));                        // playable: in progress
        Assert.Equal("RESUME", Get<TextMeshProUGUI>(Cards[0], "PlayLabel").text);
        // Close is called directly; the single entry after the next open shows that it removed its
        // entry too.
        Panel.Close();
        run.RunFor(0.3f);

        // With chapter 1 finished, its card turns grey and chapter 2 asks for payment.
        Model.Books[0].BookWasFinished = true;
        OpenPanel(run, "book_01");
        Assert.True(Shown(Cards[0], "grey"));                              // passed
        Assert.True(Shown(Cards[1], "pay"));                               // to pay
        Assert.Single(BackStack);
    }

    [Fact]
    public void FavouriteStarAddsAndRemovesTheBookFromMyBooksAndSaysSo()
    {
        using var run = Start();
        OpenPanel(run, "book_02");
        var star = Get<Button>(Cards[0], "starButton");
        var notice = Get<TextMeshProUGUI>(Panel, "favMessageText");

        // Adding the book puts it both on row 0 and in the menu's favourites list.
        star.onClick.Invoke();
        Assert.Equal("Key FavInfo", notice.text);
        Assert.True(Shelf(0).Exists("book_02"));
        Assert.Contains(Menu.favouritesBooksList, b => b.BookConfig.ID == "book_02");

        // The test makes no SaveGame call, so the favourite surviving the reboot shows that the
        // star tap saved it.
        Restart(run);
        Assert.True(Model.BookInFavourites("book_02"));
        Assert.True(Shelf(0).Exists("book_02"));

        OpenPanel(run, "book_02");
        // After the reboot the rebuilt card is used; tapping again removes the book from the
        // model, row 0 and the list.
        Get<Button>(Cards[0], "starButton").onClick.Invoke();
        Assert.Equal("Key FavRemove", Get<TextMeshProUGUI>(Panel, "favMessageText").text);
        Assert.False(Model.BookInFavourites("book_02"));
        Assert.False(Shelf(0).Exists("book_02"));
        Assert.Empty(Menu.favouritesBooksList);
    }

    [Fact]
    public void MyBooksListsCompletedAndFavouriteBooksWithTheirCounts()
    {
        using var run = Start();
        var shop = Get<ShopConfig>(GameRun.Find<MenuManager>(), "ShopConfig");
        // book_02 has one chapter, so finishing it completes the book, while book_01 keeps a
        // second chapter; that gives 1 completed book and 2 completed chapters.
        Model.CheckForBookCompletion(shop.GetConfig("book_02"), shop.GetConfig("book_02").First());
        Model.CheckForBookCompletion(shop.GetConfig("book_01"), shop.GetConfig("book_01").First());
        Model.AddToFavourites("book_01");
        // Saved before the reboot, so the popup is built from the loaded save.
        ModelManager.Instance.SaveGame();
        Restart(run);

        Menu.MyBooksClick();
        var popup = Get<MyBooksPopup>(Menu, "myBooksPopup");
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(new[] { "book_02" }, Items(Get<object>(popup, "completedBooks")).Keys.Cast<string>());
        Assert.Equal(new[] { "book_01" }, Items(Get<object>(popup, "favouriteBooks")).Keys.Cast<string>());
        Assert.Equal("Key BookCompleted1", Get<TextMeshProUGUI>(popup, "booksCompletedLabel").text);
        Assert.Equal("Key ChaptersCompleted2", Get<TextMeshProUGUI>(popup, "chaptersCompletedLabel").text);
    }

    [Fact]
    public void BrowseListsTheCategoriesAndACategorysBooks()
    {
        using var run = Start();
        Menu.BrowserClick();
        var browse = Get<BrowsePopup>(Menu, "browsePopup");
        Assert.True(browse.gameObject.activeSelf);
        var rows = Items(Get<object>(browse, "browseCategoriesPanel"));
        // The keys are sorted, so the dictionary's order does not matter; each row's title must
        // equal its key.
        Assert.Equal(new[] { "Mystery", "Thriller" }, rows.Keys.Cast<string>().OrderBy(x => x));

        Assert.Equal(new[] { "Mystery", "Thriller" }, rows.Values.Cast<object>().Select(row => Get<TextMeshProUGUI>(row, "title").text).OrderBy(x => x));

        ((BrowseCategoryPanel)rows["Thriller"]).OnClick();
        var page = Get<CategoryPanel>(browse, "selectedCategoryBooksPanel");
        Assert.Equal("Thriller", page.title.text);
        Assert.Equal(new[] { "book_02" }, Items(page).Keys.Cast<string>());
        run.RunFor(0.3f);
        // After 0.3 s of the slide, the page is visible and the menu's back button shows.
        Assert.True(page.gameObject.activeInHierarchy && Shown(Menu, "back"));

        Menu.BackClick();
        run.RunFor(0.3f);
        // Back hides the page and the back button again, returning to the category list and the
        // menu title.
        Assert.False(page.gameObject.activeSelf || Shown(Menu, "back"));
        Assert.True(((Component)Get<object>(browse, "browseCategoriesPanel")).gameObject.activeInHierarchy && Shown(Menu, "title"));

        ((BrowseCategoryPanel)rows["Thriller"]).OnClick();                 // back during the page's slide
        // Back pressed before any frame has run must still end on the category list.
        Menu.BackClick();
        run.RunFor(0.3f);
        Assert.True(((Component)Get<object>(browse, "browseCategoriesPanel")).gameObject.activeInHierarchy);
    }

    [Fact]
    public void FeatureAreaShowsTheFeaturedBookAndItsPlayStartsIt()
    {
        using var run = Start();
        // The feature card shows book_01's first chapter with a play button.
        Assert.True(Items(Shelf(-1)).Contains("book_01"));                  // the banner row
        var card = Get<ChapterPreview>(Get<object>(Menu, "featureArea"), "chapterPreview");
        Assert.Contains("Chapter 1 of The Silent Witness.", Get<TextMeshProUGUI>(card, "chapter").text);
        Assert.True(Shown(card, "playButton"));

        Get<Button>(card, "playButton").onClick.Invoke();
        // Play fades the menu's canvas group to 0 within 5 simulated seconds and also makes the
        // book a favourite.
        Assert.True(run.RunUntil(() => Get<CanvasGroup>(Menu, "canvasGroup").alpha == 0, 5), run.Log.ToString());
        Assert.True(Model.BookInFavourites("book_01"));
    }

    [Fact]
    public void ResetChapterAndResetBookAskFirstAndClearTheProgress()
    {
        using var run = Start();
        // Chapter 1 finished and chapter 2 in progress and bought, so both the chapter and a
        // purchase can be reset.
        Model.Books.Add(Read("book_01", 1, true));
        Model.Books.Add(Read("book_01", 2, false));
        Model.SavedPurchases.Add(new SavedPurchases { BookID = "book_01", ChapterNumber = 2 });
        OpenPanel(run, "book_01");

        Panel.OnResetClick();
        Assert.True(PanelBox.gameObject.activeSelf);
        Assert.Equal("Key RestartChapCur", Get<TextMeshProUGUI>(PanelBox, "optionText").text);
        // The option restarts the current chapter: progress drops back to chapter 1, the purchase
        // is cleared and chapter 2 is unpaid again.
        Get<Button>(PanelBox, "option").onClick.Invoke();
        run.RunFor(0.3f);
        Assert.Equal(1, Model.GetLastReadChapter("book_01").ChapterNumber);
        Assert.Empty(Model.SavedPurchases);
        Assert.True(Shown(Cards[1], "pay"));
        Assert.Single(BackStack);

        Panel.OnResetClick();
        // yes clears the whole book, the first card becomes playable, and the panel keeps its one
        // back entry.
        Get<Button>(PanelBox, "yes").onClick.Invoke();
        Get<Button>(PanelBox, "no").onClick.Invoke();                      // a second tap during the fade does nothing
        run.RunFor(0.3f);
        Assert.Null(Model.GetLastReadChapter("book_01"));
        Assert.True(Shown(Cards[0], "playButton"));
        Assert.Single(BackStack);

        Restart(run);
        Assert.Null(Model.GetLastReadChapter("book_01"));

        // Restarting the chapter of a book never read changes nothing.
        Model.SavedPurchases.Add(new SavedPurchases { BookID = "book_01", ChapterNumber = 2 });
        // book_02 has no read chapters, so ResetChapter leaves the model as it was, including the
        // book_01 purchase.
        OpenPanel(run, "book_02");
        Panel.ResetChapter();
        Assert.Empty(Model.Books);
        Assert.Single(Model.SavedPurchases);
    }

    [Fact]
    public void BottomBarSwitchesTabs()
    {
        using var run = Start();
        var bar = Get<BottomBarComponent>(Menu, "bottom");
        var myBooks = Get<MyBooksPopup>(Menu, "myBooksPopup").gameObject;
        var browse = Get<BrowsePopup>(Menu, "browsePopup").gameObject;
        var options = Get<OptionsPopup>(Menu, "optionsPopup").gameObject;

        // Each tab is driven through the bar button and the menu handler together; index 2 pairs
        // with My Books, 1 with Browse and 0 with Featured.
        bar.ButtonClick(2);
        Menu.MyBooksClick();
        Assert.True(bar.activeIcons[2].activeSelf && !bar.inactiveIcons[2].activeSelf && !bar.activeIcons[0].activeSelf);
        Assert.True(myBooks.activeSelf);

        bar.ButtonClick(1);
        Menu.BrowserClick();
        Assert.True(browse.activeSelf && !myBooks.activeSelf);

        Menu.OptionClick();
        Assert.True(options.activeSelf && !browse.activeSelf);

        bar.ButtonClick(0);
        Menu.FeaturedClick();
        // options is checked in the hierarchy, so a hidden parent also counts as closed.
        Assert.False(myBooks.activeSelf || browse.activeSelf || options.activeInHierarchy);
        Assert.True(Get<GameObject>(Menu, "title").activeSelf);

        var settings = Get<Settings>(Menu, "settings");
        settings.EarnRewards = !settings.EarnRewards;                      // as the story's options change it
        Menu.OptionClick();
        Assert.True(options.activeInHierarchy);
        // The reward switch must show the setting's current value when options reopens.
        Assert.Equal(settings.EarnRewards, Get<SwitchComponent>(options.GetComponent<OptionsPopup>(), "reward").IsChecked);
    }

    [Fact]
    public void EscapeClosesTheTopWindowAndWithNoneOpenOffersToLeave()
    {
        using var run = Start();
        OpenPanel(run, "book_02");
        Menu.MyBooksClick();                                                // tab taps leave the panel's entry
        Menu.BrowserClick();
        Menu.OptionClick();
        Get<OptionsPopup>(Menu, "optionsPopup").OnCreditsClick();
        Panel.OnResetClick();

        // The first Escape closes only the reset box, leaving the panel.
        Escape(run);
        Assert.False(PanelBox.gameObject.activeSelf);
        Assert.True(Panel.gameObject.activeSelf);

        Escape(run);
        Assert.False(Panel.gameObject.activeSelf);
        // The stack is empty once the panel closes, so the tabs and credits left no entries of
        // their own.
        Assert.Empty(BackStack);

        var box = Get<MessageBox>(Menu, "messageBox");
        // With nothing open, Escape opens the exit box rather than quitting.
        Escape(run);
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal("Key ExitTitle", Get<TextMeshProUGUI>(box, "title").text);

        Escape(run);                                                        // "no": stay
        Assert.False(box.gameObject.activeSelf);
        Assert.False(EngineLoop.QuitRequested);
        Assert.Empty(BackStack);

        Escape(run);
        // Only yes requests the quit.
        Get<Button>(box, "yes").onClick.Invoke();
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void ModelChangeRebuildsTheShelvesWithMyBooksOnce()
    {
        using var run = Start();
        Model.AddToFavourites("book_01");
        // OnChangeModel is called directly; afterwards book_01 shows on row 0, while the menu's
        // dictionary entry for category 0 stays empty.
        GameRun.Find<MenuManager>().OnChangeModel(Model);
        Assert.True(Shelf(0).Exists("book_01"));
        Assert.Empty(Menu.bookCategoriesDictionary[0]);
    }
}
