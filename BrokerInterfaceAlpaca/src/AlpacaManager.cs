/*
 * Connects the trading host to a brokerage service through a BrokerClient and converts in both
 * directions between the host's order calls and the service's stream messages. GetBrokerExtensions
 * builds two managers, one for paper and one for live trading, and keeps both in a static list so
 * that a disconnect chosen in settings reaches each of them. Connect creates the client with
 * onAccountMessage and onOrderMessage as callbacks and opens streaming on a worker task. On the
 * host's thread it then raises Connected and runs LoadPortfolio, which fills the order, OCA-group
 * and execution collections that the stream handlers later search and change. Order calls build
 * BrokerOrderRequest objects and send them without waiting, so their results come back only as
 * stream messages. onOrderMessage maps those messages into TradeOrder status, position and
 * execution events, and Disconnect clears the shared collections and drops the client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvvoTia;
using DalneVia.Clients;
using DalneVia.Clients.Brokerage;
using DalneVia.Clients.MarketData;
using DalneVia.Models;
using CyleNia;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace BrokerInterfaceAlpaca
{
	/// <summary>
	/// Exposes one broker environment. PAPER_TRADING is fixed at construction and picks the image,
	/// the internal code, the name, whether RefusedAsTestBuild applies and which environment
	/// Connect asks the client for.
	/// </summary>
	public class AlpacaManager : BrokerManager, IBroker, IBrokerInit
	{
		/// <summary>
		/// Prefix of InternalCode; a one-letter environment suffix is appended to it.
		/// </summary>
		private static readonly string INTERNAL_CODE = "AP";
		private static readonly string BROKER = "Alpaca";

		/// <summary>
		/// Set by GetBrokerExtensions and replaced, not added to, on each call. showSettings walks
		/// it to disconnect every instance after the stored token is removed.
		/// </summary>
		private static List<AlpacaManager> s_alpacaManagerInstances;

		public System.Drawing.Image ImageSettings() => Properties.Resources.settings;
		/// <summary>
		/// Null before the first Connect and again after Disconnect.
		/// </summary>
		public DalneVia.Clients.Brokerage.BrokerClient Client
		{
			get
			{
				return _client;
			}
		}
		public Image Image()
		{
			if (PAPER_TRADING)
				return Properties.Resources.alpaca_paper;

			return Properties.Resources.alpaca;
		}

		public Image ImageOff() => Properties.Resources.disconnected;

		public Image ImageOn() => Properties.Resources.connected;

		public bool HasSettings() => true;
		public System.Drawing.Image ImageReporting() => BrokerInterfaceAlpaca.Properties.Resources.settings;
		public bool HasReporting() => false;
		public void ShowReporting() { }
		public bool HasPaperTrading() => true;
		/// <summary>
		/// Reports whether any loaded order's BrokerOrderId contains the letter L. Before
		/// LoadPortfolio has run the list is null and the answer is false. Any exception is logged
		/// and also yields false.
		/// </summary>
		public bool HasLocalOrders()
		{
			try
			{
				if (_orders == null)
				{
					return false;
				}
				lock (_orderListLocker) return _orders.Any(o => o.BrokerOrderId.Contains("L"));
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, "", "", null);
				return false;
			}
		}

		/// <summary>
		/// The settings form needs a connected client, so an unconnected manager only shows a
		/// warning. Exceptions thrown from the form are swallowed.
		/// </summary>
		public void ShowSettings()
		{
			try
			{
                if (!_connected)
                {
                    MessageBox.Show("You must be connected to the " + BROKER +
						" Broker to configure settings.", BROKER + " Broker Settings", MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation);
					return;
				}

				showSettings(true);
			}
			catch (Exception)
			{
				
			}
		}

		/// <summary>
		/// Shows the settings form modally over the robot window. With manageChanges false, the
		/// client is only told that the form closed. With true and the form's DiconnectFlag set,
		/// the token is removed and every connected instance in s_alpacaManagerInstances is
		/// disconnected.
		/// </summary>
		private void showSettings(bool manageChanges)
		{
			var gui = RobotUtils.FindExistingRobotForm();
			var frm = new BrokerInterfaceAlpaca.UI.frmSettings(this);

			frm.ShowDialog(gui);

			if (!manageChanges)
			{
                if (_client != null)
                    _client.SettingsClosed();
			}

			if (manageChanges && frm.DiconnectFlag)
			{
				// Runs off the calling thread because RemoveToken is awaited. The loop reaches
				// only instances recorded by GetBrokerExtensions.
				Task.Run(async () =>
				{
					await _client.RemoveToken();

					foreach (var am in s_alpacaManagerInstances)
					{
						if (am.IsConnected())
							am.Disconnect();
					}
				});
			}
		}

		public void UnregisterUser()
		{
		}
		/// <summary>
		/// Entry point the host calls to get its broker objects. It resets the static instance
		/// list, creates the paper manager (true) first and the live one second, and records both.
		/// The host program object is cast to IMainProgram, and the constructor does not keep it.
		/// </summary>
		public static IList<object> GetBrokerExtensions(object robotProgram)
		{
			s_alpacaManagerInstances = new List<AlpacaManager>();

			var extensions = new List<object>();
			extensions.Add(new AlpacaManager((CyleNia.Extensions.IMainProgram)robotProgram, true));
			extensions.Add(new AlpacaManager((CyleNia.Extensions.IMainProgram)robotProgram, false));
			foreach (var e in extensions)
				s_alpacaManagerInstances.Add(e as AlpacaManager);
			return extensions;
		}

		/// <summary>
		/// Either "Paper" or "Live"; used by Name().
		/// </summary>
		private readonly string ENVIRONMENT_NAME;
		private readonly bool PAPER_TRADING;
		/// <summary>
		/// Held for the whole of onOrderMessage, so order stream messages are handled one at a
		/// time.
		/// </summary>
		private object _orderActionLocker = new object();
		// Guards the order list and OCA groups, which the stream threads and the host's thread (the
		// portfolio load) both change. It is held for the list access alone, never while events
		// are raised: a stream thread that holds _orderActionLocker may be waiting on the host's
		// thread.
		private object _orderListLocker = new object();
		private BrokerClient _client;
		/// <summary>
		/// Set true only on the host's thread, after streaming opens and the linked accounts load.
		/// IsConnected and every order method read it.
		/// </summary>
		private bool _connected;
		/// <summary>
		/// Set by Connect and cleared when its worker task ends or on an exception. While it is
		/// set, another Connect returns at once instead of starting a second client.
		/// </summary>
		private bool _connecting;
		/// <summary>
		/// Null until LoadPortfolio creates it; Disconnect empties it but does not set it back to
		/// null.
		/// </summary>
		private List<TradeOrder> _orders;
		private List<TradeExecution> _executions;
		/// <summary>
		/// Keyed by OCA group name, so all orders naming the same group share one OcaGroup object.
		/// </summary>
		private Dictionary<string, OcaGroup> _ocaGroups;
		/// <summary>
		/// Host user name captured at Connect and sent as tiUser on outgoing orders; empty when no
		/// host is current.
		/// </summary>
		private string _userName;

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
        /// <summary>
        /// These events have empty add and remove accessors: subscriptions are accepted and
        /// dropped, so the events are never raised.
        /// </summary>
        public event AccountDownloadHandler AccountDownload { add { } remove { } }
        public event CommissionReportedHandler CommissionReported { add { } remove { } }
        public event AccountUpdatedHandler AccountUpdated;
        public event OcaGroupReceivedHandler OcaGroupReceived { add { } remove { } }
        public event DebugStatusChangedHandler DebugStatusChanged { add { } remove { } }
        public event AllocationProfilesReceivedHandler AllocationProfilesReceived { add { } remove { } }
        public event PriceTickHandler PriceTick { add { } remove { } }
        /// <summary>
        /// Only the paper flag shapes the instance; robotProgram is not stored.
        /// </summary>
        public AlpacaManager(CyleNia.Extensions.IMainProgram robotProgram, bool paperTrading)
		{
			PAPER_TRADING = paperTrading;
			if (paperTrading)
			{
				ENVIRONMENT_NAME = "Paper";
			}
			else
			{
				ENVIRONMENT_NAME = "Live";
			}
		}

		#region TIPro Manager Callbacks
		public void BrokerInit() { }
		public void BrokerLoaded() { }
		public void SetAuthenticationTokenResponse(bool success) { }
		public void AuthenticationToken(string token) { }
		#endregion

		/// <summary>
		/// Returns the main form only while it exists and is not disposed, so message boxes are
		/// never parented to a dead window.
		/// </summary>
		private static Form Owner()
		{
			var owner = GuiEnvironment.MAIN_FORM_OBJECT;
			if (owner == null || owner.IsDisposed)
				return null;
			return owner;
		}

		// The main robot window is sometimes a good way to parent the MessageBoxes below.
		private static void TellTheUser(string text, string caption)
		{
			// With no usable owner, the box is shown unparented on the calling thread. Otherwise
			// it is marshalled to the owner's UI thread with Invoke, which blocks the caller until
			// the user closes the box.
			var owner = Owner();
			if (null == owner)
				System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
			{
				var inv = new System.Windows.Forms.MethodInvoker(() => System.Windows.Forms.MessageBox.Show(owner,text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information));
				if (owner.InvokeRequired)
					owner.Invoke(inv);
				else
					inv();
			}
		}

		/// <summary>
		/// Returns true at once if the manager is already connected or a connect is in progress. A
		/// fresh attempt returns false even when it goes on to succeed; success arrives later
		/// through the Connected event raised on the host's thread. Only the client's synchronous
		/// Connect runs here, while streaming and account loading run on a worker task.
		/// </summary>
		public bool Connect()
		{
			try
			{
                if (_connected || _connecting)
                    return true;

                _connecting = true;

                ITradingHost host = RobotUtils.Current;
                _userName = host?.Username ?? "";

                // Endpoint and target group come from the BROKER_SERVICES node of the global
                // settings, with a built-in endpoint and an empty group as defaults. The two
                // callbacks route account and order stream messages into this manager, and the
                // market-data access token is passed through.
                _client = new BrokerClient(BROKER, XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKER_SERVICES"), "SERVICE_ENDPOINT"), "broker-services.example"),
					XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKER_SERVICES"), "TARGET_GROUP"), ""),
					_userName, version(), onAccountMessage, onOrderMessage, null, MarketDataClient.Instance.AccessToken);

				_client.Connecting = true;
				
				// A false result means no authorization answer was received. The user is told and
				// _connecting is reset so that Connect can be tried again.
				if (!_client.Connect(PAPER_TRADING))
				{
					TellTheUser("We did not receive the required authorization response from Alpaca. If you are still in the process of authorizing access to your account(s) or signing up for a new account, then complete the process and try reconnecting to Alpaca again.", "Alpaca Account Authorization");
					_connecting = false;
					return false;
				}
				Task.Run(async () =>
				{
					if (await _client.ConnectStreaming())
					{
						// get list of linked accounts

						var linkedAccounts = await _client.GetPortfolioLinkedAccounts();

						// On success, the connected flag, the Connected event and the portfolio
						// load all run on the host's thread in that order, so listeners see
						// Connected before accounts and orders arrive.
						if (linkedAccounts.IsSuccess)
						{
							host?.BeginInvokeIfRequired(() =>
							{
								_connected = true;

								Connected?.Invoke(this);

								LoadPortfolio(linkedAccounts.Data);
							});
						}
						else if (linkedAccounts.StatusCode == HttpStatusCode.NotFound)
						{
							// A NotFound status is taken to mean there is no account for this
							// environment, and the user may open the client's signup page. Any
							// other failure leaves the manager unconnected without a message.
							host?.BeginInvokeIfRequired(() =>
							{
								if (MessageBox.Show(Owner(), "You currently do not have a Live Account with Alpaca." + System.Environment.NewLine + System.Environment.NewLine + "Would you like to be directed to Alpaca's Account Registration Page?", "Brokerage Plus: Alpaca", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
									System.Diagnostics.Process.Start(_client.AccountSignupUrl);
							});
						}
					}

					// Connecting is cleared whether or not streaming opens, so a later Connect
					// can try again.
					_connecting = false;
					_client.Connecting = false;
				});
			}
			catch (Exception ex)
			{
				_connecting = false;
                TILogger.Error(ex.Message, ex, "", BROKER, null);
            }

			return false;
		}

		/// <summary>
		/// Tears down in this order: the client disconnects on a worker task, the flag goes off,
		/// the collections are cleared, Disconnected is raised and the client is dropped. It always
		/// returns true, and exceptions are only logged.
		/// </summary>
		public bool Disconnect()
		{
			try
			{
                TILogger.Information("Disconnecting", "", BROKER, null);

                // The client is taken now: _client is cleared below, before the task runs.
                var client = _client;
                Task.Run(() =>
                {
                    client.Disconnect();
                });

                _connected = false;
				// The order and OCA collections are cleared under _orderListLocker because stream
				// threads may still be reading them.
				lock (_orderListLocker) _orders.Clear();
				_executions.Clear();
                lock (_orderListLocker) _ocaGroups.Clear();

                Disconnected?.Invoke(this);

				_client = null;

				TILogger.Information("Disconnected", "", BROKER, null);
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}

			return true;
		}
		public void ChangeDebugStatus(bool enabled) { } 

		public void InstrumentUpdate(Instrument instrument) { }

		/// <summary>
		/// Example: the paper instance returns "APS" and the live one "APL".
		/// </summary>
		public string InternalCode()
		{
			if (PAPER_TRADING)
				return INTERNAL_CODE + "S";  // Simulation
			else
				return INTERNAL_CODE + "L";  // Live Account
		}
		public bool IsConnected() => _connected;
		/// <summary>
		/// Joins BROKER, a space and ENVIRONMENT_NAME, so the two instances' names differ only in
		/// the trailing "Paper" or "Live".
		/// </summary>
		public string Name() => BROKER + ' ' + ENVIRONMENT_NAME;
		public bool ProvidesPositionPL() => false;
		public bool ProvidesPreviousDayUnrealizedProfit() => false;
		public void ResetConnection() { }
		public void RobotClosing() { }
		public void SetDefaultAccount(Account account) { }
		public void StartMarketFeed(Instrument instrument) { }

		public void StopMarketFeed(Instrument instrument) { }

		/// <summary>
		/// Asks TestBuildGuard whether this build refuses live orders, passing true for the live
		/// instance. On refusal a message is raised and the caller returns before sending anything.
		/// Every order entry point checks this first.
		/// </summary>
		private bool RefusedAsTestBuild()
		{
			if (!TestBuildGuard.RefusesLiveOrders(!PAPER_TRADING))
				return false;
			MessageSent?.Invoke(this, "This copy is a test build; live orders are off", BROKER + " Manager", false);
			return true;
		}

		/// <summary>
		/// Nothing is sent for rejected orders or for the double and reverse button sources. The
		/// request carries only the account and order id, with the macro from GetMacroAction. The
		/// send is not awaited, so its outcome is known only through later stream messages.
		/// </summary>
		public void CancelOrder(TradeOrder tradeOrder, TradeOrderSource tradeOrderSource)
		{
			if (RefusedAsTestBuild()) return;
			try
			{
				if (!IsConnected())
				{
					MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager", false);
					return;
				}

				if (tradeOrder.Status == TradeOrderStatus.Rejected)
					return;

				if (tradeOrderSource == TradeOrderSource.button_double ||
					tradeOrderSource == TradeOrderSource.button_reverse)
					return;

				var request = new BrokerOrderRequest
				{
					Macro = GetMacroAction(tradeOrderSource),
					Orders = new List<BrokerOrder>
					{
						 new BrokerOrder
						 {
							brokerAccountIdentifier = tradeOrder.Account.Name,
							brokerOrderId = tradeOrder.OrderId

						}
					}
				};

				Task.Run(async () =>
				{
					return await _client.CancelOrders(request);
				});

				TILogger.Information("Cancel Order " + tradeOrder.OrderId + " request", "", BROKER, null);
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
		}

		/// <summary>
		/// Rebuilds the whole order from the TradeOrder, flags it as replacing and uses macro NONE.
		/// Good-after and good-till times are converted to UTC by ServerFormats. The result is not
		/// awaited and comes back as an ORDER_MODIFIED stream message.
		/// </summary>
		public void ModifyOrder(TradeOrder tradeOrder)
		{

			if (RefusedAsTestBuild()) return;
			try
			{
				if (!IsConnected())
				{
					MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager", false);
					return;
				}

				var request = new BrokerOrderRequest
				{
					Macro = "NONE",
					Orders = new List<BrokerOrder>
					{
						new BrokerOrder
						{
							tiUser = _userName,
							brokerAccountIdentifier = tradeOrder.Account.Name,
							brokerOrderId = tradeOrder.OrderId,
							securityType = "EQ",
							orderType = "EQ",
							ocaGroup = tradeOrder.OcaGroup?.Name,
							goodAfterTime = ServerFormats.ToUtc(tradeOrder.GoodAfterTime),
							goodTillTime = ServerFormats.ToUtc(tradeOrder.GoodUntilTime),
							limitPrice = tradeOrder.LimitPrice,
							stopPrice = tradeOrder.StopPrice,
							orderAction = tradeOrder.Buy ? "BUY" : "SELL",
							orderedQuantity = tradeOrder.Shares,
							term = tradeOrder.TimeInForce,
							priceType = PriceType(tradeOrder.TradeType),
							symbol = tradeOrder.Symbol,
							replacing = true
						}
					}
				};

				Task.Run(async () =>
				{
					return await _client.ModifyOrders(request);
				});

				TILogger.Information("Cancel Order " + tradeOrder.OrderId + " request", "", BROKER, null);
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
		}

		public void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares)
		{
		}

		/// <summary>
		/// Sends a single simple order built from the arguments. The macro comes from the source,
		/// and orders from the MoneyMachine source carry its entry method. The placed order reaches
		/// the host only through onOrderMessage.
		/// </summary>
		public void SubmitOrder(Account account, string symbol, bool buy, TradeType tradeType, decimal shares,
			decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null,
			DateTime? goodAfterTime = null, int? localOrderId = null, OcaGroup ocaGroup = null,
			DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null,
			TradeOrderSource source = TradeOrderSource.Unknown, string secType = "STK", string timeInForce = "GTC")
		{
			if (RefusedAsTestBuild()) return;
			try
			{
				if (!IsConnected())
				{
					MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager", false);
					return;
				}

				if (tradeType == TradeType.Market)
				{
					// Overrides whatever time in force the caller passed, for every market order.
					timeInForce = "GDA";
				}

				var host = RobotUtils.Current;

				// Clearing any limit price keeps a Stop request a plain stop rather than one that
				// carries both prices.
				if (tradeType == TradeType.Stop)
					limitPrice = null;

				var request = new BrokerOrderRequest
				{
					Macro = GetMacroAction(source),
					Orders = new List<BrokerOrder>
					{
						new BrokerOrder
						{
							tiUser = _userName,
							brokerAccountIdentifier = account.Name,
							goodAfterTime = ServerFormats.ToUtc(goodAfterTime),
							goodTillTime = ServerFormats.ToUtc(goodUntilTime),
							securityType = "EQ",
							orderType = "simple",
							term = timeInForce,
							priceType = PriceType(tradeType),
							limitPrice = limitPrice,
							stopPrice = stopPrice,
							orderAction = (buy ? "BUY" : "SELL"),
							orderedQuantity = shares,
							symbol = symbol,
							ocaGroup = ocaGroup == null ? null : ocaGroup.Name,
							entryMethod = source == TradeOrderSource.MoneyMachine ? MoneyMachineConstants.MONEY_MACHINE_ENTRY_METHOD : null
						}
					}
				};


				// Manual and position-button orders always stay inside regular hours. Other
				// sources follow the strategy's OutsideRth, which is false when there is no
				// strategy.
				if (source == TradeOrderSource.ai_manual ||
					source == TradeOrderSource.button_double ||
					source == TradeOrderSource.button_half ||
					source == TradeOrderSource.button_reverse)
				{
					request.Orders[0].outsideRegularTradingHours = false;
				}
				else
				{
					request.Orders[0].outsideRegularTradingHours = strategy == null ? false : strategy.OutsideRth;
				}

				Task.Run(async () => { return await _client.PlaceOrders(request); });
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
		}

		/// <summary>
		/// Builds one ENTER_POSITION request. An entry order goes first, followed by optional
		/// trailing-stop, stop, target and time-stop exits that share one OCA name and the entry's
		/// quantity on the opposite side. Strategy counters are updated as soon as the send is
		/// started, not when the broker accepts it.
		/// </summary>
		public void SubmitOrders(Account account, Instrument instrument, RowData rowData, TradingStrategy strategy)
		{
			if (RefusedAsTestBuild()) return;
			try
			{
				if (!IsConnected())
				{
					MessageSent.Invoke(this, "You must be connected before placing an order.", BROKER + " Manager", false);
					return;
				}

				// Forces a one-cent tick on the instrument, and every price helper below is given
				// this value.
				instrument.MinMove = 0.01;

				TradeOrderSource tos = TradeOrderSource.button;
				string orderSrc = rowData.GetAsString("TRADE_SOURCE", "");

				if (orderSrc != "")
				{
					Enum.TryParse(orderSrc, out tos);
				}

				var host = RobotUtils.Current;

				var tradeDirection = true;

				// A TradeDirection of "1" means long and any other value means short. The "-2"
				// default stands for absent, in which case the strategy's Long decides. Example:
				// "0" gives a SELL entry.
				string sDir = rowData.GetAsString("TradeDirection", "-2");
				if (sDir != "-2")
					tradeDirection = sDir == "1";
				else
					tradeDirection = strategy.Long;

				var trades = new List<TradeOrder>();
				#region Sanity Checks
				// A zero share count ends the call with a message, and nothing is sent or counted.
				if (GetShares(rowData, strategy, (double)instrument.MinMove) == 0)
				{
					SendMessage("[SubmitOrders] Order size is zero for " + instrument.Symbol + " so skipping.  RowData was: " + rowData.ToString(), "Alpaca Manager");
					return;
				}
                #endregion Sanity Checks

                var request = new BrokerOrderRequest
				{
					Macro = "ENTER_POSITION",
					Orders = new List<BrokerOrder>()
				};

				// The entry is typed bracket, and its exits travel as separate simple orders in
				// the same request.
				var entryOrder = new BrokerOrder
				{
					tiUser = _userName,
					brokerAccountIdentifier = account.Name,
					securityType = "EQ",
					orderType = "bracket",
					term = strategy.TimeInForce,
					orderAction = tradeDirection ? "BUY" : "SELL",
					orderedQuantity = GetShares(rowData, strategy, (double)instrument.MinMove),
					symbol = instrument.Symbol,
					strategyName = strategy.Name,
					outsideRegularTradingHours = (strategy == null ? false : strategy.OutsideRth)
				};

				var goodForSeconds = GetGoodForSeconds(rowData, strategy);
				if (goodForSeconds != null)
					entryOrder.goodTillTime = ServerFormats.ToUtc(ServerFormats.Now.AddSeconds(strategy.LimitGoodForSeconds));

				var entryType = rowData.GetAsString("ENTRY_ORDER_TYPE", "");
				// An entry type in the row (LMT, STP or STPLMT) wins. An empty value falls back to
				// the strategy's TradeEntryType, and anything else gives a market entry. Example:
				// an empty row value with a StopLimit strategy sets both the stop and the limit
				// price.
				if ((entryType == "" && strategy.TradeEntryType == EvvoTia.TradeEntryType.Limit) || entryType == "LMT")
				{
					entryOrder.priceType = PriceType(TradeType.Limit);
					entryOrder.limitPrice = GetLimitPrice(rowData, strategy, (double)instrument.MinMove);
				}
				else if ((entryType == "" && strategy.TradeEntryType == EvvoTia.TradeEntryType.Stop) || entryType == "STP")
				{
					entryOrder.priceType = PriceType(TradeType.Stop);
					entryOrder.stopPrice = GetEntryStopPrice(rowData, strategy, (double)instrument.MinMove);
				}
				else if ((entryType == "" && strategy.TradeEntryType == EvvoTia.TradeEntryType.StopLimit) || entryType == "STPLMT")
				{
					entryOrder.priceType = PriceType(TradeType.StopLimit);
					entryOrder.stopPrice = GetEntryStopPrice(rowData, strategy, (double)instrument.MinMove);
					entryOrder.limitPrice = GetLimitPrice(rowData, strategy, (double)instrument.MinMove);
				}
				else // Market
				{
					entryOrder.priceType = PriceType(TradeType.Market);
				}


				request.Orders.Add(entryOrder);
				// Written with the source "fileonly"; the price shown is 0 when the entry has no
				// limit price.
				SendMessage("Sending orders for " + entryOrder.symbol + " using quantity of " + entryOrder.orderedQuantity.ToString() + ", positionsizevalue=" + strategy.PositionSizeValue.ToString() + ", price=" + entryOrder.limitPrice.GetValueOrDefault().ToString(), "fileonly");


				// Example: symbol XYZ gives "XYZ-OCA-" followed by the current server time in
				// whole seconds.
				string ocaName = instrument.Symbol + "-OCA-" + ServerFormats.ToTimeT(ServerFormats.Now).ToString();

				// Each exit below is added only when its helper returns a value. Each is placed on
				// the side opposite the entry, through GetOrderAction with !tradeDirection, and
				// its price is rounded to two decimals.
				var trailingStopPrice = GetTrailingStopPrice(rowData, strategy, (double)instrument.MinMove);
				if (trailingStopPrice != null)
				{
					request.Orders.Add(new BrokerOrder
					{
						tiUser = _userName,
						brokerAccountIdentifier = account.Name,
						isEntry = false,
						securityType = "EQ",
						orderType = "simple",
						term = strategy.TimeInForce,
						orderAction = GetOrderAction(!tradeDirection, false),
						orderedQuantity = entryOrder.orderedQuantity,
						priceType = PriceType(TradeType.TrailingStop),
						trailPrice = Math.Round(trailingStopPrice.Value, 2),
						symbol = instrument.Symbol,
						ocaGroup = ocaName,
						strategyName = strategy.Name,
						outsideRegularTradingHours = (strategy == null ? false : strategy.OutsideRth)
					});

					SendMessage("Using trailing stop order with price of " + trailingStopPrice.Value.ToString() + " for " + instrument.Symbol + ", minmove=" + instrument.MinMove.Value.ToString() + ", offset=" + strategy.TrailingStopOffset.ToString() + ", type=" + strategy.TrailingStopType.ToString(), "Alpaca Manager");
				}

				var stopPrice = GetStopPrice(rowData, strategy, (double)instrument.MinMove);
				if (stopPrice != null)
				{
					request.Orders.Add(new BrokerOrder
					{
						tiUser = _userName,
						brokerAccountIdentifier = account.Name,
						isEntry = false,
						securityType = "EQ",
						orderType = "simple",
						term = strategy.TimeInForce,
						orderAction = GetOrderAction(!tradeDirection, false),
						orderedQuantity = entryOrder.orderedQuantity,
						priceType = PriceType(TradeType.Stop),
						stopPrice = Math.Round(stopPrice.Value, 2),
						symbol = instrument.Symbol,
						ocaGroup = ocaName,
						strategyName = strategy.Name,
						outsideRegularTradingHours = (strategy == null ? false : strategy.OutsideRth)
					});
					SendMessage("Got stop price of " + stopPrice.Value.ToString() + " for " + instrument.Symbol + ", minmove=" + instrument.MinMove.Value.ToString() + ", offset=" + strategy.StopLossOffset.ToString() + ", type=" + strategy.StopLossType.ToString(), "fileonly");
				}

				var targetPrice = GetTargetPrice(rowData, strategy, (double)instrument.MinMove);
				if (targetPrice != null)
				{
					request.Orders.Add(new BrokerOrder
					{
						tiUser = _userName,
						brokerAccountIdentifier = account.Name,
						isEntry = false,
						securityType = "EQ",
						orderType = "simple",
						term = strategy.TimeInForce,
						orderAction = GetOrderAction(!tradeDirection, false),
						orderedQuantity = entryOrder.orderedQuantity,
						priceType = PriceType(TradeType.Limit),
						limitPrice = Math.Round(targetPrice.Value, 2),
						symbol = instrument.Symbol,
						ocaGroup = ocaName,
						strategyName = strategy.Name,
						outsideRegularTradingHours = (strategy == null ? false : strategy.OutsideRth)
					});

					SendMessage("Using target order with price of " + targetPrice.Value.ToString() + " for " + instrument.Symbol + ", minmove=" + instrument.MinMove.Value.ToString() + ", offset=" + strategy.TargetOffset.ToString() + ", type=" + strategy.TargetType.ToString(), "Alpaca Manager");
				}

				// A time stop becomes a market exit that is good after the given time. A time
				// already past is reported to the user, and that exit is left out while the rest
				// of the request is still sent.
				var date = GetTimeStopDate(rowData, strategy);
				if (date != null)
				{
					if (date >= ServerFormats.Now)
					{
						request.Orders.Add(new BrokerOrder
						{
							tiUser = _userName,
							brokerAccountIdentifier = account.Name,
							isEntry = false,
							securityType = "EQ",
							orderType = "simple",
							goodAfterTime = ServerFormats.ToUtc(date),
							term = strategy.TimeInForce,
							orderAction = GetOrderAction(!tradeDirection, false),
							orderedQuantity = entryOrder.orderedQuantity,
							priceType = PriceType(TradeType.Market),
							symbol = instrument.Symbol,
							ocaGroup = ocaName,
							strategyName = strategy.Name,
							outsideRegularTradingHours = (strategy == null ? false : strategy.OutsideRth)
						});
					}
					else
					{
						MessageSent.Invoke(this, string.Format("Time Stops must be set for a future Date/Time, TimeStop Date/Time: {0:G}, Current Date/Time {1:G}", date, DateTime.Now), BROKER + " Manager", false);
					}
				}

				Task.Run(async () => { return await _client.PlaceOrders(request); });

				// save sent orders for local access
				strategy.TradesSoFarToday++;
				// SentOrders counts sends per instrument, starting at 1, and the instrument is
				// then taken out of OrdersBeingSent.
				if (!strategy.SentOrders.ContainsKey(instrument))
					strategy.SentOrders.Add(instrument, 1);
				else
					strategy.SentOrders[instrument]++;
				if (strategy.OrdersBeingSent.Contains(instrument))
					strategy.OrdersBeingSent.Remove(instrument);
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
		}

		public bool SupportsImmediateReversal()
		{
			return true;
		}

		public bool SupportsAllocationProfiles()
		{
			return false;
		}

		public void AddAccount(string name, int value) { }

		public void DeleteAccount(int accountId) { }

		/// <summary>
		/// Raises five AccountUpdated events per message, one per figure, then updates average cost
		/// and realized profit for each position the host returns. Share counts are not touched
		/// here; only fills in onOrderMessage change them. An average open price of exactly zero
		/// leaves the stored cost unchanged.
		/// </summary>
		private void onAccountMessage(AccountMessage accountMessage)
		{
			try
			{
				var host = RobotUtils.Current;

				var brokerAccount = accountMessage.Account;

				Account account = host?.GetAccount(accountMessage.Account.account_identifier);

				AccountUpdated?.Invoke(this, account, AccountUpdateType.AccountValue, brokerAccount.account_value);
				AccountUpdated?.Invoke(this, account, AccountUpdateType.RealizedProfit, brokerAccount.realized_profit_loss);
				AccountUpdated?.Invoke(this, account, AccountUpdateType.UnrealizedProfit, brokerAccount.unrealized_profit_loss);
				AccountUpdated?.Invoke(this, account, AccountUpdateType.BuyingPower, brokerAccount.buying_power);
				AccountUpdated?.Invoke(this, account, AccountUpdateType.AvailableFunds, brokerAccount.available_funds);

				foreach (var brokerPosition in brokerAccount.Positions ?? Enumerable.Empty<BrokerPosition>())
				{
					var position = host?.GetPosition(brokerPosition.symbol, this, account);
					if (position != null)
					{
						if (brokerPosition.average_open_price != 0)
							position.AverageCost = brokerPosition.average_open_price.GetValueOrDefault();
						position.RealizedProfit = brokerPosition.realized_profit_loss.GetValueOrDefault();
						PositionUpdated?.Invoke(this, position);
					}
				}
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
		}

			

		/// <summary>
		/// Turns a broker order into a TradeOrder, attaches it to its host position, appends it to
		/// _orders, and raises OrderCreated and then OrderUpdated. Timestamps are marked
		/// Unspecified before conversion. The local id falls back to the broker id when absent.
		/// When a broker order number exists, OrderId and LocalOrderId get a dot and that number
		/// appended (id A with number 7 becomes A.7), while BrokerOrderId keeps the bare id.
		/// </summary>
		private TradeOrder AddOrder(ITradingHost host, Account account, BrokerOrder brokerOrder)
		{
			SetDateTimeKind(brokerOrder, DateTimeKind.Unspecified);

			var order = new TradeOrder
			{
				Broker = this,
				Account = account,
				BrokerOrderId = brokerOrder.brokerOrderId,
				OrderId = brokerOrder.brokerOrderId,
				LocalOrderId = !string.IsNullOrEmpty(brokerOrder.localOrderId) ? brokerOrder.localOrderId : brokerOrder.brokerOrderId,
				ParentId = brokerOrder.brokerParentOrderId,
				TradeType = GetCyleNiaTradeType(brokerOrder.priceType),
				TimeInForce = brokerOrder.term,
				Created = ServerFormats.FromUtc(brokerOrder.createdWhen),
				Buy = IsBuyFromBrokerOrderAction(brokerOrder.orderAction),
				Shares = brokerOrder.orderedQuantity.GetValueOrDefault(),
				FilledShares = brokerOrder.filledQuantity.GetValueOrDefault(),
				Status = GetCyleNiaTradeOrderStatus(brokerOrder.orderStatus),
				GoodAfterTime = ServerFormats.FromUtc(brokerOrder.goodAfterTime),
				GoodUntilTime = ServerFormats.FromUtc(brokerOrder.goodTillTime),
				Symbol = brokerOrder.symbol,
				Instrument = new Instrument(brokerOrder.symbol, "STK"),
				IsEntryOrder = brokerOrder.isEntry,
				EntryMethod = brokerOrder.entryMethod
			};

			if (!string.IsNullOrEmpty(brokerOrder.errorMessage))
				order.ErrorReason = brokerOrder.errorMessage;

			// The strategy is looked up by name only when the host is a Robot; otherwise the order
			// has none.
			if(host is Robot robot)
			{
				var strategy = robot.GetStrategyByName(brokerOrder.strategyName);
				if (strategy != null)
					order.TradingStrategy = strategy;
			}

			// Prices are chosen by type. Stop-limit reads both prices directly, stop and limit
			// orders fall back to the generic price field, and a trailing stop takes offsetValue
			// as its distance.
			if (order.TradeType == TradeType.StopLimit)
			{
				order.StopPrice = brokerOrder.stopPrice.Value;
				order.LimitPrice = brokerOrder.limitPrice.Value;
			}
			if (order.TradeType == TradeType.Stop)
			{
				if(brokerOrder.stopPrice.HasValue)
					order.StopPrice = brokerOrder.stopPrice.Value;
				else if(brokerOrder.price.HasValue)
					order.StopPrice = brokerOrder.price.Value;
			}
			if (order.TradeType == TradeType.Limit)
			{
				if (brokerOrder.limitPrice.HasValue)
					order.LimitPrice = brokerOrder.limitPrice.Value;
				else if(brokerOrder.price.HasValue)
					order.LimitPrice = brokerOrder.price.Value;
			}
			if (order.TradeType == TradeType.TrailingStop)
			{
				order.TrailingStopDistance = brokerOrder.offsetValue.Value;
			}

			if (!String.IsNullOrEmpty(brokerOrder.brokerOrderNumber))
			{
				order.OrderId += "." + brokerOrder.brokerOrderNumber;
				order.LocalOrderId += "." + brokerOrder.brokerOrderNumber;
			}
			order.Updated = ServerFormats.FromUtc(brokerOrder.updatedWhen);
			if (brokerOrder.averageExecutionPrice.HasValue)
				order.FilledPrice = (decimal)brokerOrder.averageExecutionPrice.Value;
			if (!string.IsNullOrEmpty(brokerOrder.ocaGroup))
				order.OcaGroup = getOcaGroup(brokerOrder.ocaGroup);

			// Uses host without a null check; LoadPortfolio calls this only when a host exists.
			order.Position = host.GetPosition(order.Symbol, this, account);
			
			RobotUtils.AttachOrderToPosition(order.Position, order);

            // The list lock covers only the add and is released before the events are raised.
            lock (_orderListLocker) _orders.Add(order);
            OrderCreated?.Invoke(this, order);
            OrderUpdated?.Invoke(this, order);

			return order;
        }

		/// <summary>
		/// Runs on the host's thread after Connected and replaces the order, OCA and execution
		/// collections. It then makes three passes over the accounts. First it raises each account
		/// and then AccountsComplete. Second it reports filled or partly filled orders as
		/// executions, then raises ExecutionsEnd. Third it adds every order and pushes each
		/// position, then raises PositionsEnd. The later passes depend on the first, since they
		/// look accounts up through GetAccount.
		/// </summary>
		private void LoadPortfolio(IEnumerable<BrokerAccount> accounts)
		{
			try
			{
				_orders = new List<TradeOrder>();
				_ocaGroups = new Dictionary<string, OcaGroup>();
				_executions = new List<TradeExecution>();

				var host = RobotUtils.Current;

				foreach (var brokerAccount in accounts)
				{
					// Fractional trading is enabled on every account, with a minimum of 0.10
					// shares and two decimals.
					AccountReceived?.Invoke(this, new Account
					{
						Broker = this,
						Name = brokerAccount.account_identifier,
						BuyingPower = brokerAccount.buying_power,
						AvailableFunds = brokerAccount.available_funds,
						UnrealizedProfit = brokerAccount.unrealized_profit_loss,
						RealizedProfit = brokerAccount.realized_profit_loss,
						AccountValue = brokerAccount.account_value,
						FractionalTrading = new FractionalTrading
						{
							Enabled = true,
							MinimumShares = 0.10m,
							Decimals = 2
						}
					});

				}

				AccountsComplete?.Invoke(this);

				foreach (var brokerAccount in accounts)
				{
					var account = host?.GetAccount(brokerAccount.account_identifier);

					foreach(var brokerOrder in brokerAccount.Orders ?? Enumerable.Empty<BrokerOrder>())
					{
						// Only orders whose symbol still has a position produce executions here.
						if (brokerAccount.Positions != null && brokerAccount.Positions.Any(p => p.symbol == brokerOrder.symbol))
						{
							var status = GetCyleNiaTradeOrderStatus(brokerOrder.orderStatus);
							if (status == TradeOrderStatus.Filled || status == TradeOrderStatus.PartiallyFilled)
							{
								var execution = new TradeExecution
								{
									Account = account,
									Broker = this,
									ExecId = brokerOrder.brokerOrderId,
									Symbol = brokerOrder.symbol,
									Instrument = host?.GetInstrument(brokerOrder.symbol),
									Shares = brokerOrder.filledQuantity.GetValueOrDefault(),
									IsBuy = IsBuyFromBrokerOrderAction(brokerOrder.orderAction),
									OrderId = brokerOrder.brokerOrderId,
									Price = Convert.ToDouble(brokerOrder.averageExecutionPrice),
									Commission = Convert.ToDouble(brokerOrder.estimatedCommission),
									FillTime = ServerFormats.FromUtc(brokerOrder.executedWhen.Value)
								};

								TradeOrder order;
								// _orders was just replaced with an empty list and orders are
								// added only in the next pass, so this lookup finds none during
								// loading.
								lock (_orderListLocker) order = _orders.FirstOrDefault(o => o.OrderId == brokerOrder.brokerOrderId);

								ExecutionReported?.Invoke(this, execution, order);
							}
						}
					}
				}

				ExecutionsEnd?.Invoke(this);

				foreach (var brokerAccount in accounts)
				{
					var account = host?.GetAccount(brokerAccount.account_identifier);
					foreach (var brokerOrder in brokerAccount.Orders ?? Enumerable.Empty<BrokerOrder>())
						if(host != null)
							AddOrder(host, account, brokerOrder);

					foreach (var brokerPosition in brokerAccount.Positions ?? Enumerable.Empty<BrokerPosition>())
					{
						// A symbol the host has no position for gets a new Position, which reaches
						// the host only through PositionUpdated.
						var position = host?.GetPosition(brokerPosition.symbol, this, account);
						if (position == null)
							position = new Position();
						position.Created = ServerFormats.FromUtc(brokerPosition.entry_when);
						position.Broker = this;
						position.Account = account;
						position.Instrument = host?.GetInstrument(brokerPosition.symbol);
						// Shares, realized profit, bought, sold and cost are the broker's, set over
						// whatever the host's position still holds from before a reconnect.
						position.Shares = brokerPosition.shares;
						position.RealizedProfit = brokerPosition.realized_profit_loss.Value;
						position.SharesBought = brokerPosition.shares_bought.GetValueOrDefault();
						position.SharesSold = brokerPosition.shares_sold.GetValueOrDefault();
						position.AverageCost = brokerPosition.average_open_price.Value;

						PositionUpdated?.Invoke(this, position);
					}
				}

				PositionsEnd?.Invoke(this);
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
				// On failure the manager is marked unconnected, Connected is raised once more and
				// the error text is passed to the user.
				_connected = false;
				Connected.Invoke(this);
				MessageSent.Invoke(this, ex.Message, BROKER + " Manager", false);
			}
		}

		/// <summary>
		/// Builds a key from the symbol, a side character and the share count. It returns the
		/// shared group only for submitted or pending-submit orders; other statuses and any error
		/// return null.
		/// </summary>
		private OcaGroup getOcaGroup(TradeOrder tradeOrder)
		{
			try
			{
				string Symbol = string.Format("{0}.{1}.{2}", tradeOrder.Instrument.Symbol, tradeOrder.Buy == true ? Convert.ToChar(66) : Convert.ToChar(83), tradeOrder.Shares);

				if (tradeOrder.Status == TradeOrderStatus.Submitted || tradeOrder.Status == TradeOrderStatus.PendingSubmit)
				{
					if (!_ocaGroups.ContainsKey(Symbol))
						_ocaGroups.Add(Symbol, new OcaGroup(Symbol));
					return _ocaGroups[Symbol];
				}
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
			return null;
		}

		/// <summary>
		/// Returns the single OcaGroup for a name, creating it on first use, all under the list
		/// lock. Errors give null.
		/// </summary>
		private OcaGroup getOcaGroup(string name)
		{
			try
			{
				lock (_orderListLocker)
				{
					if (!_ocaGroups.ContainsKey(name))
						_ocaGroups.Add(name, new OcaGroup(name));
					return _ocaGroups[name];
				}
			}
			catch (Exception ex)
			{
				TILogger.Error(ex.Message, ex, BROKER, "", null);
			}
			return null;
		}

		/// <summary>
		/// Returns the strategy of the newest order, by Created, for the same symbol and account,
		/// or null when no such order is loaded.
		/// </summary>
		private TradingStrategy GetStrategyIfPossible(Instrument instrument, Account account)
		{
			TradingStrategy ret = null;
			List<TradeOrder> ords;
			lock (_orderListLocker) ords = _orders.Where(x => x.Instrument != null && x.Instrument.Symbol == instrument.Symbol && x.Account == account).ToList();
			if (ords.Count() > 0)
			{
				ret = ords.OrderByDescending(x => x.Created).First().TradingStrategy;
			}

			return ret;
		}


		/// <summary>
		/// Handles each order stream message under _orderActionLocker. It finds the order by broker
		/// id, or, for a message converted from a local order, by its local id, after which it
		/// renames the order to the broker id. It then switches on the action. Unknown orders are
		/// added through AddOrder for rejected, acceptance, open and fill actions.
		/// </summary>
		private void onOrderMessage(OrderMessage orderMessage)
		{
			lock (_orderActionLocker)
			{
				try
				{
					SetDateTimeKind(orderMessage.Order, DateTimeKind.Unspecified);

					TradeOrder thisOrder = null;
					var host = RobotUtils.Current;
					var account = host.GetAccount(orderMessage.Order.brokerAccountIdentifier);

					lock (_orderListLocker) thisOrder = _orders?.FirstOrDefault(o => o.OrderId == orderMessage.Order.brokerOrderId);
					// Example: an order sent with local id 12 is found by 12 and its OrderId
					// becomes the broker id, so later messages match it directly.
					if (thisOrder == null && orderMessage.Order.convertFromLocal)
					{
						lock (_orderListLocker) thisOrder = _orders?.FirstOrDefault(o => o.OrderId == orderMessage.Order.localOrderId);
						if (thisOrder != null)
						{
							thisOrder.OrderId = orderMessage.Order.brokerOrderId;
						}
					}

					switch (orderMessage.Action)
					{
						case "REJECTED":
							if (thisOrder == null)
							{
								AddOrder(host, account, orderMessage.Order);
							}
							else
							{
								// A rejection of a known order keeps the entry, records the
								// broker's error text and marks it Rejected.
								thisOrder.ErrorReason = orderMessage.Order.errorMessage;
								thisOrder.Status = TradeOrderStatus.Rejected;
								OrderUpdated?.Invoke(this, thisOrder);
							}
							break;
						case "ACCEPTED":
						case "NEW":
						case "PENDING_NEW":
						case "HELD":
							if (thisOrder == null)
							{
								thisOrder = AddOrder(host, account, orderMessage.Order);
							}
							else
							{
								var status = GetCyleNiaTradeOrderStatus(orderMessage.Order.orderStatus);
								// Status only moves upward in enum number, so a message carrying a
								// lower-numbered status does not move the order back.
								if ((int)status > (int)thisOrder.Status)
								{
									thisOrder.Status = status;
									OrderUpdated?.Invoke(this, thisOrder);
								}
							}
							break;
						case "OPEN":
							if (thisOrder == null)
							{
								thisOrder = AddOrder(host, account, orderMessage.Order);
							}
							else
							{
								// OPEN sets Submitted directly, without the upward-only check used
								// for the acceptance actions.
								thisOrder.Status = TradeOrderStatus.Submitted;

								OrderUpdated?.Invoke(this, thisOrder);
							}
							break;

						// Copies the new parent id, prices, times, quantity and status onto the
						// existing order before a single update is raised.
						case "ORDER_MODIFIED":
							thisOrder.ParentId = orderMessage.Order.brokerParentOrderId;
							thisOrder.StopPrice = orderMessage.Order.stopPrice;
							thisOrder.LimitPrice = orderMessage.Order.limitPrice;
							thisOrder.GoodAfterTime = ServerFormats.FromUtc(orderMessage.Order.goodAfterTime);
							thisOrder.GoodUntilTime = ServerFormats.FromUtc(orderMessage.Order.goodTillTime);
							thisOrder.Shares = orderMessage.Order.orderedQuantity.GetValueOrDefault();
							thisOrder.Status = GetCyleNiaTradeOrderStatus(orderMessage.Order.orderStatus);

							OrderUpdated?.Invoke(this, thisOrder);
							break;

						case "CANCELED":
						case "CANCELLED":
						case "EXPIRED":
							// The OCA link is cleared and a last update is raised before the order
							// leaves the list, so listeners see the final Cancelled status.
							if (thisOrder != null)
							{
								thisOrder.Status = TradeOrderStatus.Cancelled;
								thisOrder.OcaGroup = null;
								OrderUpdated?.Invoke(this, thisOrder);
								lock (_orderListLocker) _orders.Remove(thisOrder);
							}

							break;
						case "PENDING_CANCEL":
							if (thisOrder != null)
							{
								thisOrder.Status = TradeOrderStatus.PendingCancel;

								OrderUpdated?.Invoke(this, thisOrder);
							}
							break;

						case "EXECUTED":
						case "FILL":
						case "FILLED":
						case "PARTIALLY_FILLED":
							/*  Should be the only section that modified Order/Position Quantities from actual executions
							 */
							var position = host.GetPosition(orderMessage.Order.symbol, this, account);
							// The order's FilledShares takes filledQuantity, while the position
							// moves by executionQuantity. Example: a SELL message with an
							// execution quantity of 40 on a 100-share position leaves 60 shares
							// and adds 40 to SharesSold.
							var filledShares = orderMessage.Order.filledQuantity.GetValueOrDefault();
							var executedShares = orderMessage.Order.executionQuantity.GetValueOrDefault();
							var executedPrice = orderMessage.Order.averageExecutionPrice.Value;

							// A flat position takes the fill time as its start and the fill price
							// as its average cost. Later fills leave AverageCost as it is.
							if (position.Shares == 0)
							{
								if (orderMessage.Order.executedWhen.HasValue)
									position.Created = ServerFormats.FromUtc(orderMessage.Order.executedWhen.Value);
								position.AverageCost = executedPrice;
							}

							if (thisOrder == null)
							{
								thisOrder = AddOrder(host, account, orderMessage.Order);
							}
							// A position that this fill opens takes its order's entry method, as the
							// paper broker's positions carry theirs (the Money Machine's exit price).
							if (position.Shares == 0)
								position.EntryMethod = thisOrder.EntryMethod;
							// The position's strategy follows the newest loaded order for this
							// symbol and account, when that order has one.
							var stratEnt = GetStrategyIfPossible(thisOrder.Instrument, account);
							if (stratEnt != null)
							{
								position.Strategy = stratEnt;
							}

							thisOrder.FilledShares = filledShares;
							thisOrder.FilledPrice = executedPrice;
                            thisOrder.Updated = orderMessage.Order.executedWhen.HasValue ? ServerFormats.FromUtc(orderMessage.Order.executedWhen.Value) : ServerFormats.FromUtc(orderMessage.Order.updatedWhen);

							// The fill's price is set before its status: a listener that acts on
							// the filled status reads the price at once.
							if (orderMessage.Action == "PARTIALLY_FILLED")
								thisOrder.Status = TradeOrderStatus.PartiallyFilled;
							else
								thisOrder.Status = TradeOrderStatus.Filled;


                            OrderUpdated?.Invoke(this, thisOrder);

							position.Account = account;
							position.Broker = this;
							// Only BUY and BUY_TO_COVER add shares, and every other action
							// subtracts. IsBuyFromBrokerOrderAction, by contrast, treats unknown
							// actions as buys.
							if (orderMessage.Order.orderAction == "BUY" || orderMessage.Order.orderAction == "BUY_TO_COVER")
							{
								position.Shares += executedShares;
								position.SharesBought += executedShares;
							}
							else
							{
								position.Shares -= executedShares;
								position.SharesSold += executedShares;
							}

							// Called after the share counts change and before PositionUpdated is
							// raised.
							host.RemovePositionFromPendingActionsList(position);

							PositionUpdated?.Invoke(this, position);

							// ExecId is the message's execution id as text, and FillTime is the
							// order's Updated value set above.
							var execution = new TradeExecution
							{
								Account = account,
								Broker = this,
								ExecId = string.Format("{0}", orderMessage.Order.executionId),
								Symbol = orderMessage.Order.symbol,
								Instrument = host.GetInstrument(orderMessage.Order.symbol),
								Shares = orderMessage.Order.executionQuantity.GetValueOrDefault(),
								IsBuy = IsBuyFromBrokerOrderAction(orderMessage.Order.orderAction),
								OrderId = orderMessage.Order.brokerOrderId,
								Price = Convert.ToDouble(orderMessage.Order.averageExecutionPrice),
								Commission = Convert.ToDouble(orderMessage.Order.estimatedCommission),
								FillTime = thisOrder.Updated
							};

							// Kept in _executions until Disconnect clears it.
							_executions.Add(execution);

							ExecutionReported?.Invoke(this, execution, thisOrder);
							break;

						case "ERROR":
							// ERROR is only reported to the user; the order's status is left as it
							// was.
							MessageSent.Invoke(this, "Order (" + orderMessage.Order.symbol + " - " + orderMessage.Order.brokerOrderId + ") : " + orderMessage.Message, BROKER + " Manager", false);
							break;

					}
				}
				catch (Exception ex)
				{
					TILogger.Error(ex.Message, ex, BROKER, "", null);
				}
			}
		}

		/// <summary>
		/// Marks the broker's timestamps as the given kind without shifting their values; the
		/// nullable ones are changed only when present.
		/// </summary>
		private void SetDateTimeKind(BrokerOrder brokerOrder, DateTimeKind dateTimeKind)
		{
			brokerOrder.createdWhen = DateTime.SpecifyKind(brokerOrder.createdWhen, dateTimeKind);
			brokerOrder.updatedWhen = DateTime.SpecifyKind(brokerOrder.updatedWhen, dateTimeKind);
			if (brokerOrder.executedWhen.HasValue)
				brokerOrder.executedWhen = DateTime.SpecifyKind(brokerOrder.executedWhen.Value, dateTimeKind);
			if (brokerOrder.goodAfterTime.HasValue)
				brokerOrder.goodAfterTime = DateTime.SpecifyKind(brokerOrder.goodAfterTime.Value, dateTimeKind);
			if (brokerOrder.goodTillTime.HasValue)
				brokerOrder.goodTillTime = DateTime.SpecifyKind(brokerOrder.goodTillTime.Value, dateTimeKind);
		}

		private DalneVia.Models.LogHeader LogHeader(string message = null, object data = null)
		{
			return _client.GetIntegfaceLogHeader(message, data);
		}


		private void SendMessage(string message, string source = "Alpaca Manager")
		{
			MessageSent?.Invoke(this, message, source, false);
		}

		/// <summary>
		/// The file version of this assembly, passed to the client at Connect; it is null when the
		/// file has no version resource.
		/// </summary>
		private string version()
		{
			var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			return info.FileVersion;
		}

		/// <summary>
		/// Maps the source's enum name to a request macro, and any source not listed, including
		/// Unknown, gives DEFAULT. Example: ai_exit gives FLATTEN_POSITION.
		/// </summary>
		public string GetMacroAction(TradeOrderSource tradeOrderSource)
		{
			switch (tradeOrderSource.ToString())
			{
				case "button_double":
					{
						return "DOUBLE_POSITION";
					}
				case "button_half":
					{
						return "HALF_POSITION";
					}
				case "button_flatten":
				case "button_limit_out":
				case "ai_exit":
					{
						return "FLATTEN_POSITION";
					}
				case "button_reverse":
					{
						return "REVERSE_POSITION";
					}
				case "add_stop":
				case "add_target":
					{
						return "ADD_EXIT_ORDER_TO_POSITION";
					}
				default:
					{
						return "DEFAULT";
					}
			}
		}

		/// <summary>
		/// The result depends only on buy: true gives BUY and false gives SELL, whatever entryOrder
		/// is.
		/// </summary>
		public string GetOrderAction(bool buy, bool entryOrder)
		{
			if (buy && entryOrder)
				return "BUY";
			else if (buy && !entryOrder)
				return "BUY";
			else if (!buy && entryOrder)
				return "SELL";
			else if (!buy && !entryOrder)
				return "SELL";
			else return string.Empty;
		}

		/// <summary>
		/// Matches on the lower-cased enum name, so StopLimit becomes "stoplimit" and maps to
		/// stop_limit. Any other type is sent as market.
		/// </summary>
		public string PriceType(TradeType tradeType)
		{
			switch (tradeType.ToString().ToLower())
			{
				case "market":
					return "market";
				case "limit":
					return "limit";
				case "stop":
					return "stop";
				case "stoplimit":
					return "stop_limit";
				case "trailingstop":
					return "trailing_stop";

				default:
					return "market";
			}
		}

		/// <summary>
		/// Maps each entry type to the trade type of the same name; anything else gives Market.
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

		/// <summary>
		/// Upper-cases the action and turns spaces into underscores first, so "sell short" counts
		/// as SELL_SHORT. Only the four sell spellings return false, and unknown actions count as
		/// buys. A null action throws.
		/// </summary>
		private bool IsBuyFromBrokerOrderAction(string orderAction)
		{
			switch (orderAction.ToUpper().Replace(" ", "_"))
			{
				case "SELL_OPEN":
				case "SELL":
				case "SELL_SHORT":
				case "SELL_CLOSE":
					return false;

				case "BUY":
				case "BUY_TO_COVER":
				case "BUY_OPEN":
				case "BUY_CLOSE":
				default:
					return true;
			}
		}

		/// <summary>
		/// Normalises incoming price types the same way. Only TRAILING_STOP_CNST maps to
		/// TrailingStop, and unlisted types become Market.
		/// </summary>
		private TradeType GetCyleNiaTradeType(string tradeType)
		{
			switch (tradeType.ToUpper().Replace(" ", "_"))
			{
				case "MARKET":
					return TradeType.Market;
				case "LIMIT":
					return TradeType.Limit;
				case "STOP":
					return TradeType.Stop;
				case "STOP_LIMIT":
					return TradeType.StopLimit;
				case "TRAILING_STOP_CNST":
					return TradeType.TrailingStop;
				
				default:
					return TradeType.Market;
			}
		}

		/// <summary>
		/// Normalised like the other mappers. REPLACED and CANCEL_REQUESTED count as Cancelled,
		/// DONE_FOR_DAY counts as Filled, and any unlisted status becomes PendingSubmit. Example:
		/// "Partially Filled" gives PartiallyFilled.
		/// </summary>
		private TradeOrderStatus GetCyleNiaTradeOrderStatus(string status)
		{
			switch (status.ToUpper().Replace(" ", "_"))
			{
				case "ACCEPTED":
					return TradeOrderStatus.Accepted;
				case "PENDING_CANCEL":
					return TradeOrderStatus.PendingCancel;
				case "HELD":
					return TradeOrderStatus.Held;
				case "CANCELED":
				case "REPLACED":
				case "CANCELLED":
				case "CANCEL_REQUESTED":
				case "EXPIRED":
					return TradeOrderStatus.Cancelled;
				case "FILLED":
				case "DONE_FOR_DAY":
					return TradeOrderStatus.Filled;
				case "PARTIALLY_FILLED":
					return TradeOrderStatus.PartiallyFilled;
				case "OPEN":
					return TradeOrderStatus.Submitted;
				case "REJECTED":
					return TradeOrderStatus.Rejected;
				case "NEW":
				case "PENDING_NEW":
					return TradeOrderStatus.New;
				default:
					return TradeOrderStatus.PendingSubmit;
			}
		}
	}
}
