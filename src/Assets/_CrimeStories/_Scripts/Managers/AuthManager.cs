/*
 * Starts with an anonymous Firebase sign-in once ModelManager is ready. It then turns each
 * Facebook token and Play Games auth code into a Firebase credential. SignInOrLink signs in with
 * the credential when there is no current user, and otherwise links the credential to the current
 * account. Each provider has its own sign-in and link events, so observers learn which path ran,
 * while every failure goes to onSingInFailed. Initialization is marked finished as soon as the
 * anonymous task completes, before its outcome is reported.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Socials;
using Firebase.Auth;
using UnityEngine.SocialPlatforms;

namespace Assets._CrimeStories._Scripts.Managers
{
    /// <summary>
    /// Signs in to Firebase once the save is loaded, then signs in or links with the Facebook
    /// token and the Play Games auth code when they arrive.
    /// </summary>
    internal class AuthManager : ManagerBase, FacebookSocials.IOnGetAccessToken, FacebookSocials.IOnLogOut, SocialsManager.ISocialAuth
    {
        public interface IOnSingIn : IEventObserver
        {
            void OnSignIn(FirebaseUser user);
        }

        public interface IOnSingInFailed : IEventObserver
        {
            void OnSingInFailed(Exception exception);
        }

        public interface IOnSignInSocials : IEventObserver
        {
            void OnSignInSocials(FirebaseUser user);
        }

        public interface IOnSignInFacebook : IEventObserver
        {
            void OnSignInFacebook(FirebaseUser user);
        }

        public interface IOnLinkInFacebook : IEventObserver
        {
            void OnLinkInFacebook(FirebaseUser user);
        }

        public interface IOnUnLinkFacebook : IEventObserver
        {
            void OnUnLinkFacebook(FirebaseUser user);
        }

        public interface IOnLinkInSocials : IEventObserver
        {
            void OnLinkInSocials(FirebaseUser user);
        }

        [EventObservable(typeof(IOnSingIn))]
        private event Action<FirebaseUser> onSignIn = a => { };

        [EventObservable(typeof(IOnSingInFailed))]
        private event Action<Exception> onSingInFailed = a => { };

        [EventObservable(typeof(IOnSignInSocials))]
        private event Action<FirebaseUser> onSignInSocials = a => { };

        [EventObservable(typeof(IOnSignInFacebook))]
        private event Action<FirebaseUser> onSignInFacebook = a => { };

        [EventObservable(typeof(IOnLinkInFacebook))]
        private event Action<FirebaseUser> onLinkInFacebook = a => { };

        [EventObservable(typeof(IOnUnLinkFacebook))]
        private event Action<FirebaseUser> onUnLinkFacebook = a => { };

        [EventObservable(typeof(IOnLinkInSocials))]
        private event Action<FirebaseUser> onLinkInSocials = a => { };

        /// <summary>
        /// Read on every use, so CurrentUser always reflects the SDK's state at the moment of the
        /// call.
        /// </summary>
        private FirebaseAuth Auth => FirebaseAuth.DefaultInstance;

        public override IEnumerator Init()
        {
            // The sign-in handlers read the loaded save, and the other managers' Inits have begun
            // a frame later.
            yield return WaitForManager<ModelManager>();
            // One extra frame after ModelManager, per the comment above.
            yield return null;
            var task = Auth.SignInAnonymouslyAsync();
            while (!task.IsCompleted)
            {
                yield return null;
            }
            // Set whether the task succeeded or faulted; GoogleAuth.Wait then receives the
            // finished task with onSignIn and onSingInFailed.
            InitializationState.Value = EManagerInitState.Initialized;
            yield return GoogleAuth.Wait(task, onSignIn, onSingInFailed);
        }

        public void OnGetAccessToken(string authCode)
        {
            // With a current user, such as the one from the anonymous sign-in in Init, Facebook is
            // linked to that account and onLinkInFacebook fires; without one this is a sign-in.
            SignInOrLink(FacebookAuthProvider.GetCredential(authCode), onSignInFacebook, onLinkInFacebook);
        }

        public void OnFBLogOut()
        {
            // Only raises onUnLinkFacebook with the current user, which is null when no one is
            // signed in; the Firebase account is not changed here.
            onUnLinkFacebook(Auth.CurrentUser);
        }

        public void OnSocialsLogin(ILocalUser user, Func<string> authCode)
        {
            // The code is fetched only now by calling authCode; the user argument is not used.
            SignInOrLink(PlayGamesAuthProvider.GetCredential(authCode()), onSignInSocials, onLinkInSocials);
        }

        private void SignInOrLink(Credential credential, Action<FirebaseUser> onSignIn, Action<FirebaseUser> onLink)
        {
            var user = Auth.CurrentUser;
            // In Firebase, linking keeps the current account and its uid and adds the provider,
            // while signing in replaces the current user.
            Task<FirebaseUser> task = user == null
                ? Auth.SignInWithCredentialAsync(credential)
                : user.LinkWithCredentialAsync(credential);
            // Link failures also go to onSingInFailed, for example when Firebase rejects a
            // credential that already belongs to another account.
            StartCoroutine(GoogleAuth.Wait(task, user == null ? onSignIn : onLink, onSingInFailed));
        }
    }
}
