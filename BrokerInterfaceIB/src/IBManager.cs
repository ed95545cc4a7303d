/*
 * Connects the host to TWS or IB Gateway through the IBApi socket client, turning host calls into
 * requests and EWrapper callbacks into host objects and events. Connect opens the socket and
 * starts a thread that pumps EReader messages. Once connectAck and nextValidId have both arrived,
 * SendInitialRequests loads accounts, ids, executions, orders, positions and allocation profiles,
 * and starts a one-second connection check. Orders, accounts, feeds and PnL requests live in
 * shared collections keyed by ids this class hands out. Strategy entries first fetch contract
 * details and market rules to learn the price step, then send the entry with its exit orders as
 * one group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.ExceptionServices;
using System.Globalization;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.XML;
using CyleNia.Extensions;
using CyleNia.TIProData;
using EvvoTia;
using IBApi;
using System.Windows.Forms;
using CyleNia;

namespace BrokerInterfaceIB
{
    /// <summary>
    /// Serves as the host's broker object and as the EWrapper that IBApi calls back into, so every
    /// callback below lands on this instance. Callbacks run on the message thread started by the
    /// private Connect, while host calls arrive on their own threads, and both read and change the
    /// same collections and flags. EWrapper members with empty bodies ignore that kind of message.
    /// </summary>
    public class IBManager : BrokerManager, IBroker, IBrokerInit, EWrapper, IReconnectsQuietly
    {
        /// <summary>
        /// Host-facing factory: the host receives a one-item list holding a new manager. The
        /// argument is cast directly to IMainProgram, so an object of another type raises
        /// InvalidCastException here rather than giving an empty list.
        /// </summary>
        public static IList<object> GetBrokerExtensions(object robotProgram)
        {
            // pass a list of object here that should be added as extension to robot
            return new List<object>
            {
                new IBManager((IMainProgram)robotProgram)
            };
        }

        /// <summary>
        /// Short code returned by InternalCode and embedded in _loggingPrefix, so usage records
        /// read "BPLUS.IBR.&lt;message&gt;".
        /// </summary>
        private static readonly string INTERNAL_CODE = "IBR";

        /// <summary>
        /// Exposed through Hostname. The private Connect takes the host from GetHostName instead,
        /// so setting this does not change where the socket connects.
        /// </summary>
        private string _hostname = "localhost";
        private EClientSocket _clientSocket;
        /// <summary>
        /// Starts as the enum's zero value. GetConnectionDetailsFromSettings or the connect dialog
        /// replaces it, and GetPort turns it into a port number.
        /// </summary>
        private TwsConnectionType _twsConnectionType = 0;
        /// <summary>
        /// -1 means no client id has been chosen yet. GetConnectionDetailsFromSettings refuses
        /// negative ids, so a stored -1 sends the public Connect to the dialog.
        /// </summary>
        private int _clientid = -1;

        /// <summary>
        /// Next order id to hand out. nextValidId overwrites it on every connection, and
        /// orderStatus pushes it forward when TWS reports a higher id. GetOrderId returns the value
        /// and then increments it.
        /// </summary>
        private int _currentOrderId = 0;
        /// <summary>
        /// Shared counter for request ids other than orders. Market data feeds, contract detail
        /// requests, the executions request and the snapshot request all draw from it, so each of
        /// those ids is distinct within one manager. It is not reset on disconnect.
        /// </summary>
        private int _currentTickId = 1;

        /// <summary>
        /// This manager's view of the connection, kept apart from EClientSocket.IsConnected(). The
        /// timer, the error callbacks and Connect compare the two, raise Connected or Disconnected
        /// when they differ, and then align this flag.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Source of request ids for reqAccountUpdatesMulti. Disconnect resets it to 0 together
        /// with _accountUpdateMultiIds.
        /// </summary>
        private int _currentAccountUpdateMultiId = 0;
        /// <summary>
        /// Next request id for reqPnLSingle in position(). Disconnect resets it to 0 together with
        /// both PositionData maps.
        /// </summary>
        private int _currentPnLSingleReqId = 0;

        /// <summary>
        /// Accounts known while connected. AddAccountIfRequired adds to it only while the socket is
        /// connected, and lookups by name take the first or single match.
        /// </summary>
        private HashSet<Account> _accounts = new HashSet<Account>();
        /// <summary>
        /// Every order this manager created or learned about from TWS. Callbacks find entries by
        /// comparing OrderId with the string form of the integer id that TWS sends.
        /// </summary>
        private HashSet<IBTradeOrder> _orders = new HashSet<IBTradeOrder>();
        private Dictionary<string, Instrument> _instruments = new Dictionary<string, Instrument>();
        private Dictionary<Instrument, Position> _positions = new Dictionary<Instrument, Position>();
        /// <summary>
        /// Maps each ticker id to its instrument for feeds started by StartMarketFeed. tickPrice
        /// ignores ticks for ids not in this map, and Connect clears it before each new connection.
        /// </summary>
        private Dictionary<int, Instrument> _tickFeeds = new Dictionary<int, Instrument>();
        private Account _defaultAccount = null;
        private HashSet<OcaGroup> _ocaGroups = new HashSet<OcaGroup>();
        /// <summary>
        /// Set by positionEnd. Before it, position and portfolio callbacks write share counts
        /// directly. After it, UpdatePosition leaves shares alone and execDetails adjusts them from
        /// fills instead.
        /// </summary>
        private bool _receivedPositionsEnd = false;
        /// <summary>
        /// Set by openOrderEnd. GetTradeOrder flags orders first seen before it as
        /// CreatedPriorToConnection.
        /// </summary>
        private bool _receivedOpenOrderEnd = false;
        /// <summary>
        /// Becomes true at the first call of the private Connect and is never cleared. It lets
        /// ReconnectQuietly reuse the in-memory type and client id even when the stored settings
        /// are invalid.
        /// </summary>
        private bool _connectionDetailsKnown = false;
        /// <summary>
        /// Maps each reqAccountUpdatesMulti request id to its account name. accountUpdateMultiEnd
        /// uses it to name the account, and CancelAccountUpdateMulti uses it to cancel every
        /// subscription.
        /// </summary>
        private Dictionary<int, string> _accountUpdateMultiIds = new Dictionary<int, string>();
        /// <summary>
        /// Maps each reqPnLSingle request id to its PositionData, so pnlSingle knows which holding
        /// a reply belongs to.
        /// </summary>
        private Dictionary<int, PositionData> _positionData = new Dictionary<int, PositionData>();
        /// <summary>
        /// Reverse of _positionData. PositionData equality ignores Shares, so a later report for
        /// the same account, type and symbol finds the request id of the first report here even
        /// when its share count changed.
        /// </summary>
        private Dictionary<PositionData, int> _positionDataReverse = new Dictionary<PositionData, int>();

        /// <summary>
        /// Exchanges whose positions are accepted. position and updatePortfolio drop contracts
        /// whose Exchange is set and is not a key here. Only the keys are consulted; the values are
        /// never read.
        /// </summary>
        private Dictionary<string, bool> _allowedExchanges = new Dictionary<string, bool>() { {"NYSE", true }, { "NASDAQ", true }, { "AMEX", true }, { "ARCA", true }, { "PINK", true }, { "BATS", true }, { "ISLAND", true } };

        /// <summary>
        /// Time the last missing-data error on the snapshot ticker was recorded. It is null until
        /// the first such error and again after Disconnect.
        /// </summary>
        private DateTime? _lastMissingDataWarning = null;

        /// <summary>
        /// Handshake flags, reset by the private Connect before each attempt. connectAck and
        /// nextValidId each set their own flag, and whichever arrives second calls
        /// SendInitialRequests. _initialRequestsSent keeps that to one run per connection.
        /// </summary>
        private bool _receivedNextValidId = false;
        private bool _receivedConnectionAck = false;
        private bool _initialRequestsSent = false;
        /// <summary>
        /// Ticker id of the snapshot request made in SendInitialRequests. error() compares incoming
        /// ids with it.
        /// </summary>
        private int _requiredDataTickId;
        /// <summary>
        /// One signal object shared by the socket and every EReader. The reader signals when
        /// messages are queued, and the pump thread in Connect waits on it before calling
        /// processMsgs.
        /// </summary>
        private EReaderMonitorSignal _ibSignal = new EReaderMonitorSignal();

        private readonly string _loggingPrefix = $"BPLUS.{INTERNAL_CODE}";

        /// <summary>
        /// One-second poll started by SendInitialRequests and handled by
        /// _connectionCheckTimer_Elapsed.
        /// </summary>
        private System.Timers.Timer _connectionCheckTimer = new System.Timers.Timer();

        public event ConnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event MessageSentHandler MessageSent;
        public event OrderSentHandler OrderCreated;
        public event OrderUpdatedHandler OrderUpdated;
        public event ExecutionReportedHandler ExecutionReported;
        public event CommissionReportedHandler CommissionReported;
        public event AccountReceivedHandler AccountReceived;
        public event AccountsCompleteHandler AccountsComplete;
        public event AccountDownloadHandler AccountDownload;
        public event PositionUpdatedHandler PositionUpdated;
        public event PositionsEndHandler PositionsEnd;
        public event ExecutionsEndHandler ExecutionsEnd;
        public event AccountUpdatedHandler AccountUpdated;
        public event PriceTickHandler PriceTick;
        public event OcaGroupReceivedHandler OcaGroupReceived;
        public event DebugStatusChangedHandler DebugStatusChanged;
        public event AllocationProfilesReceivedHandler AllocationProfilesReceived;

        private readonly int FA_DATA_TYPE_PROFILES = 2; //!< identifier to get/set Financial Advisor profiles
        /// <summary>
        /// Maps each contract detail request id to the order request waiting on it.
        /// RequestContractDetails adds entries, and contractDetails removes them once a market rule
        /// id is found.
        /// </summary>
        private Dictionary<int, OrderDetail> _contractDetailOrders = new Dictionary<int, OrderDetail>();
        /// <summary>
        /// Holds the arguments of a strategy entry while contract details and market rules are
        /// fetched. Once the rule is known, they are passed back to the public SubmitOrders
        /// unchanged.
        /// </summary>
        private class OrderDetail { public Account Account { get; set; } public Instrument Instrument { get; set; } public RowData RowData { get; set; } public TradingStrategy TradingStrategy { get; set; } }

        /// <summary>
        /// Order requests waiting for a market rule's price increments, queued per rule id. Several
        /// instruments that share one rule are all sent when a single marketRule reply arrives.
        /// </summary>
        private readonly Dictionary<int, Queue<OrderDetail>> _marketRuleRequests = new Dictionary<int, Queue<OrderDetail>>();
        /// <summary>
        /// Price increments per market rule id, cached from marketRule replies. When
        /// contractDetails finds a cached entry, it skips reqMarketRule.
        /// </summary>
        private readonly Dictionary<int, IBApi.PriceIncrement[]> _marketRulePriceIncrements = new Dictionary<int, IBApi.PriceIncrement[]>();

        private readonly int MISSING_DATA_SUBSCRIPTION_ERROR_CODE = 354;

        /// <summary>
        /// Minimum number of minutes between two recorded missing-data errors in error().
        /// </summary>
        private int _maxMissingDataWarningFrequencyMinutes = 5;

        /// <summary>
        /// Field codes compared in tickPrice. Any other field still reaches PriceTick, labelled as
        /// a trade price.
        /// </summary>
        private readonly int TICK_PRICE_FIELD_LAST_PRICE = 4;
        private readonly int TICK_PRICE_FIELD_BID_PRICE = 1;
        private readonly int TICK_PRICE_FIELD_ASK_PRICE = 2;

        /// <summary>
        /// Creates the socket with this instance as its EWrapper, so all IBApi callbacks arrive on
        /// methods of this class. The socket also gets _ibSignal, which the EReader in Connect
        /// shares.
        /// </summary>
        public IBManager(IMainProgram robotProgram)
        {
            _clientSocket = new EClientSocket(this, _ibSignal);
        }

        public bool ProvidesPositionPL()
        {
            return false;
        }

        public bool ProvidesPreviousDayUnrealizedProfit()
        {
            return false;
        }

        public void ChangeDebugStatus(bool enabled)
        {
            DebugStatusChanged?.Invoke(this, enabled);
        }

        /// <summary>
        /// Subscribes to streaming data once per instrument: if any ticker id already maps to an
        /// equal instrument, nothing is sent. Otherwise a new tick id is drawn and recorded before
        /// reqMktData, so that the first tickPrice can already resolve it. Contract builds the
        /// contract with SMART routing.
        /// </summary>
        public void StartMarketFeed(Instrument instrument)
        {
            if (_tickFeeds.ContainsValue(instrument))
            {
                return;
            }

            var tickerId = GetTickId();

            _tickFeeds.Add(tickerId, instrument);
            _clientSocket.reqMktData(tickerId, Contract(instrument), "", false, false, null);
        }

        /// <summary>
        /// Logs the request even when the instrument has no feed. It then cancels the subscription
        /// of the first ticker id mapped to the instrument.
        /// </summary>
        public void StopMarketFeed(Instrument instrument)
        {
            SendMessage($"Stopping market feed for {instrument.Symbol}");

            if (_tickFeeds.ContainsValue(instrument))
            {
                var kvp = _tickFeeds.Where(x => x.Value == instrument).ToList();
                if (kvp.Count() > 0)
                {
                    var tickerId = kvp.First().Key;
                    _clientSocket.cancelMktData(tickerId);
                }
            }
        }

        /// <summary>
        /// Looks the instrument up through the host, then overwrites this manager's cache entry for
        /// the symbol with the caller's object. The key is the symbol alone, so instruments that
        /// share a symbol but not a security type share one slot.
        /// </summary>
        public void InstrumentUpdate(Instrument instrument)
        {
            GetInstrument(instrument.Symbol, instrument.SecType);
            _instruments[instrument.Symbol] = instrument;
        }

        public void RobotClosing()
        {
            Disconnect();
        }

        public void ResetConnection()
        {
            Disconnect();
        }

        /// <summary>
        /// Places a single order from explicit arguments, optionally with exit orders attached as
        /// its children. The order is built in full before the connection check. On success the
        /// IBTradeOrder is tracked in _orders, OrderCreated is raised for each exit order and then
        /// for the main order, and all IB orders go out in one burst.
        /// </summary>
        public void SubmitOrder(Account account, string symbol, bool buy, TradeType tradeType, decimal shares, decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null, DateTime? goodAfterTime = null, int? localOrderId = null, OcaGroup ocaGroup = null, DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null, TradeOrderSource source = default(TradeOrderSource), string secType = "STK", string timeInForce = "GTC")
        {
            // Stops here, with a message, when TestBuildGuard refuses live orders for this
            // account. Nothing is built or tracked.
            if (RefusedAsTestBuild(account))
            {
                return;
            }

            SendMessage($"[SubmitOrder-IB] Got order for {symbol}, buy={buy.ToString()}, tradetype={tradeType.ToString()}, source={source.ToString()}");

            var id = GetOrderId();
            var instrument = GetInstrument(symbol, secType);
            var order = new IBApi.Order();
            order.Action = buy ? "BUY" : "SELL";
            order.Account = account.Name;
            order.OrderId = id;
            order.TotalQuantity = shares;
            order.Tif = timeInForce;
            // Without a strategy, orders are allowed outside regular trading hours.
            order.OutsideRth = strategy != null ? strategy.OutsideRth : true;
            if (strategy != null)
            {
                order.OrderRef = strategy.Name;
            }
            else
            {
                order.OrderRef = source.ToString();
            }

            var tradeOrder = new IBTradeOrder();
            tradeOrder.Account = account;
            tradeOrder.Instrument = instrument;
            tradeOrder.Order = order;
            tradeOrder.LocalOrderId = order.OrderId.ToString();
            tradeOrder.Broker = this;
            tradeOrder.Buy = order.Action == "BUY";
            tradeOrder.TradeType = tradeType;
            tradeOrder.OrderReference = order.OrderRef;
            tradeOrder.Source = source;
            order.Transmit = true;


            if (strategy != null)
            {
                tradeOrder.TradingStrategy = strategy;
            }

            // Market needs no price. Limit puts the limit in LmtPrice, Stop puts the trigger in
            // AuxPrice and sets TriggerMethod, and StopLimit uses both fields. A priced type whose
            // needed price is null matches no branch.
            if (tradeType == TradeType.Market)
            {
                order.OrderType = "MKT";
            }
            else if (tradeType == TradeType.Limit && limitPrice != null)
            {
                order.OrderType = "LMT";
                order.LmtPrice = (double)limitPrice.Value;
                tradeOrder.LimitPrice = limitPrice;
            }
            else if (tradeType == TradeType.Stop && stopPrice != null)
            {
                order.OrderType = "STP";
                order.TriggerMethod = 2;
                order.AuxPrice = (double)stopPrice.Value;
                tradeOrder.StopPrice = stopPrice;
            }
            else if (tradeType == TradeType.StopLimit && limitPrice != null & stopPrice != null)
            {
                order.OrderType = "STP LMT";
                order.LmtPrice = (double)limitPrice.Value;
                order.AuxPrice = (double)stopPrice.Value;
                tradeOrder.StopPrice = stopPrice;
            }

            if (ocaGroup != null)
            {
                order.OcaGroup = ocaGroup.Name;
                tradeOrder.OcaGroup = ocaGroup;
            }

            // The good-after time is converted to UTC and written as "yyyyMMdd HH:mm:ss UTC".
            // Every time field this class sends uses this same text form.
            if (goodAfterTime != null)
            {
                var utc = goodAfterTime.Value.ToUtc();
                var textUtc = utc.ToString("yyyyMMdd HH:mm:ss") + " UTC";
                order.GoodAfterTime = textUtc;
                tradeOrder.GoodAfterTime = goodAfterTime;
            }

            // An end time switches Tif to GTD regardless of the timeInForce argument.
            if (goodUntilTime != null)
            {
                var utc = goodUntilTime.Value.ToUtc();
                var textUtc = utc.ToString("yyyyMMdd HH:mm:ss") + " UTC";
                order.GoodTillDate = textUtc;
                order.Tif = "GTD";
                tradeOrder.GoodUntilTime = goodUntilTime;
            }

            // When the socket exists but is not connected, the method returns before anything is
            // tracked or any event is raised. The order id drawn above is then skipped.
            if (_clientSocket != null && !_clientSocket.IsConnected())
            {
                SendMessage($"Tried to send order for {instrument.Symbol} but IB Client is not connected");
                return;
            }

            this._orders.Add(tradeOrder);

            var ibOrders = new List<IBApi.Order>();
            ibOrders.Add(order);

            // Bracket handling: the parent is held with Transmit false. Each exit order gets its
            // own id and a ParentId pointing at the parent. Matching OrderId, LocalOrderId and
            // BrokerOrderId strings are written back onto the caller's TradeOrder.
            if (exitOrders != null)
            {
                order.Transmit = false;

                foreach (var exitOrder in exitOrders)
                {
                    var ibOrder = GetOrderFromTradeOrder(exitOrder);
                    ibOrder.ParentId = order.OrderId;
                    exitOrder.OrderId = ibOrder.OrderId.ToString();
                    exitOrder.LocalOrderId = ibOrder.OrderId.ToString();
                    exitOrder.BrokerOrderId = ibOrder.OrderId.ToString();
                    ibOrders.Add(ibOrder);

                    exitOrder.Broker = this;
                    // Wraps the caller's exit order together with its IB order, so callbacks can
                    // find it in _orders by id.
                    var to = new IBTradeOrder(exitOrder, ibOrder);
                    _orders.Add(to);

                    OrderCreated?.Invoke(this, exitOrder);
                }
            }

            if(this.OrderCreated != null)
            {
                this.OrderCreated.Invoke(this, tradeOrder);
            }

            // Only the last order in the list transmits. In IBApi a child with Transmit true
            // releases the whole held group, so with exits the parent and all children go live
            // together. Without exits the list holds just the parent, which keeps Transmit true.
            ibOrders.Last().Transmit = true;
            foreach (var ibOrder in ibOrders)
            {
                 _clientSocket.placeOrder(ibOrder.OrderId, Contract(instrument), ibOrder);
            }
            // Usage record of the main order: symbol, side, quantity, type, limit, aux price and
            // good-after text.
            RecordUseCase($"SubmitOrder.{instrument.Symbol},{order.Action},{order.TotalQuantity.ToString()},{order.OrderType},{order.LmtPrice.ToString()},{order.AuxPrice.ToString()},{order.GoodAfterTime}");
        }

        /// <summary>
        /// Changes or cancels a tracked order. The tracked IBTradeOrder is found by OrderId, and an
        /// unknown id does nothing. UpdateOrder copies the new prices and quantity into the held IB
        /// order. The order is then either cancelled or placed again under the same id, which IBApi
        /// treats as a modification.
        /// </summary>
        public void ModifyOrder(TradeOrder order)
        {
            if (RefusedAsTestBuild(order?.Account))
            {
                return;
            }

            IBTradeOrder toOrder = null;

            var toOrders = _orders.Where(x => x.OrderId == order.OrderId).ToList();
            if (toOrders.Count() > 0)
            {
                toOrder = toOrders.First();

                var qtyBefore = order.Shares;
                
                UpdateOrder(toOrder, order);

                // A tracked share count of zero turns the change into a cancel.
                if (toOrder.Shares == 0)
                {
                    SendMessage($"[IB-ModifyOrder] Canceling order for {toOrder.Instrument.Symbol} with orderid {toOrder.Order.OrderId.ToString()}, prior shares={qtyBefore}, new shares={toOrder.Shares}");
                    this._clientSocket.cancelOrder(toOrder.Order.OrderId, "");
                }
                else
                {
                    SendMessage($"[IB-ModifyOrder] Modifying order for {toOrder.Instrument.Symbol} with orderid {toOrder.Order.OrderId.ToString()}");
                    _clientSocket.placeOrder(toOrder.Order.OrderId, Contract(toOrder.Instrument), toOrder.Order);
                }
            }
        }

        /// <summary>
        /// Copies at most one price change into the held IB order, chosen by the tracked trade
        /// type: the limit price for Limit, the stop price for Stop, or the trail distance into
        /// AuxPrice for TrailingStop. The good-after branch is reached only when none of those
        /// matched, e.g. a Limit order with a null new limit price. The quantity is always
        /// replaced.
        /// </summary>
        private void UpdateOrder(IBTradeOrder order, TradeOrder updatedOrder)
        {
            if (order.TradeType == TradeType.Limit && updatedOrder.LimitPrice != null)
            {
                order.Order.LmtPrice = (double)(updatedOrder.LimitPrice.Value);
            }
            else if (order.TradeType == TradeType.Stop && updatedOrder.StopPrice != null)
            {
                order.Order.AuxPrice = (double)(updatedOrder.StopPrice.Value);
            }
            else if (order.TradeType == TradeType.TrailingStop && updatedOrder.TrailingStopDistance != null)
            {
                order.Order.AuxPrice = (double)updatedOrder.TrailingStopDistance.Value;
            }
            else if (updatedOrder.GoodAfterTime != null)
            {
                var utc = updatedOrder.GoodAfterTime.Value.ToUtc();
                var textUtc = utc.ToString("yyyyMMdd HH:mm:ss") + " UTC";
                order.Order.GoodAfterTime = textUtc;
                order.GoodAfterTime = updatedOrder.GoodAfterTime;
            }

            order.Order.TotalQuantity = updatedOrder.Shares;
            // OpenClose is sent as an empty string on every modification.
            order.Order.OpenClose = "";
        }

        /// <summary>
        /// Builds an IB exit order from a host TradeOrder for SubmitOrder's bracket. Each call
        /// draws a fresh order id, and Tif is fixed at GTC. The price mapping mirrors SubmitOrder,
        /// including TriggerMethod on stop types. Account, ParentId and Transmit are left to the
        /// caller.
        /// </summary>
        private Order GetOrderFromTradeOrder(TradeOrder tradeOrder)
        {
            var ibOrder = new IBApi.Order();
            ibOrder.Action = tradeOrder.Buy ? "BUY" : "SELL";
            ibOrder.TotalQuantity = tradeOrder.Shares;
            ibOrder.Tif = "GTC";
            ibOrder.OutsideRth = tradeOrder.TradingStrategy != null ? tradeOrder.TradingStrategy.OutsideRth : true;
            ibOrder.OrderId = GetOrderId();
            if (tradeOrder.TradeType == TradeType.Market)
            {
                ibOrder.OrderType = "MKT";
            }
            else if (tradeOrder.TradeType == TradeType.Limit && tradeOrder.LimitPrice != null)
            {
                ibOrder.OrderType = "LMT";
                ibOrder.LmtPrice = (double)(tradeOrder.LimitPrice.Value);
            }
            else if (tradeOrder.TradeType == TradeType.Stop && tradeOrder.StopPrice != null)
            {
                ibOrder.TriggerMethod = 2;
                ibOrder.OrderType = "STP";
                ibOrder.AuxPrice = (double)(tradeOrder.StopPrice.Value);
            }
            else if (tradeOrder.TradeType == TradeType.StopLimit && tradeOrder.LimitPrice != null && tradeOrder.StopPrice != null)
            {
                ibOrder.TriggerMethod = 2;
                ibOrder.OrderType = "STP LMT";
                ibOrder.LmtPrice = (double)(tradeOrder.LimitPrice.Value);
                ibOrder.AuxPrice = (double)(tradeOrder.StopPrice.Value);
            }
            return ibOrder;
        }

        public string Name()
        {
            return "Interactive Brokers";
        }

        public string InternalCode()
        {
            return INTERNAL_CODE;
        }

        public void BrokerInit()
        {

        }

        /// <summary>
        /// True only when the socket exists, the socket reports a connection, and this manager has
        /// recorded one. A socket that is open but not yet confirmed through nextValidId, an error
        /// callback or the timer reads as not connected.
        /// </summary>
        public bool IsConnected()
        {
            if (_clientSocket != null && _clientSocket.IsConnected() && _isConnected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the RowData of the newest tracked order, by Created, on the same symbol and
        /// account. When none exists and a strategy name is given, it looks instead for the newest
        /// order on the symbol whose OrderReference equals that name. Returns null when neither
        /// search matches; an empty name skips the second search.
        /// </summary>
        private RowData GetAlertRowData(Instrument instrument, Account account, string StrategyName = "")
        {
            RowData alertData = null;

            var tos = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
            if (tos.Count() > 0)
            {
                alertData = tos.OrderByDescending(x => x.Created).First().RowData;
            }
            else
            {
                if (StrategyName != "")
                {
                    tos = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.OrderReference == StrategyName).ToList();
                    if (tos.Count() > 0)
                    {
                        alertData = tos.OrderByDescending(x => x.Created).First().RowData;
                    }
                }
            }
            return alertData;
        }

        /// <summary>
        /// Same two-step search as GetAlertRowData, returning the matched order's TradingStrategy
        /// instead of its RowData.
        /// </summary>
        private TradingStrategy GetStrategyIfPossible(Instrument instrument, Account account, string StrategyName = "")
        {
            TradingStrategy strategy = null;
            var tos = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
            if (tos.Count() > 0)
            {
                strategy = tos.OrderByDescending(x => x.Created).First().TradingStrategy;
            }
            else
            {
                if (StrategyName != "")
                {
                    tos = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.OrderReference == StrategyName).ToList();
                    if (tos.Count() > 0)
                    {
                        strategy = tos.OrderByDescending(x => x.Created).First().TradingStrategy;
                    }
                }
            }
            return strategy;
        }

        /// <summary>
        /// Resolves the instrument through the current trading host. With no host it returns null.
        /// </summary>
        private Instrument GetInstrument(string symbol, string secType)
        {
            ITradingHost Host = RobotUtils.Current;

            if (Host != null)
            {
                return Host.GetInstrument(symbol, secType);
            }

            return null;
        }

        /// <summary>
        /// True only when a trading host is present and Robot.OPTIMA is set. The result is passed
        /// to ConnectForm.
        /// </summary>
        private bool isOptima()
        {
            ITradingHost Host = RobotUtils.Current;
            return Host != null && Robot.OPTIMA;
        }

        /// <summary>
        /// Returns the tracked order for an openOrder callback, creating and tracking a new one
        /// when the id is unknown. It then refreshes every field from the IB contract, order and
        /// state. GetTradeType and GetTradeOrderStatus map the type and status. The two lookup
        /// helpers supply strategy and row data, using OrderRef as the strategy name.
        /// </summary>
        private IBTradeOrder GetTradeOrder(int orderId, Contract contract, Order order, OrderState orderState)
        {
            IBTradeOrder tradeOrder;
            List<IBTradeOrder> tos = _orders.Where(x => x.OrderId == orderId.ToString()).ToList();
            if (tos.Count() > 0)
            {
                tradeOrder = tos.Single();
            }
            else
            {
                tradeOrder = new IBTradeOrder();
                tradeOrder.Created = DateTime.Now;
                // Orders first learned of before openOrderEnd are marked as existing prior to this
                // connection.
                tradeOrder.CreatedPriorToConnection = !this._receivedOpenOrderEnd;
                this._orders.Add(tradeOrder);
            }

            var account = GetAccountFromName(order.Account);
            tradeOrder.OrderId = orderId.ToString();
            tradeOrder.LocalOrderId = orderId.ToString();
            // A new Instrument built from the contract replaces any host instrument the order
            // held.
            tradeOrder.Instrument = new Instrument(contract.Symbol, contract.SecType);
            tradeOrder.TradeType = GetTradeType(order.OrderType);
            tradeOrder.Status = GetTradeOrderStatus(orderState.Status);
            tradeOrder.TradingStrategy = GetStrategyIfPossible(tradeOrder.Instrument, account, order.OrderRef);
            tradeOrder.RowData = GetAlertRowData(tradeOrder.Instrument, account, order.OrderRef);
            tradeOrder.Buy = order.Action == "BUY";
            tradeOrder.LimitPrice = (decimal)order.LmtPrice;
            // For trailing stops, IB keeps the current trigger in TrailStopPrice and the trail
            // amount in AuxPrice. Other order types keep the stop trigger in AuxPrice.
            if (tradeOrder.TradeType == TradeType.TrailingStop)
            {
                tradeOrder.StopPrice = (decimal)order.TrailStopPrice;
                tradeOrder.TrailingStopDistance = (decimal)order.AuxPrice;
            }
            else
            {
                tradeOrder.StopPrice = (decimal)order.AuxPrice;
            }
            tradeOrder.ParentId = order.ParentId.ToString();
            tradeOrder.OcaGroup = GetOcaGroup(order.OcaGroup);
            tradeOrder.GoodAfterTime = ParseDate(order.GoodAfterTime);
            tradeOrder.GoodUntilTime = ParseDate(order.GoodTillDate);
            tradeOrder.Broker = this;
            tradeOrder.OrderReference = order.OrderRef;
            tradeOrder.Order = order;
            // The int cast truncates quantities to whole shares.
            tradeOrder.Shares = (int)order.TotalQuantity;
            tradeOrder.Updated = DateTime.Now;
            tradeOrder.TimeInForce = order.Tif;
            return tradeOrder;
        }

        /// <summary>
        /// Parses IB time text of the form "yyyyMMdd HH:mm:ss &lt;zone&gt;" into the server's time
        /// zone. The first 17 characters are exactly the date and time part, and the trimmed rest
        /// names the zone. A null string, or one of 16 characters or fewer, leaves the date part
        /// empty, so the parse fails and null is returned. An empty good-after or good-till field
        /// therefore gives null.
        /// </summary>
        private DateTime? ParseDate(string dateString)
        {
            string zz = "";
            string ss = "";
            if (dateString != null && dateString.Length > 16)
            {
                zz = dateString.Substring(17).Trim();
                ss = dateString.Substring(0, 17);
            }
            if (DateTime.TryParseExact(ss, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime result))
            {
                TimeZoneInfo tzi;
                try
                {
                    // TZConvert resolves the zone text from IANA or Windows names. A name it
                    // cannot resolve throws and drops into the fallback below.
                    tzi = TimeZoneConverter.TZConvert.GetTimeZoneInfo(zz);
                    if (tzi.StandardName.Equals("UTC"))
                    {
                        // UTC times are converted directly from UTC. Other zones are converted
                        // from the named zone.
                        return TimeZoneInfo.ConvertTimeFromUtc(result, ServerFormats.CurrentTimeZone);
                    }
                    return TimeZoneInfo.ConvertTime(result, tzi, ServerFormats.CurrentTimeZone);
                }
                catch
                {
                    //
                    // Support yyyyMMdd HH:mm:ss zzz for back-compat
                    //
                    try
                    {
                        // The fallback parses the whole string again with a numeric offset read as
                        // zzz, and ConvertTime maps the result into the server zone. Text that
                        // still does not parse yields null.
                        if (DateTime.TryParseExact(dateString, "yyyyMMdd HH:mm:ss zzz", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime resultOld))
                        {
                            return TimeZoneInfo.ConvertTime(resultOld, ServerFormats.CurrentTimeZone);
                        }
                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An empty name means no group, and an existing group with the name is reused. Otherwise a
        /// new group is created and announced through OcaGroupReceived. This method does not add
        /// the new group to _ocaGroups.
        /// </summary>
        private OcaGroup GetOcaGroup(string name)
        {
            if (name == "")
            {
                return null;
            }

            var ocaGroups = _ocaGroups.Where(x => x.Name == name).ToList();
            if (ocaGroups.Count() > 0)
            {
                return ocaGroups.First();
            }

            var ocaGroup = new OcaGroup(name);
            OcaGroupReceived?.Invoke(this, ocaGroup);

            return ocaGroup;
        }

        /// <summary>
        /// Maps IB order type text to TradeType. Only TRAIL, STP, LMT and MKT are recognised, so
        /// "STP LMT" and every other type become Unknown.
        /// </summary>
        private TradeType GetTradeType(string orderType)
        {
            if (orderType == "TRAIL")
            {
                return TradeType.TrailingStop;
            }
            else if (orderType == "STP")
            {
                return TradeType.Stop;
            }
            else if (orderType == "LMT")
            {
                return TradeType.Limit;
            }
            else if (orderType == "MKT")
            {
                return TradeType.Market;
            }
            return TradeType.Unknown;
        }

        /// <summary>
        /// Returns the tracked account with this name, or builds a new one and passes it to
        /// AddAccountIfRequired. The new account joins _accounts only while the socket is
        /// connected. Otherwise it is returned untracked, and the next call builds another one.
        /// Single throws if two tracked accounts share a name.
        /// </summary>
        private Account GetAccountFromName(string accountName)
        {
            var accounts = _accounts.Where(x => x.Name == accountName).ToList();
            if (accounts.Count() > 0)
            {
                var account = accounts.Single();
                if (account != null)
                {
                    return account;
                }
                return null;
            }
            var newAccount = new Account();
            newAccount.Name = accountName;
            newAccount.Broker = this;
            AddAccountIfRequired(newAccount);
            return newAccount;
        }

        /// <summary>
        /// Turns execution time text into a server-side DateTime. The text is split at its first
        /// two spaces into date, time and an optional zone that defaults to UTC.
        /// ServerFormats.FromIANA converts from that zone. Any failure returns the current local
        /// time with Kind Unspecified, so a bad timestamp counts as today in execDetails.
        /// </summary>
        private DateTime GetDateFromExecution(string fill)
        {
            try
            {
                var fArray = fill.Split(new char[] { ' ' }, 3);
                string fTime = $"{fArray[0]} {fArray[1]}";
                string fZone = fArray.Length > 2 ? fArray[2] : "UTC";
                DateTime parsedDateTime = DateTime.ParseExact(fTime, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None);
                return ServerFormats.FromIANA(parsedDateTime, fZone);
            }
            catch (Exception e)
            {
                e.ToString();
                return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            }
        }

        /// <summary>
        /// Maps IB status strings: PreSubmitted becomes New, Submitted becomes Placed, and Inactive
        /// becomes Rejected. Any string not listed, such as ApiCancelled or PendingSubmit, becomes
        /// Unknown.
        /// </summary>
        private TradeOrderStatus GetTradeOrderStatus(string status)
        {
            if (status == "Cancelled")
            {
                return TradeOrderStatus.Cancelled;
            }
            else if (status == "Filled")
            {
                return TradeOrderStatus.Filled;
            }
            else if (status == "PartiallyFilled")
            {
                return TradeOrderStatus.Partial;
            }
            else if (status == "Submitted")
            {
                return TradeOrderStatus.Placed;
            }
            else if (status == "PreSubmitted")
            {
                return TradeOrderStatus.New;
            }
            else if (status == "Inactive")
            {
                return TradeOrderStatus.Rejected;
            }
            else
            {
                return TradeOrderStatus.Unknown;
            }
        }

        /// <summary>
        /// Public, so other code can push a raw IB status onto a TradeOrder. The mapped status is
        /// stored and OrderUpdated is raised every time, even when the status did not change.
        /// </summary>
        public void UpdateOrderStatus(TradeOrder tradeOrder, string status)
        {
            tradeOrder.Status = GetTradeOrderStatus(status);
            OrderUpdated?.Invoke(this, tradeOrder);
        }

        /// <summary>
        /// Tracks an account and subscribes to its updates, but only while the socket is connected
        /// and the account is not null. A new account gets a fresh multi-update request id,
        /// recorded so accountUpdateMultiEnd and CancelAccountUpdateMulti can find it.
        /// AccountReceived is raised for already known accounts as well as new ones.
        /// </summary>
        private void AddAccountIfRequired(Account account)
        {
            if (this._clientSocket == null || !this._clientSocket.IsConnected() || account == null)
            {
                return;
            }
            if (!this._accounts.Contains(account))
            {
                this._accounts.Add(account);
                var reqId = GetAccountUpdateMultiId();
                this._clientSocket.reqAccountUpdatesMulti(reqId, account.Name, "", false);
                if (!this._accountUpdateMultiIds.ContainsKey(reqId))
                {
                    this._accountUpdateMultiIds.Add(reqId, account.Name);
                }
            }
            AccountReceived?.Invoke(this, account);
        }

        /// <summary>
        /// Records the default account and subscribes to its classic account updates, which arrive
        /// in updateAccountValue and accountDownloadEnd. Does nothing when disconnected or given
        /// null, leaving any earlier default in place.
        /// </summary>
        public void SetDefaultAccount(Account account)
        {
            if (this._clientSocket != null && this._clientSocket.IsConnected())
            {
                if (account != null)
                {
                    _defaultAccount = account;
                    _clientSocket.reqAccountUpdates(true, account.Name);
                }
            }
        }

        /// <summary>
        /// Raises MessageSent with its last argument false. The source is a routing label such as
        /// "fileonly" or "IB Error", which the listener interprets.
        /// </summary>
        private void SendMessage(string message, string source = "IBClient")
        {
            MessageSent?.Invoke(this, message, source, false);
        }

        /// <summary>
        /// Usage records go through the same event with the flag true, an empty source and the
        /// "BPLUS.IBR." prefix.
        /// </summary>
        private void RecordUseCase(string message)
        {
            MessageSent?.Invoke(this, $"{_loggingPrefix}.{message}", "", true);
        }

        public EClientSocket IBClient
        {
            get { return _clientSocket; }
        }

        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        public TwsConnectionType TwsConnectionType
        {
            get { return _twsConnectionType; }
            set { _twsConnectionType = value; }
        }


        public int ClientID
        {
            get { return _clientid; }
            set { _clientid = value; }
        }

        /// <summary>
        /// Reads HOSTNAME from the ROBOT_IB node of the GUI XML config, defaulting to localhost.
        /// </summary>
        private string GetHostName() {
            return XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT_IB"), "HOSTNAME", "localhost");
        }

        /// <summary>
        /// The port for each connection type comes from the ROBOT_IB config node. 7496, 7497, 4001
        /// and 4002 are the fallbacks for TWS live, TWS paper, Gateway live and Gateway paper. A
        /// type outside those four gets 7496.
        /// </summary>
        private int GetPort(TwsConnectionType type)
        {
            if(type == TwsConnectionType.TwsProduction)
            {
                return XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT_IB"), "TWS_LIVE_PORT", 7496);
            }
            if(type == TwsConnectionType.TwsPaperTrading)
            {
                return XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT_IB"), "TWS_PAPER_PORT", 7497);
            }
            if(type == TwsConnectionType.IBGatewayProduction)
            {
                return XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT_IB"), "IBG_LIVE_PORT", 4001);
            }
            if(type == TwsConnectionType.IBGatewayPaperTrading)
            {
                return XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT_IB"), "IBG_PAPER_PORT", 4002);
            }
            return 7496;
        }

        /// <summary>
        /// Reconnects without any dialog. It proceeds when the stored settings are valid, which
        /// also loads them, or when a connection type and client id were already used in this
        /// session. Otherwise it returns false. needsSignIn is always false.
        /// </summary>
        public bool ReconnectQuietly(out bool needsSignIn)
        {
            needsSignIn = false;

            if (!GetConnectionDetailsFromSettings() && !_connectionDetailsKnown)
            {
                return false;
            }

            return Connect(_twsConnectionType, _clientid);
        }

        /// <summary>
        /// Interactive connect: valid stored settings are used as they are, and otherwise the
        /// connect dialog asks. The socket is opened only when one of those supplies details. The
        /// result is whether the attempt started, so a cancelled dialog returns false.
        /// </summary>
        public bool Connect()
        {
            bool behaviorChanged = GetConnectionDetailsFromSettings();
            if (!behaviorChanged)
            {
                behaviorChanged = GetConnectionDetailsFromUser(false);
            }
            if (behaviorChanged)
            {
                behaviorChanged = Connect(_twsConnectionType, _clientid);
            }
            return behaviorChanged;
        }

        /// <summary>
        /// Loads the client id and connection type from the stored settings. Each check returns
        /// false before anything is assigned. The fields change only when both values parse, the id
        /// is zero or more, and the type is a defined TwsConnectionType value.
        /// </summary>
        private bool GetConnectionDetailsFromSettings()
        {
            if (!int.TryParse(BrokerInterfaceIB.Properties.Settings.Default.ibClientId, out int clientid))
            {
                return false;
            }

            if (clientid < 0)
            {
                return false;
            }

            if (!int.TryParse(BrokerInterfaceIB.Properties.Settings.Default.ibLoginType, out int loginType))
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(TwsConnectionType), loginType))
            {
                return false;
            }

            _clientid = clientid;
            _twsConnectionType = (TwsConnectionType)loginType;
            return true;
        }

        /// <summary>
        /// From a connect, this returns true when the user confirms, meaning a connect is needed.
        /// From the settings, it returns true only when the user changed the connection type or
        /// client id while already connected, meaning a reconnect is needed. Changed values are
        /// saved either way.
        /// </summary>
        private bool GetConnectionDetailsFromUser(bool settingsRequest)
        {
            bool optima = isOptima();
            // The dialog runs on the UI thread through UiThread.Ask. Any result other than OK
            // yields null, which is treated below as no change.
            var result = UiThread.Ask(owner =>
            {
                using (var form = new ConnectForm(_clientid, _twsConnectionType, optima, settingsRequest, _isConnected))
                {
                    if (DialogResult.OK != form.ShowDialog(owner))
                    {
                        return null;
                    }
                    return new Tuple<TwsConnectionType, int>(form.TwsConnectionType, form.ClientId);
                }
            });

            if (result != null)
            {
                TwsConnectionType oldConnectionType = _twsConnectionType;
                int oldActiveClientID = _clientid;
                _twsConnectionType = result.Item1;
                _clientid = result.Item2;
                // A change in either value is saved at once, so the next Connect or
                // ReconnectQuietly reads it from settings.
                bool behaviorChanged = oldConnectionType != _twsConnectionType || oldActiveClientID != _clientid;
                if (behaviorChanged)
                {
                    SaveSettings();
                }
                return !settingsRequest || (behaviorChanged && _isConnected);
            }
            return false;
        }

        /// <summary>
        /// Starts a connection attempt when the socket exists and is closed, and otherwise reports
        /// an existing connection. A new attempt resets the handshake flags and feeds, opens the
        /// socket, and starts an EReader plus a background thread that pumps messages while the
        /// socket stays connected. It returns true as soon as the attempt starts. The real
        /// confirmation comes later through connectAck and nextValidId.
        /// </summary>
        private bool Connect(TwsConnectionType connectionType, int clientId)
        {
            _connectionDetailsKnown = true;

            try
            {
                if (_clientSocket != null && !_clientSocket.IsConnected())
                {
                    // Feeds and handshake flags belong to one connection, so they are cleared
                    // before a new one begins.
                    _tickFeeds.Clear();
                    this._receivedNextValidId = false;
                    this._receivedConnectionAck = false;
                    this._initialRequestsSent = false;
                    this._receivedPositionsEnd = false;
                    this._receivedOpenOrderEnd = false;

                    var hostname = GetHostName();
                    var port = GetPort(connectionType);
                    SendMessage($"Attempting to connect to TWS on host={hostname}, port={port.ToString()}, clientid={clientId.ToString()}.");
                    _clientSocket.eConnect(hostname, port, clientId);
                    var reader = new EReader(_clientSocket, _ibSignal);
                    reader.Start();
                    new Thread(() =>
                    {
                        try
                        {
                            // The pump waits for the reader's signal, then dispatches the queued
                            // messages, which runs the EWrapper callbacks on this thread. It ends
                            // when the socket closes, and an exception also ends it without a
                            // message.
                            while (_clientSocket != null && _clientSocket.IsConnected())
                            {
                                _ibSignal.waitForSignal();
                                reader.processMsgs();
                            }
                        }
                        catch (Exception ex)
                        {
                            var z = ex.StackTrace;
                        }
                    })
                    { IsBackground = true }.Start();
                    RecordUseCase($"Connect.{_clientid.ToString()},{port.ToString()}");
                    return true;
                }
                else
                {
                    // Already connected: the connection is marked and Connected raised, but only
                    // when a handler is subscribed. Without a handler the flag stays as it was.
                    if (_clientSocket != null && _clientSocket.IsConnected() && this.Connected != null)
                    {
                        _isConnected = true;
                        this.Connected.Invoke(this);
                    }

                    return true;
                }
            }
            catch(Exception e)
            {
                e.ToString();
                // A failing connect marks the manager disconnected, raises Disconnected and
                // returns false.
                _isConnected = false;
                Disconnected?.Invoke(this);
                return false;
            }
        }

        /// <summary>
        /// Stores the type as its integer text and the client id as text, the forms
        /// GetConnectionDetailsFromSettings parses back. A failed save is reported as a message and
        /// otherwise ignored.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                BrokerInterfaceIB.Properties.Settings.Default.ibLoginType = string.Format("{0}", (int)_twsConnectionType);
                BrokerInterfaceIB.Properties.Settings.Default.ibClientId = string.Format("{0}", _clientid);
                BrokerInterfaceIB.Properties.Settings.Default.Save();
            }
            catch(Exception)
            {
                SendMessage("Error Saving Settings");
            }
        }

        /// <summary>
        /// Restarts the one-second check. Removing the handler before adding it keeps exactly one
        /// subscription, so repeated calls across reconnects do not make it fire several times per
        /// tick.
        /// </summary>
        private void StartConnectionCheckTimer()
        {
            _connectionCheckTimer.Stop();
            _connectionCheckTimer.Interval = 1000;
            _connectionCheckTimer.Elapsed -= _connectionCheckTimer_Elapsed;
            _connectionCheckTimer.Elapsed += _connectionCheckTimer_Elapsed;
            _connectionCheckTimer.Enabled = true;
            _connectionCheckTimer.Start();
        }

        /// <summary>
        /// Reconciles _isConnected with the socket each second. A lost socket raises Disconnected
        /// and stops the timer, and a socket that came up raises Connected. Each of these two
        /// changes happens only when that event has a handler. A healthy link sends reqCurrentTime,
        /// whose reply arrives in the empty currentTime callback.
        /// </summary>
        private void _connectionCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_isConnected && _clientSocket != null && !_clientSocket.IsConnected() && this.Disconnected != null)
            {
                _isConnected = false;
                this.Disconnected.Invoke(this);
                _connectionCheckTimer.Stop();
                _connectionCheckTimer.Elapsed -= _connectionCheckTimer_Elapsed;
            }
            else if (!_isConnected && _clientSocket != null && _clientSocket.IsConnected() && this.Connected != null)
            {
                _isConnected = true;
                this.Connected.Invoke(this);
            }
            else if(_isConnected && _clientSocket != null && _clientSocket.IsConnected())
            {
                _clientSocket.reqCurrentTime();
            }
        }

        /// <summary>
        /// Tears the connection down and forgets all connection state. Account subscriptions are
        /// cancelled first, because CancelAccountUpdateMulti reads the ids that are cleared below.
        /// Orders, positions, instruments, accounts and PnL requests are dropped. The order and
        /// tick counters, _tickFeeds and the handshake flags remain until the next Connect.
        /// Disconnected is raised on success.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                CancelAccountUpdateMulti();
                _connectionCheckTimer.Stop();
                _connectionCheckTimer.Elapsed -= _connectionCheckTimer_Elapsed;
                _clientSocket?.eDisconnect(true);
                _isConnected = false;
                _positions.Clear();
                _orders.Clear();
                _instruments.Clear();
                _accounts.Clear();
                _accountUpdateMultiIds.Clear();
                _currentAccountUpdateMultiId = 0;
                _positionData.Clear();
                _currentPnLSingleReqId = 0;
                _positionDataReverse.Clear();
                _lastMissingDataWarning = null;
                Disconnected?.Invoke(this);
                return true;
            }
            catch
            {
                // If any step throws, the manager reports itself still connected and returns
                // false, and Disconnected is not raised.
                _isConnected = true;
                return false;
            }
        }

        /// <summary>
        /// Builds the IB contract for an instrument. It uses USD as currency, the given exchange
        /// (SMART unless overridden), and NYSE as primary exchange for stocks only.
        /// </summary>
        public Contract Contract(Instrument candidate, string exchange = "SMART")
        {
            Contract contract = new Contract();

            contract.Symbol = candidate.Symbol;
            contract.SecType = candidate.SecType;
            contract.Currency = "USD";
            if (candidate.SecType == "STK")
            {
                contract.PrimaryExch = "NYSE";
            }
            contract.Exchange = exchange;
            return contract;
        }

        public string LibraryVersion()
        {
            return "Pre 1.0.0.1";
        }

        private void SubmitOrders(Instrument instrument, List<TradeOrder> orders, TradingStrategy strategy)
        {
            // When building the entry failed, nothing is sent or counted, and the instrument is
            // freed for a new entry.
            if (orders.Count == 0)
            {
                strategy.OrdersBeingSent.Remove(instrument);
                return;
            }

            // Transmit on the last order decides whether the group goes live. With QueueOrders the
            // whole group is held in TWS. Otherwise the last order releases the entry and every
            // earlier child.
            var transmitEachOrder = !strategy.QueueOrders;
            orders.OfType<IBTradeOrder>().Last().Order.Transmit = transmitEachOrder;

            // A strategy with a custom route sends every order of the group through that route
            // instead of SMART. The contract is built once and shared by all orders.
            var route = "SMART";
            if (strategy != null && strategy.UseCustomRoute)
            {
                route = strategy.Route;
            }
            var ibContract = Contract(instrument);
            ibContract.Exchange = route;

            foreach (IBTradeOrder order in orders)
            {
                var orderStrategyName = "";
                if (order.TradingStrategy != null)
                {
                    orderStrategyName = order.TradingStrategy.Name;
                }
                SendMessage($"[SubmitOrders] sending order for {instrument.Symbol}, shares={order.Shares.ToString()}, qty={order.Order.TotalQuantity.ToString()}, orderid={order.Order.OrderId.ToString()}, strategy={orderStrategyName}");
                this._clientSocket.placeOrder(order.Order.OrderId, ibContract, order.Order);
            }

            // Counts one trade per group sent: once in TradesSoFarToday and once per instrument in
            // SentOrders. It then releases the instrument from OrdersBeingSent.
            strategy.TradesSoFarToday++;
            if (!strategy.SentOrders.ContainsKey(instrument))
            {
                strategy.SentOrders.Add(instrument, 1);
            }
            else
            {
                strategy.SentOrders[instrument]++;
            }

            if (strategy.OrdersBeingSent.Contains(instrument))
            {
                strategy.OrdersBeingSent.Remove(instrument);
            }
        }

        /// <summary>
        /// True when TestBuildGuard refuses live orders for this account. The guard is told whether
        /// the account is not an IB paper account, judged from its name, which may be null. A
        /// refusal is reported as a message.
        /// </summary>
        private bool RefusedAsTestBuild(Account account)
        {
            if (!TestBuildGuard.RefusesLiveOrders(!TestBuildGuard.IsIbPaperAccount(account?.Name)))
            {
                return false;
            }
            SendMessage("This copy is a test build; live orders are off", "IB Manager");
            return true;
        }

        /// <summary>
        /// Cancels through TWS using the held IB order id. Orders that are not IBTradeOrder
        /// instances are ignored.
        /// </summary>
        public void CancelOrder(TradeOrder order, TradeOrderSource source)
        {
            if (RefusedAsTestBuild(order?.Account))
            {
                return;
            }

            var ibOrder = order as IBTradeOrder;
            if (ibOrder != null)
            {
                SendMessage($"Sending cancelOrder call to TWS for {order.Symbol}, id={order.OrderId}, type={order.TradeType?.ToString()}, buy={order.Buy.ToString()}", "fileonly");
                _clientSocket.cancelOrder(ibOrder.Order.OrderId, "");
            }
        }

        /// <summary>
        /// Starts the first step for an entry whose instrument has no market rule yet. A fresh tick
        /// id is stored with the request, and contract details are requested under that id. Any
        /// exception is swallowed, and the entry is then not sent.
        /// </summary>
        private void RequestContractDetails(OrderDetail orderDetail)
        {
            try
            {
                var reqId = GetTickId();

                _contractDetailOrders.Add(reqId, orderDetail);
                var contract = Contract(orderDetail.Instrument);
                _clientSocket.reqContractDetails(reqId, contract);
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Receives the price increments for a market rule and caches them for later
        /// contractDetails replies. Every request queued for this rule then gets MarketRuleId and
        /// MinMove set and is passed back to the public SubmitOrders, which now builds and sends
        /// the orders. The queue is drained to empty, so each waiting request goes out once.
        /// </summary>
        public void marketRule(int marketRuleId, IBApi.PriceIncrement[] priceIncrements)
        {
            var priceIncrementStr = "";
            foreach (IBApi.PriceIncrement p in priceIncrements)
            {
                priceIncrementStr += $", increment={p.Increment.ToString()} lowedge={p.LowEdge.ToString()}";
            }

            SendMessage($"Received price increments for market rule {marketRuleId.ToString()}{priceIncrementStr}", "fileonly");
            _marketRulePriceIncrements[marketRuleId] = priceIncrements;

            if (_marketRuleRequests.ContainsKey(marketRuleId))
            {
                while (_marketRuleRequests[marketRuleId].Count > 0)
                {
                    var request = _marketRuleRequests[marketRuleId].Dequeue();
                    request.Instrument.MarketRuleId = marketRuleId;
                    // MinMove comes from the increment band for the row's price. With no positive
                    // price it falls back to 0.01.
                    request.Instrument.MinMove = request.RowData.GetPrice() > 0 ? GetMinMove(request.RowData.GetPrice(), priceIncrements) : 0.01;
                    SubmitOrders(request.Account, request.Instrument, request.RowData, request.TradingStrategy);
                }
            }
        }

        private void AssignMarketRule(Instrument instrument, IBApi.PriceIncrement[] priceIncrements)
        {
        }

        /// <summary>
        /// Picks the price step for a price from IB increments, where each band starts at its
        /// LowEdge. Bands are scanned from the highest LowEdge down, and the first one strictly
        /// below the price wins. With bands at LowEdge 0 step 0.0001 and LowEdge 1 step 0.01, a
        /// price of 5 gives 0.01, 0.5 gives 0.0001, and exactly 1 gives 0.0001. An empty list, or
        /// no band below the price, gives 0.01.
        /// </summary>
        private double GetMinMove(double price, IReadOnlyCollection<IBApi.PriceIncrement> priceIncrements)
        {
            if (priceIncrements.Count > 0)
            {
                foreach (IBApi.PriceIncrement p in priceIncrements.OrderByDescending(x => x.LowEdge))
                {
                    if (p.LowEdge < price)
                    {
                        return p.Increment;
                    }
                }
            }
            return 0.01;
        }

        /// <summary>
        /// Second step of the entry chain: finds the market rule id for SMART in the contract
        /// details. A known rule with cached increments sets MinMove and sends at once. Otherwise
        /// the request is queued under the rule, and reqMarketRule asks for increments, finishing
        /// in marketRule.
        /// </summary>
        public void contractDetails(int reqId, IBApi.ContractDetails contractDetails)
        {
            SendMessage($"[contractDetails] {contractDetails.Contract.Symbol}, reqid={reqId.ToString()}, mintick={contractDetails.MinTick.ToString()}, marketname={contractDetails.MarketName}, marketruleids={contractDetails.MarketRuleIds}, validexchanges={contractDetails.ValidExchanges}", "fileonly");

            if (_contractDetailOrders.ContainsKey(reqId))
            {
                var request = _contractDetailOrders[reqId];

                var ibExchange = "SMART";

                var marketRuleId = GetMarketRuleId(ibExchange, contractDetails);
                // Without a SMART rule id, the request stays in _contractDetailOrders and nothing
                // is sent for it.
                if (marketRuleId == -1)
                {
                    return;
                }
                _contractDetailOrders.Remove(reqId);

                if (_marketRulePriceIncrements.ContainsKey(marketRuleId))
                {
                    request.Instrument.MarketRuleId = marketRuleId;
                    request.Instrument.MinMove = request.RowData.GetPrice() > 0 ? GetMinMove(request.RowData.GetPrice(), _marketRulePriceIncrements[marketRuleId]) : 0.01;
                    SubmitOrders(request.Account, request.Instrument, request.RowData, request.TradingStrategy);
                }
                else
                {
                    // A request for an uncached rule joins that rule's queue. reqMarketRule is
                    // sent for each queued request, and the first reply drains them all.
                    var requests = new Queue<OrderDetail>();

                    if (!_marketRuleRequests.ContainsKey(marketRuleId))
                    {
                        _marketRuleRequests[marketRuleId] = requests;
                    }
                    _marketRuleRequests[marketRuleId].Enqueue(request);
                    _clientSocket.reqMarketRule(marketRuleId);
                }
            }
        }

        /// <summary>
        /// ValidExchanges and MarketRuleIds are parallel comma lists, so the rule id sits at the
        /// same position as the exchange. For example, exchanges "SMART,ARCA" with rule ids "10,20"
        /// give 10 for SMART. A missing exchange returns -1, and a rule entry that does not parse
        /// leaves TryParse's 0 as the result.
        /// </summary>
        private int GetMarketRuleId(string exchange, IBApi.ContractDetails contractDetails)
        {
            var result = -1;

            var iExchange = contractDetails.ValidExchanges.Split(',').ToList().IndexOf(exchange);
            if (iExchange > -1)
            {
                int.TryParse(contractDetails.MarketRuleIds.Split(',').ToList()[iExchange], out result);
            }

            return result;
        }

        public void contractDetailsEnd(int reqId)
        {

        }

        /// <summary>
        /// A profile name counts only when it is neither "None" nor empty.
        /// </summary>
        private bool AllocationProfileValid(string profileName)
        {
            return (profileName != "None" && profileName != "");
        }

        /// <summary>
        /// Chooses the account for strategy orders: the strategy's own account first, then the
        /// passed account, then the default one. An account named "Default" at either step stands
        /// for _defaultAccount, which SetDefaultAccount sets.
        /// </summary>
        private Account AssignAccount(TradingStrategy strategy, Account account)
        {
            if (strategy.Account != null)
            {
                if (strategy.Account.Name == "Default")
                {
                    return this._defaultAccount;
                }
                return strategy.Account;
            }
            else if (account != null)
            {
                if (account.Name == "Default")
                {
                    return this._defaultAccount;
                }
                return account;
            }
            return this._defaultAccount;
        }

        /// <summary>
        /// Builds and sends a strategy entry with its exit orders from an alert row. An instrument
        /// without MarketRuleId first goes through contract details and market rules to learn its
        /// price step, and then this method is called again. The entry is held untransmitted. Stop,
        /// target, trailing stop and time stop children follow as configured, each with ParentId
        /// set to the entry id, and the private SubmitOrders sends them as one group.
        /// </summary>
        public void SubmitOrders(Account account, Instrument instrument, RowData rowData,
            TradingStrategy strategy)
        {
            if (RefusedAsTestBuild(account))
            {
                return;
            }

            if (instrument.MarketRuleId == null)
            {
                OrderDetail orderDetail = new OrderDetail() { Account = account, Instrument = instrument, RowData = rowData, TradingStrategy = strategy };
                RequestContractDetails(orderDetail);
                return;
            }

            var buy = true;

            // Direction comes from the row's TradeDirection, read with "-2" as the not-present
            // marker: "1" buys and any other value sells. Without it, the strategy's Long setting
            // decides.
            var tdString = rowData.GetAsString("TradeDirection", "-2");
            if (tdString != "-2")
            {
                buy = tdString == "1";
            }
            else
            {
                buy = strategy.Long;
            }

            var orders = new List<IBTradeOrder>();

            try
            {
                var symbol = rowData.GetSymbol();
                var entryDirection = "BUY";
                var exitDirection = "SELL";
                if (!buy)
                {
                    entryDirection = "SELL";
                    exitDirection = "BUY";
                }

                var entryOrderId = GetOrderId();
                var entryOrder = new IBApi.Order();
                entryOrder.OutsideRth = strategy != null ? strategy.OutsideRth : true;

                var engineOrderType = "";
                // ENTRY_ORDER_TYPE in the row overrides the strategy's entry type. The recognised
                // values are LMT, STP and STPLMT. An unrecognised non-empty value falls through to
                // a market order.
                if (rowData != null && rowData.GetAsString("ENTRY_ORDER_TYPE", "") != "")
                {
                    engineOrderType = rowData.GetAsString("ENTRY_ORDER_TYPE", "");
                }

                // Limit and stop prices come from helpers that are given the instrument's MinMove.
                // Each branch sets the order type only when its price helper returns a value.
                if ((engineOrderType == "" && strategy.TradeEntryType == TradeEntryType.Limit) || engineOrderType == "LMT")
                {
                    var limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                    if (limitPrice != null)
                    {
                        entryOrder.LmtPrice = (double)limitPrice.Value;
                        entryOrder.OrderType = "LMT";
                        entryOrder.Tif = "GTD";
                    }
                }
                else if ((engineOrderType == "" && strategy.TradeEntryType == TradeEntryType.Stop) || engineOrderType == "STP")
                {
                    var stopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    if (stopPrice != null)
                    {
                        entryOrder.AuxPrice = (double)stopPrice.Value;
                        entryOrder.OrderType = "STP";
                        entryOrder.Tif = "GTD";
                    }
                }
                else if ((engineOrderType == "" && strategy.TradeEntryType == TradeEntryType.StopLimit) || engineOrderType == "STPLMT")
                {
                    var limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                    var stopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    if (limitPrice != null && stopPrice != null)
                    {
                        entryOrder.AuxPrice = (double)stopPrice.Value;
                        entryOrder.LmtPrice = (double)limitPrice.Value;
                        entryOrder.OrderType = "STP LMT";
                        entryOrder.Tif = "GTD";
                    }

                }
                else
                {
                    entryOrder.OrderType = "MKT";
                }

                entryOrder.Tif = strategy.TimeInForce;

                var goodForSeconds = GetGoodForSeconds(rowData, strategy);
                if (goodForSeconds != null)
                {
                    entryOrder.Tif = "GTD";
                    DateTime utcTime = ServerFormats.Now.ToUtc();
                    entryOrder.GoodTillDate = (utcTime.AddSeconds(strategy.LimitGoodForSeconds)).ToString("yyyyMMdd HH:mm:ss") + " UTC";
                }

                // ORDER_REFERENCE in the row names the order, and the strategy name is used when
                // it is absent. That reference later lets GetStrategyIfPossible match fills and
                // status updates to the strategy.
                entryOrder.OrderRef = rowData.GetAsString("ORDER_REFERENCE", "");
                if (entryOrder.OrderRef == "")
                {
                    entryOrder.OrderRef = strategy.Name;
                }

                // The share count is computed from the row and the strategy. A result of zero ends
                // the method below, before any order is tracked or sent.
                entryOrder.TotalQuantity = GetShares(rowData, strategy, instrument.MinMove.Value);

                SendMessage($"Sending orders for {symbol} using quantity of {entryOrder.TotalQuantity.ToString()}, positionsizevalue={strategy.PositionSizeValue.ToString()}, price={rowData.GetPrice().ToString()}", "fileonly");

                entryOrder.Action = entryDirection;
                // With allocation profiles in use and a valid profile name, FaProfile allocates
                // the order. Otherwise the order is tagged with the account chosen by
                // AssignAccount. The exit orders below repeat this choice.
                if (strategy.UsingProfiles && AllocationProfileValid(strategy.AllocationProfile))
                {
                    entryOrder.FaProfile = strategy.AllocationProfile;
                }
                else
                {
                    entryOrder.Account = AssignAccount(strategy, account).Name;
                }
                entryOrder.OrderId = entryOrderId;

                // The entry is held. Only the last order in the group decides transmission, and
                // the private SubmitOrders sets it.
                entryOrder.Transmit = false;

                if (entryOrder.TotalQuantity == 0)
                {
                    SendMessage($"[SubmitOrders] Order size is zero for {instrument.Symbol} so skipping.  RowData was: {rowData.ToString()}");
                    return;
                }

                // TRADE_SOURCE text in the row selects the source by enum name. An empty value
                // keeps AutoTrading.
                var source = TradeOrderSource.AutoTrading;
                var x = rowData.GetAsString("TRADE_SOURCE", "");
                if (x != "")
                {
                    Enum.TryParse<TradeOrderSource>(x, out source);
                }

                var entryOrderTrade = new IBTradeOrder();
                entryOrderTrade.Instrument = instrument;
                entryOrderTrade.Order = entryOrder;
                entryOrderTrade.TradingStrategy = strategy;
                entryOrderTrade.RowData = rowData;
                entryOrderTrade.IsEntryOrder = true;
                entryOrderTrade.Buy = entryDirection == "BUY";
                entryOrderTrade.Source = source;
                entryOrderTrade.Broker = this;

                // The entry is tracked here, in the strategy's entry list and in its full order
                // list, and it is announced through OrderCreated before any child is built.
                _orders.Add(entryOrderTrade);
                strategy.EntryOrders.Add(entryOrderTrade);
                strategy.AllOrders.Add(entryOrderTrade);

                OrderCreated?.Invoke(this, entryOrderTrade);

                orders.Add(entryOrderTrade);
                RecordUseCase($"CreateOrder.Entry.{entryOrder.OrderType},{entryOrder.TotalQuantity.ToString()}");

                // Stop-loss child: a STP exit for the same quantity, GTC, with TriggerMethod set.
                var stopPrice2 = GetStopPrice(rowData, strategy, instrument.MinMove.Value);
                if (stopPrice2 != null)
                {
                    SendMessage($"Got stop price of {stopPrice2.Value.ToString()} for {instrument.Symbol}, minmove={instrument.MinMove.Value.ToString()}, offset={strategy.StopLossOffset.ToString()}, type={strategy.StopLossType.ToString()}", "fileonly");

                    var stopOrderId = GetOrderId();
                    var stopOrder = new IBApi.Order();
                    stopOrder.Action = exitDirection;
                    // Exit prices are rounded to two decimals unless the instrument's step is
                    // below 0.01. For example, a computed stop of 12.3456 becomes 12.35 with
                    // MinMove 0.01 but stays 12.3456 with MinMove 0.0001. The same rule applies to
                    // target and trailing prices.
                    stopOrder.AuxPrice = Math.Round((double)stopPrice2.Value, 2);
                    if (instrument.MinMove.Value < 0.01)
                    {
                        stopOrder.AuxPrice = (double)stopPrice2.Value;
                    }
                    stopOrder.OrderId = stopOrderId;
                    stopOrder.ParentId = entryOrderId;
                    stopOrder.OrderType = "STP";
                    stopOrder.OrderRef = strategy.Name;
                    if (strategy.UsingProfiles && AllocationProfileValid(strategy.AllocationProfile))
                    {
                        stopOrder.FaProfile = strategy.AllocationProfile;
                    }
                    else
                    {
                        stopOrder.Account = AssignAccount(strategy, account).Name;
                    }
                    stopOrder.TotalQuantity = entryOrder.TotalQuantity;
                    stopOrder.Tif = "GTC";
                    stopOrder.OutsideRth = strategy != null ? strategy.OutsideRth : true;
                    stopOrder.TriggerMethod = 2;
                    stopOrder.Transmit = false;

                    var stopOrderTrade = new IBTradeOrder();
                    stopOrderTrade.Instrument = instrument;
                    stopOrderTrade.Shares = (int)entryOrder.TotalQuantity;
                    stopOrderTrade.Order = stopOrder;
                    stopOrderTrade.TradingStrategy = strategy;
                    stopOrderTrade.RowData = rowData;
                    stopOrderTrade.Source = source;
                    stopOrderTrade.IsEntryOrder = false;
                    stopOrderTrade.Buy = exitDirection == "BUY";
                    stopOrderTrade.Broker = this;

                    strategy.AllOrders.Add(stopOrderTrade);

                    _orders.Add(stopOrderTrade);
                    OrderCreated?.Invoke(this, stopOrderTrade);

                    orders.Add(stopOrderTrade);
                    RecordUseCase($"CreateOrder.Stop.{symbol},{stopOrder.AuxPrice.ToString()}");
                }

                // Target child: an LMT exit at the target price for the entry quantity.
                var targetPrice = GetTargetPrice(rowData, strategy, instrument.MinMove.Value);
                if (targetPrice != null)
                {
                    SendMessage($"Using target order with price of {targetPrice.Value.ToString()} for {instrument.Symbol}, minmove={instrument.MinMove.Value.ToString()}, offset={strategy.TargetOffset.ToString()}, type={strategy.TargetType.ToString()}");

                    var targetOrderId = GetOrderId();
                    var targetOrder = new IBApi.Order();
                    targetOrder.Action = exitDirection;
                    targetOrder.LmtPrice = Math.Round((double)targetPrice.Value, 2);
                    if (instrument.MinMove.Value < 0.01)
                    {
                        targetOrder.LmtPrice = (double)targetPrice.Value;
                    }
                    targetOrder.OrderId = targetOrderId;
                    targetOrder.ParentId = entryOrderId;
                    targetOrder.OrderType = "LMT";
                    if (strategy.UsingProfiles && AllocationProfileValid(strategy.AllocationProfile))
                    {
                        targetOrder.FaProfile = strategy.AllocationProfile;
                    }
                    else
                    {
                        targetOrder.Account = AssignAccount(strategy, account).Name;
                    }
                    targetOrder.OrderRef = strategy.Name;
                    targetOrder.TotalQuantity = entryOrder.TotalQuantity;
                    targetOrder.Tif = "GTC";
                    targetOrder.OutsideRth = strategy != null ? strategy.OutsideRth : true;

                    targetOrder.Transmit = false;

                    var targetOrderTrade = new IBTradeOrder();
                    targetOrderTrade.Instrument = instrument;
                    targetOrderTrade.Order = targetOrder;
                    targetOrderTrade.Shares = (int)entryOrder.TotalQuantity;
                    targetOrderTrade.TradingStrategy = strategy;
                    targetOrderTrade.RowData = rowData;
                    targetOrderTrade.Source = source;
                    targetOrderTrade.IsEntryOrder = false;
                    targetOrderTrade.Buy = exitDirection == "BUY";
                    targetOrderTrade.Broker = this;

                    strategy.AllOrders.Add(targetOrderTrade);
                    _orders.Add(targetOrderTrade);
                    OrderCreated?.Invoke(this, targetOrderTrade);

                    orders.Add(targetOrderTrade);
                    RecordUseCase($"CreateOrders.Stop.{symbol},{targetOrder.LmtPrice.ToString()}");
                }

                // Trailing child: a TRAIL exit whose AuxPrice holds the trailing offset returned
                // by GetTrailingStopPrice, rounded by the same two-decimal rule.
                var trailingOffsetPrice = GetTrailingStopPrice(rowData, strategy, instrument.MinMove.Value);
                if (trailingOffsetPrice != null)
                {
                    SendMessage($"Using trailing stop order with price of {trailingOffsetPrice.Value.ToString()} for {instrument.Symbol}, minmove={instrument.MinMove.Value.ToString()}, offset={strategy.TrailingStopOffset.ToString()}, type={strategy.TrailingStopType.ToString()}");

                    var trailingStopOrderId = GetOrderId();
                    var trailingStopOrder = new IBApi.Order();
                    trailingStopOrder.Action = exitDirection;
                    trailingStopOrder.AuxPrice = Math.Round((double)trailingOffsetPrice.Value, 2);
                    if (instrument.MinMove.Value < 0.01)
                    {
                        trailingStopOrder.AuxPrice = (double)trailingOffsetPrice.Value;
                    }
                    trailingStopOrder.OrderId = trailingStopOrderId;
                    trailingStopOrder.ParentId = entryOrderId;
                    trailingStopOrder.OrderType = "TRAIL";
                    if (strategy.UsingProfiles && AllocationProfileValid(strategy.AllocationProfile))
                    {
                        trailingStopOrder.FaProfile = strategy.AllocationProfile;
                    }
                    else
                    {
                        trailingStopOrder.Account = AssignAccount(strategy, account).Name;
                    }
                    trailingStopOrder.OrderRef = strategy.Name;
                    trailingStopOrder.TotalQuantity = entryOrder.TotalQuantity;
                    trailingStopOrder.Tif = "GTC";
                    trailingStopOrder.OutsideRth = strategy != null ? strategy.OutsideRth : true;
                    trailingStopOrder.Transmit = false;

                    var trailingStopOrderTrade = new IBTradeOrder();
                    trailingStopOrderTrade.Instrument = instrument;
                    trailingStopOrderTrade.Order = trailingStopOrder;
                    trailingStopOrderTrade.Shares = (int)entryOrder.TotalQuantity;
                    trailingStopOrderTrade.TradingStrategy = strategy;
                    trailingStopOrderTrade.RowData = rowData;
                    trailingStopOrderTrade.Source = source;
                    trailingStopOrderTrade.IsEntryOrder = false;
                    trailingStopOrderTrade.Buy = exitDirection == "BUY";
                    trailingStopOrderTrade.Broker = this;

                    strategy.AllOrders.Add(trailingStopOrderTrade);
                    _orders.Add(trailingStopOrderTrade);
                    OrderCreated?.Invoke(this, trailingStopOrderTrade);

                    orders.Add(trailingStopOrderTrade);
                    RecordUseCase($"CreateOrders.TrailingStop.{symbol},{trailingStopOrder.AuxPrice.ToString()}");
                }

                // Time stop child: a market exit that becomes active only after its GoodAfterTime,
                // written as UTC text. The tracked order keeps the DateTime as given.
                var timeStopDate = GetTimeStopDate(rowData, strategy);
                if (timeStopDate != null)
                {
                    var timeOrderId = GetOrderId();
                    var timeOrder = new IBApi.Order();
                    timeOrder.Action = exitDirection;
                    timeOrder.OrderId = timeOrderId;
                    timeOrder.ParentId = entryOrderId;
                    timeOrder.OrderType = "MKT";
                    if (strategy.UsingProfiles && AllocationProfileValid(strategy.AllocationProfile))
                    {
                        timeOrder.FaProfile = strategy.AllocationProfile;
                    }
                    else
                    {
                        timeOrder.Account = AssignAccount(strategy, account).Name;
                    }
                    timeOrder.OrderRef = strategy.Name;
                    timeOrder.TotalQuantity = entryOrder.TotalQuantity;
                    timeOrder.Tif = "GTC";
                    timeOrder.OutsideRth = strategy != null ? strategy.OutsideRth : true;
                    var utcTime = timeStopDate.Value.ToUtc();
                    var textUtc = utcTime.ToString("yyyyMMdd HH:mm:ss") + " UTC";
                    timeOrder.GoodAfterTime = textUtc;
                    timeOrder.Transmit = false;

                    SendMessage($"Using time stop order with time of {timeOrder.GoodAfterTime} for {instrument.Symbol}", "fileonly");

                    var timeOrderTrade = new IBTradeOrder();
                    timeOrderTrade.Instrument = instrument;
                    timeOrderTrade.Order = timeOrder;
                    timeOrderTrade.Shares = (int)entryOrder.TotalQuantity;
                    timeOrderTrade.TradingStrategy = strategy;
                    timeOrderTrade.RowData = rowData;
                    timeOrderTrade.Source = source;
                    timeOrderTrade.IsEntryOrder = false;
                    timeOrderTrade.Buy = exitDirection == "BUY";
                    timeOrderTrade.Broker = this;
                    timeOrderTrade.GoodAfterTime = timeStopDate;

                    strategy.AllOrders.Add(timeOrderTrade);
                    _orders.Add(timeOrderTrade);
                    OrderCreated?.Invoke(this, timeOrderTrade);

                    orders.Add(timeOrderTrade);
                    RecordUseCase($"CreateOrders.TimeStop.{symbol},{timeOrder.GoodAfterTime}");
                }
            }
            catch (Exception ex)
            {
                // Errors while building are reported. Any orders added before the failure are
                // still passed on below, and an empty list makes the private SubmitOrders free the
                // instrument.
                ex.ToString();
                SendMessage("Error creating orders: " + ex.ToString());
            }
            // Sends the group in creation order: the entry first, then the stop, target, trailing
            // stop and time stop where present.
            SubmitOrders(instrument, orders.OfType<TradeOrder>().ToList(), strategy);
        }

        /// <summary>
        /// Returns the current order id, then advances it. After nextValidId 100, successive calls
        /// return 100, 101 and 102.
        /// </summary>
        private int GetOrderId()
        {
            int tId = this._currentOrderId;
            this._currentOrderId++;
            return tId;
        }

        /// <summary>
        /// Same post-increment scheme for request ids other than orders, starting at 1.
        /// </summary>
        private int GetTickId()
        {
            int tId = this._currentTickId;
            this._currentTickId++;
            return tId;
        }

        /// <summary>
        /// Same scheme for multi account update request ids, starting at 0 after each Disconnect.
        /// </summary>
        private int GetAccountUpdateMultiId()
        {
            int tId = this._currentAccountUpdateMultiId;
            this._currentAccountUpdateMultiId++;
            return tId;
        }

        private void CloseConnection()
        {
            Disconnect();
        }

        /// <summary>
        /// Socket-level exception from IBApi. An end-of-stream message means the link is gone and
        /// triggers a full Disconnect first. Afterwards, connection events are raised when the flag
        /// and the socket disagree; _isConnected is not changed here.
        /// </summary>
        public void error(Exception e)
        {
            if (e.Message.Contains("Unable to read beyond the end of the stream"))
            {
                CloseConnection();
            }

            SendMessage("error event exception=" + e.Message + ", st=" + e.StackTrace + ", connected=" + _isConnected.ToString());
            if (_isConnected && _clientSocket != null && !_clientSocket.IsConnected() && this.Disconnected != null)
            {
                this.Disconnected.Invoke(this);
            }
            else if (!_isConnected && _clientSocket != null && _clientSocket.IsConnected() && this.Connected != null)
            {
                this.Connected.Invoke(this);
            }
        }

        /// <summary>
        /// Text-only error from IBApi. The exact end-of-stream text, including its trailing period,
        /// also disconnects.
        /// </summary>
        public void error(string str)
        {
            SendMessage("error event str=" + str);
            if (str == "Unable to read beyond the end of the stream.")
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Error or notice from TWS for a request id. Messages about outside regular hours are
        /// logged with the "fileonly" source, and others as "IB Error". Any message arriving on an
        /// open socket while _isConnected is false marks the connection and raises Connected.
        /// Rejections flag the matching order. Missing-data errors on the snapshot ticker are
        /// time-stamped at most once per interval.
        /// </summary>
        public void error(int id, int errorCode, string errorMsg, string advancedOrderRejectJson)
        {
            var fileOnly = false;
            if (errorMsg.Contains("Outside Regular Trading Hours"))
            {
                fileOnly = true;
            }
            var sourceString = "IB Error";
            if(fileOnly)
            {
                sourceString = "fileonly";
            }
            SendMessage($"TickerId: {id.ToString()}, Code: {errorCode.ToString()}, Msg: {errorMsg}, advancedOrderRejectJson: {advancedOrderRejectJson}", sourceString);

            if (_clientSocket != null&& _clientSocket.IsConnected() && !_isConnected)
            {
                _isConnected = true;
                if (Connected != null)
                {
                    Connected.Invoke(this);
                }
            }

            // A rejection found by IsOrderReject marks the order with this id Rejected, stores the
            // message as its reason and raises OrderUpdated.
            if (IsOrderReject(errorMsg))
            {
                var ibTradeOrders = _orders.Where(x => x.OrderId == id.ToString()).ToList();
                if (ibTradeOrders.Count > 0)
                {
                    IBTradeOrder ibTradeOrder = ibTradeOrders[0];
                    ibTradeOrder.ErrorReason = errorMsg;
                    ibTradeOrder.Status = TradeOrderStatus.Rejected;
                    this.OrderUpdated?.Invoke(this, ibTradeOrder);
                }
            }

            // Only the ticker from SendInitialRequests is throttled. A repeat within
            // _maxMissingDataWarningFrequencyMinutes returns early; otherwise the current time is
            // stored.
            if (id == _requiredDataTickId)
            {
                if (errorCode == MISSING_DATA_SUBSCRIPTION_ERROR_CODE)
                {
                    if (_lastMissingDataWarning != null)
                    {
                        if ((DateTime.Now - _lastMissingDataWarning.Value).TotalMinutes < _maxMissingDataWarningFrequencyMinutes)
                        {
                            return;
                        }
                    }
                    _lastMissingDataWarning = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Recognises rejects by message text only: a generic rejection phrase or the minimum price
        /// variation message. The error code is not consulted.
        /// </summary>
        private bool IsOrderReject(string errorMsg)
        {
            if (errorMsg.Contains("Order rejected"))
            {
                return true;
            }
            if (errorMsg.Contains("The price does not conform to the minimum price variation for this contract."))
            {
                return true;
            }
            return false;
        }

        public void currentTime(long time)
        {
        }

        /// <summary>
        /// Forwards prices for feeds in _tickFeeds as PriceTick, with symbol and security type.
        /// Last maps to Trade, ask to Ask and bid to Bid, and any other field is also passed on as
        /// Trade. Ticks for the snapshot ticker are not in _tickFeeds and are dropped.
        /// </summary>
        public void tickPrice(int tickerId, int field, double price, TickAttrib attribs)
        {
            if (_tickFeeds.ContainsKey(tickerId))
            {
                var priceType = EvvoTia.Robot.PriceType.Trade;
                if (field == TICK_PRICE_FIELD_LAST_PRICE)
                {
                    priceType = EvvoTia.Robot.PriceType.Trade;
                }
                if (field == TICK_PRICE_FIELD_ASK_PRICE)
                {
                    priceType = EvvoTia.Robot.PriceType.Ask;
                }
                else if (field == TICK_PRICE_FIELD_BID_PRICE)
                {
                    priceType = EvvoTia.Robot.PriceType.Bid;
                }

                PriceTick?.Invoke((decimal)price, priceType, _tickFeeds[tickerId].Symbol, _tickFeeds[tickerId].SecType);
            }
        }

        public void tickSize(int tickerId, int field, decimal size)
        {
        }

        public void tickString(int tickerId, int field, string value)
        {
        }

        public void tickGeneric(int tickerId, int field, double value)
        {
        }

        public void tickEFP(int tickerId, int tickType, double basisPoints, string formattedBasisPoints, double impliedFuture,
            int holdDays, string futureExpiry, double dividendImpact, double dividendsToExpiry)
        {
        }

        public void deltaNeutralValidation(int reqId, DeltaNeutralContract deltaNeutralContract)
        {
        }

        public void tickOptionComputation(int tickerId, int field, double impliedVolatility, double delta, double optPrice, double pvDividend,
            double gamma, double vega, double theta, double undPrice)
        {
        }

        public void tickSnapshotEnd(int tickerId)
        {
        }

        /// <summary>
        /// First message after a successful connect. The order id counter starts at the id TWS
        /// gives, the manager is marked connected, and Connected is raised. If connectAck already
        /// came, the initial requests go out now; otherwise connectAck sends them. reqIds in
        /// SendInitialRequests brings this callback again, which resets the counter and raises
        /// Connected once more but cannot repeat the initial requests.
        /// </summary>
        public void nextValidId(int orderId)
        {
            try
            {
                SendMessage("Received next valid order id from TWS: " + orderId.ToString(), "fileonly");
                _currentOrderId = orderId;
                _receivedNextValidId = true;
                _isConnected = true;
                Connected?.Invoke(this);

                if (this._receivedConnectionAck && this._initialRequestsSent == false)
                {
                    SendMessage("[nextValidId] sending initial requests...", "fileonly");
                    SendInitialRequests();
                }
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Handles the comma list of account names, skipping empty entries left by a trailing
        /// comma. Each name goes through AddAccountIfRequired, which subscribes to new accounts,
        /// and AccountsComplete follows once the list is done.
        /// </summary>
        public void managedAccounts(string accountsList)
        {
            SendMessage("Received managedAccounts event: " + accountsList, "fileonly");
            foreach (var accountName in accountsList.Split(','))
            {
                if (accountName != "")
                {
                    var account = new Account();
                    account.Broker = this;
                    account.Name = accountName;
                    AddAccountIfRequired(account);
                }
            }

            AccountsComplete?.Invoke(this);
        }

        /// <summary>
        /// Only raises Disconnected. _isConnected and the collected state stay as they are until
        /// Disconnect or the timer changes them.
        /// </summary>
        public void connectionClosed()
        {
            SendMessage("Received connectionClosed event.", "IBClient");
            Disconnected?.Invoke(this);
        }
        public void accountSummary(int reqId, string account, string tag, string value, string currency)
        {
            SendMessage("accountSummary event reqId=" + reqId.ToString() + ", account=" + account + ", tag=" + tag + ", value=" + value + ", currency=" + currency, "fileonly");
        }
        public void accountSummaryEnd(int reqId)
        {
            reqId.ToString();
        }

        public void bondContractDetails(int reqId, ContractDetails contract)
        {
        }

        /// <summary>
        /// Classic account updates from the default account subscription. Only accounts already
        /// tracked are reported, and only when AccountUpdated has a handler. Five keys map to
        /// AccountUpdateType values; any other key, or a value that does not parse, is dropped.
        /// Exceptions are swallowed.
        /// </summary>
        public void updateAccountValue(string key, string valueAsString, string currency, string accountName)
        {
            try
            {
                if (accountName == "")
                {
                    return;
                }
                var accounts = _accounts.Where(x => x.Name == accountName).ToList();
                if (this.AccountUpdated != null && accounts.Count() > 0)
                {
                    var account = accounts.First();

                    if (key == "NetLiquidation")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.NetLiquidation, value);
                        }
                    }
                    else if (key == "BuyingPower")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.BuyingPower, value);
                        }
                    }
                    else if (key == "AvailableFunds")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.AvailableFunds, value);
                        }
                    }
                    else if (key == "RealizedPnL")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.RealizedProfit, value);
                        }
                    }
                    else if (key == "UnrealizedPnL")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.UnrealizedProfit, value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Portfolio update for a holding. Only stocks and CFDs on allowed exchanges are used.
        /// UpdatePosition refreshes the position, and then market value and profits are copied. An
        /// average cost of zero leaves the stored cost unchanged.
        /// </summary>
        public void updatePortfolio(Contract contract, decimal positionAmount, double marketPrice, double marketValue,
            double averageCost, double unrealisedPNL, double realisedPNL, string accountName)
        {
            SendMessage("Received updatePortfolio event: symbol=" + contract.Symbol + ", sectype=" + contract.SecType + ", positionAmount=" + positionAmount.ToString() + ", marketPrice=" + marketPrice.ToString() + ", averageCost=" + averageCost.ToString() + ", unrealizedPNL=" + unrealisedPNL.ToString() + ", realizedPNL=" + realisedPNL.ToString() + ", account=" + accountName, "fileonly");
            if (contract.SecType != "STK" && contract.SecType != "CFD")
            {
                return;
            }

            // A null Exchange is let through, while a set one must be a key of _allowedExchanges.
            if (contract.Exchange != null)
            {
                if (!_allowedExchanges.ContainsKey(contract.Exchange))
                {
                    if (contract.Currency == "USD")
                    {
                        contract.ToString();
                    }
                    return;
                }
            }

            var account = GetAccountFromName(accountName);
            if (account == null)
            {
                return;
            }
            var position = UpdatePosition(contract, positionAmount, accountName);
            position.MarketValue = (decimal)marketValue;
            position.RealizedProfit = (decimal)realisedPNL;
            position.UnrealizedProfit = (decimal)unrealisedPNL;
            if (averageCost != 0)
            {
                position.AverageCost = (decimal)averageCost;
            }
        }

        private Position UpdatePosition(Contract contract, decimal positionAmount, string accountName)
        {
            return UpdatePosition(contract.SecType, contract.Symbol, positionAmount, accountName);
        }

        /// <summary>
        /// Finds or creates the host Position for the symbol, account and type. It fills in broker,
        /// instrument, strategy and row data where they are missing, then raises PositionUpdated.
        /// Shares are written only before positionEnd; later share counts come from execDetails.
        /// Returns null when any step throws.
        /// </summary>
        private Position UpdatePosition(string secType, string symbol, decimal positionAmount, string accountName)
        {
            try
            {
                ITradingHost Host = RobotUtils.Current;
                Position position = new Position();
                Account account = GetAccountFromName(accountName);
                if (Host != null)
                {
                    // An existing host position is reused, so its strategy, row data and shares
                    // survive. Without a host, each call uses a fresh Position.
                    var existingPosition = Host.GetPosition(symbol, this, account, secType);
                    if (existingPosition != null)
                    {
                        position = existingPosition;
                    }
                }

                position.Broker = this;
                var instrument = GetInstrument(symbol, secType);
                position.Instrument = instrument;
                if (position.Strategy == null)
                {
                    position.Strategy = GetStrategyIfPossible(instrument, account);
                }

                if (position.RowData == null)
                {
                    position.RowData = GetAlertRowData(instrument, account);
                }

                if (!_receivedPositionsEnd)
                {
                    position.Shares = (int)positionAmount;
                }
                
                if (position.Account == null)
                {
                    position.Account = GetAccountFromName(accountName);
                }

                SendMessage("[UpdatePosition] - symbol=" + symbol + ", shares=" + positionAmount.ToString() + ", account=" + accountName + ", AverageCost=" + position.AverageCost.ToString(), "fileonly");

                PositionUpdated?.Invoke(this, position);

                return position;
            }
            catch(Exception e)
            {
                var s = e.StackTrace;
            }

            return null;
        }

        public void updateAccountTime(string timestamp)
        {
        }

        /// <summary>
        /// End of the classic account download. Raises AccountDownload for the named account,
        /// creating the account if it is unknown.
        /// </summary>
        public void accountDownloadEnd(string accountName)
        {
            var account = GetAccountFromName(accountName);
            AccountDownload?.Invoke(this, account);
        }

        /// <summary>
        /// Applies a status update to the tracked order with this id. It sets remaining and filled
        /// shares, the average fill price and the broker id, and fills in missing position,
        /// strategy and row data links. RobotUtils then attaches the order to its position, the
        /// status is mapped, and OrderUpdated is raised. Unknown ids are only logged.
        /// </summary>
        public void orderStatus(int orderId, string status, decimal filled, decimal remaining, double avgFillPrice, int permId,
            int parentId, double lastFillPrice, int clientId, string whyHeld, double mktCapPrice)
        {
            try
            {
                SendMessage($"[orderStatus] orderId={orderId.ToString()}, status={status}, filled={filled.ToString()}, remaining={remaining.ToString()}, avgFillPrice={avgFillPrice.ToString()}, parentid={parentId.ToString()}, lastFillPrice={lastFillPrice.ToString()}, clientid={clientId.ToString()}, whyheld={whyHeld}", "fileonly");
                // Keeps the local counter beyond ids seen from TWS. With the counter at 10, a
                // status for order 15 moves it to 16.
                if (orderId > _currentOrderId)
                {
                    SendMessage($"Updating next valid order id from orderstatus: {orderId.ToString()}", "fileonly");
                    _currentOrderId = orderId + 1;
                }

                var orders = _orders.Where(x => x.OrderId == orderId.ToString()).ToList();
                if (orders.Count() > 0)
                {
                    var tradeOrder = orders.First();
                    // Shares on the tracked order becomes the remaining quantity, so a fully
                    // filled order ends with zero shares.
                    tradeOrder.Shares = (int)remaining;
                    tradeOrder.FilledShares = (int)filled;
                    tradeOrder.FilledPrice = (decimal)avgFillPrice;
                    tradeOrder.BrokerOrderId = orderId.ToString();
                    if (tradeOrder.Position == null)
                    {
                        ITradingHost Host = RobotUtils.Current;
                        if (Host != null)
                        {
                            tradeOrder.Position = Host.GetPosition(tradeOrder.Symbol, this, tradeOrder.Account, tradeOrder.Instrument.SecType);
                        }
                    }
                    if (tradeOrder.TradingStrategy == null)
                    {
                        tradeOrder.TradingStrategy = GetStrategyIfPossible(tradeOrder.Instrument, tradeOrder.Account, tradeOrder.OrderReference);
                    }

                    if (tradeOrder.RowData == null)
                    {
                        tradeOrder.RowData = GetAlertRowData(tradeOrder.Instrument, tradeOrder.Account, tradeOrder.OrderReference);
                    }

                    // Every status update copies the order's strategy onto its position.
                    if (tradeOrder.Position != null)
                    {
                        tradeOrder.Position.Strategy = tradeOrder.TradingStrategy;
                    }

                    if (tradeOrder.Position != null && tradeOrder.Position.RowData == null && tradeOrder.RowData != null)
                    {
                        tradeOrder.Position.RowData = tradeOrder.RowData;
                    }

                    RobotUtils.AttachOrderToPosition(tradeOrder.Position, tradeOrder);

                    if (tradeOrder.Account == null && tradeOrder.Position != null && tradeOrder.Position.Account != null)
                    {
                        tradeOrder.Account = tradeOrder.Position.Account;
                    }

                    if (tradeOrder != null)
                    {
                        UpdateOrderStatus(tradeOrder, status);
                    }
                }
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Creates or refreshes the tracked order from an open order report and records its
        /// starting quantity in OriginalShares. It links strategy and row data by OrderRef, sets
        /// the account when the order names one, and raises OrderUpdated. Exceptions are swallowed.
        /// </summary>
        public void openOrder(int orderId, Contract contract, Order order, OrderState orderState)
        {
            try
            {
                SendMessage("[openOrder] orderId=" + orderId.ToString() + ", symbol=" + contract.Symbol + ", type=" + order.OrderType + ", ocagroup=" + order.OcaGroup, "fileonly");

                var instrument = new Instrument(contract.Symbol, contract.SecType);
                var tradeOrder = GetTradeOrder(orderId, contract, order, orderState);
                var account = GetAccountFromName(order.Account);
                tradeOrder.Order = order;
                tradeOrder.OriginalShares = (int)order.TotalQuantity;
                tradeOrder.TradingStrategy = GetStrategyIfPossible(instrument, account, order.OrderRef);
                tradeOrder.RowData = GetAlertRowData(instrument, account, order.OrderRef);

                if (order.Account != "")
                {
                    tradeOrder.Account = GetAccountFromName(order.Account);
                }

                OrderUpdated?.Invoke(this, tradeOrder);
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Marks the open-order snapshot complete. New orders seen after this are no longer flagged
        /// as existing before the connection.
        /// </summary>
        public void openOrderEnd()
        {
            _receivedOpenOrderEnd = true;
        }

        /// <summary>
        /// Turns today's stock and CFD fills into TradeExecution objects. The tracked order with
        /// the same id supplies the strategy, which also records the execution, and
        /// ExecutionReported is raised with that order or null. After positionEnd, fills for
        /// tracked orders also adjust the host position, clear its pending action, and let
        /// RobotUtils adjust the remaining exit orders.
        /// </summary>
        public void execDetails(int reqId, Contract contract, Execution execution)
        {
            try
            {
                SendMessage($"Received execDetails event: {reqId.ToString()}, symbol={contract.Symbol}, side={execution.Side}, price={execution.Price.ToString()}, shares={execution.Shares.ToString()}", "fileonly");

                if (contract.SecType != "STK" && contract.SecType != "CFD")
                {
                    return;
                }
                // Fills dated on a day other than the server's today are ignored. The comparison
                // uses yyyy-MM-dd text.
                var fillDate = GetDateFromExecution(execution.Time);
                if (fillDate.ToString("yyyy-MM-dd") != ServerFormats.Now.ToString("yyyy-MM-dd"))
                {
                    return;
                }
                // All handling below, including position adjustment, runs only when
                // ExecutionReported has a handler.
                if (this.ExecutionReported != null)
                {
                    ITradingHost Host = RobotUtils.Current;
                    var orderId = execution.OrderId.ToString();
                    var execId = execution.ExecId;
                    var symbol = contract.Symbol;
                    var execution1 = new TradeExecution();
                    execution1.Symbol = symbol;
                    execution1.Broker = this;
                    execution1.Instrument = GetInstrument(symbol, contract.SecType);
                    execution1.ExecId = execId;
                    execution1.OrderId = orderId;
                    execution1.FillTime = fillDate;
                    execution1.Price = execution.Price;
                    execution1.Shares = (int)execution.Shares;
                    execution1.Account = GetAccountFromName(execution.AcctNumber);
                    execution1.IsBuy = execution.Side == "BOT";
                    execution1.OrderReference = execution.OrderRef;
                    IBTradeOrder tradeOrder = null;
                    List<IBTradeOrder> tos = _orders.Where(x => x.OrderId == orderId).ToList();
                    if (tos.Count() > 0)
                    {
                        tradeOrder = tos.First();
                        execution1.Strategy = tos.First().TradingStrategy;
                        if (execution1.Strategy != null)
                        {
                            execution1.Strategy.AddExecution(execution1);
                        }
                    }
                    this.ExecutionReported.Invoke(this, execution1, tradeOrder);

                    var position = this.GetPosition(execution1.Symbol, execution1.Account, contract.SecType);
                    // Before positionEnd, position callbacks still set shares directly. After it,
                    // this is the place where share counts change.
                    if (_receivedPositionsEnd && tos.Count() > 0)
                    {
                        this.AdjustPosition(position, execution1);
                        Host?.RemovePositionFromPendingActionsList(position);
                        RobotUtils.AdjustExitOrders(position, execution1, tos.First(), _orders.OfType<TradeOrder>().ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Buys add the executed shares and sells subtract them. For example, a position of 100
        /// holds 70 after a 30-share sell.
        /// </summary>
        private void AdjustPosition(Position position, TradeExecution execution)
        {
            if (execution.IsBuy)
            {
                position.Shares += execution.Shares;
            }
            else
            {
                position.Shares -= execution.Shares;
            }
        }

        private Position GetPosition(string symbol, Account account, string secType)
        {
            Position position = null;
            ITradingHost Host = RobotUtils.Current;
            if (Host != null)
            {
                position = Host.GetPosition(symbol, this, account, secType);
            }
            return position;
        }

        public void execDetailsEnd(int reqId)
        {
            ExecutionsEnd?.Invoke(this);
        }

        /// <summary>
        /// Forwards only the execution id, commission and realized PnL, and only when a handler
        /// exists.
        /// </summary>
        public void commissionReport(CommissionReport commissionReport)
        {
            if (this.CommissionReported != null)
            {
                this.CommissionReported.Invoke(this, commissionReport.ExecId, commissionReport.Commission, commissionReport.RealizedPNL);
            }
        }

        public void fundamentalData(int reqId, string data)
        {
        }

        public void historicalData(int reqId, string date, double open, double high, double low, double close, int volume, int count,
            double WAP, bool hasGaps)
        {
        }

        public void historicalDataEnd(int reqId, string start, string end)
        {
        }

        public void marketDataType(int reqId, int marketDataType)
        {
        }

        public void updateMktDepth(int tickerId, int position, int operation, int side, double price, decimal size)
        {
        }


        public void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price,
            decimal size, bool isSmartDepth)
        {
        }

        public void updateNewsBulletin(int msgId, int msgType, string message, string origExchange)
        {
        }

        /// <summary>
        /// Position report for one account and contract. Stocks and CFDs on allowed exchanges
        /// update the host position and cost. A one-shot PnL request is then made per account, type
        /// and symbol, and pnlSingle fills in its values and cancels it. The same holding is
        /// requested again under its first id only when its share count changed.
        /// </summary>
        public void position(string accountName, Contract contract, decimal positionAmount, double averageCost)
        {

            if (contract.SecType != "STK" && contract.SecType != "CFD")
            {
                return;
            }

            if (contract.Exchange != null)
            {
                if (!_allowedExchanges.ContainsKey(contract.Exchange))
                {
                    if (contract.Currency == "USD")
                    {
                        contract.ToString();
                    }
                    return;
                }
            }

            var position = UpdatePosition(contract, positionAmount, accountName);
            if (averageCost != 0)
            {
                position.AverageCost = (decimal)averageCost;
            }

            // Key for PnL tracking. Shares is carried along, but equality uses only account, type
            // and symbol.
            var positionData = new PositionData() { AccountName = accountName, Symbol = position.Symbol, SecType = contract.SecType, Shares = (int)positionAmount };
            // ContainsValue uses the overridden Equals, so this is true for any earlier report of
            // the same holding, whatever its shares. For example, a first report of 100 shares
            // gets request id 0. A later report of 150 reuses id 0 and requests again, and a
            // repeat of 150 sends nothing.
            if (!_positionData.ContainsValue(positionData))
            {
                _clientSocket.reqPnLSingle(_currentPnLSingleReqId, accountName, "", contract.ConId);
                _positionData.Add(_currentPnLSingleReqId, positionData);
                _positionDataReverse.Add(positionData, _currentPnLSingleReqId);
                _currentPnLSingleReqId++;
            }
            else
            {
                if (_positionDataReverse.ContainsKey(positionData))
                {
                    var reqId = _positionDataReverse[positionData];
                    if (_positionData[reqId].Shares != positionData.Shares)
                    {
                        _clientSocket.reqPnLSingle(reqId, accountName, "", contract.ConId);
                        _positionData[reqId] = positionData;
                    }
                }
            }
        }

        /// <summary>
        /// Marks positions as loaded; from here on, UpdatePosition stops writing share counts and
        /// execDetails adjusts them instead. PositionsEnd is raised after the flag is set.
        /// </summary>
        public void positionEnd()
        {
            _receivedPositionsEnd = true;
            PositionsEnd?.Invoke(this);
        }

        public void realtimeBar(int reqId, long time, double open, double high, double low, double close, decimal volume,
            decimal WAP, int count)
        {
        }

        public void scannerParameters(string xml)
        {
        }

        public void scannerData(int reqId, int rank, ContractDetails contractDetails,
            string distance, string benchmark, string projection, string legsStr)
        {
        }

        public void scannerDataEnd(int reqId)
        {
        }

        /// <summary>
        /// FA configuration reply. The allocation profile names it contains are raised through
        /// AllocationProfilesReceived, possibly as an empty list.
        /// </summary>
        public void receiveFA(int faDataType, string faXmlData)
        {
            SendMessage("receiveFA event faDataType=" + faDataType.ToString() + ", faXmlData=" + faXmlData, "fileonly");
            List<string> profileNames = GetFAProfiles(faXmlData);
            AllocationProfilesReceived?.Invoke(this, profileNames);
        }

        /// <summary>
        /// Reads profile names from the FA XML with DTD processing ignored and no resolver. Each
        /// name element under ListOfAllocationProfiles/AllocationProfile adds its text in document
        /// order. A parse error is swallowed, and an empty list is returned.
        /// </summary>
        private List<string> GetFAProfiles(string xml_string)
        {
            var ret = new List<string>();
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (StringReader sreader = new StringReader(xml_string))
                using (XmlReader xreader = XmlReader.Create(sreader, settings))
                {
                    var doc = new XPathDocument(xreader);
                    XPathNavigator nav = doc.CreateNavigator();

                    string exp = "/ListOfAllocationProfiles/AllocationProfile/name";
                    XPathExpression expr = nav.Compile(exp);

                    XPathNodeIterator listIter = nav.Select(expr);

                    while (listIter.MoveNext())
                    {
                        string name = listIter.Current.Value;
                        ret.Add(name);
                    }
                }
            }
            catch { }
            return ret;
        }

        public void verifyMessageAPI(string apiData)
        {
            SendMessage("verifyMessageAPI event: apiData=" + apiData, "fileonly");
        }

        public void verifyCompleted(bool isSuccessful, string errorText)
        {
        }

        public void displayGroupList(int reqId, string groups)
        {
        }

        public void displayGroupUpdated(int reqId, string contractInfo)
        {
        }

        public void verifyAndAuthMessageAPI(string apiData, string xyzChallenge)
        {
        }

        public void verifyAndAuthCompleted(bool isSuccessful, string errorText)
        {
        }

        /// <summary>
        /// Handshake acknowledgement. With asynchronous connect, the API must be started explicitly
        /// here. The ack flag is then set, and if nextValidId already arrived, the initial requests
        /// go out.
        /// </summary>
        public void connectAck()
        {
            SendMessage("connectAck received", "fileonly");
            if (_clientSocket.AsyncEConnect)
                _clientSocket.startApi();

            this._receivedConnectionAck = true;

            if (this._receivedNextValidId && this._initialRequestsSent == false)
            {
                SendMessage("[connectAck] sending initial requests...", "fileonly");
                SendInitialRequests();
            }
        }

        /// <summary>
        /// Runs once per connection. Requests FA profiles, the account list, the next order id,
        /// executions with an empty filter, open orders, positions and automatic binding of open
        /// orders. It then takes a snapshot of a fixed stock under _requiredDataTickId, so
        /// missing-data errors show up in error(), and starts the connection timer.
        /// </summary>
        private void SendInitialRequests()
        {
            if (this._initialRequestsSent == false)
            {
                this._initialRequestsSent = true;

                _clientSocket.setServerLogLevel(5);
                _clientSocket.requestFA(FA_DATA_TYPE_PROFILES);
                _clientSocket.reqManagedAccts();
                _clientSocket.reqIds(1);
                _clientSocket.reqExecutions(GetTickId(), new ExecutionFilter());

                // Open orders of all clients are requested only in development mode with
                // REQUEST_ALL_IB_ORDERS set to YES. Otherwise only this client's open orders are
                // requested.
                if (GuiEnvironment.DevelopmentMode && XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "REQUEST_ALL_IB_ORDERS"), "ENABLED", "NO") == "YES")
                {
                    _clientSocket.reqAllOpenOrders();
                }
                else
                {
                    _clientSocket.reqOpenOrders();
                }

                _clientSocket.reqPositions();
                _clientSocket.reqAutoOpenOrders(true);

                _requiredDataTickId = GetTickId();
                _clientSocket.reqMktData(_requiredDataTickId, Contract(new Instrument("SPY", "STK")), "", true, false, null);

                StartConnectionCheckTimer();

                SendMessage("Done attempting to connect to TWS.", "fileonly");
            }
        }

        public void positionMulti(int requestId, string account, string modelCode, Contract contract, decimal pos, double avgCost)
        {
        }

        public void positionMultiEnd(int requestId)
        {
        }

        /// <summary>
        /// Per-account updates from reqAccountUpdatesMulti, mapped exactly as in
        /// updateAccountValue: tracked accounts only, five keys, and values that parse.
        /// </summary>
        public void accountUpdateMulti(int requestId, string accountName, string modelCode, string key, string valueAsString, string currency)
        {
            try
            {
                if (accountName == "")
                {
                    return;
                }
                var accounts = _accounts.Where(x => x.Name == accountName).ToList();
                if (this.AccountUpdated != null && accounts.Count() > 0)
                {
                    var account = accounts.First();

                    if (key == "NetLiquidation")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.NetLiquidation, value);
                        }
                    }
                    else if (key == "BuyingPower")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.BuyingPower, value);
                        }
                    }
                    else if (key == "AvailableFunds")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.AvailableFunds, value);
                        }
                    }
                    else if (key == "RealizedPnL")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.RealizedProfit, value);
                        }
                    }
                    else if (key == "UnrealizedPnL")
                    {
                        if (ServerFormats.TryParse(valueAsString, out double value))
                        {
                            AccountUpdated?.Invoke(this, account, AccountUpdateType.UnrealizedProfit, value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var z = ex.StackTrace;
            }
        }

        /// <summary>
        /// Resolves the request id to its account name and raises AccountDownload. Ids not in
        /// _accountUpdateMultiIds are ignored.
        /// </summary>
        public void accountUpdateMultiEnd(int requestId)
        {
            var accountName = "";
            if (_accountUpdateMultiIds.ContainsKey(requestId))
            {
                accountName = _accountUpdateMultiIds[requestId];
            }
            else
            {
                return;
            }
            var account = GetAccountFromName(accountName);
            AccountDownload?.Invoke(this, account);
        }

        /// <summary>
        /// Cancels every multi account subscription still recorded. Disconnect clears the map
        /// afterwards.
        /// </summary>
        private void CancelAccountUpdateMulti()
        {
            foreach (var reqId in _accountUpdateMultiIds.Keys)
            {
                _clientSocket?.cancelAccountUpdatesMulti(reqId);
            }
        }

        public void securityDefinitionOptionParameter(int reqId, string exchange, int underlyingConId, string tradingClass,
            string multiplier, HashSet<string> expirations, HashSet<double> strikes)
        {
        }

        public void securityDefinitionOptionParameterEnd(int reqId)
        {
        }

        public void softDollarTiers(int reqId, SoftDollarTier[] tiers)
        {
        }

        public bool SupportsImmediateReversal()
        {
            return true;
        }

        public bool SupportsAllocationProfiles()
        {
            return true;
        }

        public void historicalData(int reqId, IBApi.Bar bar)
        {
        }

        public void historicalDataUpdate(int reqId, IBApi.Bar bar)
        {
        }

        public void familyCodes(FamilyCode[] familyCodes)
        {
        }

        public void symbolSamples(int reqId, ContractDescription[] contractDescriptions)
        {
        }

        public void mktDepthExchanges(DepthMktDataDescription[] depthMktDataDescriptions)
        {
        }

        public void tickNews(int tickerId, long timeStamp, string providerCode, string articleId, string headline, string extraData)
        {
        }

        public void smartComponents(int reqId, Dictionary<int, KeyValuePair<string, char>> theMap)
        {
        }

        public void tickReqParams(int tickerId, double minTick, string bboExchange, int snapshotPermissions)
        {
        }

        public void newsProviders(NewsProvider[] newsProviders)
        {
        }

        public void newsArticle(int requestId, int articleType, string articleText)
        {
        }

        public void historicalNews(int requestId, string time, string providerCode, string articleId, string headline)
        {
        }

        public void historicalNewsEnd(int requestId, bool hasMore)
        {
        }

        public void headTimestamp(int reqId, string headTimestamp)
        {
        }

        public void histogramData(int reqId, HistogramEntry[] data)
        {
        }

        public void rerouteMktDataReq(int reqId, int conId, string exchange)
        {
        }

        public void rerouteMktDepthReq(int reqId, int conId, string exchange)
        {
        }

        public void pnl(int reqId, double dailyPnL, double unrealizedPnL, double realizedPnL)
        {
        }

        /// <summary>
        /// One-shot PnL reply for a holding from position(). The position is refreshed with the
        /// reported size. Fields that come back as double.MaxValue, the IBApi marker for an unset
        /// value, keep their old values. The subscription is then cancelled, so each request yields
        /// one update.
        /// </summary>
        public void pnlSingle(int reqId, decimal pos, double dailyPnL, double unrealizedPnL, double realizedPnL, double marketValue)
        {
            if (_positionData.ContainsKey(reqId))
            {
                var positionData = _positionData[reqId];
                var position = this.UpdatePosition(positionData.SecType, positionData.Symbol, pos, positionData.AccountName);
                if (marketValue != double.MaxValue)
                {
                    position.MarketValue = (decimal)marketValue;
                }
                if (realizedPnL != double.MaxValue)
                {
                    position.RealizedProfit = (decimal)realizedPnL;
                }
                if (unrealizedPnL != double.MaxValue)
                {
                    position.UnrealizedProfit = (decimal)unrealizedPnL;
                }

                _clientSocket.cancelPnLSingle(reqId);
            }
        }

        public void historicalTicks(int reqId, HistoricalTick[] ticks, bool done)
        {
        }

        public void historicalTicksBidAsk(int reqId, HistoricalTickBidAsk[] ticks, bool done)
        {
        }

        public void historicalTicksLast(int reqId, HistoricalTickLast[] ticks, bool done)
        {
        }

        public void tickByTickAllLast(int reqId, int tickType, long time, double price, decimal size, TickAttribLast attribs, string exchange, string specialConditions)
        {
        }

        public void tickByTickBidAsk(int reqId, long time, double bidPrice, double askPrice, decimal bidSize, decimal askSize, TickAttribBidAsk attribs)
        {
        }

        public void tickByTickMidPoint(int reqId, long time, double midPoint)
        {
        }

        public void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, int size, bool isSmartDepth)
        {
        }

        public void orderBound(long orderId, int apiClientId, int apiOrderId)
        {
        }

        public void BrokerLoaded()
        {
        }

        public void completedOrder(Contract contract, IBApi.Order order, OrderState orderState)
        {
        }

        public void completedOrdersEnd()
        {
        }

        public void AuthenticationToken(string token)
        {
        }

        public void SetAuthenticationTokenResponse(bool success)
        {
        }

        public System.Drawing.Image ImageSettings()
        {
            return global::BrokerInterfaceIB.Properties.Resources.settings;
        }

        public System.Drawing.Image ImageReporting()
        {
            return global::BrokerInterfaceIB.Properties.Resources.settings;
        }

        public System.Drawing.Image Image()
        {
            return global::BrokerInterfaceIB.Properties.Resources.ib;
        }

        public System.Drawing.Image ImageOff()
        {
            return global::BrokerInterfaceIB.Properties.Resources.disconnected;
        }

        public System.Drawing.Image ImageOn()
        {
            return global::BrokerInterfaceIB.Properties.Resources.connected;
        }

        public Boolean HasSettings()
        {
            return true;
        }

        public Boolean HasReporting()
        {
            return false;
        }

        public void ShowReporting()
        {
        }

        public Boolean HasPaperTrading()
        {
            return false;
        }

        /// <summary>
        /// Settings entry point. On the host's thread, it loads the stored details into the fields
        /// and shows the dialog in settings mode. When the dialog reports a changed connection
        /// while connected, it disconnects and reconnects with the newly saved values.
        /// </summary>
        public void ShowSettings()
        {
            ITradingHost host = RobotUtils.Current;
            host.BeginInvokeIfRequired(() =>
            {
                GetConnectionDetailsFromSettings();
                if (GetConnectionDetailsFromUser(true))
                {
                    this.Disconnect();
                    this.Connect();
                }
            });
        }

        public void AddAccount(string name, int value)
        {
        }

        public void DeleteAccount(int accountId)
        {
        }

        public void tickOptionComputation(int tickerId, int field, int tickAttrib, double impliedVolatility, double delta, double optPrice, double pvDividend, double gamma, double vega, double theta, double undPrice)
        {
        }

        public void replaceFAEnd(int reqId, string text)
        {
        }

        public void wshMetaData(int reqId, string dataJson)
        {
        }

        public void wshEventData(int reqId, string dataJson)
        {
        }

        public void historicalSchedule(int reqId, string startDateTime, string endDateTime, string timeZone, HistoricalSession[] sessions)
        {
        }

        public void userInfo(int reqId, string whiteBrandingId)
        {
        }

        /// <summary>
        /// Key for per-holding PnL requests in position() and pnlSingle. Account name, security
        /// type and symbol identify the holding, while Shares records the size at the last request.
        /// </summary>
        public class PositionData
        {
            private string _accountName;
            private string _symbol;
            private string _secType;
            private int _share;

            public string AccountName { get { return _accountName; } set { _accountName = value; } }
            public string Symbol { get { return _symbol; } set { _symbol = value; } }
            public string SecType { get { return _secType; } set { _secType = value; } }
            public int Shares { get { return _share; } set { _share = value; } }

            /// <summary>
            /// Equality ignores Shares, so both dictionaries treat all reports of one holding as
            /// the same key, whatever their size.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is PositionData))
                {
                    return false;
                }

                var pd = obj as PositionData;

                return AccountName == pd.AccountName && SecType == pd.SecType && Symbol == pd.Symbol;
            }

            public bool Equals(PositionData pd)
            {
                if (pd == null)
                {
                    return false;
                }

                return AccountName == pd.AccountName && SecType == pd.SecType && Symbol == pd.Symbol;
            }

            /// <summary>
            /// The hash mixes only the three identity fields, which keeps it consistent with
            /// Equals. Null fields count as 0, and unchecked lets the multiplications wrap.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return (((((int)2166136261 * 16777619) ^ (AccountName != null ? AccountName.GetHashCode() : 0)) * 16777619 ^ (SecType != null ? SecType.GetHashCode() : 0)) * 16777619) ^ (Symbol != null ? Symbol.GetHashCode() : 0);
                }
            }
        }

        public void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares) {

        }
    }
}
