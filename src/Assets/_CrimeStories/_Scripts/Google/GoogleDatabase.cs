using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets._CrimeStories._Scripts.Google
{
    /// <summary>
    /// Realtime database over REST: a record is the JSON at {url}{table}/{id}.json; a missing one
    /// reads as "null".
    /// </summary>
    public class GoogleDatabase
    {
        public const string DefaultURL = "https://your-project-id.firebaseio.com/";

        public GoogleDatabase(Func<IEnumerator, Coroutine> startCoroutine, string url = DefaultURL)
        {
            StartCoroutine = startCoroutine;
            URL = url;
        }

        private Func<IEnumerator, Coroutine> StartCoroutine { get; set; }

        private string URL { get; set; }

        public void Load<T>(string id, Action<T> onSuccess, Action<Exception> onFailure, Action onCanceled = null) where T : DBModel
        {
            StartCoroutine(Send(UnityWebRequest.Get(Path<T>(id)), json =>
            {
                // The literal "null" gives a null model instead of a parse. That text comes from a
                // missing record or from a request with no download handler.
                onSuccess(json == "null" ? null : JsonUtility.FromJson<T>(json));
            }, onFailure));
        }

        public void Save<T>(T model, Action onSuccess, Action<Exception> onFailure) where T : DBModel
        {
            // The table name comes from the instance here, while Path<T> has to build a throwaway
            // T to get it.
            string url = $"{URL}{model.GetTableName()}/{model.ID}.json";
            StartCoroutine(Send(UnityWebRequest.Put(url, JsonUtility.ToJson(model)), json => onSuccess(), onFailure));
        }

        public void Delete<T>(string id, Action onSuccess, Action<Exception> onFailure, Action onCanceled = null) where T : DBModel
        {
            StartCoroutine(Send(UnityWebRequest.Delete(Path<T>(id)), json => onSuccess(), onFailure));
        }

        private string Path<T>(string id) where T : DBModel
        {
            // GetUninitializedObject runs no constructor, so GetTableName must not rely on fields
            // a constructor sets. T also needs no parameterless constructor.
            var table = ((T)RuntimeHelpers.GetUninitializedObject(typeof(T))).GetTableName();
            return $"{URL}{table}/{id}.json";
        }

        private IEnumerator Send(UnityWebRequest request, Action<string> onSuccess, Action<Exception> onFailure)
        {
            yield return request.SendWebRequest();
            // Network and HTTP errors both reach onFailure with only the error text; the response
            // body is dropped.
            if (request.isNetworkError || request.isHttpError)
            {
                onFailure(new Exception(request.error));
                yield break;
            }
            // UnityWebRequest.Delete has no download handler by default, so a delete always
            // reports "null" to onSuccess.
            var data = request.downloadHandler == null ? null : request.downloadHandler.data;
            onSuccess(data == null ? "null" : Encoding.UTF8.GetString(data));
        }
    }
}
