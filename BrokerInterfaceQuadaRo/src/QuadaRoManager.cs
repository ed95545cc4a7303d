/*
 * Connects the program to one broker environment, paper or live, through a server proxy, and keeps
 * local orders, fills, positions and accounts in step with what the broker reports. Outgoing
 * requests (connect, reset, disconnect, new, modify and cancel order, portfolio) are built as
 * command arrays with JSON payloads and sent through the connection master. Most replies come back
 * into QuadaRoMessageReceived, which dispatches on MessageType. The required order is: Connect,
 * the "authorized" reply, one portfolio load that builds the order, OCA and execution stores, and
 * then a timer-driven refresh. The refresh compares the broker's share counts with local positions
 * and answers position audits. The _connected and _connecting flags gate every incoming message,
 * and _refreshGate guards the refresh and audit state that timer and reply threads share.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DalneVia.BrokerModels;
using BrokerInterfaceQuadaRo.Properties;
using BrokerInterfaceQuadaRo.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvvoTia;
using CyleNia.Extensions;
using CyleNia.TIProData.Interfaces;
using DalneVia;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using static CyleNia.ServerConnection.TalkWithServer;
using CyleNia.TIProGUI;
using BrokerTimeInForce = DalneVia.BrokerModels.TimeInForce;

namespace BrokerInterfaceQuadaRo
{
    /// <summary>
    /// Broker adapter for one environment. GetBrokerExtensions creates one paper and one live
    /// instance, and each keeps its own orders, fills and refresh timer. Events declared with empty
    /// add and remove accessors discard their subscribers, so nothing attached to them is ever
    /// called.
    /// </summary>
    public class QuadaRoManager : BrokerManager, IBroker, IBrokerInit, IPositionAudit
    {
        public event ConnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event MessageSentHandler MessageSent;
        public new event OrderSentHandler OrderCreated;
        public new event OrderUpdatedHandler OrderUpdated;
        public new event ExecutionReportedHandler ExecutionReported;
        public event AccountReceivedHandler AccountReceived;
        public event AccountsCompleteHandler AccountsComplete;
        public event PositionUpdatedHandler PositionUpdated;
        public new event PositionsEndHandler PositionsEnd;
        public new event ExecutionsEndHandler ExecutionsEnd;
        public new event AccountDownloadHandler AccountDownload { add { } remove { } } // not used
        public new event CommissionReportedHandler CommissionReported { add { } remove { } } // not used
        public new event AccountUpdatedHandler AccountUpdated;
        public new event OcaGroupReceivedHandler OcaGroupReceived { add { } remove { } } // not used
        public new event DebugStatusChangedHandler DebugStatusChanged { add { } remove { } } // not used
        public new event AllocationProfilesReceivedHandler AllocationProfilesReceived { add { } remove { } } // not used
        public new event PriceTickHandler PriceTick { add { } remove { } } // not used

        /// <summary>
        /// Both books are created on first use and are cleared rather than replaced on disconnect.
        /// Any code that reads them before connecting gets an empty instance instead of null.
        /// </summary>
        private QuadaRoFills Fills => _fillBook ?? (_fillBook = new QuadaRoFills());
        private QuadaRoReconcile Reconcile => _reconcileBook ?? (_reconcileBook = new QuadaRoReconcile());

        /// <summary>
        /// Fixed at construction. It picks the environment name sent with every request, the
        /// internal code, the icon, and whether the test-build guard is asked about a live account.
        /// </summary>
        private readonly bool PAPER_TRADING;
        /// <summary>
        /// Shared by both instances and rebuilt on every GetBrokerExtensions call. showSettings
        /// walks it so that a settings change disconnects every connected environment, not only the
        /// one whose settings were opened.
        /// </summary>
        private static List<QuadaRoManager> _quadaRoManagerInstances;
        private static readonly string INTERNAL_CODE = "TS";
        private static readonly string BROKER = "QuadaRo";

        /// <summary>
        /// Sent as the "command" value in every request, so the server routes all of this class's
        /// traffic to the same handler.
        /// </summary>
        private readonly string _command = "quadaro_command";
        private readonly string ENVIRONMENT_NAME;

        /// <summary>
        /// The two flags work as a pair. Connect sets _connecting, and the "authorized" reply moves
        /// the instance to _connected. While both are false, QuadaRoMessageReceived drops every
        /// incoming message.
        /// </summary>
        private bool _connected;
        private bool _connecting;
        /// <summary>
        /// Stays null until the first portfolio reply reaches LoadPortfolio. ManageOrder and
        /// GetStrategyIfPossible read it without a null check, so order replies must not be
        /// processed before that load.
        /// </summary>
        private List<TradeOrder> _orders;
        private Dictionary<string, TradeExecution> _executions;
        private bool _executionsLoaded;
        private Dictionary<string, OcaGroup> _ocaGroups;
        private readonly IConnectionMaster _connectionMaster;
        /// <summary>
        /// Passed with the streaming connect request, and replaced by a new token on each Connect
        /// call.
        /// </summary>
        private CancelToken _streamingMessageId;
        private QuadaRoFills _fillBook;
        private QuadaRoReconcile _reconcileBook;

        // The first portfolio reply after connecting is only loaded and never reconciled.
        private volatile bool _initialPortfolioPending;

        /// <summary>
        /// Refresh state. The timer ticks every 10 s. A refresh is sent once 30 s have passed since
        /// the last send, and a refresh still unanswered after 20 s is abandoned. Trace: a send at
        /// t=0 with no answer is abandoned at the 20 s tick and resent at the 30 s tick.
        /// </summary>
        private System.Threading.Timer _refreshTimer;
        private readonly object _refreshGate = new object();
        private bool _refreshInFlight;
        private DateTime _refreshSentAt = DateTime.MinValue;
        private const double RefreshEverySeconds = 30.0;
        private const double RefreshTickSeconds = 10.0;
        private const double RefreshGiveUpSeconds = 20.0;
        /// <summary>
        /// Callbacks from AuditPositions waiting for the next portfolio answer. The list is read
        /// and swapped only under _refreshGate, and DeliverAudits empties it.
        /// </summary>
        private List<Action<List<AuditedHolding>>> _auditsWaiting = new List<Action<List<AuditedHolding>>>();

        /// <summary>
        /// The connection master is taken from the host program once. Every later send goes through
        /// its SendManager.
        /// </summary>
        public QuadaRoManager(IMainProgram robotProgram, bool paperTrading)
        {
            PAPER_TRADING = paperTrading;
            ENVIRONMENT_NAME = paperTrading ? "Paper" : "Live";
            _connectionMaster = robotProgram.ConnectionMaster;
        }

        /// <summary>
        /// Resets the static instance list, then creates the paper instance before the live one.
        /// The same objects are returned to the host and recorded in the list.
        /// </summary>
        public static IList<object> GetBrokerExtensions(object robotProgram)
        {
            _quadaRoManagerInstances = new List<QuadaRoManager>();
            List<object> brokerExtensions = new List<object>();
            brokerExtensions.Add(new QuadaRoManager((IMainProgram)robotProgram, true));
            brokerExtensions.Add(new QuadaRoManager((IMainProgram)robotProgram, false));
            foreach (var item in brokerExtensions)
            {
                _quadaRoManagerInstances.Add((QuadaRoManager)item);
            }

            return brokerExtensions;
        }

        public Image ImageSettings() => Resource.settings;

        public new Image Image() => PAPER_TRADING ? Resource.quadaro_paper : Resource.quadaro;

        public Image ImageOff() => Resource.disconnected;

        public Image ImageOn() => Resource.connected;

        public Image ImageReporting() => Resource.settings;

        public new bool HasReporting() => false;

        public new void ShowReporting()
        {
        }

        public bool HasSettings() => true;

        public bool HasPaperTrading() => true;

        /// <summary>
        /// True when any known order whose broker id contains "TSL" is not Filled, Canceled or
        /// Rejected. Before the first portfolio load the order list is null and the answer is
        /// false.
        /// </summary>
        public new bool HasLocalOrders()
        {
            try
            {
                if (_orders == null) return false;
                return _orders.Any(o =>
                    o.BrokerOrderId.Contains("TSL") && o.Status != TradeOrderStatus.Filled &&
                    o.Status != TradeOrderStatus.Canceled &&
                    o.Status != TradeOrderStatus.Rejected);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Settings are only offered while connected. Any exception, including one thrown from the
        /// dialog, is swallowed here.
        /// </summary>
        public new void ShowSettings()
        {
            try
            {
                if (!_connected)
                {
                    MessageBox.Show($"You must be connected to the {BROKER} Broker to configure settings.",
                        $"{BROKER} Broker Settings",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                showSettings(true);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Shows the settings dialog modally over the existing robot form. If the dialog sets its
        /// disconnect flag, a reset request is sent first, and then every connected instance from
        /// the static list is disconnected, which covers both environments.
        /// </summary>
        private void showSettings(bool manageChanges)
        {
            Robot robot = EvvoTia.RobotUtils.FindExistingRobotForm();

            var frmSettings = new frmSettings(this);
            frmSettings.ShowDialog(robot);

            if (manageChanges && frmSettings.DiconnectFlag)
            {
                Reset();

                foreach (var manager in _quadaRoManagerInstances)
                {
                    if (manager.IsConnected())
                    {
                        manager.Disconnect();
                    }
                }
            }
        }

        public void UnregisterUser()
        {
        }

        public bool ProvidesPreviousDayUnrealizedProfit() => false;

        public void BrokerInit() { }

        public void BrokerLoaded() { }

        public void SetAuthenticationTokenResponse(bool success)
        {
        }

        public void AuthenticationToken(string token)
        {
        }

        /// <summary>
        /// Sends the connect request with a streaming response handler and returns false in every
        /// case. The connection is only reported later through the Connected event, when an
        /// "authorized" message arrives. An empty session id is sent as 0. A non-numeric id makes
        /// Convert.ToInt32 throw, which clears _connecting and only logs.
        /// </summary>
        public new bool Connect()
        {
            try
            {
                _connecting = true;
                BrokerConnectRequest brokerConnectRequest = new BrokerConnectRequest
                {
                    connectionType = "micro_proxy",
                    environment = this.ENVIRONMENT_NAME,
                    applicationId = 1,
                    applicationVersion = this.version(),
                    userName = TIUserSession.UserName,
                    userSessionId = Convert.ToInt32(string.IsNullOrEmpty(TIUserSession.Id) ? "0" : TIUserSession.Id)
                };
                object[] objArray = { "command", _command, "subcommand", "connect", "token", TIUserSession.Token, "data", JsonConvert.SerializeObject(brokerConnectRequest) };
                _streamingMessageId = new CancelToken();
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray), new Response(this.QuadaRoMessageReceived), true, null, _streamingMessageId);
            }
            catch (Exception ex)
            {
                _connecting = false;
                CyleNia.Logging.TILogger.Error(ex.Message, ex, "", BROKER);
            }

            return false;
        }

        /// <summary>
        /// Only asks the server to reset the broker session. Local state and flags are left
        /// untouched, and true is returned even when sending fails.
        /// </summary>
        public new bool Reset()
        {
            try
            {
                CyleNia.Logging.TILogger.Information("Disconnecting", "", BROKER);
                object[] objArray = { "command", _command, "subcommand", "reset", "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name", TIUserSession.UserName };
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray));
                CyleNia.Logging.TILogger.Information("Reset Request Send", "", BROKER);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }


            return true;
        }

        /// <summary>
        /// Sends the disconnect request and then cleans up local state at once, without waiting for
        /// a server reply. Returns true in every case.
        /// </summary>
        public new bool Disconnect()
        {
            try
            {
                object[] objArray = { "command", _command, "subcommand", "disconnect", "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name", TIUserSession.UserName };
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray));
                DisconnectCleanup();
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }

            return true;
        }

        /// <summary>
        /// _connected is cleared first, so messages that arrive during the cleanup are dropped
        /// unless a connect is in progress. StopRefresh then ends the timer and answers waiting
        /// audits with null, the caches are emptied, and Disconnected is raised last. A
        /// "server_disconnect" message takes the same path.
        /// </summary>
        private void DisconnectCleanup()
        {
            try
            {
                CyleNia.Logging.TILogger.Information("Disconnecting", "", BROKER);

                _connected = false;

                StopRefresh();

                _orders?.Clear();
                _executions?.Clear();
                _ocaGroups?.Clear();
                Fills.Clear();
                Reconcile.Clear();
                Disconnected?.Invoke(this);

                CyleNia.Logging.TILogger.Information("Disconnected", "", BROKER);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        public void ChangeDebugStatus(bool enabled)
        {
        }

        public void InstrumentUpdate(Instrument instrument)
        {
        }

        /// <summary>
        /// Gives "TSS" for paper and "TSL" for live, built from the shared "TS" prefix.
        /// </summary>
        public new string InternalCode() => PAPER_TRADING ? INTERNAL_CODE + "S" : INTERNAL_CODE + "L";

        public bool IsConnected() => _connected;

        public string Name() => BROKER + " " + ENVIRONMENT_NAME;

        public bool ProvidesPositionPL() => false;

        public void ResetConnection()
        {
        }

        public void RobotClosing()
        {
        }

        public void SetDefaultAccount(Account account)
        {
        }

        public void StartMarketFeed(Instrument instrument)
        {
        }

        public void StopMarketFeed(Instrument instrument)
        {
        }

        /// <summary>
        /// A test build refuses live orders: it says so and sends nothing.
        /// </summary>
        private bool RefusedAsTestBuild()
        {
            // The guard is told whether the order is for the live environment, so a paper instance
            // is never refused here.
            if (!EvvoTia.TestBuildGuard.RefusesLiveOrders(!PAPER_TRADING)) return false;
            SendMessage("This copy is a test build; live orders are off", "QuadaRo Manager");
            return true;
        }

        /// <summary>
        /// The test-build guard is checked before anything else. Cancels from strategies and from
        /// order restoring return without sending. Every other cancel sends only the order id.
        /// </summary>
        public new void CancelOrder(TradeOrder tradeOrder, TradeOrderSource tradeOrderSource)
        {
            if (RefusedAsTestBuild()) return;

            try
            {
                // Cancels from a strategy or from restoring orders are not sent to QuadaRo.
                if (tradeOrderSource == TradeOrderSource.Strategy ||
                    tradeOrderSource == TradeOrderSource.RestoreOrders)
                {
                    return;
                }

                // An order that has filled and is waiting for its fill price is not cancelled.
                if (FilledAwaitingPrice(tradeOrder))
                {
                    CyleNia.Logging.TILogger.Information(
                        "Cancel ignored, order " + tradeOrder.OrderId +
                        " is filled and waiting for QuadaRo's price", "", BROKER);
                    SendMessage(tradeOrder.Symbol +
                                ": that order has already filled at QuadaRo - waiting for its fill price.",
                        "QuadaRo Manager");
                    return;
                }

                object[] objArray =
                {
                    "command", _command, "subcommand", "cancel_order",
                    "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name",
                    TIUserSession.UserName, "order_id", tradeOrder.OrderId
                };

                // Marks the symbol as active before the request leaves. A portfolio refresh in the
                // next 30 s therefore does not report a share difference for it while the cancel
                // is in flight.
                NoteOrderActivity(tradeOrder.Symbol);
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray),
                    new Response(QuadaRoMessageReceived));
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        /// <summary>
        /// Modifies an existing order by sending its id, quantity, type and prices. An order whose
        /// fill is known but still lacks a price is left alone, and the user is told why.
        /// </summary>
        public new void ModifyOrder(TradeOrder tradeOrder)
        {
            if (RefusedAsTestBuild()) return;

            try
            {
                if (FilledAwaitingPrice(tradeOrder))
                {
                    CyleNia.Logging.TILogger.Information(
                        "Modify ignored, order " + tradeOrder.OrderId +
                        " is filled and waiting for QuadaRo's price", "", BROKER);
                    SendMessage(tradeOrder.Symbol +
                                ": that order has already filled at QuadaRo - waiting for its fill price.",
                        "QuadaRo Manager");
                    return;
                }

                BrokerOrderRequestWrapper brokerOrderRequestWrapper = new BrokerOrderRequestWrapper
                {
                    UserName = TIUserSession.UserName,
                    UserId = Convert.ToInt32(TIUserSession.Id ?? "0"),
                    Macro = "NONE",
                    EntryMethod = tradeOrder.EntryMethod ?? "",
                    StrategyName = tradeOrder.TradingStrategy?.Name,
                    Orders = new List<BrokerOrderRequest>
                    {
                        new BrokerOrderRequest
                        {
                            // Convert.ToInt32 on a decimal rounds to the nearest whole number,
                            // with halves going to the even side, so 10.5 shares are sent as 10
                            // and 11.5 as 12.
                            OrderID = tradeOrder.OrderId,
                            Quantity = Convert.ToInt32(tradeOrder.Shares),
                            OrderType = OrderType(tradeOrder.TradeType),
                            LimitPrice = tradeOrder.LimitPrice,
                            StopPrice = tradeOrder.StopPrice,
                        }
                    }
                };
                // A good-after time is sent as a UTC time-activation rule. Without one, no
                // advanced options are attached.
                if (tradeOrder.GoodAfterTime != null)
                {
                    brokerOrderRequestWrapper.Orders[0].AdvancedOptions = new AdvancedOptions
                    {
                        TimeActivationRules = new List<TimeActivationRule>
                        {
                            new TimeActivationRule { TimeUtc = tradeOrder.GoodAfterTime.Value.ToUtc() }
                        }
                    };
                }

                object[] objArray =
                {
                    "command", _command, "subcommand", "modify_order",
                    "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name",
                    TIUserSession.UserName, "data", JsonConvert.SerializeObject(brokerOrderRequestWrapper)
                };

                NoteOrderActivity(tradeOrder.Symbol);
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray),
                    new Response(QuadaRoMessageReceived));
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        public new void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares)
        {
        }

        /// <summary>
        /// Sends one order, split against the current position by GetTradeActions. Example: holding
        /// -100 and buying 150 sends a BUYTOCOVER 100 parent with a BUY 50 child.
        /// </summary>
        public new void SubmitOrder(
            Account account, string symbol, bool buy, TradeType tradeType, decimal shares,
            decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null,
            DateTime? goodAfterTime = null, int? localOrderId = null, OcaGroup ocaGroup = null,
            DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null,
            TradeOrderSource source = default(TradeOrderSource), string secType = "STK", string timeInForce = "GTC")
        {
            if (RefusedAsTestBuild()) return;

            try
            {
                // Orders are refused while disconnected, and the user gets a message instead of a
                // request being sent.
                if (!IsConnected())
                {
                    MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager",
                        false);
                    return;
                }

                // Strategies that trade outside regular hours override the requested time in force
                // with "DYP".
                if (strategy != null && strategy.OutsideRth)
                {
                    timeInForce = "DYP"; //Day Plus. 
                }

                // The position held by the host decides the split. Holding 0, or holding in the
                // same direction as the trade, gives a single entry action.
                Position position = EvvoTia.RobotUtils.Current.GetPosition(symbol, this, account);
                List<BrokerTradeAction> brokerTradeActions = GetTradeActions(position.Shares, buy, shares);

                // The OCA group name is sent only for strategy stop, target and time-exit orders.
                // Orders from every other source go out without a group.
                var ocaGroupName = (source == TradeOrderSource.StrategyStop ||
                                    source == TradeOrderSource.StrategyTarget ||
                                    source == TradeOrderSource.StrategyTimeExit)
                    ? ocaGroup?.Name
                    : null;

                BrokerOrderRequestWrapper brokerOrderRequestWrapper = new BrokerOrderRequestWrapper
                {
                    UserName = TIUserSession.UserName,
                    UserId = Convert.ToInt32(TIUserSession.Id ?? "0"),
                    Macro = GetMacroAction(source),
                    EntryMethod = $"{source}",
                    StrategyName = strategy?.Name,
                    OcaGroupName = ocaGroupName,
                    Orders = new List<BrokerOrderRequest>
                    {
                        new BrokerOrderRequest
                        {
                            // The parent order carries the first trade action. When there are two
                            // actions, the parent is the closing one.
                            Symbol = symbol,
                            AccountID = account.Name,
                            Quantity = Convert.ToInt32(brokerTradeActions[0].Quantity),
                            OrderType = OrderType(tradeType),
                            TradeAction = brokerTradeActions[0].TradeAction,
                            Route = "Intelligent",
                            TimeInForce = new BrokerTimeInForce
                            {
                                Duration = timeInForce,
                                Expiration = goodUntilTime.ToUtc()
                            },
                            LimitPrice = limitPrice,
                            StopPrice = stopPrice,
                        }
                    }
                };

                if (goodAfterTime != null)
                {
                    brokerOrderRequestWrapper.Orders[0].AdvancedOptions = new AdvancedOptions
                    {
                        TimeActivationRules = new List<TimeActivationRule>()
                        {
                            new TimeActivationRule()
                            {
                                TimeUtc = goodAfterTime.Value.ToUtc()
                            }
                        }
                    };
                }

                // For a reversal, the remaining quantity is attached as a "NORMAL" child order
                // with the same type, prices and time in force as the parent, but with the opening
                // trade action.
                if (brokerTradeActions.Count > 1)
                {
                    brokerOrderRequestWrapper.Orders[0].OSOs = new List<OSOs>()
                    {
                        new OSOs()
                        {
                            Type = "NORMAL",
                            Orders = new List<BrokerOrderRequest>()
                            {
                                new BrokerOrderRequest
                                {
                                    Symbol = symbol,
                                    AccountID = account.Name,
                                    Quantity = Convert.ToInt32(brokerTradeActions[1].Quantity),
                                    OrderType = OrderType(tradeType),
                                    TradeAction = brokerTradeActions[1].TradeAction,
                                    Route = "Intelligent",
                                    TimeInForce = new BrokerTimeInForce
                                    {
                                        Duration = timeInForce,
                                        Expiration = goodUntilTime.ToUtc()
                                    },
                                    LimitPrice = limitPrice,
                                    StopPrice = stopPrice,
                                }
                            }
                        }
                    };
                }

                object[] objArray =
                {
                    "command", _command, "subcommand", "new_order",
                    "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name",
                    TIUserSession.UserName, "data", JsonConvert.SerializeObject(brokerOrderRequestWrapper)
                };

                // Marks the symbol as active just before sending, so refreshes in the next 30 s
                // skip it when reporting share differences.
                NoteOrderActivity(symbol);
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray),
                    new Response(QuadaRoMessageReceived));
            }
            catch (Exception ex)
            {
                // A failure is logged and also shown to the user with the symbol and the exception
                // text.
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                MessageSent?.Invoke(this, "The " + symbol + " order did not go out to " + BROKER + ": " + ex.Message,
                    BROKER + " Manager", false);
            }
        }

        /// <summary>
        /// Builds one entry order from row data and strategy settings. Any stop, trailing stop,
        /// target and time exit are attached as child orders under a shared OCA group name, and the
        /// strategy's trade counters are updated after sending.
        /// </summary>
        public new void SubmitOrders(Account account, Instrument instrument, RowData rowData,
            TradingStrategy strategy)
        {
            if (RefusedAsTestBuild()) return;

            try
            {
                if (!IsConnected())
                {
                    MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager",
                        false);
                    return;
                }

                // The instrument's minimum move is forced to 0.01 before any price or size helper
                // below reads it.
                instrument.MinMove = 0.01;

                TradeOrderSource tradeOrderSource = TradeOrderSource.Automatic;
                // Enum.TryParse sets the output to the enum's zero value when the text does not
                // parse. An unparsable TRADE_SOURCE therefore does not leave the Automatic default
                // in place.
                String sourceText = rowData.GetAsString("TRADE_SOURCE", "");
                if (sourceText != "")
                {
                    Enum.TryParse(sourceText, out tradeOrderSource);
                }

                bool buy = true;
                // A TradeDirection of "1" means buy, and any other present value means sell short.
                // A missing value, read back as "-2", falls back to strategy.Long.
                String direction = rowData.GetAsString("TradeDirection", "-2");
                if (direction != "-2")
                {
                    buy = direction == "1";
                }
                else
                {
                    buy = strategy.Long;
                }

                // A zero size stops the submission with a message that includes the row data, and
                // nothing is sent.
                if (GetShares(rowData, strategy, instrument.MinMove.Value) == 0)
                {
                    SendMessage($"[SubmitOrders] Order size is zero for {instrument.Symbol} so skipping.  RowData was: {rowData}", "QuadaRo Manager");
                    return;
                }

                // The cast drops any fraction, so a computed size of 12.7 becomes 12 shares. That
                // same whole count is reused for every exit child below.
                Int32 shares = (int) GetShares(rowData, strategy, (double) instrument.MinMove);

                BrokerOrderRequestWrapper brokerOrderRequestWrapper = new BrokerOrderRequestWrapper
                {
                    UserName = TIUserSession.UserName,
                    UserId = Convert.ToInt32(TIUserSession.Id ?? "0"),
                    Macro = GetMacroAction(tradeOrderSource),
                    StrategyName = strategy?.Name,
                    Orders = new List<BrokerOrderRequest>
                    {
                        new BrokerOrderRequest
                        {
                            Symbol = instrument.Symbol,
                            AccountID = account.Name,
                            Quantity = shares,
                            TradeAction = buy ? "BUY" : "SELLSHORT",
                            Route = "Intelligent"
                        }
                    }
                };
                BrokerOrderRequest entryOrder = brokerOrderRequestWrapper.Orders[0];
                // The entry's duration comes from the strategy. An expiry is only added when
                // GetGoodForSeconds returns a value.
                entryOrder.TimeInForce = new BrokerTimeInForce { Duration = strategy.TimeInForce };
                var goodForSeconds = GetGoodForSeconds(rowData, strategy);
                if (goodForSeconds != null)
                    entryOrder.TimeInForce.Expiration =
                        ServerFormats.Now.AddSeconds(strategy.LimitGoodForSeconds).ToUtc();
                // ENTRY_ORDER_TYPE in the row overrides the strategy's entry type. "LMT", "STP"
                // and "STPLMT" pick limit, stop and stop-limit. An empty value uses the strategy's
                // type, and anything else gives a market order.
                String entryOrderTypeText = rowData.GetAsString("ENTRY_ORDER_TYPE", "");
                if ((entryOrderTypeText == "" && strategy.TradeEntryType == TradeEntryType.Limit) || (entryOrderTypeText == "LMT"))
                {
                    entryOrder.OrderType = OrderType(TradeType.Limit);
                    entryOrder.LimitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                }
                else if ((entryOrderTypeText == "" && strategy.TradeEntryType == TradeEntryType.Stop) || (entryOrderTypeText == "STP"))
                {
                    entryOrder.OrderType = OrderType(TradeType.Stop);
                    entryOrder.StopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                }
                else if ((entryOrderTypeText == "" && strategy.TradeEntryType == TradeEntryType.StopLimit) || (entryOrderTypeText == "STPLMT"))
                {
                    entryOrder.OrderType = OrderType(TradeType.StopLimit);
                    entryOrder.StopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    entryOrder.LimitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                }
                else
                {
                    entryOrder.OrderType = OrderType(TradeType.Market);
                }

                // The group name is the symbol plus the current server time in seconds, so two
                // submissions for one symbol in the same second share a name.
                brokerOrderRequestWrapper.OcaGroupName = instrument.Symbol + "-OCA-" + ServerFormats.ToTimeT(ServerFormats.Now);

                // Only the stop, trailing stop and target count towards the child group's type.
                // The time stop is handled separately below.
                var stopPrice = GetStopPrice(rowData, strategy, instrument.MinMove.Value);
                var trailingStopPrice = GetTrailingStopPrice(rowData, strategy, instrument.MinMove.Value);
                var targetPrice = GetTargetPrice(rowData, strategy, instrument.MinMove.Value);
                var timeStopPrice = GetTimeStopDate(rowData, strategy);
                var numberOfExitOrders = 0;
                if (stopPrice != null)
                    numberOfExitOrders++;
                if (trailingStopPrice != null)
                    numberOfExitOrders++;
                if (targetPrice != null)
                    numberOfExitOrders++;

                if (numberOfExitOrders > 0)
                {
                    entryOrder.OSOs = new List<OSOs>
                    {
                        new OSOs()
                        {
                            // "BRK" is chosen for two or more priced exits and "NORMAL" for
                            // exactly one. Example: a stop plus a target gives BRK with two
                            // children.
                            Type = numberOfExitOrders > 1 ? "BRK" : "NORMAL",
                            Orders = new List<BrokerOrderRequest>()
                        }
                    };
                }

                // Stop, trailing and target children all close the entry: SELL after a buy and
                // BUYTOCOVER after a short, each for the full share count and good till cancelled.
                if (stopPrice != null)
                {
                    entryOrder.OSOs[0].Orders.Add(new BrokerOrderRequest()
                    {
                        Symbol = instrument.Symbol,
                        AccountID = account.Name,
                        Quantity = shares,
                        OrderType = "StopMarket",
                        TradeAction = buy ? "SELL" : "BUYTOCOVER",
                        Route = "Intelligent",
                        StopPrice = stopPrice,
                        TimeInForce = new BrokerTimeInForce() { Duration = "GTC" },
                    });
                }

                // The trailing child is a stop-market order whose trail amount comes from the
                // trailing stop price helper. It carries no stop price of its own.
                if (trailingStopPrice != null)
                {
                    entryOrder.OSOs[0].Orders.Add(new BrokerOrderRequest()
                    {
                        Symbol = instrument.Symbol,
                        AccountID = account.Name,
                        Quantity = shares,
                        OrderType = "StopMarket",
                        TradeAction = buy ? "SELL" : "BUYTOCOVER",
                        Route = "Intelligent",
                        TimeInForce = new BrokerTimeInForce() { Duration = "GTC" },
                        AdvancedOptions = new AdvancedOptions
                        {
                            TrailingStop = new TrailingStop
                            {
                                Amount = trailingStopPrice.Value
                            }
                        }
                    });
                }

                if (targetPrice != null)
                {
                    entryOrder.OSOs[0].Orders.Add(new BrokerOrderRequest()
                    {
                        Symbol = instrument.Symbol,
                        AccountID = account.Name,
                        Quantity = shares,
                        OrderType = "Limit",
                        TradeAction = buy ? "SELL" : "BUYTOCOVER",
                        Route = "Intelligent",
                        LimitPrice = targetPrice,
                        TimeInForce = new BrokerTimeInForce() { Duration = "GTC" },
                    });
                }

                // A time stop creates a "NORMAL" group when no priced exit made one. Otherwise it
                // joins the existing group without changing its type. Example: a stop plus a time
                // stop gives a NORMAL group with two children.
                if (timeStopPrice != null)
                {
                    if (entryOrder.OSOs == null)
                    {
                        entryOrder.OSOs = new List<OSOs>()
                        {
                            new OSOs()
                            {
                                Type = "NORMAL", Orders = new List<BrokerOrderRequest>()
                            }
                        };
                    }

                    // The time exit is a market order that activates at the UTC form of the time
                    // stop date.
                    entryOrder.OSOs[0].Orders.Add(new BrokerOrderRequest
                    {
                        Symbol = instrument.Symbol,
                        AccountID = account.Name,
                        Quantity = shares,
                        OrderType = "Market",
                        TradeAction = buy ? "SELL" : "BUYTOCOVER",
                        Route = "Intelligent",
                        LimitPrice = targetPrice,
                        TimeInForce = new BrokerTimeInForce() { Duration = "GTC" },
                        AdvancedOptions = new AdvancedOptions
                        {
                            TimeActivationRules = new List<TimeActivationRule>
                            {
                                new TimeActivationRule
                                {
                                    TimeUtc = timeStopPrice.Value.ToUtc()
                                }
                            }
                        }
                    });
                }

                object[] objArray =
                {
                    "command", _command, "subcommand", "new_order",
                    "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name",
                    TIUserSession.UserName, "data", JsonConvert.SerializeObject(brokerOrderRequestWrapper)
                };

                NoteOrderActivity(instrument.Symbol);
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray),
                    new Response(QuadaRoMessageReceived));
                // The strategy counters move as soon as the request is sent, before QuadaRo
                // accepts it.
                strategy.TradesSoFarToday++;
                // SentOrders counts submissions per instrument, with the first submission adding
                // the key at 1. The instrument is then removed from OrdersBeingSent if it was
                // listed there.
                if (!strategy.SentOrders.ContainsKey(instrument))
                    strategy.SentOrders.Add(instrument, 1);
                else
                    strategy.SentOrders[instrument]++;

                if (strategy.OrdersBeingSent.Contains(instrument))
                    strategy.OrdersBeingSent.Remove(instrument);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        public bool SupportsImmediateReversal() => true;

        public new bool SupportsAllocationProfiles() => false;

        public new void AddAccount(String name, int value)
        {
        }

        public new void DeleteAccount(int accountId)
        {
        }

        /// <summary>
        /// The reply is routed through QuadaRoMessageReceived, where _initialPortfolioPending
        /// decides whether it is loaded as the first portfolio or treated as a refresh.
        /// </summary>
        private void GetPortfolio()
        {
            try
            {
                object[] objArray = { "command", _command, "subcommand", "get_portfolio", "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name", TIUserSession.UserName };
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray), new Response(QuadaRoMessageReceived));
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        /// <summary>
        /// Handles every streamed message and every reply to order and portfolio requests. Messages
        /// are ignored unless a connect is in progress or the connection is up. A null body while
        /// connected starts a new Connect.
        /// </summary>
        private void QuadaRoMessageReceived(byte[] body, object clientId)
        {
            if (!_connecting && !_connected)
            {
                CyleNia.Logging.TILogger.Information("QuadaRo Message Received when disconnected", "", BROKER);
                return;
            }

            // A null body while connected means the connection was lost; reconnect.
            if (body == null)
            {
                if (_connected) Connect();
                return;
            }

            // The body is read as UTF-8 JSON with a MessageType string and a Data payload. Unknown
            // types and "ping" do nothing.
            JObject json = JObject.Parse(Encoding.UTF8.GetString(body));
            string messageType = (string)json["MessageType"];
            var data = json["Data"];

            switch (messageType)
            {
                case "ping":
                    break;
                // The order of these steps matters. The pending flag is set before the portfolio
                // request, so its reply is loaded rather than reconciled. RefreshTick does not
                // fire while the flag is set.
                case "authorized":
                    _connected = true;
                    _connecting = false;
                    Connected?.Invoke(this);
                    _initialPortfolioPending = true;
                    GetPortfolio();
                    StartRefresh();
                    break;
                case "authentication_timeout":
                    UiThread.Tell(owner =>
                        MessageBox.Show(owner,
                            "We did not receive the required authorization response from QuadaRo. If you are still in the process of authorizing access to your account(s) or signing up for a new account, then complete the process and try reconnecting to QuadaRo again.",
                            "QuadaRo Authorization", MessageBoxButtons.OK,
                            MessageBoxIcon.Information));
                    break;
                // The authorization page is opened in the default handler only when the URL is
                // absolute and uses http or https. Any other value is ignored.
                case "authenticate_with_broker":
                    BrokerConnectResult brokerConnectResult = data.ToObject<BrokerConnectResult>();
                    if (Uri.TryCreate(brokerConnectResult?.AuthorizationUrl, UriKind.Absolute, out var authorizationUri) &&
                        (authorizationUri.Scheme == Uri.UriSchemeHttps || authorizationUri.Scheme == Uri.UriSchemeHttp))
                        Process.Start(authorizationUri.AbsoluteUri);
                    break;
                // The first portfolio after "authorized" rebuilds everything through
                // LoadPortfolio, and every later one, including refresh answers, goes to
                // PortfolioRefreshed.
                case "portfolio_response":
                    if (_initialPortfolioPending)
                    {
                        _initialPortfolioPending = false;
                        LoadPortfolio(data.ToObject<IEnumerable<BrokerAccount>>());
                    }
                    else
                    {
                        PortfolioRefreshed(data.ToObject<List<BrokerAccount>>());
                    }

                    break;
                case "order_response":
                    ProcessOrderResponse(data.ToObject<BrokerOrder>());
                    break;
                case "position_response":
                    ProcessPositionResponse(data.ToObject<BrokerPosition>());
                    break;
                case "account_response":
                    ProcessAccountResponse(data.ToObject<BrokerAccount>());
                    break;
                case "server_disconnect":
                    DisconnectCleanup();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns one shared OcaGroup per name and creates it the first time the name is seen, so
        /// orders of one group point at the same object. An empty or null name gives null, and an
        /// error is logged and also gives null.
        /// </summary>
        private OcaGroup getOcaGroup(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                if (!_ocaGroups.ContainsKey(name))
                    _ocaGroups.Add(name, new OcaGroup(name));

                return _ocaGroups[name];
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }

            return null;
        }

        /// <summary>
        /// Takes the strategy of the most recently created known order for the same symbol and
        /// account. It gives null when no such order exists.
        /// </summary>
        private TradingStrategy GetStrategyIfPossible(Instrument instrument, Account account)
        {
            TradingStrategy strategy = null;

            List<TradeOrder> orders = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
            if (orders.Count() > 0)
                strategy = orders.OrderByDescending(x => x.Created).First().TradingStrategy;

            return strategy;
        }

        /// <summary>
        /// Changes only the Kind of each timestamp, not its clock value. Optional times are touched
        /// only when present.
        /// </summary>
        private void SetDateTimeKind(BrokerOrder brokerOrder, DateTimeKind dateTimeKind)
        {
            brokerOrder.CreatedAt = DateTime.SpecifyKind(brokerOrder.CreatedAt, dateTimeKind);
            brokerOrder.UpdatedAt = DateTime.SpecifyKind(brokerOrder.UpdatedAt, dateTimeKind);
            if (brokerOrder.ExecutedAt != null)
                brokerOrder.ExecutedAt = DateTime.SpecifyKind(brokerOrder.ExecutedAt.Value, dateTimeKind);

            if (brokerOrder.GoodAfterTime != null)
                brokerOrder.GoodAfterTime = DateTime.SpecifyKind(brokerOrder.GoodAfterTime.Value, dateTimeKind);

            if (brokerOrder.GoodTillTime != null)
                brokerOrder.GoodTillTime = DateTime.SpecifyKind(brokerOrder.GoodTillTime.Value, dateTimeKind);
        }

        /// <summary>
        /// The prior status is read before ManageOrder changes the order, so the log line shows the
        /// transition, for example "Open -&gt; Filled". A line is written only on a change or an
        /// error message. A pending action on the position is cleared once the order is final, and
        /// fills are reported last.
        /// </summary>
        private void ProcessOrderResponse(BrokerOrder brokerOrder)
        {
            var robot = EvvoTia.RobotUtils.Current;
            Account account = robot.GetAccount(brokerOrder.AccountId);

            var priorStatus = _orders?.FirstOrDefault(x => x.BrokerOrderId == brokerOrder?.OrderNumber)?.Status;

            TradeOrder tradeOrder = ManageOrder(robot, account, brokerOrder);

            try
            {
                var newStatus = GetCyleNiaTradeOrderStatus(brokerOrder?.Status ?? "");
                if (brokerOrder != null && (priorStatus != newStatus || !string.IsNullOrEmpty(brokerOrder.ErrorMessage)))
                {
                    CyleNia.Logging.TILogger.Information(
                        $"Order {brokerOrder.OrderNumber} {brokerOrder.Symbol}: " +
                        (priorStatus == null ? "new, " : $"{priorStatus} -> ") +
                        $"{newStatus} (QuadaRo {brokerOrder.Status}), {brokerOrder.QuantityExecuted}/{brokerOrder.QuantityOrdered} filled" +
                        (string.IsNullOrEmpty(brokerOrder.ErrorMessage) ? "" : " - " + brokerOrder.ErrorMessage),
                        "", BROKER);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            Position position = robot.GetPosition(brokerOrder.Symbol, this, account, "STK");
            var newOrderStatus = tradeOrder?.Status ?? TradeOrderStatus.Open;
            if (position != null)
            {
                if (newOrderStatus == TradeOrderStatus.Canceled ||
                    newOrderStatus == TradeOrderStatus.Rejected ||
                    newOrderStatus == TradeOrderStatus.Filled)
                {
                    robot.RemovePositionFromPendingActionsList(position);
                }
            }

            ReportFills(robot, account, brokerOrder, tradeOrder);
        }

        /// <summary>
        /// Each fill that Fills.Take hands back for this order becomes one reported execution
        /// carrying the broker's price, commission and realized profit. The fill time is the
        /// execution time, or the update time when there is none.
        /// </summary>
        private void ReportFills(ITradingHost robot, Account account, BrokerOrder brokerOrder, TradeOrder tradeOrder)
        {
            if (brokerOrder == null) return;

            // The account and symbol are noted with the reconcile book on every order reply,
            // before any fills are taken.
            Reconcile.Note(brokerOrder.AccountId, brokerOrder.Symbol);

            var newFills = Fills.Take(brokerOrder, out var fillAwaitsPrice);
            foreach (var fill in newFills)
            {
                TradeExecution tradeExecution = new TradeExecution
                {
                    Account = account,
                    Broker = this,
                    ExecId = fill.ExecId,
                    Symbol = brokerOrder.Symbol,
                    Instrument = robot.GetInstrument(brokerOrder.Symbol),
                    Shares = fill.Shares,
                    IsBuy = IsBuyFromBrokerOrderAction(brokerOrder.TradeAction),
                    OrderId = brokerOrder.OrderNumber,
                    Price = Convert.ToDouble(fill.Price),
                    Commission = Convert.ToDouble(fill.Commission),
                    RealizedPnl = fill.RealizedPnl == null ? (double?)null : Convert.ToDouble(fill.RealizedPnl.Value),
                    FillTime = (brokerOrder.ExecutedAt ?? brokerOrder.UpdatedAt).FromUtc(),
                };

                // Executions are keyed by fill id, so a fill reported again replaces its earlier
                // entry instead of adding a second one.
                if (_executions != null)
                    _executions[fill.ExecId] = tradeExecution;

                ExecutionReported?.Invoke(this, tradeExecution, tradeOrder);
            }

            if (fillAwaitsPrice)
            {
                CyleNia.Logging.TILogger.Information(
                    "Order " + brokerOrder.OrderNumber + " " + brokerOrder.Symbol +
                    " executed - waiting for QuadaRo's fill price", "", BROKER);
            }
        }

        /// <summary>
        /// Both the broker order number and the order id are checked, because an order may be
        /// recorded under either one.
        /// </summary>
        private bool FilledAwaitingPrice(TradeOrder tradeOrder) =>
            tradeOrder != null &&
            (Fills.AwaitingPrice(tradeOrder.BrokerOrderId) || Fills.AwaitingPrice(tradeOrder.OrderId));

        /// <summary>
        /// A streamed position update is copied onto the host's position, or onto a new Position
        /// when the host has none, then noted for reconciliation and announced.
        /// </summary>
        private void ProcessPositionResponse(BrokerPosition brokerPosition)
        {
            var robot = EvvoTia.RobotUtils.Current;
            Account account = robot.GetAccount(brokerPosition.AccountId);
            Position position = robot.GetPosition(brokerPosition.Symbol, this, account, "STK") ?? new Position();
            position.Broker = this;
            position.Account = account;
            position.Instrument = robot.GetInstrument(brokerPosition.Symbol);

            ApplyBrokerPosition(position, brokerPosition);
            Reconcile.Note(brokerPosition.AccountId, brokerPosition.Symbol);
            PositionUpdated?.Invoke(this, position);
        }

        /// <summary>
        /// Copy QuadaRo's figures of a position onto ours. The average is carried
        /// over only when it is greater than zero.
        /// </summary>
        public static void ApplyBrokerPosition(Position position, BrokerPosition brokerPosition)
        {
            if (position == null || brokerPosition == null) return;

            // Null optional figures become 0. A missing or non-positive average open price leaves
            // the existing average cost as it is, so 0 never overwrites a known cost.
            position.Created = brokerPosition.EntryAt.FromUtc();
            position.Shares = brokerPosition.Shares;
            position.RealizedProfit = brokerPosition.RealizedProfitLoss ?? 0;
            position.SharesBought = brokerPosition.SharesBought ?? 0;
            position.SharesSold = brokerPosition.SharesSold ?? 0;
            if ((brokerPosition.AverageOpenPrice ?? 0) > 0)
                position.AverageCost = brokerPosition.AverageOpenPrice.Value;
        }

        /// <summary>
        /// Raises five separate updates for the account, in this order: cash balance, realized,
        /// unrealized, buying power and available funds.
        /// </summary>
        private void ProcessAccountResponse(BrokerAccount brokerAccount)
        {
            try
            {
                var robot = EvvoTia.RobotUtils.Current;
                Account account = robot.GetAccount(brokerAccount.Identifier);
                AccountUpdated?.Invoke(this, account, AccountUpdateType.CashBalance, brokerAccount.Value);
                AccountUpdated?.Invoke(this, account, AccountUpdateType.RealizedProfit,
                    brokerAccount.RealizedProfitLoss);
                AccountUpdated?.Invoke(this, account, AccountUpdateType.UnrealizedProfit,
                    brokerAccount.UnrealizedProfitLoss);
                AccountUpdated?.Invoke(this, account, AccountUpdateType.BuyingPower, brokerAccount.BuyingPower);
                AccountUpdated?.Invoke(this, account, AccountUpdateType.AvailableFunds, brokerAccount.AvailableFunds);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        /// <summary>
        /// Finds the local order by broker order number first. Failing that, it matches by local id
        /// when the id contains "TSL-" and adopts the broker's order id. Failing both, it creates a
        /// new order from the reply. The shared status, prices and times are then updated on
        /// whichever order was found.
        /// </summary>
        private TradeOrder ManageOrder(ITradingHost robot, Account account, BrokerOrder brokerOrder)
        {
            SetDateTimeKind(brokerOrder, DateTimeKind.Unspecified);
            NoteOrderActivity(brokerOrder.Symbol);

            TradeOrder tradeOrder = _orders.FirstOrDefault(x => x.BrokerOrderId == brokerOrder.OrderNumber);
            bool newOrder = false;

            // An order sent locally is matched by its local id and takes QuadaRo's order id.
            if (tradeOrder == null && brokerOrder.LocalOrderId.Contains("TSL-"))
            {
                tradeOrder = _orders.FirstOrDefault(x => x.LocalOrderId == brokerOrder.LocalOrderId);
                if (tradeOrder != null)
                    tradeOrder.OrderId = brokerOrder.OrderId;
            }

            if (tradeOrder == null)
            {
                newOrder = true;

                tradeOrder = new TradeOrder
                {
                    Broker = this,
                    Account = account,
                    BrokerOrderId = brokerOrder.OrderNumber,
                    OrderId = brokerOrder.OrderId,
                    TradeType = GetCyleNiaTradeType(brokerOrder.OrderType),
                    Created = brokerOrder.CreatedAt.FromUtc(),
                    LocalOrderId = brokerOrder.OrderNumber,
                    ParentId = brokerOrder.ParentOrderId,
                    Buy = IsBuyFromBrokerOrderAction(brokerOrder.TradeAction),
                    Shares = brokerOrder.QuantityOrdered,
                    Symbol = brokerOrder.Symbol,
                    TimeInForce = brokerOrder.TimeInForce,
                    Instrument = new Instrument(brokerOrder.Symbol, "STK"),
                    TradingStrategy = (robot as Robot)?.GetStrategyByName(brokerOrder.StrategyName),
                    IsEntryOrder = brokerOrder.PositionAction == "OPEN" ? true : false,
                    OcaGroup = getOcaGroup(brokerOrder.OcaGroupName),
                    EntryMethod = brokerOrder.EntryMethod
                };
            }

            // Worked case: an order held locally as Canceled that now arrives as Open is attached
            // to its position again below, the same way a new order is.
            var orderStatus = GetCyleNiaTradeOrderStatus(brokerOrder.Status);
            // An order marked cancelled that now reports another status is attached to its position again.
            bool reopenedCancel = tradeOrder.Status == TradeOrderStatus.Canceled
                                  && tradeOrder.Status != orderStatus;

            tradeOrder.Shares = brokerOrder.QuantityOrdered;
            // A fill whose price has not arrived yet does not change the status of the order.
            bool settling = (orderStatus == TradeOrderStatus.Filled
                             || orderStatus == TradeOrderStatus.PartFilled)
                            && QuadaRoFills.FilledWithoutPrice(brokerOrder);
            tradeOrder.FilledShares = brokerOrder.QuantityExecuted;
            if (!settling)
            {
                tradeOrder.Status = orderStatus;
            }
            else if (newOrder)
            {
                tradeOrder.Status = TradeOrderStatus.Open;
            }

            tradeOrder.GoodAfterTime = brokerOrder.GoodAfterTime.FromUtc();
            tradeOrder.GoodUntilTime = brokerOrder.GoodTillTime.FromUtc();
            tradeOrder.CancelTime = brokerOrder.CanceledAt.FromUtc();

            if (!string.IsNullOrEmpty(brokerOrder.ErrorMessage))
            {
                tradeOrder.ErrorReason = brokerOrder.ErrorMessage;
            }

            // Prices are copied according to the local trade type. Stop orders also take the
            // broker's offset as the trailing distance.
            if (tradeOrder.TradeType == TradeType.StopLimit)
            {
                tradeOrder.StopPrice = brokerOrder.StopPrice.Value;
                tradeOrder.LimitPrice = brokerOrder.LimitPrice.Value;
            }

            if (tradeOrder.TradeType == TradeType.Stop)
            {
                if (brokerOrder.StopPrice != null)
                    tradeOrder.StopPrice = brokerOrder.StopPrice.Value;
                if (brokerOrder.OffsetValue != null)
                    tradeOrder.TrailingStopDistance = brokerOrder.OffsetValue.Value;
            }

            if (tradeOrder.TradeType == TradeType.Limit)
            {
                if (brokerOrder.LimitPrice != null)
                    tradeOrder.LimitPrice = brokerOrder.LimitPrice.Value;
            }

            tradeOrder.Updated = brokerOrder.UpdatedAt.FromUtc();
            //The average execution price is only taken once a fill price has arrived.
            if (QuadaRoFills.HasFillPrice(brokerOrder))
            {
                tradeOrder.FilledPrice = brokerOrder.AverageExecutionPrice.Value;
            }

            // New and reopened orders are attached to the host's position. Only new orders raise
            // OrderCreated, and they do so before being added to the list, while every reply ends
            // with OrderUpdated.
            if (newOrder || reopenedCancel)
            {
                tradeOrder.Position = robot.GetPosition(tradeOrder.Symbol, this, account);
                EvvoTia.RobotUtils.AttachOrderToPosition(tradeOrder.Position, tradeOrder);

                if (newOrder)
                {
                    OrderCreated?.Invoke(this, tradeOrder);
                    _orders.Add(tradeOrder);
                }
            }

            OrderUpdated?.Invoke(this, tradeOrder);
            return tradeOrder;
        }

        /// <summary>
        /// Rebuilds the stores from the first portfolio in three passes over the accounts: announce
        /// accounts, report fills, then load orders and positions. Every account is given the same
        /// fractional-trading settings: enabled, minimum 0.10 shares, two decimals.
        /// </summary>
        private void LoadPortfolio(IEnumerable<BrokerAccount> brokerAccounts)
        {
            try
            {
                _orders = new List<TradeOrder>();
                _ocaGroups = new Dictionary<string, OcaGroup>();
                _executions = new Dictionary<string, TradeExecution>();
                ITradingHost tradingHost = EvvoTia.RobotUtils.Current;

                foreach (BrokerAccount brokerAccount in brokerAccounts)
                {
                    AccountReceived?.Invoke(this, new Account
                    {
                        Broker = this,
                        Name = brokerAccount.Identifier,
                        BuyingPower = brokerAccount.BuyingPower,
                        AvailableFunds = brokerAccount.AvailableFunds,
                        UnrealizedProfit = brokerAccount.UnrealizedProfitLoss,
                        RealizedProfit = brokerAccount.RealizedProfitLoss,
                        AccountValue = brokerAccount.Value,
                        FractionalTrading = new FractionalTrading
                        {
                            Enabled = true,
                            MinimumShares = 0.10m,
                            Decimals = 2
                        }
                    });
                }

                AccountsComplete?.Invoke(this);


                // Fills are reported before orders are loaded, with no order attached. Fills of
                // orders whose symbol has no position in that account are only marked as counted,
                // so they are not reported later either.
                foreach (BrokerAccount brokerAccount in brokerAccounts)
                {
                    var account = tradingHost.GetAccount(brokerAccount.Identifier);
                    foreach (var brokerOrder in brokerAccount.BrokerOrders ?? Enumerable.Empty<BrokerOrder>())
                    {
                        // Fills are reported only for symbols the account still holds a position in;
                        // the others are marked as already counted.
                        if (brokerAccount.BrokerPositions == null ||
                            !brokerAccount.BrokerPositions.Any(p => p.Symbol == brokerOrder.Symbol))
                        {
                            Fills.AlreadyCounted(brokerOrder);
                            continue;
                        }

                        ReportFills(tradingHost, account, brokerOrder, null);
                    }
                }

                if (!_executionsLoaded)
                {
                    ExecutionsEnd?.Invoke(this);
                }
                else
                {
                    _executionsLoaded = true;
                }

                // Orders go through ManageOrder before positions are applied, so new orders are
                // attached to the positions that exist at that point. PositionsEnd is raised after
                // all accounts are done.
                foreach (BrokerAccount brokerAccount in brokerAccounts)
                {
                    var account = tradingHost.GetAccount(brokerAccount.Identifier);
                    foreach (BrokerOrder brokerOrder in brokerAccount.BrokerOrders ?? Enumerable.Empty<BrokerOrder>())
                    {
                        ManageOrder(tradingHost, account, brokerOrder);
                    }

                    foreach (var brokerPosition in brokerAccount.BrokerPositions ?? Enumerable.Empty<BrokerPosition>())
                    {
                        Position position = tradingHost.GetPosition(brokerPosition.Symbol, this, account) ??
                                            new Position();
                        position.Broker = this;
                        position.Account = account;
                        position.Instrument = tradingHost.GetInstrument(brokerPosition.Symbol);

                        ApplyBrokerPosition(position, brokerPosition);
                        Reconcile.Note(brokerAccount.Identifier, brokerPosition.Symbol);
                        PositionUpdated?.Invoke(this, position);
                    }
                }

                PositionsEnd?.Invoke(this);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                _connecting = false;
                _connected = false;
                this.Connected.Invoke(this);
                MessageSent.Invoke(this, ex.Message, BROKER + " Manager", false);
            }
        }

        private ConcurrentDictionary<string, DateTime> _orderActivityBook;

        /// <summary>
        /// Keyed by symbol without regard to case and created on first use. Holds the last UTC time
        /// an order for that symbol was sent or reported.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> OrderActivity =>
            _orderActivityBook ?? (_orderActivityBook = new ConcurrentDictionary<string, DateTime>(System.StringComparer.OrdinalIgnoreCase));

        /// <summary>
        /// Note that an order for the symbol was just sent or reported, so a refresh
        /// answer does not report a difference for it while it is in flight.
        /// </summary>
        private void NoteOrderActivity(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol)) OrderActivity[symbol] = DateTime.UtcNow;
        }

        /// <summary>
        /// Whether the symbol has a fill waiting for its price or order activity
        /// within the last refresh interval.
        /// </summary>
        private bool OrderInFlight(string symbol)
        {
            if (Fills.AwaitingPriceIn(symbol)) return true;
            return OrderActivity.TryGetValue(symbol ?? "", out var when) &&
                   (DateTime.UtcNow - when).TotalSeconds < RefreshEverySeconds;
        }

        /// <summary>
        /// Ask for the portfolio again at regular intervals and compare the answer
        /// against what is on hand.
        /// </summary>
        private void StartRefresh()
        {
            StopRefresh();
            var interval = TimeSpan.FromSeconds(RefreshTickSeconds);
            lock (_refreshGate) _refreshSentAt = DateTime.Now;
            _refreshTimer = new System.Threading.Timer(_ => RefreshTick(), null, interval, interval);
        }

        /// <summary>
        /// Stops the timer and clears the in-flight mark. Any audits still waiting get null,
        /// because no answer will come for them.
        /// </summary>
        private void StopRefresh()
        {
            var timer = _refreshTimer;
            _refreshTimer = null;
            try { timer?.Dispose(); } catch (Exception) { }
            lock (_refreshGate) _refreshInFlight = false;
            DeliverAudits(null);
        }

        /// <summary>
        /// Runs on a timer thread. Both the give-up check and the decision to fire are made under
        /// the lock, while logging and sending happen outside it.
        /// </summary>
        private void RefreshTick()
        {
            try
            {
                if (!_connected) return;
                var abandon = false;
                bool fire;
                lock (_refreshGate)
                {
                    var waitingSeconds = (DateTime.Now - _refreshSentAt).TotalSeconds;
                    if (_refreshInFlight && waitingSeconds >= RefreshGiveUpSeconds)
                    {
                        _refreshInFlight = false;
                        abandon = true;
                    }
                    // Only once the first portfolio has been loaded and the interval has passed.
                    fire = !_refreshInFlight && !_initialPortfolioPending &&
                           waitingSeconds >= RefreshEverySeconds;
                }
                if (abandon)
                {
                    CyleNia.Logging.TILogger.Information("Portfolio refresh: no answer from QuadaRo", "", BROKER);
                    DeliverAudits(null);
                }
                if (fire) RequestRefresh();
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        /// <summary>
        /// Only one refresh is out at a time. A call made while one is pending returns at once, so
        /// an audit added meanwhile is answered by the pending reply.
        /// </summary>
        private void RequestRefresh()
        {
            lock (_refreshGate)
            {
                if (_refreshInFlight) return;
                _refreshInFlight = true;
                _refreshSentAt = DateTime.Now;
            }
            try
            {
                object[] objArray =
                {
                    "command", _command, "subcommand", "get_portfolio",
                    "token", TIUserSession.Token, "environment", ENVIRONMENT_NAME, "user_name",
                    TIUserSession.UserName
                };
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(objArray),
                    new Response(RefreshMessageReceived));
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                lock (_refreshGate) _refreshInFlight = false;
                DeliverAudits(null);
            }
        }

        /// <summary>The answer to a portfolio refresh.</summary>
        private void RefreshMessageReceived(byte[] body, object clientId)
        {
            if (body == null)
            {
                // The connection went away; nothing is coming back for this question.
                lock (_refreshGate) _refreshInFlight = false;
                DeliverAudits(null);
                return;
            }
            QuadaRoMessageReceived(body, clientId);
        }

        /// <summary>
        /// A refreshed portfolio: orders with news are processed, average costs are
        /// taken over where the share counts agree, share counts that are found to
        /// differ are reported, and the holdings are handed to the waiting audits.
        /// </summary>
        private void PortfolioRefreshed(List<BrokerAccount> brokerAccounts)
        {
            lock (_refreshGate) _refreshInFlight = false;
            List<AuditedHolding> found = null;
            try
            {
                var robot = EvvoTia.RobotUtils.Current;
                if (robot == null || brokerAccounts == null) return;
                var holdings = new List<AuditedHolding>();
                var reconcileTime = Reconcile.Clock();

                foreach (var brokerAccount in brokerAccounts)
                {
                    if (string.IsNullOrEmpty(brokerAccount?.Identifier)) continue;
                    var account = robot.GetAccount(brokerAccount.Identifier);
                    if (account == null) continue;

                    foreach (var brokerOrder in brokerAccount.BrokerOrders ?? Enumerable.Empty<BrokerOrder>())
                    {
                        try
                        {
                            // Only orders that are new here or have changed are processed again.
                            // Each order is handled in its own try, so one bad order does not stop
                            // the rest.
                            if (!OrderHasNews(brokerOrder)) continue;
                            ProcessOrderResponse(brokerOrder);
                        }
                        catch (Exception ex)
                        {
                            CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                        }
                    }

                    // A position without a symbol makes the answer incomplete, and then
                    // no share count is reconciled.
                    var brokerShares = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    var whole = true;
                    foreach (var brokerPosition in brokerAccount.BrokerPositions ?? Enumerable.Empty<BrokerPosition>())
                    {
                        if (string.IsNullOrEmpty(brokerPosition?.Symbol))
                        {
                            whole = false;
                            holdings.Add(new AuditedHolding
                                { Account = brokerAccount.Identifier, NotAnswered = true });
                            continue;
                        }
                        var shares = (int)Math.Round(brokerPosition.Shares);
                        brokerShares[brokerPosition.Symbol] =
                            brokerShares.TryGetValue(brokerPosition.Symbol, out var so) ? so + shares : shares;
                        if (shares != 0)
                            holdings.Add(new AuditedHolding
                            {
                                Account = brokerAccount.Identifier,
                                Symbol = brokerPosition.Symbol,
                                Shares = shares
                            });

                        // The broker's average cost is taken only when the unrounded share counts
                        // match exactly and the cost is positive and different. Example: 100 and
                        // 100 shares, 12.30 here and 12.34 there, becomes 12.34.
                        var position = robot.GetPosition(brokerPosition.Symbol, this, account);
                        if (position == null || position.Shares != brokerPosition.Shares) continue;
                        var cost = brokerPosition.AverageOpenPrice ?? 0;
                        if (cost <= 0 || position.AverageCost == cost) continue;
                        position.AverageCost = cost;
                        PositionUpdated?.Invoke(this, position);
                    }

                    // Differences are reported only once QuadaRoReconcile finds them due.
                    if (whole && brokerShares.Count > 0)
                    {
                        foreach (var due in Reconcile.Due(brokerAccount.Identifier, brokerShares,
                                     symbol =>
                                     {
                                         var position = robot.GetPosition(symbol, this, account);
                                         return position == null ? (int?)null : (int)Math.Round(position.Shares);
                                     }, OrderInFlight, reconcileTime))
                        {
                            var position = robot.GetPosition(due.Key, this, account);
                            if (position == null) continue;
                            CyleNia.Logging.TILogger.Information(
                                $"Share count differs: {brokerAccount.Identifier} {due.Key} {position.Shares} here, {due.Value} at QuadaRo", "",
                                BROKER);
                            SendMessage(
                                $"{due.Key}: Brokerage Plus shows {position.Shares:0.####} shares and QuadaRo shows {due.Value:0.####} on {account.Name}. " +
                                "Nothing was changed. Check the position at QuadaRo.", "QuadaRo Manager");
                        }
                    }
                }

                found = holdings;
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                found = null;
            }
            finally
            {
                DeliverAudits(found);
            }
        }

        /// <summary>
        /// Whether a portfolio order is unknown here or differs from the order on hand
        /// by a new fill, its status or its filled quantity.
        /// </summary>
        private bool OrderHasNews(BrokerOrder brokerOrder)
        {
            if (string.IsNullOrEmpty(brokerOrder?.OrderNumber) || string.IsNullOrEmpty(brokerOrder.Status)) return false;

            var current = _orders?.FirstOrDefault(x => x.BrokerOrderId == brokerOrder.OrderNumber);
            if (current == null) return true;

            var incoming = GetCyleNiaTradeOrderStatus(brokerOrder.Status);
            // A fill without its price counts as news only for a status other than filled.
            if (QuadaRoFills.FilledWithoutPrice(brokerOrder))
                return incoming != TradeOrderStatus.Filled && incoming != TradeOrderStatus.PartFilled &&
                       current.Status != incoming;
            return Fills.HasNew(brokerOrder) ||
                   current.Status != incoming ||
                   current.FilledShares != brokerOrder.QuantityExecuted;
        }

        /// <summary>
        /// Hand the holdings found to every waiting audit, on the program's own thread
        /// where there is one.
        /// </summary>
        private void DeliverAudits(List<AuditedHolding> found)
        {
            List<Action<List<AuditedHolding>>> waiting;
            lock (_refreshGate)
            {
                waiting = _auditsWaiting ?? new List<Action<List<AuditedHolding>>>();
                _auditsWaiting = new List<Action<List<AuditedHolding>>>();
            }
            if (waiting.Count == 0) return;
            var robot = EvvoTia.RobotUtils.Current;
            foreach (var done in waiting)
            {
                try
                {
                    if (robot != null)
                        robot.BeginInvokeIfRequired(() => done(found));
                    else
                        done(found);
                }
                catch (Exception ex)
                {
                    CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
                }
            }
        }

        /// <summary>
        /// Share counts on the broker's books, taken now rather than read from what
        /// CyleNia holds on hand.
        /// </summary>
        public void AuditPositions(System.Action<List<AuditedHolding>> done)
        {
            if (done == null) return;
            if (!_connected || EvvoTia.RobotUtils.Current == null)
            {
                done(null);
                return;
            }
            lock (_refreshGate)
                (_auditsWaiting ?? (_auditsWaiting = new List<Action<List<AuditedHolding>>>()))
                    .Add(done);
            RequestRefresh();
        }

        /// <summary>
        /// Set a position to the given share count.
        /// </summary>
        public void CorrectPosition(Account account, string symbol, int shares)
        {
            // Sets the share count only; the average cost and other figures are left as they are.
            // No order is sent to QuadaRo.
            try
            {
                var robot = EvvoTia.RobotUtils.Current;
                if (robot == null || account == null || string.IsNullOrEmpty(symbol)) return;
                var position = robot.GetPosition(symbol, this, account);
                if (position == null || position.Shares == shares) return;
                CyleNia.Logging.TILogger.Information(
                    $"CorrectPosition {account.Name} {symbol} {position.Shares} -> {shares}", "", BROKER);
                position.Shares = shares;
                PositionUpdated?.Invoke(this, position);
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, BROKER, "");
            }
        }

        /// <summary>
        /// The file version of this assembly is sent as the application version in the connect
        /// request.
        /// </summary>
        private string version()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Messages reach the user only through MessageSent, and nothing is shown when it has no
        /// subscribers.
        /// </summary>
        private void SendMessage(string message, string source = "QuadaRo Manager")
        {
            MessageSent?.Invoke(this, message, source, false);
        }

        /// <summary>
        /// Splits one order into QuadaRo trade actions against the existing position. A
        /// reversal becomes a close followed by a new entry for the remainder. For example,
        /// existingShares -100 with a buy of 150 gives BUYTOCOVER 100 and then BUY 50. A buy of 60
        /// against -100 gives only BUYTOCOVER 60. The list always holds one or two entries, and the
        /// first is the one sent as the parent order.
        /// </summary>
        public List<BrokerTradeAction> GetTradeActions(decimal existingShares, bool isBuy, decimal quantity)
        {
            List<BrokerTradeAction> brokerTradeActions = new List<BrokerTradeAction>();

            //When no existing position or if the existing positions is in the same direction as our trade, then place entry order.
            if ((existingShares == decimal.Zero) ||
                existingShares > decimal.Zero && isBuy ||
                existingShares < decimal.Zero && !isBuy)
            {
                brokerTradeActions.Add(new BrokerTradeAction()
                    { TradeAction = isBuy ? "BUY" : "SELLSHORT", Quantity = quantity });
            }
            else //When existing position is in the opposite direction as our trade. then indicate to close existing position and possible start a new position with the remainder.
            {
                var tradeAction = isBuy ? "BUYTOCOVER" : "SELL";
                // The close is capped at the size of the open position. Example: a sell of 60
                // against +100 gives SELL 60 and no second action, while a sell of 0 against any
                // position gives one action of 0.
                var quantityRequired = Math.Min(quantity, Math.Abs(existingShares));
                brokerTradeActions.Add(new BrokerTradeAction() { TradeAction = tradeAction, Quantity = quantityRequired });

                if (quantity > quantityRequired)
                {
                    var quantityRemaining = quantity - quantityRequired;
                    brokerTradeActions.Add(new BrokerTradeAction()
                        { TradeAction = isBuy ? "BUY" : "SELLSHORT", Quantity = quantityRemaining });
                }
            }

            return brokerTradeActions;
        }

        /// <summary>
        /// Matches on the enum name's text, so only these names pick a macro, and every other
        /// source gives "DEFAULT".
        /// </summary>
        public string GetMacroAction(TradeOrderSource tradeOrderSource)
        {
            switch (tradeOrderSource.ToString())
            {
                case "button_double":
                    return "DOUBLE_POSITION";
                case "button_half":
                    return "HALF_POSITION";
                case "button_flatten":
                case "button_limit_out":
                case "ai_exit":
                    return "FLATTEN_POSITION";
                case "button_reverse":
                    return "REVERSE_POSITION";
                case "add_stop":
                case "add_target":
                    return "ADD_EXIT_ORDER_TO_POSITION";
                default:
                    return "DEFAULT";
            }
        }

        /// <summary>
        /// The entryOrder flag does not change the result: a buy gives "BUY" and a sell gives
        /// "SELL".
        /// </summary>
        public string GetOrderAction(bool buy, bool entryOrder)
        {
            if (buy == true && entryOrder == true)
                return "BUY";
            else if (buy == true && entryOrder == false)
                return "BUY";
            else if (buy == false && entryOrder == true)
                return "SELL";
            else if (buy == false && entryOrder == false)
                return "SELL";
            else
                return string.Empty;
        }

        /// <summary>
        /// Matches the enum name without regard to case. Trailing stops map to "StopMarket", and
        /// the trail amount travels separately in the advanced options, as SubmitOrders does.
        /// </summary>
        public string OrderType(TradeType tradeType)
        {
            switch (tradeType.ToString().ToLower())
            {
                case "market":
                    return "Market";
                case "limit":
                    return "Limit";
                case "stop":
                    return "StopMarket";
                case "stoplimit":
                    return "StopLimit";
                case "trailingstop":
                    return "StopMarket";
                default:
                    return "market";
            }
        }

        /// <summary>
        /// Maps each entry type to the trade type of the same name, and anything else to Market.
        /// </summary>
        public TradeType GetTradeType(TradeEntryType tradeEntryType)
        {
            switch (tradeEntryType)
            {
                case TradeEntryType.Market:
                    return TradeType.Market;
                case TradeEntryType.Limit:
                    return TradeType.Limit;
                case TradeEntryType.Stop:
                    return TradeType.Stop;
                case TradeEntryType.StopLimit:
                    return TradeType.StopLimit;
                default:
                    return TradeType.Market;
            }
        }

        private bool IsBuyFromBrokerOrderAction(string orderAction)
        {
            // The action is upper-cased and spaces become underscores before matching. Only "SELL"
            // and "SELLSHORT" give false, and every other text, including an empty one, counts as
            // a buy.
            string action = orderAction.ToUpper().Replace(" ", "_");
            if (action == "BUY" ||
                action == "BUYTOCOVER" ||
                action != "SELL" && action != "SELLSHORT")
            {
                return true;
            }

            return false;
        }

        private TradeType GetCyleNiaTradeType(string tradeType)
        {
            // Unknown QuadaRo order types are treated as market orders.
            switch (tradeType.ToUpper().Replace(" ", "_"))
            {
                case "MARKET":
                    return TradeType.Market;
                case "LIMIT":
                    return TradeType.Limit;
                case "STOP":
                case "STOPMARKET":
                    return TradeType.Stop;
                case "STOP_LIMIT":
                    return TradeType.StopLimit;
                case "TRAILING_STOP_CNST":
                    return TradeType.TrailingStop;
                default:
                    return TradeType.Market;
            }
        }

        private TradeOrderStatus GetCyleNiaTradeOrderStatus(string status)
        {
            // QuadaRo status codes. Unknown codes count as Open, so an order never becomes
            // final from a code not listed. DON maps to Staged.
            switch (status.ToUpper().Replace(" ", "_"))
            {
                case "ACK":
                case "OPN":
                case "UCH":
                    return TradeOrderStatus.Open;
                case "OUT":
                case "CAN":
                case "EXP":
                case "RJR":
                case "SCN":
                case "TSC":
                    return TradeOrderStatus.Canceled;
                case "REJ":
                    return TradeOrderStatus.Rejected;
                case "FLL":
                    return TradeOrderStatus.Filled;
                case "FLP":
                case "FPR":
                    return TradeOrderStatus.PartFilled;
                case "DON":
                    return TradeOrderStatus.Staged;
                default:
                    return TradeOrderStatus.Open;
            }
        }
    }
}
