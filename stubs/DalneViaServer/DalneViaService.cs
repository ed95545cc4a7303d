using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DalneVia.Clients.MarketData;
using DalneVia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalneViaServer
{
    /// <summary>
    /// The routes of the stand-in: logon, market-data snapshot, halts and streaming socket, the
    /// market schedule, and the broker web service (session, connect, portfolio, orders and the
    /// streaming socket). A logon needs a known user and password (401 otherwise) and a user
    /// entitled to market data (403 otherwise); the token it gives is asked for by every other
    /// route except the market schedule.
    /// </summary>
    public sealed class DalneViaService : IDisposable
    {
        private const string BROKER_PATH = "/BrokersWebService/v1/";

        private readonly MarketBook _market;
        private readonly BrokerSimulator _brokers;
        private readonly Dictionary<string, string> _passwords;
        private readonly HashSet<string> _marketDataUsers;
        private readonly ConcurrentDictionary<string, string> _userByToken = new ConcurrentDictionary<string, string>();
        private readonly StandInHttpServer _server;
        private int _nextSessionId;

        /// <param name="passwords">The known users and their passwords.</param>
        /// <param name="marketDataUsers">The users entitled to market data; the others are refused
        /// at logon.</param>
        public DalneViaService(MarketBook market, IDictionary<string, string> passwords, IEnumerable<string> marketDataUsers)
        {
            _market = market;
            _brokers = new BrokerSimulator(market);
            _passwords = new Dictionary<string, string>(passwords, StringComparer.OrdinalIgnoreCase);
            _marketDataUsers = new HashSet<string>(marketDataUsers, StringComparer.OrdinalIgnoreCase);
            _server = new StandInHttpServer(Handle);
        }

        /// <summary>
        /// How often an open socket gets a heartbeat.
        /// </summary>
        public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(15);

        public int Port => _server.Port;

        /// <summary>
        /// Listens on 127.0.0.1 at the port; port 0 takes a free one (see Port).
        /// </summary>
        public void Start(int port)
        {
            _server.Start(port);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private StandInResponse Handle(StandInRequest request)
        {
            var path = request.Path.TrimEnd('/');
            if (Is(path, "/Administration/logon") && request.Method == "POST")
                return Logon(request);
            if (Is(path, "/MarketData/snapshot"))
                return Authorized(request, user => Snapshot(request));
            if (Is(path, "/MarketData/halts"))
                return Authorized(request, user => Halts(request));
            if (Is(path, "/MarketData/throttled-marketdata"))
                return Authorized(request, user => MarketDataSocket(request));
            if (Is(path, "/Settings/market-schedule"))
                return StandInResponse.Json(MarketSchedule.For(request.Query["markets"], DateTime.UtcNow));
            if (path.StartsWith(BROKER_PATH, StringComparison.OrdinalIgnoreCase))
                return Authorized(request, user => Broker(request, user, path.Substring(BROKER_PATH.Length)));
            return StandInResponse.Error(HttpStatusCode.NotFound, "No such route: " + request.Path);
        }

        private static bool Is(string path, string route)
        {
            return path.Equals(route, StringComparison.OrdinalIgnoreCase);
        }

        private StandInResponse Logon(StandInRequest request)
        {
            var logon = JObject.Parse(request.Body);
            var userName = logon.Value<string>("userName") ?? "";
            var password = logon.Value<string>("password") ?? "";
            if (!_passwords.TryGetValue(userName, out var known) || known != password)
                return StandInResponse.Error(HttpStatusCode.Unauthorized, "Invalid credentials");
            if (!_marketDataUsers.Contains(userName))
                return StandInResponse.Error(HttpStatusCode.Forbidden, "Not entitled to market data");

            var token = Guid.NewGuid().ToString("N");
            _userByToken[token] = userName;
            return StandInResponse.Result(new
            {
                Token = token,
                UserName = userName,
                SessionId = Interlocked.Increment(ref _nextSessionId).ToString()
            });
        }

        /// <summary>
        /// Runs the route for the user of the request's token (a bearer header, or the
        /// access_token or api_key of a socket address); an unknown token gets 401.
        /// </summary>
        private StandInResponse Authorized(StandInRequest request, Func<string, StandInResponse> route)
        {
            var token = request.BearerToken ?? request.Query["access_token"] ?? request.Query["api_key"];
            if (token == null || !_userByToken.TryGetValue(token, out var user))
                return StandInResponse.Error(HttpStatusCode.Unauthorized, "Unknown or missing token");
            return route(user);
        }

        private StandInResponse Snapshot(StandInRequest request)
        {
            var snapshots = new List<TradeQuoteSnapshot>();
            foreach (var symbol in (request.Query["symbols"] ?? "").Split(','))
            {
                var quote = _market.Find(symbol.Trim());
                if (quote == null)
                    continue;
                lock (_market.Lock)
                {
                    snapshots.Add(new TradeQuoteSnapshot
                    {
                        Time = quote.TradeTimeUtc,
                        Type = "TradeQuote",
                        Symbol = quote.Symbol,
                        ReportingExchange = quote.Exchange,
                        Last = quote.Last,
                        Size = quote.TradeSize,
                        TickVolume = quote.TradeSequence,
                        TotalVolume = quote.Volume,
                        Open = quote.Open,
                        High = quote.High,
                        Low = quote.Low,
                        BidSize = quote.BidSize,
                        Bid = quote.Bid,
                        AskSize = quote.AskSize,
                        Ask = quote.Ask
                    });
                }
            }
            return StandInResponse.Result(snapshots);
        }

        /// <summary>
        /// The halt status of each symbol asked for that the market holds: one record a symbol,
        /// its latest halt or resume, of the types asked for (types=, type ids; all when none
        /// are named). The stand-in's market never halts, so each symbol's record is a resume
        /// (type id 2, "Resumed") at the start of the day at its last price.
        /// </summary>
        private StandInResponse Halts(StandInRequest request)
        {
            var types = (request.Query["types"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
            var records = new List<HaltResume>();
            if (types.Count == 0 || types.Contains("2"))
            {
                foreach (var symbol in (request.Query["symbols"] ?? "").Split(','))
                {
                    var quote = _market.Find(symbol.Trim());
                    if (quote == null)
                        continue;
                    lock (_market.Lock)
                    {
                        records.Add(new HaltResume
                        {
                            Id = records.Count + 1,
                            Exchange = quote.Exchange,
                            Symbol = quote.Symbol,
                            TypeId = 2,
                            Type = "Resumed",
                            Reason = "",
                            Price = quote.Last,
                            Time = DateTime.UtcNow.Date
                        });
                    }
                }
            }
            return StandInResponse.Json(new { Obj = records, StatusCode = (int)HttpStatusCode.OK, Message = "" });
        }

        private StandInResponse MarketDataSocket(StandInRequest request)
        {
            int.TryParse(request.Query["throttleMS"], out var throttleMs);
            return StandInResponse.Accept(webSocket =>
                new MarketDataStream(_market, new SocketChannel(webSocket, HeartbeatInterval), throttleMs).Run());
        }

        /// <summary>
        /// Routes "{broker}/{Paper|Live}/{action}" for the user.
        /// </summary>
        private StandInResponse Broker(StandInRequest request, string user, string route)
        {
            var parts = route.Split(new[] { '/' }, 3);
            if (parts.Length < 3 || !(parts[1].Equals("Paper", StringComparison.OrdinalIgnoreCase) || parts[1].Equals("Live", StringComparison.OrdinalIgnoreCase)))
                return StandInResponse.Error(HttpStatusCode.NotFound, "No such route: " + request.Path);

            var book = _brokers.Book(user, parts[0], parts[1]);
            switch (parts[2].ToLowerInvariant())
            {
                case "active-session":
                    return StandInResponse.Result(new BrokerActiveUserSession
                    {
                        UserName = user,
                        Instance = book.Instance,
                        CreatedWhen = book.CreatedWhen,
                        UpdatedWhen = DateTime.UtcNow
                    });
                case "connect":
                    // The stand-in's accounts need no sign-in at a broker.
                    return StandInResponse.Result(new BrokerConnectResult
                    {
                        TargetInstance = book.Instance,
                        Connected = true,
                        Message = "Connected",
                        BrokerUserSessionId = book.SessionId
                    });
                case "disconnect":
                    return StandInResponse.Result(new BrokerConnectResult { TargetInstance = book.Instance, Connected = false, Message = "Disconnected" });
                case "remove-token":
                    return StandInResponse.Result(true);
                case "save-linked-accounts":
                    book.SaveLinkedAccounts(JObject.Parse(request.Body).Value<string>("data"));
                    return StandInResponse.Result(true);
                case "portfolio-linked":
                    var linked = book.Accounts(true);
                    return linked.Count == 0
                        ? StandInResponse.Error(HttpStatusCode.NotFound, "No linked account")
                        : StandInResponse.Result(linked);
                case "portfolio-all":
                    return StandInResponse.Result(book.Accounts(false));
                case "orders/place":
                    return StandInResponse.Result(new BrokerOrderResponse { Message = book.Place(OrderRequest(request)) });
                case "orders/modify":
                    return StandInResponse.Result(new BrokerOrderResponse { Message = book.Modify(OrderRequest(request)) });
                case "orders/cancel":
                    return StandInResponse.Result(new BrokerOrderResponse { Message = book.Cancel(OrderRequest(request)) });
                case "streaming":
                    return StandInResponse.Accept(webSocket => book.Stream(new SocketChannel(webSocket, HeartbeatInterval)));
                default:
                    return StandInResponse.Error(HttpStatusCode.NotFound, "No such route: " + request.Path);
            }
        }

        private static BrokerOrderRequest OrderRequest(StandInRequest request)
        {
            return JsonConvert.DeserializeObject<BrokerOrderRequest>(request.Body, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
        }
    }
}
