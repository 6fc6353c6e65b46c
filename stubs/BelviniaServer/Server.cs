// Stand-in for the game's own Belvinia backend server (the real one is not available): a plain HTTP server
// on loopback (HttpListener). It keeps its entities in a JSON file of its data folder, loads the catalogue and
// the downloadable files from content/ at start, and answers every call from the stored entities and the request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelviniaServer
{
    /// <summary>
    /// The server: start it with <see cref="Start"/>, stop it with <see cref="Stop"/> or Dispose.
    /// Requests are answered one at a time, so the handlers need no locking of their own.
    /// </summary>
    public sealed partial class Server : IDisposable
    {
        public string Prefix { get; private set; }
        public Store Store { get; private set; }
        public Catalogue Catalogue { get; private set; }

        /// <summary>Clock of the server; tests may move it forward to end a training or a season.</summary>
        public Func<DateTime> Clock = () => DateTime.UtcNow;

        HttpListener listener;
        Thread thread;
        readonly HashSet<string> seenRequestIds = new HashSet<string>();
        readonly object gate = new object();

        /// <summary>
        /// Starts the server on <paramref name="prefix"/> (a loopback address such as http://127.0.0.1:8787/),
        /// keeping its entities under <paramref name="dataDir"/> and reading the catalogue and files from
        /// <paramref name="contentDir"/>.
        /// </summary>
        public static Server Start(string prefix, string dataDir, string contentDir)
        {
            if (!prefix.EndsWith("/")) prefix += "/";
            var host = new Uri(prefix).Host;
            if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
                throw new ArgumentException("The server binds only to loopback: " + prefix);

            var server = new Server();
            server.Prefix = prefix;
            server.Catalogue = Catalogue.Load(contentDir);
            server.Store = Store.Open(Path.Combine(dataDir, "entities.json"));
            server.listener = new HttpListener();
            server.listener.Prefixes.Add(prefix);
            server.listener.Start();
            server.thread = new Thread(server.Loop) { IsBackground = true, Name = "BelviniaServer" };
            server.thread.Start();
            return server;
        }

        public void Stop()
        {
            if (listener == null) return;
            var l = listener;
            listener = null;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            thread?.Join(2000);
            lock (gate) Store.Save();
        }

        public void Dispose()
        {
            Stop();
        }

        void Loop()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                try
                {
                    lock (gate) Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[BelviniaServer] " + e);
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        // ---------------------------------------------------------------------------------------------------
        // Request and reply

        /// <summary>One call as the handlers see it.</summary>
        public sealed class Call
        {
            public string Method;
            public List<string> Path;
            public NameValueCollection Query;
            public string BodyText;
            public JObject Session;
            public NameValueCollection Headers;

            public JToken Body
            {
                get { return string.IsNullOrWhiteSpace(BodyText) ? null : Json.Parse(BodyText); }
            }

            public JObject BodyObject
            {
                get { return Body as JObject ?? throw new ApiError(400, "Bad request", "A JSON object body is required"); }
            }

            public string Seg(int i)
            {
                return i < Path.Count ? Path[i] : null;
            }
        }

        /// <summary>What the server sends back.</summary>
        public sealed class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public byte[] Bytes;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public static Reply Json(JToken token, int status = 200)
            {
                return Text(token.ToString(Formatting.None), status, "application/json");
            }

            public static Reply Text(string text, int status = 200, string contentType = "text/plain")
            {
                return new Reply { Status = status, ContentType = contentType + "; charset=utf-8", Bytes = Encoding.UTF8.GetBytes(text) };
            }

            public static Reply Ok()
            {
                return Text("", 200);
            }
        }

        /// <summary>An error reply: the body is {type,status,title,message,details,error}.</summary>
        public sealed class ApiError : Exception
        {
            public readonly int Status;
            public readonly string Title;
            public readonly string Type;

            public ApiError(int status, string title, string message, string type = null) : base(message)
            {
                Status = status;
                Title = title;
                Type = type ?? string.Concat(title.Split(' ').Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            var path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToList();
            var call = new Call
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Path = path,
                Query = ParseQuery(request.Url.Query),
                BodyText = body,
                Headers = request.Headers
            };

            Reply reply;
            try
            {
                call.Session = FindSession(call);
                var requestId = request.Headers["Belvinia-Request-Id"];
                if (call.Method != "GET" && !string.IsNullOrEmpty(requestId) && !seenRequestIds.Add(requestId))
                    throw new ApiError(412, "Precondition failed", "Request was already made");
                reply = Route(call);
            }
            catch (ApiError e)
            {
                reply = ErrorReply(e.Status, e.Type, e.Title, e.Message);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                reply = ErrorReply(400, "BadRequest", "Bad request", e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[BelviniaServer] " + call.Method + " " + request.Url.AbsolutePath + ": " + e);
                reply = ErrorReply(500, "ServerError", "Server error", e.Message);
            }
            Store.Save();

            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            response.Headers["Date"] = Clock().ToString("R");
            foreach (var h in reply.Headers)
                response.Headers[h.Key] = h.Value;
            var bytes = reply.Bytes ?? new byte[0];
            response.ContentLength64 = bytes.Length;
            try
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception) { }
        }

        static Reply ErrorReply(int status, string type, string title, string message)
        {
            var error = new JObject
            {
                ["type"] = type,
                ["status"] = status,
                ["title"] = title,
                ["message"] = message,
                ["details"] = message,
                ["error"] = title
            };
            return Reply.Json(error, status);
        }

        static NameValueCollection ParseQuery(string query)
        {
            var result = new NameValueCollection();
            foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }

        /// <summary>The session of the token in the Authorization header ("Bearer TOKEN"), if any.</summary>
        JObject FindSession(Call call)
        {
            var auth = call.Headers["Authorization"];
            if (string.IsNullOrEmpty(auth) || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            string token = auth.Substring(7).Trim();
            return Store.All("sessions").FirstOrDefault(s => (string)s["token"] == token);
        }

        JObject RequireSession(Call call)
        {
            return call.Session ?? throw new ApiError(401, "Unauthorized", "No valid session");
        }

        // ---------------------------------------------------------------------------------------------------
        // Shared helpers

        public string Now()
        {
            return Time(Clock());
        }

        public static string Time(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateTime ParseTime(string text)
        {
            return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        static ApiError NotFound(string what)
        {
            return new ApiError(404, "Not found", what + " does not exist");
        }
    }

    /// <summary>JSON reading that keeps date-like strings as strings.</summary>
    public static class Json
    {
        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }
    }
}
