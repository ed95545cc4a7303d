/*
 * Connects the Robot to the broker through MibeVioApi and turns the API's callbacks into the
 * Robot's broker events. Connect reads the environment's key and secret, builds the API with its
 * callbacks, and fetches the portfolio on a worker thread. On the host's thread it then raises
 * Connected and reports accounts, orders and positions. New orders are built as OrderWrapper
 * objects and sent by Place on a worker thread, with exits sent after the entry as its children.
 * Order news runs on the host's thread under _orderLock and updates the cached TradeOrder list,
 * reporting each fill state once; Disconnect and portfolio loads clear that cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrokerInterfaceMibeVio.Api;
using BrokerInterfaceMibeVio.Api.Models;
using BrokerInterfaceMibeVio.UI;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using CyleNia.XML;
using DalneVia.Clients.MarketData;
using EvvoTia;

namespace BrokerInterfaceMibeVio
{
    /// <summary>
    /// The Robot's broker for MibeVio: an IBroker over MibeVioApi (its OAuth1 REST client), one
    /// instance for the production environment ("MibeVio", code ETR) and one for the sandbox
    /// ("MibeVio Sandbox", code ETRS). Accounts, orders and positions come from the API's portfolio
    /// load and its callbacks; orders go out through PlaceOrder/PlaceOrders (locally held exits
    /// wait for their entry), ModifyOrReplaceOrder and CancelOrder. Quotes come from the
    /// market-data stream (NewTradeQuote) and the API's polling. The application key and secret
    /// of each environment come from the MIBEVIO global setting.
    /// </summary>
    public class MibeVioManager : BrokerManager, IBroker, IBrokerInit, IReconnectsQuietly, IReportsOrdersInFlight
    {
        private const string BROKER = "MibeVio";
        private const string INTERNAL_CODE = "ETR";

        public event ConnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event MessageSentHandler MessageSent;
        public event OrderSentHandler OrderCreated;
        public event OrderUpdatedHandler OrderUpdated;
        public event ExecutionReportedHandler ExecutionReported;
        public event AccountReceivedHandler AccountReceived;
        public event AccountsCompleteHandler AccountsComplete;
        public event PositionUpdatedHandler PositionUpdated;
        public event PositionsEndHandler PositionsEnd;
        public event ExecutionsEndHandler ExecutionsEnd;
        public event AccountDownloadHandler AccountDownload { add { } remove { } } // not used
        public event CommissionReportedHandler CommissionReported { add { } remove { } } // not used
        public event AccountUpdatedHandler AccountUpdated;
        public event OcaGroupReceivedHandler OcaGroupReceived { add { } remove { } } // not used
        public event DebugStatusChangedHandler DebugStatusChanged { add { } remove { } } // not used
        public event AllocationProfilesReceivedHandler AllocationProfilesReceived { add { } remove { } } // not used
        public event PriceTickHandler PriceTick;

        /// <summary>
        /// Chooses the name, internal code, image, settings keys, the flag passed to api.Connect
        /// and whether TestBuildGuard treats orders as live.
        /// </summary>
        private readonly bool _production;
        private readonly IMainProgram _mainProgram;
        /// <summary>
        /// Guards _orders, _reportedFills, _filledReported and _ocaGroups. HandleOrderAction
        /// changes them under this lock, and Disconnect and LoadPortfolio clear them under it.
        /// </summary>
        private readonly object _orderLock = new object();
        /// <summary>
        /// Handed to each new MibeVioApi, so SymbolsInFlight and ReportOrdersInFlight read the
        /// symbols recorded on that shared object.
        /// </summary>
        private readonly OrdersInFlight _inFlight = new OrdersInFlight();
        private MibeVioApi _api;
        private bool _connected;
        /// <summary>
        /// Covers the time from Connect until the portfolio load reaches the host's thread, so a
        /// second Connect in that time returns false.
        /// </summary>
        private bool _connecting;
        private List<TradeOrder> _orders = new List<TradeOrder>();
        /// <summary>
        /// Holds execution ids, each an order id plus its cumulative filled quantity, so a repeated
        /// report of the same fill state is not reported again.
        /// </summary>
        private readonly HashSet<string> _reportedFills = new HashSet<string>();
        /// <summary>
        /// Shares already reported per order, so a growing fill reports only its growth.
        /// </summary>
        private readonly Dictionary<string, decimal> _filledReported = new Dictionary<string, decimal>();
        /// <summary>
        /// One OcaGroup object per group name, so every order of a group refers to the same object.
        /// </summary>
        private readonly Dictionary<string, OcaGroup> _ocaGroups = new Dictionary<string, OcaGroup>();
        /// <summary>
        /// Symbols with a running feed, compared without case. NewTradeQuote raises PriceTick only
        /// for these. The set is locked on itself at each use.
        /// </summary>
        private readonly HashSet<string> _feeds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MibeVioManager(IMainProgram mainProgram, bool production)
        {
            _mainProgram = mainProgram;
            _production = production;
        }

        /// <summary>
        /// The production broker first, then the sandbox one.
        /// </summary>
        public static IList<object> GetBrokerExtensions(object robotProgram)
        {
            var mainProgram = (IMainProgram)robotProgram;
            return new List<object> { new MibeVioManager(mainProgram, true), new MibeVioManager(mainProgram, false) };
        }

        public void BrokerInit() { }

        public string Name() => _production ? BROKER : BROKER + " Sandbox";

        public string InternalCode() => _production ? INTERNAL_CODE : INTERNAL_CODE + "S";

        public Image Image() => _production ? Properties.Resources.mibevio : Properties.Resources.mibevio_sandbox;

        public Image ImageOn() => Properties.Resources.connected;

        public Image ImageOff() => Properties.Resources.disconnected;

        public Image ImageSettings() => Properties.Resources.settings;

        public Image ImageReporting() => Properties.Resources.settings;

        public bool HasSettings() => true;

        public bool HasReporting() => false;

        /// <summary>
        /// Only the sandbox instance reports paper trading.
        /// </summary>
        public bool HasPaperTrading() => !_production;

        public void ShowReporting() { }

        public void ShowSettings()
        {
            // Settings need the API client, and _connected is only true after a connect has loaded
            // the portfolio.
            if (!_connected)
            {
                MessageBox.Show("You must be connected to the " + BROKER + " Broker to configure settings.",
                    BROKER + " Broker Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            using (var settings = new frmSettings(_api))
            {
                settings.ShowDialog(RobotUtils.FindExistingRobotForm());
                // Runs whether or not the user signed out.
                _api.SettingsClosed();
                if (settings.SignOutFlag)
                {
                    // The saved token is dropped, so the next connect asks for a new sign-in.
                    Properties.Settings.Default.accessToken = "";
                    Properties.Settings.Default.accessTokenSecret = "";
                    Properties.Settings.Default.Save();
                    Disconnect();
                }
            }
        }

        public void AuthenticationToken(string token) { }

        public void SetAuthenticationTokenResponse(bool success) { }

        public void ResetConnection() { }

        public void BrokerLoaded() { }

        public void RobotClosing()
        {
            // A manager that is not connected needs no shutdown here.
            if (_connected) Disconnect();
        }

        public void SetDefaultAccount(Account account) { }

        public void ChangeDebugStatus(bool enabled) { }

        public void InstrumentUpdate(Instrument instrument) { }

        public bool ProvidesPositionPL() => false;

        public bool ProvidesPreviousDayUnrealizedProfit() => false;

        public bool SupportsImmediateReversal() => false;

        public bool SupportsAllocationProfiles() => false;

        public void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares) { }

        public void AddAccount(string name, int value) { }

        public void DeleteAccount(int accountId) { }

        public bool IsConnected() => _connected;

        public IList<string> SymbolsInFlight => _inFlight.Symbols;

        public string ReportOrdersInFlight()
        {
            var symbols = _inFlight.Symbols;
            // Example: in-flight symbols ABC and XYZ give "2 order(s) on their way to MibeVio:
            // ABC, XYZ"; no symbols give an empty string.
            return symbols.Count == 0 ? "" : symbols.Count + " order(s) on their way to " + BROKER + ": " + string.Join(", ", symbols);
        }

        /// <summary>
        /// A user connect may ask for a sign-in, so the needsSignIn result is discarded here; it
        /// matters only to ReconnectQuietly.
        /// </summary>
        public bool Connect() => Connect(true, out _);

        /// <summary>
        /// Renews the saved sign-in without asking; needsSignIn tells when only a new sign-in helps.
        /// </summary>
        public bool ReconnectQuietly(out bool needsSignIn) => Connect(false, out needsSignIn);

        /// <summary>
        /// Returns true once the API has connected and the portfolio fetch has started; Connected
        /// fires later, on the host's thread. Returns false when already connected or connecting,
        /// when a key or secret is missing, when the API connect fails, or when a step throws.
        /// </summary>
        private bool Connect(bool signInAllowed, out bool needsSignIn)
        {
            needsSignIn = false;
            if (_connected || _connecting) return false;

            var environment = _production ? "PRODUCTION" : "SANDBOX";
            // Reads PRODUCTION_KEY and PRODUCTION_SECRET, or SANDBOX_KEY and SANDBOX_SECRET, under
            // the MIBEVIO node; a missing value comes back as "".
            var apiKey = Setting(environment + "_KEY");
            var apiSecret = Setting(environment + "_SECRET");
            if (apiKey == "" || apiSecret == "")
            {
                SendMessage("No " + BROKER + " application key is set for the " + environment.ToLowerInvariant() + " environment (MIBEVIO setting).");
                return false;
            }

            // Set before the API is built, so a second Connect during this attempt stops at the
            // guard above.
            _connecting = true;
            try
            {
                var api = new MibeVioApi(TIUserSession.UserName, Version(), _inFlight) { SignInAllowed = signInAllowed };
                api.OnMessage(SendMessage)
                    .OnQuote(OnQuote)
                    .OnOrderAction(OnOrderAction)
                    .OnAccountUpdate(OnAccountUpdate)
                    .OnTokenExpired(OnTokenExpired)
                    .OnExitRefused(OnExitRefused);

                // A failed API connect clears _connecting and passes on the API's NeedsSignIn,
                // which tells a quiet reconnect whether only a new sign-in would help.
                if (!api.Connect(_production, apiKey, apiSecret, GuiEnvironment.DevelopmentMode))
                {
                    needsSignIn = api.NeedsSignIn;
                    _connecting = false;
                    return false;
                }
                // Stored only after a successful connect, so the failure paths above leave _api
                // unchanged.
                _api = api;

                var host = RobotUtils.Current;
                // The whole portfolio is fetched on a worker thread. Everything reported from it
                // is marshalled to the host captured just above.
                Task.Run(() =>
                {
                    try
                    {
                        var accounts = _api.GetUserPortfolio();
                        host.BeginInvokeIfRequired(() =>
                        {
                            // _connected becomes true only here, after the portfolio arrived, so
                            // RefusedAsNotConnected blocks orders until then.
                            _connected = true;
                            _connecting = false;
                            Connected?.Invoke(this);
                            LoadPortfolio(accounts);
                            // Trade quotes are taken only if the shared market-data client already
                            // exists at this point.
                            if (MarketDataClient.Created) MarketDataClient.Instance.OnTradeQuoteAdd(NewTradeQuote);
                        });
                    }
                    catch (Exception ex)
                    {
                        TILogger.Error(ex.Message, ex, "", BROKER);
                        // A failed fetch leaves the manager neither connected nor connecting, so
                        // Connect can be tried again.
                        _connecting = false;
                        SendMessage(ex.Message);
                    }
                });
                // True means the connect has started, not that the portfolio is loaded.
                return true;
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", BROKER);
                _connecting = false;
                return false;
            }
        }

        public bool Disconnect()
        {
            try
            {
                if (MarketDataClient.Created) MarketDataClient.Instance.OnTradeQuoteRemove(NewTradeQuote);
                _api?.Disconnect();
                _connected = false;
                _connecting = false;
                // Cleared under _orderLock, so a reconnect starts with no cached orders, fill
                // history or OCA groups.
                lock (_orderLock)
                {
                    _orders.Clear();
                    _reportedFills.Clear();
                    _filledReported.Clear();
                    _ocaGroups.Clear();
                }
                Disconnected?.Invoke(this);
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", BROKER);
            }
            // Returns true in every case, including when a step threw and was only logged.
            return true;
        }

        public void StartMarketFeed(Instrument instrument)
        {
            // Does nothing while no API client exists, so feeds started before the first connect
            // are not recorded.
            if (instrument?.Symbol == null || _api == null) return;
            lock (_feeds) _feeds.Add(instrument.Symbol);
            _api.SubscribeMarketData(instrument.Symbol);
            // The symbol is also subscribed on the shared market-data client under the broker's
            // name; its trades come back through NewTradeQuote.
            if (MarketDataClient.Created) MarketDataClient.Instance.SubscribeTradeQuote(BROKER, instrument.Symbol);
        }

        public void StopMarketFeed(Instrument instrument)
        {
            if (instrument?.Symbol == null || _api == null) return;
            lock (_feeds) _feeds.Remove(instrument.Symbol);
            _api.UnSubscribeMarketData(instrument.Symbol);
            if (MarketDataClient.Created) MarketDataClient.Instance.UnSubscribeTradeQuote(BROKER, new List<string> { instrument.Symbol });
        }

        private bool RefusedAsTestBuild()
        {
            // TestBuildGuard decides from _production whether live orders are blocked. A refusal
            // is reported as a message and the order is dropped.
            if (!TestBuildGuard.RefusesLiveOrders(_production)) return false;
            SendMessage("This copy is a test build; live orders are off");
            return true;
        }

        private bool RefusedAsNotConnected()
        {
            if (_connected) return false;
            SendMessage("You must be connected before placing an order.");
            return true;
        }

        public void SubmitOrder(Account account, string symbol, bool buy, TradeType tradeType, decimal shares,
            decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null,
            DateTime? goodAfterTime = null, int? localOrderId = null, OcaGroup ocaGroup = null,
            DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null,
            TradeOrderSource source = default(TradeOrderSource), string secType = "STK", string timeInForce = "GTC")
        {
            if (RefusedAsTestBuild() || RefusedAsNotConnected()) return;
            try
            {
                // A null RobotUtils.Current throws here, and the catch below turns that into the
                // failure message.
                var position = RobotUtils.Current.GetPosition(symbol, this, account);
                // Signed shares, negative when short. OrderAction uses the sign to choose between
                // cover, sell and short.
                var held = position?.Shares ?? 0;
                var order = NewOrderWrapper(account, symbol, OrderAction(buy, held), tradeType, shares, limitPrice, stopPrice,
                    goodAfterTime, goodUntilTime, timeInForce, strategy);
                order.OcaGroup = ocaGroup?.Name;
                order.OutsideRth = strategy != null && strategy.OutsideRth;
                // Each exit takes the opposite side of the entry and is asked for
                // GOOD_UNTIL_CANCEL; OrderTerm turns a market exit into GOOD_FOR_DAY. Exits built
                // here get no OCA group, unlike those in SubmitOrders.
                var exits = (exitOrders ?? new List<TradeOrder>())
                    .Select(e => NewOrderWrapper(account, symbol, buy ? "SELL" : "BUY_TO_COVER", e.TradeType, e.Shares,
                        e.LimitPrice, e.StopPrice, e.GoodAfterTime, e.GoodUntilTime, "GOOD_UNTIL_CANCEL", strategy))
                    .ToList();
                Place(order, exits);
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", BROKER);
                SendMessage("The " + symbol + " order did not go out to " + BROKER + ": " + ex.Message);
            }
        }

        public void SubmitOrders(Account account, Instrument instrument, RowData rowData, TradingStrategy strategy)
        {
            if (RefusedAsTestBuild() || RefusedAsNotConnected()) return;
            try
            {
                // The tick size is set to 0.01 before it is handed to every share and price helper
                // below.
                instrument.MinMove = 0.01;
                var direction = rowData.GetAsString("TradeDirection", "-2");
                // The fallback "-2" means the strategy's own side; any other value buys only when
                // it is "1". Example: "-1" gives a short entry.
                var buy = direction == "-2" ? strategy.Long : direction == "1";
                // A zero size stops the order before any wrapper is built.
                var shares = GetShares(rowData, strategy, instrument.MinMove.Value);
                if (shares == 0)
                {
                    SendMessage("Order size is zero for " + instrument.Symbol + " so skipping.");
                    return;
                }

                // An ENTRY_ORDER_TYPE in the row overrides the strategy's entry type. An unknown
                // non-empty value matches no branch and leaves a market order.
                var entryType = rowData.GetAsString("ENTRY_ORDER_TYPE", "");
                TradeType tradeType = TradeType.Market;
                decimal? limitPrice = null, stopPrice = null;
                if (entryType == "LMT" || (entryType == "" && strategy.TradeEntryType == TradeEntryType.Limit))
                {
                    tradeType = TradeType.Limit;
                    limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                }
                else if (entryType == "STP" || (entryType == "" && strategy.TradeEntryType == TradeEntryType.Stop))
                {
                    tradeType = TradeType.Stop;
                    stopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                }
                else if (entryType == "STPLMT" || (entryType == "" && strategy.TradeEntryType == TradeEntryType.StopLimit))
                {
                    tradeType = TradeType.StopLimit;
                    stopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                }

                // GetGoodForSeconds only decides whether there is an expiry. The expiry itself is
                // strategy.LimitGoodForSeconds from now, so 60 gives one minute.
                DateTime? goodUntil = GetGoodForSeconds(rowData, strategy) != null
                    ? ServerFormats.Now.AddSeconds(strategy.LimitGoodForSeconds)
                    : (DateTime?)null;
                var entry = NewOrderWrapper(account, instrument.Symbol, buy ? "BUY" : "SELL_SHORT", tradeType, shares,
                    limitPrice, stopPrice, null, goodUntil, strategy.TimeInForce, strategy);
                entry.OutsideRth = strategy.OutsideRth;

                // The exits wait, held here, for the entry to fill; the stop and the target cancel
                // each other.
                var exitAction = buy ? "SELL" : "BUY_TO_COVER";
                var oca = instrument.Symbol + "-OCA-" + ServerFormats.ToTimeT(ServerFormats.Now);
                var exits = new List<OrderWrapper>();
                var stop = GetStopPrice(rowData, strategy, instrument.MinMove.Value);
                if (stop != null)
                    exits.Add(NewOrderWrapper(account, instrument.Symbol, exitAction, TradeType.Stop, shares, null, stop, null, null, "GOOD_UNTIL_CANCEL", strategy));
                var trailing = GetTrailingStopPrice(rowData, strategy, instrument.MinMove.Value);
                if (trailing != null)
                {
                    var trailingStop = NewOrderWrapper(account, instrument.Symbol, exitAction, TradeType.TrailingStop, shares, null, null, null, null, "GOOD_UNTIL_CANCEL", strategy);
                    trailingStop.OffsetType = "TRAILING_STOP_CNST";
                    trailingStop.OffsetValue = trailing;
                    exits.Add(trailingStop);
                }
                var target = GetTargetPrice(rowData, strategy, instrument.MinMove.Value);
                if (target != null)
                    exits.Add(NewOrderWrapper(account, instrument.Symbol, exitAction, TradeType.Limit, shares, target, null, null, null, "GOOD_UNTIL_CANCEL", strategy));
                var timeStop = GetTimeStopDate(rowData, strategy);
                // A time stop is a market exit that becomes good only at the time-stop date, as a
                // day order.
                if (timeStop != null)
                    exits.Add(NewOrderWrapper(account, instrument.Symbol, exitAction, TradeType.Market, shares, null, null, timeStop, null, "GOOD_FOR_DAY", strategy));
                foreach (var exit in exits)
                    exit.OcaGroup = oca;

                // Place returns at once, so the strategy counters below change before the broker
                // answers.
                Place(entry, exits);

                strategy.TradesSoFarToday++;
                if (!strategy.SentOrders.ContainsKey(instrument))
                    strategy.SentOrders.Add(instrument, 1);
                else
                    strategy.SentOrders[instrument]++;
                if (strategy.OrdersBeingSent.Contains(instrument))
                    strategy.OrdersBeingSent.Remove(instrument);
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", BROKER);
            }
        }

        /// <summary>
        /// Sends the order, then holds its exits locally under it: the API arms them once the
        /// entry fills.
        /// </summary>
        private void Place(OrderWrapper order, List<OrderWrapper> exits)
        {
            // Runs on a worker thread. The caller has already returned, so failures are logged and
            // sent as messages.
            Task.Run(() =>
            {
                try
                {
                    var placed = _api.PlaceOrder(order, false);
                    if (!placed.IsSuccess)
                    {
                        SendMessage("The " + order.Symbol + " order was refused: " + placed.ErrorMessage);
                        // A refused order still reaches the Robot as REJECTED when the API
                        // returned its wrapper.
                        if (placed.Data != null) OnOrderAction("REJECTED", placed.Data);
                        return;
                    }
                    // Only an order the broker holds is announced as NEW here; a local order is
                    // not reported by this call.
                    if (placed.Data != null && !placed.Data.IsLocalOrder())
                        OnOrderAction("NEW", placed.Data);
                    foreach (var exit in exits)
                    {
                        // Exits go out even when the API returned no wrapper, and then carry no
                        // parent id.
                        exit.ParentOrderId = placed.Data?.OrderId;
                        exit.Status = "NEW";
                        _api.PlaceOrder(exit, false, true);
                    }
                }
                catch (Exception ex)
                {
                    TILogger.Error(ex.Message, ex, "", BROKER);
                    SendMessage("The " + order.Symbol + " order did not go out to " + BROKER + ": " + ex.Message);
                }
            });
        }

        public void CancelOrder(TradeOrder order, TradeOrderSource source)
        {
            if (RefusedAsTestBuild() || RefusedAsNotConnected()) return;
            // A null order or a rejected one is not sent for cancelling.
            if (order == null || order.Status == TradeOrderStatus.Rejected) return;
            _api.CancelOrder(order.Account?.Name, order.OrderId, order.Symbol);
        }

        public void ModifyOrder(TradeOrder order)
        {
            if (RefusedAsTestBuild() || RefusedAsNotConnected()) return;
            // No position is passed, so the action follows the order alone. Example: an exit
            // becomes SELL or BUY_TO_COVER, and an entry becomes BUY or SELL_SHORT.
            var changed = NewOrderWrapper(order.Account, order.Symbol, OrderAction(order.Buy, 0, order.IsEntryOrder), order.TradeType,
                order.Shares, order.LimitPrice, order.StopPrice, order.GoodAfterTime, order.GoodUntilTime, order.TimeInForce,
                order.TradingStrategy);
            // Method, ReplacingOrderId and Replacing mark the wrapper as a change to the existing
            // broker order rather than a new one.
            changed.Method = "Modify";
            changed.ReplacingOrderId = order.OrderId;
            changed.Replacing = true;
            changed.OcaGroup = order.OcaGroup?.Name;
            changed.ParentOrderId = order.ParentId;
            // Called directly on the calling thread rather than through Place's worker task.
            _api.PlaceOrders(new List<OrderWrapper> { changed });
        }

        private OrderWrapper NewOrderWrapper(Account account, string symbol, string action, TradeType tradeType, decimal shares,
            decimal? limitPrice, decimal? stopPrice, DateTime? goodAfter, DateTime? goodUntil, string timeInForce, TradingStrategy strategy)
        {
            // The limit price is dropped for stop and market orders, and the stop price for limit
            // and market orders; stop-limit and trailing-stop orders keep both.
            return new OrderWrapper
            {
                Method = "New",
                AccountId = account?.Name,
                Symbol = symbol,
                OrderType = "EQ",
                OrderAction = action,
                PriceType = PriceType(tradeType),
                OrderedQuantity = shares,
                LimitPrice = tradeType == TradeType.Stop || tradeType == TradeType.Market ? null : limitPrice,
                StopPrice = tradeType == TradeType.Limit || tradeType == TradeType.Market ? null : stopPrice,
                GoodAtDateTime = goodAfter,
                GoodUntilDateTime = goodUntil,
                OrderTerm = OrderTerm(timeInForce, tradeType),
                OrderReference = strategy?.Name,
                PlacedTime = DateTime.Now,
                UpdatedTime = DateTime.Now
            };
        }

        /// <summary>
        /// A buy against a short position covers it; a sell against a long one sells it.
        /// </summary>
        private static string OrderAction(bool buy, decimal held, bool? isEntry = null)
        {
            // Example: a buy with 100 held gives BUY, a buy with -100 held gives BUY_TO_COVER, and
            // a sell with 0 held gives SELL_SHORT. When isEntry is false, held is ignored.
            if (isEntry == false) return buy ? "BUY_TO_COVER" : "SELL";
            if (buy) return held < 0 ? "BUY_TO_COVER" : "BUY";
            return held > 0 ? "SELL" : "SELL_SHORT";
        }

        private static string PriceType(TradeType tradeType)
        {
            if (tradeType == TradeType.Limit) return "LIMIT";
            if (tradeType == TradeType.Stop) return "STOP";
            if (tradeType == TradeType.StopLimit) return "STOP_LIMIT";
            // TradeTypeOf maps this word back to TrailingStop.
            if (tradeType == TradeType.TrailingStop) return "TRAILING_STOP_CNST";
            return "MARKET";
        }

        private static string OrderTerm(string timeInForce, TradeType tradeType)
        {
            // Market orders are always day orders, whatever timeInForce says. A null or unknown
            // term, including GTC, becomes GOOD_UNTIL_CANCEL.
            if (tradeType == TradeType.Market) return "GOOD_FOR_DAY";
            switch ((timeInForce ?? "").ToUpperInvariant())
            {
                case "DAY":
                case "GOOD_FOR_DAY":
                    return "GOOD_FOR_DAY";
                case "IOC":
                    return "IMMEDIATE_OR_CANCEL";
                case "FOK":
                    return "FILL_OR_KILL";
                default:
                    return "GOOD_UNTIL_CANCEL";
            }
        }

        /// <summary>
        /// The reverse of PriceType; null or any unknown word reads as Market.
        /// </summary>
        private static TradeType TradeTypeOf(string priceType)
        {
            switch ((priceType ?? "").ToUpperInvariant())
            {
                case "LIMIT": return TradeType.Limit;
                case "STOP": return TradeType.Stop;
                case "STOP_LIMIT": return TradeType.StopLimit;
                case "TRAILING_STOP_CNST": return TradeType.TrailingStop;
                default: return TradeType.Market;
            }
        }

        private static TradeOrderStatus StatusOf(string status)
        {
            // Case-insensitive, so both the API's order actions and the broker's statuses map
            // here. Null or any unlisted word gives Unknown.
            switch ((status ?? "").ToUpperInvariant())
            {
                case "NEW":
                    return TradeOrderStatus.New;
                case "OPEN":
                case "WORKING":
                case "ORDER_MODIFIED":
                    return TradeOrderStatus.Submitted;
                case "PARTIAL":
                case "INDIVIDUAL_FILLS":
                    return TradeOrderStatus.PartiallyFilled;
                case "EXECUTED":
                case "PRICE":
                    return TradeOrderStatus.Filled;
                case "CANCEL_REQUESTED":
                    return TradeOrderStatus.PendingCancel;
                case "CANCELLED":
                case "EXPIRED":
                    return TradeOrderStatus.Canceled;
                case "REJECTED":
                    return TradeOrderStatus.Rejected;
                default:
                    return TradeOrderStatus.Unknown;
            }
        }

        /// <summary>
        /// Only these two actions count as buys; SELL, SELL_SHORT and anything else read as sells.
        /// </summary>
        private static bool IsBuy(string action) => action == "BUY" || action == "BUY_TO_COVER";

        /// <summary>
        /// Accounts, then the fills behind the positions held, then orders and positions.
        /// </summary>
        private void LoadPortfolio(IReadOnlyCollection<MibeVioAccount> accounts)
        {
            try
            {
                var host = RobotUtils.Current;
                lock (_orderLock)
                {
                    // Replaced under the lock, so a reload starts with no cached orders or fill
                    // history. OCA groups are kept.
                    _orders = new List<TradeOrder>();
                    _reportedFills.Clear();
                    _filledReported.Clear();
                }
                foreach (var mibeVioAccount in accounts)
                {
                    AccountReceived?.Invoke(this, new Account
                    {
                        Broker = this,
                        Name = mibeVioAccount.Id,
                        AccountValue = mibeVioAccount.AccountValue,
                        BuyingPower = mibeVioAccount.BuyingPower,
                        AvailableFunds = mibeVioAccount.AvailableFunds,
                        RealizedProfit = mibeVioAccount.RealizedProfitLoss,
                        UnrealizedProfit = mibeVioAccount.UnRealizedProfitLoss
                    });
                }
                AccountsComplete?.Invoke(this);
                // Fires before any order is replayed; fills found in the replay are reported
                // afterwards through OnOrderAction.
                ExecutionsEnd?.Invoke(this);

                foreach (var mibeVioAccount in accounts)
                {
                    // The host's Account for this id is used, not the object sent through
                    // AccountReceived.
                    var account = host.GetAccount(mibeVioAccount.Id);
                    foreach (var order in mibeVioAccount.Orders.ToList())
                        OnOrderAction(order.Status, order);
                    ApplyPositions(host, account, mibeVioAccount);
                }
                PositionsEnd?.Invoke(this);
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", BROKER);
                // Connected fires again, now with IsConnected false.
                _connected = false;
                Connected?.Invoke(this);
                SendMessage(ex.Message);
            }
        }

        private void ApplyPositions(ITradingHost host, Account account, MibeVioAccount mibeVioAccount)
        {
            foreach (var held in mibeVioAccount.Positions.ToList())
            {
                var symbol = held.Product?.symbol;
                // Positions without a symbol are skipped.
                if (string.IsNullOrEmpty(symbol)) continue;
                // An existing position is updated in place; otherwise a new one is filled in and
                // reported.
                var position = host.GetPosition(symbol, this, account) ?? new Position();
                position.Broker = this;
                position.Account = account;
                position.Instrument = host.GetInstrument(symbol);
                // Set only when the position was flat, so a later update does not overwrite a
                // known creation time.
                if (position.Shares == 0 && held.entryTime != default(DateTime))
                    position.Created = held.entryTime;
                position.Shares = held.quantity;
                // A zero or negative cost keeps the earlier average cost.
                if (held.costPerShare > 0)
                    position.AverageCost = held.costPerShare;
                position.RealizedProfit = held.RealizedProfitLoss;
                PositionUpdated?.Invoke(this, position);
            }
        }

        private void OnAccountUpdate(MibeVioAccount mibeVioAccount)
        {
            var host = RobotUtils.Current;
            // With no host, the update is dropped.
            host?.BeginInvokeIfRequired(() =>
            {
                try
                {
                    var account = host.GetAccount(mibeVioAccount.Id);
                    // One AccountUpdated event per value, five in all, and then the positions are
                    // applied.
                    AccountUpdated?.Invoke(this, account, AccountUpdateType.AccountValue, mibeVioAccount.AccountValue);
                    AccountUpdated?.Invoke(this, account, AccountUpdateType.BuyingPower, mibeVioAccount.BuyingPower);
                    AccountUpdated?.Invoke(this, account, AccountUpdateType.AvailableFunds, mibeVioAccount.AvailableFunds);
                    AccountUpdated?.Invoke(this, account, AccountUpdateType.RealizedProfit, mibeVioAccount.RealizedProfitLoss);
                    AccountUpdated?.Invoke(this, account, AccountUpdateType.UnrealizedProfit, mibeVioAccount.UnRealizedProfitLoss);
                    ApplyPositions(host, account, mibeVioAccount);
                }
                catch (Exception ex)
                {
                    TILogger.Error(ex.Message, ex, "", BROKER);
                }
            });
        }

        /// <summary>
        /// An order's news from the API: its action (NEW, OPEN, ORDER_MODIFIED, PRICE, REJECTED)
        /// or the broker's status (OPEN, EXECUTED, CANCELLED, EXPIRED ...).
        /// </summary>
        private void OnOrderAction(string action, OrderWrapper wrapper)
        {
            // With no wrapper or no host, the news is dropped.
            if (wrapper == null) return;
            var host = RobotUtils.Current;
            if (host == null) return;
            host.BeginInvokeIfRequired(() =>
            {
                try
                {
                    // The whole update runs on the host's thread with _orderLock held.
                    lock (_orderLock) HandleOrderAction(host, action, wrapper);
                }
                catch (Exception ex)
                {
                    TILogger.Error(ex.Message, ex, "", BROKER);
                }
            });
        }

        private void HandleOrderAction(ITradingHost host, string action, OrderWrapper wrapper)
        {
            var account = host.GetAccount(wrapper.AccountId);
            // Looked up by broker id first. A local order is then found by its local id and takes
            // the broker's id, so later news matches it directly.
            var order = _orders.FirstOrDefault(o => o.OrderId == wrapper.OrderId);
            // A local order the broker now holds keeps its local id in LocalOrderId.
            if (order == null && !string.IsNullOrEmpty(wrapper.LocalOrderId))
            {
                order = _orders.FirstOrDefault(o => o.OrderId == wrapper.LocalOrderId);
                if (order != null)
                {
                    order.OrderId = wrapper.OrderId;
                    order.BrokerOrderId = wrapper.OrderId;
                }
            }

            // Anything unmatched becomes a new TradeOrder, including orders first seen in a
            // portfolio load.
            var isNew = order == null;
            if (isNew)
            {
                order = new TradeOrder
                {
                    Broker = this,
                    Account = account,
                    OrderId = wrapper.OrderId,
                    BrokerOrderId = wrapper.OrderId,
                    LocalOrderId = string.IsNullOrEmpty(wrapper.LocalOrderId) ? wrapper.OrderId : wrapper.LocalOrderId,
                    Symbol = wrapper.Symbol,
                    Instrument = new Instrument(wrapper.Symbol, "STK"),
                    Buy = IsBuy(wrapper.OrderAction),
                    IsEntryOrder = wrapper.IsEntryOrder(),
                    Created = wrapper.PlacedTime == default(DateTime) ? ServerFormats.Now : wrapper.PlacedTime,
                    TradingStrategy = (host as Robot)?.GetStrategyByName(wrapper.OrderReference)
                };
            }

            order.ParentId = wrapper.ParentOrderId;
            order.TradeType = TradeTypeOf(wrapper.PriceType);
            order.TimeInForce = wrapper.OrderTerm;
            // Null quantities keep the earlier values.
            order.Shares = wrapper.OrderedQuantity ?? order.Shares;
            order.LimitPrice = wrapper.LimitPrice;
            order.StopPrice = wrapper.StopPrice;
            if (order.TradeType == TradeType.TrailingStop) order.TrailingStopDistance = wrapper.OffsetValue;
            order.GoodAfterTime = wrapper.GoodAtDateTime;
            order.GoodUntilTime = wrapper.GoodUntilDateTime;
            if (!string.IsNullOrEmpty(wrapper.OcaGroup)) order.OcaGroup = OcaGroupOf(wrapper.OcaGroup);
            if (!string.IsNullOrEmpty(wrapper.ErrorReason)) order.ErrorReason = wrapper.ErrorReason;
            order.FilledShares = wrapper.FilledQuantity ?? order.FilledShares;
            if (wrapper.AverageExecutionPrice > 0) order.FilledPrice = wrapper.AverageExecutionPrice.Value;
            order.Updated = wrapper.UpdatedTime == default(DateTime) ? ServerFormats.Now : wrapper.UpdatedTime;
            // A held exit waiting for its entry is not yet at work.
            order.Status = action == "NEW" && !string.IsNullOrEmpty(wrapper.ParentOrderId) ? TradeOrderStatus.Staged : StatusOf(action);

            if (isNew)
            {
                // The position is looked up and attached only when the order is first seen.
                order.Position = host.GetPosition(order.Symbol, this, account);
                RobotUtils.AttachOrderToPosition(order.Position, order);
                _orders.Add(order);
                OrderCreated?.Invoke(this, order);
            }
            OrderUpdated?.Invoke(this, order);

            // A cancelled, rejected or filled order takes its position off the host's
            // pending-actions list.
            if (order.Status == TradeOrderStatus.Canceled || order.Status == TradeOrderStatus.Rejected || order.Status == TradeOrderStatus.Filled)
            {
                var position = host.GetPosition(order.Symbol, this, account);
                if (position != null) host.RemovePositionFromPendingActionsList(position);
            }

            // A fill is reported once, when its price is known.
            if ((order.Status == TradeOrderStatus.Filled || order.Status == TradeOrderStatus.PartiallyFilled) &&
                wrapper.AverageExecutionPrice > 0 && wrapper.FilledQuantity > 0)
            {
                // Ids follow the cumulative fill. Example: order 42 filled to 30 gives "42-30",
                // and a later report at 100 gives "42-100"; each id is reported only once.
                var execId = wrapper.OrderId + "-" + wrapper.FilledQuantity.Value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
                if (_reportedFills.Add(execId))
                {
                    _filledReported.TryGetValue(order.OrderId, out var earlier);
                    // Example: with 30 reported earlier and 100 now, the execution is for 70
                    // shares at the average price this report carries.
                    _filledReported[order.OrderId] = wrapper.FilledQuantity.Value;
                    var execution = new TradeExecution
                    {
                        Account = account,
                        Broker = this,
                        ExecId = execId,
                        OrderId = order.OrderId,
                        Symbol = order.Symbol,
                        Instrument = host.GetInstrument(order.Symbol),
                        Shares = wrapper.FilledQuantity.Value - earlier,
                        IsBuy = order.Buy,
                        Price = (double)wrapper.AverageExecutionPrice.Value,
                        Commission = (double)(wrapper.EstimatedCommission ?? 0),
                        FillTime = wrapper.ExecutedTime ?? order.Updated,
                        Strategy = order.TradingStrategy
                    };
                    ExecutionReported?.Invoke(this, execution, order);
                }
            }
        }

        /// <summary>
        /// Runs under _orderLock, since HandleOrderAction is its caller.
        /// </summary>
        private OcaGroup OcaGroupOf(string name)
        {
            if (!_ocaGroups.TryGetValue(name, out var group))
                _ocaGroups[name] = group = new OcaGroup(name);
            return group;
        }

        private void NewTradeQuote(TradeQuote tradeQuote)
        {
            if (tradeQuote == null) return;
            bool watched;
            lock (_feeds) watched = _feeds.Contains(tradeQuote.Symbol);
            // Every trade feeds the API's local orders; only watched symbols tick the Robot.
            _api?.NewTradeQuote(tradeQuote);
            if (watched) OnQuote(new Quote(tradeQuote.Symbol, tradeQuote.TradePrice, tradeQuote.Bid, tradeQuote.Ask));
        }

        private void OnQuote(Quote quote)
        {
            // Each price present is sent as its own tick, in the order last, bid, ask.
            if (quote?.last != null) PriceTick?.Invoke(quote.last.Value, Robot.PriceType.Last, quote.symbol);
            if (quote?.bid != null) PriceTick?.Invoke(quote.bid.Value, Robot.PriceType.Bid, quote.symbol);
            if (quote?.ask != null) PriceTick?.Invoke(quote.ask.Value, Robot.PriceType.Ask, quote.symbol);
        }

        private void OnTokenExpired(string reason)
        {
            SendMessage("The " + BROKER + " sign-in has ended (" + reason + "); connect again to sign in.");
            // Disconnect is marshalled to the host's thread, where the order cache is otherwise
            // changed.
            RobotUtils.Current?.BeginInvokeIfRequired(() => Disconnect());
        }

        private void OnExitRefused(OrderWrapper order, string reason, bool unconfirmed)
        {
            ExitRefusedNotice.Post((order?.Symbol ?? "") + ": " + BROKER + (unconfirmed ? " did not confirm the exit" : " refused the exit") +
                                   (string.IsNullOrEmpty(reason) ? "." : ": " + reason));
        }

        private void SendMessage(string message)
        {
            MessageSent?.Invoke(this, message, BROKER + " Manager", false);
        }

        /// <summary>
        /// Reads the named child of the MIBEVIO node in the global settings, with "" as the
        /// fallback.
        /// </summary>
        private static string Setting(string name) =>
            XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "MIBEVIO"), name), "");

        /// <summary>
        /// The executing assembly's file version, passed to each new MibeVioApi.
        /// </summary>
        private static string Version() =>
            System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
    }
}
