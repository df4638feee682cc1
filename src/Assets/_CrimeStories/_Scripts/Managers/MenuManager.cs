/*
 * Runs the menu side of the game: once every manager reports initialized, it resumes the book the
 * model marks as current, starts the configured starting book for a player with no books, or shows
 * the menu. It fills menu categories by raising events for each ready book config. Book panel
 * actions (play, reset, favourite) update the ModelManager model, then load chapter asset bundles
 * and hand control to FlowManager. When a chapter ends it waits for FlowManager's hide, swaps
 * chapter bundles for shop bundles, rebuilds the categories and queues a chain of popups. Update
 * runs those popup coroutines one at a time, and each waits on its own finish flag. ShopConfig and
 * AppConfig arrive through the download and connecting callbacks and must be set before the menu
 * logic runs.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Managers.Models;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using PixelCrushers.DialogueSystem;
using UniRx;
using UnityEngine;

#endregion

// ReSharper disable once CheckNamespace
namespace Assets._CrimeStories._Scripts.Managers
{
	/// <summary>
	/// Observer of ad, analytics-connection, flow, model and shop-config callbacks, and publisher
	/// of menu events through private events, each paired with an observer interface.
	/// </summary>
	internal class MenuManager : ManagerBase,
		AdmobManager.IAdRewarded,
		AdmobManager.IAdClosed,
		DeltaDNAManager.IConnectingEnd,
		FlowManager.IOpenPreviousBookPanel,
		ModelManager.ISelectModel,
		ModelManager.IChangeModel,
		ShopConfigManager.IDownloadConfigEnd,
		ShopConfigManager.IOnBookReady,
		ShopConfigManager.IDownloadGiftConfigEnd,
		IEventObserver
	{
		/// <summary>
		/// Subscriptions made in Bind, disposed in Unbind when the object is destroyed.
		/// </summary>
		private readonly List<IDisposable> binds = new List<IDisposable>();
		
		/// <summary>
		/// Set once a remote save is offered in OnSelectModel; while true, RegisterFunctions will
		/// not auto-start the starting book, so the save choice comes first.
		/// </summary>
		private bool IsRemoteSaveAvailable = false;

		/// <summary>
		/// Keys charged in OnBookPlay to unlock the next chapter after a finished one.
		/// </summary>
		private int ChapterCost = 1;

		#region DataProperties

		/// <summary>
		/// Assigned in OnConnectingEnd; supplies the my-books, recommendations and featured data
		/// plus per-book delta configs.
		/// </summary>
		private AppConfig AppConfig { get; set; }
		/// <summary>
		/// Assigned in OnDownloadConfigEnd; the source of every BookConfig looked up by ID here.
		/// </summary>
		private ShopConfig ShopConfig { get; set; }

		#endregion

		#region PopupsLogic

		/// <summary>
		/// Popup coroutines waiting to run, first in first out; Update starts the next one only
		/// when CurrentPopup is null.
		/// </summary>
		private Queue<IEnumerator> PopupsQueue { get; set; }
		/// <summary>
		/// Non-null while a popup runs; RunPopup clears it, which lets Update dequeue the next
		/// popup.
		/// </summary>
		private Coroutine CurrentPopup { get; set; }

		#endregion
		
		#region Events

		public interface IException : IEventObserver
		{
			void MenuManagerOnException(Exception e);
		}

		/// <summary>
		/// Each event starts as an empty lambda, so raising it with no handlers attached never
		/// throws a null reference.
		/// </summary>
		[EventObservable(typeof(IException))]
		private event Action<Exception> MenuManagerOnException = a => { };

		public interface IOnShowMenu : IEventObserver
		{
			void OnShowMenu();
		}
		
		[EventObservable(typeof(IOnShowMenu))]
		private event Action OnShowMenu = () => { };

		public interface IOnHideMenu : IEventObserver
		{
			void OnHideMenu();
		}
		
		[EventObservable(typeof(IOnHideMenu))]
		private event Action OnHideMenu = () => { };
		

		public interface IAddBook : IEventObserver
		{
			void OnAddBook(AddBookData addBookData);
		}
		
		[EventObservable(typeof(IAddBook))]
		private event Action<AddBookData> OnAddBook = a => { };

		public interface IAddFavouriteBook : IEventObserver
		{
			void OnAddFavouriteBook(AddBookData addBookData);
		}
		
		[EventObservable(typeof(IAddFavouriteBook))]
		private event Action<AddBookData> OnAddFavouriteBook = a => { };

		public interface IRemoveFavouriteBook : IEventObserver
		{
			void OnRemoveFavouriteBook(string bookID);
		}
		
		[EventObservable(typeof(IRemoveFavouriteBook))]
		private event Action<string> OnRemoveFavouriteBook = a => { };

		public interface IAddBookToCategory : IEventObserver
		{
			void OnAddBookToCategory(AddBookData addBookData);
		}
		
		[EventObservable(typeof(IAddBookToCategory))]
		private event Action<AddBookData> OnAddBookToCategory = a => { };

		public interface IAddFeaturedBook : IEventObserver
		{
			void OnAddFeaturedBook(AddBookData addBookData);
		}
		
		[EventObservable(typeof(IAddFeaturedBook))]
		private event Action<AddBookData> OnAddFeaturedBook = a => { };

		public interface IUpdateBook : IEventObserver
		{
			void OnUpdateBook(string bookID);
		}
		
		[EventObservable(typeof(IUpdateBook))]
		private event Action<string> onUpdateBook = a => { };

		public interface IRemoveBook : IEventObserver
		{
			void OnRemoveBook(string id, int category);
		}
		
		[EventObservable(typeof(IRemoveBook))]
		private event Action<string, int> OnRemoveBook = (a, b) => { };

		public interface IClearCategory : IEventObserver
		{
			void OnClearCategory(int category);
		}
		
		[EventObservable(typeof(IClearCategory))]
		private event Action<int> OnClearCategory = a => { };

		public interface IAddMyBookCategory : IEventObserver
		{
			void OnAddMyBookCategory(BookCategory category);
		}
		
		[EventObservable(typeof(IAddMyBookCategory))]
		private event Action<BookCategory> OnAddMyBookCategory = a => { };

		public interface IRemoveCategory : IEventObserver
		{
			void OnRemoveMyBookCategory(int id);
		}
		
		[EventObservable(typeof(IRemoveCategory))]
		private event Action<int> OnRemoveCategory = a => { };

		/// <summary>
		/// chapterCount is the book's MaxChapterCount, or 0 when the ID is unknown.
		/// </summary>
		public interface IOpenBookPanel : IEventObserver
		{
			void OnOpenBookPanel(BookConfig book, int chapterCount, BookDeltaConfig deltaConfig, BookPanelActions actions);
		}
		
		[EventObservable(typeof(IOpenBookPanel))]
		private event Action<BookConfig, int, BookDeltaConfig, BookPanelActions> OnOpenBookPanel =
			(a, b, c, d) => { };

		public interface IInitFeatureArea : IEventObserver
		{
			void InitFeatureArea(BookConfig book, int chapterCount, BookDeltaConfig deltaConfig,
				BookPanelActions actions);
		}
		
		[EventObservable(typeof(IInitFeatureArea))]
		private event Action<BookConfig, int, BookDeltaConfig, BookPanelActions> InitFeatureArea = (a, b, c, d) => { };

		public interface ICloseBookPanel : IEventObserver
		{
			void OnCloseBookPanel();
		}
		
		[EventObservable(typeof(ICloseBookPanel))]
		private event Action OnCloseBookPanel = () => { };

		public interface IChangeLoadingScreen : IEventObserver
		{
			void OnChangeLoadingScreen(Sprite sprite);
		}
		
		[EventObservable(typeof(IChangeLoadingScreen))]
		private event Action<Sprite> OnChangeLoadingScreen = (a) => { };

		/// <summary>
		/// nextChapter is wired to the flag that ends the queued reward popup; closeAction is
		/// passed through unchanged.
		/// </summary>
		public interface IOpenRewardPopup : IEventObserver
		{
			void OnOpenRewardPopup(string title, int chapterNumber, Action nextChapter, Action closeAction);
		}
		
		[EventObservable(typeof(IOpenRewardPopup))]
		private event Action<string, int, Action, Action> OnOpenRewardPopup = (a, b, c, d) => { };

		public interface IOpenGiftPopup : IEventObserver
		{
			/// <summary>
			/// closeAction both ends the queued gift popup and runs the caller's action, here
			/// AddGift.
			/// </summary>
			void OnOpenGiftPopup(bool isDiamond, int amount, string message, Action closeAction);
		}
		
		[EventObservable(typeof(IOpenGiftPopup))]
		private event Action<bool, int, string, Action> OnOpenGiftPopup = (a, b, c, d) => { };

		public interface IOpenSelectSavePopup : IEventObserver
		{
			/// <summary>
			/// The two actions are the model's keep-local and get-remote callbacks; the remote one
			/// also re-checks the gift popup.
			/// </summary>
			void OnOpenSelectSavePopup(Action onLocal, Action onRemote);
		}
		
		[EventObservable(typeof(IOpenSelectSavePopup))]
		private event Action<Action, Action> OnOpenSelectSavePopup = (a, b) => { };

		public interface IOpenRewardAdPopup : IEventObserver
		{
			void OnOpenRewardAdPopup(Action close);
		}
		
		[EventObservable(typeof(IOpenRewardAdPopup))]
		private event Action<Action> OnOpenRewardAdPopup = (a) => { };
		
		public interface IOpenRateUsPopup : IEventObserver
		{
			void OnOpenRateUsPopup(Action onRateUS, Action close);
		}
		
		[EventObservable(typeof(IOpenRateUsPopup))]
		private event Action<Action, Action> OpenRateUsPopup = (a, b) => { };

		public interface IOpenNoTicketsPopup : IEventObserver
		{
			void OpenNoTickets();
		}
		
		[EventObservable(typeof(IOpenNoTicketsPopup))]
		private event Action OpenNoTickets = () => { };

		public interface IReloadUIForCategories : IEventObserver
		{
			void ReloadUIForCategories();
		}
		
		[EventObservable(typeof(IReloadUIForCategories))]
		private event Action ReloadUIForCategories = () => { };


		public interface IRemoveGiftfromServer : IEventObserver
		{
			void RemoveGiftfromServer(GiftConfig conf);
		}
		
		[EventObservable(typeof(IRemoveGiftfromServer))]
		private event Action<GiftConfig> RemoveGiftfromServer = (a) => { };
		
		public interface IStartChapter : IEventObserver
		{
			void OnStartChapter(string bookID, string chapterID, int chapterNumber, bool fromFA);
		}
		
		[EventObservable(typeof(IStartChapter))]
		private event Action<string, string, int, bool> OnStartChapter = (a, b, c, d) => { };

		public interface IPinBook : IEventObserver
		{
			void OnPinBook(string bookID);
		}
		
		[EventObservable(typeof(IPinBook))]
		private event Action<string> OnPinBook = (a) => { };

		public interface IStartBook : IEventObserver
		{
			void OnStart(BookConfig bookConfig);
		}
		
		[EventObservable(typeof(IStartBook))]
		private event Action<BookConfig> OnStartBook = (a) => { };
		
		public interface ICompleteBook : IEventObserver
		{
			void OnCompleteBook(BookConfig bookConfig);
		}
		
		[EventObservable(typeof(ICompleteBook))]
		private event Action<BookConfig> OnCompleteBook = (a) => { };

		public interface IResetBook : IEventObserver
		{
			void OnResetBook(string bookID, string chapterID, int chapterNumber);
		}
		
		[EventObservable(typeof(IResetBook))]
		private event Action<string, string, int> OnResetBook = (a, b, c) => { };

		public interface IResetChapter : IEventObserver
		{
			void OnResetChapter(string bookID, string chapterID, int chapterNumber);
		}
		
		[EventObservable(typeof(IResetChapter))]
		private event Action<string, string, int> OnResetChapter = (a, b, c) => { };

		public interface IOpenAdd : IEventObserver
		{
			/// <summary>
			/// onNoOpen ends the queued ad popup when no ad is shown.
			/// </summary>
			void OnOpenAdd(Action onNoOpen);
		}
		
		[EventObservable(typeof(IOpenAdd))]
		private event Action<Action> onOpenAdd = (a) => { };

		#endregion

		protected override void OnDestroy()
		{
			// Subscriptions go first, so RegisterFunctions cannot fire on a destroyed manager.
			Unbind();
			base.OnDestroy();
		}

		protected override void Awake()
		{
			// Created before base.Awake and Bind, so the queue exists before anything here can
			// enqueue popups.
			PopupsQueue = new Queue<IEnumerator>();
			base.Awake();
			// Input is static, so this turns multi-touch off for the whole app, not just the menu.
			Input.multiTouchEnabled = false;
			Bind();
		}

		private void Bind()
		{
			// Where passes only true values, so RegisterFunctions runs each time the stream emits
			// true, not on false.
			binds.Add(InitGameBehaviour.AllManagersInitialized
				.Where(a => a)
				.Subscribe(_ =>
				{
					RegisterFunctions();
				}));
		}

		private void Unbind()
		{
			// Walking backwards lets RemoveAt drop each entry without shifting the ones not yet
			// visited.
			for (var i = binds.Count - 1; i >= 0; i--)
			{
				binds[i].Dispose();
				binds.RemoveAt(i);
			}
		}

		/// <summary>
		/// Picks the start path: a stored current book resumes at its last read chapter; no books
		/// at all starts AppConfig.StartingBook; otherwise the menu is shown.
		/// </summary>
		private void RegisterFunctions()
		{
			// The chapter-end action starts the reward flow; BackToShopAction returns to the shop
			// without rewards.
			FlowManager.Instance.RegisterAction(ArticyFunction.ChapterEnd, OnChapterEnd);
			FlowManager.Instance.BackToShopAction += AssetsUnloadAndBackToShop;
			
			if (ModelManager.Instance.Model.ActualBook != null &&
				!string.IsNullOrEmpty(ModelManager.Instance.Model.ActualBook.BookID))
			{
				var id = ModelManager.Instance.Model.ActualBook.BookID;
				// The resume path reopens the chapter number the model last recorded for that
				// book.
				OpenBook(id, ShopConfig.GetConfig(id).GetConfig(ModelManager.Instance.Model.GetLastReadChapter(id).ChapterNumber));
			}
			else if (ModelManager.Instance.Model.Books == null ||
					 ModelManager.Instance.Model.Books.Count == 0)
			{
				var startingBook = AppConfig.StartingBook;
				// If the starting book is missing from the shop config, or a remote save is
				// pending, the menu is shown instead.
				if (ShopConfig.GetConfig(startingBook) != null && !IsRemoteSaveAvailable)
				{
					AddToFavorite(startingBook);
					var config = ShopConfig.GetConfig(startingBook);
					var firstChapterConfig = config.First();
					// Start events are raised before OpenBook, matching the first-read path in
					// OnBookPlay.
					OnStartChapter(startingBook, firstChapterConfig.ID, firstChapterConfig.ChapterNumber, false);
					OnStartBook(config);
					OpenBook(startingBook, ShopConfig.GetConfig(startingBook).First());
				}
				else
				{
					OnShowMenu();
				}
			}
			else
			{
				OnShowMenu();
			}
		}

		public override IEnumerator Init()
		{
			// Nothing async to do; the manager reports itself initialized right away.
			InitializationState.Value = EManagerInitState.Initialized;
			yield return null;
		}

		/// <summary>
		/// Rebuilds the menu: empties and re-adds the my-books category, drops the recommendations
		/// category, then feeds every shop book through OnBookReady. Does nothing until both
		/// configs have arrived.
		/// </summary>
		private void LoadBookConfings()
		{
			if (ShopConfig != null && AppConfig != null)
			{
				OnClearCategory(AppConfig.MyBookCategory.ID);
				OnAddMyBookCategory(AppConfig.MyBookCategory);
				OnRemoveCategory(AppConfig.RecommendationsCategory.ID);
				
				foreach (var book in ShopConfig.Books)
				{
					OnBookReady(book);
				}
			}
		}

		private int GetAvailableChapterCount(string bookID)
		{
			var book = ShopConfig.GetConfig(bookID);

			if (book != null)
			{
				return book.MaxChapterCount;
			}

			// Unknown IDs report zero chapters.
			return 0;
		}
		
		/// <summary>
		/// Same action set as OpenBookPanel, except OnPlay marks the start as coming from the
		/// feature area.
		/// </summary>
		private void FeatureAreInit(BookConfig book)
		{
			if (book != null)
			{
				InitFeatureArea(book, GetAvailableChapterCount(book.ID), AppConfig.GetConfig(book.ID), new BookPanelActions()
				{
					OnPlay = OpenBookPanelFromFeatureArea,
					OnClose = OnPanelClose,
					OnReset = OnBookReset,
					OnResetChapter = OnChapterReset,
					ReloadShop = ReloadShopForFav,
					AddToFavorite = AddToFavorite
				});
			}
			else
			{
				MenuManagerOnException(new Exception("Cant open book panel, BookComponent is null"));
			}
		}

		private void OpenBookPanelFromFeatureArea(string bookID)
		{
			OnBookPlay(bookID, true);
		}

		private void OpenBookPanelFromChapterPreview(string bookID)
		{
			OnBookPlay(bookID, false);
		}

		private void OpenBookPanel(BookConfig book)
		{
			if (book != null)
			{
				OnOpenBookPanel(book, GetAvailableChapterCount(book.ID), AppConfig.GetConfig(book.ID), new BookPanelActions()
				{
					OnPlay = OpenBookPanelFromChapterPreview,
					OnClose = OnPanelClose,
					OnReset = OnBookReset,
					OnResetChapter = OnChapterReset,
					ReloadShop = ReloadShopForFav,
					AddToFavorite = AddToFavorite
				});
			}
			else
			{
				MenuManagerOnException(new Exception("Cant open book panel, BookComponent is null"));
			}
		}

		/// <summary>
		/// Chooses the chapter to open. With no progress it starts the first chapter and marks the
		/// book favourite. With unfinished progress it reopens the last chapter. After a finished
		/// chapter it moves to the next one, paying ChapterCost keys unless a whole-chapter
		/// purchase is already saved. Example: chapter 3 finished, 1 key owned, no purchase record:
		/// 1 key is spent, a record for chapter 4 is saved, chapter 4 starts. If chapter 4 does not
		/// exist, the book is reset and reopens at its first chapter.
		/// </summary>
		private void OnBookPlay(string bookID, bool fromFeatuereArea)
		{
			var bookConfig = ShopConfig.GetConfig(bookID);
			var lastChapter = ModelManager.Instance.Model.GetLastReadChapter(bookID);
			ChapterConfig chapterConfig = null;
			if (lastChapter != null)
			{
				if (lastChapter.BookWasFinished)
				{
					chapterConfig = bookConfig.GetConfig(lastChapter.ChapterNumber + 1);
					if (chapterConfig != null)
					{
						// A record with ConversationID and DialogueID both 0 marks a whole-chapter
						// unlock, so replaying it later costs nothing.
						if (!ModelManager.Instance.Model.SavedPurchases.Exists(x =>
							x.BookID == bookID && x.ChapterNumber == chapterConfig.ChapterNumber
							                   && x.ConversationID == 0 && x.DialogueID == 0))
						{
							if (ModelManager.Instance.CanSpendKeys(ChapterCost))
							{
								// Checked before spending: a player at or above the key limit gets
								// LastKeyUsage stamped with the current time.
								if (ModelManager.Instance.Model.Keys >= AppConfig.KeysLimit)
								{
									ModelManager.Instance.Model.LastKeyUsage = DateTime.Now;
								}
								ModelManager.Instance.SpendKeys(ChapterCost, lastChapter);

								ModelManager.Instance.Model.SavedPurchases.Add(new SavedPurchases()
								{
									BookID = bookID,
									ChapterNumber = chapterConfig.ChapterNumber,
									ConversationID = 0,
									DialogueID = 0
								});

								OnStartChapter(bookID, chapterConfig.ID, chapterConfig.ChapterNumber, fromFeatuereArea);
							}
							else
							{
								// Without enough keys the no-tickets popup opens and the return
								// skips OpenBook.
								OpenNoTickets();
								return;
							}
						}
					}
					else
					{
						// No next chapter means the book was finished; progress is cleared and
						// play starts over.
						OnBookReset(bookID);
						chapterConfig = bookConfig.First();
					}
				}
				else
					chapterConfig = bookConfig.GetConfig(lastChapter.ChapterNumber);
			}
			else
			{
				chapterConfig = bookConfig.First();
				OnStartChapter(bookID, chapterConfig.ID, chapterConfig.ChapterNumber, fromFeatuereArea);
				OnStartBook(bookConfig);
				ModelManager.Instance.Model.AddToFavourites(bookID);
			}
			OpenBook(bookID, chapterConfig);
		}

		/// <summary>
		/// Returns 0 when the book has no reading progress.
		/// </summary>
		private int GetLastReadedChapter(string bookID)
		{
			var chapter = ModelManager.Instance.Model.GetLastReadChapter(bookID);
			if (chapter != null)
				return chapter.ChapterNumber;
			return 0;
		}
		
		/// <summary>
		/// The reset event is raised before ResetProgress, so listeners get the chapter that was
		/// last read. The panel is then reopened with the cleared state.
		/// </summary>
		private void OnBookReset(string bookID)
		{
			var readedBook = ModelManager.Instance.Model.GetLastReadChapter(bookID);
			if (readedBook != null)
				OnResetBook(bookID, readedBook.ChapterID, readedBook.ChapterNumber);
			ModelManager.Instance.Model.ResetProgress(bookID);
			onUpdateBook(bookID);
			OpenBookPanel(ShopConfig.GetConfig(bookID));
		}

		/// <summary>
		/// No-op when the book has no progress; otherwise resets only the last read chapter and
		/// refreshes the panel.
		/// </summary>
		private void OnChapterReset(string bookID)
		{
			var readedBook = ModelManager.Instance.Model.GetLastReadChapter(bookID);
			if (readedBook == null)
				return;
			OnResetChapter(bookID, readedBook.ChapterID, readedBook.ChapterNumber);
			ModelManager.Instance.Model.ResetChapter(readedBook);
			onUpdateBook(bookID);
			OpenBookPanel(ShopConfig.GetConfig(bookID));
		}

		/// <summary>
		/// Called after a favourite toggle; it reads the model's new state, adds the book to
		/// my-books (order 0, with progress) or removes it, then saves.
		/// </summary>
		private void ReloadShopForFav(string bookID)
		{
			if (ModelManager.Instance.Model.BookInFavourites(bookID))
			{
				var bookConfig = ShopConfig.GetConfig(bookID);
				var book = new AddBookData
				{
					BookConfig = bookConfig,
					CurrentChapter = () => GetLastReadedChapter(bookConfig.ID),
					OnClick = OpenBookPanel,
					BookCategory = AppConfig.MyBookCategory,
					Order = 0,
					ShowProgres = true,
					IsNew = () => !ModelManager.Instance.Model.NonNewBooks.Exists(x => x == bookConfig.ID) && !bookConfig.IsDummy
				};
				
				OnAddBook(book);
				OnAddFavouriteBook(book);
				
			}
			else
			{
				OnRemoveBook(bookID, AppConfig.MyBookCategory.ID);
				OnRemoveFavouriteBook(bookID);
			}

			ReloadUIForCategories();
			ModelManager.Instance.SaveGame(false);
		}

		/// <summary>
		/// Toggles favourite state and returns the new state; OnPinBook is raised only when the
		/// book was added.
		/// </summary>
		private bool AddToFavorite(string bookID)
		{
			if (ModelManager.Instance.Model.BookInFavourites(bookID))
			{
				ModelManager.Instance.Model.RemoveFromFavourites(bookID);

				return false;
			}

			ModelManager.Instance.Model.AddToFavourites(bookID);
			OnPinBook(bookID);

			return true;
		}
		
		private void OnPanelClose()
		{
			OnCloseBookPanel();
		}
		
		private void OnChapterEnd()
		{
			// Passing true makes the shop reload queue the after-chapter popup chain.
			StartCoroutine(ReloadShopAfterHide(1.5f, true));
		}

		private void AssetsUnloadAndBackToShop()
		{
			StartCoroutine(ReloadShopAfterHide(1.5f));
		}

		/// <summary>
		/// Skips waiting for FlowManager's hide; used when chapter bundles fail to load.
		/// </summary>
		private void BackToShopInstant()
		{
			StartCoroutine(ReloadShop(1.5f));
		}
		
		/// <summary>
		/// Waits a frame, then adds a handler so the reload starts only when FlowManager raises
		/// AfterHideAction.
		/// </summary>
		private IEnumerator ReloadShopAfterHide(float time, bool reward = false)
		{
			yield return null;
			FlowManager.Instance.AfterHideAction += () => { StartCoroutine(ReloadShop(time, reward)); };
		}
		
		/// <summary>
		/// After the delay it unloads all bundles and clears ActualBook, so the next start shows
		/// the menu instead of resuming. It then saves, loads the shop bundles and, once they are
		/// in, rebuilds and shows the menu.
		/// </summary>
		private IEnumerator ReloadShop(float time, bool reward = false)
		{
			yield return new WaitForSeconds(time);
			AssetBundleManager.UnloadAll(true, false);
			ModelManager.Instance.Model.ActualBook = null;
			ModelManager.Instance.SaveGame(false);
			var shopBundles = ShopConfig.ShopBundlesInfo.Keys.ToList();
			AssetBundleManager.Load(shopBundles, () =>
			{
				LoadBookConfings();
				OnShowMenu();
				if (reward)
				{
					// The popups run in this order: chapter reward, ad, rate us, then next book panel.
					// Each one waits until it finishes before Update starts the next.
					// FlowManager.readedBook must still describe the chapter just ended.
					PopupsQueue.Enqueue(OpenBookRewardPopup(FlowManager.Instance.actualBook.BookName,
						FlowManager.Instance.readedBook.ChapterNumber,
						ModelManager.Instance.AddRewardAfterChapter));
					PopupsQueue.Enqueue(OpenAdRewadPopup());
					PopupsQueue.Enqueue(OpenRateusPopup(FlowManager.Instance.readedBook.BookID, FlowManager.Instance.readedBook.ChapterNumber));
					PopupsQueue.Enqueue(OpenNextBookPanel());
				}
			}, null, null);
		}

		public void OpenPreviousBookPanel()
		{
			// Clears progress of the book just read, then opens the panel of FlowManager's
			// previous book config.
			ModelManager.Instance.Model.ResetProgress(FlowManager.Instance.readedBook.BookID);
			var config = FlowManager.Instance.previousBookConfig;
			OpenBookPanel(config);
		}
		
		/// <summary>
		/// Loads the promo art first, then swaps the loading screen, closes the panel and hides the
		/// menu. Next it loads the chapter's bundles and hands off to FlowManager. A bundle error
		/// sends the player back to the shop.
		/// </summary>
		private void OpenBook(string bookID, ChapterConfig chapterConfig)
		{
			if (chapterConfig != null)
			{
				var bookConfig = ShopConfig.GetConfig(bookID);
				ResourceManager.Instance.LoadPromoArtImage(bookConfig.PromoArt, bookConfig.Loading, (s) =>
				{
					OnChangeLoadingScreen(s);
					OnCloseBookPanel();
					OnHideMenu();

					AssetBundleManager.Load(chapterConfig.AllInfo(), () =>
					{
						// Unloading runs only after the chapter bundles loaded, so the chapter's
						// own bundles are kept while the shop's are released.
						AssetBundleManager.UnloadAllExcept(chapterConfig.AllInfo(), true, false);
						FlowManager.Instance.LoadBook(bookConfig, chapterConfig);
					}, null, (bundle, e) =>
					{
						BackToShopInstant();
					});	
				});
				
			}	
			else
			{
				// A null chapter config, such as a missing last-read chapter, ends here with an
				// exception.
				throw new Exception($"Config not found: {bookID}");
			}

		}

		public void OnDownloadConfigEnd(ShopConfig shopConfig)
		{
			ShopConfig = shopConfig;
		}
		
		/// <summary>
		/// Opens the same book's panel while chapters remain, else reports the book complete.
		/// Example: chapter 5 of a 5-chapter book gives 5 &lt; 5, false, so OnCompleteBook is
		/// raised.
		/// </summary>
		public void OpenAnotherBookPanel()
		{
			var actualBook = FlowManager.Instance.readedBook;
			if (actualBook.ChapterNumber < GetAvailableChapterCount(actualBook.BookID))
			{
				OpenBookPanel(ShopConfig.GetConfig(actualBook.BookID));
			}
			else
			{
				OnCompleteBook(ShopConfig.GetConfig(actualBook.BookID));
			}
		}
		
		public void OnConnectingEnd(AppConfig parameters)
		{
			AppConfig = parameters;
			// The my-books category is announced as soon as AppConfig arrives, before any books
			// are added.
			OnAddMyBookCategory(AppConfig.MyBookCategory);
		}

		public void OnChangeModel(PlayerData save)
		{
			// A replaced save changes favourites and progress, so every category is rebuilt.
			LoadBookConfings();
		}
		
		/// <summary>
		/// Set by any of three paths: no ad opened, ad closed, or reward popup closed.
		/// </summary>
		private bool AdFinish { get; set; }
		
		/// <summary>
		/// Popup step that raises the ad request and waits each frame until AdFinish is set.
		/// </summary>
		private IEnumerator OpenAdRewadPopup()
		{
			AdFinish = false;
			onOpenAdd((() =>
			{
				AdFinish = true;
			}));
			while (!AdFinish)
			{
				yield return null;
			}
		}
		
		public void OnAdRewarded(object sender, GoogleMobileAds.Api.Reward reward)
		{
			// The reward is granted, and the ad step ends, only when the reward popup's close
			// action runs.
			OnOpenRewardAdPopup(() =>
			{
				ModelManager.Instance.AddRewardAfterAds();
				AdFinish = true;
			});
		}

		public void OnAdClosed(object sender, EventArgs args)
		{
			AdFinish = true;
		}

		private bool BookRewardFinish { get; set; }

		/// <summary>
		/// Waits until the popup's nextChapter callback sets the flag; onClose, the chapter reward,
		/// goes to the popup unchanged.
		/// </summary>
		private IEnumerator OpenBookRewardPopup(string bookName, int chapterNumber, Action onClose)
		{
			BookRewardFinish = false;
			OnOpenRewardPopup(bookName, chapterNumber, () => { BookRewardFinish = true; }, onClose);
			while (!BookRewardFinish)
			{
				yield return null;
			}
		}
		
		private bool GiftRewardFinish { get; set; }
		
		/// <summary>
		/// Closing both grants the gift through onClose and ends the wait.
		/// </summary>
		private IEnumerator OpenGiftPopup(bool isDiamonds, int amount, string message, Action onClose)
		{
			GiftRewardFinish = false;
			OnOpenGiftPopup(isDiamonds, amount, message, () =>
			{
				GiftRewardFinish = true;
				onClose();
			});
			while (!GiftRewardFinish)
			{
				yield return null;
			}
		}

		private bool RateUsFinish { get; set; }

		/// <summary>
		/// When AppConfig rules the book and chapter out, the flag is set at once, so the step ends
		/// without opening anything. Both the rate and close actions end it; rating first opens the
		/// store page built from the app identifier.
		/// </summary>
		private IEnumerator OpenRateusPopup(string bookID, int chapterNumber)
		{
			if (AppConfig.ShouldOpenRateUs(bookID, chapterNumber))
			{
				RateUsFinish = false;
				OpenRateUsPopup(() =>
				{
					Application.OpenURL("market://details?id=" + Application.identifier);
					RateUsFinish = true;
				}, () => { RateUsFinish = true; });	
			}
			else
			{
				RateUsFinish = true;
			}
			
			while (!RateUsFinish)
			{
				yield return null;
			}
		}
		
		/// <summary>
		/// Last step of the after-chapter chain, run once the earlier popups have finished.
		/// </summary>
		private IEnumerator OpenNextBookPanel()
		{
			OpenAnotherBookPanel();
			yield return null;
		}

		/// <summary>
		/// Unlike the other popup steps it has no finish flag; it ends the frame after raising the
		/// event.
		/// </summary>
		private IEnumerator OpenSelectSave(Action local, Action remote)
		{
			OnOpenSelectSavePopup(local, remote);
			yield return null;
		}

		/// <summary>
		/// Dummy books get a click handler that does nothing, so they appear in the shop but cannot
		/// open a panel.
		/// </summary>
		private Action<BookConfig> GetOpenBookPanelMethod(BookConfig bookConfig)
		{
			Action<BookConfig> action = (a) => { };
			if (!bookConfig.IsDummy)
			{
				action = OpenBookPanel;
			}
			return action;
		}
		
		/// <summary>
		/// Acts only on books that are ready and whose promo-art bundle is loaded. It adds one
		/// entry per shop category and a my-books entry for favourites. A book read before queues
		/// its unread, unfavourited recommendations. The book is also added to featured, and the
		/// feature area is set up if it is the first featured entry.
		/// </summary>
		public void OnBookReady(BookConfig bookConfig)
		{
			if (bookConfig.IsReady && AssetBundleManager.HasBundle(bookConfig.PromoArtInfo()))
			{
				foreach (var cat in bookConfig.BookCategories.Categories)
				{
					var book = new AddBookData
					{
						BookConfig = bookConfig,
						CurrentChapter = () => GetLastReadedChapter(bookConfig.ID),
						OnClick = GetOpenBookPanelMethod(bookConfig),
						BookCategory = cat.Key,
						Order = cat.Value,
						ShowProgres = false,
						IsNew = () => !ModelManager.Instance.Model.NonNewBooks.Exists(x => x == bookConfig.ID) && !bookConfig.IsDummy
					};
					OnAddBook(book);
					OnAddBookToCategory(book);
				}

				if (ModelManager.Instance.Model.BookInFavourites(bookConfig.ID))
				{
					var book = new AddBookData
					{
						BookConfig = bookConfig,
						CurrentChapter = () => GetLastReadedChapter(bookConfig.ID),
						OnClick = GetOpenBookPanelMethod(bookConfig),
						BookCategory = AppConfig.MyBookCategory,
						Order = 0,
						ShowProgres = true,
						IsNew = () => !ModelManager.Instance.Model.NonNewBooks.Exists(x => x == bookConfig.ID) && !bookConfig.IsDummy
					};
					OnAddBook(book);
					OnAddFavouriteBook(book);
				}
				
				if (ModelManager.Instance.Model.BookWasReadedBefore(bookConfig.ID))
				{
					foreach (var recBookID in bookConfig.BookCategories.Recommendations)
					{
						if (!ModelManager.Instance.Model.BookInFavourites(recBookID) &&
						    !ModelManager.Instance.Model.BookWasReadedBefore(recBookID))
						{
							// Recommended configs may not be ready yet, so each is added by a
							// coroutine that waits for it.
							StartCoroutine(WaitForBookConfigAndAddToRecomendations(recBookID));
						}
					}
				}

				if (AppConfig.Featured.TryGetValue(bookConfig.ID, out var featured))
					OnAddFeaturedBook(new AddBookData { BookConfig = bookConfig, OnClick = GetOpenBookPanelMethod(bookConfig), Order = featured.Order });
				
				// The feature area shows the model's previous feature-area book when one is
				// stored, otherwise this book.
				if (AppConfig.Featured.FirstOrDefault().Key == bookConfig.ID)
				{
					var featureBookID = ModelManager.Instance.Model.PreviousBookForFeatureArea?.BookID;
					featureBookID =
						!string.IsNullOrEmpty(featureBookID) ? featureBookID : bookConfig.ID;
					FeatureAreInit(ShopConfig.GetConfig(featureBookID));
				}
				
				ReloadUIForCategories();
			}
		}

		/// <summary>
		/// Returns at once for unknown IDs; otherwise polls IsReady each frame and adds the book to
		/// recommendations once it is ready.
		/// </summary>
		private IEnumerator WaitForBookConfigAndAddToRecomendations(string bookID)
		{
			var bookConfig = ShopConfig.GetConfig(bookID);
			if (bookConfig != null)
			{
				while (!bookConfig.IsReady)
				{
					yield return null;
				}

				OnAddBook(new AddBookData
				{
					BookConfig = bookConfig,
					CurrentChapter = () => GetLastReadedChapter(bookConfig.ID),
					OnClick = GetOpenBookPanelMethod(bookConfig),
					BookCategory = AppConfig.RecommendationsCategory,
					Order = 0,
					ShowProgres = false,
					IsNew = () => !ModelManager.Instance.Model.NonNewBooks.Exists(x => x == bookConfig.ID) && !bookConfig.IsDummy
				});
			}
		}

		/// <summary>
		/// Clearing CurrentPopup after the nested coroutine completes is what lets Update start the
		/// next popup. It waits a frame first, as a popup that ends without yielding would otherwise
		/// clear it before Update stores this coroutine in it.
		/// </summary>
		private IEnumerator RunPopup(IEnumerator popup)
		{
			yield return popup;
			yield return null;
			CurrentPopup = null;
		}
		
		public void Update()
		{
			// Starts at most one popup at a time, oldest first. After a chapter ends, the reward
			// popup runs first and the next-book panel last.
			if (CurrentPopup == null && PopupsQueue.Count > 0)
			{
				CurrentPopup = StartCoroutine(RunPopup(PopupsQueue.Dequeue()));
			}
		}

		/// <summary>
		/// Queued rather than shown at once, so it waits behind any popup in progress. Choosing
		/// remote loads it and then re-checks the gift.
		/// </summary>
		public void OnSelectModel(Action keepLocal, Action getRemote)
		{
			IsRemoteSaveAvailable = true;
			PopupsQueue.Enqueue((OpenSelectSave(keepLocal, (() =>
			{
				getRemote();
                CheckGiftPopup();
			}))));
		}

		public void CheckGiftPopup()
		{
			// Queues the gift popup only for a positive reward whose ID is not among the consumed
			// gifts; a null list counts as nothing consumed.
			if (ModelManager.Instance.Gift != null && ModelManager.Instance.Gift.rewardAmount > 0)
			{
				if (ModelManager.Instance.Model.ConsumedGifts == null ||
				    !ModelManager.Instance.Model.ConsumedGifts.Any(x => x == ModelManager.Instance.Gift.giftID))
				{
					var gift = ModelManager.Instance.Gift;
					PopupsQueue.Enqueue(OpenGiftPopup(gift.isDiamondsGift, gift.rewardAmount, gift.messageForUser, AddGift));	
				}
			}
		}

		/// <summary>
		/// Creates the consumed list on first use and records the gift ID. It then grants diamonds
		/// or keys by the gift's type and raises the removal event.
		/// </summary>
		private void AddGift()
		{
			var gift = ModelManager.Instance.Gift;
			if (ModelManager.Instance.Model.ConsumedGifts == null)
			{
				ModelManager.Instance.Model.ConsumedGifts = new List<string>();	
			}
			ModelManager.Instance.Model.ConsumedGifts.Add(gift.giftID);
			if (gift.isDiamondsGift)
			{
				ModelManager.Instance.AddDiamond(gift.rewardAmount);
			}
			else
			{
				ModelManager.Instance.AddKeys(gift.rewardAmount);
			}

			RemoveGiftfromServer(gift);
		}

		public void OnDownloadGiftConfigEnd(GiftConfig giftConfig)
		{
			// The gift is stored before the check, since CheckGiftPopup reads it from
			// ModelManager.
			ModelManager.Instance.Gift = giftConfig;
			CheckGiftPopup();
		}
	}
}
