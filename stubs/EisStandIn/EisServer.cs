// Stands in for the EIS identity service (REST API and OAuth token endpoint):
// the HTTP listener, routing, multipart and query parsing, and paging.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EisStandIn
{
    /// <summary>Serves the stand-in on http://127.0.0.1:port/ from background threads until disposed.</summary>
    public sealed class EisServer : IDisposable
    {
        private static readonly Regex Boundary = new Regex("boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
        private static readonly Regex PartName = new Regex(
            "content-disposition:[^\\r\\n]*?(?<![a-z*])name=(?:\"([^\"]*)\"|([^;\\s]+))", RegexOptions.IgnoreCase);

        private readonly HttpListener _listener = new HttpListener();
        private readonly EisStore _store;
        private Thread _loop;
        private volatile bool _stopped;

        /// <summary>Loads the seed file (null or empty: no data, default client) and prepares the listener.</summary>
        public EisServer(int port, string seedFile)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _store = EisStore.Load(seedFile, BaseUrl);
            _listener.Prefixes.Add(BaseUrl + "/");
            Log = Console.Out;
        }

        /// <summary>"http://127.0.0.1:port", without a trailing slash.</summary>
        public string BaseUrl { get; }

        /// <summary>Gets one line per request (method, path and query, status); null silences it.</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            _listener.Start();
            _loop = new Thread(Listen) { IsBackground = true, Name = "EisStandIn listener" };
            _loop.Start();
        }

        public void Dispose()
        {
            if (!_stopped)
            {
                _stopped = true;
                _listener.Close();
                _loop?.Join(5000);
            }
        }

        private void Listen()
        {
            while (!_stopped && _listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
                catch (Exception)
                {
                    // GetContext fails once the listener is closed; the loop condition then ends it.
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string raw = request.RawUrl.StartsWith("/") ? request.RawUrl : new Uri(request.RawUrl).PathAndQuery;
            string path = raw.Split('?')[0], query = raw.Length > path.Length ? raw.Substring(path.Length + 1) : string.Empty;
            Reply reply;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                reply = Dispatch(request, path, query, body);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                reply = Reply.Detail(400, "Malformed request: " + e.Message);
            }
            catch (Exception e)
            {
                reply = Reply.Detail(500, e.GetType().Name + ": " + e.Message);
            }
            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                if (reply.Status == 401 && reply.Body["detail"] != null)
                {
                    response.AddHeader("WWW-Authenticate", "Bearer realm=\"api\"");
                }
                byte[] data = reply.Body == null ? new byte[0] : new UTF8Encoding(false).GetBytes(reply.Body.ToString(Formatting.None));
                response.ContentType = reply.Body == null ? null : "application/json";
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
            Log?.WriteLine("{0} {1} {2}", request.HttpMethod, raw, reply.Status);
        }

        private Reply Dispatch(HttpListenerRequest request, string path, string query, string body)
        {
            string[] s = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string auth = request.Headers["Authorization"] ?? string.Empty;
            if (s.Length == 2 && s[0] == "oauth" && s[1] == "access_token")
            {
                return request.HttpMethod != "POST" ? NotAllowed(request.HttpMethod)
                    : Token(auth, request.ContentType ?? string.Empty, body);
            }
            if (s.Length == 0 || s[0] != "api")
            {
                return Reply.NotFound;
            }
            string bearer = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            lock (_store.Sync)
            {
                UserRec me = _store.Authenticate(bearer);
                return me == null
                    ? Reply.Detail(401, bearer == null ? "No credentials were provided." : "Invalid or expired access token.")
                    : Api(request.HttpMethod, me, s.Skip(1).ToArray(), path, query, body);
            }
        }

        private Reply Api(string method, UserRec me, string[] s, string path, string query, string body)
        {
            int n = s.Length;
            Dictionary<string, string> args = ParseQuery(query);
            if (n == 2 && s[0] == "users" && s[1] == "me")
            {
                return Route(method, () => new Reply(200, _store.Me(me)));
            }
            if (n == 0 || (s[0] != "users" && s[0] != "organizations" && s[0] != "user_group_assignments"))
            {
                return Reply.NotFound;
            }
            if (!me.IsAdmin)
            {
                return Reply.Detail(403, "You do not have permission to perform this action.");
            }
            if (s[0] == "users" && n <= 2)
            {
                return n == 1
                    ? Route(method, () => Page(_store.ListUsers(Arg(args, "email")), args, path, query),
                        () => _store.CreateUser(me, Json(body)))
                    : Route(method, () => _store.GetUser(s[1]), null,
                        () => _store.UpdateUser(s[1], Json(body)), () => _store.DeleteUser(s[1]));
            }
            if (s[0] == "organizations" && (n == 3 || n == 4) && s[2] == "user_groups")
            {
                return !_store.HasOrg(s[1]) ? Reply.NotFound : n == 3
                    ? Route(method, () => Page(_store.ListGroups(s[1]), args, path, query), () => _store.CreateGroup(s[1], Json(body)))
                    : Route(method, null, null, null, () => _store.DeleteGroup(s[1], s[3]));
            }
            if (s[0] == "user_group_assignments" && n <= 2)
            {
                return n == 1
                    ? Route(method, () => Page(_store.ListAssignments(Arg(args, "organization")), args, path, query),
                        () => _store.CreateAssignment(Json(body)))
                    : Route(method, null, null, null, () => _store.DeleteAssignment(s[1]));
            }
            return Reply.NotFound;
        }

        private static Reply Route(string method, Func<Reply> get, Func<Reply> post = null,
            Func<Reply> put = null, Func<Reply> delete = null)
        {
            Func<Reply> action = method == "GET" ? get : method == "POST" ? post
                : method == "PUT" ? put : method == "DELETE" ? delete : null;
            return action == null ? NotAllowed(method) : action();
        }

        private static Reply NotAllowed(string method)
        {
            return Reply.Detail(405, "Method \"" + method + "\" not allowed.");
        }

        /// <summary>The token endpoint: client credentials by HTTP Basic auth, grant fields as multipart/form-data.</summary>
        private Reply Token(string auth, string contentType, string body)
        {
            string pair = auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)
                ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())) : ":";
            int colon = Math.Max(0, pair.IndexOf(':'));
            var form = new Dictionary<string, string>();
            Match boundary = Boundary.Match(contentType);
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundary.Success)
            {
                foreach (string part in body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    Match name = split < 0 ? Match.Empty : PartName.Match(part.Substring(0, split));
                    if (name.Success)
                    {
                        string value = part.Substring(split + 4);
                        value = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                        form[name.Groups[name.Groups[1].Success ? 1 : 2].Value] = value;
                    }
                }
            }
            lock (_store.Sync)
            {
                return _store.Grant(pair.Substring(0, colon), pair.Substring(colon + 1), form);
            }
        }

        /// <summary>A DRF-style page (per_page, 1-based page): count, absolute next and previous links or null, results.</summary>
        private Reply Page(List<JToken> items, Dictionary<string, string> args, string path, string query)
        {
            int perPage, page = 1;
            perPage = int.TryParse(Arg(args, "per_page"), out perPage) && perPage > 0 ? Math.Min(perPage, 1000) : 100;
            int pages = Math.Max(1, (items.Count + perPage - 1) / perPage);
            if (Arg(args, "page") != null && (!int.TryParse(Arg(args, "page"), out page) || page < 1 || page > pages))
            {
                return Reply.Detail(404, "Invalid page.");
            }
            Func<int, JToken> link = to => BaseUrl + path + "?" + string.Join("&",
                query.Split('&').Where(p => p.Length > 0 && !p.StartsWith("page=")).Concat(new[] { "page=" + to }));
            return new Reply(200, new JObject
            {
                ["count"] = items.Count,
                ["next"] = page < pages ? link(page + 1) : JValue.CreateNull(),
                ["previous"] = page > 1 ? link(page - 1) : JValue.CreateNull(),
                ["results"] = new JArray(items.Skip((page - 1) * perPage).Take(perPage)),
            });
        }

        private static string Arg(Dictionary<string, string> args, string key)
        {
            return args.ContainsKey(key) ? args[key] : null;
        }

        /// <summary>Query pairs "k=v&amp;..."; pieces without a key (like "?admin@x.test") are skipped.</summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var pairs = new Dictionary<string, string>();
            Func<string, string> unescape = text => Uri.UnescapeDataString(text.Replace('+', ' '));
            foreach (string piece in query.Split('&').Where(p => p.IndexOf('=') > 0))
            {
                int eq = piece.IndexOf('=');
                pairs[unescape(piece.Substring(0, eq))] = unescape(piece.Substring(eq + 1));
            }
            return pairs;
        }

        private static JObject Json(string body)
        {
            JToken token = body.Trim().Length == 0 ? new JObject() : JToken.Parse(body);
            if (!(token is JObject))
            {
                throw new FormatException("The body must be a JSON object.");
            }
            return (JObject)token;
        }
    }
}
