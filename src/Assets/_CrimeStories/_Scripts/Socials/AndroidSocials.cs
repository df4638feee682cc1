/*
 * Makes Google Play Games the platform behind Unity's Social API, then passes authentication,
 * achievement progress and leaderboard scores to it and hands each result to a callback from the
 * caller. Construct this class before calling the other methods, because they go through
 * Social.Active, which the constructor's queued work replaces. Platform calls are queued with
 * RunOnGameThread, so they run on Unity's main thread rather than on the caller's thread.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.OurUtils;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Assets._CrimeStories._Scripts.Socials
{
    internal class AndroidSocials : BaseSocials
    {
        public AndroidSocials()
        {
            // The helper object must exist before RunOnGameThread can queue work for the main
            // thread.
            PlayGamesHelperObject.CreateObject();

            PlayGamesHelperObject.RunOnGameThread(() =>
            {
                // The false argument asks for a server auth code without forcing a refresh; that
                // code is what GetServerAuthCode later returns through onAuth.
                var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                    .RequestServerAuthCode(false)
                    .Build();

                PlayGamesPlatform.DebugLogEnabled = true;
                PlayGamesPlatform.InitializeInstance(config);
                // Activate installs Play Games as Social.Active, so every later Social call in
                // this class reaches it.
                Social.Active = PlayGamesPlatform.Activate();
            });
        }

        /// <summary>
        /// onAuth is called once. It is called at once with false when there is no local user, at
        /// once with true when the user is already signed in, and otherwise from the platform's
        /// completion callback. The code is passed as a function, so it is read only when the
        /// caller asks for it.
        /// </summary>
        public override void Authenticate(Action<bool, ILocalUser, Func<string>> onAuth)
        {
            Debug.LogFormat("1 Google PLAY START AUTH {0} ", Social.localUser);

            if (Social.localUser == null)
            {
                Debug.Log("Local user null");
                // With no local user, the code getter just returns an empty string.
                onAuth(false, Social.localUser, () => { return string.Empty; });
                return;
            }

            if (Social.localUser.authenticated)
            {
                Debug.Log("Local user authenticated");
                onAuth(true, Social.localUser, PlayGamesPlatform.Instance.GetServerAuthCode);
                return;
            }

            PlayGamesHelperObject.RunOnGameThread((() =>
            {
                Debug.LogFormat("2 Google PLAY START AUTH {0} ", Social.localUser);
                Social.Active.Authenticate(Social.localUser, (status) =>
                {
                    Debug.LogFormat("3 Google play auth {0} {1}", status, Social.localUser);
                    onAuth(status, Social.localUser, PlayGamesPlatform.Instance.GetServerAuthCode);
                });
            }));
        }

        /// <summary>
        /// onReportProgress gets the achievement ID back with the status, so one handler can serve
        /// several reports.
        /// </summary>
        public override void ReportProgress(string achievementID, double progress, Action<string, bool> onReportProgress)
        {
            PlayGamesHelperObject.RunOnGameThread((() =>
            {
                Social.Active.ReportProgress(achievementID, progress, (status) =>
                {
                    Debug.LogFormat("Google report progress {0} {1}", status, achievementID);
                    onReportProgress(achievementID, status);
                });
            }));
        }

        public override void ReportScore(string boardID, long score, Action<string, bool> onReportScore)
        {
            // Unity's ReportScore takes the score before the board ID, the reverse of this
            // method's parameters.
            PlayGamesHelperObject.RunOnGameThread((() => { Social.Active.ReportScore(score, boardID, (status) =>
            {
                Debug.LogFormat("Google report score {0} {1}", status, boardID);
                onReportScore(boardID, status);
            }); }));
        }

        public override void LogOut()
        {
            // This only signs out; it does not call any earlier onAuth callback.
            PlayGamesPlatform.Instance.SignOut();
        }
    }
}
