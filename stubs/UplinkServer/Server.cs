// Stand-in for the game's server: the WebSocket end that Wellaren.Uplink talks to. Listens on
// 127.0.0.1, path /api; reads a request frame, hands it to the handler for its "request" name,
// and answers in the same frame kind (text, or binary = QuickLZ-compressed UTF-8 JSON).
// Frame: {request, echo, [appkey], [userkey], ...} -> {response, echo, code, message, ...}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace UplinkServer
{
    /// <summary>
    /// The server, startable in-process: <c>Start(port)</c> (0 picks a free port), <c>Stop()</c>.
    /// <c>Handle(json)</c> answers one request frame without a socket.
    /// </summary>
    public class Server : IDisposable
    {
        public const string Path = "/api";

        readonly object sync = new object();
        readonly Dictionary<string, Func<Call, JObject>> handlers;
        readonly ConcurrentDictionary<string, bool> binarySessions = new ConcurrentDictionary<string, bool>();
        WebSocketServer socketServer;

        public Users Users { get; } = new Users();
        public Scores Scores { get; } = new Scores();
        public DocStores DocStores { get; } = new DocStores();
        public Events Events { get; } = new Events();
        public Matches Matches { get; } = new Matches();

        /// <summary>The port listened on, 0 while stopped.</summary>
        public int Port { get; private set; }
        /// <summary>What the game's server setting takes, e.g. ws://127.0.0.1:8089 (Uplink adds /api).</summary>
        public string Address { get { return "ws://127.0.0.1:" + Port; } }
        public string Url { get { return Address + Path; } }
        /// <summary>Whether each request is written to standard output (one line each).</summary>
        public bool Log { get; set; } = true;

        public Server()
        {
            handlers = new Dictionary<string, Func<Call, JObject>>
            {
                ["echo"] = c => new JObject { ["content"] = c.Request["content"] },
                ["create_user"] = Users.Create,
                ["login"] = Users.Login,
                ["reset_password"] = Users.ResetPassword,
                ["modify_password"] = Users.ModifyPassword,
                ["modify_user"] = Users.Modify,
                ["get_user_details"] = Users.Details,
                ["register_score"] = Scores.Register,
                ["get_scores"] = c => Scores.Get(c, true),
                ["get_topscores"] = c => Scores.Get(c, false),
                ["update_score"] = Scores.Update,
                ["remove_score"] = Scores.Remove,
                ["read_docstore"] = DocStores.Read,
                ["write_docstore"] = DocStores.Write,
                ["update_docstore"] = DocStores.Update,
                ["delete_docstore"] = DocStores.Delete,
                ["register_event"] = Events.RegisterOne,
                ["register_events"] = Events.RegisterMany,
                ["match_signup"] = Matches.Signup,
                ["match_broadcast"] = Matches.Broadcast,
            };
        }

        public int Start(int port = 8089)
        {
            if (socketServer != null) throw new InvalidOperationException("already started");
            if (port == 0) port = FreePort();
            var wss = new WebSocketServer(IPAddress.Loopback, port);
            wss.AddWebSocketService<ApiBehavior>(Path, b => b.Server = this);
            wss.Start();
            socketServer = wss;
            Port = port;
            return port;
        }

        public void Stop()
        {
            WebSocketServer wss;
            lock (sync) { wss = socketServer; socketServer = null; }
            if (wss == null) return;
            wss.Stop();
            Port = 0;
        }

        public void Dispose() { Stop(); }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Answers one request frame (JSON text) as session <paramref name="session"/>.</summary>
        public string Handle(string frame, string session = "local")
        {
            var pushes = new List<KeyValuePair<string, JObject>>();
            string reply = Handle(frame, session, pushes);
            foreach (var push in pushes) Push(push.Key, push.Value);
            return reply;
        }

        string Handle(string frame, string session, List<KeyValuePair<string, JObject>> pushes)
        {
            JObject request = null;
            JObject reply;
            string name = null;
            try
            {
                if (frame == null) throw new RequestError(ErrorCodes.InvalidRequest, "binary frame could not be decompressed");
                request = Json.Parse(frame) as JObject;
                if (request == null) throw new RequestError(ErrorCodes.InvalidRequest, "request is not a JSON object");
                name = Json.Text(request["request"]);
                if (string.IsNullOrEmpty(name)) throw new RequestError(ErrorCodes.InvalidRequest, "missing request name");
                if (!handlers.TryGetValue(name, out var handler))
                    throw new RequestError(ErrorCodes.InvalidFunction, "unknown request: " + name);

                JObject fields;
                lock (sync) fields = handler(new Call(request, session, pushes)) ?? new JObject();
                reply = new JObject { ["response"] = name, ["echo"] = request["echo"], ["code"] = 0, ["message"] = "OK" };
                foreach (var field in fields.Properties())
                    if (field.Name != "request") reply[field.Name] = field.Value;
            }
            catch (Exception ex)
            {
                var error = ex as RequestError;
                if (error == null && ex is JsonException) error = new RequestError(ErrorCodes.InvalidRequest, "invalid JSON: " + ex.Message);
                if (error == null) error = new RequestError(ErrorCodes.General, ex.GetType().Name + ": " + ex.Message);
                reply = new JObject
                {
                    ["response"] = "error",
                    ["echo"] = request?["echo"],
                    ["code"] = error.Code,
                    ["message"] = error.Message,
                };
            }
            if (Log)
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{Short(session)}] {name ?? "?"} echo={reply["echo"]} -> {reply["code"]} {reply["message"]}");
            return reply.ToString(Formatting.None);
        }

        void Push(string session, JObject message)
        {
            var wss = socketServer;
            if (wss == null || session == "local") return;
            var host = wss.WebSocketServices[Path];
            if (host == null) return;
            string text = message.ToString(Formatting.None);
            if (binarySessions.TryGetValue(session, out bool binary) && binary)
                host.Sessions.SendTo(QuickLZ.compress(Encoding.UTF8.GetBytes(text), 1), session);
            else
                host.Sessions.SendTo(text, session);
        }

        static string Short(string session) { return session.Length > 8 ? session.Substring(0, 8) : session; }

        void Closed(string session)
        {
            binarySessions.TryRemove(session, out _);
            lock (sync) Matches.Leave(session);
        }

        /// <summary>One connection at /api.</summary>
        class ApiBehavior : WebSocketBehavior
        {
            public Server Server;

            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.IsText && !e.IsBinary) return;
                string frame;
                if (e.IsBinary)
                {
                    Server.binarySessions[ID] = true;
                    try { frame = Encoding.UTF8.GetString(QuickLZ.decompress(e.RawData)); }
                    catch (Exception) { frame = null; }
                }
                else
                {
                    Server.binarySessions[ID] = false;
                    frame = e.Data;
                }

                var pushes = new List<KeyValuePair<string, JObject>>();
                string reply = Server.Handle(frame, ID, pushes);

                if (e.IsBinary) Send(QuickLZ.compress(Encoding.UTF8.GetBytes(reply), 1));
                else Send(reply);
                foreach (var push in pushes) Server.Push(push.Key, push.Value);
            }

            protected override void OnClose(CloseEventArgs e) { Server.Closed(ID); }
        }
    }

    /// <summary>One request being answered: its JSON, the connection it came on, and messages to
    /// push to other connections once the reply is out.</summary>
    public class Call
    {
        public JObject Request { get; }
        public string Session { get; }
        readonly List<KeyValuePair<string, JObject>> pushes;

        public Call(JObject request, string session, List<KeyValuePair<string, JObject>> pushes)
        {
            Request = request;
            Session = session;
            this.pushes = pushes;
        }

        public void Push(string session, JObject message) { pushes.Add(new KeyValuePair<string, JObject>(session, message)); }

        public string String(string name) { return Json.Text(Request[name]); }

        public JObject Object(string name, bool required = true)
        {
            var token = Request[name];
            if (token is JObject obj) return obj;
            if (required || (token != null && token.Type != JTokenType.Null))
                throw new RequestError(ErrorCodes.InvalidParam, "'" + name + "' must be an object");
            return null;
        }

        public string Required(string name)
        {
            string value = String(name);
            if (string.IsNullOrEmpty(value)) throw new RequestError(ErrorCodes.InvalidParam, "missing '" + name + "'");
            return value;
        }

        public int Int(string name, int fallback)
        {
            var token = Request[name];
            if (token == null || token.Type == JTokenType.Null) return fallback;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return (int)(double)token;
            if (int.TryParse((string)token, out int value)) return value;
            throw new RequestError(ErrorCodes.InvalidParam, "'" + name + "' must be a number");
        }
    }

    /// <summary>A request that fails with a code the client knows (Wellaren.Uplink.UplinkError).</summary>
    public class RequestError : Exception
    {
        public int Code { get; }
        public RequestError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>The codes used here, with the client's names (UplinkError in UplinkError.cs).</summary>
    public static class ErrorCodes
    {
        public const int General = 1;                 // ERR_SYS_GENERAL
        public const int InvalidRequest = 2;          // ERR_SYS_INVALID_REQUEST
        public const int QueryError = 9;              // ERR_SYS_QUERYERROR
        public const int InvalidFunction = 50;        // ERR_ROT_INVALIDFUNC
        public const int InvalidUserKey = 103;        // ERR_GEN_INVALIDUSERKEY
        public const int PermissionError = 106;       // ERR_GEN_PERMISSIONERROR
        public const int InvalidParam = 107;          // ERR_GEN_INVALIDPARAM
        public const int InvalidUserName = 300;       // ERR_USER_INVALIDUSERNAME
        public const int ExistingUserName = 301;      // ERR_USER_EXISTINGUSERNAME
        public const int InvalidPassword = 302;       // ERR_USER_INVALIDPASSWORD
        public const int UserNotFound = 304;          // ERR_USER_NOTFOUND
        public const int AuthWrong = 305;             // ERR_USER_AUTHWRONG
        public const int DocumentNotFound = 350;      // ERR_DOCUMENT_NOTFOUND
        public const int InvalidStoreName = 351;      // ERR_INVALID_STORENAME
        public const int BoardDoesNotExist = 601;     // ERR_BOARD_DOES_NOT_EXIST (the client's "no records")
    }

    /// <summary>JSON reading that keeps date-like strings as the client wrote them.</summary>
    public static class Json
    {
        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader);
                while (reader.Read()) { } // trailing content throws
                return token;
            }
        }

        /// <summary>The text form of a plain value (null for null/missing/containers).</summary>
        public static string Text(JToken token)
        {
            if (!(token is JValue value) || value.Value == null) return null;
            if (value.Type == JTokenType.Boolean) return (bool)value.Value ? "true" : "false";
            if (value.Value is IFormattable f) return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            return value.Value.ToString();
        }
    }
}
