/*
 * Acts as a manager that finishes initialization after one frame and receives failure callbacks
 * from saving, validation, asset bundle download, sign-in, analytics connection, menu and shop
 * config managers. Every handler body is empty, so these notifications produce no logging or other
 * effect.
 */
using System;
using System.Collections;
using Assets._CrimeStories._Scripts.Observers.Events;
using Firebase.Auth;

namespace Assets._CrimeStories._Scripts.Managers
{
    internal class CrashlyticsManager : ManagerBase, SerializeManager<PlayerData>.ILocalSaveFailed,
        SerializeManager<PlayerData>.IRemoteSaveFailed, SerializeManager<PlayerData>.IValidationNotPass,
        AssetBundleManager.IException, AuthManager.IOnSignInSocials,
        AuthManager.IOnSingInFailed, DeltaDNAManager.IConnectingException, MenuManager.IException,
        ShopConfigManager.IException, IEventObserver
    {
        /// <summary>
        /// Yields once before marking itself Initialized, so the state change lands on the frame
        /// after the coroutine starts rather than at once.
        /// </summary>
        public override IEnumerator Init()
        {
            yield return null;
            InitializationState.Value = EManagerInitState.Initialized;
        }

        public void OnDownloadAssetsException(Exception exception)
        {
        }

        public void OnSignInSocials(FirebaseUser user)
        {
        }

        public void OnSingInFailed(Exception exception)
        {
        }

        public void ConfigOnException(Exception e)
        {
        }

        public void OnConnectingException(Exception exception)
        {
        }

        public void MenuManagerOnException(Exception e)
        {
        }

        public void OnLocalSaveFailed(Exception exception)
        {
        }

        public void OnRemoteSaveFailed(Exception exception)
        {
        }

        public void OnValidationNotPass(Exception exception)
        {
        }
    }
}
