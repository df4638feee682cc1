// Stand-in for the game's servers (the Firebase-like database and file storage, the DeltaDNA engage service), written for this project; not their code.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LocalServer
{
    /// <summary>
    /// HTTP on 127.0.0.1 over a data folder. A path is a file under the folder: GET reads it, PUT or
    /// POST writes the body, DELETE removes it. Database records are "&lt;table&gt;/&lt;id&gt;.json"
    /// (GET of a missing record answers "null"). GET "engage/&lt;decision point&gt;" answers the file
    /// "engage/&lt;decision point&gt;.json", or "{}" when there is none.
    /// </summary>
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public string Url { get; private set; }

        private Server(string dataFolder, int port)
        {
            folder = Path.GetFullPath(dataFolder);
            if (port == 0)
            {
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                port = ((IPEndPoint)socket.LocalEndpoint).Port;
                socket.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
        }

        public static Server Start(string dataFolder, int port = 0)
        {
            return new Server(dataFolder, port);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var name = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            bool engage = name.StartsWith("engage/");
            if (engage)
                name += ".json";
            var path = Path.Combine(folder, name);

            switch (request.HttpMethod)
            {
                case "GET":
                    if (File.Exists(path))
                        Write(response, File.ReadAllBytes(path));
                    else if (engage)
                        Write(response, Encoding.UTF8.GetBytes("{}"));
                    else if (name.EndsWith(".json"))
                        Write(response, Encoding.UTF8.GetBytes("null"));
                    else
                    {
                        response.StatusCode = 404;
                        Write(response, new byte[0]);
                    }
                    break;
                case "PUT":
                case "POST":
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var file = File.Create(path))
                        request.InputStream.CopyTo(file);
                    Write(response, File.ReadAllBytes(path));
                    break;
                case "DELETE":
                    File.Delete(path);
                    Write(response, Encoding.UTF8.GetBytes("null"));
                    break;
                default:
                    response.StatusCode = 405;
                    Write(response, new byte[0]);
                    break;
            }
        }

        private static void Write(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
