/*
 * Keeps one persistent WebSocket link to a backend, sends JSON requests that each carry a numeric
 * echo, and passes each reply to the ResponseHandler stored under that echo. Messages with a
 * "request" field are pushed by the server and go to the handler subscribed under that request
 * type. Socket events arrive on socket threads, where they update Status (mirrored to the
 * StatusIndicator) and the handler table. A flag lets Update raise OnOpen on the main thread. For
 * each request, whichever of the reply, the timeout coroutine or a link close removes the handler
 * first reports the result. When Reconnect is set, a close or an error leads to a reconnect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;
using System.Threading;

namespace Wellaren.Uplink
{
    public class Uplink : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Uplink to run Awake; later copies destroy their GameObject.
        /// </summary>
        public static Uplink Instance = null;
        public UplinkServer Server;
        public bool AutoConnect;
        public string AppKey = string.Empty;
        public bool Reconnect = true;
        /// <summary>
        /// Used by the serializer that Send passes to JObject.FromObject, so DateTime fields in
        /// requests go out in this format as UTC.
        /// </summary>
        public string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ssZ";
        public Compression CompressionLevel;
        /// <summary>
        /// Seconds. This is the socket's wait time and also the request timeout when Send is given
        /// a negative timeout.
        /// </summary>
        public int Timeout = 10;
        /// <summary>
        /// Seconds the close handler sleeps before it calls Connect again.
        /// </summary>
        public int ReconnectionTimeout = 10;
        /// <summary>
        /// Seconds between pings. A value of 0 or less starts no heartbeat.
        /// </summary>
        public int HeartBeatInterval;
        public LogLevel LogLevel = LogLevel.Error;
        public bool LogMessages = true;

        private Status _status;
        public string UserKey { get; set; }

        /// <summary>
        /// The setter can run on a socket thread. It forwards each value to the indicator, whose
        /// Update applies it on the next frame.
        /// </summary>
        public Status Status {
            get
            {
                return _status;
            }
            set
            {
                _status = value; 
                if(StatusIndicator != null)
                {
                    StatusIndicator.Status = _status; //can be null in Editor
                }
            }
        }
        public static bool Ready
        {
            get
            {
                return (Instance != null);
            }
        }
        public StatusIndicator StatusIndicator { get; set; }

        public enum UplinkServer
        {
            Production,
            Stage,
            Develop
        }
        /// <summary>
        /// The host's server setting (its argument or environment), e.g. "ws://127.0.0.1:8089";
        /// UplinkPath is appended. Empty keeps the hosts named below.
        /// </summary>
        public static string ServerAddress = string.Empty;
        private string UplinkHost
        {
            get
            {
                // A non-empty ServerAddress overrides the Server choice entirely.
                if (!string.IsNullOrEmpty(ServerAddress)) return ServerAddress;
                switch (Server)
                {
                    case UplinkServer.Stage:
                        return "wss://stage-api.backend.example";
                    case UplinkServer.Develop:
                        return "wss://dev-api.backend.example:8443";
                    case UplinkServer.Production:
                    default:
                        return "wss://api.backend.example";
                }
            }
        }

        public enum Compression
        {
            /// <summary>
            /// The numeric value is passed as the QuickLZ level. Level_0 makes Send skip
            /// compression.
            /// </summary>
            Level_0 = 0,
            Level_1 = 1,
            Level_3 = 3
        }
        private const string UplinkPath = "/api";
        /// <summary>
        /// Codes passed to OnError for requests ended by a closed link or by a timeout. Replies
        /// with code 0 go to OnResponse instead.
        /// </summary>
        public const int LinkClosed = 10000;
        public const int TimeoutError = 10001;

        private WebSocketSharp.WebSocket socket;
        /// <summary>
        /// Holds two kinds of key: echo strings for pending requests and request-type strings for
        /// subscriptions. A null value marks a key whose messages are dropped silently.
        /// </summary>
        private Dictionary<string, ResponseHandler> handlers;
        // Replies and closes reach the handler table on socket threads, requests and timeouts on
        // the main thread, so every use of the table holds this lock.
        private readonly object handlersLock = new object();
        private int requestCounter = 0;
        /// <summary>
        /// The appkey is added only to the first request after Connect or after a timeout.
        /// </summary>
        private bool sendAppkey = true;
        private bool heartBeatStopped = true;
        private Coroutine crHeartbeat;
        private JsonSerializer jserializer;
        private bool invokeOnOpen = false;
 
        [System.Serializable] public class MyOnOpen : UnityEvent { } //because namespace conflicts
        public MyOnOpen OnOpen = null;

        //starting engine
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                this.jserializer = new JsonSerializer();
                this.jserializer.Converters.Add(new IsoDateTimeConverter() { DateTimeFormat = this.DateTimeFormat });
                this.jserializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                this.Initialize();

                // Connects at start when AutoConnect is set and either the network is reachable or
                // Reconnect allows retrying later.
                if (this.AutoConnect && (Application.internetReachability != NetworkReachability.NotReachable || this.Reconnect))
                {
                    this.Connect();
                }
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }

            gameObject.name = "Uplink";
            DontDestroyOnLoad(gameObject);
        }
        protected void Initialize()
        {
            Status = Status.Closed;
            this.handlers = new Dictionary<string, ResponseHandler>();
            this.socket = new WebSocketSharp.WebSocket(this.UplinkHost + UplinkPath);
            this.socket.Origin = this.UplinkHost;
            this.socket.WaitTime = TimeSpan.FromSeconds(this.Timeout);
            this.socket.Log.Level = this.LogLevel;
            this.socket.Log.Output = (LogData data, string text) => Debug.Log("Uplink: " + data.Message);

            // Setup socket events
            this.socket.OnOpen += (sender, e) =>
            {
                DebugLog("Uplink Opened");
                Status = Status.Opened;
                // OnOpen listeners are invoked from Update, so they run on Unity's main thread
                // rather than the socket thread.
                invokeOnOpen = true;
            };
            this.socket.OnClose += (sender, e) =>
            {
                DebugLog("Uplink Closed");
                Status = Status.Closed;
                // Every registered handler gets a LinkClosed error with its key as the echo. This
                // includes subscriptions, which have no request outstanding. The table is replaced
                // first, so a later timeout or reply finds nothing and reports no second result, and
                // subscriptions must be registered again.
                Dictionary<string, ResponseHandler> closed;
                lock (this.handlersLock)
                {
                    closed = this.handlers;
                    this.handlers = new Dictionary<string, ResponseHandler>();
                }
                foreach (var item in closed)
                {
                    if (item.Value != null)
                    {
                        this.SendTimeoutError(item.Value, item.Key, LinkClosed);
                    }
                }

                if (!this.Reconnect)
                {
                    return;
                }
                Status = Status.Reconnection;
                DebugLog("Uplink Reconnecting...");
                // This blocks the socket's event thread for ReconnectionTimeout seconds.
                Thread.Sleep(TimeSpan.FromSeconds(ReconnectionTimeout));
                this.Connect();
            };
            this.socket.OnError += (sender, e) =>
            {
                Status = Status.Error;
                if (this.Reconnect) //explicitly reconnect url on error
                {
                    // Closing raises OnClose, which performs the reconnect. The package's *Async
                    // calls use delegate BeginInvoke, which .NET does not support, so the blocking
                    // calls run on the thread pool instead.
                    System.Threading.Tasks.Task.Run(this.socket.Close);
                }
            };
            this.socket.OnMessage += (sender, e) =>
            {
                if (e.IsBinary)
                {
                    this.ProcessBinaryMessage(e.RawData);
                }
                else if (e.IsText)
                {
                    this.ProcessTextMessage(e.Data);
                }
                else
                {
                    DebugLog("Uplink: Unprocessed message: " + e.Data);
                }
            };
        }

        void Update()
        {
            // Clearing the flag before invoking means one open raises OnOpen only once.
            if (invokeOnOpen) {
                invokeOnOpen = false;
                OnOpen.Invoke();     //this method invokes result to all assigned listeners         
            }
        }


        private void ProcessBinaryMessage(byte[] data)
        {
            // Binary frames carry QuickLZ-compressed UTF-8 JSON. For example, 200 received bytes
            // that expand to 800 log "25.00%".
            byte[] decompressed = QuickLZ.decompress(data);

            float compressed   = data.Length;
            float uncompressed = decompressed.Length;

            DebugLog("Uplink message compression ratio: " + (((compressed / uncompressed) * 100).ToString("#,##0.00")) + "%");
            this.ProcessTextMessage(Encoding.UTF8.GetString(decompressed));
        }
        private void ProcessTextMessage(string data)
        {
            JObject json = JObject.Parse(data);

            // A "request" field marks a message the server pushed. Any other message is treated as
            // a reply matched by its echo.
            if (json["request"] != null)
            {
                this.RequestHandler(json, data);
            }
            else
            {
                this.ResponseHandler(data);
            } 
        }

        void RequestHandler(IDictionary<string, JToken> jdata, string data)
        {
            if (this.LogMessages)
            {
                Debug.Log("Uplink Incoming Request: " + data);
            }

            //Find handler by requestType
            string key = (string)jdata["request"];
            ResponseHandler handler;

            // A key registered with a null handler drops the message silently. An unknown key
            // leaves the handler null, and the branch below logs it.
            if(this.GetHandler(key, out handler) && handler == null)
            {
              return;
            }
            
            if (handler != null)
            {
                // Only the handler's fields are filled here, and the subscription stays registered
                // for later pushes. Unlike a reply, no OnResponse is called in this method.
                handler.Code = 0;
                handler.RequestType = (string)jdata["request"];
                handler.Response = data;
            }
            else
            {
                DebugLog("Uplink Error: Unhandled requesttype: " + (string)jdata["request"]);
            }
        }
        void ResponseHandler(string data) 
        {
            if (this.LogMessages)
            {
                Debug.Log("Uplink Response: " + data);
            }
            // A reply without an echo gives a null key, which GetHandler reports as not found, so
            // the reply is logged as unmatched.
            UplinkResponse response = JsonConvert.DeserializeObject<UplinkResponse>(data);  

            //Find handler by echo
            ResponseHandler handler;
            string key = response.echo;

            if(this.GetHandler(key, out handler) && handler == null)
            {
                return;
            }

            if (handler != null)
            {
                // The handler is removed before dispatch, so a later timeout finds nothing and
                // does not report a second error. If a timeout or the link's close took it first,
                // that one has reported and this reply is dropped.
                lock (this.handlersLock)
                {
                    if (!this.handlers.Remove(key))
                    {
                        return;
                    }
                }
                handler.Code = response.code;
                handler.RequestType = response.response;
                handler.Response = data;

                // A handler's runtime type is a ResponseHandler subclass, never MonoBehaviour
                // itself. So this branch runs, and the callback executes on the socket thread that
                // delivered the reply.
                if (handler.GetType() != typeof(MonoBehaviour))
                {
                    if (handler.Code == 0)
                    {
                        handler.OnResponse(handler.RequestType, handler.Response);
                    }
                    else
                    {
                        handler.OnError(handler.Code, handler.Response);
                    }
                }
            }
            else
            {
                DebugLog("Uplink Error: Missing response handler or timeout error. Key: " + data);
            }
        }


        #region Public API 
        public void Connect() {
            // The first request on the new link carries the appkey again.
            this.sendAppkey = true;
            if (Status != Status.Opened)
            {
                Status = Status.Connecting;
                if (this.socket == null)
                {
                    this.Initialize();
                }
                // Status stays Connecting until the socket's OnOpen sets Opened. A repeated call
                // while connecting starts another Connect.
                System.Threading.Tasks.Task.Run(this.socket.Connect);
            }
        }
        public void Close() {
            if (Status != Status.Opened)
            {
                return;
            }
            // Turning Reconnect off keeps the OnClose handler from reconnecting. It stays off for
            // later closes as well.
            this.Reconnect = false;
            if (this.crHeartbeat != null)
            {
                StopCoroutine(this.crHeartbeat);
                // The stopped loop cannot set the flag itself; the next Send after Connect starts
                // a new one.
                this.heartBeatStopped = true;
            }
            this.socket.Close();
            // Dropping the socket makes the next Connect call Initialize, which builds a new
            // socket and an empty handler table.
            this.socket = null;
        }
        public string Send(UplinkRequest request, ResponseHandler handler, int timeout) {
            // When the link is not open, the handler gets a LinkClosed error at once with an empty
            // echo, and the method returns null.
            if (Status != Status.Opened)
            {
                if (handler != null)
                {
                    this.SendTimeoutError(handler, string.Empty, LinkClosed);
                }
                return null;
            }

            string echo;

            // The echo is the counter before its increment. With requestCounter at 5, the echo and
            // the table key are both "5", and the counter becomes 6.
            echo = request.echo = this.requestCounter.ToString();
            var jrequest = JObject.FromObject(request, this.jserializer);

            if (this.sendAppkey)
            {
                this.sendAppkey = false;
                jrequest.Add("appkey", this.AppKey);
            }
            if (!string.IsNullOrEmpty(this.UserKey))
            {
                jrequest.Add("userkey", this.UserKey);
            }

            string jsonRequest = JsonConvert.SerializeObject(jrequest);
            lock (this.handlersLock)
            {
                // Add throws if the key already exists, such as a subscription whose request type
                // is a number string equal to this echo.
                this.handlers.Add(this.requestCounter++.ToString(), handler);
            }

            if (this.LogMessages)
            {
                Debug.Log("Uplink Request: " + jsonRequest);
            }

            if(handler != null)
            {
                // With no handler there is nothing to report to, so no timeout is armed.
                StartCoroutine(StartRequestTimeOut(echo, TimeoutError, timeout));
            }          

            if(this.CompressionLevel > 0)
            {
               byte[] compressed     =  QuickLZ.compress(Encoding.UTF8.GetBytes(jsonRequest), (int)this.CompressionLevel);
               // The ratio compares compressed bytes with the string's character count. For
               // example, a 400-character request compressed to 100 bytes logs "25.00%".
               float uncompressedLen = jsonRequest.Length;
               float compressedLen   = compressed.Length;

               DebugLog("Uplink request compression ratio: " + (((compressedLen / uncompressedLen)*100).ToString("#,##0.00")) + "%");
               System.Threading.Tasks.Task.Run(() => this.socket.Send(compressed));
            }
            else
            {
               System.Threading.Tasks.Task.Run(() => this.socket.Send(jsonRequest));
            }

            // The heartbeat starts on the first Send after it stopped, not on Connect.
            if(this.HeartBeatInterval > 0 && this.heartBeatStopped)
            {
               this.heartBeatStopped = false;
               this.crHeartbeat = StartCoroutine(HeartBeat());
            }
            return echo;
        }

        private IEnumerator StartRequestTimeOut(string requestId, int code, int timeout)
        {
            // A negative timeout falls back to the Timeout field. For example, Send(request,
            // handler, -1) with Timeout 10 waits 10 seconds.
            yield return new WaitForSeconds(timeout < 0 ? Timeout : timeout);
            // If a reply or a close already removed the handler, this returns null and no error is
            // sent.
            var handler = ExecTimeout(requestId);
            if (handler != null)
            {
                SendTimeoutError(handler, requestId, code);
            }
        }

        /// <summary>
        /// Removes and returns the handler pending under requestId, or returns null when none is
        /// left. A timeout also makes the next request carry the appkey.
        /// </summary>
        public ResponseHandler ExecTimeout(string requestId)
        {
            ResponseHandler handler;
            lock (this.handlersLock)
            {
                this.handlers.TryGetValue(requestId, out handler);
                if (handler != null)
                {
                    this.handlers.Remove(requestId);
                    this.sendAppkey = true;
                }
            }
            return handler;
        }

        public void SendTimeoutError(ResponseHandler handler, string requestId, int code)
        {
            // Builds a reply shaped like a server error, so OnError handles timeouts, closes and
            // server failures alike. It runs on the caller's thread.
            UplinkResponse errorResponse = new UplinkResponse();
            errorResponse.response = "error";
            errorResponse.code = code;
            errorResponse.echo = requestId;
            errorResponse.message = "Timeout Error";
            handler.OnError(code, JsonConvert.SerializeObject(errorResponse));
        }
        #endregion

        //methods for static requests - static requres have no timeout
        public void Subscribe(string requestType, ResponseHandler handler)
        {
            lock (this.handlersLock)
            {
                // A second Subscribe for the same request type is ignored, and the first handler
                // stays registered.
                if (!this.handlers.ContainsKey(requestType))
                {
                    this.handlers.Add(requestType, handler); //register handler
                }
            }
        }

        //HTML5 sockets close if not used for ~5min
        private IEnumerator HeartBeat()
        {
            while (true)
            {
                // The loop ends once the socket is no longer open or Status has left Opened. The
                // cleared flag then lets a later Send start a new loop.
                if (this.socket.ReadyState == WebSocketState.Open && Status == Status.Opened)
                {
                    if (LogLevel <= LogLevel.Trace) Debug.Log("Uplink heartbeat...");
                    this.socket.Ping();
                }
                else
                {
                    this.heartBeatStopped = true;
                    break;
                }

                yield return new WaitForSeconds(this.HeartBeatInterval);
            }
        }

        private bool GetHandler(string key, out ResponseHandler handler)
        {
            // Dictionary lookups throw on a null key, so a missing echo or request field is
            // reported here as not found.
            if (key == null)
            {
                handler = null;
                return false;
            }
            lock (this.handlersLock)
            {
                return (this.handlers.TryGetValue(key, out handler));
            }
        }

        private void DebugLog(string message)
        {
            // In WebSocketSharp's LogLevel order, this logs only at Trace or Debug.
            if(this.LogLevel <= LogLevel.Debug)
            {
                Debug.Log(message);
            }
        }
    }
}
