/*
 * Drives the main menu screen as a singleton that hands itself to the event and method observer
 * registration when managers pre-initialize. Once all managers report initialized and the app
 * config has arrived, it loads themed sprites and colors. Book, category and favourite events are
 * forwarded to the categories panel and mirrored in a dictionary keyed by category ID and a
 * favourites list, and both are emptied when the menu hides. Tab clicks switch between the browse,
 * my books, options and featured views and toggle the title, back and close header objects. The
 * shop toggles the same objects through handlers hooked onto IapManager. Localized message boxes
 * cover the exit, ad, rate and save-choice prompts, and the currency labels count up when the
 * model changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Managers;
using static Assets._CrimeStories._Scripts.Managers.AdmobManager;
using static Assets._CrimeStories._Scripts.Managers.DeltaDNAManager;
using static Assets._CrimeStories._Scripts.Managers.HelpShiftManager;
using Assets._CrimeStories._Scripts.Managers.Managers;
using static Assets._CrimeStories._Scripts.Managers.MenuManager;
using Assets._CrimeStories._Scripts.Managers.Models;
using static Assets._CrimeStories._Scripts.Managers.SettingsManager;
using static Assets._CrimeStories._Scripts.Managers.SocialsManager;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using RVP;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Presenters
{
    /// <summary>
    /// The methods named On... and the other interface members are entry points called through
    /// these observer interfaces once the instance has been registered in ManagerBase_OnPreInit.
    /// </summary>
    class MenuPresenter : MonoSingleton<MenuPresenter>, IOnHelp, IInitFeatureArea, IShouldOpenAd, IConnectingEnd, InputManager.INoBackAction, IOnShowMenu,
        IOnHideMenu, IAddBook, IAddFavouriteBook, IRemoveFavouriteBook, IAddBookToCategory, IAddFeaturedBook, IUpdateBook, IRemoveBook, IClearCategory,
        IAddMyBookCategory, IRemoveCategory, ILoadSettings, IReloadUI, ModelManager.IChangeModel, ModelManager.IOnDiamondsChange, ModelManager.IOnKeysChange, ModelManager.IOnRemoteSaveAvailabe, 
        IOpenBookPanel, ICloseBookPanel, IOpenRewardPopup, IOpenSelectSavePopup, IOpenRewardAdPopup, IFacebookLogin, ISocialLogin, IShowAchievements, IShowLeaderboard, IOpenRateUsPopup, 
        ModelManager.IDeleteRemoteSave, IReloadUIForCategories, IEventObserver, IMethodObserver

    {
        /// <summary>
        /// These actions are assigned from outside; OnLoadSettings copies their current values into
        /// the options popup, and OnRemoteSaveAvailabe binds DeleteRemoteSave to the delete button.
        /// </summary>
        public Action LoginWithFacebook { get; set; }
        public Action LoginToSocials { get; set; }
        public Action DeleteRemoteSave { get; set; }
        public Action HelpSiftAction { get; set; }
        public Action ShowAchievements { get; set; }
        public Action ShowLeaderboard { get; set; }

        [SerializeField]
        Assets._CrimeStories._Scripts.Menu.CategoriesPanel Categories;
        [SerializeField]
        BrowsePopup browsePopup;
        [SerializeField]
        MyBooksPopup myBooksPopup;
        [SerializeField]
        CanvasGroup canvasGroup;
        [SerializeField]
        BookPanel bookPanel;
        [SerializeField]
        Assets._CrimeStories._Scripts.Menu.MessageBox messageBox;
        [SerializeField]
        Assets._CrimeStories._Scripts.Menu.MessageBox watchAd;
        [SerializeField]
        Assets._CrimeStories._Scripts.Menu.MessageBox rateusPopup;
        [SerializeField]
        Button deleteSave;
        [SerializeField]
        GameObject topBarForIphoneX;
        [SerializeField]
        GameObject topBarForIphoneX2;
        [SerializeField]
        RewardPopup rewardPopup;
        [SerializeField]
        RewardPopup rewardAdPopup;
        [SerializeField]
        TMPro.TextMeshProUGUI diamondsCounter;
        [SerializeField]
        TMPro.TextMeshProUGUI ticketsCounter;
        [SerializeField]
        OptionsPopup optionsPopup;
        [SerializeField]
        PagesControllerComponent options;
        [SerializeField]
        PagesControllerComponent browsing;
        [SerializeField]
        CreditsComponent credits;
        [SerializeField]
        Image DarkPanel;
        [SerializeField]
        GameObject title;
        [SerializeField]
        GameObject back;
        [SerializeField]
        GameObject close;
        [SerializeField]
        ShopPresenter shopPresenter;
        [SerializeField]
        BottomBarComponent bottom;
        [SerializeField]
        UnityEngine.UI.Image topBarBackground;
        [SerializeField]
        UnityEngine.UI.Image bottomBarBackground;
        [SerializeField]
        UnityEngine.UI.Image topBarBackgroundForX;
        [SerializeField]
        UnityEngine.UI.Image mainBackground;
        [SerializeField]
        UnityEngine.UI.Image diamonds;
        [SerializeField]
        UnityEngine.UI.Image tickets;
        [SerializeField]
        UnityEngine.UI.Image plusdiamonds;
        [SerializeField]
        UnityEngine.UI.Image plustickets;
        [SerializeField]
        FeatureArea featureArea;

        /// <summary>
        /// Holds the UniRx subscriptions made in Bind so that Unbind can dispose them on destroy.
        /// </summary>
        readonly List<IDisposable> binds = new List<IDisposable>();
        /// <summary>
        /// Set by InitShop and cleared by HideShop, so it follows the IapManager shop show and hide
        /// actions.
        /// </summary>
        bool isInShop = false;

        /// <summary>
        /// Maps category ID to its books, in the order they were added; filled by
        /// OnAddBookToCategory and OnAddMyBookCategory, and emptied by OnHideMenu and
        /// OnChangeModel.
        /// </summary>
        public Dictionary<int, List<AddBookData>> bookCategoriesDictionary = new Dictionary<int, List<AddBookData>>();
        public List<AddBookData> favouritesBooksList = new List<AddBookData>();

        /// <summary>
        /// Stays true (light theme) until LoadUI reads settings; every Show and LoadUI call below
        /// passes the current value.
        /// </summary>
        bool isLight = true;
        AppConfig appConfig;
        Settings settings;

        /// <summary>
        /// Subscribes to OnPreInit here in Awake, so the handler is in place before managers
        /// pre-initialize; Bind then waits for the all-initialized signal.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            ManagerBase.OnPreInit += ManagerBase_OnPreInit;
            Bind();
        }

        void Start()
        {
            // The ratio of screen pixels to canvas units converts safe-area pixels into canvas
            // units.
            var canvasHeight = canvasGroup.transform.AsRectTransform().rect.height;
            var heightSplit = Screen.height / canvasHeight;
            var unsafeHeight = Screen.height - Screen.safeArea.height;

            // This is half the unsafe band in canvas units. Example: a canvas height of 1218, a
            // screen height of 2436 and a safe height of 2280 give 156 / (2 * 2) = 39.
            float toSafeArea = unsafeHeight / (Screen.height / canvasHeight * 2);
            // This clamp only acts if the safe area reports a height greater than the screen.
            if(toSafeArea < 0)
                toSafeArea = 0;

            var iPhoneSize = 0;
            // Any notched screen gets a fixed 40 units of extra bottom bar, regardless of how
            // large the notch is.
            if(toSafeArea > 0)
                iPhoneSize = 40;

            // Safe height in canvas units minus 180 units of fixed chrome, adjusted for the notch.
            // With the example above: 2280 / 2 - (180 + 40 - 39) = 959.
            var categoriesHeight = Screen.safeArea.height / heightSplit - (180 + iPhoneSize - toSafeArea + 0);

            // The top bar grows by the notch offset on top of its authored height, and the bottom
            // bar grows by iPhoneSize.
            topBarBackground.transform.AsRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, toSafeArea + topBarBackground.transform.AsRectTransform().rect.height);
            topBarForIphoneX2.transform.AsRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, toSafeArea);
            bottomBarBackground.transform.AsRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, iPhoneSize + bottomBarBackground.transform.AsRectTransform().rect.height);

            Categories.ResizeToSafeArea(categoriesHeight);
        }

        /// <summary>
        /// Unsubscribes itself after the first call, so this instance registers as an observer only
        /// once.
        /// </summary>
        void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<IMethodObserver> addMethodObserver)
        {
            addEventObserver(this);
            addMethodObserver(this);

            ManagerBase.OnPreInit -= ManagerBase_OnPreInit;
        }

        protected virtual void OnDestroy()
        {
            // Disposes the all-initialized subscription and detaches the shop handlers added in
            // OnShowMenu.
            Unbind();
            IapManager.Instance.ShowShopAction -= InitShop;
            IapManager.Instance.HideShopAction -= HideShop;
        }

        void Bind()
        {
            // Only true values pass the filter, and each true emission starts a new
            // LoadUIAfterConfigGet coroutine.
            binds.Add(InitGameBehaviour.AllManagersInitialized.Where(a => a)
                .Subscribe(_ => { StartCoroutine(LoadUIAfterConfigGet()); }));
        }

        void Unbind()
        {
            // Iterating from the end lets entries be removed while looping, which leaves the list
            // empty afterwards.
            for(int i = binds.Count - 1; i >= 0; i--)
            {
                binds[i].Dispose();
                binds.RemoveAt(i);
            }
        }

        IEnumerator LoadUIAfterConfigGet()
        {
            // Polls once per frame until OnConnectingEnd stores the config.
            while(appConfig == null)
            {
                yield return null;
            }

            LoadUI();
        }

        void LoadUI()
        {
            // LoadUI reads settings.DarkMode, so OnLoadSettings must have run before this point.
            isLight = !settings.DarkMode;

            ResourceManager.Instance.LoadUIMenu(UIMenuNames.topBarBackground, isLight, (sprite => { topBarBackground.sprite = sprite; }));
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.icon02, isLight, (sprite => { tickets.sprite = sprite; }));
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.icon03, isLight, (sprite => { diamonds.sprite = sprite; }));
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.addIcon, isLight, (sprite => { plustickets.sprite = sprite; }));
            // The ticket and diamond plus buttons share the same addIcon sprite.
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.addIcon, isLight, (sprite => { plusdiamonds.sprite = sprite; }));

            var hexColor = Color.white;
            // Each theme chooses one hex string, and the parsed value lands in hexColor.
            bool pass = ColorUtility.TryParseHtmlString(isLight ? "#EBEDED" : "#191919", out hexColor);
            mainBackground.color = hexColor;

            pass = ColorUtility.TryParseHtmlString(isLight ? "#292A4B" : "#71226D", out hexColor);
            topBarBackgroundForX.color = hexColor;

            bottom.LoadUI(isLight);
            Categories.LoadUI(isLight);
            messageBox.LoadUI(isLight);
            watchAd.LoadUI(isLight);
            shopPresenter.LoadUI(isLight);
            featureArea.LoadUI(isLight);

            // FlowManager receives the current world positions of the counter icons; OnShowMenu
            // writes them again.
            FlowManager.Instance.currentDiamondCounterPosition = diamonds.transform.position;
            FlowManager.Instance.currentTicketsCounterPosition = tickets.transform.position;
        }

        public void OnAddBook(AddBookData addBookData)
        {
            Categories.AddBook(addBookData);
        }

        public void OnAddBookToCategory(AddBookData addBookData)
        {
            // The first book of a category creates its list, and later books are appended in
            // order.
            if(!bookCategoriesDictionary.ContainsKey(addBookData.BookCategory.ID))
            {
                List<AddBookData> booksList = new List<AddBookData>();
                booksList.Add(addBookData);
                bookCategoriesDictionary.Add(addBookData.BookCategory.ID, booksList);
            }
            else
            {
                List<AddBookData> booksList = bookCategoriesDictionary[addBookData.BookCategory.ID];
                booksList.Add(addBookData);
                bookCategoriesDictionary[addBookData.BookCategory.ID] = booksList;
            }
        }

        public void OnAddFavouriteBook(AddBookData addBookData)
        {
            // Recreates the list if it is null. The open My Books popup is updated directly, while
            // a hidden one picks up the list the next time it is shown.
            if(favouritesBooksList == null) favouritesBooksList = new List<AddBookData>();
            favouritesBooksList.Add(addBookData);

            if(myBooksPopup.isActiveAndEnabled)
                myBooksPopup.AddToFavourites(addBookData);

            
        }

        public List<AddBookData> GetBooksFromCategory(int categoryID)
        {
            // Throws KeyNotFoundException for an ID that has not been added since the dictionary
            // was last cleared.
            return bookCategoriesDictionary[categoryID];
        }

        public void ReloadUIForCategories()
        {
            Categories.LoadUI(isLight);
        }

        public void OnOpenBookPanel(BookConfig book, int chapterCount, BookDeltaConfig deltaConfig, BookPanelActions actions)
        {
            // Registers the close callback so the back input closes the panel; a panel already open
            // (reopened by a reset) keeps its entry.
            if(Categories.Interactable)
                InputManager.OnOpenWindow(OnCloseBookPanel);

            // Marks the book as seen by adding its ID once. A null list gets a new list, written
            // back to the model.
            var ids = ModelManager.Instance.Model.NonNewBooks;
            if(ids == null) ids = ModelManager.Instance.Model.NonNewBooks = new List<string>();

            if(ids.Exists(x => book.ID == x) == false)
                ids.Add(book.ID);

            // Clearing Interactable is the signal that OnCloseBookPanel and the next
            // OnOpenBookPanel use to tell that a panel is open.
            bookPanel.Set(book, deltaConfig, chapterCount, actions, isLight);
            Categories.Interactable = false;
        }

        public void InitFeatureArea(BookConfig book, int chapterCount, BookDeltaConfig deltaConfig, BookPanelActions actions)
        {
            // Sizes the feature area to the canvas width before Init fills it.
            featureArea.ResizeToScreenSize(canvasGroup.transform.AsRectTransform().rect.width);
            featureArea.Init(book, deltaConfig, chapterCount, actions, isLight);
        }

        public void OnCloseBookPanel()
        {
            // The input window is popped only while a panel is open, which mirrors the push in
            // OnOpenBookPanel.
            if(!Categories.Interactable)
                InputManager.OnCloseWindow();
            bookPanel.Hide();
            Categories.Interactable = true;
            Categories.Alpha = 1f;
        }

        public void OnHideMenu()
        {
            // Hides the menu without deactivating it, and drops the cached book data so that the
            // add events can refill it before the next show.
            canvasGroup.interactable = false;
            canvasGroup.alpha = 0f;

            Categories.Clear();
            bookCategoriesDictionary.Clear();
            favouritesBooksList.Clear();
        }

        public void OnShowMenu()
        {
            // Shop handlers are removed before they are added, so repeated shows do not stack
            // them; OnDestroy removes them too.
            IapManager.Instance.ShowShopAction -= InitShop;
            IapManager.Instance.HideShopAction -= HideShop;
            IapManager.Instance.ShowShopAction += InitShop;
            IapManager.Instance.HideShopAction += HideShop;

            // Refreshes both counter labels from the model before the canvas becomes visible.
            UpdateDiamondsAmount();
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;

            title.SetActive(true);
            close.SetActive(false);
            back.SetActive(false);

            FlowManager.Instance.currentDiamondCounterPosition = diamonds.transform.position;
            FlowManager.Instance.currentTicketsCounterPosition = tickets.transform.position;

            // An already open My Books popup is shown again so it rebuilds with the current theme.
            if(myBooksPopup.isActiveAndEnabled)
                myBooksPopup.Show(isLight);

            // Fades the black overlay out over the newly shown menu.
            StartCoroutine(ShowMenuAnimation());

        }

        public void OnRemoteSaveAvailabe()
        {
            // Replaces the button's listeners and binds the DeleteRemoteSave delegate held right
            // now, so assigning the property later does not change this button.
            deleteSave.onClick.RemoveAllListeners();
            deleteSave.onClick.AddListener(DeleteRemoteSave.Invoke);
            deleteSave.gameObject.SetActive(true);
        }

        public void OnOpenRewardPopup(string title, int chapterNumber, Action openNextChapter, Action closeAction)
        {
           // Initializes the popup first and then applies the current theme.
           rewardPopup.Init(chapterNumber, openNextChapter, closeAction);
           rewardPopup.LoadUI(isLight);
        }

        void UpdateDiamondsAmount()
        {
            // The ticket label shows the model's Keys value.
            diamondsCounter.text = ModelManager.Instance.Model.Diamonds.ToString();
            ticketsCounter.text = ModelManager.Instance.Model.Keys.ToString();
        }

        public void OnMenuClick()
        {

        }

        public void BackClick()
        {
            // Only the options and browse views handle back. When their page controller's Back
            // returns false, the header returns to the title.
            if(optionsPopup.isActiveAndEnabled)
            {
                if(!options.Back())
                {
                    title.SetActive(true);
                    close.SetActive(false);
                    back.SetActive(false);
                }
            }
            else if(browsePopup.isActiveAndEnabled)
            {
                if(!browsing.Back())
                {
                    title.SetActive(true);
                    close.SetActive(false);
                    back.SetActive(false);
                }
            }
        }

        public void CloseShopClick()
        {
            // Invokes the shop's hide action, which reaches HideShop through the subscription made
            // in OnShowMenu.
            IapManager.Instance.HideShopAction();
        }

        public void OptionClick()
        {
            // Returns early when options is already showing, so its page controller is not
            // initialized again.
            if(optionsPopup.isActiveAndEnabled) return;

            browsePopup.Hide();
            myBooksPopup.Hide();

            optionsPopup.Show(ShowCredits, isLight);
            credits.Hide();

            // The page controller receives EnableBackButton as its callback, so the header can
            // switch to the back button.
            options.Init(EnableBackButton);
        }

        public void EnableBackButton()
        {
            title.SetActive(false);
            close.SetActive(false);
            back.SetActive(true);
        }

        public void FeaturedClick()
        {
            // Closes every other view and resets the header to the title.
            browsePopup.Hide();
            myBooksPopup.Hide();
            options.Hide();
            credits.Hide();

            title.SetActive(true);
            close.SetActive(false);
            back.SetActive(false);
        }

        public void BrowserClick()
        {
            if(browsePopup.isActiveAndEnabled) return;

            // The browse page controller is initialized before the popup shows, with the same
            // back-button callback that options uses.
            browsing.Init(EnableBackButton);
            browsePopup.Show(isLight);
            myBooksPopup.Hide();
            options.Hide();
            credits.Hide();

            title.SetActive(true);
            close.SetActive(false);
            back.SetActive(false);
        }

        public void MyBooksClick()
        {
            if(myBooksPopup.isActiveAndEnabled) return;

            browsePopup.Hide();
            myBooksPopup.Show(isLight);
            options.Hide();
            credits.Hide();

            title.SetActive(true);
            close.SetActive(false);
            back.SetActive(false);
        }

        public void OnKeysButtonClick()
        {
            // Refreshes the labels and then opens the shop; true opens it on the tickets tab, as
            // the parameter name of InitShop indicates.
            UpdateDiamondsAmount();
            IapManager.Instance.ShowShopAction(true);
        }

        public void OnDiamondsButtonClick()
        {
            UpdateDiamondsAmount();
            // False opens the shop on the other tab, the one for diamonds.
            IapManager.Instance.ShowShopAction(false);
        }

        void InitShop(bool ticketsTab)
        {
            // While the shop is open, the header shows only the close button.
            isInShop = true;
            title.SetActive(false);
            close.SetActive(true);
            back.SetActive(false);
        }

        void HideShop()
        {
            isInShop = false;
            title.SetActive(true);
            close.SetActive(false);
            back.SetActive(false);
        }

        public void OnDiamondsChange(int diamonds)
        {
            var startValue = 0;
            // The animation starts from the value the label currently shows; text that does not
            // parse gives 0.
            Int32.TryParse(diamondsCounter.text, out startValue);
            StartCoroutine(LabelIncreaseAnimation(diamondsCounter, startValue, diamonds));
        }

        IEnumerator LabelIncreaseAnimation(TMPro.TextMeshProUGUI label, int start, int end)
        {
            // Waits half a second, then counts up over about one second at a rate of 1.
            yield return new WaitForSeconds(0.5f);
            var actual = start;
            var rateInit = 1f;
            var ti = 0.0f;

            while (ti < 1.0f)
            {
                ti += Time.deltaTime * rateInit;
                // Truncating the lerp can skip values; for example, going from 10 to 60 at ti 0.5
                // shows 35.
                actual = (int)Mathf.Lerp(start, end, ti);
                label.text = actual.ToString();
                yield return null;
            }
            // Writes the target value at the end, so the label finishes on exactly the new amount.
            label.text = end.ToString();
        }

        public void OnKeysChange(int keys)
        {
            var startValue = 0;
            // Same count-up as for diamonds, applied to the ticket label.
            Int32.TryParse(ticketsCounter.text, out startValue);
            StartCoroutine(LabelIncreaseAnimation(ticketsCounter, startValue, keys));
        }

        public void OnLoadSettings(Settings _settings)
        {
            // Stores settings for LoadUI. The list copies each action's current value in the order
            // Facebook, socials, achievements, leaderboard, help.
            settings = _settings;
            optionsPopup.Set(settings, new List<Action>(){ LoginWithFacebook, LoginToSocials, ShowAchievements, ShowLeaderboard, HelpSiftAction });
        }

        public void OnOpenRewardAdPopup(Action closeAction)
        {
            rewardAdPopup.Init(() => closeAction());
            rewardAdPopup.LoadUI(isLight);
        }

        public void OnHelp(Action helpAction)
        {
            // Hands the action to the popup directly, because the list built in OnLoadSettings
            // keeps the value the property had at that time.
            HelpSiftAction = helpAction;
            optionsPopup.SetHelpshiftAction(helpAction);
        }

        public void OnChangeModel(PlayerData save)
        {
            // A new model drops every category's books (the dictionary is recreated if null),
            // while favourites are left as they are.
            if(bookCategoriesDictionary != null)
            {
                bookCategoriesDictionary.Clear();
            }
            else
            {
                bookCategoriesDictionary = new Dictionary<int, List<AddBookData>>();
            }

            UpdateDiamondsAmount();
        }

        public void OnRemoveBook(string bookID, int categoryID)
        {
            // Removes the book from the panel, then from the matching category list, scanning
            // backwards so that every copy is removed.
            Categories.RemoveBookFromCategory(bookID, categoryID);

            foreach(var item in bookCategoriesDictionary)
                if(item.Key == categoryID)
                    for(int i = item.Value.Count - 1; i >= 0; i--)
                        if(item.Value[i].BookConfig.ID == bookID)
                            item.Value.RemoveAt(i);

            // The model decides whether the book is a favourite as well, and if so the favourite
            // entry is removed too.
            if(ModelManager.Instance.Model.BookInFavourites(bookID))
                OnRemoveFavouriteBook(bookID);
        }

        public void OnRemoveFavouriteBook(string bookID)
        {
            // Removes every entry with that ID and notifies the open My Books popup once per
            // removal.
            for(int i = favouritesBooksList.Count - 1; i >= 0; i--)
                if(favouritesBooksList[i].BookConfig.ID == bookID)
                {
                    favouritesBooksList.RemoveAt(i);

                    if(myBooksPopup.isActiveAndEnabled)
                        myBooksPopup.RemoveFromFavourites(bookID);
                }
        }

        public void OnAddFeaturedBook(AddBookData addBookData)
        {
            Categories.AddBanners(addBookData);
        }

        public void OnClearCategory(int categoryID)
        {
            // Empties the category's list but keeps its key, so GetBooksFromCategory still returns
            // an empty list.
            Categories.ClearCategory(categoryID);

            if(bookCategoriesDictionary.ContainsKey(categoryID))
                bookCategoriesDictionary[categoryID].Clear();
        }

        /// <summary>
        /// Adds the category to the panel, then reloads the panel and browse views so that the new
        /// category is themed.
        /// </summary>
        public void OnAddMyBookCategory(BookCategory category)
        {
            Categories.AddMyBookCategories(category);
            Categories.LoadUI(isLight);
            // TryAdd keeps any existing list when the ID is already present.
            bookCategoriesDictionary.TryAdd(category.ID, new List<AddBookData>());

            browsePopup.LoadUI(isLight);
        }

        public void OnUpdateBook(string bookID)
        {
            // Updates the categories panel and the feature area in every case. Of the two popups,
            // only one is updated, and browse is checked first.
            Categories.UpdateBook(bookID);
            featureArea.UpdateButtonState();

            if(browsePopup.isActiveAndEnabled)
                browsePopup.UpdateBook(bookID);
            else if(myBooksPopup.isActiveAndEnabled)
                myBooksPopup.UpdateBook(bookID);
        }

        public void OnNoBackAction()
        {
            // Placeholders used until the localization callbacks assign the values; Show reads
            // these variables when it is called, so only callbacks that have run by then change
            // the text.
            var title = "title";
            var desc = "desc";
            var yes = "yes";
            var no = "no";

            LocalizationManager.Instance.GetValueForKey("Key_ExitTitle", val => { title = val; });
            LocalizationManager.Instance.GetValueForKey("Key_ExitDesc", val => { desc = val; });
            LocalizationManager.Instance.GetValueForKey("Key_ExitConfirm", val => { yes = val; });
            LocalizationManager.Instance.GetValueForKey("Key_ExitClose", val => { no = val; });

            // Confirming quits the application, and declining only closes the box.
            messageBox.Show(title, desc, yes, no, () => Application.Quit(), () => { }, false);
        }

        public void ShowCredits()
        {
            credits.Show();
        }

        public void OnRemoveMyBookCategory(int id)
        {
            Categories.Remove(id);
        }

        public void ShouldOpenAd(Action onOpen, Action onClose)
        {
            var title = "title";
            var desc = "desc";
            var yes = "yes";
            var no = "no";

            LocalizationManager.Instance.GetValueForKey("Key_AdTitle", val => { title = val; });
            LocalizationManager.Instance.GetValueForKey("Key_AdDesc", val => { desc = val; });
            LocalizationManager.Instance.GetValueForKey("Key_AdConfirm", val => { yes = val; });
            LocalizationManager.Instance.GetValueForKey("Key_AdClose", val => { no = val; });

            // The confirm button runs onOpen and the close button runs onClose.
            watchAd.Show(title, desc, yes, no, onOpen, onClose, false);
        }

        public void OnOpenRateUsPopup(Action onRateUS, Action close)
        {
            var title = "title";
            var desc = "desc";
            var yes = "yes";
            var no = "no";

            LocalizationManager.Instance.GetValueForKey("Key_RateTitle", val => { title = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RateDesc", val => { desc = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RateConfirm", val => { yes = val; });
            LocalizationManager.Instance.GetValueForKey("Key_RateClose", val => { no = val; });

            // Confirming runs onRateUS, and closing runs the given close action.
            rateusPopup.Show(title, desc, yes, no, onRateUS, close, false);
        }

        IEnumerator ShowMenuAnimation()
        {
            // The rate 1 / 0.3 makes the fade last about 0.3 seconds; after 0.15 s, ti is about
            // 0.5 and the alpha is 0.5.
            var rateInit = 1f / 0.3f;
            var ti = 0f;

            // Starts fully black so that the menu appears from black.
            DarkPanel.color = Color.black;

            while(ti < 1.0f)
            {
                ti += Time.deltaTime * rateInit;

                var alpha = Mathf.Lerp(1f, 0f, ti);
                DarkPanel.color = new Color(0f, 0f, 0f, alpha);

                yield return null;
            }
        }

        public void OnConnectingEnd(AppConfig _appConfig)
        {
            // Storing the config releases the wait in LoadUIAfterConfigGet.
            appConfig = _appConfig;
        }

        public void ReloadUI()
        {
            // Applies the current settings.DarkMode to all themed parts again.
            LoadUI();
        }

        public void OnOpenSelectSavePopup(Action keepLocal, Action getRemote)
        {
            var title = "title";
            var desc = "desc";
            var yes = "yes";
            var no = "no";

            LocalizationManager.Instance.GetValueForKey("Key_GPTitle", val => { title = val; });
            LocalizationManager.Instance.GetValueForKey("Key_GPDesc", val => { desc = val; });
            LocalizationManager.Instance.GetValueForKey("Key_GPConfirm", val => { yes = val; });
            LocalizationManager.Instance.GetValueForKey("Key_GPClose", val => { no = val; });

            // The confirm button takes the remote save and the close button keeps the local one,
            // the reverse of the parameter order.
            messageBox.Show(title, desc, yes, no, getRemote, keepLocal, false);
        }
    }
}
