using System;
using System.Collections;
using System.Threading.Tasks;
using Firebase.Auth;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Google
{
    /// <summary>
    /// Firebase Auth calls whose answers come back on the coroutine runner's thread.
    /// </summary>
    public class GoogleAuth
    {
        public GoogleAuth(Func<IEnumerator, Coroutine> startCoroutine)
        {
            StartCoroutine = startCoroutine;
        }

        private Func<IEnumerator, Coroutine> StartCoroutine { get; set; }

        public void SignInWithCredential(Credential credential, Action<FirebaseUser> onSuccess, Action<Exception> onFailure)
        {
            StartCoroutine(Wait(FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential), onSuccess, onFailure));
        }

        public void CreateUserWithEmailAndPassword(string email, string password, Action<FirebaseUser> onSuccess, Action<Exception> onFailure)
        {
            StartCoroutine(Wait(FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync(email, password), onSuccess, onFailure));
        }

        /// <summary>
        /// Static so that a task started elsewhere, as in AuthManager, can be awaited the same way.
        /// Result is read only after IsCompleted, so the call never blocks.
        /// </summary>
        public static IEnumerator Wait(Task<FirebaseUser> task, Action<FirebaseUser> onSuccess, Action<Exception> onFailure)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            // A cancelled task has no exception, so it is reported as a plain "Canceled"
            // exception. A fault passes the task's AggregateException.
            if (task.IsFaulted || task.IsCanceled)
                onFailure(task.Exception ?? new Exception("Canceled"));
            else
                onSuccess(task.Result);
        }
    }
}
