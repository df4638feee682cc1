/*
 * Fetches files over HTTP with UnityWebRequest and hands back the result as a byte array or
 * wrapped in a MemoryStream. The class is not a MonoBehaviour, so it runs the request and an
 * optional progress poller through the coroutine starter passed to its constructor. Both
 * coroutines watch the same request object.
 */
using System;
using System.Collections;
using System.IO;
using Assets._CrimeStories._Scripts.Google;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    internal class HttpDownloader : IBytesDownloadable, IStreamDownloadable
    {
        public HttpDownloader(string serverURL, Func<IEnumerator, Coroutine> startCoroutine)
        {
            StartCoroutine = startCoroutine;
            ServerURL = serverURL;
        }

        private Func<IEnumerator, Coroutine> StartCoroutine { get; set; }

        private string ServerURL { get; set; }

        private IEnumerator Download(UnityWebRequest request, Action<Byte[]> onSuccess, Action<Exception> onFailure)
        {
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
	            // Network errors and HTTP errors both go to onFailure with the request's error
	            // text.
	            onFailure?.Invoke(new Exception(request.error));
            }
            else
            {
	            onSuccess?.Invoke(request.downloadHandler.data);
            }
        }
        
        /// <summary>
        /// Reports progress on a fixed 0 to 100000 scale and never moves backwards, e.g.
        /// downloadProgress 0.42 gives (42000, 100000). Polling stops once the request is done,
        /// with no final report at completion.
        /// </summary>
        private IEnumerator UpdateProgress(UnityWebRequest request, Action<long, long> onProgress)
        {
	        long max = 100000;
	        float current = 0;

	        while (!request.isDone)
	        {
		        current = Mathf.Max(request.downloadProgress, current);
		        onProgress((long)(max * current), max);
		        yield return null;
	        }
        }

        public void DownloadFileByStream(string fileURL, Action<Stream> onSuccess, Action<Exception> onFailure, Action<long, long> onProgress = null, Action onCanceled = null)
        {
	        // Plain concatenation, so ServerURL must end with the separator that fileURL omits,
	        // e.g. "base/" plus "a.bundle" gives "base/a.bundle".
	        string url = $"{ServerURL}{fileURL}";
	        UnityWebRequest request =  UnityWebRequest.Get(url);
	        StartCoroutine(Download(request, (bytes) =>
	        {
		        onSuccess(new MemoryStream(bytes));
	        }, onFailure));

	        if (onProgress != null)
	        {
		        StartCoroutine(UpdateProgress(request, onProgress));
	        }
        }

        public void DownloadFileByBytes(string fileURL, Action<byte[]> onSuccess, Action<Exception> onFailure, Action<long, long> onProgress = null,
	        Action onCanceled = null)
        {
	        string url = $"{ServerURL}{fileURL}";
	        UnityWebRequest request = UnityWebRequest.Get(url);
	        StartCoroutine(Download(request, (bytes) =>
	        {
		        onSuccess(bytes);
	        }, onFailure));

	        if (onProgress != null)
	        {
		        StartCoroutine(UpdateProgress(request, onProgress));
	        }
        }
    }
}
