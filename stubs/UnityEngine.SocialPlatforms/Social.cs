// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms), written for this project; not Unity's code.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new LocalPlatform();

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The platform before any is activated: its user is never signed in.
    internal class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public bool authenticated
        {
            get { return false; }
        }

        public ILocalUser localUser
        {
            get { return this; }
        }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            callback(false);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(false);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// This is empty and not an ISocialPlatform here, unlike Unity's, which is a social platform
    /// with its own static members.
    /// </summary>
    public class GameCenterPlatform
    {
    }
}
