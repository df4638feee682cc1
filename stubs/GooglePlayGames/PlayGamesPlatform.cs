// Stand-in for Google Play Games for Unity (GooglePlayGames), written for this project; not Google's code.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    /// <summary>Runs queued actions on the game thread, in its next Update.</summary>
    public class PlayGamesHelperObject : MonoBehaviour
    {
        private static PlayGamesHelperObject instance;
        private static readonly List<Action> queue = new List<Action>();

        public static void CreateObject()
        {
            if (instance == null)
            {
                var go = new GameObject("PlayGamesHelperObject");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayGamesHelperObject>();
            }
        }

        public static void RunOnGameThread(Action action)
        {
            lock (queue)
                queue.Add(action);
        }

        private void Update()
        {
            Action[] actions;
            lock (queue)
            {
                actions = queue.ToArray();
                queue.Clear();
            }
            foreach (var action in actions)
                action();
        }
    }
}

namespace GooglePlayGames
{
    /// <summary>
    /// Authenticate signs in the local user, whose id (also its server auth code) is made at first
    /// use and kept in the file "play_games_user" under Application.persistentDataPath. Nothing is
    /// checked. Scores, achievements and their screens write a line to the log.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            public string id;

            public override string ToString()
            {
                return id;
            }
        }

        private readonly LocalUser user = new LocalUser();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null)
                Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        /// <summary>
        /// Ignores the localUser argument and calls back true within this call, whereas Google Play
        /// Games answers after its sign-in finishes and passes false on failure.
        /// </summary>
        public void Authenticate(ILocalUser localUser, Action<bool> callback)
        {
            var path = Path.Combine(Application.persistentDataPath, "play_games_user");
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            user.id = File.ReadAllText(path);
            user.authenticated = true;
            callback(true);
        }

        public string GetServerAuthCode()
        {
            return user.authenticated ? user.id : null;
        }

        public void SignOut()
        {
            user.authenticated = false;
        }

        /// <summary>
        /// This and ReportScore always pass true at once, where Google Play Games passes false when
        /// the report fails.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Play Games: achievement " + achievementID + " " + progress);
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Play Games: score " + score + " on " + board);
            callback(true);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Play Games: achievements");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Play Games: leaderboard");
        }
    }
}
