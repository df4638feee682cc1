// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking), written for this project; not Unity's code. Real HTTP through HttpClient, sent to the local server only:
// GAME_SERVER_URL (e.g. http://127.0.0.1:5123/) replaces the scheme, host and port of every http(s) address; when it is unset every request fails with a network error.
using System;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        string url, method;
        byte[] body;
        long code;
        public DownloadHandler downloadHandler { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => code >= 400;
        public bool isDone { get; private set; }
        public float downloadProgress => isDone ? 1 : 0;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, method = "GET", downloadHandler = new DownloadHandler() };
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest { url = uri, method = "DELETE" };
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest { url = uri, method = "PUT", body = bodyData, downloadHandler = new DownloadHandler() };
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));

        // Sends at once and blocks, so runs repeat frame for frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            try
            {
                var u = new Uri(url);
                if (server == null || u.Scheme != "http" && u.Scheme != "https") throw new HttpRequestException("Cannot connect to destination host");
                var s = new Uri(server);
                var m = new HttpRequestMessage(new HttpMethod(method), new UriBuilder(u) { Scheme = s.Scheme, Host = s.Host, Port = s.Port }.Uri);
                if (body != null) m.Content = new ByteArrayContent(body);
                using var r = client.Send(m);
                code = (long)r.StatusCode;
                var data = r.Content.ReadAsByteArrayAsync().Result;
                if (downloadHandler != null) downloadHandler.data = data;
                if (isHttpError) error = "HTTP/1.1 " + code + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is HttpRequestException ? e.Message : "Cannot connect to destination host";
            }
            isDone = true;
            var op = new UnityWebRequestAsyncOperation();
            op.Finish();
            return op;
        }
    }
}
