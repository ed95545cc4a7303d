/*
 * Keeps the robot window's trading views in step with its shared state and turns order-entry
 * tickets into broker orders. Account lists are pushed into tabbed grids, floating grid windows
 * and order-entry windows whenever privacy mode is applied. New order-entry windows get the shared
 * _accounts, _positions and _instruments and have their symbol and submit events wired to handlers
 * here; a symbol entry subscribes to trade quotes, and incoming quotes are forwarded as price
 * ticks while connected. A ticket submission is checked, tied to a strategy, packed into row data
 * and sent through the account's broker, mostly under _tradeLock. Bracket exits can later be
 * attached to an order found in _orders by its local id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using CefSharp.WinForms;
using LumenWorks.Framework.IO.Csv;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using static CyleNia.TIProData.TopListRequest;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using Instrument = CyleNia.MiscSupport.Instrument;
using TabControl = System.Windows.Forms.TabControl;
using WinTimer = System.Windows.Forms.Timer;

namespace EvvoTia
{
	/// <summary>
	/// The object that acts like a robot: It sends signals to the broker.
	/// </summary>
	public partial class Robot : Form, CyleNia.TIProGUI.ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged,
		Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver,
		ITradingHost
	{
		/// <summary>
		/// Runs UpdateAccountPrivacy first and then hands the same _accounts reference to every
		/// grid and order-entry window, so they all see the list after that call; the whole body
		/// runs inside InvokeIfRequired because it touches WinForms controls and open forms.
		/// </summary>
		private void ApplyPrivacyMode()
		{
			this.InvokeIfRequired(() =>
			{
				UpdateAccountPrivacy(_privacyMode);

				//
				// TITabPageWithSingleControl Lists
				//

				foreach (TITabPageWithSingleControl x in _childControls)
				{
					// _childControls can hold null slots, which are skipped; a page whose control
					// is not the grid type its WidgetType implies is also left untouched by the
					// pattern checks below.
					if (x == null) continue;
					if (x.WidgetType == BrokerManagerWidget.Positions)
					{
						if (x.TheControl is PositionsGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.Strategies)
					{
						if (x.TheControl is StrategyGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.Executions)
					{
						if (x.TheControl is ExecutionsGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.Orders)
					{
						if (x.TheControl is OrdersGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.Holly)
					{
						if (x.TheControl is HollyGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.Accounts)
					{
						if (x.TheControl is AccountsGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
					else if (x.WidgetType == BrokerManagerWidget.MoneyMachineMessages)
					{
						if (x.TheControl is MoneyMachineMessagesGrid grid)
						{
							grid.Accounts = _accounts;
						}
					}
				}

				//
				// FormWithSingleControl Lists
				//

				foreach (var x in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
				{
					if (x is FormWithSingleControl singleControlForm)
					{
						// Update SingleControl Positions
						if (singleControlForm.WidgetType == BrokerManagerWidget.Positions)
						{
							if (singleControlForm.TheControl is PositionsGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.Strategies)
						{
							if (singleControlForm.TheControl is StrategyGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.Executions)
						{
							if (singleControlForm.TheControl is ExecutionsGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.Orders)
						{
							if (singleControlForm.TheControl is OrdersGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.Holly)
						{
							if (singleControlForm.TheControl is HollyGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.Accounts)
						{
							if (singleControlForm.TheControl is AccountsGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
						else if (singleControlForm.WidgetType == BrokerManagerWidget.MoneyMachineMessages)
						{
							if (singleControlForm.TheControl is MoneyMachineMessagesGrid grid)
							{
								grid.Accounts = _accounts;
							}
						}
					}
				}

				//
				// Order Entry Lists
				//

				foreach (var x in Application.OpenForms.OfType<OrderEntryForm>().Where(x => !x.IsDisposed).ToList())
				{
					x.Accounts = _accounts;
				}

				// Updates title too
				UpdateWindowTitle();
			});
		}

		private void SaveAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Records the use case before saving this window's layout to DEFAULT_FILENAME in the
			// layout manager's directory, so that file is overwritten on each save.
			GuiEnvironment.RecordUseCase("Alert.RightClick.SaveDefault", _sendManager);
			var filePath = LayoutManager.Instance().Directory + "\\" + DEFAULT_FILENAME;
			LayoutManager.Instance().SaveOne(this, filePath);
		}

		#region Save Util

		/// <summary>
		/// Builds a new XML document with a single LAYOUT root, lets the saveable object write
		/// itself under it, and writes the file into the layout directory under the given name. Any
		/// exception from building or writing is caught here and not passed on, so callers get no
		/// signal of success or failure.
		/// </summary>
		public static void SaveToolLayoutToFile(IRobotSaveable robotSaveable, string fileName)
		{
			try
			{
				var filePath = LayoutManager.Instance().Directory + "\\" + fileName;
				var XMLDoc = new XmlDocument();
				var root = XMLDoc.CreateElement("LAYOUT");
				XMLDoc.AppendChild(root);
				robotSaveable.Save(root);
				XMLDoc.Save(filePath);
			}
			catch (Exception ex)
			{
				var x = ex.StackTrace;
			}
		}

		#endregion

		private void SaveToCloudToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveToCloud.DoIt(ConnectionMaster.SendManager, this);
		}

		/// <summary>
		/// Treats both single-control grid windows and TradeEntry windows as belonging to the
		/// robot; any other form returns false.
		/// </summary>
		private bool FormIsRobotWindow(Form form)
		{
			var formWithSingleControl = form as FormWithSingleControl;
			if (formWithSingleControl != null)
			{
				return true;
			}

			var tradeEntry = form as TradeEntry;
			if (tradeEntry != null)
			{
				return true;
			}

			return false;
		}

		private void accountsGridToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens the accounts grid as a tab in this window; the handler below opens the same
			// widget as a separate window.
			StartWidget(BrokerManagerWidget.Accounts, BrokerManagerWidgetStartType.Tab);
		}

		private void accountsGridToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			StartWidget(BrokerManagerWidget.Accounts, BrokerManagerWidgetStartType.Window);
		}

		#region Order Entry

		private void orderEntryNewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// ShowNewOrderEntryControl decides which of the two controls is live, so positions and
			// instruments go only to that one and the matching link method is used after showing.
			var orderEntryForm = new OrderEntryForm();
			if (orderEntryForm.ShowNewOrderEntryControl)
			{
				orderEntryForm.Accounts = _accounts;
				orderEntryForm.OrderEntryControl.Positions = _positions;
				orderEntryForm.OrderEntryControl.Instruments = _instruments;
			}
			else
			{
				orderEntryForm.Accounts = _accounts;
				orderEntryForm.OrderEntry.Positions = _positions;
				orderEntryForm.OrderEntry.Instruments = _instruments;
			}
			// The window is shown before SetWindowOpeningPosition places it relative to this form.
			orderEntryForm.Show();
			GuiEnvironment.SetWindowOpeningPosition(orderEntryForm, this);

			if (orderEntryForm.ShowNewOrderEntryControl)
			{
				LinkToOrderEntry2(orderEntryForm.OrderEntryControl);
			}
			else
			{
				LinkToOrderEntry(orderEntryForm.OrderEntry);
			}
		}

		#endregion

		#region Market Data Service

		/// <summary>
		/// Each handler is removed before being added, so linking the same control twice still
		/// leaves exactly one subscription per event and a submit is not processed twice.
		/// </summary>
		private void LinkToOrderEntry(OrderEntry orderEntry)
		{
			orderEntry.TradeSubmitted -= orderEntry_TradeSubmitted;
			orderEntry.TradeSubmitted += orderEntry_TradeSubmitted;
			orderEntry.SymbolEntered -= orderEntry_SymbolEntered;
			orderEntry.SymbolEntered += orderEntry_SymbolEntered;
		}

		private void LinkToOrderEntry2(OrderEntryControl orderEntryControl)
		{
			orderEntryControl.TradeSubmitted -= orderEntry_TradeSubmitted2;
			orderEntryControl.TradeSubmitted += orderEntry_TradeSubmitted2;
			orderEntryControl.SymbolEntered -= orderEntry_SymbolEntered2;
			orderEntryControl.SymbolEntered += orderEntry_SymbolEntered2;
		}

		/// <summary>
		/// Connection failures are only reported as a message; any exception from AddMessage is
		/// swallowed so the market data callback does not fail.
		/// </summary>
		private void OnConnectionFailed(string connectionMessage)
		{
			try
			{
				AddMessage(connectionMessage, "Market Data Service");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Quotes are forwarded only while Connected and always as security type "STK"; errors
		/// during forwarding are swallowed so one bad quote does not break the feed.
		/// </summary>
		private void OnTradeQuote(TradeQuote tradeQuote)
		{
			try
			{
				if (Connected)
				{
					broker_PriceTick_New(tradeQuote.Symbol, tradeQuote.TradePrice, tradeQuote.Bid, tradeQuote.Ask, tradeQuote.PreviousClosePrice, "STK");
				}
			}
			catch (Exception)
			{
			}
		}

		private void orderEntry_SymbolEntered(OrderEntry orderEntry, string symbol)
		{
			// When symbol linking is paused nothing happens at all: no instrument lookup, no
			// subscription and the ticket's instrument stays as it was.
			if (_symbolLinkingPaused) return;

			var instrument = GetInstrument(symbol, "STK");

			if (MarketDataClient.Created)
			{
				// The subscription is only attempted once the market data client has been created,
				// and it is keyed by "order-entry" for trade quotes.
				MarketDataClient.Instance.SubscribeTradeQuote("order-entry", symbol, DalneVia.Models.MarketDataType.TradeQuotes);
			}

			orderEntry.Instrument = instrument;
		}

		private void orderEntry_SymbolEntered2(OrderEntryControl orderEntryControl, string symbol)
		{
			// Position grids are told about the symbol before the empty-symbol and paused-linking
			// checks, so they follow the ticket even when those checks return early.
			UpdatePositionGridOrderEntrySymbol(symbol);
			if (symbol.DoesNotHaveValue()) return;
			if (_symbolLinkingPaused) return;

			var instrument = GetInstrument(symbol, "STK");

			if (MarketDataClient.Created)
			{
				MarketDataClient.Instance.SubscribeTradeQuote("order-entry", symbol, DalneVia.Models.MarketDataType.TradeQuotes);
			}

			orderEntryControl.Instrument = instrument;
		}

		/// <summary>
		/// Only tabbed position grids in _childControls are updated; position grids in floating
		/// windows are not reached by this loop.
		/// </summary>
		private void UpdatePositionGridOrderEntrySymbol(string symbol)
		{
			foreach (TITabPageWithSingleControl x in _childControls)
			{
				if (x == null) continue;
				if (x.WidgetType == BrokerManagerWidget.Positions)
				{
					if (x.TheControl is PositionsGrid grid)
					{
						grid.SetOrderEntrySymbol(symbol);
					}
				}
			}
		}

		/// <summary>
		/// Handles a submit from the older OrderEntry control. A null or zero share count ends the
		/// handler before any prompt or strategy change, e.g. Shares null gives shares 0 and an
		/// immediate return. Without an account that has a broker, the strategy may still be
		/// updated but no order is sent.
		/// </summary>
		private void orderEntry_TradeSubmitted(OrderEntry orderEntry)
		{
			Account account = null;
			if (orderEntry.OrderAccount != null)
			{
				account = orderEntry.OrderAccount;
			}

			var tradeType = orderEntry.TradeType;
			var buyOrSell = orderEntry.Buy;
			decimal shares = 0;
			if (orderEntry.Shares.HasValue)
			{
				shares = orderEntry.Shares.Value;
			}
			var secType = "STK";

			if (shares == 0)
			{
				return;
			}

			//here check whether this market order will send immediately
			if (tradeType == TradeType.Stop || tradeType == TradeType.Limit || tradeType == TradeType.StopLimit)
			{
				//check whether it will execute right away
				if (_instruments != null && _instruments.ToList().Where(x => x.Symbol != null && x.Symbol == orderEntry.Symbol).Count() > 0)
				{
					// First cannot throw here because the enclosing check has already found at
					// least one instrument with this symbol.
					var instr = _instruments.ToList().Where(x => x.Symbol == orderEntry.Symbol).First();
					if (TradeWillExecuteImmediately(instr, tradeType, buyOrSell, orderEntry.Price, orderEntry.StopPrice))
					{
						if (MessageBox.Show("It seems that this trade will execute immediately.  Are you sure this is correct?  Click OK to submit, or Cancel to cancel.", "Trade will execute immediately", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						{
							// Cancel returns before any strategy is assigned or changed.
							return;
						}
					}
				}
			}

			// Strategy
			var strategy = AssignStrategyToOrder(orderEntry.Symbol, buyOrSell);
			if (strategy != null) // for debug purposes ignoring strategy failing
			{
				// Only a returned strategy whose Id is "1" or "-1" is overwritten with the
				// ticket's symbol, price, time, account, time in force and entry type; any other
				// strategy is passed along unchanged.
				if (strategy.Id == "1" || strategy.Id == "-1")
				{
					strategy.LastSymbol = orderEntry.Symbol;
					var instrument = GetInstrument(strategy.LastSymbol, secType);
					// The last price is copied only when positive, so a missing quote keeps the
					// strategy's previous LastSignalPrice.
					if (instrument.Last > 0)
					{
						strategy.LastSignalPrice = instrument.Last;
					}
					strategy.LastSignalTime = ServerFormats.Now;
					strategy.Account = account;
					strategy.TimeInForce = orderEntry.TimeInForce;
					strategy.LimitGoodForSeconds = orderEntry.LimitGoodForSeconds;
					if (orderEntry.TradeType == TradeType.StopLimit)
						strategy.TradeEntryType = TradeEntryType.StopLimit;
					else if (orderEntry.TradeType == TradeType.Stop)
						strategy.TradeEntryType = TradeEntryType.Stop;
					else if (orderEntry.TradeType == TradeType.Limit)
						strategy.TradeEntryType = TradeEntryType.Limit;
					else if (orderEntry.TradeType == TradeType.Market)
						strategy.TradeEntryType = TradeEntryType.Market;
				}
			}

			// Only the ticket's stop price is stored here; the limit price goes in separately as
			// EntryLimitPrice.
			decimal? stopOrLimitPriceForRowData = null;
			if (orderEntry.StopPrice.HasValue)
			{
				//if stop
				stopOrLimitPriceForRowData = orderEntry.StopPrice.Value;
			}

			var rowdata = new RowData();
			rowdata.Data.Add("SYMBOL", orderEntry.Symbol);
			// TradeDirection is stored as text, "1" for buy and "0" for sell, e.g. a buy ticket
			// adds TradeDirection = "1".
			rowdata.Data.Add("TradeDirection", buyOrSell ? "1" : "0"); // 1 = buy, 0 = sell
			rowdata.Data["TRADE_SOURCE"] = "order_entry";
			rowdata.Data.Add("MANUALLY_INITIATED", "1");
			if (orderEntry.Price != null)
			{
				rowdata.Data.Add("EntryLimitPrice", orderEntry.Price);
			}
			if (stopOrLimitPriceForRowData != null)
			{
				rowdata.Data.Add("EntryStopPrice", stopOrLimitPriceForRowData); // this indicates to BrokerManager that this trade has a stop price
			}
			rowdata.Data.Add("GoodForSeconds", orderEntry.LimitGoodForSeconds);
			if (orderEntry.Shares != null)
			{
				rowdata.Data.Add("TotalShares", shares);
			}

			if (orderEntry.TimeStop != null)
			{
				// The time stop is converted with ServerFormats.ToTimeT before being stored in the
				// row data.
				rowdata.Data.Add("TimeStopTimeT", ServerFormats.ToTimeT(orderEntry.TimeStop));
			}
			if (account != null && account.Broker != null)
			{
				// Holding _tradeLock keeps the existing-position check and the submit together
				// against other code that takes the same lock.
				lock (_tradeLock)
				{
					// A new position with a time stop goes through SubmitOrders with the row data;
					// every other case, including a time stop on a symbol already held, goes
					// through SubmitOrder with the ticket's fields.
					if (orderEntry.TimeStop != null && !IsExistingPosition(orderEntry.Symbol, account))
					{
						var instrument = GetInstrument(orderEntry.Symbol, secType);
						AddMessage("Sending manual trade for " + orderEntry.Symbol + " from " + strategy?.Name + ", rowdata=" + rowdata, "Order Sent");
						account.Broker.SubmitOrders(account, instrument, rowdata, strategy);
					}
					else
					{
						AddMessage("[Order Entry] Sending trade initiated from embedded OEP for " + orderEntry.Symbol + ", buy=" + buyOrSell.ToString() + ", tradetype=" + tradeType + ", shares=" + shares.ToString() + ", limitprice=" + orderEntry.Price.ToString() + ", stopprice=" + orderEntry.StopPrice.ToString(), "Order Entry Submit");
						account.Broker.SubmitOrder(account, orderEntry.Symbol, buyOrSell, tradeType, shares, orderEntry.Price, orderEntry.StopPrice, strategy, null, null, null, orderEntry.GoodUntilTime, null, TradeOrderSource.Unknown, secType, orderEntry.TimeInForce);
					}
				}
			}
		}

		/// <summary>
		/// Converts the control into an OrderEntryModel so that the model overload below holds all
		/// submit logic and can also be called with a model directly.
		/// </summary>
		public void orderEntry_TradeSubmitted2(IOrderEntryControl orderEntryControl)
		{
			var model = OrderEntryModel.CreateFrom(orderEntryControl);
			orderEntry_TradeSubmitted2(model);
		}

		/// <summary>
		/// Handles a submit from the newer control or a model. It follows the older handler but can
		/// skip the prompt, copies stop-loss, target and outside-hours settings into the strategy,
		/// passes an OcaGroup and trade source to the broker, and sends bracket tickets through the
		/// strategy instead of the broker.
		/// </summary>
		public void orderEntry_TradeSubmitted2(OrderEntryModel orderEntryControl)
		{
			Account account = null;
			if (orderEntryControl.OrderAccount != null)
			{
				account = orderEntryControl.OrderAccount;
			}

			var tradeType = orderEntryControl.TradeType;
			var buyOrSell = orderEntryControl.Buy;
			decimal shares = 0;
			if (orderEntryControl.Shares.HasValue)
			{
				shares = orderEntryControl.Shares.Value;
			}
			var secType = "STK";

			if (shares == 0)
			{
				return;
			}

			//here check whether this market order will send immediately
			if (!orderEntryControl.AutoSend.GetValueOrDefault(false))
			{
				if (tradeType == TradeType.Stop || tradeType == TradeType.Limit || tradeType == TradeType.StopLimit)
				{
					//check whether it will execute right away
					if (_instruments != null && _instruments.ToList().Where(x => x.Symbol != null && x.Symbol == orderEntryControl.Symbol).Count() > 0)
					{
						var instr = _instruments.ToList().Where(x => x.Symbol == orderEntryControl.Symbol).First();
						if (TradeWillExecuteImmediately(instr, tradeType, buyOrSell, orderEntryControl.Price, orderEntryControl.StopPrice))
						{
							if (MessageBox.Show("It seems that this trade will execute immediately.  Are you sure this is correct?  Click OK to submit, or Cancel to cancel.", "Trade will execute immediately", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
							{
								// The cancel callback lets the caller react to the user backing
								// out; it is invoked only on this path, not on earlier returns.
								orderEntryControl.OnCanceledExecuteTradeImmediately?.Invoke();
								return;
							}
						}
					}
				}
			}

			// Strategy
			var strategy = AssignStrategyToOrder(orderEntryControl.Symbol, buyOrSell);
			if (strategy != null) // for debug purposes ignoring strategy failing
			{
				if (strategy.Id == "1" || strategy.Id == "-1")
				{
					strategy.LastSymbol = orderEntryControl.Symbol;
					var instrument = GetInstrument(strategy.LastSymbol, secType);
					if (instrument.Last > 0)
					{
						strategy.LastSignalPrice = instrument.Last;
					}
					strategy.LastSignalTime = ServerFormats.Now;
					strategy.Account = account;
					strategy.TimeInForce = orderEntryControl.TimeInForce;
					strategy.LimitGoodForSeconds = orderEntryControl.LimitGoodForSeconds;
					if (orderEntryControl.TradeType == TradeType.StopLimit)
						strategy.TradeEntryType = TradeEntryType.StopLimit;
					else if (orderEntryControl.TradeType == TradeType.Stop)
						strategy.TradeEntryType = TradeEntryType.Stop;
					else if (orderEntryControl.TradeType == TradeType.Limit)
						strategy.TradeEntryType = TradeEntryType.Limit;
					else if (orderEntryControl.TradeType == TradeType.Market)
						strategy.TradeEntryType = TradeEntryType.Market;

					// Stop-loss and target settings are copied only for strategies that passed the
					// Id check above; otherwise their types are reset to None so no earlier
					// settings carry over.
					if (orderEntryControl.StopLossTradeStopLossType != TradeStopLossType.None)
					{
						strategy.StopLossType = orderEntryControl.StopLossTradeStopLossType;
						strategy.StopLossFilter = orderEntryControl.StopLossFilter;
						strategy.StopLossPrice = orderEntryControl.StopLossStopPrice;
						// Because if we use a live price filter, we don't actually have the "price" of the StopLoss order which allows dup check on symbol, account, etc
						strategy.AllowDuplicateOrders = true;
					}
					else
					{
						strategy.StopLossType = TradeStopLossType.None;
					}

					if (orderEntryControl.TargetOrderTradeStopLossType != TradeStopLossType.None)
					{
						strategy.TargetType = orderEntryControl.TargetOrderTradeStopLossType;
						strategy.TargetFilter = orderEntryControl.TargetOrderFilter;
						strategy.TargetPrice = orderEntryControl.TargetOrderPrice;
					}
					else
					{
						strategy.TargetType = TradeStopLossType.None;
					}

					// FillPrePostMarket on the ticket becomes OutsideRth on the strategy.
					strategy.OutsideRth = orderEntryControl.FillPrePostMarket;
				}
			}

			// Row data for this path comes from BuildOrderEntryTradeSubmitted2RowData rather than
			// being assembled inline as in the older handler.
			var rowdata = BuildOrderEntryTradeSubmitted2RowData(orderEntryControl);

			if (account != null && account.Broker != null)
			{
				// A bracket submit needs AssignStrategyToOrder to have returned a strategy; without
				// one nothing is sent and a message is shown. This path also skips
				// _tradeLock.
				if (orderEntryControl.StopLossTradeStopLossType != TradeStopLossType.None || orderEntryControl.TargetOrderTradeStopLossType != TradeStopLossType.None)
				{
					if (strategy == null)
					{
						AddMessage("[Order Entry] No strategy is assigned for " + orderEntryControl.Symbol + ", so the order with stop-loss or target was not sent.", "Order Entry Submit");
						return;
					}
					// ProcessAlert receives the row data, and the strategy's stop-loss and target
					// settings are the ones set above.
					strategy.ProcessAlert(rowdata);
				}
				else
				{
					lock (_tradeLock)
					{
						if (orderEntryControl.TimeStop != null && !IsExistingPosition(orderEntryControl.Symbol, account))
						{
							var instrument = GetInstrument(orderEntryControl.Symbol, secType);
							AddMessage("Sending manual trade for " + orderEntryControl.Symbol + " from " + strategy?.Name + ", rowdata=" + rowdata, "Order Sent");
							account.Broker.SubmitOrders(account, instrument, rowdata, strategy);
						}
						else
						{
							// A null trade source on the model is sent as
							// TradeOrderSource.Unknown.
							var tradeSource = orderEntryControl.TradeOrderSource ?? TradeOrderSource.Unknown;
							AddMessage("[Order Entry] Sending trade initiated from embedded OEP for " + orderEntryControl.Symbol + ", buy=" + buyOrSell.ToString() + ", tradetype=" + tradeType + ", shares=" + shares.ToString() + ", limitprice=" + orderEntryControl.Price.ToString() + ", stopprice=" + orderEntryControl.StopPrice.ToString() + ", ocagroup=" + (orderEntryControl.OcaGroup?.ToString() ?? string.Empty), "Order Entry Submit");
							account.Broker.SubmitOrder(account, orderEntryControl.Symbol, buyOrSell, tradeType, shares, orderEntryControl.Price, orderEntryControl.StopPrice, strategy, null, null, orderEntryControl.OcaGroup, orderEntryControl.GoodUntilTime, null, tradeSource, secType, orderEntryControl.TimeInForce);
						}
					}
				}
			}
		}

		/// <summary>
		/// Attaches a target limit and a stop-loss stop to an order already in _orders. It returns
		/// without sending anything when the id is empty, both prices are missing, the order is not
		/// found, its id is list-only, broker or account is missing, or shares are zero or less.
		/// </summary>
		public void AddBracketOrdersToTrade(string localOrderId, double? targetPrice, double? stopLossPrice, string ocaGroupKey = null)
		{
			if (string.IsNullOrEmpty(localOrderId) || (!targetPrice.HasValue && !stopLossPrice.HasValue))
				return;

			TradeOrder filledOrder;
			lock (_tradeLock)
			{
				// _orders is read under _tradeLock; the lock is then released before the checks
				// and taken again for submitting.
				filledOrder = _orders.FirstOrDefault(o => o.LocalOrderId == localOrderId);
			}
			if (filledOrder == null)
				return;

			// List-only ids mark entries never confirmed by the broker, so only a warning is shown
			// and no exit orders are sent.
			if (TradeOrder.IsListOnlyId(filledOrder.LocalOrderId))
			{
				AddMessage("Bracket for " + filledOrder.Symbol + " NOT sent: the entry was never confirmed, so it may or may not be working at the broker. Check the broker's own orders first.", "N/A");
				return;
			}

			var broker = filledOrder.Broker;
			var account = filledOrder.Account;
			if (broker == null || account == null)
				return;

			var sharesAmount = filledOrder.Shares;
			if (sharesAmount <= 0)
				return;

			// Exit opposes entry.
			var exitSideBuy = !filledOrder.Buy;

			var symbol = filledOrder.Symbol;
			var instrument = GetInstrument(symbol, "STK");
			// Both exit orders share one OcaGroup, keyed by ocaGroupKey when given and otherwise
			// by the entry's local order id.
			var ocaGroup = !string.IsNullOrEmpty(ocaGroupKey)
				? new OcaGroup(ocaGroupKey)
				: new OcaGroup(localOrderId);

			// The first strategy on the order's account, else any loaded strategy.
			var strategyForOrders = UserStrategies.FirstOrDefault(s => s.AccountName == account.Name)
				?? UserStrategies.FirstOrDefault();

			lock (_tradeLock)
			{
				// When no instrument is returned the tick size falls back to 0.01.
				var tickSize = instrument?.MinMove ?? 0.01;

				// Each leg is sent only when its price is present and above zero, so a zero target
				// with a valid stop sends just the stop.
				if (targetPrice.HasValue && targetPrice.Value > 0)
				{
					// Rounded to the symbol's tick size.
					var sellLimitPrice = BrokerManager.RoundToNearest((decimal)targetPrice.Value, tickSize);
					// The target is sent as a DAY limit order for "STK" with no stop price.
					broker.SubmitOrder(account, symbol, exitSideBuy, TradeType.Limit,
						sharesAmount, sellLimitPrice, null,
						strategyForOrders, null, null, ocaGroup, null, null,
						TradeOrderSource.Unknown, "STK", "DAY");
				}

				if (stopLossPrice.HasValue && stopLossPrice.Value > 0)
				{
					var sellStopPrice = BrokerManager.RoundToNearest((decimal)stopLossPrice.Value, tickSize);
					// The stop-loss is sent as a DAY stop order for "STK" with no limit price, in
					// the same OcaGroup as the target.
					broker.SubmitOrder(account, symbol, exitSideBuy, TradeType.Stop,
						sharesAmount, null, sellStopPrice,
						strategyForOrders, null, null, ocaGroup, null, null,
						TradeOrderSource.Unknown, "STK", "DAY");
				}
			}
		}

		#endregion
	}
}
