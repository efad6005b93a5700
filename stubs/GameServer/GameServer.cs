// Stand-in for the game's server: a small HTTP server on 127.0.0.1 that answers the client's own
// network calls from one player's state (GameState, seeded from seed.json beside the program).
// POST bodies are JSON, or encrypted JSON when sent as application/octet-stream (answered encrypted);
// a GET or form post naming class/method gets the plain success answer; a GET below /assets/ gets the
// file the CDN part (AssetFiles) holds for it. Start(0) takes any free port.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServerStandIn
{
    public sealed class GameServer : IDisposable
    {
        public const string SeedFileName = "seed.json";
        public const string LanguagesFolder = "languages";
        private const string EncryptedType = "application/octet-stream";

        private readonly GameHandlers _handlers;
        private readonly ProtocolCrypto _crypto;
        private readonly AssetFiles _assets = new AssetFiles(Path.Combine(AppContext.BaseDirectory, LanguagesFolder));
        private HttpListener _listener;
        private Thread _thread;

        /// <summary>A server on the seed beside the program.</summary>
        public GameServer() : this(Path.Combine(AppContext.BaseDirectory, SeedFileName))
        {
        }

        public GameServer(string seedPath)
        {
            GameState state = GameState.Load(seedPath);
            _handlers = new GameHandlers(state);
            _crypto = new ProtocolCrypto(state.EncryptKey);
        }

        /// <summary>The port listened on; 0 while stopped.</summary>
        public int Port { get; private set; }

        /// <summary>The action handlers, with the player's state and the log of received actions.</summary>
        public GameHandlers Handlers
        {
            get { return _handlers; }
        }

        /// <summary>The address the client's server-address setting takes, e.g. "http://127.0.0.1:5000/api/".</summary>
        public string ApiUrl
        {
            get { return BaseUrl + "/api/"; }
        }

        /// <summary>The server's own address, e.g. "http://127.0.0.1:5000", which the manifest hands out.</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>Starts listening on 127.0.0.1 at port (0 = any free port) and answers the port.</summary>
        public int Start(int port = 0)
        {
            if (_listener != null)
            {
                return Port;
            }
            for (int attempt = 0; ; attempt++)
            {
                int candidate = port != 0 ? port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (port != 0 || attempt >= 10)
                    {
                        throw;
                    }
                    continue;
                }
                _listener = listener;
                Port = candidate;
                _handlers.BaseUrl = BaseUrl;
                break;
            }
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            _thread.Start(_listener);
            return Port;
        }

        public void Stop()
        {
            HttpListener listener = _listener;
            if (listener == null)
            {
                return;
            }
            _listener = null;
            listener.Close();
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join(2000);
            }
            _thread = null;
            Port = 0;
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[GameServer] " + e);
                    TryRespond(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/assets/", StringComparison.Ordinal))
            {
                string file = _assets.Find(request.Url.AbsolutePath);
                if (file == null)
                {
                    TryRespond(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                }
                else
                {
                    TryRespond(context.Response, 200, "application/json", File.ReadAllBytes(file));
                }
                return;
            }
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            string contentType = request.ContentType ?? string.Empty;
            bool encrypted = contentType.StartsWith(EncryptedType, StringComparison.OrdinalIgnoreCase);
            if (encrypted)
            {
                body = _crypto.Decrypt(body);
                if (body == null)
                {
                    TryRespond(context.Response, 400, "text/plain", Encoding.UTF8.GetBytes("body does not decrypt"));
                    return;
                }
            }

            JsonObject reply;
            string text = Encoding.UTF8.GetString(body).TrimStart();
            if (text.StartsWith("{"))
            {
                JsonObject json = JsonNode.Parse(text) as JsonObject;
                reply = _handlers.Handle(json ?? new JsonObject());
            }
            else if (NamesAction(request, contentType, text))
            {
                reply = _handlers.Success();
            }
            else
            {
                TryRespond(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }

            byte[] answer = Encoding.UTF8.GetBytes(reply.ToJsonString());
            if (encrypted)
            {
                TryRespond(context.Response, 200, EncryptedType, _crypto.Encrypt(answer));
            }
            else
            {
                TryRespond(context.Response, 200, "application/json", answer);
            }
        }

        /// <summary>A query or form naming class and method, or any multipart form post.</summary>
        private static bool NamesAction(HttpListenerRequest request, string contentType, string text)
        {
            if (request.QueryString["class"] != null && request.QueryString["method"] != null)
            {
                return true;
            }
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return request.HttpMethod == "POST";
            }
            NameValueCollection form = HttpUtility.ParseQueryString(text);
            return form["class"] != null && form["method"] != null;
        }

        private static void TryRespond(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            try
            {
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
                response.OutputStream.Close();
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
