/*
 * Connects the game to the DeltaDNA analytics SDK. Init starts the SDK, asks for the advertising
 * ID and sends two engagement requests, one for the app config and one for the IAP config. Results
 * go out to observers through the attributed events. The app config is cached in a DeltaDNADB
 * table under one key, and the cache or a freshly built config is used whenever the request fails
 * or returns no parameters. When the shop config arrives, a config is fetched for each book.
 * Sign-in callbacks fill in UserID, and menu, flow, model and purchase callbacks record game
 * events that carry the user ID, advertising ID and client version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.IAP;
using Assets._CrimeStories._Scripts.LocalDataBase;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using DeltaDNA;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets._CrimeStories._Scripts.Managers
{
	/// <summary>
	/// Besides the other managers' observer interfaces, it implements its own IException, whose
	/// handler OnDDNAException logs each exception raised through onException.
	/// </summary>
	internal class DeltaDNAManager : ManagerBase,
	                                 IapManager.IPurchaseSucceed,
	                                 AuthManager.IOnSingIn,
	                                 AuthManager.IOnSignInSocials,
	                                 AuthManager.IOnSignInFacebook,
	                                 AuthManager.IOnLinkInFacebook,
	                                 AuthManager.IOnLinkInSocials,
	                                 DeltaDNAManager.IException,
	                                 FlowManager.IChapterEnd,
	                                 FlowManager.IStepChapter,
	                                 MenuManager.IStartChapter, 
	                                 MenuManager.IPinBook,
	                                 MenuManager.IStartBook,
	                                 MenuManager.ICompleteBook,
	                                 MenuManager.IResetBook,
	                                 MenuManager.IResetChapter,
	                                 ModelManager.IOnSpendDiamond,
	                                 ModelManager.IOnSpendKeys,
	                                 ShopConfigManager.IDownloadConfigEnd
	{
		/// <summary>
		/// Each event starts with an empty lambda, so raising it works even with no subscriber. The
		/// attribute names the observer interface it is tied to.
		/// </summary>
		[EventObservable(typeof(IConnectingStart))]
		private event Action OnConnectingStart = () => { };

		[EventObservable(typeof(IConnectingEnd))]
		private event Action<AppConfig> OnConnectingEnd = (AppConfig a) => { };

		[EventObservable(typeof(IConnectingException))]
		private event Action<Exception> onConnectingException = (Exception a) => { };

		[EventObservable(typeof(IException))]
		private event Action<Exception> onException = (Exception a) => { };

		[EventObservable(typeof(IOnGetIAPConfig))]
		private event Action<IAPConfig> onGetIAPConfig = (IAPConfig a) => { };

		[EventObservable(typeof(IOnGetBookConfig))]
		private event Action<string, BookDeltaConfig> onGetBookCategories = (string a, BookDeltaConfig b) => { };

		[EventObservable(typeof(IMaintenanceUpdate))]
		private event Action<Action> onMaintenanceUpdate = (Action a) => { };

		[EventObservable(typeof(IGetDeltaDNAUserID))]
		private event Action<string> getDeltaDNAUserID = (string a) => { };

		/// <summary>
		/// Set by onCompleted or onError. GetBookConfig reads and extends its BookConfigs, and
		/// OnSpendDiamond reads its tier values.
		/// </summary>
		private AppConfig AppConfig { get; set; }
		private IAPConfig IAPConfig { get; set; }
		private DeltaDNADB Database { get; set; }
		/// <summary>
		/// Empty until a sign-in callback passes a non-null user; events recorded before that send
		/// an empty string.
		/// </summary>
		private string UserID { get; set; }
		private ShopConfig ShopConfig { get; set; }

		/// <summary>
		/// Key of the single cached AppConfig row. onCompleted and GetBookConfig both overwrite it,
		/// and GetDefaultConfig reads it.
		/// </summary>
		private const string deltaConfigID = "1";

		//FLOW
		[SerializeField] private bool useDelta = true;
		[SerializeField] private string devConfigID = "dev_02";
		[SerializeField] private string defaultConfigID = "dev_02";
		/// <summary>
		/// Decision-point names for the two engagement requests. ClientVersion goes out as
		/// client_version on every engagement and game event.
		/// </summary>
		[SerializeField] private string GetConfigEngagement = "SelectConfig";
		[SerializeField] private string IAPConfingEngagement = "IAP_Config";
		[SerializeField] private int ClientVersion = 3;

		private const string EnviromentKeyLive = "YOUR_LIVE_ENVIRONMENT_KEY";
		private const string EnviromentKeyDev = "YOUR_DEV_ENVIRONMENT_KEY";

		private const string CollectURL = "https://collect-placeholder.deltadna.net/collect/api";
		private const string EngageURL = "https://engage-placeholder.deltadna.net";

		/// <summary>
		/// Parameter names used in the recorded game events.
		/// </summary>
		private const string PClientVersion = "client_version";
		private const string PBookID = "book_id";
		private const string PBookCover = "book_covers";
		private const string PChapterNumber = "chapter_num";
		private const string PUserID = "user_id";
		private const string PDiamondsSpent = "diamonds_spent";
		private const string PKeysSpent = "keys_spent";
		private const string PDiamondPackID = "diamond_pack_id";
		private const string PKeyPackID = "key_pack_id";
		private const string PMaxDiamond = "diamonds_max_in_chapter";
		private const string PAdvertisingID = "advertisingID";

		private const string StepID = "step_id";
		private const string StepPhrase = "step_phrase";
		
		private const string FromFeatureArea = "from_feature_area";

		/// <summary>
		/// Set in the Init callback, which may run later. It stays null until then, and any events
		/// recorded before that carry null.
		/// </summary>
		private string AdvertisingID { get; set; }

		protected override void Awake()
		{
			// Set before base.Awake runs, so UserID is never null when events read it.
			UserID = string.Empty;
			base.Awake();
		}

		public override IEnumerator Init()
		{
			Database = new DeltaDNADB();
			// The ID is stripped of hyphens and lowercased, so "Ab-C1" becomes "abc1". The
			// null-conditional keeps a null ID null instead of throwing.
			Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
			{
				AdvertisingID = advertisingId;
				AdvertisingID = AdvertisingID?.Replace("-", string.Empty).ToLower();
				Debug.Log("advertisingId " + AdvertisingID + " " + trackingEnabled + " " + error);
			});

			// Set before StartSDK, so the SDK is started with the application version already
			// assigned.
			Singleton<DDNA>.Instance.ClientVersion = Application.version;

			// With this constant false, the environment key index passed below is 1, the live key.
			const bool isDevEnviroment = false;
			Singleton<DDNA>.Instance.StartSDK(new Configuration
			{
				environmentKeyDev = EnviromentKeyDev,
				environmentKeyLive = EnviromentKeyLive,
				environmentKey = isDevEnviroment ? 0 : 1,
				collectUrl = CollectURL,
				engageUrl = EngageURL,
				useApplicationVersion = true

			});

			Singleton<DDNA>.Instance.AndroidNotifications.RegisterForPushNotifications(false);
			
			
			// Disabling only logs a warning here; both engagement requests below are still sent.
			if (!useDelta)
			{
				Debug.LogWarning("DeltaDNA disabled");
			}

			// Both requests are sent without waiting, and their callbacks may complete in either
			// order. Init yields once; readiness is signalled only when onCompleted or onError
			// sets InitializationState.
			GetConfig();
			GetIAPConfig();

			yield return null;
		}

		/// <summary>
		/// Raises OnConnectingStart before the request. The outcome arrives in onCompleted or
		/// onError.
		/// </summary>
		private void GetConfig()
		{
			OnConnectingStart();
			var engagement = new Engagement(GetConfigEngagement);
			engagement.AddParam(PClientVersion, ClientVersion);
			Singleton<DDNA>.Instance.RequestEngagement(engagement, onCompleted, onError);
		}

		/// <summary>
		/// Failures and missing parameters go to onException, not onError, so an IAP config problem
		/// neither triggers the fallback config nor affects the initialization state.
		/// </summary>
		private void GetIAPConfig()
		{
			var engagement = new Engagement(IAPConfingEngagement);
			engagement.AddParam(PClientVersion, ClientVersion);
			Singleton<DDNA>.Instance.RequestEngagement(engagement, (Engagement eng) =>
			{
				if (eng.JSON.ContainsKey("parameters"))
				{
					IAPConfig = new IAPConfig(eng.JSON["parameters"] as Dictionary<string, object>);
					onGetIAPConfig(IAPConfig);
				}
				else
				{
					onException(new Exception(
						$"Parameters not found: [IAP CONFIG] [{IAPConfingEngagement}] in deltaDNA json response."));
				}
			}, onException);
		}

		/// <summary>
		/// A book already in AppConfig.BookConfigs is bound to the current categories and reported
		/// at once. Otherwise an engagement named by the book ID is requested. Its result is added
		/// to AppConfig, the whole AppConfig is written back under deltaConfigID, and the book is
		/// reported. Repeat calls for that book in the session then take the cached path.
		/// </summary>
		private void GetBookConfig(string bookID)
		{
			if (AppConfig.BookConfigs.ContainsKey(bookID))
			{
				AppConfig.BookConfigs[bookID].Bind(AppConfig.Categories);
				onGetBookCategories(bookID, AppConfig.BookConfigs[bookID]);
			}
			else
			{
				var engagement = new Engagement(bookID);
				engagement.AddParam(PClientVersion, ClientVersion);
				Singleton<DDNA>.Instance.RequestEngagement(engagement, (Engagement eng) =>
				{
					if (eng.JSON.ContainsKey("parameters"))
					{
						BookDeltaConfig bookDeltaConfig =
							new BookDeltaConfig(eng.JSON["parameters"] as Dictionary<string, object>
							); 
						
						AppConfig.AddBookCategories(bookID, bookDeltaConfig);
						Database.GetTable<AppConfig>().Add(AppConfig, deltaConfigID);
						onGetBookCategories(bookID, bookDeltaConfig);
					}
					else
					{
						onException(new Exception(
							$"Parameters not found: [Book Categories] [{bookID}] in deltaDNA json response."));
					}	
				}, onException);
			}
		}

		/// <summary>
		/// Prefers the cached row and falls back to a new config when the row is missing or reads
		/// back as null. For example, with no cache and useDelta true, this returns new
		/// AppConfig("dev_02") under the serialized defaults.
		/// </summary>
		private AppConfig GetDefaultConfig()
		{
			AppConfig appConfig = null;
			if (Database.GetTable<AppConfig>().Contains(deltaConfigID))
			{
				appConfig = Database.GetTable<AppConfig>().Get(deltaConfigID);
			}

			if (appConfig == null)
			{
				appConfig = new AppConfig(useDelta ? devConfigID : defaultConfigID);
			}

			return appConfig;
		}

		/// <summary>
		/// Order matters: observers learn of the failure first, then receive a usable config
		/// through OnConnectingEnd, and only then is the manager marked Initialized.
		/// </summary>
		private void onError(Exception exception)
		{
			Debug.LogErrorFormat("Get config from deltaDNA failing {0}", exception);
			onConnectingException(exception);
			AppConfig = GetDefaultConfig();
			OnConnectingEnd(AppConfig);
			InitializationState.Value = EManagerInitState.Initialized;
		}

		/// <summary>
		/// A response without parameters raises onConnectingException but does not stop. AppConfig
		/// keeps its previous value, null on the first call, and is then taken from the cache or
		/// the default.
		/// </summary>
		private void onCompleted(Engagement engagement)
		{
			if (useDelta)
			{
				if (engagement.JSON.ContainsKey("parameters"))
				{
					var parameters = engagement.JSON["parameters"] as Dictionary<string, object>;
					AppConfig = new AppConfig(parameters);
					
					Database.GetTable<AppConfig>().Add(AppConfig, deltaConfigID);
				}
				else
				{
					onConnectingException(
						new Exception("Parameters not found for CONFIG in deltaDNA json response."));
				}
			}

			if (AppConfig == null)
			{
				AppConfig = GetDefaultConfig();
			}

			if (!useDelta)
			{
				AppConfig.SetConfigID(devConfigID);
			}

			// In maintenance mode OnConnectingEnd is not raised. Observers receive
			// MaintenanceUpdate as an action to invoke instead. The manager is still marked
			// Initialized below.
			if (AppConfig.MaintenanceUpdate)
			{
				onMaintenanceUpdate(MaintenanceUpdate);
			}
			else
			{
				OnConnectingEnd(AppConfig);
			}

			InitializationState.Value = EManagerInitState.Initialized;
		}

		private void MaintenanceUpdate()
		{
			// Application.identifier is the store package ID. The app quits right after
			// opening the store page.
			Application.OpenURL("market://details?id=" + Application.identifier);
			Application.Quit();
		}

		/// <summary>
		/// All five sign-in and link callbacks route to SetUserID.
		/// </summary>
		public void OnSignInSocials(FirebaseUser user)
		{
			SetUserID(user);
		}

		public void OnLinkInFacebook(FirebaseUser user)
		{
			SetUserID(user);
		}

		public void OnSignIn(FirebaseUser user)
		{
			SetUserID(user);
		}

		public void OnSignInFacebook(FirebaseUser user)
		{
			SetUserID(user);
		}

		public void OnLinkInSocials(FirebaseUser user)
		{
			SetUserID(user);
		}

		/// <summary>
		/// A null user is ignored and the previous ID kept. Any non-null user raises
		/// getDeltaDNAUserID, even when the ID has not changed.
		/// </summary>
		private void SetUserID(FirebaseUser user)
		{
			if (user != null)
			{
				UserID = user.UserId;
				getDeltaDNAUserID(UserID);
			}
		}

		#region ONEVENT

		/// <summary>
		/// The fromFA flag is recorded as from_feature_area alongside the usual identity
		/// parameters.
		/// </summary>
		public void OnStartChapter(string bookID, string chapterID, int chapterNumber, bool fromFA)
		{
			var gameEvent = new GameEvent("chapter_start")
				.AddParam(PBookID, bookID)
				.AddParam(PChapterNumber, chapterNumber)
				.AddParam(PUserID, UserID)
				.AddParam(PAdvertisingID, AdvertisingID)
				.AddParam(PClientVersion, ClientVersion)
				.AddParam(FromFeatureArea, fromFA);

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}


		/// <summary>
		/// The book ID comes from bookConfig.ID and the chapter number from
		/// chapterConfig.ChapterNumber.
		/// </summary>
		public void OnChapterEnd(BookConfig bookConfig, ChapterConfig chapterConfig, string nextStepName)
		{
			var gameEvent = new GameEvent("chapter_complete")
					.AddParam(PBookID, bookConfig.ID)
					.AddParam(PChapterNumber, chapterConfig.ChapterNumber)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)               
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// Looks up the chapter through ShopConfig to work out the most diamonds the chapter could
		/// use. That is the sum of AppConfig tier values over its UsedTiers. For example, tiers {1,
		/// 3} worth 5 and 10 give 15. When the book or chapter is not found, the maximum stays 0
		/// and the chapter number comes from the ReadedBook.
		/// </summary>
		public void OnSpendDiamond(ReadedBook book, int diamonds)
		{
			BookConfig bookConfig = ShopConfig.GetConfig(book.BookID);
			ChapterConfig chapter = null;
			if (bookConfig != null)
			{
				chapter = bookConfig.GetConfig(book.ChapterID);
			}

			int maxDiamond = 0;

			// The current dialogue's ArticyId is used as the step ID, or an empty string when no
			// dialogue is active.
			string currentStep = FlowManager.Instance.currentDialogue != null
					? FlowManager.Instance.currentDialogue.Value.ArticyId
					: string.Empty;

			if (chapter != null)
			{
				foreach (int usedTiers in chapter.UsedTiers)
				{
					maxDiamond += AppConfig.GetTierValue(usedTiers);
				}
			}

			var gameEvent = new GameEvent("spend_diamonds")
					.AddParam(PBookID, book.BookID)
					.AddParam(PChapterNumber, chapter != null ? (object)chapter.ChapterNumber : book.ChapterNumber)
					.AddParam(PDiamondsSpent, diamonds)
					.AddParam(PUserID, UserID)
					.AddParam(PMaxDiamond, maxDiamond)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
					.AddParam(StepID, currentStep)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		public void OnStart(BookConfig bookConfig)
		{
			// The cover parameter is the string form of PromoArtInfo().
			var gameEvent = new GameEvent("book_start")
					.AddParam(PBookID, bookConfig.ID)
					.AddParam(PBookCover, bookConfig.PromoArtInfo().ToString())
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}


		public void OnCompleteBook(BookConfig bookConfig)
		{
			var gameEvent = new GameEvent("book_complete")
					.AddParam(PBookID, bookConfig.ID)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// Each purchase first records a DeltaDNA transaction. The spent product is empty, and the
		/// received product carries the real currency, with the localized price converted by
		/// ConvertCurrency. The receipt is split into signature and purchase data by
		/// IAPReceiptHelper. Diamond and key purchases then record an extra event. Other product
		/// types record only the transaction.
		/// </summary>
		public void OnPurchaseSucceed(GameProductType type, PurchaseEventArgs purchaseEvent)
		{
			var product = purchaseEvent.purchasedProduct;
			var tx = new Transaction(purchaseEvent.purchasedProduct.definition.id, "PURCHASE",
					new DeltaDNA.Product(),
					new DeltaDNA.Product()
						.SetRealCurrency(
								product.metadata.isoCurrencyCode,
								Product<DeltaDNA.Product>.ConvertCurrency(
										product.metadata.isoCurrencyCode,
										product.metadata.localizedPrice))
				)
				.SetServer("GOOGLE")
				.SetReceiptSignature(IAPReceiptHelper.GetSignatureFromReceipt(product.receipt))
				.SetReceipt(IAPReceiptHelper.GetPurchaseDataFromReceipt(product.receipt));

			Singleton<DDNA>.Instance.RecordEvent(tx);


			switch (type)
			{
			case GameProductType.diamond:

				var diamondEvent = new GameEvent("purchase_diamonds")
					       .AddParam(PDiamondPackID, purchaseEvent.purchasedProduct.definition.id)
					       .AddParam(PUserID, UserID)
					       .AddParam(PAdvertisingID, AdvertisingID)
					       .AddParam(PClientVersion, ClientVersion)
					;

				Singleton<DDNA>.Instance.RecordEvent(diamondEvent);

				break;
			case GameProductType.key:
				var keyEvent = new GameEvent("purchase_key")
					       .AddParam(PKeyPackID, purchaseEvent.purchasedProduct.definition.id)
					       .AddParam(PUserID, UserID)
					       .AddParam(PAdvertisingID, AdvertisingID)
					       .AddParam(PClientVersion, ClientVersion)
					;

				Singleton<DDNA>.Instance.RecordEvent(keyEvent);
				break;
			}
		}

		public void OnResetBook(string bookID, string chapterID, int chapterNumber)
		{
			var gameEvent = new GameEvent("book_restart")
					.AddParam(PBookID, bookID)
					.AddParam(PChapterNumber, chapterNumber)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// The stored shop config is what OnSpendDiamond later reads. Each book triggers
		/// GetBookConfig, so onGetBookCategories fires once per book, either immediately or when
		/// its engagement returns.
		/// </summary>
		public void OnDownloadConfigEnd(ShopConfig shopConfig)
		{
			ShopConfig = shopConfig;
            
			foreach (BookConfig bookConfig in ShopConfig.Books)
			{
				GetBookConfig(bookConfig.ID);
			}
		}

		public void OnResetChapter(string bookID, string chapterID, int chapterNumber)
		{
			var gameEvent = new GameEvent("chapter_restart")
					.AddParam(PBookID, bookID)
					.AddParam(PChapterNumber, chapterNumber)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// Unlike OnSpendDiamond, the chapter number comes straight from the ReadedBook, with no
		/// maximum and no step ID.
		/// </summary>
		public void OnSpendKeys(ReadedBook book, int keys)
		{
			var gameEvent = new GameEvent("spend_keys")
					.AddParam(PBookID, book.BookID)
					.AddParam(PChapterNumber, book.ChapterNumber)
					.AddParam(PKeysSpent, keys)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// Handler for this manager's own onException events; it only logs them.
		/// </summary>
		public void OnDDNAException(Exception exception)
		{
			Debug.LogException(exception);
		}

		public void OnPinBook(string bookID)
		{
			var gameEvent = new GameEvent("book_pin")
					.AddParam(PBookID, bookID)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		/// <summary>
		/// Records the step ID and phrase passed by the flow, along with the chapter and identity
		/// parameters.
		/// </summary>
		public void OnSteptChapter(string bookID, string chapterID, int chapterNumber, string stepID, string stepPhrase)
		{
			var gameEvent = new GameEvent("chapter_step")
					.AddParam(PBookID, bookID)
					.AddParam(PChapterNumber, chapterNumber)
					.AddParam(PUserID, UserID)
					.AddParam(PAdvertisingID, AdvertisingID)
					.AddParam(PClientVersion, ClientVersion)
					.AddParam(StepID, stepID)
					.AddParam(StepPhrase, stepPhrase)
				;

			Singleton<DDNA>.Instance.RecordEvent(gameEvent);
		}

		#endregion

		#region INTERFACES

		/// <summary>
		/// Observer interfaces paired with the events above through EventObservable. Implementers
		/// receive the matching event's arguments.
		/// </summary>
		public interface IConnectingStart : IEventObserver
		{
			void OnConnectingStart();
		}

		public interface IConnectingEnd : IEventObserver
		{
			void OnConnectingEnd(AppConfig appConfig);
		}

		public interface IConnectingException : IEventObserver
		{
			void OnConnectingException(Exception exception);
		}

		public interface IOnGetIAPConfig : IEventObserver
		{
			void OnGetIAPConfig(IAPConfig iapConfig);
		}

		public interface IOnGetBookConfig : IEventObserver
		{
			void OnGetBookConfig(string bookID, BookDeltaConfig deltaConfig);
		}

		public interface IException : IEventObserver
		{
			void OnDDNAException(Exception exception);
		}

		/// <summary>
		/// The received action opens the store page for this app and then quits.
		/// </summary>
		public interface IMaintenanceUpdate : IEventObserver
		{
			void OnMaintenanceUpdate(Action action);
		}

		/// <summary>
		/// Receives the user ID each time SetUserID accepts a non-null user.
		/// </summary>
		public interface IGetDeltaDNAUserID : IEventObserver
		{
			void GetDeltaDNAUserID(string id);
		}

		#endregion
	}
}
