/*
 * Wraps the Facebook SDK login flow and announces results through observable events. These events
 * cover a token string when a user is logged in, a failure when an explicit login ends logged out,
 * logout, changes in game visibility, and requests to refresh the Facebook button. Init and Login
 * both initialize the SDK first when it is not initialized yet. Token handling goes through
 * SetAccessToken: an explicit login asks it to report failure, while startup checks stay silent.
 */
using System;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Observers;
using Assets._CrimeStories._Scripts.Observers.Events;
using Facebook.Unity;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Socials
{
    internal class FacebookSocials : BaseLogic
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be invoked without a null check even
        /// when nobody subscribes; its attribute pairs it with the matching observer interface
        /// below.
        /// </summary>
        [EventObservable(typeof(IOnGetAccessToken))]
        private event Action<string> OnGetAccessToken = (string a) => { };

        [EventObservable(typeof(IOnLogOut))]
        private event Action onFBLogOut = () => { };

        [EventObservable(typeof(IOnLogInFail))]
        private event Action onFBLoginFail = () => { };

        [EventObservable(typeof(IOnHideUnity))]
        private event Action<bool> onHideUnity = (bool a) => { };

        [EventObservable(typeof(IUpdateFBButton))]
        private event Action UpdateFbButton = () => { };

        #region Event signatures

        public interface IOnGetAccessToken : IEventObserver
        {
            void OnGetAccessToken(string authCode);
        }

        public interface IOnLogOut : IEventObserver
        {
            void OnFBLogOut();
        }

        public interface IOnLogInFail : IEventObserver
        {
            void onFBLoginFail();
        }

        public interface IOnHideUnity : IEventObserver
        {
            void OnHideUnity(bool isGameShown);
        }

        public interface IUpdateFBButton : IEventObserver
        {
            void UpdateFbButton();
        }
        #endregion

        /// <summary>
        /// Login requests only the public profile read permission.
        /// </summary>
        private static List<string> Permissions = new List<string>()
        {
            "public_profile"
        };

        public void Init()
        {
            if (!FB.IsInitialized)
            {
                // Passing onHideUnity.Invoke as the SDK's hide callback forwards the SDK's
                // game-shown flag to IOnHideUnity observers.
                FB.Init(this.InitCallback, this.onHideUnity.Invoke, null);
            }
            else
            {
                FB.ActivateApp();
                // When the SDK is already initialized, this reports a token if a user is still
                // logged in, and raises no failure if not.
                SetAccessToken(false);
            }
        }

        public void Login()
        {
            if (!FB.IsInitialized)
            {
                // A first login waits for the init callback before requesting login, because login
                // needs an initialized SDK.
                FB.Init(() =>
                {
                    FB.ActivateApp();
                    FB.LogInWithReadPermissions(Permissions, this.AuthCallback);

                }, this.onHideUnity.Invoke, null);
            }
            else
            {
                FB.LogInWithReadPermissions(Permissions, this.AuthCallback);
            }

            // This runs as soon as the request is sent, before AuthCallback, so SetAccessToken
            // refreshes the button again once the result arrives.
            UpdateFbButton();
        }

        public bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        public void Logout()
        {
            // Observers hear of the logout before the SDK logs out.
            onFBLogOut();
            FB.LogOut();
            UpdateFbButton();
        }

        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                SetAccessToken(false);
            }
            else
            {
                Debug.LogError("Failed to Initialize the Facebook SDK");
            }
        }

        /// <summary>
        /// throwError only decides whether onFBLoginFail is raised when no one is logged in;
        /// nothing is thrown, and the button update fires in every case.
        /// </summary>
        private void SetAccessToken(bool throwError = false)
        {
            if (FB.IsLoggedIn)
            {
                AccessToken at = AccessToken.CurrentAccessToken;
                OnGetAccessToken(at.TokenString);
            }
            else if (throwError)
            {
                onFBLoginFail();
                Debug.Log("FACEBOOK User in not logged in");
            }

            UpdateFbButton();
        }

        /// <summary>
        /// The result object is not inspected; success is judged from FB.IsLoggedIn, and failure is
        /// reported.
        /// </summary>
        private void AuthCallback(ILoginResult result)
        {
            this.SetAccessToken(true);
        }
    }
}
