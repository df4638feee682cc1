/*
 * Defines the social contract shared by all platforms. Subclasses supply authentication, score and
 * achievement reporting, and sign-out. The base class checks sign-in state through Unity's Social
 * API and opens the built-in achievement and leaderboard screens only for a signed-in user.
 */
using System;
using Assets._CrimeStories._Scripts.Observers;
using UnityEngine;
using UnityEngine.SocialPlatforms;


namespace Assets._CrimeStories._Scripts.Socials
{
    internal abstract class BaseSocials : BaseLogic
    {
        public abstract void Authenticate(Action<bool, ILocalUser, Func<string>> onAuth);

        /// <summary>
        /// Returns false instead of failing when no platform is active or it has no local user, so
        /// it is usable before a subclass sets Social.Active.
        /// </summary>
        public bool IsAuthenticated()
        {
            if (Social.Active == null)
                return false;

            if (Social.Active.localUser == null)
                return false;

            return Social.Active.localUser.authenticated;
        }

        public abstract void ReportScore(string boardID, long score, Action<string, bool> onReportScore);

        /// <summary>
        /// Does nothing when the user is not signed in; it never starts authentication.
        /// </summary>
        public void ShowAchievements()
        {
            if (this.IsAuthenticated())
            {
                Social.ShowAchievementsUI();
            }
        }

        public void ShowLeaderboard()
        {
            if (this.IsAuthenticated())
            {
                Social.ShowLeaderboardUI();
            }
        }

        public abstract void ReportProgress(string achievementID, double progress, Action<string, bool> onReportProgress);

        public abstract void LogOut();
    }
}
