// Stand-in of the remote API (not the product's server): listener, routing, signature check, envelope.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public delegate object CloudHandler(CloudRequest request);

    /// <summary>
    /// An API error: envelope code, message and HTTP status of the reply.
    /// </summary>
    public class ApiError : Exception
    {
        public int Code { get; }
        public int HttpStatus { get; }
        public ApiError(int code, string message, int httpStatus = 400) : base(message)
        {
            Code = code;
            HttpStatus = httpStatus;
        }
    }

    /// <summary>A handler's answer that is a redirect instead of an envelope.</summary>
    public class CloudRedirect
    {
        public string Location { get; }
        public CloudRedirect(string location) { Location = location; }
    }

    /// <summary>A handler's answer that is a file (sent as it is) instead of an envelope.</summary>
    public class CloudFile
    {
        public byte[] Data { get; }
        public string ContentType { get; }
        public CloudFile(byte[] data, string contentType) { Data = data; ContentType = contentType; }
    }

    public class CloudRequest
    {
        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public NameValueCollection Params { get; internal set; }
        /// <summary>The signed-in account (null on the routes that need no signature).</summary>
        public JObject User { get; internal set; }
        public int UserId { get { return (int)User["userid"]; } }
        /// <summary>The body of a POST or PUT as sent (the firmware service's is JSON).</summary>
        public string Body { get; internal set; }

        public string this[string name] { get { return Params[name]; } }

        public string Need(string name)
        {
            string v = Params[name];
            if (string.IsNullOrEmpty(v))
                throw new ApiError(4000, "missing parameter " + name);
            return v;
        }

        public int Int(string name, int def = 0)
        {
            string v = Params[name];
            return string.IsNullOrEmpty(v) ? def : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        public JToken Json(string name)
        {
            return JToken.Parse(Need(name));
        }
    }

    /// <summary>
    /// The server. Routes come from the area files (Areas/*.cs): every private method named Area* of
    /// this partial class runs at construction and calls Route(method, path, handler) for its endpoints.
    /// A handler gets the request (parameters, signed-in account) and returns the reply's data (any
    /// JSON-serializable value, a JToken, or a CloudRedirect); it throws ApiError for an error reply.
    /// State lives in State's tables (seeded from data/NAME.json); it is saved after every non-GET call.
    /// Replies: {"code":0,"message":"ok","data":...}, errors {"code":N,"message":...} with an HTTP error status.
    /// Signed routes need "Authorization: dravivio token=KEY, timestamp=T, signature=SIG" (see Signature).
    /// </summary>
    public partial class CloudServer : IDisposable
    {
        private readonly Dictionary<string, Tuple<CloudHandler, bool>> routes = new Dictionary<string, Tuple<CloudHandler, bool>>();
        private readonly object sync = new object();
        private HttpListener listener;
        private Thread thread;

        public int Port { get; }
        /// <summary>Where each call is written as "METHOD PATH -> CODE" (null: nowhere).</summary>
        public TextWriter Log { get; set; }
        public CloudState State { get; }
        public Uri ApiUrl { get { return new Uri("http://127.0.0.1:" + Port + "/"); } }

        public CloudServer(int port, string dataDir, string seedDir = null)
        {
            Port = port;
            State = new CloudState(dataDir, seedDir ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(CloudServer).Assembly.CodeBase).LocalPath), "data"));
            foreach (MethodInfo m in typeof(CloudServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("Area") && m.GetParameters().Length == 0))
                m.Invoke(this, null);
        }

        /// <summary>Adds an endpoint; signed=false for the routes used before sign-in.</summary>
        public void Route(string method, string path, CloudHandler handler, bool signed = true)
        {
            routes[method.ToUpperInvariant() + " " + path] = Tuple.Create(handler, signed);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "CloudServer" };
            thread.Start();
        }

        public void Dispose()
        {
            if (listener == null)
                return;
            listener.Close();
            listener = null;
        }

        private void Loop()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            int status = 200, code = 0;
            object reply;
            try
            {
                object data = Dispatch(ctx.Request);
                reply = new { code = 0, message = "ok", data };
                var redirect = data as CloudRedirect;
                if (redirect != null)
                {
                    ctx.Response.Redirect(redirect.Location);
                    ctx.Response.Close();
                    return;
                }
                var file = data as CloudFile;
                if (file != null)
                {
                    ctx.Response.ContentType = file.ContentType;
                    ctx.Response.ContentLength64 = file.Data.Length;
                    ctx.Response.OutputStream.Write(file.Data, 0, file.Data.Length);
                    ctx.Response.Close();
                    return;
                }
            }
            catch (ApiError e)
            {
                status = e.HttpStatus;
                code = e.Code;
                reply = new { code = e.Code, message = e.Message };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CloudServer: " + e);
                status = code = 500;
                reply = new { code = 500, message = e.Message };
            }
            Log?.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + code);
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        private object Dispatch(HttpListenerRequest http)
        {
            string path = http.Url.AbsolutePath;
            if (path.Length > 1)
                path = path.TrimEnd('/');
            if (!routes.TryGetValue(http.HttpMethod.ToUpperInvariant() + " " + path, out var route))
                throw new ApiError(404, "no endpoint " + http.HttpMethod + " " + path, 404);
            var request = new CloudRequest { Method = http.HttpMethod.ToUpperInvariant(), Path = path };
            if (request.Method == "GET" || request.Method == "DELETE")
                request.Params = HttpUtility.ParseQueryString(http.Url.Query);
            else
                using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
                    request.Params = HttpUtility.ParseQueryString(request.Body = reader.ReadToEnd());
            lock (sync)
            {
                request.User = Authenticate(http, request, route.Item2);
                object data = route.Item1(request);
                if (request.Method != "GET")
                    State.Save();
                return data;
            }
        }

        private JObject Authenticate(HttpListenerRequest http, CloudRequest request, bool required)
        {
            string header = http.Headers["Authorization"];
            if (string.IsNullOrEmpty(header) || !header.StartsWith("dravivio "))
            {
                if (required)
                    throw new ApiError(4001, "not signed", 401);
                return null;
            }
            var fields = header.Substring(9).Split(',').Select(f => f.Trim().Split(new[] { '=' }, 2))
                .Where(f => f.Length == 2).ToDictionary(f => f[0], f => f[1]);
            fields.TryGetValue("token", out string key);
            JObject token = State.Table("tokens").OfType<JObject>().FirstOrDefault(t => (string)t["key"] == key);
            fields.TryGetValue("signature", out string signature);
            fields.TryGetValue("timestamp", out string timestamp);
            if (token == null || signature != Signature((string)token["secret"], request.Method, http.Url.AbsolutePath, timestamp, request.Params))
                throw new ApiError(4001, "invalid token or signature", 401);
            JObject user = State.Find("accounts", "userid", (int)token["userid"]);
            if (user == null)
                throw new ApiError(4001, "account gone", 401);
            return user;
        }

        /// <summary>
        /// base64 HMAC-SHA256 (key: token secret) of METHOD\nPATH\nTIMESTAMP\nPARAMS, PARAMS being
        /// name=value pairs sorted by name (ordinal), unencoded, joined by '&amp;'.
        /// </summary>
        public static string Signature(string secret, string method, string path, string timestamp, NameValueCollection pars)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (string name in pars.AllKeys.Where(k => k != null))
                foreach (string value in pars.GetValues(name))
                    pairs.Add(new KeyValuePair<string, string>(name, value));
            string ps = string.Join("&", pairs.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret ?? "")))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + path + "\n" + timestamp + "\n" + ps)));
        }
    }
}
