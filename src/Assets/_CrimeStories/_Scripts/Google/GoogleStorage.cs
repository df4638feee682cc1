using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets._CrimeStories._Scripts.Google
{
    /// <summary>
    /// File storage over REST: a file is at {URL}{folder}/{remote path}.
    /// </summary>
    public class GoogleStorage
    {
        public const string URL = "https://your-project-id.appspot.com/";

        public GoogleStorage(string folder, Func<IEnumerator, Coroutine> startCoroutine)
        {
            Folder = folder;
            StartCoroutine = startCoroutine;
        }

        private string Folder { get; set; }

        private Func<IEnumerator, Coroutine> StartCoroutine { get; set; }

        public void Upload(string localPath, string remotePath, Action onSuccess, Action<Exception> onFailure)
        {
            // A missing file fails at once, inside this call and before any coroutine starts, so
            // onFailure may run before Upload returns.
            if (!File.Exists(localPath))
            {
                onFailure(new FileNotFoundException(localPath));
                return;
            }
            // The whole file is read into memory before the request is built. An unreadable file
            // throws here instead of reaching onFailure.
            StartCoroutine(Upload(UnityWebRequest.Put($"{URL}{Folder}/{remotePath}", File.ReadAllBytes(localPath)), onSuccess, onFailure));
        }

        private IEnumerator Upload(UnityWebRequest request, Action onSuccess, Action<Exception> onFailure)
        {
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
                onFailure(new Exception(request.error));
            else
                onSuccess();
        }
    }
}
