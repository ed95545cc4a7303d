/*
 * Connects one simulated trading account to the server's command channel and turns its XML replies
 * into the broker events the robot listens to. Connect sets the command name and opens a listener
 * whose callback, PaperMessageReceived, routes each reply by its type to a handler that updates
 * accounts, orders, positions, executions or prices and raises the matching event. Each
 * accounts_update, and the first account_update, raises AccountsComplete, and the handler hooked
 * in the constructor asks for orders and positions only the first time per connection. Orders,
 * cancels and listings are logged and timed as they are sent, so every incoming message also
 * reports any request still unanswered. Disconnect cancels the pending callbacks, clears order and
 * execution state and resets the diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using EvvoTia;
using static EvvoTia.Robot;
using DalneVia.Clients.MarketData;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace BrokerInterfacePaper
{
    /// <summary>
    /// Each instance serves the one service kind chosen at construction. When settings list both
    /// kinds, two instances exist side by side, each with its own command name, local order
    /// counter, order sets and tokens.
    /// </summary>
    public class PaperManager: BrokerManager, IBroker, IBrokerInit
    {
        /// <summary>
        /// The value picks the command name sent to the server in InitializePaperTrading, the text
        /// returned by Name and the icon returned by Image. GetBrokerExtensions builds one manager
        /// for each value named in settings.
        /// </summary>
        public enum PaperTradingServices
        {
            Legacy = 1,
            New = 2
        }

        // Diagnostics for the paper (simulated) trading account.
        //
        //   - Every paper order and cancel sent to the server is logged ("paper sending ...").
        //   - Replies are logged with their type and a trimmed copy of their body.
        //   - A request that is not answered within PaperAnswerWaitSeconds is logged once
        //     as overdue, with how many server pings have been seen since connecting.
        //   - If no positions have arrived PaperPositionsWaitSeconds after connecting,
        //     that is logged once.
        static List<PaperManager> s_paperManagerInstances = new List<PaperManager>();

        /// <summary>
        /// Returned by InternalCode and built into the RecordUseCase prefix, which becomes
        /// "BPLUS.PAP".
        /// </summary>
        private static readonly string INTERNAL_CODE = "PAP";

        private const int PaperAnswerWaitSeconds = 20; // How long before a request that is not answered is reported as overdue.
        private const int PaperPositionsWaitSeconds = 30; // How long after connecting before a missing positions listing is reported.

        /// <summary>
        /// All orders this manager knows of: entry and exit orders built by SubmitOrders, plus any
        /// order met in an orders listing or an order_status reply. Lookups go by LocalOrderId or
        /// OrderId, which are set equal for every order created or parsed here. Disconnect empties
        /// it.
        /// </summary>
        readonly HashSet<TradeOrder> _orders = new HashSet<TradeOrder>();
        /// <summary>
        /// One OcaGroup per name, created on first sight by GetOcaGroup so that orders listed with
        /// the same oca_group value share one object. Disconnect leaves this set as it is.
        /// </summary>
        readonly HashSet<OcaGroup> _ocaGroups = new HashSet<OcaGroup>();
        /// <summary>
        /// Executions already seen. ExecutionsReportResponse adjusts a position only for an
        /// execution not yet in this set, so a report that arrives again does not move the share
        /// count twice.
        /// </summary>
        readonly HashSet<TradeExecution> _executions = new HashSet<TradeExecution>();

        /// <summary>
        /// Requests still waiting for a reply, by key: "order:" plus the local id, "cancel:" plus
        /// the order id, "orders" and "positions". Every access holds the lock on this dictionary,
        /// which also guards _paperOverdueSaid.
        /// </summary>
        private readonly Dictionary<string, PaperWait> _paperWaits = new Dictionary<string, PaperWait>();
        /// <summary>
        /// Keys already logged as overdue. Keeping them stops SweepPaperAnswers from repeating the
        /// same report, and PaperAnswerArrived removes the key to tell a late answer from a timely
        /// one.
        /// </summary>
        private readonly HashSet<string> _paperOverdueSaid = new HashSet<string>();
        /// <summary>
        /// RecordUseCase prepends this, so a stop created for symbol XYZ at 12.5 is sent as
        /// "BPLUS.PAP.CreateOrder.Stop.XYZ,12.5".
        /// </summary>
        private readonly string _loggingPrefix = $"BPLUS.{INTERNAL_CODE}";
        /// <summary>
        /// The current account. AccountsUpdateResponse sets it only while it is null;
        /// AccountUpdateResponse replaces it every time and treats null as meaning its first
        /// message. Disconnect sets it back to null.
        /// </summary>
        private Account _account;
        private bool _connected;
        /// <summary>
        /// Command name put in every message sent. The initial value matches the Legacy service,
        /// and InitializePaperTrading sets it again on each connect from PaperTradingService.
        /// </summary>
        private string _command = "paper_command";
        /// <summary>
        /// Next local order id. A next_order_id message overwrites it, and each order built without
        /// a given id takes the current value and adds one. It starts at 0 until the server sends a
        /// value.
        /// </summary>
        private int _nextOrderId;
        private PaperTradingServices PaperTradingService { get; set; }
        /// <summary>
        /// Supplies the SendManager used for every send and every callback cancel in this class.
        /// </summary>
        private readonly IConnectionMaster _connectionMaster;
        /// <summary>
        /// Guards PaperManager_AccountsComplete so orders and positions are requested once per
        /// connection; Disconnect clears it.
        /// </summary>
        private bool _requestedPositionsAfterAccounts;

        /// <summary>
        /// Cancel tokens for the listener, the orders listing and the positions listing. Each is
        /// swapped with Interlocked.Exchange, so a new request cancels the callback of the one it
        /// replaces and no two callbacks of one kind stay live.
        /// </summary>
        private TalkWithServer.CancelToken _listenerCancelToken;
        private TalkWithServer.CancelToken _ordersCancelToken;
        private TalkWithServer.CancelToken _positionsCancelToken;

        // How many keep-alive pings have been seen since connecting.
        private int _paperPings;
        // When this connection was made. Null until then.
        private DateTime? _paperConnectedSince;
        // True once any positions listing message has been received.
        private bool _paperPositionsArrived;
        // True once "no positions" has been logged, so it is only said once per connection.
        private bool _paperNoPositionsSaid;

        /// <summary>
        /// One outstanding request: Sent is the UTC send time the elapsed seconds are measured
        /// from, What is the plain description printed in log lines.
        /// </summary>
        private sealed class PaperWait
        {
            public DateTime Sent;
            public string What;
        }
        /// <summary>
        /// Raised from the reply handlers and send methods below, always with this manager as the
        /// broker argument.
        /// </summary>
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
        public event AccountUpdatedHandler AccountUpdated;
        public event OcaGroupReceivedHandler OcaGroupReceived;
        public event PriceTickHandler PriceTick;
        public event ExecutionsEndHandler ExecutionsEnd;
        /// <summary>
        /// These four events have empty add and remove accessors, so subscribing has no effect and
        /// they are never raised.
        /// </summary>
        public event AccountDownloadHandler AccountDownload
        {
            add { }
            remove { }
        }
        public event CommissionReportedHandler CommissionReported
        {
            add { }
            remove { }
        }
        public event DebugStatusChangedHandler DebugStatusChanged
        {
            add { }
            remove { }
        }
        public event AllocationProfilesReceivedHandler AllocationProfilesReceived
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Reads PAPER_TRADING_SERVICE (default "Legacy"), splits it on '|' dropping empty parts,
        /// and builds one manager for each part Enum.TryParse accepts. For "Legacy|New" two
        /// managers are returned; a part such as "legacy" is skipped because this parse is
        /// case-sensitive. The static instance list is replaced on every call and ends up holding
        /// exactly the returned managers.
        /// </summary>
        public static IList<object> GetBrokerExtensions(object robotProgram) // must match Robot.GetBrokerExtensions signature
        {
            s_paperManagerInstances = new List<PaperManager>();

            List<object> result = new List<object>();
            var mainPrograms = XmlHelper.Text(XmlHelper.Node(GuiEnvironment.GlobalSettings, "PAPER_TRADING_SERVICE"), "Legacy")
                        .Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var mainProgram in mainPrograms)
            {
                if (Enum.TryParse(mainProgram,out PaperTradingServices paperTradingService))
                {
                    result.Add(new PaperManager((IMainProgram)robotProgram, paperTradingService));
                }
            }
            foreach (var paperManager in result)
            {
                s_paperManagerInstances.Add((PaperManager)paperManager);
            }
            return result;
        }

        /// <summary>
        /// Subscribes to its own AccountsComplete here, so the first account information of each
        /// connection leads to order and position listings.
        /// </summary>
        public PaperManager(IMainProgram robotProgram, PaperTradingServices paperTradingService)
        {
            PaperTradingService = paperTradingService;
            _connectionMaster = robotProgram.ConnectionMaster;
            AccountsComplete += PaperManager_AccountsComplete;
        }

        /// <summary>
        /// Nothing is prepared here; all connection work happens in Connect.
        /// </summary>
        public void BrokerInit()
        {
        }

        /// <summary>
        /// Runs for Connect. _command must be set before SubscribeToUpdates sends anything, and the
        /// diagnostics are reset before the connect time is stamped so the positions timer starts
        /// fresh. Connected is raised before the listener request goes out.
        /// </summary>
        void InitializePaperTrading()
        {
            _command = PaperTradingService == PaperTradingServices.Legacy ? "paper_command" : "paper_trading_command";
            _connected = true;
            ResetPaperDiagnostics();
            _paperConnectedSince = DateTime.UtcNow;
            DebugTextLogger.Log(this, "paper connected");
            Connected?.Invoke(this);
            SubscribeToUpdates();
        }

        /// <summary>
        /// Handler for this manager's own AccountsComplete. AccountsUpdateResponse raises that
        /// event on every accounts_update, so the flag keeps later updates from requesting orders
        /// and positions again until Disconnect clears it.
        /// </summary>
        private void PaperManager_AccountsComplete(IBroker broker)
        {
            if (_requestedPositionsAfterAccounts)
                return;
            _requestedPositionsAfterAccounts = true;
            RequestOrders();
            RequestPositions();
        }

        // Remembers that a request has been sent, so that it can be reported if it is overdue.
        //
        // key identifies the reply expected (see the keys used in SubmitOrder / CancelOrder /
        // RequestOrders / RequestPositions). what says what it was, in plain words, for the log.
        private void ExpectPaperAnswer(String key, String what)
        {
            lock (_paperWaits)
            {
                // Overwrites any earlier wait with the same key, so sending the same local id
                // again restarts its clock, and clearing the overdue mark lets it be reported once
                // more.
                _paperWaits[key] = new PaperWait { Sent = DateTime.UtcNow, What = what };
                _paperOverdueSaid.Remove(key);
            }
        }

        // Called whenever any paper message arrives, to notice the replies to earlier requests.
        //   key identifies the reply being matched up - see the same keys used in ExpectPaperAnswer.
        private void PaperAnswerArrived(String key)
        {
            PaperWait wait;
            bool wasOverdue;
            lock (_paperWaits)
            {
                // A message whose key has nothing pending, because it was already answered or
                // never requested, returns here without a log line.
                if (!_paperWaits.TryGetValue(key, out wait))
                    return;
                _paperWaits.Remove(key);
                // HashSet.Remove returns true only when the key had been reported overdue, which
                // marks this answer as late.
                wasOverdue = _paperOverdueSaid.Remove(key);
            }
            // Example: a reply 25.3 seconds after sending, which a sweep had already reported
            // overdue at 20 seconds, logs "paper answered ... after 25.3 s - LATE, it had already
            // been reported missing".
            var took = (DateTime.UtcNow - wait.Sent).TotalSeconds;
            DebugTextLogger.Log(this, $"paper answered {wait.What} after {took:N1} s"
                + (wasOverdue ? " - LATE, it had already been reported missing" : ""));
        }

        // Called whenever a message arrives or a request is sent, to report any request that has
        // gone unanswered for too long, and to report positions that have not arrived at all after connecting.
        private void SweepPaperAnswers()
        {
            // Report lines are gathered under the lock and written to the log only after it is
            // released.
            var overdue = new List<String>();
            lock (_paperWaits)
            {
                foreach (var pair in _paperWaits)
                {
                    if (_paperOverdueSaid.Contains(pair.Key))
                        continue;
                    // With PaperAnswerWaitSeconds at 20, a request sent 21 s ago is logged on the
                    // next sweep and marked so later sweeps skip it. Sweeps only run when a
                    // message arrives or a timed request is sent, so a request can sit well past
                    // 20 s unreported while nothing else happens.
                    if ((DateTime.UtcNow - pair.Value.Sent).TotalSeconds >= PaperAnswerWaitSeconds)
                    {
                        _paperOverdueSaid.Add(pair.Key);
                        overdue.Add($"no answer to {pair.Value.What} after {(DateTime.UtcNow - pair.Value.Sent).TotalSeconds:N0} s"
                            + $" (server pings seen since connect: {_paperPings})");
                    }
                }
            }
            foreach (var s in overdue)
                DebugTextLogger.Log(this, $"paper {s}");

            // Reported once per connection: it needs a connect time, no positions message yet and
            // no earlier report. _paperConnectedSince is null after Disconnect, which turns this
            // check off.
            if (_connected && !_paperPositionsArrived && !_paperNoPositionsSaid && _paperConnectedSince.HasValue)
            {
                var since = (DateTime.UtcNow - _paperConnectedSince.Value).TotalSeconds;
                if (since >= PaperPositionsWaitSeconds)
                {
                    _paperNoPositionsSaid = true;
                    DebugTextLogger.Log(this, $"paper connected but NO positions after {since:N0} s"
                        + $" (accounts requested positions: {_requestedPositionsAfterAccounts},"
                        + $" server pings seen: {_paperPings})");
                }
            }
        }
        // Trimmed copy of a reply, for the log.
        private static String ShortBody(String body)
        {
            // Newlines become spaces so the body stays on one log line. A 1000-character body is
            // cut to its first 400 characters followed by "... [1000 chars]"; null or empty gives
            // an empty string.
            if (String.IsNullOrEmpty(body))
                return "";
            body = body.Replace("\r", " ").Replace("\n", " ");
            const int max = 400;
            if (body.Length > max)
                return body.Substring(0, max) + "... [" + body.Length + " chars]";
            return body;
        }

        /// <summary>
        /// Used on both connect and disconnect so counts, pending waits and once-only flags never
        /// carry over from one connection to the next. _paperConnectedSince is set separately by
        /// each caller.
        /// </summary>
        private void ResetPaperDiagnostics()
        {
            lock (_paperWaits)
            {
                _paperWaits.Clear();
                _paperOverdueSaid.Clear();
            }
            _paperPings = 0;
            _paperPositionsArrived = false;
            _paperNoPositionsSaid = false;
        }

        private void SubscribeToUpdates()
        {
            // Cancels the current listener callback first; the exchange below then installs the
            // new token, and if another caller put a token in between, that one is cancelled too,
            // leaving one live listener.
            CancelPreviousListenerCallback();
            Dictionary<String, byte[]> command = TalkWithServer.CreateMessage("command", _command, "subcommand", "paper_add_listener");
            TalkWithServer.CancelToken localToken = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken wasCurrentToken = Interlocked.Exchange(ref _listenerCancelToken, localToken);
            if (null != wasCurrentToken)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken);
            // Every message pushed to this listener comes back through PaperMessageReceived tied
            // to this token.
            _connectionMaster.SendManager.SendMessage(command, PaperMessageReceived, true, null, localToken);
        }

        /// <summary>
        /// Cancels the listener callback before asking the server to remove the listener, so no
        /// message arriving after this point is handled. The remove request itself has no callback.
        /// </summary>
        private void UnsubscribePaperTrading()
        {
            CancelPreviousListenerCallback();

            Dictionary<String, byte[]> command = TalkWithServer.CreateMessage("command", _command, "subcommand", "paper_remove_listener");
            _connectionMaster.SendManager.SendMessage(command, null, false, null, null);
        }

        /// <summary>
        /// Single entry point for every reply and pushed message. A null body is treated as the
        /// listener having been dropped: while still connected it is opened again, and after
        /// Disconnect it stays closed. Otherwise the type property of the XML root picks the
        /// handler.
        /// </summary>
        private void PaperMessageReceived(byte[] body, object clientId)
        {
            if (null == body)
            {
                if (_connected)
                    SubscribeToUpdates();
                return;
            }

            var bodyText = Encoding.UTF8.GetString(body);
            var message = XmlHelper.Node(XmlHelper.Get(body));
            String messageType = XmlHelper.Property(message, "type", "");

            // Sweeping on each message means overdue requests are noticed as long as anything,
            // even a ping, keeps arriving.
            SweepPaperAnswers();

            if (messageType == "paper_ping")
            {
                // Pings are only counted and never dispatched; the count appears in overdue
                // reports, and the first one is logged to show the connection is live.
                _paperPings++;
                if (1 == _paperPings)
                    DebugTextLogger.Log(this, "paper first server ping received - the connection is live");
                return;
            }

            if (messageType == "order_status")
            {
                DebugTextLogger.Log(this, $"paper order_status: {ShortBody(bodyText)}");
                OrderStatusResponse(body);
            }
            else if (messageType == "orders")
            {
                DebugTextLogger.Log(this, $"paper orders response, count={XmlHelper.Property(message, "count", 0)}: {ShortBody(bodyText)}");
                // The "orders" wait is cleared before parsing, so a listing that fails to parse
                // still counts as answered.
                PaperAnswerArrived("orders");
                OrdersResponse(body);
            }
            else if (messageType == "position")
            {
                // A single-position message goes through the same parser but never raises
                // PositionsEnd; it also clears a pending positions request.
                PositionsResponse(body, false);
            }
            else if (messageType == "positions")
            {
                DebugTextLogger.Log(this, $"PaperMessageReceived, positions");
                // includes_all marks the last part of a listing and makes PositionsResponse raise
                // PositionsEnd after its entries.
                bool includesAll = XmlHelper.Property(message, "includes_all", false);
                PositionsResponse(body, includesAll);
            }
            else if (messageType == "execution_report")
            {
                DebugTextLogger.Log(this, $"PaperMessageReceived, execution_report");
                // Same flag for executions: when set, ExecutionsEnd is raised after the fills in
                // this message.
                bool includesAll = XmlHelper.Property(message, "includes_all", false);
                ExecutionsReportResponse(body, includesAll);
            }
            else if (messageType == "remove_account")
            {
                RemoveAccountResponse(body);
            }
            else if (messageType == "accounts_update")
            {
                AccountsUpdateResponse(body);
            }
            else if (messageType == "account_update")
            {
                AccountUpdateResponse(body);
            }
            else if (messageType == "next_order_id")
            {
                NextOrderIdResponse(body);
            }
            else if (messageType == "quote")
            {
                QuoteResponse(body);
            }
            else if (messageType == "unauthorized")
            {
                UnauthorizedResponse(body);
            }
            else
            {
                // Any other type is only logged, with a trimmed copy of its body.
                DebugTextLogger.Log(this, $"paper UNHANDLED response type={messageType}: {ShortBody(bodyText)}");
            }
        }

		    /// <summary>
		    /// Disconnects first so no further paper traffic is handled, then shows the server's
		    /// message through BeginInvokeIfRequired. With no url it is a plain OK box; with one,
		    /// choosing Yes opens the url only if it parses as an absolute http or https address.
		    /// </summary>
		    private void UnauthorizedResponse(byte[] body)
		    {
			    try
			    {
				    Disconnect();
				    var bodyText = Encoding.UTF8.GetString(body);
				    var node = XmlHelper.Node(XmlHelper.Get(body));
					// A fixed text stands in when the message carries no auth_message.
					var message = XmlHelper.Property(node, "auth_message", "Not authorized to use Simulated Trading");
					var url = XmlHelper.Property(node, "url", "");
				    RobotUtils.Current?.BeginInvokeIfRequired(() =>
													{
														if (url == "")
														{
															MessageBox.Show(message, "Simulated Trading Not Connected", MessageBoxButtons.OK);
														}
														else
														{
															if (MessageBox.Show(message, "Simulated Trading Not Connected", MessageBoxButtons.YesNo) == DialogResult.Yes
																&& Uri.TryCreate(url, UriKind.Absolute, out var uri)
																&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
															{
																System.Diagnostics.Process.Start(url);
															}
														}
													});
			    }
			    catch (Exception e)
			    {
				    DebugTextLogger.Log(this, $"UnauthorizedResponse, Exception: {e.InnerException}");
			    }
		    }

		    /// <summary>
		    /// Reads count, then symbol1, last1, symbol2, last2 and so on. For count=2 it raises
		    /// PriceTick twice, each as a Last price for an STK instrument; a missing last field
		    /// gives a price of 0. Nothing is raised when no robot is running.
		    /// </summary>
		    private void QuoteResponse(byte[] body)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var node = XmlHelper.Node(XmlHelper.Get(body));
                String messageType = XmlHelper.Property(node, "type", "");
                var count = XmlHelper.Property(node, "count", 0);

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;

                for (var n = 1; n <= count; n++)
                {
                    var symbol = (string)XmlHelper.Property(node, $"symbol{n}", (String)null);
                    var price = (decimal)XmlHelper.Property(node, $"last{n}", (double)0);
                    
                    PriceTick?.Invoke(price, PriceType.Last, symbol, "STK");
                }
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"QuoteResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Replaces the local counter with the server's next_order_id; a message without the field
        /// sets it to 0. Orders built afterwards take ids from this value upward.
        /// </summary>
        private void NextOrderIdResponse(byte[] body)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var nextOrderId = XmlHelper.Property(XmlHelper.Node(XmlHelper.Get(body)), "next_order_id", 0);
                _nextOrderId = nextOrderId;
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"NextOrderIdResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Removes the account from the robot only when account_id is at least 1 and success is 1;
        /// any other reply is ignored.
        /// </summary>
        private void RemoveAccountResponse(byte[] body)
        {
            if (null == body)
                return;

            XmlElement message = XmlHelper.Node(XmlHelper.Get(body));

            int userAccountId = XmlHelper.Property(message, "account_id", -1);
            bool success = XmlHelper.Property(message, "success", 0) == 1;

            if (userAccountId < 1 || !success)
                return;

            RobotUtils.Current?.RemoveAccount(this, userAccountId);
        }

        /// <summary>
        /// Handles a numbered list of accounts: count (default 1), then name1, buying_power1 and so
        /// on. Each entry is matched to an existing robot account by name or created new, filled
        /// in, and announced with AccountReceived plus six AccountUpdated calls, one per value.
        /// AccountsComplete follows the whole list, and its first raise per connection starts the
        /// order and position requests.
        /// </summary>
        private void AccountsUpdateResponse(byte[] body)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var node = XmlHelper.Node(XmlHelper.Get(body));
                var count = XmlHelper.Property(node, "count", 1);

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;
                
                for (var n = 1; n <= count; n++)
                {
                    // A missing name falls back to "Simulated Trading", and one reserved server
                    // name is swapped for the name shown to the user before the lookup.
                    var name = (string)XmlHelper.Property(node, $"name{n}", (String)"Simulated Trading");
                    if (name == "Simulated Trading Default")
                    {
                        name = "TI Paper Trading";
                    }
                    var account = robot.GetAccount(this, name) ?? new Account();
                    account.BuyingPower = XmlHelper.Property(node, $"buying_power{n}", (double)0);
                    account.BuyingPowerInUse = XmlHelper.Property(node, $"buying_power_in_use{n}", (double)0);
                    account.AvailableFunds = XmlHelper.Property(node, $"available_funds{n}", (double)0);
                    account.UnrealizedProfit = XmlHelper.Property(node, $"open_profit{n}", (double)0);
                    account.RealizedProfit = XmlHelper.Property(node, $"closed_profit{n}", (double)0);
                    // A missing user_account_id keeps the id the account already had, so a reused
                    // account keeps its id.
                    account.UserAccountId = XmlHelper.Property(node, $"user_account_id{n}", account.UserAccountId);
                    account.Name = name;
                    account.Broker = this;
                    account.AccountValue = XmlHelper.Property(node, $"value{n}", (double)0);
                    // Every paper account allows fractional shares: a minimum of 0.10 shares with
                    // two decimal places.
                    account.FractionalTrading = new FractionalTrading { Enabled = true, MinimumShares = 0.10m, Decimals = 2};
                    // Only the first account of the connection becomes _account; later entries in
                    // this list or in later lists leave it unchanged.
                    if (null == _account)
                    {
                        _account = account;
                    }

                    AccountReceived?.Invoke(this, account);
                    if (AccountUpdated != null)
                    {
                        AccountUpdated.Invoke(this, account, AccountUpdateType.AccountValue, account.AccountValue);
                        AccountUpdated.Invoke(this, account, AccountUpdateType.ClosedProfit, account.RealizedProfit);
                        AccountUpdated.Invoke(this, account, AccountUpdateType.OpenProfit, account.UnrealizedProfit);
                        AccountUpdated.Invoke(this, account, AccountUpdateType.BuyingPower, account.BuyingPower);
                        AccountUpdated.Invoke(this, account, AccountUpdateType.BuyingPowerInUse, account.BuyingPowerInUse);
                        AccountUpdated.Invoke(this, account, AccountUpdateType.AvailableFunds, account.AvailableFunds);
                    }
                }
                AccountsComplete?.Invoke(this);
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"AccountsUpdateResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Same fields as AccountsUpdateResponse but unnumbered, for a single account. The account
        /// is looked up by name alone and always becomes _account. When _account was null this
        /// counts as the first account, so AccountReceived and AccountsComplete are raised before
        /// the six AccountUpdated calls.
        /// </summary>
        private void AccountUpdateResponse(byte[] body)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var node = XmlHelper.Node(XmlHelper.Get(body));
                var messageType = XmlHelper.Property(node, "type", "");

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;              
                var name = (string)XmlHelper.Property(node, "name", (String)"Simulated Trading");
                if (name == "Simulated Trading Default")
                {
                    name = "TI Paper Trading";
                }
                var account = robot.GetAccount(name) ?? new Account();
                account.BuyingPower = XmlHelper.Property(node, $"buying_power", (double)0);
                account.BuyingPowerInUse = XmlHelper.Property(node, "buying_power_in_use", (double)0);
                account.AvailableFunds = XmlHelper.Property(node, "available_funds", (double)0);
                account.UnrealizedProfit = XmlHelper.Property(node, "open_profit", (double)0);
                account.RealizedProfit = XmlHelper.Property(node, "closed_profit", (double)0);
                int created = XmlHelper.Property(node, $"created", 0);
                // created and updated fall back to ServerFormats.Now when the field is absent or
                // zero.
                DateTime? createdDt = ServerFormats.Now;
                if (created > 0)
                    createdDt = ServerFormats.FromTimeT(created).Value;

                int userAccountId = XmlHelper.Property(node, $"id", 0);
                account.Name = name;
                account.Broker = this;

                int updated = XmlHelper.Property(node, $"updated", 0);
                DateTime? updatedDt = ServerFormats.Now;
                if (updated > 0)
                    updatedDt = ServerFormats.FromTimeT(updated).Value;

                int userId = XmlHelper.Property(node, "user_id", 0);
                account.AccountValue = XmlHelper.Property(node, "value", (double)0);

                // Checked before the assignment, since afterwards _account is never null.
                var first = null == _account;
                _account = account;
                if (first)
                {
                    AccountReceived?.Invoke(this, _account);
                    AccountsComplete?.Invoke(this);
                }

                if (AccountUpdated != null)
                {
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.AccountValue, account.AccountValue);
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.ClosedProfit, account.RealizedProfit);
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.OpenProfit, account.UnrealizedProfit);
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.BuyingPower, account.BuyingPower);
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.BuyingPowerInUse, account.BuyingPowerInUse);
                    AccountUpdated.Invoke(this, _account, AccountUpdateType.AvailableFunds, account.AvailableFunds);
                }
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"AccountUpdateResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Parses a numbered list of fills (id, symbol, shares, is_long, order_id, account_id,
        /// fill_price, commissions, closed_profit, entry_method, fill_time). Each fill is raised
        /// through ExecutionReported together with its matching local order when one applies, and
        /// includes_all then raises ExecutionsEnd.
        /// </summary>
        private void ExecutionsReportResponse(byte[] body, bool includesAll)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var node = XmlHelper.Node(XmlHelper.Get(body));
                String messageType = XmlHelper.Property(node, "type", "");
                var count = XmlHelper.Property(node, "count", 0);

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;

                for (var n = 1; n <= count; n++)
                {
                    var execution = new TradeExecution
                    {
                        ExecId = (string)XmlHelper.Property(node, $"id{n}", (string)null),
                        Symbol = (string)XmlHelper.Property(node, $"symbol{n}", (string)null),
                        Instrument = new Instrument((String)XmlHelper.Property(node, $"symbol{n}", ""), "STK"),
                        Shares = XmlHelper.Property(node, $"shares{n}", 0m),
                        IsBuy = (int)XmlHelper.Property(node, $"is_long{n}", 0) == 1,
                        OrderId = (string)XmlHelper.Property(node, $"order_id{n}", ""),
                    };
                    var accountId = (int)XmlHelper.Property(node, $"account_id{n}", 0);
                    execution.Price = XmlHelper.Property(node, $"fill_price{n}", (double)0);
                    execution.Broker = this;
                    execution.Account = robot.GetAccount(this, accountId);
                    execution.Commission = XmlHelper.Property(node, $"commissions{n}", (double)0);

                    var closedProfit = (String)XmlHelper.Property(node, $"closed_profit{n}", "");
                    // closed_profit is read as text and applied only when it parses as a number,
                    // so an empty or non-numeric value leaves RealizedPnl untouched.
                    if (!string.IsNullOrWhiteSpace(closedProfit) && Double.TryParse(closedProfit, out var closedProfitDouble))
                    {
                        execution.RealizedPnl = closedProfitDouble;
                    }
                    execution.EntryMethod = EntryMethodDisplay((String)XmlHelper.Property(node, $"entry_method{n}", ""));
                    var fillTime = XmlHelper.Property(node, $"fill_time{n}", 0);
                    if (fillTime > 0)
                        execution.FillTime = ServerFormats.FromTimeT(fillTime).Value;
                    // Matches the fill to known orders by OrderId.
                    var tradeOrders = _orders.Where(x => x.OrderId == execution.OrderId).ToList();
                    TradeOrder tradeOrder = null;
                    // The position moves only when the fill belongs to a known order and has not
                    // been seen before, so a repeated report or a fill for an order this manager
                    // never saw leaves positions alone. Example: a new buy fill of 100 shares on a
                    // 200-share position gives 300.
                    if (tradeOrders.Any() && !_executions.Contains(execution))
                    {
                        // Order is part of trade record
                        tradeOrder = tradeOrders.First();

                        // Find the position and adjust it
                        var position = GetPosition(execution.Symbol, execution.Account);
                        AdjustPosition(position, execution);
                        // After the share change, the position is taken off the robot's
                        // pending-actions list and handed to RobotUtils.AdjustExitOrders with the
                        // fill, its order and a snapshot of all known orders.
                        robot.RemovePositionFromPendingActionsList(position);

                        // Adjust exit order quantities
                        RobotUtils.AdjustExitOrders(position, execution, tradeOrder, _orders.ToList());
                    }

                    // When the server sent no entry method, the one stored on the matched order is
                    // used instead.
                    if (tradeOrder != null &&
                        string.IsNullOrEmpty(execution.EntryMethod) && !string.IsNullOrEmpty(tradeOrder.EntryMethod))
                    {
                        execution.EntryMethod = EntryMethodDisplay(tradeOrder.EntryMethod);
                    }

                    // Recorded only after the position step, so the Contains check above sees
                    // earlier fills only.
                    if (!_executions.Contains(execution))
                    {
                        _executions.Add(execution);
                    }
                    DebugTextLogger.Log(this, $"ExecutionsReportResponse, Execution: {execution.Symbol}, {execution.Account}, {execution.ExecId}, {execution.Shares}, {execution.IsBuy}, {execution.OrderId}, {execution.EntryMethod}");

                    // Raised for every fill, repeats and unmatched ones included; tradeOrder is
                    // null when no known order matched or the fill had been seen before.
                    ExecutionReported?.Invoke(this, execution, tradeOrder);
                }
                if (includesAll)
                {
                    ExecutionsEnd?.Invoke(this);
                }
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"ExecutionsReportResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Buys add and sells subtract: 200 shares and a sell fill of 250 leave -50.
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

        /// <summary>
        /// Parses a numbered list of positions. The arrival flag and the "positions" answer are
        /// recorded first, so even a message that fails to parse or arrives with no robot counts as
        /// positions received. Each entry updates the robot's existing position for the symbol and
        /// account, or a new one, and raises PositionUpdated; sendPositionsEnd then raises
        /// PositionsEnd.
        /// </summary>
        private void PositionsResponse(byte[] body, bool sendPositionsEnd)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                _paperPositionsArrived = true;
                PaperAnswerArrived("positions");
                var message = XmlHelper.Node(XmlHelper.Get(body));
                String messageType = XmlHelper.Property(message, "type", "");
                var count = XmlHelper.Property(message, "count", 0);

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;

                for (var n = 1; n <= count; n++)
                {
                    var symbol = (string)XmlHelper.Property(message, $"symbol{n}", "");
                    var accountId = (int)XmlHelper.Property(message, $"account_id{n}", 0);
                    var account = robot.GetAccount(this, accountId);
                    var position = new Position();
                    var pos = GetPosition(symbol, account);
                    if (pos != null)
                        position = pos;
                    position.Broker = this;
                    position.Instrument = robot.GetInstrument(symbol, "STK");
                    position.Account = account;                   
                    // avg_open_price falls back to -1 when absent, while the other amounts fall
                    // back to 0.
                    position.AverageCost = (decimal)XmlHelper.Property(message, $"avg_open_price{n}", (double)-1);
                    position.Shares = XmlHelper.Property(message, $"shares{n}", 0m);
                    position.SharesBought = XmlHelper.Property(message, $"bought_shares{n}", 0m);
                    position.SharesSold = XmlHelper.Property(message, $"sold_shares{n}", 0m);
                    position.UnrealizedProfit = (decimal)XmlHelper.Property(message, $"open_profit{n}", (double)0);
                    position.RealizedProfit = (decimal)XmlHelper.Property(message, $"closed_profit{n}", (double)0);
                    position.PreviousDayUnrealizedProfit = (decimal)XmlHelper.Property(message, $"previous_day_profit{n}", (double)0);
                    position.TodayRealizedProfit = (decimal)XmlHelper.Property(message, $"today_realized_profit{n}", (double)0);
                    // The last price is applied through InvokeIfRequired and only when the
                    // instrument has none yet, so it seeds a price without overwriting an existing
                    // one.
                    robot.InvokeIfRequired(() =>
                    {
                        var last = (decimal)XmlHelper.Property(message, $"last{n}", (double)0);
                        if (position.Instrument.Last == 0 && last != 0)
                            position.Instrument.Last = last;
                    });

                    // Strategy and row data come from the newest known order for the same symbol
                    // and account, and are filled in only when the position lacks them.
                    if (null == position.Strategy)
                        position.Strategy = GetStrategyIfPossible(position.Instrument, account);
                    if (null == position.RowData)
                        position.RowData = GetAlertRowData(position.Instrument, account);

                    // created is applied only when positive, so a position keeps its earlier
                    // Created time when the field is missing.
                    long createdLong = XmlHelper.Property(message, $"created{n}", 0);
                    DateTime? createdDateTime;
                    createdDateTime = default(DateTime?);
                    if (createdLong > 0)
                        createdDateTime = ServerFormats.FromTimeT(createdLong);
                    if (createdDateTime.HasValue)
                        position.Created = createdDateTime.Value;
                    position.MarketValue = (decimal)XmlHelper.Property(message, $"market_value{n}", (double)0);
                    position.EntryMethod = EntryMethodDisplay((String)XmlHelper.Property(message, $"entry_method{n}", ""));
                    PositionUpdated?.Invoke(this, position);
                    DebugTextLogger.Log(this, $"PositionsResponse, Position: {position.Symbol}, {position.Account}, {position.TodayAvgPrice}");
                }
                if (sendPositionsEnd)
                {
                    PositionsEnd?.Invoke(this);
                }
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"PositionsResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Returns the RowData of the most recently created known order for this symbol and
        /// account, or null when there is none. Orders without an Instrument are skipped.
        /// </summary>
        private RowData GetAlertRowData(Instrument instrument, Account account)
        {
            RowData result = null;
            var entryOrders = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
            if (entryOrders.Any())
            {
                result = entryOrders.OrderByDescending(x => x.Created).First().RowData;
            }
            return result;
        }

        /// <summary>
        /// Same selection as GetAlertRowData, returning that order's TradingStrategy instead.
        /// </summary>
        private TradingStrategy GetStrategyIfPossible(Instrument instrument, Account account)
        {
            TradingStrategy result = null;
            var entryOrders = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
            if (entryOrders.Any())
            {
                result = entryOrders.OrderByDescending(x => x.Created).First().TradingStrategy;
            }
            return result;
        }

        /// <summary>
        /// Never returns null: when no robot is running or it holds no STK position for this
        /// symbol, broker and account, a new empty Position is returned that the robot does not
        /// hold.
        /// </summary>
        private Position GetPosition(string symbol, Account account)
        {
            var robot = RobotUtils.Current;
            var position = new Position();
            var pos = robot?.GetPosition(symbol, this, account, "STK");
            if (pos != null)
                position = pos;
            return position;
        }

        /// <summary>
        /// Parses a numbered order listing. Each entry is matched to a known order by local_id or
        /// added to _orders as a new one, has its fields overwritten from the message, is attached
        /// to its position, and is raised through both OrderCreated and OrderUpdated whether or not
        /// it was already known.
        /// </summary>
        private void OrdersResponse(byte[] body)
        {
            try
            {
                var bodyText = Encoding.UTF8.GetString(body);
                var message = XmlHelper.Node(XmlHelper.Get(body));
                String messageType = XmlHelper.Property(message, "type", "");
                var count = XmlHelper.Property(message, "count", 0);

                var robot = RobotUtils.Current;
                if (null == robot)
                    return;

                for (var n = 1; n <= count; n++)
                {
                    var tradeOrder = new TradeOrder();
                    var reference_id = XmlHelper.Property(message, $"reference_id{n}", "");
                    var localId = XmlHelper.Property(message, $"local_id{n}", 0);
                    // Example: local_id5=42 updates the known order whose LocalOrderId is "42";
                    // with none, an empty order is stored first and filled in below.
                    var orders = _orders.Where(x => x.LocalOrderId == localId.ToString()).ToList();
                    if (orders.Any())
                    {
                        tradeOrder = orders.First();
                    }
                    else
                    {
                        _orders.Add(tradeOrder);
                    }

                    var accountId = (int)XmlHelper.Property(message, $"account_id{n}", 0);
                    var parentId = (int)XmlHelper.Property(message, $"parentId{n}", 0);
                    if (parentId > 0)
                    {
                        tradeOrder.ParentId = parentId.ToString();
                    }
                    tradeOrder.Account = robot.GetAccount(this, accountId); 
                    tradeOrder.FilledPrice = (decimal)XmlHelper.Property(message, $"fill_price{n}", (double)0);
                    var created = XmlHelper.Property(message, $"created{n}", 0);
                    if (created > 0)
                        tradeOrder.Created = ServerFormats.FromTimeT(created).Value;
                    var updated = XmlHelper.Property(message, $"fill_time{n}", 0);
                    if (updated > 0)
                        tradeOrder.Updated = ServerFormats.FromTimeT(updated).Value;
                    var startTime = XmlHelper.Property(message, $"good_after_time{n}", 0);
                    if (startTime > 0)
                        tradeOrder.GoodAfterTime = ServerFormats.FromTimeT(startTime);
                    var stopTime = XmlHelper.Property(message, $"good_till_time{n}", 0);
                    if (stopTime > 0)
                        tradeOrder.GoodUntilTime = ServerFormats.FromTimeT(stopTime);
                    tradeOrder.Buy = (int)XmlHelper.Property(message, $"is_long{n}", 0) == 1;
                    var limitPrice = (decimal)XmlHelper.Property(message, $"limit_price{n}", (double)0);
                    if (limitPrice > 0)
                        tradeOrder.LimitPrice = limitPrice;
                    var ocaGroupStr = (string)XmlHelper.Property(message, $"oca_group{n}", "");
                    if (ocaGroupStr != "")
                    {
                        tradeOrder.OcaGroup = GetOcaGroup(ocaGroupStr);
                    }
                    tradeOrder.TradeType = GetTradeType((string)XmlHelper.Property(message, $"order_type{n}", "unknown"));
                    tradeOrder.OrderReference = reference_id;
                    tradeOrder.LocalOrderId = localId.ToString();
                    tradeOrder.OrderId = tradeOrder.LocalOrderId;
                    tradeOrder.Status = GetTradeOrderStatus((string)XmlHelper.Property(message, $"status{n}", ""));
                    tradeOrder.OriginalShares = XmlHelper.Property(message, $"original_shares{n}", 0m);
                    tradeOrder.Shares = XmlHelper.Property(message, $"shares{n}", 0m);
                    // FilledShares equals Shares only for a filled status; every other status,
                    // partial fills included, gives 0.
                    if (tradeOrder.Status == TradeOrderStatus.Filled)
                    {
                        tradeOrder.FilledShares = tradeOrder.Shares;
                    }
                    else
                    {
                        tradeOrder.FilledShares = 0;
                    }
                    var stop = (decimal)XmlHelper.Property(message, $"stop_price{n}", (double)0);
                    if (stop > 0)
                        tradeOrder.StopPrice = stop;
                    var stopDistance = (decimal)XmlHelper.Property(message, $"stop_distance{n}", (double)0);
                    if (stopDistance > 0)
                        tradeOrder.TrailingStopDistance = stopDistance;
                    tradeOrder.Symbol = (string)XmlHelper.Property(message, $"symbol{n}", (string)null);
                    tradeOrder.ErrorReason = (String)XmlHelper.Property(message, $"error_reason{n}", "");
                    tradeOrder.ResultCode = (int)XmlHelper.Property(message, $"error_code{n}", 0);
                    tradeOrder.Instrument = new Instrument(tradeOrder.Symbol, "STK");
                    tradeOrder.Position = GetPosition(tradeOrder.Symbol, tradeOrder.Account);
                    RobotUtils.AttachOrderToPosition(tradeOrder.Position, tradeOrder);
                    tradeOrder.ParentId = XmlHelper.Property(message, $"parent_id{n}", (string)null);
                    // GetPosition never returns null, so an order counts as an entry order when it
                    // has no parent id and its position holds zero shares; anything else is
                    // treated as an exit.
                    if (tradeOrder.Position != null && string.IsNullOrEmpty(tradeOrder.ParentId) && (tradeOrder.Position == null || tradeOrder.Position.Shares == 0))
                    {
                        tradeOrder.IsEntryOrder = true;
                    }
                    else
                    {
                        tradeOrder.IsEntryOrder = false;
                    }
                    tradeOrder.EntryMethod = EntryMethodDisplay((String)XmlHelper.Property(message, $"entry_method{n}", ""));
                    tradeOrder.Broker = this;
                    OrderCreated?.Invoke(this, tradeOrder);
                    OrderUpdated?.Invoke(this, tradeOrder);
                    DebugTextLogger.Log(this, $"OrdersResponse, Order: {tradeOrder.Symbol}, {tradeOrder.FilledPrice}");
                }
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"OrdersResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Returns the group already known under this name, or creates, stores and announces one
        /// through OcaGroupReceived on first sight. An empty name returns null.
        /// </summary>
        private OcaGroup GetOcaGroup(string name)
        {
            if (name == "")
                return null;

            var groups = _ocaGroups.Where(x => x.Name == name).ToList();
            if (groups.Any())
            {
                return groups.First();
            }
            else
            {
                var result = new OcaGroup(name);
                _ocaGroups.Add(result);
                OcaGroupReceived?.Invoke(this, result);
                return result;
            }
        }

        /// <summary>
        /// Applies one unnumbered order_status reply. The order is found by LocalOrderId or added
        /// new, overwritten from the message, attached to its position, and raised through
        /// OrderUpdated only; OrderCreated is not raised here even for an order met for the first
        /// time.
        /// </summary>
        private void OrderStatusResponse(byte[] body)
        {
            try
            {
                var robot = RobotUtils.Current;
                if (null == robot)
                    return;
                var tradeOrder = new TradeOrder();
                var message = XmlHelper.Node(XmlHelper.Get(body));
                var messageText = message.OuterXml;
			    var localId = XmlHelper.Property(message, $"local_id", 0);
			    // Both keys are cleared because a submit and a cancel are answered with the same
			    // reply type; a key with nothing pending is ignored.
			    PaperAnswerArrived("order:" + localId);
			    PaperAnswerArrived("cancel:" + localId);
                var orders = _orders.Where(x => x.LocalOrderId == localId.ToString()).ToList();
                if (orders.Any())
                {
                    tradeOrder = orders.First();
                }
                else
                {
                    _orders.Add(tradeOrder);
                }

                var accountId = (int)XmlHelper.Property(message, $"account_id", 0);
                tradeOrder.Account = robot.GetAccount(this, accountId);
                tradeOrder.FilledPrice = (decimal)XmlHelper.Property(message, $"fill_price", (double)0);
                var updated = XmlHelper.Property(message, $"fill_time", 0);
                if (updated > 0)
                    tradeOrder.Updated = ServerFormats.FromTimeT(updated).Value;
                var startTime = XmlHelper.Property(message, $"good_after_time", 0);
                if (startTime > 0)
                    tradeOrder.GoodAfterTime = ServerFormats.FromTimeT(startTime);
                var stopTime = XmlHelper.Property(message, $"good_till_time", 0);
                if (stopTime > 0)
                    tradeOrder.GoodUntilTime = ServerFormats.FromTimeT(stopTime);
                tradeOrder.LocalOrderId = localId.ToString();
                tradeOrder.ParentId = XmlHelper.Property(message, $"parent_id", 0).ToString();
                tradeOrder.OrderId = tradeOrder.LocalOrderId;
                tradeOrder.Buy = (int)XmlHelper.Property(message, $"is_long", 0) == 1;
                var limitPrice = (double)XmlHelper.Property(message, $"limit_price", (double)0);
                if (limitPrice > 0)
                    tradeOrder.LimitPrice = (decimal)limitPrice;
                var ocaGroupStr = (string)XmlHelper.Property(message, $"oca_group", "");
                if (ocaGroupStr != "")
                {
                    tradeOrder.OcaGroup = GetOcaGroup(ocaGroupStr);
                }
                // order_type goes through GetTradeType, so the lowercase names SubmitOrder sends
                // map back, e.g. "stoplimit" to StopLimit.
                tradeOrder.TradeType = GetTradeType((string)XmlHelper.Property(message, $"order_type", "unknown"));
                tradeOrder.ErrorReason = (String)XmlHelper.Property(message, $"error_reason", "");
                tradeOrder.ResultCode = (int)XmlHelper.Property(message, $"error_code", 0);
                tradeOrder.OrderReference = (string)XmlHelper.Property(message, $"reference_id", "");
                tradeOrder.Status = GetTradeOrderStatus((string)XmlHelper.Property(message, $"status", ""));
                tradeOrder.OriginalShares = XmlHelper.Property(message, $"original_shares", 0m);
                tradeOrder.Shares = XmlHelper.Property(message, $"shares", 0m);
                if (tradeOrder.Status == TradeOrderStatus.Filled)
                {
                    tradeOrder.FilledShares = tradeOrder.Shares;
                }
                else
                {
                    tradeOrder.FilledShares = 0;
                }
                var stop = (double)XmlHelper.Property(message, $"stop_price", 0.0);
                if (stop > 0)
                    tradeOrder.StopPrice = (decimal)stop;
                tradeOrder.Symbol = (string)XmlHelper.Property(message, $"symbol", (string)null);
                tradeOrder.EntryMethod = EntryMethodDisplay((String)XmlHelper.Property(message, $"entry_method", ""));
                tradeOrder.Instrument = new Instrument(tradeOrder.Symbol, "STK");
                tradeOrder.Position = GetPosition(tradeOrder.Symbol, tradeOrder.Account);
                RobotUtils.AttachOrderToPosition(tradeOrder.Position, tradeOrder);
                tradeOrder.Broker = this;
                tradeOrder.ParentId = XmlHelper.Property(message, $"parent_id", (string)null);
                OrderUpdated?.Invoke(this, tradeOrder);
                DebugTextLogger.Log(this, $"OrderStatusResponse, Order: {tradeOrder.Symbol}, {tradeOrder.FilledPrice}");
            }
            catch (Exception e)
            {
                DebugTextLogger.Log(this, $"OrderStatusResponse, Exception: {e.InnerException}");
            }
        }

        /// <summary>
        /// Takes the token out atomically and cancels it, so only one caller ever cancels a given
        /// token and the field is left null.
        /// </summary>
        private void CancelPreviousListenerCallback()
        {
            TalkWithServer.CancelToken wasCurrentToken = Interlocked.Exchange(ref _listenerCancelToken, null);
            if (null != wasCurrentToken)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken);
        }

        /// <summary>
        /// Sends paper_cancel_order with the order's OrderId and its account's UserAccountId, so
        /// order.Account must be set. When not connected only a log line is written, and a null
        /// order is ignored. An order_status whose local_id equals this OrderId clears the
        /// "cancel:" wait.
        /// </summary>
        public void CancelOrder(TradeOrder order, TradeOrderSource source = TradeOrderSource.SOURCE_UNKNOWN)
        {
            if (!IsConnected())
            {
                DebugTextLogger.Log(this, $"paper NOT SENDING cancel for order {order?.OrderId} {order?.Symbol} - simulated trading is not connected");
                return;
            }

            if (null != order)
            {
                Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command, 
                    "subcommand", "paper_cancel_order",
                    "id", order.OrderId,
                    "account_id", order.Account.UserAccountId);
                TalkWithServer.CancelToken localToken = new TalkWithServer.CancelToken();

                SweepPaperAnswers();
                ExpectPaperAnswer("cancel:" + order.OrderId, $"cancel of order {order.OrderId} {order.Symbol}");
                DebugTextLogger.Log(this, $"paper sending cancel for order {order.OrderId} {order.Symbol} [{source}]");
                _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, localToken);
            }            
        }

        /// <summary>
        /// Maps the status text through GetTradeOrderStatus and raises OrderUpdated; nothing is
        /// sent to the server.
        /// </summary>
        public void UpdateOrderStatus(TradeOrder tradeOrder, string status)
        {
            tradeOrder.Status = GetTradeOrderStatus(status);
            OrderUpdated?.Invoke(this, tradeOrder);
        }

        /// <summary>
        /// Matching ignores case: "Filled", "FILLED" and "filled" all give Filled. "rejected" and
        /// "inactive" both count as Failed, and any other text, empty included, gives Unknown.
        /// </summary>
        private TradeOrderStatus GetTradeOrderStatus(string status)
        {
            switch (status.ToLower())
            {
                case "cancelled":
                    return TradeOrderStatus.Cancelled;
                case "pilled":
                    return TradeOrderStatus.Filled;
                case "partiallyfilled":
                    return TradeOrderStatus.PartiallyFilled;
                case "submitted":
                    return TradeOrderStatus.Submitted;
                case "presubmitted":
                    return TradeOrderStatus.PreSubmitted;
                case "rejected":
                case "inactive":
                    return TradeOrderStatus.Failed;
                case "filled":
                    return TradeOrderStatus.Filled;
                case "held":
                    return TradeOrderStatus.Held;
                default:
                    return TradeOrderStatus.Unknown;
            }
        }
        /// <summary>
        /// Case-sensitive, matching the lowercased enum names SubmitOrder sends:
        /// TradeType.TrailingStop goes out as "trailingstop" and comes back here as TrailingStop.
        /// Any other text gives Unknown.
        /// </summary>
        private TradeType GetTradeType(string tradeType)
        {
            switch (tradeType)
            {
                case "market":
                    return TradeType.Market;
                case "limit":
                    return TradeType.Limit;
                case "stop":
                    return TradeType.Stop;
                case "stoplimit":
                    return TradeType.StopLimit;
                case "trailingstop":
                    return TradeType.TrailingStop;
                default:
                    return TradeType.Unknown;
            }
        }
        public void ChangeDebugStatus(bool enabled)
        {
        }

        /// <summary>
        /// Always returns true at once; the listener request is sent but its result is not awaited.
        /// </summary>
        public bool Connect()
        {
            InitializePaperTrading();
            return true;
        }

        /// <summary>
        /// The listener is removed and each pending callback cancelled before state is cleared, so
        /// late replies to this connection are not handled. Orders and executions are emptied, the
        /// account and request guard reset, Disconnected raised, and this manager's market data
        /// source dropped when the client exists. Always returns true.
        /// </summary>
        public bool Disconnect()
        {
            UnsubscribePaperTrading();
            CancelPreviousListenerCallback();

            TalkWithServer.CancelToken ordersToken = Interlocked.Exchange(ref _ordersCancelToken, null);
            if (null != ordersToken)
                _connectionMaster.SendManager.CancelMessage(ordersToken);
            TalkWithServer.CancelToken positionsToken = Interlocked.Exchange(ref _positionsCancelToken, null);
            if (null != positionsToken)
                _connectionMaster.SendManager.CancelMessage(positionsToken);

            _connected = false;
            _paperConnectedSince = null;
            ResetPaperDiagnostics();
            DebugTextLogger.Log(this, "paper disconnected");
            _account = null;
            _requestedPositionsAfterAccounts = false;

            _orders.Clear();
            _executions.Clear();
            Disconnected?.Invoke(this);
            if (MarketDataClient.Created)
            {
                MarketDataClient.Instance.UnsubscribeSource(Name());
            }
            return true;
        }

        public void InstrumentUpdate(Instrument instrument)
        {
        }

        public string InternalCode()
        {
            return INTERNAL_CODE;
        }

        /// <summary>
        /// True from Connect until Disconnect; it reflects local state only, not whether the server
        /// answers.
        /// </summary>
        public bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// Applies a change to the known order with the same OrderId, then cancels it when the new
        /// share count is 0 or resubmits it under its own local id otherwise. When not connected or
        /// the id is unknown, nothing happens.
        /// </summary>
        public void ModifyOrder(TradeOrder updatedOrder)
        {
            if (!IsConnected())
            {
                return;
            }

            var ol = _orders.Where(x => x.OrderId == updatedOrder.OrderId).ToList();
            if (!ol.Any())
            {
                return;
            }
            var order = ol.First();

            var shares = updatedOrder.Shares;

            UpdateOrder(order, updatedOrder);
            if (updatedOrder.Shares == 0)
            {
                // canceling
                SendMessage($"[Paper-ModifyOrder] Canceling order for {order.Symbol} with orderid {order.OrderId}, prior shares={shares}, new shares={order.Shares}", "IBClient");
                CancelOrder(order);
            }
            else
            {
                // change quantity on the submitted order
                SendMessage($"[Paper-ModifyOrder] Modifying order for {order.Instrument.Symbol} with orderid {order.LocalOrderId}", "IBClient");
                SubmitOrder(order);
            }
        }

        /// <summary>
        /// Copies at most one price or time field, picked by the order's type: LimitPrice for
        /// limits, StopPrice for stops, TrailingStopDistance for trailing stops, otherwise
        /// GoodAfterTime. A limit order whose update carries no LimitPrice falls through to the
        /// GoodAfterTime branch. Shares are always copied.
        /// </summary>
        private void UpdateOrder(TradeOrder order, TradeOrder updatedOrder)
        {
            if (order.TradeType == TradeType.Limit && updatedOrder.LimitPrice.HasValue)
            {
                order.LimitPrice = updatedOrder.LimitPrice.Value;
            }
            else if (order.TradeType == TradeType.Stop && updatedOrder.StopPrice.HasValue)
            {
                order.StopPrice = updatedOrder.StopPrice.Value;
            }
            else if (order.TradeType == TradeType.TrailingStop && updatedOrder.TrailingStopDistance.HasValue)
            {
                order.TrailingStopDistance = updatedOrder.TrailingStopDistance.Value;
            }
            else if (updatedOrder.GoodAfterTime.HasValue)
            {
                order.GoodAfterTime = updatedOrder.GoodAfterTime;
            }
            order.Shares = updatedOrder.Shares;
        }

        /// <summary>
        /// Passes text to MessageSent as an ordinary message; the final false separates it from
        /// RecordUseCase entries.
        /// </summary>
        private void SendMessage(string message, string source="IBClient")
        {
            MessageSent?.Invoke(this, message, source, false);
        }

        /// <summary>
        /// Same event with the final flag true and an empty source, carrying the prefixed use-case
        /// record.
        /// </summary>
        private void RecordUseCase(string message)
        {
            MessageSent?.Invoke(this, $"{_loggingPrefix}.{message}", "", true);
        }

        /// <summary>
        /// Also the source name Disconnect passes to the market data client when unsubscribing.
        /// </summary>
        public string Name()
        {
            if (PaperTradingService == PaperTradingServices.Legacy)
            {
                return "CyleNia Paper Trading";
            }
            else
            {
                return "CyleNia Paper Trading - New";
            }
        }

        public bool ProvidesPositionPL()
        {
            return false;
        }

        /// <summary>
        /// Positions carry previous_day_profit from the server, which PositionsResponse stores in
        /// PreviousDayUnrealizedProfit.
        /// </summary>
        public bool ProvidesPreviousDayUnrealizedProfit()
        {
            return true;
        }

        /// <summary>
        /// Only disconnects; a later Connect opens the connection again.
        /// </summary>
        public void ResetConnection()
        {
            Disconnect();
        }

        public void RobotClosing()
        {
            Disconnect();
        }

        public void SetDefaultAccount(Account account)
        {
        }   

        /// <summary>
        /// Asks the server to start a feed for the symbol; the instrument travels as the client id
        /// so MarketFeedResponse can restart the feed when the callback ends.
        /// </summary>
        public void StartMarketFeed(Instrument instrument)
        {
            if (!IsConnected())
                return;

            Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command,
                "subcommand", "paper_start_feed",
                "symbol", instrument.Symbol);
            _connectionMaster.SendManager.SendMessage(message, MarketFeedResponse, false, instrument, null);
        }

        /// <summary>
        /// Message bodies are ignored; a null body restarts the feed, and StartMarketFeed sends
        /// nothing while disconnected, which ends the restarts.
        /// </summary>
        private void MarketFeedResponse(byte[] body, object clientId)
        {
            Instrument instrument = clientId as Instrument;
            if (null != body)
            {
                // Normal message.
            }
            else
            {
                // Callback to restart the subscription.
                if (null != instrument)
                    StartMarketFeed(instrument);
            }
        }

        public void StopMarketFeed(Instrument instrument)
        {
        }

        /// <summary>
        /// Builds one order from the arguments and sends it. For a trailing stop, stopPrice is the
        /// trail distance and StopPrice is cleared. Without localOrderId the next local id is
        /// taken, e.g. counter 7 gives "7" and leaves 8. The reference is the strategy name or else
        /// the source name, goodUntilTime is kept only for "GTD", and the order is not added to
        /// _orders here.
        /// </summary>
        public void SubmitOrder(Account account, string symbol, bool buy, TradeType tradeType, decimal shares, decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null, DateTime? goodAfterTime = null, int? localOrderId = null, 
            OcaGroup ocaGroup = null, DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null,  TradeOrderSource source=TradeOrderSource.SOURCE_UNKNOWN, string secType="STK", string timeInForce="GTC")
        {
            if (!IsConnected())
                return;

            var order = new TradeOrder
            {
                Account = account,
                Symbol = symbol,
                Buy = buy,
                TradeType = tradeType,
                Shares = shares,
                LimitPrice = limitPrice,
                StopPrice = stopPrice,
                TradingStrategy = strategy,
                GoodAfterTime = goodAfterTime,
                Broker = this,
            };
            if (tradeType == TradeType.TrailingStop)
            {
                order.StopPrice = null;
                order.TrailingStopDistance = stopPrice;
            }

            if (localOrderId != null)
            {
                // update
                order.LocalOrderId = localOrderId.ToString();
            }
            else
            {
                order.LocalOrderId = (_nextOrderId).ToString();
                _nextOrderId += 1;
            }

            order.OrderId = order.LocalOrderId;
            order.OrderReference = strategy != null ? strategy.Name : source.ToString();
            
            order.OcaGroup = ocaGroup;

            order.TimeInForce = timeInForce;
            if (timeInForce == "GTD")
            {
                order.GoodUntilTime = goodUntilTime;
            }
            order.Source = source;

            SubmitOrder(order);
        }

        /// <summary>
        /// Sends a manually entered position to the server; any reply comes back through
        /// PaperMessageReceived. account must be non-null.
        /// </summary>
        public void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares)
        {
            if (!IsConnected())
                return;

            Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command,
                    "subcommand", "paper_add_position",
                    "avg_price", avgPrice,
                    "symbol", symbol,
                    "entry_time", entryTime,
                    "shares", shares,
                    "is_long", isLong,
                    "account_id", account.UserAccountId,
                    "entry_method", "manual"
                    );
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, null);
        }

        /// <summary>
        /// Sends paper_add_order with every field of the order and starts the answer timer under
        /// "order:" plus the local id, which an order_status carrying that local_id clears. Prices
        /// without a value are passed as null, and outside_rth is true when the order has no
        /// strategy.
        /// </summary>
        private void SubmitOrder(TradeOrder order)
        {
            if (!IsConnected())
            {
                DebugTextLogger.Log(this, $"paper NOT SENDING order {order?.Symbol} local_id={order?.LocalOrderId} - simulated trading is not connected");
                return;
            }
            // The entry method is sent for Money Machine orders (the server's code, which comes
            // back as "Money Machine") and unentered-orders submissions. Every other source sends
            // an empty value.
            var entryMethodValue = order.Source == TradeOrderSource.MoneyMachine ? "money_machine"
         : order.Source == TradeOrderSource.CYLENIA_UNENTERED_ORDERS
         ? TradeOrderSource.CYLENIA_UNENTERED_ORDERS.ToString() : "";

            Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command,
                "subcommand", "paper_add_order",
    "symbol", order.Symbol,
    "shares", order.Shares,
    "order_type", order.TradeType.ToString().ToLower(),
    "is_long", order.Buy,
    "oca_group", order.OcaGroup,
    "time_in_force", order.TimeInForce,
    "good_till_time", ServerFormats.ToTimeT(order.GoodUntilTime),
    "good_after_time", ServerFormats.ToTimeT(order.GoodAfterTime),
    "account_id", order.Account.UserAccountId,
    "local_id", order.LocalOrderId,
    "reference_id", order.OrderReference,
    "parent_id", order.ParentId,
    "limit_price", order.LimitPrice.HasValue ? (double?)order.LimitPrice.Value : null,
    "stop_price", order.StopPrice.HasValue ? (double?)order.StopPrice.Value : null,
    "stop_distance", order.TrailingStopDistance.HasValue ? (double?)order.TrailingStopDistance.Value : null,
    "outside_rth", order.TradingStrategy == null || order.TradingStrategy.OutsideRth,
    "entry_method", entryMethodValue
                );
            TalkWithServer.CancelToken localToken = new TalkWithServer.CancelToken();

            SweepPaperAnswers();
            ExpectPaperAnswer("order:" + order.LocalOrderId, $"order {order.Symbol} {order.Shares} {order.TradeType} local_id={order.LocalOrderId}");
            DebugTextLogger.Log(this, $"paper sending order {order.Symbol} {order.Shares} {order.TradeType} local_id={order.LocalOrderId} [{order.Source}]");
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, localToken);
        }

        /// <summary>
        /// Turns an alert row and a strategy into an entry order plus up to four exits (stop,
        /// target, trailing stop, time stop) and sends them together. Exits share one OCA group
        /// named after the entry's local id and carry that id as ParentId. Example: with the
        /// counter at 10 the entry gets 10, the exits that apply take the next ids in that order,
        /// and all sit in group "10".
        /// </summary>
        public void SubmitOrders(Account account, Instrument instrument, RowData rowData, TradingStrategy strategy)
        {
            // The tick size is fixed at one cent before any price is computed from it.
            instrument.MinMove = 0.01;

            //////////////////////////////////////////////////////////////////
            // Determine direction for orders
            //////////////////////////////////////////////////////////////////
            bool buy;
            // TradeDirection "1" means buy and any other value but the "-2" default means sell;
            // without the field the strategy's Long decides.
            var tradeDir = rowData.GetAsString("TradeDirection", "-2");
            if (tradeDir != "-2")
            {
                buy = tradeDir == "1";
            }
            else
            {
                buy = strategy.Long;
            }

            //////////////////////////////////////////////////////////////////
            // Create orders (entry, exit, stop, time)
            //////////////////////////////////////////////////////////////////
            var tradeOrders = new List<TradeOrder>();
            try
            {
                var symbol = CommonAlertFields.GetSymbol(rowData, "");
                var entryOrderDir = "BUY";
                var exitOrderDir = "SELL";

                if (!buy)
                {
                    entryOrderDir = "SELL";
                    exitOrderDir = "BUY";
                }

                // Determine if this was a signup stock or a trade form stock
                var source = TradeOrderSource.ALERTS_TRADING;
                var tradeSource = rowData.GetAsString("TRADE_SOURCE", "");
                if (tradeSource != "")
                {
                    Enum.TryParse(tradeSource, out source);
                }

                // The entry id is taken before the size is known, so a zero-size skip below still
                // uses up an id.
                var localOrderId = _nextOrderId;
                _nextOrderId += 1;
                var entryOrder = new TradeOrder
                {
                    Instrument = instrument,
                    TradingStrategy = strategy,
                    RowData = rowData,
                    IsEntryOrder = true,
                    Buy = entryOrderDir == "BUY",
                    Account = account,
                    Broker = this,
                    Source = source
                };
                var entryOrderType = "";
                if (rowData != null &&
                    rowData.GetAsString("ENTRY_ORDER_TYPE", "") != "")
                {
                    entryOrderType = rowData.GetAsString("ENTRY_ORDER_TYPE", "");
                }

                // A row ENTRY_ORDER_TYPE of LMT, STP or STPLMT overrides the strategy's entry
                // type, and any other outcome makes a market order. When the needed price comes
                // back null, TradeType is not assigned for that branch.
                if ((entryOrderType == "" && strategy.TradeEntryType == TradeEntryType.Limit) || entryOrderType == "LMT")
                {
                    var limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                    if (limitPrice != null)
                    {
                        entryOrder.LimitPrice = limitPrice.Value;
                        entryOrder.TradeType = TradeType.Limit;
                    }
                }
                else if ((entryOrderType == "" && strategy.TradeEntryType == TradeEntryType.Stop) || entryOrderType == "STP")
                {
                    var entryStopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    if (entryStopPrice != null)
                    {
                        entryOrder.StopPrice = entryStopPrice.Value;
                        entryOrder.TradeType = TradeType.Stop;
                    }
                }
                else if ((entryOrderType == "" && strategy.TradeEntryType == TradeEntryType.StopLimit) || entryOrderType == "STPLMT")
                {
                    var limitPrice = GetLimitPrice(rowData, strategy, instrument.MinMove.Value);
                    var entryStopPrice = GetEntryStopPrice(rowData, strategy, instrument.MinMove.Value);
                    if (limitPrice != null && entryStopPrice != null)
                    {
                        entryOrder.StopPrice = entryStopPrice.Value;
                        entryOrder.LimitPrice = limitPrice.Value;
                        entryOrder.TradeType = TradeType.StopLimit;
                    }
                }
                else
                {
                    entryOrder.TradeType = TradeType.Market;
                }
                entryOrder.TimeInForce = strategy.TimeInForce;
                // When a good-for time applies, the entry's expiry is set to ServerFormats.Now
                // plus strategy.LimitGoodForSeconds.
                var limitGoodForSeconds = GetGoodForSeconds(rowData, strategy);
                if (limitGoodForSeconds != null)
                {
                    entryOrder.GoodUntilTime = ServerFormats.Now.AddSeconds(strategy.LimitGoodForSeconds);
                }
                // The row's ORDER_REFERENCE wins; an empty one falls back to the strategy name.
                entryOrder.OrderReference = rowData.GetAsString("ORDER_REFERENCE", "");
                if(entryOrder.OrderReference == "")
                {
                    entryOrder.OrderReference = strategy.Name;
                }

                entryOrder.Shares = GetShares(rowData, strategy, instrument.MinMove.Value);

                SendMessage($"Sending orders for {symbol} using quantity of {entryOrder.Shares}, positionsizevalue={strategy.PositionSizeValue}, price={CommonAlertFields.GetPrice(rowData, 0)}", "fileonly");

                entryOrder.Buy = entryOrderDir == "BUY";
                entryOrder.Account = account;
                entryOrder.LocalOrderId = localOrderId.ToString();

                // A zero size stops everything: no order is stored, announced or sent, and the
                // strategy counters updated in the private SubmitOrders are left untouched.
                if (entryOrder.Shares == 0)
                {
                    SendMessage($"[SubmitOrders] Order size is zero for {instrument.Symbol} so skipping.  RowData was: {rowData}", "IBClient");
                    return;
                }

                // The entry is recorded and announced before any exit is built, so listeners see
                // it even if building an exit throws.
                _orders.Add(entryOrder);
                strategy.EntryOrders.Add(entryOrder);
                strategy.AllOrders.Add(entryOrder);
                OrderCreated?.Invoke(this, entryOrder);
                tradeOrders.Add(entryOrder);

                // Named after the entry's local id, e.g. "10", so all exits of one entry belong to
                // one one-cancels-all group.
                var ocaGroup = new OcaGroup($"{localOrderId}");

                // OCA/Stop
                var stopPrice = GetStopPrice(rowData, strategy, instrument.MinMove.Value);
                // Each exit copies the entry's size, takes the opposite side and has its price
                // rounded to two decimals.
                if (stopPrice != null)
                {
                    SendMessage($"Got stop price of {stopPrice} for {instrument.Symbol}, minmove={instrument.MinMove}, offset={strategy.StopLossOffset}, type={strategy.StopLossType}", "fileonly");

                    var localOrderId2 = _nextOrderId;
                    _nextOrderId += 1;
                    var exitOrder = new TradeOrder
                    {
                        Instrument = instrument,
                        Shares = entryOrder.Shares,
                        TradingStrategy = strategy,
                        RowData = rowData,
                        Source = source,
                        IsEntryOrder = false,
                        Buy = exitOrderDir == "BUY",
                        Broker = this,
                        StopPrice = Math.Round(stopPrice.Value, 2),
                        LocalOrderId = localOrderId2.ToString(),
                        ParentId = localOrderId.ToString(),
                        OcaGroup = ocaGroup,
                        TradeType = TradeType.Stop,
                        OrderReference = strategy.Name,
                        Account = account
                    };

                    strategy.AllOrders.Add(exitOrder);
                    _orders.Add(exitOrder);
                    OrderCreated?.Invoke(this, exitOrder);
                    tradeOrders.Add(exitOrder);

                    RecordUseCase($"CreateOrder.Stop.{symbol},{exitOrder.StopPrice}");
                }

                // OCA/Target
                var targetPrice = GetTargetPrice(rowData, strategy, instrument.MinMove.Value);
                if (targetPrice != null)
                {
                    SendMessage($"Using target order with price of {targetPrice} for {instrument.Symbol}, minmove={instrument.MinMove}, offset={strategy.TargetOffset}, type={strategy.TargetType}", "IBClient");

                    var localOrderId2 = _nextOrderId;
                    _nextOrderId += 1;
                    var exitOrder = new TradeOrder
                    {
                        Instrument = instrument,
                        Shares = entryOrder.Shares,
                        TradingStrategy = strategy,
                        RowData = rowData,
                        Source = source,
                        IsEntryOrder = false,
                        Buy = exitOrderDir == "BUY",
                        Broker = this,
                        LimitPrice = Math.Round(targetPrice.Value, 2),
                        LocalOrderId = localOrderId2.ToString(),
                        ParentId = localOrderId.ToString(),
                        OcaGroup = ocaGroup,
                        TradeType = TradeType.Limit,
                        Account = account,
                        OrderReference = strategy.Name
                    };

                    strategy.AllOrders.Add(exitOrder);
                    _orders.Add(exitOrder);
                    OrderCreated?.Invoke(this, exitOrder);
                    tradeOrders.Add(exitOrder);

                    RecordUseCase($"CreateOrders.Stop.{symbol},{exitOrder.LimitPrice}");
                }

                // OCA/Trailing Stop
                var trailingStopPrice = GetTrailingStopPrice(rowData, strategy, instrument.MinMove.Value);
                if (trailingStopPrice != null)
                {
                    SendMessage($"Using trailing stop order with price of {trailingStopPrice} for {instrument.Symbol}, minmove={instrument.MinMove}, offset={strategy.TrailingStopOffset}, type={strategy.TrailingStopType}", "IBClient");

                    var localOrderId2 = _nextOrderId;
                    _nextOrderId += 1;
                    var exitOrder = new TradeOrder
                    {
                        Instrument = instrument,
                        Shares = entryOrder.Shares,
                        TradingStrategy = strategy,
                        RowData = rowData,
                        Source = source,
                        IsEntryOrder = false,
                        Buy = exitOrderDir == "BUY",
                        Broker = this,
                        TrailingStopDistance = Math.Round(trailingStopPrice.Value, 2),
                        LocalOrderId = localOrderId2.ToString(),
                        ParentId = localOrderId.ToString(),
                        OcaGroup = ocaGroup,
                        TradeType = TradeType.TrailingStop,
                        Account = account,
                        OrderReference = strategy.Name
                    };

                    strategy.AllOrders.Add(exitOrder);
                    _orders.Add(exitOrder);
                    OrderCreated?.Invoke(this, exitOrder);
                    tradeOrders.Add(exitOrder);

                    RecordUseCase($"CreateOrders.TrailingStop.{symbol},{exitOrder.StopPrice}");
                }

                // OCA/Time
                var timeStopDate = GetTimeStopDate(rowData, strategy);
                // The time stop is a market order that only becomes active at the computed time,
                // through GoodAfterTime.
                if (timeStopDate != null)
                {
                    var localOrderId2 = _nextOrderId;
                    _nextOrderId += 1;
                    var exitOrder = new TradeOrder
                    {
                        Instrument = instrument,
                        Shares = entryOrder.Shares,
                        TradingStrategy = strategy,
                        RowData = rowData,
                        Source = source,
                        IsEntryOrder = false,
                        Buy = exitOrderDir == "BUY",
                        Broker = this,
                        Account = account,
                        LocalOrderId = localOrderId2.ToString(),
                        ParentId = localOrderId.ToString(),
                        OcaGroup = ocaGroup,
                        TradeType = TradeType.Market,
                        GoodAfterTime = timeStopDate,
                        OrderReference = strategy.Name
                    };
                    SendMessage($"Using time stop order with time of {exitOrder.GoodAfterTime} for {instrument.Symbol}", "fileonly");

                    strategy.AllOrders.Add(exitOrder);
                    _orders.Add(exitOrder);
                    OrderCreated?.Invoke(this, exitOrder);
                    tradeOrders.Add(exitOrder);

                    RecordUseCase($"CreateOrders.TimeStop.{symbol},{exitOrder.GoodAfterTime}");
                }
            }
            catch (Exception e)
            {
                // An error while building orders is reported, and the orders built up to that
                // point are still sent below.
                SendMessage($"Error creating orders: {e}", "IBClient");
            }

            //////////////////////////////////////////////////////////////////
            // Submit the orders
            //////////////////////////////////////////////////////////////////
            SubmitOrders(instrument, tradeOrders.OfType<TradeOrder>().ToList(), strategy);
        }

        /// <summary>
        /// Sends each order in list order, entry first, then counts one trade for the strategy, one
        /// more sent batch for the instrument, and clears the instrument from OrdersBeingSent. The
        /// counters move even when the list is empty.
        /// </summary>
        private void SubmitOrders(Instrument instrument, List<TradeOrder> list, TradingStrategy strategy)
        {
            foreach (var order in list)
            {
                SubmitOrder(order);
            }

            strategy.TradesSoFarToday++;
            if (!strategy.SentOrders.ContainsKey(instrument))
            {
                strategy.SentOrders.Add(instrument, 1);
            }
            else
            {
                strategy.SentOrders[instrument] += 1;
            }

            if (strategy.OrdersBeingSent.Contains(instrument))
            {
                strategy.OrdersBeingSent.Remove(instrument);
            }
        }    

        /// <summary>
        /// Asks for the full order listing; the reply arrives as an "orders" message for
        /// OrdersResponse. The old token is cancelled both before and after the new one is
        /// installed, so a call racing with this one cannot leave two listing callbacks alive.
        /// </summary>
        public void RequestOrders()
        {
            TalkWithServer.CancelToken wasCurrentToken = Interlocked.Exchange(ref _ordersCancelToken, null);
            if (null != wasCurrentToken)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken);

            Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command,
                 "subcommand", "paper_list_orders");
            TalkWithServer.CancelToken localToken = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken wasCurrentToken2 = Interlocked.Exchange(ref _ordersCancelToken, localToken);
            if (null != wasCurrentToken2)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken2);

            SweepPaperAnswers();
            ExpectPaperAnswer("orders", "paper_list_orders");
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, localToken);
        }

        /// <summary>
        /// Same pattern as RequestOrders for positions; the reply arrives as "positions" messages
        /// for PositionsResponse.
        /// </summary>
        public void RequestPositions()
        {
            TalkWithServer.CancelToken wasCurrentToken = Interlocked.Exchange(ref _positionsCancelToken, null);
            if (null != wasCurrentToken)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken);

            Dictionary<String, byte[]> message = TalkWithServer.CreateMessage("command", _command, "subcommand", "paper_list_positions");
            TalkWithServer.CancelToken localToken = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken wasCurrentToken2 = Interlocked.Exchange(ref _positionsCancelToken, localToken);
            if (null != wasCurrentToken2)
                _connectionMaster.SendManager.CancelMessage(wasCurrentToken2);

            SweepPaperAnswers();
            ExpectPaperAnswer("positions", "paper_list_positions");
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, localToken);
        }

        public bool SupportsImmediateReversal()
        {
            return true;
        }
        public bool SupportsAllocationProfiles()
        {
            return false;
        }
        public void BrokerLoaded()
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
            return Properties.Resources.settings;
        }

	    public System.Drawing.Image ImageReporting()
	    {
				return Properties.Resources.ti_new;
		    }

	    /// <summary>
	    /// Legacy and New show different icons, matching the two names returned by Name.
	    /// </summary>
	    public System.Drawing.Image Image()
        {
			if (PaperTradingService == PaperTradingServices.Legacy)
			{
				return Properties.Resources.ti;
			}
			else
			{
				return Properties.Resources.ti_new;
			}
        }

        public Image ImageOff()
        {
            return Properties.Resources.disconnected;
        }

        public Image ImageOn()
        {
            return Properties.Resources.connected;
        }

        /// <summary>
        /// Does this extension have custom settings?
        /// </summary>
        public bool HasSettings()
        {
            return false;
        }

	    /// <summary>
	    /// The reporting entry is offered only in development mode.
	    /// </summary>
	    public bool HasReporting()
	    {
		    return GuiEnvironment.DevelopmentMode;
	    }

	    /// <summary>
	    /// Through BeginInvokeIfRequired, asks for a date range, downloads the trading-history
	    /// report for the signed-in user from the configured BROKER_SERVICES endpoint, saves it in
	    /// the temp folder and opens it with the file's default program. Any failure is only
	    /// logged.
	    /// </summary>
	    public void ShowReporting()
	    {
			RobotUtils.Current.BeginInvokeIfRequired(() =>
													{
														try
														{
															var reportUrl =  XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKER_SERVICES"), "SERVICE_ENDPOINT"), "broker-services.example");

															using (var form = new Form())
															{
																form.Text = "Select Report Dates";
																form.FormBorderStyle = FormBorderStyle.FixedDialog;
																form.StartPosition = FormStartPosition.CenterParent;
																form.MinimizeBox = false;
																form.MaximizeBox = false;
																form.Width = 350;
																form.Height = 200;

																Label lblStart = new Label() { Text = "Start Date:", Left = 10, Top = 20, Width = 100 };
																Label lblEnd = new Label() { Text = "End Date:", Left = 10, Top = 60, Width = 100 };
																DateTimePicker dtpStart = new DateTimePicker() { Left = 120, Top = 20, Width = 180, Format = DateTimePickerFormat.Short };
																// The start defaults to one day before
																// ServerFormats.Now and the end to the picker's
																// current date.
																dtpStart.Value = ServerFormats.Now.AddDays(-1);
																DateTimePicker dtpEnd = new DateTimePicker() { Left = 120, Top = 60, Width = 180, Format = DateTimePickerFormat.Short };

																Button okButton = new Button() { Text = "OK", Left = 120, Width = 80, Top = 100, DialogResult = DialogResult.OK };
																Button cancelButton = new Button() { Text = "Cancel", Left = 220, Width = 80, Top = 100, DialogResult = DialogResult.Cancel };

																form.Controls.Add(lblStart);
																form.Controls.Add(lblEnd);
																form.Controls.Add(dtpStart);
																form.Controls.Add(dtpEnd);
																form.Controls.Add(okButton);
																form.Controls.Add(cancelButton);

																form.AcceptButton = okButton;
																form.CancelButton = cancelButton;

																if (form.ShowDialog() == DialogResult.OK)
																{
																	var start = dtpStart.Value.ToString("yyyy-MM-dd");
																	// The end date is extended to 23:59:59 so the whole
																	// last day is included; both dates are escaped into
																	// the query.
																	var end = dtpEnd.Value.ToString("yyyy-MM-dd") + " 23:59:59";

																	string url = $"{(reportUrl.StartsWith("http://") ? "http" : "https")}://{reportUrl.Replace("http://", "").Replace("https://", "")}/BrokersWebService/v1/Reporting/trading-history?userName={TIUserSession.UserName}&startDate={Uri.EscapeDataString(start)}&endDate={Uri.EscapeDataString(end)}&TI-Target-Group=DistributedServices&access_token={TIUserSession.Token}";
																	string tempFolder = Path.GetTempPath();

																	using (var client = new WebClient())
																	{
																		byte[] data = client.DownloadData(url);
																		// Look for filename in Content-Disposition
																		string contentDisposition = client.ResponseHeaders["Content-Disposition"];
																		// Without a usable name in Content-Disposition, a
																		// UTC-timestamped .xlsx name is used.
																		string fileName = GetFileNameFromContentDisposition(contentDisposition)
																						  ?? $"report-{DateTime.UtcNow:yyyyMMdd-HHmmss}.xlsx";
																		string filePath = Path.Combine(tempFolder, fileName);

																		// WriteAllBytes replaces any earlier file with the
																		// same name in the temp folder.
																		File.WriteAllBytes(filePath, data);
																		Process.Start(filePath); // Open in Excel
																	}
																}
															}
														}
														catch (Exception e)
														{
															DebugTextLogger.Log(this, $"ShowReporting, Exception: {e.InnerException}");
														}
													});
	    }

	    /// <summary>
	    /// Prefers the encoded filename* form, then plain filename, quoted or not. Example:
	    /// attachment; filename*=UTF-8''trade%20history.xlsx gives "trade history.xlsx", and
	    /// attachment; filename="report.xlsx" gives "report.xlsx". A form whose name sanitizes to
	    /// nothing falls through to the next, and null is returned when neither yields a name.
	    /// </summary>
	    private string GetFileNameFromContentDisposition(string contentDisposition)
	    {
		    if (string.IsNullOrWhiteSpace(contentDisposition))
			    return null;
		    // 1) filename* (RFC5987)
		    var m = Regex.Match(contentDisposition, @"filename\*\s*=\s*(?<charset>[^'\"";]+)''(?<name>[^;\r\n]+)", RegexOptions.IgnoreCase);
		    if (m.Success)
		    {
			    var raw = m.Groups["name"].Value.Trim();
			    // percent-decode
			    var decoded = Uri.UnescapeDataString(raw);
			    var sanitized = SanitizeFilename(decoded);
			    if (!string.IsNullOrEmpty(sanitized))
				    return sanitized;
		    }

		    // 2) filename (quoted or unquoted)
		    m = Regex.Match(contentDisposition,
			@"filename\s*=\s*(?:(?:\""(?<q>[^\""]+)\"")|(?<u>[^;]+))", RegexOptions.IgnoreCase);
		    if (m.Success)
		    {
			    var raw = (m.Groups["q"].Success ? m.Groups["q"].Value : m.Groups["u"].Value);
			    raw = raw.Trim().Trim('"');
			    
			    var sanitized = SanitizeFilename(raw);
			    if (!string.IsNullOrEmpty(sanitized))
				    return sanitized;
		    }

		    return null;
	    }

	    /// <summary>
	    /// Each run of control characters or of \ / : * ? " &lt; &gt; | becomes one underscore, so
	    /// "a//b:c.xlsx" becomes "a_b_c.xlsx". A name over 180 characters keeps its extension and
	    /// shortens the base, e.g. a 200-character name ending ".xlsx" becomes 175 + 5 = 180
	    /// characters. Returns null when nothing is left.
	    /// </summary>
	    private string SanitizeFilename(string name)
	    {
		    if (string.IsNullOrWhiteSpace(name))
			    return null;
		    // Replace invalid path characters with underscore
		    name = Regex.Replace(name, @"[\x00-\x1F\\/:*?""<>|]+", "_");
		    // Trim whitespace and trailing dots/spaces
		    name = name.Trim().TrimEnd('.', ' ');
		    // Limit length (reasonable default)
		    const int MAX_LEN = 180;
		    if (name.Length > MAX_LEN)
		    {
			    var ext = Path.GetExtension(name);
			    var baseName = Path.GetFileNameWithoutExtension(name);
			    if (baseName.Length > MAX_LEN - ext.Length)
				    baseName = baseName.Substring(0, Math.Max(1, MAX_LEN - ext.Length));
			    name = baseName + ext;
		    }
		    return string.IsNullOrWhiteSpace(name) ? null : name;
	    }

		/// <summary>
		/// Does this extension have paper trading functionality?
		/// </summary>
		public bool HasPaperTrading()
        {
            return false;
        }

        public void ShowSettings()
        {
        }

        /// <summary>
        /// Asks the server to create a paper account with this name and starting value; any reply
        /// comes back through PaperMessageReceived.
        /// </summary>
        public void AddAccount(string name, int value)
        {
            var message = TalkWithServer.CreateMessage(
                    "command", _command,
                     "subcommand", "paper_add_account",
                    "name", name,
                    "value", value
                    );
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, null);
        }

        /// <summary>
        /// Asks the server to remove the account; a remove_account reply with success 1 reaches
        /// RemoveAccountResponse, which drops it from the robot.
        /// </summary>
        public void DeleteAccount(int accountId)
        {
            var message = TalkWithServer.CreateMessage(
                    "command", _command,
                    "subcommand", "paper_remove_account",
                    "account_id", accountId                    
                    );
            _connectionMaster.SendManager.SendMessage(message, PaperMessageReceived, false, null, null);
        }

        /// <summary>
        /// Accepts both server codes and display names and returns the display name, so an already
        /// converted value maps to itself: "manual" and "Manual" both give "Manual". Anything else,
        /// including the unentered-orders value SubmitOrder sends, becomes an empty string.
        /// </summary>
        private string EntryMethodDisplay(string entryMethod)
        {
            switch (entryMethod)
            {
                case "manual":
                case "Manual":
                    return "Manual";
                case "signup_favorites_user":
                case "SignUp Favorites":
                    return "SignUp Favorites";
                case "signup_favorites_auto":
                case "Signup Favorites Auto":
                    return "Signup Favorites Auto";
                case "money_machine":
                case "Money Machine":
                    return "Money Machine";
                default:
                    return "";
            }
        }
    }
}
