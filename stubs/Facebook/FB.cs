// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written for this project; not Facebook's code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }
    }

    /// <summary>
    /// Login signs in the local user, whose id (also its token) is made at first use and kept in
    /// the file "facebook_user" under Application.persistentDataPath. Nothing is checked.
    /// </summary>
    public static class FB
    {
        private class LoginResult : ILoginResult
        {
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var path = Path.Combine(Application.persistentDataPath, "facebook_user");
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            AccessToken.CurrentAccessToken = new AccessToken { TokenString = File.ReadAllText(path) };
            callback?.Invoke(new LoginResult());
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
