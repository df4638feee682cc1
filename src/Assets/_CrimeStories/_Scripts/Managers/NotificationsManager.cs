/*
 * Schedules and cancels local notifications: alerts for upcoming chapters or new books, a reminder
 * after leaving, and a weekly reminder. Save, configs, settings and localized texts each arrive
 * through separate callbacks in any order. Per-book setups wait until the save, shop config and
 * settings are all set before they send anything. Pausing or quitting schedules the two reminders,
 * and resuming cancels them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Notifications;
using Assets._CrimeStories._Scripts.Observers.Events;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Managers
{
	internal class NotificationsManager : ManagerBase, DeltaDNAManager.IConnectingEnd, DeltaDNAManager.IOnGetBookConfig, LocalizationManager.IGetLocalizationValue, ModelManager.IChangeModel, ModelManager.ILoadSave, SettingsManager.ILoadSettings, ShopConfigManager.IDownloadConfigEnd
	{
		private PlayerData PlayerData { get; set; }

		private AppConfig AppConfig { get; set; }

		private ShopConfig ShopConfig { get; set; }

		private Settings Settings { get; set; }
		
		private ILocalNotificationBackend NotificationBackend;
		
		private string NewBookStr { get; set; }
		
		private string NewChapterStr { get; set; }
		
		private string AfterLeavingStr1 { get; set; }
		
		private string AfterLeavingStr2 { get; set; }
		
		private string WeeklyStr { get; set; }

		private const string afterLeavingID = "afterLeaving_notifi_ID";
		
		private const string weaklyID = "weekly_notifi_ID";
		
		
		public override IEnumerator Init()
		{
			NotificationBackend = new GoogleLocalNotificationBackend().Init();
			InitializationState.Value = EManagerInitState.Initialized;
			
			//Clear all previously set notifications
			NotificationBackend.Cancel(afterLeavingID);
			NotificationBackend.Cancel(weaklyID);
			
			yield return null;
		}

		public void OnChangeModel(PlayerData save)
		{
			this.PlayerData = save;
			// Stopping coroutines drops setups still waiting for the previous save, and CancelAll
			// removes its alerts, before everything is scheduled again for the new save.
			StopAllCoroutines();
			
			NotificationBackend.CancelAll();

			// Without the app config, per-book setups come only from OnGetBookConfig.
			if (AppConfig == null)
			{
				return;
			}
			
			foreach (var config in AppConfig.BookConfigs)
			{
				StartCoroutine(SetupBookNotification(config.Key, config.Value));
			}
		}

		public void OnConnectingEnd(AppConfig appConfig)
		{
			AppConfig = appConfig;
		}

		public void OnDownloadConfigEnd(ShopConfig shopConfig)
		{
			ShopConfig = shopConfig;
		}

		public void OnGetLocalizationValue(Action<string, Action<string>> GetValue)
		{
			// Each lookup stores its text through a callback. The book and chapter texts are later
			// used as string.Format patterns, so they must be set before any body is built.
			GetValue.Invoke("new_book_noti_key", (s) =>
			{
				NewBookStr = s;
			});
			GetValue.Invoke("new_chapter_noti_key", (s) =>
			{
				NewChapterStr = s;
			});
			
			GetValue.Invoke("after_leaving_noti_key_01", (s) =>
			{
				AfterLeavingStr1 = s;
			});
			GetValue.Invoke("after_leaving_noti_key_02", (s) =>
			{
				AfterLeavingStr2 = s;
			});
			
			GetValue.Invoke("weekly_noti_key", (s) =>
			{
				WeeklyStr = s;
			});
		}

		public void OnLoadSave(PlayerData save)
		{
			this.PlayerData = save;
		}

		public void Test()
		{
			NotificationBackend.Send("test_01", "Test title", "test body", DateTime.Now.AddSeconds(30));
		}

		public void OnGetBookConfig(string bookID, BookDeltaConfig categories)
		{
			StartCoroutine(SetupBookNotification(bookID, categories));
		}

		/// <summary>
		/// Waits a frame at a time until the save, shop config and settings are present, then exits
		/// if notifications are off. A favourite book gets one alert per chapter not yet available,
		/// at its release time. Any other book gets one new-book alert, only if chapter 1 is not
		/// yet available.
		/// </summary>
		private IEnumerator SetupBookNotification(string bookID, BookDeltaConfig bookDeltaConfig)
		{
			while (PlayerData == null || ShopConfig == null || Settings == null)
			{
				yield return null;
			}

			if (!Settings.NotificationsEnable)
			{
				yield break;
			}

			if (PlayerData.BookInFavourites(bookID))
			{
				BookConfig bookConfig = ShopConfig.GetConfig(bookID);
				if (bookConfig != null)
				{
					//Add all coming notifications
					for (var i = 0; i <= bookConfig.MaxChapterCount; i++)
					{
						if (!bookDeltaConfig.IsChapterAvailable(i, out var releaseTime))
						{
							// IDs are per book and chapter, e.g. book "b1", chapter 3 gives
							// "new_chapter_notifi_b1_3".
							NotificationBackend.Send(GetNewChapterID(bookID, i),
								Application.productName,
								GetNewChapterBoody(bookConfig.BookName, i),
								releaseTime);
						}

						yield return null;
					}
				}
			}
			else //for not favorites books
			{
				//Only first chapter
				if (!bookDeltaConfig.IsChapterAvailable(1, out var releaseTime))
				{
					BookConfig bookConfig = ShopConfig.GetConfig(bookID);
					if (bookConfig != null)
					{
						NotificationBackend.Send(GetNewBookID(bookID),
							Application.productName,
							GetNewBookBoody(bookConfig.BookName),
							releaseTime);
					}
					else
					{
						Debug.LogErrorFormat("Book config not found: {0}", bookID);
					}
				}
			}
		}
		
		private string GetNewBookID(string bookID)
		{
			return $"new_book_notifi_{bookID}";
		}

		private string GetNewBookBoody(string bookName)
		{
			return string.Format(NewBookStr, bookName);
		}

		private string GetNewChapterID(string bookID, int chapterNumber)
		{
			return $"new_chapter_notifi_{bookID}_{chapterNumber}";
		}
		
		private string GetNewChapterBoody(string bookName, int chapterNumber)
		{
			return string.Format(NewChapterStr, bookName, chapterNumber);
		}

		/// <summary>
		/// The int overload of Random.Range excludes its upper bound, so it returns 0 or 1 and each
		/// variant is picked about half the time.
		/// </summary>
		private string GetAfterLeavingBody(string bookName)
		{
			//Select one of two localization variants
			string str = UnityEngine.Random.Range(0, 2) == 1 ? AfterLeavingStr1 : AfterLeavingStr2;
			return string.Format(str, bookName);
		}

		/// <summary>
		/// Resume cancels the reminders, so they fire only while the app stays in the background.
		/// In both branches CancelAllOnDisable then clears everything if notifications are turned
		/// off.
		/// </summary>
		private void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				//Add notification before close game
				NotifiAfterLeavingGame();
				NotifiWeakly();
				NotificationBackend.Close();
			}
			else
			{
				//Cancel notification for this time if app open
				NotificationBackend.Cancel(afterLeavingID);
				NotificationBackend.Cancel(weaklyID);
			}
			CancelAllOnDisable();
		}

		private void OnApplicationFocus(bool focus)
		{
		}

		private void OnApplicationQuit()
		{
			if (NotificationBackend != null)
			{
				NotifiAfterLeavingGame();
				NotifiWeakly();
			
				NotificationBackend.Close();
			}
			CancelAllOnDisable();
		}

		/// <summary>
		/// Needs notifications on and the save, latest book, app config and shop config all
		/// present. With BookWasFinished false the reminder always goes out. Otherwise the next
		/// chapter must exist in the shop config and be available in the app config, e.g.
		/// ChapterNumber 4 checks chapter 5.
		/// </summary>
		private void NotifiAfterLeavingGame()
		{
			if (Settings == null)
			{
				return;
			}

			if (!Settings.NotificationsEnable)
			{
				return;
			}

			if (PlayerData != null &&
			    PlayerData.LatestBook != null &&
			    AppConfig != null &&
			    ShopConfig != null)
			{
				//Check what latest book is available
				var latestBookConfig = ShopConfig.GetConfig(PlayerData.LatestBook.BookID);
				if (latestBookConfig != null)
				{
					if (!PlayerData.LatestBook.BookWasFinished)
					{
						//Not looked yet
						NotificationBackend.Send(afterLeavingID,
							Application.productName,
							GetAfterLeavingBody(latestBookConfig.BookName),
							AppConfig.AfterLeavingGameNotifyTime);
					}
					else
					{
						//Check what next chapter available
						var next = latestBookConfig.GetConfig(PlayerData.LatestBook.ChapterNumber+1);
						if (next != null && AppConfig.IsChapterAvailable(
							PlayerData.LatestBook.BookID,
							next.ChapterNumber,
							out var _))
						{
							NotificationBackend.Send(afterLeavingID,
								Application.productName,
								GetAfterLeavingBody(latestBookConfig.BookName),
								AppConfig.AfterLeavingGameNotifyTime);
						}
					}
				}
			}
		}
		
		private void NotifiWeakly()
		{
			if (Settings == null)
			{
				return;
			}

			if (!Settings.NotificationsEnable)
			{
				return;
			}

			if (AppConfig != null)
			{
				NotificationBackend.Send(weaklyID, Application.productName, WeeklyStr, AppConfig.WeeklyNotifiTime);
			}
		}

		public void OnLoadSettings(Settings settings)
		{
			Settings = settings;
		}

		/// <summary>
		/// With settings loaded and notifications off, removes every scheduled alert, including
		/// those from earlier sessions; with no settings loaded it does nothing.
		/// </summary>
		private void CancelAllOnDisable()
		{
			if (Settings == null)
			{
				return;
			}

			if (!Settings.NotificationsEnable)
			{
				NotificationBackend.CancelAll();
			}
		}
	}
}
