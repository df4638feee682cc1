// Stand-in for Firebase Authentication (Firebase.Auth), written for this project; not Google's code.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public class Credential
    {
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password)
        {
            return new Credential();
        }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential();
        }
    }

    public static class PlayGamesAuthProvider
    {
        public static Credential GetCredential(string serverAuthCode)
        {
            return new Credential();
        }
    }

    public class FirebaseUser
    {
        public string UserId { get; internal set; }

        /// <summary>
        /// Ignores the credential and always succeeds with this same user, whereas Firebase links
        /// the credential to the account and fails when it already belongs to another user.
        /// </summary>
        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
        {
            return Task.FromResult(this);
        }
    }

    /// <summary>
    /// Every sign-in signs in the one local user, whose id is made at first use and kept in the
    /// file "firebase_user" under Application.persistentDataPath. Nothing is checked.
    /// </summary>
    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public FirebaseUser CurrentUser { get; private set; }

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            var path = Path.Combine(Application.persistentDataPath, "firebase_user");
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            CurrentUser = new FirebaseUser { UserId = File.ReadAllText(path) };
            return Task.FromResult(CurrentUser);
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            return SignInAnonymouslyAsync();
        }

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return SignInAnonymouslyAsync();
        }

        public void SignOut()
        {
            CurrentUser = null;
        }
    }
}
