/*
 * Adapts Unity's Social API to the BaseSocials callbacks. Authenticate answers at once when the
 * local user is null or already signed in. Otherwise it starts platform authentication and
 * forwards the resulting status. The report methods pass the platform's status back together with
 * the same id. The string supplier given to onAuth always returns an empty string, and LogOut does
 * nothing.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

namespace Assets._CrimeStories._Scripts.Socials
{
    internal class IOSSocials : BaseSocials
    {
        public IOSSocials() { }


        public override void Authenticate(Action<bool, ILocalUser, Func<string>> onAuth)
        {
            // These two early returns call onAuth synchronously, before any platform call.
            if(Social.localUser == null)
            {
                Debug.Log("Local user null");
                onAuth(false, Social.localUser, () => string.Empty);
                return;
            }

            if (Social.localUser.authenticated)
            {
                Debug.Log("Local user authenticated");
                onAuth(true, Social.localUser, () => string.Empty);
                return;
            }

            Social.Active.Authenticate(Social.localUser, (status) =>
            {
                Debug.LogFormat("IOS play auth {0} {1}", status, Social.localUser);
                onAuth(status, Social.localUser, () => string.Empty);
            });
        }

        public override void ReportProgress(string achievementID, double progress, Action<string, bool> onReportProgress)
        {
            Social.Active.ReportProgress(achievementID, progress, (status) =>
            {
                Debug.LogFormat("IOS report progress {0} {1}", status, achievementID);
                onReportProgress(achievementID, status);
            });
        }

        public override void ReportScore(string boardID, long score, Action<string, bool> onReportScore)
        {
            // Unity takes the score before the board id, the reverse of this method's parameters.
            Social.Active.ReportScore(score, boardID, (status) => 
            {
                Debug.LogFormat("IOS report score {0} {1}", status, boardID);
                onReportScore(boardID, status);
            });
        }

        public override void LogOut() { }
    }
}
