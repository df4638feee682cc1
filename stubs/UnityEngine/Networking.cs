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
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }
        public float downloadProgress => isDone ? 1 : 0;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE", null, null);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));

        // Sends at once and blocks, so runs repeat frame for frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            try
            {
                var u = new Uri(url);
                if (server == null || u.Scheme != "http" && u.Scheme != "https") throw new HttpRequestException("Cannot connect to destination host");
                var s = new Uri(server);
                var m = new HttpRequestMessage(new HttpMethod(method), new UriBuilder(u) { Scheme = s.Scheme, Host = s.Host, Port = s.Port }.Uri);
                if (uploadHandler != null) m.Content = new ByteArrayContent(uploadHandler.data);
                using var r = client.Send(m);
                responseCode = (long)r.StatusCode;
                var body = r.Content.ReadAsByteArrayAsync().Result;
                if (downloadHandler != null) downloadHandler.data = body;
                if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is HttpRequestException ? e.Message : "Cannot connect to destination host";
            }
            isDone = true;
            op.Finish();
            return op;
        }

        public void Dispose() { }
    }
}
