/*
 * Handles the trading side of the Robot form. It packs order-entry input into RowData and turns
 * Money Machine trade requests into broker orders, pricing limit entries from live quotes or from
 * an offset to the last price. It also picks the strategy an order is tagged with, and answers
 * top-list replies by filling in smart stops or the filter values that pending signals wait for.
 * Broker connections are reported as a comma list and restored by clicking each broker's
 * "Connection" menu item. Symbol changes go out to every open order-entry control, split into
 * older and newer kinds by ShowNewOrderEntryControl. The shared collections _orders, _positions,
 * _instruments, _accounts and _brokerInterfaces are copied with ToList before they are filtered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using EvvoTia;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        /// <summary>
        /// Builds a RowData that TradeSubmitted2 can consume from OrderEntryControl field values.
        /// </summary>
        public RowData BuildOrderEntryTradeSubmitted2RowData(IOrderEntryControl orderEntryControl)
        {
            // The stop price is copied into a local so it is added only when present. Every
            // optional field below is left out of the row when empty rather than stored as null.
            decimal? stopPrice = new decimal?();
            if (orderEntryControl.StopPrice.HasValue)
                stopPrice = orderEntryControl.StopPrice.Value;
            RowData rowData = new RowData();
            // The row is new, so each key is written exactly once here, whether by Add or by the
            // indexer.
            rowData.Data.Add("SYMBOL", orderEntryControl.Symbol);
            // Direction is stored as the string "1" for a buy and "0" for a sell, not as a bool.
            rowData.Data.Add("TradeDirection", orderEntryControl.Buy ? "1" : "0");
            rowData.Data["TRADE_SOURCE"] = "order_entry";
            rowData.Data.Add("MANUALLY_INITIATED", "1");
            if (orderEntryControl.Price.HasValue)
                rowData.Data.Add("EntryLimitPrice", orderEntryControl.Price);
            if (stopPrice.HasValue)
                rowData.Data.Add("EntryStopPrice", stopPrice);
            // GoodForSeconds is always written, unlike the price, share and time-stop fields
            // around it.
            rowData.Data.Add("GoodForSeconds", orderEntryControl.LimitGoodForSeconds);
            if (orderEntryControl.Shares.HasValue)
                rowData.Data.Add("TotalShares", orderEntryControl.Shares.Value);
            if (orderEntryControl.TimeStop.HasValue)
                rowData.Data.Add("TimeStopTimeT", ServerFormats.ToTimeT(new DateTime?(orderEntryControl.TimeStop.Value)));
            return rowData;
        }

        /// <summary>
        /// Overload for an OrderEntryModel. It writes the same keys under the same presence rules,
        /// reading the values from the model instead of a control.
        /// </summary>
        public RowData BuildOrderEntryTradeSubmitted2RowData(OrderEntryModel orderEntryControl)
        {
            decimal? stopPrice = new decimal?();
            if (orderEntryControl.StopPrice.HasValue)
                stopPrice = orderEntryControl.StopPrice.Value;
            RowData rowData = new RowData();
            rowData.Data.Add("SYMBOL", orderEntryControl.Symbol);
            rowData.Data.Add("TradeDirection", orderEntryControl.Buy ? "1" : "0");
            rowData.Data["TRADE_SOURCE"] = "order_entry";
            rowData.Data.Add("MANUALLY_INITIATED", "1");
            if (orderEntryControl.Price.HasValue)
                rowData.Data.Add("EntryLimitPrice", orderEntryControl.Price);
            if (stopPrice.HasValue)
                rowData.Data.Add("EntryStopPrice", stopPrice);
            rowData.Data.Add("GoodForSeconds", orderEntryControl.LimitGoodForSeconds);
            if (orderEntryControl.Shares.HasValue)
                rowData.Data.Add("TotalShares", orderEntryControl.Shares.Value);
            if (orderEntryControl.TimeStop.HasValue)
                rowData.Data.Add("TimeStopTimeT", ServerFormats.ToTimeT(new DateTime?(orderEntryControl.TimeStop.Value)));
            return rowData;
        }

        /// <summary>
        /// Sends one Money Machine order. It may price a limit entry, then set a good-until time,
        /// update the manual strategy and submit under _tradeLock. Zero shares returns before
        /// anything happens. A missing account or broker returns only after the strategy has been
        /// updated.
        /// </summary>
        public void MoneyMachine_TradeSubmitted(string symbol, Account account, TradeType tradeType, bool buy, decimal shares, MoneyMachineEntryOptions entry = null)
        {
            // Every order from this path is a stock order with GTD time in force.
            string secType = "STK";
            string timeInForce = "GTD";
            decimal? limitPrice = new decimal?();
            DateTime? goodUntil = new DateTime?();
            if (shares == Decimal.Zero)
                return;
            // Pricing runs only for an entry with Limit set. Otherwise the caller's tradeType is
            // sent unchanged and no limit price is attached.
            if (entry != null && entry.Limit)
            {
                // GetInstrument creates and registers a new instrument when none exists. Such an
                // instrument can have a Last of zero, which the checks below handle.
                Instrument instrument = GetInstrument(symbol, secType);
                decimal lastPrice = instrument.Last;
                if (entry.Smart)
                {
                    decimal? bid;
                    decimal? ask;
                    decimal? noLast;
                    SmartEntryPricing.Quote quote;
                    // Smart modes are tried in order: a positive ReachPercent wins over the
                    // Passive flag, and Passive pricing applies only when ReachPercent is not
                    // positive.
                    if (entry.ReachPercent > Decimal.Zero)
                    {
                        bool buySide = buy;
                        bid = instrument.Bid;
                        ask = instrument.Ask;
                        noLast = new decimal?();
                        // A last price of zero or below is passed as null, so the pricing helper
                        // must rely on bid and ask alone.
                        decimal? last = (lastPrice > Decimal.Zero) ? lastPrice : noLast;
                        double? minMove = instrument.MinMove;
                        // The tick size comes from the instrument's MinMove, or 0.01 when that is
                        // unknown.
                        decimal tickSize = (decimal)(minMove ?? 0.01);
                        quote = SmartEntryPricing.Reach(buySide, bid, ask, last, tickSize, entry.ReachPercent);
                    }
                    else if (!entry.Passive)
                    {
                        bool buySide = buy;
                        bid = instrument.Bid;
                        ask = instrument.Ask;
                        noLast = new decimal?();
                        decimal? last = (lastPrice > Decimal.Zero) ? lastPrice : noLast;
                        decimal maxSpreadDollars = entry.MaxSpreadDollars;
                        decimal maxSpreadPercent = entry.MaxSpreadPercent;
                        double? minMove = instrument.MinMove;
                        decimal tickSize = (decimal)(minMove ?? 0.01);
                        quote = SmartEntryPricing.Price(buySide, bid, ask, last, maxSpreadDollars, maxSpreadPercent, tickSize);
                    }
                    else
                    {
                        bool buySide = buy;
                        bid = instrument.Bid;
                        ask = instrument.Ask;
                        noLast = new decimal?();
                        decimal? last = (lastPrice > Decimal.Zero) ? lastPrice : noLast;
                        double? minMove = instrument.MinMove;
                        decimal tickSize = (decimal)(minMove ?? 0.01);
                        quote = SmartEntryPricing.Passive(buySide, bid, ask, last, tickSize);
                    }
                    SmartEntryPricing.Quote smartQuote = quote;
                    // Only a positive quote price is used. A null quote or a price of zero or less
                    // leaves limitPrice empty, and the smart order is then dropped further down.
                    if (smartQuote != null && smartQuote.Price > Decimal.Zero)
                    {
                        limitPrice = smartQuote.Price;
                        tradeType = TradeType.Limit;
                    }
                }
                else if (lastPrice > Decimal.Zero)
                {
                    // Worked example with a last price of 50. A percent offset of 2 gives 2 / 100
                    // × 50 = 1.00, so a buy is priced at 49.00 and a sell at 51.00. A dollar
                    // offset of 0.25 gives a buy at 49.75.
                    decimal offset = entry.OffsetIsPercent ? entry.Offset / 100M * lastPrice : entry.Offset;
                    decimal labelPrice = buy ? lastPrice - offset : lastPrice + offset;
                    // A price of zero or less, such as a buy with a percent offset of 100 or more,
                    // leaves limitPrice empty, so the order falls back to market below.
                    if (labelPrice > Decimal.Zero)
                    {
                        double? minMove = instrument.MinMove;
                        double labelRoundDollars = minMove ?? 0.01;
                        // The offset price is rounded to the instrument's MinMove step, or to 0.01
                        // when MinMove is unknown.
                        limitPrice = BrokerManager.RoundToNearest(labelPrice, labelRoundDollars);
                        tradeType = TradeType.Limit;
                    }
                }
                // When no limit price was found, a smart entry is dropped with a message, while a
                // plain limit entry becomes a market order.
                if (!limitPrice.HasValue && entry.Smart)
                {
                    AddMessage("[Money Machine] No quote for " + symbol + " - Smart entry not sent.", "Auto Trading", true);
                    return;
                }
                if (!limitPrice.HasValue)
                {
                    AddMessage("[Money Machine] No last price for " + symbol + " - sending a market entry instead of a limit.", "Auto Trading", true);
                    tradeType = TradeType.Market;
                }
            }
            // An expiry is set only for a priced limit order with a positive ActiveSeconds. The
            // broker slack is added, so 30 active seconds become 30 plus
            // BrokerBackstopSlackSeconds from server now.
            if (entry != null && entry.ActiveSeconds > 0 && limitPrice.HasValue)
                goodUntil = ServerFormats.Now.AddSeconds((double)(entry.ActiveSeconds + BrokerBackstopSlackSeconds));
            // Uses the strategy of an open position in the symbol if there is one, otherwise the
            // manual long or short strategy.
            TradingStrategy strategy = AssignStrategyToOrder(symbol, buy);
            // Only strategies with Id "1" or "-1" take this signal's details. Any other strategy
            // taken from a position passes through unchanged.
            if (strategy != null && (strategy.Id == "1" || strategy.Id == "-1"))
            {
                strategy.LastSymbol = symbol;
                Instrument instrument = GetInstrument(strategy.LastSymbol, secType);
                // LastSignalPrice is updated only when a positive last price is known, so the
                // previous value survives a missing quote.
                if (instrument.Last > Decimal.Zero)
                    strategy.LastSignalPrice = instrument.Last;
                strategy.LastSignalTime = ServerFormats.Now;
                strategy.Account = account;
                strategy.TimeInForce = timeInForce;
                // The entry type comes from whether a limit price was computed here, not from the
                // tradeType the caller passed in.
                strategy.TradeEntryType = limitPrice.HasValue ? TradeEntryType.Limit : TradeEntryType.Market;
                strategy.StopLossType = TradeStopLossType.None;
                strategy.TargetType = TradeStopLossType.None;
                strategy.OutsideRth = entry != null && entry.OutsideRth;
            }
            // Without an account or broker nothing is submitted, but the strategy fields set above
            // stay changed.
            if (account == null || account.Broker == null)
                return;
            // _tradeLock makes the log line and the submit one step with respect to other code
            // holding the same lock.
            lock (_tradeLock)
            {
                AddMessage("[Money Machine] Sending trade initiated from auto trading for " + symbol + ", buy=" + buy.ToString() + ", tradetype=" + tradeType + ", shares=" + shares.ToString() + (!limitPrice.HasValue ? "" : ", limit=" + limitPrice.ToString()) + (entry != null && entry.OutsideRth ? ", pre/post" : ""), "Auto Trading", true);
                // Submitted with no stop price, no OCA group and no child orders, and tagged with
                // the Money Machine source.
                account.Broker.SubmitOrder(account, symbol, buy, tradeType, shares, limitPrice, new decimal?(), strategy, new DateTime?(), new int?(), (OcaGroup)null, goodUntil, (List<TradeOrder>)null, TradeOrderSource.MoneyMachine, secType, timeInForce);
            }
        }

        /// <summary>
        /// Cancels the first order that matches every one of symbol, account, type, side and share
        /// count and is neither filled nor canceled, so an earlier match that is already done does
        /// not hide a later one that is still open.
        /// </summary>
        public void MoneyMachine_CancelOpenOrder(string symbol, Account account, TradeType tradeType, bool buy, decimal shares)
        {
            TradeOrder tradeOrder = this._orders.FirstOrDefault<TradeOrder>((Func<TradeOrder, bool>)(x => x.Symbol == symbol && x.Account == account && x.TradeType == tradeType && x.Buy == buy && x.Shares == shares && x.Status != TradeOrderStatus.Filled && x.Status != TradeOrderStatus.Canceled));
            if (tradeOrder == null || tradeOrder.Broker == null)
                return;
            // The cancel is recorded with the Robot source, not the Money Machine source used when
            // submitting.
            tradeOrder.Broker.CancelOrder(tradeOrder, TradeOrderSource.Robot);
        }

        /// <summary>
        /// True when any position for this symbol and this exact account has non-zero shares. Flat
        /// positions with zero shares do not count.
        /// </summary>
        private bool IsExistingPosition(string symbol, Account account) => this._positions.ToList<Position>().Where<Position>((Func<Position, bool>)(x => x.Symbol == symbol && x.Account == account && x.Shares != 0M)).Count<Position>() > 0;

        /// <summary>
        /// Wraps the action as a MethodInvoker and passes it with this form to MiscHelper. This
        /// member and the next differ only in which helper they call.
        /// </summary>
        void ITradingHost.BeginInvokeIfRequired(System.Action action) => MiscHelper.BeginInvokeIfRequired((Control)this, (MethodInvoker)(() => action()));

        void ITradingHost.InvokeIfRequired(System.Action action) => MiscHelper.InvokeIfRequired((Control)this, (MethodInvoker)(() => action()));

        /// <summary>
        /// Returns the first instrument matching both symbol and secType from a snapshot of
        /// _instruments. Otherwise it creates one, registers it through AddInstrumentIfRequired and
        /// returns the new instance.
        /// </summary>
        public Instrument GetInstrument(string symbol, string secType = "STK")
        {
            IEnumerable<Instrument> instruments = (IEnumerable<Instrument>)this._instruments.ToList<Instrument>().Where<Instrument>((Func<Instrument, bool>)(x => x.Symbol == symbol && x.SecType == secType));
            if (instruments.Count<Instrument>() > 0)
                return instruments.First<Instrument>();
            Instrument instrument = new Instrument(symbol, secType);
            this.AddInstrumentIfRequired(instrument);
            return instrument;
        }

        /// <summary>
        /// Takes the first open position in the symbol, with non-zero shares and any account, and
        /// returns its strategy if it has one. For example, a sell against a long position held
        /// under strategy S returns S. With no such strategy, a buy gets _manualLongStrategy and a
        /// sell gets _manualShortStrategy.
        /// </summary>
        private TradingStrategy AssignStrategyToOrder(string symbol, bool buy)
        {
            if (this._positions != null)
            {
                IEnumerable<Position> source = this._positions.ToList<Position>().Where<Position>((Func<Position, bool>)(x => x.Symbol == symbol && x.Shares != 0M));
                if (source.Count<Position>() > 0)
                {
                    Position position = source.First<Position>();
                    if (position.Strategy != null)
                        return position.Strategy;
                }
            }
            return !buy ? this._manualShortStrategy : this._manualLongStrategy;
        }

        /// <summary>
        /// Tells whether a stop or limit order would trade at once against the last price. A buy
        /// stop at 10 with last 10.50 is true, and a buy limit at 10 with last 9.80 is true.
        /// Comparisons are strict, so equal prices give false. Market orders, missing prices and a
        /// zero last price also give false.
        /// </summary>
        private bool TradeWillExecuteImmediately(
          Instrument instrument,
          TradeType tradeType,
          bool buy,
          decimal? limitPrice,
          decimal? stopPrice)
        {
            if (instrument.Last == Decimal.Zero)
                return false;
            if (buy && tradeType == TradeType.Stop && stopPrice.HasValue)
            {
                decimal last = instrument.Last;
                decimal stop = stopPrice.Value;
                if (last > stop)
                    return true;
            }
            if (!buy && tradeType == TradeType.Stop && stopPrice.HasValue)
            {
                decimal last = instrument.Last;
                decimal stop = stopPrice.Value;
                if (last < stop)
                    return true;
            }
            if (buy && tradeType == TradeType.Limit && limitPrice.HasValue)
            {
                decimal last = instrument.Last;
                decimal limit = limitPrice.Value;
                if (last < limit)
                    return true;
            }
            if (!buy && tradeType == TradeType.Limit && limitPrice.HasValue)
            {
                decimal last = instrument.Last;
                decimal limit = limitPrice.Value;
                if (last > limit)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Paints the whole client area orange, then draws a vertical gradient from white to that
        /// orange starting at the top of _profitContinuum.
        /// </summary>
        private void tableLayoutPanel2_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Returns early when the client area has no width or height, because a gradient
                // brush cannot be built over a zero-size rectangle.
                if (this.ClientSize.Width <= 0 || this.ClientSize.Height <= 0)
                    return;
                Rectangle rectangle1 = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
                Color color = Color.FromArgb(240, 147, 42);
                SolidBrush solidBrush = new SolidBrush(color);
                e.Graphics.FillRectangle((Brush)solidBrush, rectangle1);
                // Each brush is disposed straight after its fill, so no GDI brush outlives the
                // paint call.
                solidBrush.Dispose();
                Rectangle rectangle2 = new Rectangle(0, this._profitContinuum.Top, this.ClientSize.Width, this._profitContinuum.Bottom);
                System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle2, Color.White, color, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                e.Graphics.FillRectangle((Brush)linearGradientBrush, rectangle2);
                linearGradientBrush.Dispose();
            }
            catch (Exception ex)
            {
                // An exception while painting is caught here and not rethrown, so it never leaves
                // the paint handler.
                ex.ToString();
            }
        }

        /// <summary>
        /// Applies the Windows 10 size adjustments only when snapping is enabled on Windows 10.
        /// Disabling snapping leaves any earlier adjustments in place.
        /// </summary>
        public void SetSnapToGrid(bool enabled)
        {
            this.formSnapper1.Enabled = enabled;
            if (!GuiEnvironment.RunningWin10 || !enabled)
                return;
            this.formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
            this.formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
        }

        /// <summary>
        /// Any account status change simply re-runs SetAuthorizedStatus.
        /// </summary>
        public void onAccountStatusChanged() => this.SetAuthorizedStatus();

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Builds the marketing URL from the environment link, the user data and "product=bp",
            // then opens it with Process.Start.
            this._link.LinkData = (object)(GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=bp");
            Process.Start(e.Link.LinkData as string);
        }

        /// <summary>
        /// Positions the window only on the first visibility change after a main-menu click. The
        /// flag is cleared so later show or hide events leave the window where it is.
        /// </summary>
        private void Robot_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.CLICKED_MAIN_FORM_MENU)
                return;
            this.CLICKED_MAIN_FORM_MENU = false;
            GuiEnvironment.SetWindowOpeningPosition((Form)this, (Form)null);
        }


        /// <summary>
        /// The token's client info decides what the reply is for. An Instrument takes its smart
        /// stop from the first row. A TradingSignal gets each filter value it needs added to its
        /// row before the alert is processed.
        /// </summary>
        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            if (token.GetClientInfo() is Instrument instrument)
            {
                if (rows.Count <= 0)
                    return;
                double asDouble = rows[0].GetAsDouble("c_SmartStopD", -1.0);
                // A missing or non-positive c_SmartStopD reads as -1 or less, so the instrument's
                // previous smart stop is kept.
                if (asDouble <= 0.0)
                    return;
                instrument.SmartStop = asDouble;
            }
            else
            {
                // A token carrying anything other than an Instrument or a TradingSignal is
                // ignored.
                if (!(token.GetClientInfo() is TradingSignal signal))
                    return;
                List<string> filtersNeeded = signal.Strategy.FilterValuesNeeded(signal.RowData);
                RowData row = rows[0];
                foreach (string filterName in filtersNeeded)
                {
                    // Filter values are read from the reply under the "c_" prefix, with NaN
                    // meaning not found.
                    double asDouble = row.GetAsDouble((object)("c_" + filterName), double.NaN);
                    if (double.IsNaN(asDouble))
                    {
                        // One missing filter value cancels the whole signal. Values already added
                        // to its row stay there, and the alert is not processed.
                        this.LogMessage(new RobotMessage("Trade signal couldn't be performed because couldn't retrieve filter value for " + filterName + " for symbol " + signal.Symbol + " in strategy " + signal.Strategy.Name), false);
                        return;
                    }
                    signal.RowData.Data.Add((object)("c_" + filterName), (object)asDouble);
                }
                // The signal's row, now holding every needed filter value, goes through the normal
                // alert path with no price override.
                this.ProcessAlertReceived(signal.RowData, signal.Strategy, new decimal?());
            }
        }

        /// <summary>
        /// Returns the first account whose broker reports the internal code "PAP", or null when no
        /// account has one.
        /// </summary>
        public Account GetSimulatedAccount
        {
            get
            {
                foreach (Account account in this._accounts.ToList<Account>())
                {
                    if (account.Broker != null && account.Broker.InternalCode() == "PAP")
                        return account;
                }
                return (Account)null;
            }
        }

        /// <summary>
        /// True only when some broker with code "PAP" is connected. Brokers with other codes are
        /// never counted.
        /// </summary>
        public bool SimulatedTradingConnected
        {
            get
            {
                foreach (IBroker broker in this._brokerInterfaces.Values.ToList<IBroker>())
                {
                    if (broker.InternalCode() == "PAP" && broker.IsConnected())
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first connected "PAP" broker, or null when none is connected.
        /// </summary>
        public IBroker GetSimulatedTrading => this._brokerInterfaces.Values.ToList<IBroker>().FirstOrDefault<IBroker>((Func<IBroker, bool>)(broker => broker.InternalCode() == "PAP" && broker.IsConnected()));

        /// <summary>
        /// Connects by clicking each disconnected "PAP" broker's "Connection" menu item, which
        /// sends the connect through the same path as the UI. A broker with no menu entry is
        /// skipped.
        /// </summary>
        public void ConnectToSimulatedTrading()
        {
            foreach (IBroker broker in this._brokerInterfaces.Values.ToList<IBroker>())
            {
                if (broker.InternalCode() == "PAP" && !broker.IsConnected() && this._brokerToolStripItems.ContainsKey(broker))
                    this._brokerToolStripItems[broker].DropDownItems["Connection"].PerformClick();
            }
        }

        /// <summary>
        /// Lists connected broker codes joined by commas, with "PAP" always placed last. For
        /// example, connected brokers A and B plus simulated trading give "A,B,PAP".
        /// </summary>
        private string GetConnectedBrokers()
        {
            List<string> stringList = new List<string>();
            foreach (IBroker broker in this._brokerInterfaces.Values.ToList<IBroker>())
            {
                if (broker.IsConnected() && broker.InternalCode() != "PAP")
                    stringList.Add(broker.InternalCode());
            }
            if (this.SimulatedTradingConnected)
                stringList.Add("PAP");
            return string.Join(",", (IEnumerable<string>)stringList);
        }

        /// <summary>
        /// Reverses GetConnectedBrokers: it splits the list on commas and clicks "Connection" for
        /// each listed broker that is not connected and has a menu entry.
        /// </summary>
        private void ConnectToBrokers(string internalCodes)
        {
            List<string> list = ((IEnumerable<string>)internalCodes.Split(',')).ToList<string>();
            foreach (IBroker broker in this._brokerInterfaces.Values.ToList<IBroker>())
            {
                if (list.Contains(broker.InternalCode()) && !broker.IsConnected() && this._brokerToolStripItems.ContainsKey(broker))
                    this._brokerToolStripItems[broker].DropDownItems["Connection"].PerformClick();
            }
        }

        /// <summary>
        /// Required by TopListRequest.Listener. Metadata notifications are ignored.
        /// </summary>
        public void OnMetaData(TopListRequest.Token token)
        {
        }

        /// <summary>
        /// Disconnect notifications are ignored as well, so pending signal requests are not cleaned
        /// up here.
        /// </summary>
        public void OnDisconnect(TopListRequest.Token token)
        {
        }

        /// <summary>
        /// Drops symbol changes while linking is paused. Otherwise it forwards the change to both
        /// the older and the newer kinds of order-entry control.
        /// </summary>
        public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow)
        {
            if (this._symbolLinkingPaused)
                return;
            foreach (IAcceptSymbolLinking orderEntryControl in this.GetOrderEntryControls())
                orderEntryControl.ChangeSymbol(symbol, rowData, sourceWindow);
            foreach (IAcceptSymbolLinking orderEntryControl in this.GetOrderEntryControls2())
                orderEntryControl.ChangeSymbol(symbol, rowData, sourceWindow);
        }

        public string CurrentSymbol() => "";

        /// <summary>
        /// Collects the older OrderEntry controls from docked tab pages, floating single-control
        /// forms and order-entry forms whose ShowNewOrderEntryControl is false. Disposed forms are
        /// skipped, and OpenForms is copied before it is walked.
        /// </summary>
        private List<IAcceptSymbolLinking> GetOrderEntryControls()
        {
            List<IAcceptSymbolLinking> orderEntryControls = new List<IAcceptSymbolLinking>();
            foreach (TITabPageWithSingleControl tabPage in GuiEnvironment.GetAll((Control)this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tabPage.TheControl is PositionsGrid positionsGrid && !positionsGrid.ShowNewOrderEntryControl)
                    orderEntryControls.Add((IAcceptSymbolLinking)positionsGrid.OrderEntry);
            }
            foreach (FormWithSingleControl openForm in Application.OpenForms.OfType<FormWithSingleControl>().Where<FormWithSingleControl>((Func<FormWithSingleControl, bool>)(x => !x.IsDisposed)).ToList<FormWithSingleControl>())
            {
                // A floating form whose control links symbols itself is added whatever its
                // ShowNewOrderEntryControl flag is.
                IAcceptSymbolLinking linkingControl = openForm.TheControl as IAcceptSymbolLinking;
                if (linkingControl != null)
                    orderEntryControls.Add(linkingControl);
                else if (openForm.TheControl is PositionsGrid formGrid && !formGrid.ShowNewOrderEntryControl)
                    orderEntryControls.Add((IAcceptSymbolLinking)formGrid.OrderEntry);
            }
            foreach (OrderEntryForm openForm in Application.OpenForms.OfType<OrderEntryForm>().Where<OrderEntryForm>((Func<OrderEntryForm, bool>)(x => !x.IsDisposed)).ToList<OrderEntryForm>())
            {
                if (!openForm.ShowNewOrderEntryControl)
                {
                    orderEntryControls.Add((IAcceptSymbolLinking)openForm.OrderEntry);
                }
            }
            return orderEntryControls;
        }

        /// <summary>
        /// Same search as GetOrderEntryControls, but it keeps the newer OrderEntryControl where
        /// ShowNewOrderEntryControl is true.
        /// </summary>
        private List<IAcceptSymbolLinking> GetOrderEntryControls2()
        {
            List<IAcceptSymbolLinking> orderEntryControls = new List<IAcceptSymbolLinking>();
            foreach (TITabPageWithSingleControl tabPage in GuiEnvironment.GetAll((Control)this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tabPage.TheControl is PositionsGrid positionsGrid && positionsGrid.ShowNewOrderEntryControl)
                    orderEntryControls.Add((IAcceptSymbolLinking)positionsGrid.OrderEntryControl);
            }
            foreach (FormWithSingleControl openForm in Application.OpenForms.OfType<FormWithSingleControl>().Where<FormWithSingleControl>((Func<FormWithSingleControl, bool>)(x => !x.IsDisposed)).ToList<FormWithSingleControl>())
            {
                IAcceptSymbolLinking linkingControl = openForm.TheControl as IAcceptSymbolLinking;
                if (linkingControl != null)
                    orderEntryControls.Add(linkingControl);
                else if (openForm.TheControl is PositionsGrid formGrid && formGrid.ShowNewOrderEntryControl)
                    orderEntryControls.Add((IAcceptSymbolLinking)formGrid.OrderEntryControl);
            }
            foreach (OrderEntryForm openForm in Application.OpenForms.OfType<OrderEntryForm>().Where<OrderEntryForm>((Func<OrderEntryForm, bool>)(x => !x.IsDisposed)).ToList<OrderEntryForm>())
            {
                if (openForm.ShowNewOrderEntryControl)
                {
                    OrderEntryControl orderEntryControl = openForm.OrderEntryControl;
                    orderEntryControls.Add((IAcceptSymbolLinking)orderEntryControl);
                }
            }
            return orderEntryControls;
        }

        /// <summary>
        /// Returns the newer order-entry controls as UserControl, chosen by the same flag as
        /// GetOrderEntryControls2. Unlike that method, it does not add floating forms whose control
        /// links symbols itself.
        /// </summary>
        public List<UserControl> GetOrderEntryUserControls()
        {
            List<UserControl> orderEntryUserControls = new List<UserControl>();
            foreach (TITabPageWithSingleControl tabPage in GuiEnvironment.GetAll((Control)this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tabPage.TheControl is PositionsGrid positionsGrid && positionsGrid.ShowNewOrderEntryControl)
                    orderEntryUserControls.Add((UserControl)positionsGrid.OrderEntryControl);
            }
            foreach (FormWithSingleControl openForm in Application.OpenForms.OfType<FormWithSingleControl>().Where<FormWithSingleControl>((Func<FormWithSingleControl, bool>)(x => !x.IsDisposed)).ToList<FormWithSingleControl>())
            {
                if (openForm.TheControl is PositionsGrid formGrid && formGrid.ShowNewOrderEntryControl)
                    orderEntryUserControls.Add((UserControl)formGrid.OrderEntryControl);
            }
            foreach (OrderEntryForm openForm in Application.OpenForms.OfType<OrderEntryForm>().Where<OrderEntryForm>((Func<OrderEntryForm, bool>)(x => !x.IsDisposed)).ToList<OrderEntryForm>())
            {
                if (openForm.ShowNewOrderEntryControl)
                {
                    OrderEntryControl orderEntryControl = openForm.OrderEntryControl;
                    orderEntryUserControls.Add((UserControl)orderEntryControl);
                }
            }
            return orderEntryUserControls;
        }
    }
}
