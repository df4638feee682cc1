/*
 * Connects AuthManager sign-in results to Facebook and the platform social service, and raises
 * social login, logout and failure events for observers. Start creates the FacebookSocials and
 * AndroidSocials objects that the observer coroutines then register and bind. Init completes only
 * after ModelManager is ready. A flag kept in PlayerPrefs records an earlier social sign-in or
 * link, and on each later Firebase sign-in it triggers an automatic platform login.
 */
using System;
using System.Collections;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.Observers.Methods.Parameters;
using Assets._CrimeStories._Scripts.Socials;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using Debug = UnityEngine.Debug;

namespace Assets._CrimeStories._Scripts.Managers
{
	internal class SocialsManager : ManagerBase, AuthManager.IOnSingIn, AuthManager.IOnSignInSocials, AuthManager.IOnLinkInSocials
	{
		/// <summary>
		/// PlayerPrefs key that holds the social-auth flag as the string Convert.ToString(bool)
		/// gives, read back with Convert.ToBoolean.
		/// </summary>
		private const string SocialAuthKey = "SocialAuthKey_GPG";

		/// <summary>
		/// Each event starts with an empty handler, so Invoke works even when no observer has
		/// subscribed.
		/// </summary>
		[EventObservable(typeof(ISocialAuth))]
		private event Action<ILocalUser, Func<string>> onSocialsLogin = (a, b) => { };

		[EventObservable(typeof(ISocialLogOut))]
		private event Action onSocialLogOut = () => { };

		[EventObservable(typeof(ISocialAuthFailed))]
		private event Action onSocialsLoginFailed = () => { };

		[EventObservable(typeof(ISocialReportScore))]
		private event Action<string, bool> onSocialsReportScore = (a, b) => { };

		[EventObservable(typeof(ISocialReportProgress))]
		private event Action<string, bool> onSocialsReportProgress = (a, b) => { };

		private FacebookSocials Facebook { get; set; }

		private BaseSocials Socials { get; set; }

		/// <summary>
		/// Within this class it is only ever set to true, by OnSignInSocials or OnLinkInSocials,
		/// and it is persisted each time.
		/// </summary>
		private bool SocialAuth { get; set; }

		protected override void Awake()
		{
			if (PlayerPrefs.HasKey(SocialAuthKey))
			{
				SocialAuth = Convert.ToBoolean(PlayerPrefs.GetString(SocialAuthKey));
			}
			else
			{
				SocialAuth = false;
			}
			base.Awake();
		}

		private void Start()
		{
			Facebook = new FacebookSocials();
			Socials = new AndroidSocials();
		}

		/// <summary>
		/// Both coroutines here dereference Facebook and Socials, which Start creates, so they
		/// depend on running after Start.
		/// </summary>
		protected override IEnumerator AddObservers()
		{
			ManagerBase.AddObservers(Facebook);
			ManagerBase.AddObservers(Socials);
			yield return base.AddObservers();
		}

		protected override IEnumerator BindObservers()
		{
			yield return Facebook.Bind();
			yield return Socials.Bind();
			yield return base.BindObservers();
		}

		public override IEnumerator Init()
		{
			yield return WaitForManager<ModelManager>();
			InitializationState.Value = EManagerInitState.Initialized;
			yield return null;
		}

		private void OnAuthenticate(bool status)
		{
			Debug.LogFormat("Social auth status: {0}", status);
		}

		[MethodObservable(typeof(IFacebookLogin))]
		private void LoginWithFacebook()
		{
			if (Facebook.IsLoggedIn())
			{
				Facebook.Logout();
			}
			else
			{
				Facebook.Login();
			}
		}

		/// <summary>
		/// Toggles the platform sign-in: an unauthenticated user starts Authenticate, and an
		/// authenticated one is logged out and ISocialLogOut observers are told.
		/// </summary>
		[MethodObservable(typeof(ISocialLogin))]
		private void LoginWithSocials()
		{
			if (Socials != null)
			{
				if (!Social.localUser.authenticated)
				{
					Socials.Authenticate((status, user, authCode) =>
					{
						if (status)
						{
							// The auth code is passed on as a Func<string>, so subscribers obtain
							// it only when they call it.
							onSocialsLogin.Invoke(user, authCode);
						}
						else
						{
							onSocialsLoginFailed.Invoke();
						}
					});
				}
				else
				{
					Socials.LogOut();
					onSocialLogOut.Invoke();
				}
			}
		}

		[MethodObservable(typeof(IShowAchievements))]
		private void ShowAchievements()
		{
			if (Socials != null)
				Socials.ShowAchievements();
		}

		[MethodObservable(typeof(IShowLeaderboard))]
		private void ShowLeaderboard()
		{
			if (Socials != null)
				Socials.ShowLeaderboard();
		}

		#region AuthManagerInterfaces

		/// <summary>
		/// Facebook is initialized on every Firebase sign-in, but the platform login runs only if
		/// an earlier social sign-in or link set the flag.
		/// </summary>
		public void OnSignIn(FirebaseUser user)
		{
			Facebook.Init();
			if (SocialAuth)
			{
				LoginWithSocials();
			}
		}

		public void OnSignInSocials(FirebaseUser user)
		{
			SocialAuth = true;
			PlayerPrefs.SetString(SocialAuthKey, Convert.ToString(SocialAuth));
		}

		public void OnLinkInSocials(FirebaseUser user)
		{
			SocialAuth = true;
			PlayerPrefs.SetString(SocialAuthKey, Convert.ToString(SocialAuth));
		}

		#endregion

		/// <summary>
		/// Method-observer interfaces named by the MethodObservable attributes above; each exposes
		/// one Action property.
		/// </summary>
		public interface IFacebookLogin : IMethodObserver
		{
			Action LoginWithFacebook { get; set; }
		}

		public interface IShowAchievements : IMethodObserver
		{
			Action ShowAchievements { get; set; }
		}

		public interface IShowLeaderboard : IMethodObserver
		{
			Action ShowLeaderboard { get; set; }
		}

		/// <summary>
		/// Event-observer interfaces named by the EventObservable attributes on the events; their
		/// method signatures match the event delegates.
		/// </summary>
		public interface ISocialAuth : IEventObserver
		{
			void OnSocialsLogin(ILocalUser user, Func<string> authCode);
		}

		public interface ISocialAuthFailed : IEventObserver
		{
			void OnSocialsLoginFailed();
		}

		public interface ISocialLogOut : IEventObserver
		{
			void OnSocialLogOut();
		}

		public interface ISocialLogin : IMethodObserver
		{
			Action LoginToSocials { get; set; }
		}

		public interface ISocialReportProgress : IEventObserver
		{
			void OnSocialsReportProgress(string achievementID, bool status);
		}

		public interface ISocialReportScore : IEventObserver
		{
			void OnSocialsReportScore(string boardID, bool status);
		}
	}
}
