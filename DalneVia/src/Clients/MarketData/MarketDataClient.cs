/*
 * Keeps one process-wide client that logs on to a market data service over HTTP, holds a WebSocket
 * open to it, and passes trade quotes to registered callbacks. Create builds the instance, and the
 * constructor starts a background worker at once. That worker logs on when the token is missing or
 * more than an hour old, opens the socket, starts the subscription pump, and after any earlier
 * disconnect queues one request that resubscribes everything. Subscribe and unsubscribe calls go
 * to SubscriptionManager, which calls back into the Send methods; those serialize the request onto
 * a blocking queue that the pump drains to the socket. Incoming messages are parsed by their
 * MessageType, and trade quotes are throttled per symbol before _onTradeQuote fires. Disconnect
 * and Restart coordinate through an epoch gate and a lock, so a worker loop exits once its epoch
 * is no longer current.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DalneVia.Models;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;


namespace DalneVia.Clients.MarketData
{
    /// <summary>
    /// Build it only through Create, which stores the single instance that Instance returns; the
    /// constructor is private.
    /// </summary>
    public sealed class MarketDataClient
    {
        private const int APPLICATION_ID = 1;

        /// <summary>
        /// Current socket, replaced on every connect attempt by ConnectionManagerLoop. Connected,
        /// Disconnect and the loop's own stale-socket check all read it without a lock.
        /// </summary>
        private ClientWebSocketWrapper _ws;

        /// <summary>
        /// Multicast delegates combined with += and -=. They are invoked with ?. so an empty list
        /// does nothing, and they run on whatever thread delivers the socket message or the flush
        /// continuation.
        /// </summary>
        private Action<TradeQuote> _onTradeQuote;
        /// <summary>
        /// Gets every quote, unthrottled, for symbols whose highest subscribed type is
        /// TradeQuotesPlus.
        /// </summary>
        private Action<TradeQuote> _onTradeQuotePlus;
        private Action<HaltStatusUpdate> _onHaltResume;
        private Action<string> _onConnection;
        private Action _onSubscriptionsChanged;
        /// <summary>
        /// Tracks which source asked for which symbol and type. It emits wire requests through the
        /// three Send methods passed to its constructor.
        /// </summary>
        private SubscriptionManager _subscriptionManager;

        /// <summary>
        /// Thread-safe FIFO of serialized subscription JSON. The Send methods and the reconnect
        /// resend fill it, and _subscriptionPump sends its contents over the socket.
        /// </summary>
        private BlockingCollection<string> _bcqSubscriptionRequests;
        private HttpClient _httpClient;

        /// <summary>
        /// Bearer token from the latest successful Logon; it stays empty until then. It is sent
        /// both as a header on HTTP calls and as the access_token query parameter on the socket
        /// URL.
        /// </summary>
        private string _accessToken;
        private readonly string _apiServer;
        private readonly string _webSocketScheme;
        private readonly string _authorizationServiceUri;
        private readonly string _marketDataSnapshotUri;
        private readonly string _marketDataHaltsUri;
        private readonly string _apiKey;
        private readonly string _targetGroup;

        private readonly string _version;

        /// <summary>
        /// Symbols subscribed under the source "HaltResumeManager" because a halt record was seen.
        /// A symbol leaves the list when a quote for it reports "Resume", and that also fires
        /// _onHaltResume.
        /// </summary>
        private readonly List<string> _haltResumeSubscribedSymbols;

        public string AccessToken => _accessToken;

        /// <summary>
        /// Connected takes precedence: a live socket shows "Connected" even if _unauthorized was
        /// set earlier.
        /// </summary>
        public string Status => Connected ? "Connected" : _unauthorized ? "Not Authorized" : "Disconnected";

        /// <summary>
        /// Minimum gap in milliseconds between _onTradeQuote emissions for one symbol;
        /// OnWebsocketMessage applies it.
        /// </summary>
        private readonly int _throttleMS;
        /// <summary>
        /// Not applied locally; it is sent to the server as the throttleMS query parameter of the
        /// socket URL.
        /// </summary>
        private readonly int _throttlePlusMS;
        private readonly bool _developmentMode;
        /// <summary>
        /// A source whose subscriptions are exclusive: subscribing it to a symbol drops its other
        /// symbols.
        /// </summary>
        private readonly string _autoUnsubscribeSource;
        private Task? _taskConnectionManagerWorker;

        /// <summary>
        /// TryStart hands each started worker an epoch, and 0 means no start. The loop runs while
        /// IsCurrent(epoch) holds, and Finished(epoch) is called when the worker ends.
        /// </summary>
        private readonly ConnectionWorkerGate _workerGate = new ConnectionWorkerGate();
        /// <summary>
        /// Ensures that changing the gate state and reading or writing _taskConnectionManagerWorker
        /// happen together in StartConnectionManager and Disconnect.
        /// </summary>
        private readonly object _workerLock = new object();
        private readonly SubscriptionPump _subscriptionPump;
        /// <summary>
        /// Suppresses repeats of the same keyed log line and reports how many were held back when
        /// one is finally written.
        /// </summary>
        private readonly LogThrottle _logThrottle = new LogThrottle();

        /// <summary>
        /// Counts each message OnWebsocketMessage handles without throwing, including heartbeats
        /// and unparsed ones. A quote for an unsubscribed symbol returns early and is not counted.
        /// </summary>
        private int _messageCount = 0;
        private bool _enableUI;

        private int _successfulReconnects = 0;
        private DateTime _connectionMade;
        private DateTime _reconnectionMade;
        private DateTime _lastMessageReceived;
        /// <summary>
        /// Only OnWebsocketDisconnect sets this, and nothing here sets it back. Once true, every
        /// later successful connect resends the full subscription snapshot.
        /// </summary>
        private bool _disconnected = false;

        private frmGUI? _frmGUI;
        /// <summary>
        /// Set when logon returns 403; the connection loop then stops for good until Restart.
        /// </summary>
        private bool _unauthorized = false;

        static MarketDataClient _instance = null;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Derives every endpoint from one server string and starts the connection worker before
        /// returning, so the socket starts connecting during Create.
        /// </summary>
        private MarketDataClient(string server,
            string targetGroup,
            string apiKey,
            int throttleMS,
            int throttlePlusMS,
            bool enableUI,
            bool developmentMode)
        {
            // The prefix and MarketData path are removed so any form of the server address reduces
            // to the bare host used in every URL below. A server named with http:// is a service
            // without TLS (such as a stand-in on this machine), reached over http and ws.
            var scheme = server.StartsWith("http://") ? "http" : "https";
            _webSocketScheme = scheme == "http" ? "ws" : "wss";
            server = server.Replace("http://", "");
            server = server.Replace("wss://", "");
            server = server.Replace("https://", "");
            server = server.Replace("/MarketData", "");
            server = server.Replace("/marketdata", "");
            _developmentMode = developmentMode;
            _apiServer = server;
            _apiKey = apiKey;
            _throttleMS = throttleMS;
            _throttlePlusMS = throttlePlusMS;
            _targetGroup = targetGroup;
            _authorizationServiceUri = scheme + "://" + _apiServer + "/Administration/logon";
            _marketDataSnapshotUri = scheme + "://" + _apiServer + "/MarketData/snapshot?";
            _marketDataHaltsUri = scheme + "://" + _apiServer + "/MarketData/halts?";
            _version = Version();
            _apiKey = apiKey;
            _accessToken = "";

            _autoUnsubscribeSource = "order-entry";
            // The manager decides when a wire request is needed. These callbacks only serialize
            // and enqueue, so they return without waiting on the socket.
            _subscriptionManager = new SubscriptionManager(
                SendSubscribe,
                SendUnsubscribe,
                SendMarketDataTypeChange);

            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
            // ServicePointManager.SecurityProtocol is a static, process-wide setting, so this
            // affects more than this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            _enableUI = enableUI;

            _bcqSubscriptionRequests = new BlockingCollection<string>(new ConcurrentQueue<string>());
            // The pump is created once and restarted against each new socket by
            // StartSubscriptionPump.
            _subscriptionPump = new SubscriptionPump(_bcqSubscriptionRequests, 5000, 3000);
            _haltResumeSubscribedSymbols = new List<string>();

            // The worker starts inside the constructor, so it can begin running before Create has
            // assigned _instance.
            StartConnectionManager();
        }

        /// <summary>
        /// Throws until Create has been called; it never creates the client itself.
        /// </summary>
        public static MarketDataClient Instance
        {
            get
            {
                if (_instance == null)
                    throw new Exception("Object not created.");
                return _instance;
            }
        }

        /// <summary>
        /// Adds to the same quote and connection callback lists that OnTradeQuoteAdd and the
        /// connection loop use.
        /// </summary>
        public void AddCallbacks(Action<TradeQuote> onTradeQuote, Action<string> onConnection)
        {
            _onTradeQuote += onTradeQuote;
            _onConnection += onConnection;
        }
        public void RemoveCallbacks(Action<TradeQuote> onTradeQuote, Action<string> onConnection)
        {
            _onTradeQuote -= onTradeQuote;
            _onConnection -= onConnection;
        }
        /// <summary>
        /// Call once before using Instance. A second call throws, and the first instance stays in
        /// place.
        /// </summary>
        public static void Create(string server,
            string targetGroup,
            string apiKey,
            int throttle,
            int throttlePlus,
            bool enableUI,
            bool developmentMode)
        {
            if (_instance != null)
                throw new Exception("Object already created.");
            _instance = new MarketDataClient(server, targetGroup, apiKey, throttle, throttlePlus, enableUI, developmentMode);
        }
        public static bool Created => _instance != null;

        /// <summary>
        /// False until the worker has created the first socket.
        /// </summary>
        public bool Connected => _ws?.Connected ?? false;
        public int MessageCount => _messageCount;

        public int SubscriptionCount => _subscriptionManager.Count;
        public TimeSpan SinceLastMessage => _lastMessageReceived.Subtract(DateTime.Now);
        public DateTime ConnectionMadeWhen => _connectionMade;

        public DateTime LastReconnectionMadeWhen => _connectionMade;

        public bool EnableUI => _enableUI;
        public int Reconnects => _successfulReconnects;

        /// <summary>
        /// Does nothing when the UI is disabled or a window is already visible. A hidden or closed
        /// window is replaced with a new one, and any failure is swallowed.
        /// </summary>
        public void Show()
        {
            try
            {
                if (!_enableUI)
                    return;

                if (_frmGUI != null && _frmGUI.Visible)
                    return;

                _frmGUI = new frmGUI(_developmentMode);
                _frmGUI.Show();
            }
            catch (Exception) { }
        }

        public void OnSubscriptionsChangedAdd(Action onSubscriptionsChanged)
        {
            _onSubscriptionsChanged += onSubscriptionsChanged;
        }
        public void OnSubscriptionsChangedRemove(Action onSubscriptionsChanged)
        {
            _onSubscriptionsChanged -= onSubscriptionsChanged;
        }

        private void SendSubscribe(
            IReadOnlyList<string> symbols,
            MarketDataType type)
        {
            // Each request carries exactly one type, wrapped in a one-item list.
            _bcqSubscriptionRequests.Add(JsonConvert.SerializeObject(new MarketDataSubscription(new List<MarketDataType>() { type }, symbols)));
        }

        private void SendUnsubscribe(
            IReadOnlyList<string> symbols)
        {
            // The type sent is TradeQuotes, whatever type the symbols were subscribed with.
            _bcqSubscriptionRequests.Add(JsonConvert.SerializeObject(new MarketDataUnSubscription(MarketDataType.TradeQuotes, symbols)));
        }

        private void SendMarketDataTypeChange(
            IReadOnlyList<string> symbols,
            MarketDataType type)
        {
            _bcqSubscriptionRequests.Add(JsonConvert.SerializeObject(new MarketDataTypeChange(new List<MarketDataType>() { type }, symbols)));
        }
        public void OnHaltResumeAdd(Action<HaltStatusUpdate> onHaltResume)
        {
            _onHaltResume += onHaltResume;
        }
        public void OnHaltResumeRemove(Action<HaltStatusUpdate> onHaltResume)
        {
            _onHaltResume -= onHaltResume;
        }

        public void OnTradeQuoteAdd(Action<TradeQuote> onTradeQuote)
        {
            _onTradeQuote += onTradeQuote;
        }
        public void OnTradeQuoteRemove(Action<TradeQuote> onTradeQuote)
        {
            _onTradeQuote -= onTradeQuote;
        }

        public void OnTradeQuotePlusAdd(Action<TradeQuote> onTradeQuotePlus)
        {
            _onTradeQuotePlus += onTradeQuotePlus;
        }
        public void OnTradePlusQuoteRemove(Action<TradeQuote> onTradeQuotePlus)
        {
            _onTradeQuotePlus -= onTradeQuotePlus;
        }

        /// <summary>
        /// Posts the credentials and maps failures to exceptions: 403 throws
        /// UnauthorizedAccessException, which stops the connection loop, and 401 throws
        /// InvalidCredentialsException. Any other failure, including the InternalServerError that
        /// SendRequest sets after an exception, throws "Connection Timeout".
        /// </summary>
        private async Task<WebResult<TokenResponse>> Logon()
        {
            var payload = new LogonRequest()
            {
                applicationId = APPLICATION_ID,
                applicationVersion = _version,
                apiKey = _apiKey,
                userName = TIUserSession.UserName,
                password = TIUserSession.Password
            };

            // With addAuthHeaders true, the current token (empty on first logon) goes along as a
            // Bearer header.
            var requestResult = await SendRequest<TokenResponse>(this._authorizationServiceUri, HttpMethod.Post, "application/json", JsonConvert.SerializeObject(payload), true);
            if (!requestResult.IsSuccess)
            {
                if (requestResult.StatusCode == HttpStatusCode.Forbidden)
                    throw new UnauthorizedAccessException("Not Authorized for Market Data");
                else if (requestResult.StatusCode == HttpStatusCode.Unauthorized)
                    throw new InvalidCredentialsException("Invalid Credentials");
                else
                    throw new Exception("Connection Timeout");
            }

            _accessToken = requestResult.Data.Token;
            // TokenDateTime drives the loop's one-hour re-logon check; OnWebsocketDisconnect
            // clears it to force a fresh logon.
            TIUserSession.Token = _accessToken;
            TIUserSession.TokenDateTime = ServerFormats.Now;
            TIUserSession.Id = requestResult.Data.SessionId;

            return requestResult;
        }
        /// <summary>
        /// Returns at once; the request and the callback run on the thread pool. On a non-OK answer
        /// it logs on once and retries. For example, a first 401 leads to Logon, retryCount 1 and a
        /// second request; if that also fails, the loop ends and onSnapshot is never called.
        /// </summary>
        public void GetSnapshot(string symbol, Action<TradeQuoteSnapshot> onSnapshot)
        {
            var retryCount = 0;

            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var result = await SendRequest<IEnumerable<TradeQuoteSnapshot>>(_marketDataSnapshotUri + "symbols=" + symbol, HttpMethod.Get, "application/json");
                        if (result.StatusCode == HttpStatusCode.OK)
                        {
                            // Passes the first snapshot, or null when the server returned an empty
                            // list.
                            onSnapshot.Invoke(result.Data.FirstOrDefault());
                            break;
                        }

                        if (retryCount > 0)
                            break;

                        // A throw from Logon leaves the loop and is only logged, so the callback
                        // is skipped.
                        await Logon();
                        retryCount++;
                    }
                }
                catch (Exception ex)
                {
                    LogUserException(ex, symbol);
                }
            });
        }

        /// <summary>
        /// Returns false for an empty symbol or on any exception, otherwise true. The cached last
        /// quote is replayed before the manager registers the subscription.
        /// </summary>
        public bool SubscribeTradeQuote(string source, string symbol, MarketDataType marketDataType = MarketDataType.TradeQuotes)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol)) return false;

                var lastTradeQuote = _subscriptionManager.GetLastTradeQuote(symbol);
                // The replay goes to every _onTradeQuote listener, not only the caller.
                if (lastTradeQuote != null)
                    _onTradeQuote?.Invoke(lastTradeQuote);

                _subscriptionManager.Subscribe(source, symbol, marketDataType);

                // Example: "order-entry" holds A and then subscribes B, so A is unsubscribed for
                // that source only. Other sources keep their own A subscriptions in the manager.
                if (source == _autoUnsubscribeSource)
                {
                    var existingSymbols = _subscriptionManager.GetSymbolsForSource(source);
                    foreach (var existingSymbol in existingSymbols)
                    {
                        if (existingSymbol == symbol)
                            continue;

                        _subscriptionManager.Unsubscribe(source, existingSymbol);
                    }
                }

                // Fired on every successful call, even when nothing changed in the manager.
                _onSubscriptionsChanged?.Invoke();

                return true;
            }
            catch (Exception ex)
            {
                LogUserException(ex, symbol);
                return false;
            }
        }

        /// <summary>
        /// Whether an exit of <paramref name="shares"/> of <paramref name="symbol"/> is held by a
        /// halt, given the halt and resume records that GetHaltsResumes returned: true when the
        /// newest record for the symbol says it is halted. A symbol with no records trades.
        /// </summary>
        public static bool CheckHaltResume(string symbol, bool isShort, double shares, IEnumerable<HaltResume> halts)
        {
            // Matching on Symbol ignores case, and a record with an empty Symbol counts for every
            // symbol. Ties on Time keep input order because OrderByDescending is a stable sort.
            // Example: "Halted" at 10:00 and another type at 10:05 gives false.
            var latest = (halts ?? Enumerable.Empty<HaltResume>())
                .Where(h => h != null && (string.IsNullOrEmpty(h.Symbol) || string.Equals(h.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(h => h.Time)
                .FirstOrDefault();
            // isShort and shares only feed the log line; they do not affect the result.
            bool halted = latest != null && latest.Type == "Halted";
            if (halted)
                log.Info("Exit held: " + symbol + " " + (isShort ? "short " : "long ") + shares + " shares, halted since " + latest.Time);
            return halted;
        }

        /// <summary>
        /// Returns at once and works on the thread pool. onHalts is called only on an OK answer,
        /// after each record's Time has been converted in place by ServerFormats.FromUtc. Failures
        /// are logged, and the callback is skipped.
        /// </summary>
        public void GetHaltsResumes(string symbol, bool notifyOnResume, Action<IEnumerable<HaltResume>> onHalts)
        {
            Task.Run(async () =>
            {
                try
                {
                    var result = await SendRequestObj<IEnumerable<HaltResume>>(_marketDataHaltsUri + "symbols=" + symbol + "&types=0,2", HttpMethod.Get, "application/json");
                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        foreach (var hr in result.Obj)
                        {
                            hr.Time = ServerFormats.FromUtc(hr.Time);

                            // For a halted symbol, a single quote subscription is taken so a later
                            // "Resume" quote can be caught in OnWebsocketMessage. The list check
                            // prevents a second subscription for the same symbol.
                            if (notifyOnResume && hr.Type == "Halted" && !_haltResumeSubscribedSymbols.Contains(hr.Symbol))
                            {
                                _haltResumeSubscribedSymbols.Add(hr.Symbol);
                                SubscribeTradeQuote("HaltResumeManager", hr.Symbol);
                            }

                        }

                        onHalts.Invoke(result.Obj);
                    }

                }
                catch (Exception ex)
                {
                    LogUserException(ex, symbol);
                }
            });
        }

        /// <summary>
        /// Returns the manager's own result; the change callback fires whether or not anything was
        /// removed.
        /// </summary>
        public bool UnsubscribeSource(string source)
        {
            try
            {
                var result = _subscriptionManager.UnsubscribeSource(source);
                _onSubscriptionsChanged?.Invoke();

                return result;
            }
            catch (Exception ex)
            {
                LogUserException(ex, source);
                return false;
            }
        }

        /// <summary>
        /// Null or empty symbols are skipped. A null list throws inside the try, is logged and
        /// returns false.
        /// </summary>
        public bool UnSubscribeTradeQuote(
            string source,
            List<string> symbols)
        {
            try
            {
                foreach (var symbol in symbols)
                {
                    if (string.IsNullOrEmpty(symbol))
                        continue;

                    _subscriptionManager.Unsubscribe(source, symbol);
                }

                _onSubscriptionsChanged?.Invoke();

                return true;
            }
            catch (Exception ex)
            {
                LogUserException(ex);
                return false;
            }
        }

        /// <summary>
        /// Entry point for every socket message. Any exception, including a JSON parse failure, is
        /// logged and the message is dropped without counting.
        /// </summary>
        private void OnWebsocketMessage(
            string message,
            ClientWebSocketWrapper cwsw
            )
        {
            try
            {
                var webSocketMessage = TryDeserializeMessage(message);
                switch (webSocketMessage)
                {
                    case null:
                        break;
                    case ConnectionMsg:
                        break;
                    case TradeQuoteMessage tqm:
                        var tradeQuote = new TradeQuote(tqm.Data);
                        // Quotes for symbols with no subscription are dropped; the return also
                        // skips the message counter.
                        var subscription = _subscriptionManager.GetSubscription(tradeQuote.Symbol);
                        if (subscription == null)
                            return;

                        var now = DateTime.UtcNow;
                        // A quote counts as a new trade only when its sequence identifier is
                        // strictly greater than the last emitted one. With nothing emitted yet, it
                        // is compared to 0.
                        var newTradeCount = tradeQuote.TradeSequenceIdentifier > (subscription.LastTradeQuote?.TradeSequenceIdentifier ?? 0);
                        // MinValue means nothing has been emitted yet, so the first quote for a
                        // symbol always passes the time check.
                        var allowed = subscription.LastTradeEmitTimeUtc == DateTime.MinValue || now >= subscription.LastTradeEmitTimeUtc.AddMilliseconds(_throttleMS);

                        // Plus listeners bypass the throttle and see every quote before the
                        // throttle decides anything.
                        if (_subscriptionManager.GetMaxMarketDataType(tradeQuote.Symbol) == MarketDataType.TradeQuotesPlus)
                            _onTradeQuotePlus?.Invoke(tradeQuote);

                        // The same per-subscription lock guards the delayed flush, so only one of
                        // the two emits a given pending quote.
                        lock (subscription.LockObj)
                        {
                            // Storing the quote first means later quotes overwrite it, so a flush
                            // always sends the newest one.
                            subscription.PendingFlushQuote = tradeQuote;

                            // Example with _throttleMS 500: last emit at 12:00:00.000, new-trade
                            // quote at 12:00:00.200, so it is not allowed. The quote becomes
                            // pending and a flush is scheduled 300 ms out, which then emits
                            // whichever quote is pending at that point.
                            if (newTradeCount && allowed)
                            {
                                subscription.PendingFlushQuote = null;
                                subscription.LastTradeEmitTimeUtc = now;
                                subscription.LastTradeQuote = tradeQuote;
                                _onTradeQuote?.Invoke(tradeQuote);
                            }
                            else
                            {
                                // At most one delayed flush is outstanding per subscription; the
                                // flag is cleared inside the continuation.
                                if (!subscription.FlushScheduled)
                                {
                                    subscription.FlushScheduled = true;

                                    var nextAllowed = subscription.LastTradeEmitTimeUtc.AddMilliseconds(_throttleMS);
                                    // A quote without a new trade sequence can arrive after the
                                    // window has already passed, which makes the delay negative;
                                    // it is clamped to zero so the flush runs at once.
                                    var delay = nextAllowed - now;

                                    // small safety for oddities
                                    if (delay < TimeSpan.Zero) delay = TimeSpan.Zero;
                                    Console.WriteLine(
                                        $"now={now:HH:mm:ss.fff}, " +
                                        $"lastEmit={subscription.LastTradeEmitTimeUtc:HH:mm:ss.fff}, " +
                                        $"nextAllowed={nextAllowed:HH:mm:ss.fff}, " +
                                        $"delayMs={delay.TotalMilliseconds}");
                                    // The continuation runs on the thread pool and invokes
                                    // _onTradeQuote while holding the subscription lock.
                                    Task.Delay(delay).ContinueWith(_ =>
                                    {
                                        lock (subscription.LockObj)
                                        {
                                            if (subscription.PendingFlushQuote != null)
                                            {
                                                var pending = subscription.PendingFlushQuote;
                                                subscription.PendingFlushQuote = null;
                                                // The actual flush time starts the next window, not
                                                // the scheduled time.
                                                subscription.LastTradeEmitTimeUtc = DateTime.UtcNow; // emit "now"
                                                subscription.LastTradeQuote = pending;
                                                _onTradeQuote?.Invoke(pending);
                                            }
                                            subscription.FlushScheduled = false;
                                        }
                                    });
                                }
                            }
                        }


                        // Called for every quote of a subscribed symbol, whether the throttle
                        // emitted it or not.
                        _subscriptionManager.Pump(tradeQuote);

                        // Only symbols added through GetHaltsResumes trigger the resume
                        // notification; a resume on any other symbol is ignored here.
                        if (tradeQuote.HaltResumeStatus =="Resume" && _haltResumeSubscribedSymbols.Contains(tradeQuote.Symbol))
                        {
                            _haltResumeSubscribedSymbols.Remove(tradeQuote.Symbol);
                            UnSubscribeTradeQuote("HaltResumeManager", new List<string>() { tradeQuote.Symbol });

                            _onHaltResume?.Invoke(new HaltStatusUpdate()
                            {
                                Symbol = tradeQuote.Symbol,
                                HaltStatus = tradeQuote.HaltResumeStatus,
                                HaltStatusTime = tradeQuote.HaltResumeTime.Value
                            });
                        }

                        break;
                    case HeartbeatMessage:
                        break;
                }

                _messageCount++;
                _lastMessageReceived = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogUserException(ex);
            }

        }

        /// <summary>
        /// JObject.Parse throws on text that is not a JSON object, and the caller's catch handles
        /// it. Null is returned when MessageType is missing, not an integer, or not a defined
        /// value. A defined type with no case here also maps to null.
        /// </summary>
        private WebSocketMessageBase? TryDeserializeMessage(string message)
        {
            var root = JObject.Parse(message);

            if (!root.TryGetValue("MessageType", out var typeToken) ||
                typeToken.Type != JTokenType.Integer)
            {
                return null;
            }

            var rawType = typeToken.Value<int>();
            if (!Enum.IsDefined(typeof(WebSocketMessageType), rawType))
            {
                return null;
            }

            return (WebSocketMessageType)rawType switch
            {
                WebSocketMessageType.Heartbeat => root.ToObject<HeartbeatMessage>(),
                WebSocketMessageType.TradeQuoteMessage => root.ToObject<TradeQuoteMessage>(),
                WebSocketMessageType.Connected => root.ToObject<ConnectionMsg>(),
                _ => null
            };
        }

        public void LogUserException(Exception ex)
        {
            LogUserException(ex, (string?)null);
        }

        /// <summary>
        /// The throttle key is the exception type plus its described text, without detail. The same
        /// failure for different symbols therefore shares one throttle slot.
        /// </summary>
        public void LogUserException(Exception ex, string? detail)
        {
            try
            {
                var text = FailureText.Describe(ex);
                int held;
                // The "E|" prefix keeps error keys apart from info and warning keys that happen to
                // carry the same text.
                if (!_logThrottle.ShouldLog("E|" + ex.GetType().Name + "|" + text, out held))
                {
                    return;
                }
                log.Error(GetLogHeader(text, WithHeldNote(detail, held)), ex);
            }
            catch (Exception) { }
        }

        public void LogUserInfo(string message)
        {
            try
            {
                int held;
                if (!_logThrottle.ShouldLog("I|" + message, out held))
                {
                    return;
                }
                log.Info(GetLogHeader(message, HeldNote(held)));
            }
            catch (Exception) { }
        }

        public void LogUserWarning(string message)
        {
            try
            {
                int held;
                // Keyed with "W|", so the same text is throttled separately from LogUserInfo.
                if (!_logThrottle.ShouldLog("W|" + message, out held))
                {
                    return;
                }
                log.Info(GetLogHeader(message, HeldNote(held)));
            }
            catch (Exception) { }
        }
        private void LogThrottledWarn(string message)
        {
            try
            {
                int held;
                if (!_logThrottle.ShouldLog("WARN|" + message, out held))
                {
                    return;
                }
                log.Warn(GetLogHeader(message, HeldNote(held)));
            }
            catch (Exception) { }
        }

        private static string? HeldNote(int held)
        {
            // Example: held 3 gives "3 more of this message were not logged since the last one";
            // held 0 gives null.
            return held > 0 ? held + " more of this message were not logged since the last one" : null;
        }

        /// <summary>
        /// Example: detail "XYZ" with held 2 gives "XYZ (2 more of this message were not logged
        /// since the last one)". A null or empty detail gives the note alone.
        /// </summary>
        private static string? WithHeldNote(string? detail, int held)
        {
            var note = HeldNote(held);
            if (note == null)
            {
                return detail;
            }
            return string.IsNullOrEmpty(detail) ? note : detail + " (" + note + ")";
        }

        /// <summary>
        /// Returns at once. The gate is stopped under the lock, and teardown then runs in the
        /// background after the old worker has finished, which can take up to its 5 s delay.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                LogUserWarning("Market Data Service Disconnected By Caller...");

                Task? oldWorker;
                int epoch;
                lock (_workerLock)
                {
                    _workerGate.Stop();
                    oldWorker = _taskConnectionManagerWorker;
                    epoch = _workerGate.Epoch;
                }

                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (oldWorker != null)
                        {
                            await oldWorker;
                        }
                        // If the epoch moved while waiting, a newer start owns the connection now,
                        // so the teardown is skipped.
                        if (_workerGate.Epoch != epoch)
                        {
                            return;
                        }

                        var ws = _ws;
                        // The pump is told to stop for this socket before the socket closes, and
                        // its stop task is awaited only afterward.
                        var pumpStopped = _subscriptionPump.Stop(ws);
                        if (ws != null && ws.Connected)
                        {
                            ws.Disconnect();
                        }
                        await pumpStopped;
                    }
                    catch (Exception ex)
                    {
                        LogUserException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                LogUserException(ex);
            }

        }

        public void Restart()
        {
            try
            {
                // StartConnectionManager returns false when the gate refuses a new epoch.
                if (StartConnectionManager())
                {
                    LogUserWarning("Market Data Service Restarted By Caller...");
                }
                else
                {
                    LogUserWarning("Market Data Service Restart Ignored, Already Running...");
                }
            }
            catch (Exception ex)
            {
                LogUserException(ex);
            }
        }

        private bool StartConnectionManager()
        {
            lock (_workerLock)
            {
                var epoch = _workerGate.TryStart();
                if (epoch == 0)
                    return false;

                // The epoch is captured so the new loop can tell when it has been superseded or
                // stopped.
                _taskConnectionManagerWorker = Task.Run(() => ConnectionManagerWorker(epoch));
                return true;
            }
        }

        internal IReadOnlyList<SymbolSourceSnapshot> GetSymbolSourceSnapshot()
        {
            return _subscriptionManager.GetSymbolSourceSnapshot();
        }

        /// <summary>
        /// Never throws: an exception is logged and reported as InternalServerError. For any 2xx
        /// response, the body is read as a WebResult&lt;T&gt; envelope and the status is forced to
        /// OK. Otherwise the raw body goes into Message and Data keeps its default.
        /// </summary>
        private async Task<WebResult<T>> SendRequest<T>(
            string url,
            HttpMethod method,
            string? contentType = null,
            string? data = null,
            bool addAuthHeaders = true)
        {
            var result = new WebResult<T>();

            try
            {
                var message = new HttpRequestMessage(method, url);
                if (addAuthHeaders)
                {
                    // Accept and Authorization are sent only with auth headers; TI-Target-Group is
                    // sent whenever a group is configured.
                    message.Headers.Add("Accept", "application/json");
                    message.Headers.Add("Authorization", "Bearer " + _accessToken);
                }

                if (!string.IsNullOrEmpty(_targetGroup))
                    message.Headers.Add("TI-Target-Group", _targetGroup);

                if (data != null)
                {
                    message.Content = new StringContent(data, Encoding.UTF8, contentType);
                    // Removes the charset parameter from Content-Type; the body is still encoded
                    // as UTF-8.
                    message.Content.Headers.ContentType.CharSet = null;
                }

                var response = await _httpClient.SendAsync(message);

                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<WebResult<T>>(await response.Content.ReadAsStringAsync());
                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    result.StatusCode = response.StatusCode;
                    result.Message = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                LogUserException(ex);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        /// <summary>
        /// Same flow as SendRequest, except the body is read into the WebResultObj&lt;T&gt;
        /// envelope, whose payload is Obj.
        /// </summary>
        private async Task<WebResultObj<T>> SendRequestObj<T>(
             string url,
             HttpMethod method,
             string? contentType = null,
             string? data = null,
             bool addAuthHeaders = true)
        {
            var result = new WebResultObj<T>();

            try
            {
                var message = new HttpRequestMessage(method, url);
                if (addAuthHeaders)
                {
                    message.Headers.Add("Accept", "application/json");
                    message.Headers.Add("Authorization", "Bearer " + _accessToken);
                }

                if (!string.IsNullOrEmpty(_targetGroup))
                    message.Headers.Add("TI-Target-Group", _targetGroup);

                if (data != null)
                {
                    message.Content = new StringContent(data, Encoding.UTF8, contentType);
                    message.Content.Headers.ContentType.CharSet = null;
                }

                var response = await _httpClient.SendAsync(message);

                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<WebResultObj<T>>(await response.Content.ReadAsStringAsync());
                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    result.StatusCode = response.StatusCode;
                    result.Message = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                LogUserException(ex);
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        private void Log(string action, string source, List<string> symbols)
        {
            var joinedSymbols = string.Join(",", symbols);
        }

        /// <summary>
        /// Each delegate is bound to this particular socket, so a pump started for an old socket
        /// keeps checking and sending on that socket only.
        /// </summary>
        private void StartSubscriptionPump(ClientWebSocketWrapper ws)
        {
            _subscriptionPump.Start(
                ws,
                () => ws.Connected,
                message => ws.SendMessageAsync(message),
                LogUserException,
                () => LogThrottledWarn("Exiting Subscription Worker On Web Socket Disconnect"));
        }

        /// <summary>
        /// The finally reports completion to the gate even when the loop throws, so a later start
        /// is not blocked by a dead worker.
        /// </summary>
        private async Task ConnectionManagerWorker(int epoch)
        {
            try
            {
                await ConnectionManagerLoop(epoch);
            }
            finally
            {
                _workerGate.Finished(epoch);
            }
        }

        /// <summary>
        /// Each pass checks the socket and reconnects if needed, then waits 5 s, so a dropped
        /// connection is noticed within about that interval. A 403 stops the loop; bad credentials
        /// and other errors are logged and retried on the next pass.
        /// </summary>
        private async Task ConnectionManagerLoop(int epoch)
        {
            while (_workerGate.IsCurrent(epoch))
            {
                try
                {
                    if (_ws == null || !_ws.Connected)
                    {
                        // A missing token time (first run or after a disconnect) or one older than
                        // an hour forces a new logon before connecting.
                        if (TIUserSession.TokenDateTime == null ||
                            ServerFormats.Now > TIUserSession.TokenDateTime.Value.AddHours(1))
                        {
                            LogUserInfo("Logging On to Broker Web Services...");
                            var requestResult = await Logon();
                            LogUserInfo("Connecting to Market Data Service...");
                        }

                        // Logon is awaited, so the gate is checked again to avoid connecting after
                        // Disconnect.
                        if (!_workerGate.IsCurrent(epoch))
                            break;

                        var mdsUrl = $"{_webSocketScheme}://{_apiServer}/MarketData/throttled-marketdata?applicationId={APPLICATION_ID}&apiKey={_apiKey}&userName={TIUserSession.UserName}&throttleMS={_throttlePlusMS}" + "&access_token=" + _accessToken;
                        if (!string.IsNullOrEmpty(_targetGroup))
                            mdsUrl += "&TI-Target-Group=" + _targetGroup;

                        // _ws is assigned before Connect, so the Connected property and
                        // OnWebsocketDisconnect see the new socket straight away.
                        var ws = _ws = ClientWebSocketWrapper.Create(mdsUrl);
                        ws.OnMessage(OnWebsocketMessage);
                        ws.OnDisconnect(OnWebsocketDisconnect);
                        await ws.Connect();
                        // If another worker replaced _ws during Connect, this socket's handlers
                        // are detached and it is closed, and this loop ends.
                        if (!ReferenceEquals(_ws, ws))
                        {
                            ws.OnMessage(null);
                            ws.OnDisconnect(null);
                            ws.Disconnect();
                            break;
                        }

                        _connectionMade = DateTime.Now;

                        LogUserInfo("Connected to Market Data Service");
                        StartSubscriptionPump(ws);

                        // The resend is one request built from parallel lists of symbols and their
                        // types, taken from the manager's effective subscriptions.
                        if (_disconnected)
                        {
                            var subscriptionSnapshot = _subscriptionManager.GetEffectiveSubscriptionsSnapshot();
                            var symbols = subscriptionSnapshot.Select(x => x.Symbol).ToList();
                            var types = subscriptionSnapshot.Select(x => x.Type).ToList();
                            _bcqSubscriptionRequests.Add(JsonConvert.SerializeObject(new MarketDataSubscription(types, symbols)));

                            _reconnectionMade = DateTime.Now;
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    _unauthorized = true;
                    _onConnection?.Invoke("Unauthorized for Market Data");
                    LogUserException(ex);
                    break;
                }
                catch (InvalidCredentialsException ex)
                {
                    LogUserException(ex);
                }
                catch (Exception ex)
                {
                    LogUserException(ex);
                }

                await Task.Delay(5000);
            }
        }

        /// <summary>
        /// Stops the pump for the socket that dropped, without waiting. Clearing TokenDateTime
        /// forces the next loop pass to log on before reconnecting.
        /// </summary>
        private void OnWebsocketDisconnect(ClientWebSocketWrapper cwsw)
        {
            _subscriptionPump.Stop(cwsw);
            _disconnected = true;
            TIUserSession.TokenDateTime = null;

            LogUserWarning("Market Data Service Disconnected, Attempting Reconnect...");
        }

        /// <summary>
        /// Wraps the message and optional data in a JSON object with user name, version and fixed
        /// broker, session and location fields.
        /// </summary>
        private string GetLogHeader(string message, object data = null)
        {
            var header = new LogHeader
            {
                userName = TIUserSession.UserName,
                version = _version,
                broker = "",
                sessionId = "1",
                location = "MDS",
                message = message,
                data = data,
            };

            return JsonConvert.SerializeObject(header);
        }

        private string Version()
        {
            // Uses the file version of the assembly that contains this class; the result is also
            // sent as applicationVersion on logon.
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
