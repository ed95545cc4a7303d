/*
 * Turns a quick-button click on a position into an order: it waits briefly for a quote, works out
 * the price, the limit for stop-limit orders, the share count, the order type, the time in force
 * and an optional time stop, then either hands a RowData to a strategy or calls the broker
 * directly. Small helpers pick the side and the size for percentage-based position actions. Widget
 * controls are shown in floating forms or tabs and wired to the shared link channel. Closing
 * handlers save settings and close child windows. Per broker and account, order and position
 * metadata is written to XML and later read back to reattach strategies to live orders, executions
 * and positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace EvvoTia
{

 public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, CyleNia.TIProData.TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
{
            /// <summary>
            /// Works in a fixed sequence: quote, price, limit offset, quantity, type, TIF, time
            /// stop, strategy setup, row data, limit checks and routing. Any stage can end the
            /// method early, and then nothing is sent.
            /// </summary>
            private void positionsGrid_CreatePositionQuickButton(string symbol, Account account, QuickButtonSetup quickButtonSetup, TradeOrderSource source)
            {
                // Only the exact string "Buy" makes a buy. Any other side value, including other
                // casing, is treated as a sell.
                bool buy = quickButtonSetup.OrderSide == "Buy";
                // Every quick-button order is looked up and submitted as this security type.
                string securityType = "STK";
                Instrument inst = GetInstrument(symbol, securityType);
                if (inst != null)
                {                  
                    // The wait starts only when no last price is known yet. Once it starts, it
                    // also waits for Ask and Bid.
                    if (inst.Last == 0)
                    {
                        int val = 0;
                        Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        // Polls at most 100 times with a 10 ms sleep, so it blocks the calling
                        // thread for about one second at most. It stops early once Last, Ask and
                        // Bid are all nonzero.
                        while (val < 100 && (inst.Last == 0 || inst.Ask == 0 || inst.Bid == 0))
                        {                            
                            Thread.Sleep(10);
                            val++;
                        }
                        stopwatch.Stop();
                    }
                }
                // Market orders never get a price here. It stays null, so later steps fall back to
                // inst.Last wherever they need a value.
                decimal? price = null;
                if (quickButtonSetup.OrderType != "Market" && inst != null)
                {
                    // An unrecognised default-price setting leaves price null, and the check below
                    // then opens the prompt.
                    if (quickButtonSetup.OrderDefaultPrice == "Last")
                        price = inst.Last;
                    else if (quickButtonSetup.OrderDefaultPrice == "Ask")
                        price = inst.Ask;
                    else if (quickButtonSetup.OrderDefaultPrice == "Bid")
                        price = inst.Bid;
                    // A zero or missing quote forces the dialog even when a quote source was
                    // chosen. Cancelling the dialog ends the method without sending anything.
                    if (quickButtonSetup.OrderDefaultPrice == "Prompt" || price == null || price == 0)
                    {
                        OrderPriceForm priceForm = new OrderPriceForm(quickButtonSetup, null, symbol, inst.Last);
                        if (priceForm.ShowDialog() == DialogResult.OK)
                        {
                            price = priceForm.Price;
                        }
                        else return;
                    }
                }
                // For stop-limit orders, stopPrice becomes the limit price (EntryLimitPrice and
                // the limit argument of SubmitOrder), while price serves as the stop trigger. It
                // stays null for other order types or when the offset is zero.
                decimal? stopPrice = null;
                if (quickButtonSetup.OrderType == "Stop Limit")
                {
                    // The limit is offset from the trigger toward the less favorable side.
                    // Example: a buy at 10.00 with offset 0.05 gives 10.05, and a sell gives 9.95.
                    if (price != null && price > 0 && quickButtonSetup.OrderLimitPriceOffset != 0)
                    {
                        if (buy)
                            stopPrice = price.Value + quickButtonSetup.OrderLimitPriceOffset;
                        else
                            stopPrice = price.Value - quickButtonSetup.OrderLimitPriceOffset;
                    }
                }
                // If the units are neither "Dollars" nor "Shares", or no usable price exists,
                // shares stays 0. In that case the whole send block below is skipped.
                int shares = 0;
                if (quickButtonSetup.OrderQuantityUnits == "Dollars")
                {
                    if (price != null && price > 0)
                    {
                        // Rounds down so the dollar amount is never exceeded. Example: 1000
                        // dollars at 12.34 gives 81.03, which becomes 81 shares.
                        shares = Convert.ToInt32(Math.Floor(quickButtonSetup.OrderQuantity / price.Value));
                    }
                    else if (inst != null && inst.Last > 0)
                    {
                        // Market orders reach this branch because their price is null, so dollar
                        // sizing uses the last trade.
                        shares = Convert.ToInt32(Math.Floor(quickButtonSetup.OrderQuantity / inst.Last));
                    }
                }
                else if (quickButtonSetup.OrderQuantityUnits == "Shares")
                {
                    // Convert.ToInt32 on a decimal rounds to the nearest integer, with ties to
                    // even. A quantity of 10.5 becomes 10.
                    shares = Convert.ToInt32(quickButtonSetup.OrderQuantity);
                }
                // An unmatched OrderType leaves Unknown. Such an order reaches the final else of
                // the send block and returns there without submitting.
                TradeType type = TradeType.Unknown;
                if (quickButtonSetup.OrderType == "Market")
                    type = TradeType.Market;
                else if (quickButtonSetup.OrderType == "Limit")
                    type = TradeType.Limit;
                else if (quickButtonSetup.OrderType == "Stop")
                    type = TradeType.Stop;
                else if (quickButtonSetup.OrderType == "Stop Limit")
                    type = TradeType.StopLimit;
                // "Day" applies only when TIFSetting is "Custom" and nothing overrides it. Every
                // non-custom setting replaces it with its upper-cased form.
                string tif = "Day";
                int tifGoodForSeconds = 0;
                // A custom TIF becomes GTD with a duration in seconds. Example: 2 Hours gives
                // 2*60*60 = 7200. An unknown increment leaves 0, and then no good-till date is
                // set.
                if (quickButtonSetup.TIFSetting == "Custom")
                {
                    tif = "GTD";
                    if (quickButtonSetup.TIFCustomIncrement == "Seconds")
                        tifGoodForSeconds = quickButtonSetup.TIFCustomValue;
                    else if (quickButtonSetup.TIFCustomIncrement == "Minutes")
                        tifGoodForSeconds = quickButtonSetup.TIFCustomValue * 60;
                    else if (quickButtonSetup.TIFCustomIncrement == "Hours")
                        tifGoodForSeconds = quickButtonSetup.TIFCustomValue * 60 * 60;
                    else if (quickButtonSetup.TIFCustomIncrement == "Days")
                        tifGoodForSeconds = quickButtonSetup.TIFCustomValue * 60 * 60 * 24;
                }
                else
                {
                    // The setting text, upper-cased, is passed as the TIF string to SubmitOrder
                    // and stored on the strategy.
                    tif = quickButtonSetup.TIFSetting.ToUpper();
                    tifGoodForSeconds = 0;
                }
                // The combined date and time of day at which the time stop fires. It is left null
                // when no time stop applies.
                DateTime? timeStopTimeT = null;

                DateTime? timeStopDate = null;
                DateTime? timeStopTime = null;

                // Only the time of day of these values is used below. The date part comes
                // separately from DateTime.Now.
                DateTime marketOpen = GuiEnvironment.GetMarketOpenLocalTime((DateTime?)null);
                DateTime marketClose = GuiEnvironment.GetMarketCloseLocalTime((DateTime?)null);
                // A time stop needs positive minutes and a setting of "After Open" or "Before
                // Close". Any other setting leaves timeStopTime null, so no time stop is made.
                if (quickButtonSetup.TimeStopMinutes > 0)
 
                {
                    if (quickButtonSetup.TimeStopSetting == "After Open")
                        timeStopTime = marketOpen.AddMinutes(quickButtonSetup.TimeStopMinutes);
                    else if (quickButtonSetup.TimeStopSetting == "Before Close")
                        timeStopTime = marketClose.AddMinutes(quickButtonSetup.TimeStopMinutes * -1);

                    // Example: TimeStopDays 1 with "Before Close" and 15 minutes, and a close of
                    // 16:00, gives tomorrow at 15:45. With 0 days it fires today.
                    if (quickButtonSetup.TimeStopDays > 0)
                        timeStopDate = DateTime.Now.Date.AddDays(quickButtonSetup.TimeStopDays);
                    else timeStopDate = DateTime.Now.Date;

                    if (timeStopDate != null && timeStopTime != null)
                    {
                        DateTime date = timeStopDate.Value.Date;
                        DateTime time = timeStopTime.Value;

                        // Combines the date at midnight with the time of day from the market-hours
                        // value.
                        timeStopTimeT = date.Add(time.TimeOfDay);
                    }
                }

                     DateTime? goodTillDate = null;
                // Set only for custom TIF with a positive duration. It is measured from server
                // time, not local time.
                if (tif == "GTD" && tifGoodForSeconds > 0)
                {
                    goodTillDate = ServerFormats.Now.AddSeconds(tifGoodForSeconds);
                }
                // May return null. Some routes below then refuse to send, while the direct
                // SubmitOrder path still runs with a null strategy.
                TradingStrategy strategy = this.AssignStrategyToOrder(symbol, buy);
                if (strategy != null)
                {
                    // Only strategies with these two ids are reconfigured from the quick-button
                    // setup. Any other returned strategy keeps its own settings.
                    if (strategy.Id == "1" || strategy.Id == "-1")
                    {
                        strategy.LastSymbol = symbol;
                        // The signal price is updated only when a positive last price is known.
                        if (inst.Last > (decimal)0.0)
                            strategy.LastSignalPrice = inst.Last;
                        strategy.LastSignalTime = ServerFormats.Now;
                        strategy.Account = account;
                        strategy.TimeInForce = tif;
                        strategy.LimitGoodForSeconds = tifGoodForSeconds;
                        if (type == TradeType.StopLimit)
                            strategy.TradeEntryType = TradeEntryType.StopLimit;
                        else if (type == TradeType.Stop)
                            strategy.TradeEntryType = TradeEntryType.Stop;
                        else if (type == TradeType.Limit)
                            strategy.TradeEntryType = TradeEntryType.Limit;
                        else if (type == TradeType.Market)
                            strategy.TradeEntryType = TradeEntryType.Market;
                        // The stop loss is a price-filter offset. A "%" value is turned into
                        // dollars. Example: 2% on a Market order with Last 50.00 gives 2/100*50 =
                        // 1.00. An unmatched type leaves the previous offset unchanged.
                        if (quickButtonSetup.StopLoss)
                        {
                            strategy.StopLossType = TradeStopLossType.Filter;
                            strategy.StopLossFilter = "Price";
                            if (quickButtonSetup.StopLossType == "$")
                                strategy.StopLossOffset = quickButtonSetup.StopLossValue;
                            else if (quickButtonSetup.StopLossType == "%" && type == TradeType.Market && inst != null)
                                strategy.StopLossOffset = quickButtonSetup.StopLossValue / new decimal(100) * inst.Last;
                            else if (quickButtonSetup.StopLossType == "%" && price != null)
                                strategy.StopLossOffset = quickButtonSetup.StopLossValue / new decimal(100) * price.Value;
                            // Duplicate orders are allowed only when a stop loss is configured.
                            // Otherwise the flag keeps whatever value the strategy already had.
                            strategy.AllowDuplicateOrders = true;


                        }
                        else
                            strategy.StopLossType = TradeStopLossType.None;
                        // The profit target uses the same scheme as the stop loss: "$" is taken as
                        // is, and "%" is scaled by Last for Market orders or by price otherwise.
                        if (quickButtonSetup.ProfitTarget)
                        {
                            strategy.TargetType = TradeStopLossType.Filter;
                            strategy.TargetFilter = "Price";
                            if (quickButtonSetup.ProfitTargetType == "$")
                                strategy.TargetOffset = quickButtonSetup.ProfitTargetValue;
                            else if (quickButtonSetup.ProfitTargetType == "%" && type == TradeType.Market && inst != null)
                                strategy.TargetOffset = quickButtonSetup.ProfitTargetValue / new decimal(100) * inst.Last;
                            else if (quickButtonSetup.ProfitTargetType == "%" && price != null)
                                strategy.TargetOffset = quickButtonSetup.ProfitTargetValue / new decimal(100) * price.Value;
                        }
                        else
                            strategy.TargetType = TradeStopLossType.None;
                        // Fill after hours on the quick button maps to the strategy's
                        // outside-regular-hours flag.
                        strategy.OutsideRth = quickButtonSetup.TIFFillAfterHours;
                    }
                }
                // This row describes the order for both the strategy alert path and SubmitOrders.
                RowData quickRowData = new RowData();
                quickRowData.Data.Add("SYMBOL", symbol);
                // The direction is encoded as "1" for a buy and "0" for a sell.
                quickRowData.Data.Add("TradeDirection", buy ? "1" : "0");
                quickRowData.Data["TRADE_SOURCE"] = "quick_button";
                quickRowData.Data.Add("MANUALLY_INITIATED", "1");
                // For Market orders price is always null here, so only Limit orders get
                // EntryLimitPrice from this branch.
                if (type == TradeType.Market || type == TradeType.Limit)
                {
                    if (price != null && price > 0)
                    {
                        quickRowData.Data.Add("EntryLimitPrice", price);
                    }

                }
                else if (type == TradeType.Stop || type == TradeType.StopLimit)
                {
                    // Stop orders carry the offset limit, present only for stop-limit orders with
                    // an offset, as EntryLimitPrice, and the trigger as EntryStopPrice.
                    if (stopPrice != null && stopPrice > 0)
                    {
                        quickRowData.Data.Add("EntryLimitPrice", stopPrice);
                    }
                    if (price != null && price > 0)
                    {
                        quickRowData.Data.Add("EntryStopPrice", price);
                    }
                }
                // Always added, and 0 unless a custom TIF set a duration.
                quickRowData.Data.Add("GoodForSeconds", tifGoodForSeconds);
                if (shares > 0)
                    quickRowData.Data.Add("TotalShares", shares);
                // The time stop travels as a time_t value produced by ServerFormats.
                if (timeStopTimeT != null)
                    quickRowData.Data.Add("TimeStopTimeT", ServerFormats.ToTimeT(timeStopTimeT));
                // Orders with zero shares go no further, so nothing is validated or sent.
                if (shares != 0)
                {
                    // dollars2 is the notional value checked against the order maximums. Example:
                    // 81 shares at 12.34 gives 999.54. When no stop-limit offset exists, stop
                    // orders use Last. If neither is available it stays 0.
                    decimal dollars2 = new decimal();
                    if (type == TradeType.Market || type == TradeType.Limit)
                    {
                        if (price != null && price > 0)
                        {
                            dollars2 = Convert.ToDecimal(shares) * price.Value;
                        }
                        else if (inst != null)
                            dollars2 = Convert.ToDecimal(shares) * inst.Last;
                    }
                    else if (type == TradeType.Stop || type == TradeType.StopLimit)
                    {
                        if (stopPrice != null && stopPrice > 0)
                        {
                            dollars2 = Convert.ToDecimal(shares) * stopPrice.Value;
                        }
                        else if (inst != null)
                            dollars2 = Convert.ToDecimal(shares) * inst.Last;
                    }
                    string message = "";

                    // The reason for a rejection comes back in message and is logged with the
                    // button name.
                    if (!ValidateOrderMaximums(dollars2, shares, out message))
                    {
                        AddMessage($"Not sending order initiated from {quickButtonSetup.ButtonName} Quick Button for {symbol}; {message}","Quick Button", true);
                        return;
                    }
                    // With a stop loss or profit target the order goes only through the strategy's
                    // alert path, so the direct SubmitOrder calls below are skipped. That path, and
                    // the time stop below, need a strategy; without one nothing is sent.
                    if (strategy == null && (quickButtonSetup.StopLoss || quickButtonSetup.ProfitTarget || (timeStopTimeT != null && !IsExistingPosition(symbol, account))))
                    {
                        AddMessage($"Not sending order initiated from {quickButtonSetup.ButtonName} Quick Button for {symbol}; no strategy available", "Quick Button", true);
                        return;
                    }
                    // The strategy's own stop-loss and target settings apply here. They were
                    // filled from the setup above only for ids "1" and "-1".
                    if (quickButtonSetup.StopLoss || quickButtonSetup.ProfitTarget)
                    {
                        strategy.ProcessAlert(quickRowData);
                        return;
                    }

                    // A time stop on a new position goes through SubmitOrders with the row data,
                    // which carries TimeStopTimeT. An existing position takes the direct path
                    // below, and those arguments carry no time stop.
                    if (timeStopTimeT != null && !IsExistingPosition(symbol, account))
                    {
                        AddMessage("Sending manual trade initiated from " + quickButtonSetup.ButtonName + " Quick Button for " + symbol + " from " + strategy.Name + ", rowdata=" + quickRowData.ToString(), "Order Sent", true);
                        account.Broker.SubmitOrders(account, inst, quickRowData, strategy);
                    }
                    else
                    {
                        // The logged limit price is price for Market and Limit orders and
                        // stopPrice for stop orders, matching the arguments passed below.
                        AddMessage($"Sending trade initiated from {quickButtonSetup.ButtonName} Quick Button for {symbol}, buy={buy}, tradetype={type}, shares={shares}, limitprice={((type == TradeType.Market || type == TradeType.Limit) ? price : stopPrice)}, stopprice={((type == TradeType.Stop || type == TradeType.StopLimit) ? price : new decimal?())}", "Quick Button", true);
                        if (type == TradeType.Market || type == TradeType.Limit)
                        {
                            // Here price is the limit, null for Market orders, and the stop
                            // argument is null. goodTillDate is null unless a custom TIF applies.
                            account.Broker.SubmitOrder(account, symbol, buy, type, (decimal)shares, price, null, strategy, new DateTime?(), new int?(), null, goodTillDate, null, source, securityType, tif);
                        }
                        else
                        {
                            // Only an Unknown order type reaches this return.
                            if (type != TradeType.Stop && type != TradeType.StopLimit)
                                return;
                            // For stop orders the arguments swap roles: stopPrice is the limit,
                            // null for a plain Stop, and price is the stop trigger.
                            account.Broker.SubmitOrder(account, symbol, buy, type, (decimal)shares, stopPrice, price, strategy, new DateTime?(), new int?(), null, goodTillDate, null, source, securityType, tif);
                        }
                    }
                }
            }
            /// <summary>
            /// Returns true when the percentage and the position have the same sign. Example: +50
            /// on a long position buys more, and -50 on a short position buys back. A zero
            /// percentage or a flat position gives false.
            /// </summary>
            private bool GetBuy(Position position, double percentage)
            {
                if (percentage < 0.0 && (double)position.Shares < 0.0)
                    return true;
                if (percentage > 0.0 && (double)position.Shares > 0.0)
                    return true;
                return false;
            }

            /// <summary>
            /// Sizes a percentage of the position. Example: 42 shares at 25% gives 10.5, which
            /// rounds to even and becomes 10.
            /// </summary>
            public static decimal GetShares(Position position, double percentage)
            {
                decimal shares = Math.Abs(position.Shares * (decimal)percentage / (decimal)100);
                // A whole-number position rounds to whole shares. Otherwise the result keeps the
                // account's fractional-trading decimals; for example 2.5 shares at 50% gives 1.25
                // at two decimals.
                if ((double)position.Shares % 1.0 == 0.0)
                {
                    return Math.Round(shares, 0, MidpointRounding.ToEven);
                }
                else
                {
                    return Math.Round(shares, position.Account.FractionalTrading.Decimals, MidpointRounding.ToEven);
                }
            }

            /// <summary>
            /// For the Holly widget only the first call opens a form. The flag is set here and
            /// later calls return without showing anything.
            /// </summary>
            private void AddWidgetToForm(System.Windows.Forms.Control control, BrokerManagerWidget widgetType)
            {
                if (widgetType == BrokerManagerWidget.Holly)
                {
                    if (HollyAIInstantiated == false)
                    {
                        HollyAIInstantiated = true;
                    }
                    else return;
                }
                FormWithSingleControl form = new FormWithSingleControl(widgetType, control);
                // Strategy, execution and position grids get both the parent form and the link
                // channel. Orders and Holly grids get only the link channel.
                if (control is StrategyGrid)
                {
                    StrategyGrid strategyGrid = (StrategyGrid)control;
                    strategyGrid.SetParentForm(form);
                    strategyGrid.SetLinkChannel(this._linkChannel);
                }
                else if (control is ExecutionsGrid)
                {
                    ExecutionsGrid executionsGrid = (ExecutionsGrid)control;
                    executionsGrid.SetParentForm(form);
                    executionsGrid.SetLinkChannel(this._linkChannel);
                }
                else if (control is OrdersGrid)
                {
                    OrdersGrid ordersGrid = (OrdersGrid)control;
                    ordersGrid.SetLinkChannel(this._linkChannel);
                }
                else if (control is PositionsGrid)
                {
                    PositionsGrid positionsGrid = (PositionsGrid)control;
                    positionsGrid.SetParentForm(form);
                    positionsGrid.SetLinkChannel(this._linkChannel);
                }
                else if (control is HollyGrid)
                {
                    HollyGrid hollyGrid = (HollyGrid)control;
                    hollyGrid.SetLinkChannel(this._linkChannel);
                }
                // The form gets a fixed starting size and is then placed relative to this window
                // before it is shown.
                form.Size = new Size(900, 600);

                GuiEnvironment.SetWindowOpeningPosition(form, this);
                form.Show();
            }
            private void AddWidgetToTab(System.Windows.Forms.Control control, BrokerManagerWidget widgetType)
            {
                // The page is built around the control and added through the AddTab overload
                // below, which attaches the list and shows tabControl1.
                TabPageWithSingleControl tabPage = new TabPageWithSingleControl(widgetType, control, ConnectionMaster);

                AddTab(tabPage);
            }
            private void AddWidgetToTITab(System.Windows.Forms.Control control, BrokerManagerWidget widgetType)
            {
                TITabPageWithSingleControl tabPage = new TITabPageWithSingleControl(widgetType, control, ConnectionMaster);

                AddTab(tabPage);
            }
            /// <summary>
            /// Non-Holly pages are always added, each with a new id from _idCount, which is
            /// post-incremented. A Holly page is added only when its control is a HollyGrid
            /// attached to the robot.
            /// </summary>
            public void AddTab(TITabPageWithSingleControl tabPage)
            {
                AttachListToControl(tabPage.TheControl, tabPage.WidgetType);

                if (tabPage.WidgetType != BrokerManagerWidget.Holly)
                {
                    AddChildControl(tabPage, tabPage.Text, (this._idCount++).ToString());
                }
                else
                {
                    if (tabPage.WidgetType == BrokerManagerWidget.Holly)
                    {
                        if (HollyAITabIsAttached(tabPage.TheControl))
                            AddChildControl(tabPage, tabPage.Text, (this._idCount++).ToString());
                    }
                }

                // The tab control becomes visible with the first page added, even if that page was
                // a Holly tab that was not attached.
                if (!_tabControl.Visible)
                {
                    _tabControl.Visible = true;
                }
            }
            /// <summary>
            /// Any control that is not a HollyGrid counts as not attached.
            /// </summary>
            private bool HollyAITabIsAttached(System.Windows.Forms.Control control)
            {
                bool isAttached = false;
                HollyGrid hollyGrid = control as HollyGrid;
                if (hollyGrid != null)
                {
                    if (hollyGrid.AttachedToRobot) isAttached = true;
                }
                return isAttached;
            }
            /// <summary>
            /// Unlike the TITab overload, this one adds Holly pages without checking attachment,
            /// straight to tabControl1.
            /// </summary>
            public void AddTab(TabPageWithSingleControl tabPage)
            {
                AttachListToControl(tabPage.TheControl, tabPage.WidgetType);

                if (tabPage.WidgetType != BrokerManagerWidget.Holly)
                {
                    this.tabControl1.TabPages.Add(tabPage);
                }
                else
                {
                    if (tabPage.WidgetType == BrokerManagerWidget.Holly)
                    {
                        this.tabControl1.TabPages.Add(tabPage);
                    }

                }

                if (!tabControl1.Visible)
                {
                    tabControl1.Visible = true;
                }
            }

            /// <summary>
            /// The static Current is cleared only if it still points to this instance, so a newer
            /// robot is left alone.
            /// </summary>
            private void Robot_FormClosed(object sender, FormClosedEventArgs e)
            {
                if (RobotUtils.Current == this)
                {
                    RobotUtils.Current = null;
                }
                LayoutManager.Instance().LayoutRestoreComplete -= new LayoutRestoreCompleteHandler(this.Robot_LayoutRestoreComplete);
                // Trade requirements are reset when the robot closes, and chart listeners are told
                // about the change.
                CyleNia.TIProGUI.GuiEnvironment.TradeRequirements.SetAllFalse();
                // The call is made only when a handler is assigned.
                if (CyleNia.TIProGUI.GuiEnvironment.ChartTradeRequirementsUpdated != null)
                    CyleNia.TIProGUI.GuiEnvironment.ChartTradeRequirementsUpdated();

            }

            /// <summary>
            /// The path is DataDirectory\&lt;broker&gt;_&lt;account&gt;_metadata.xml. Exceptions
            /// are caught here and do not reach the caller.
            /// </summary>
            private void FreezeRobotMetadata(IBroker broker, Account account)
            {
                try
                {
                    string path = GuiEnvironment.DataDirectory + "\\" + broker.Name() + "_" + account.Name + "_metadata.xml";

                    XmlDocument xmlDocument = new XmlDocument();
                    // ORDERS must come before POSITIONS, because ThawRobotMetadata reads the two
                    // sections by position, not by name.
                    XmlNode rootNode = xmlDocument.CreateElement("LIGHTSPEEDROBOTMETADATA");
                    xmlDocument.AppendChild(rootNode);

                    XmlNode ordersNode = xmlDocument.CreateElement("ORDERS");
                    rootNode.AppendChild(ordersNode);

                    XmlNode positionsNode = xmlDocument.CreateElement("POSITIONS");
                    rootNode.AppendChild(positionsNode);

                    // Iterates over snapshots of the lists and keeps only items for the given
                    // broker and account.
                    List<TradeOrder> orders = _orders.ToList();
                    foreach (TradeOrder metaOrder in orders.Where(x => x.Broker == broker & x.Account == account))
                    {
                        XmlNode orderNode = XmlHelper.NewNode(ordersNode, "ORDER");
                        metaOrder.Save(orderNode);
                    }
                    List<Position> positions = _positions.ToList();
                    foreach (Position metaPosition in positions.Where(x => x.Broker == broker & x.Account == account))
                    {
                        XmlNode positionNode = XmlHelper.NewNode(positionsNode, "POSITION");
                        metaPosition.Save(positionNode);
                    }
                    // Overwrites any earlier file for this broker and account.
                    xmlDocument.Save(path);
                }
                catch (Exception exception)
                {
                    exception.ToString();
                }
            }

            /// <summary>
            /// Reads the file written by FreezeRobotMetadata. The restored objects only serve as
            /// keys to find live orders, executions and positions; they are not added to any list.
            /// Exceptions are caught here.
            /// </summary>
            private void ThawRobotMetadata(IBroker broker, Account account)
            {
                try
                {
                    string path = GuiEnvironment.DataDirectory + "\\" + broker.Name() + "_" + account.Name + "_metadata.xml";

                    if (File.Exists(path))
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(path);

                        XmlNode rootNode = XmlHelper.Node(xmlDocument, 0);
                        // Child 0 is read as orders and child 1 as positions. A file with fewer
                        // than two sections is ignored.
                        if (rootNode.ChildNodes.Count >= 2)
                        {
                            foreach (XmlNode orderNode in XmlHelper.Node(rootNode, 0).ChildNodes)
                            {
                                TradeOrder metaOrder = new TradeOrder();
                                metaOrder.Restore(orderNode);

                                // Entries with an empty StrategyId are skipped. Otherwise the
                                // first strategy with a matching id is used.
                                if (metaOrder.StrategyId != "")
                                {
                                    IEnumerable<TradingStrategy> findStrategies = _strategies.ToList().Where(x => x.Id == metaOrder.StrategyId);
                                    if (findStrategies.Count() > 0)
                                    {
                                        TradingStrategy strategy = findStrategies.First();

                                        // The live order is matched by BrokerOrderId, and its
                                        // executions by OrderId. Each matched execution is linked
                                        // to the strategy and added to it.
                                        IEnumerable<TradeOrder> findOrders = _orders.ToList().Where(x => x.BrokerOrderId == metaOrder.BrokerOrderId);
                                        if (findOrders.Count() > 0)
                                        {
                                            findOrders.First().TradingStrategy = strategy;

                                            IEnumerable<TradeExecution> findExecutions = _executions.ToList().Where(x => x.OrderId == metaOrder.OrderId);
                                            if (findExecutions.Count() > 0)
                                            {
                                                foreach (TradeExecution execution in findExecutions)
                                                {
                                                    execution.Strategy = strategy;
                                                    strategy.AddExecution(execution);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (XmlNode positionNode in XmlHelper.Node(rootNode, 1).ChildNodes)
                            {
                                Position metaPosition = new Position();
                                metaPosition.Restore(positionNode);

                                if (metaPosition.StrategyId != "")
                                {
                                    IEnumerable<TradingStrategy> findStrategies = _strategies.ToList().Where(x => x.Id == metaPosition.StrategyId);
                                    if (findStrategies.Count() > 0)
                                    {
                                        TradingStrategy strategy = findStrategies.First();

                                        // The position is matched by symbol and account name, and
                                        // the first match receives the strategy.
                                        IEnumerable<Position> findPositions = _positions.ToList().Where(x => x.Symbol == metaPosition.Symbol && (x.Account != null && x.Account.Name == metaPosition.Account.Name));
                                        if (findPositions.Count() > 0)
                                        {
                                            findPositions.First().Strategy = strategy;
                                        }
                                    }
                                }

                                // Profit bars are restored whether or not a strategy matched. Only
                                // bars whose date matches today's server date, compared as
                                // yyyy-MM-dd strings, are kept, and they replace the live list.
                                IEnumerable<Position> findPositions2 = _positions.ToList().Where(x => x.Symbol == metaPosition.Symbol && (x.Account != null && x.Account.Name == metaPosition.Account.Name));
                                if (findPositions2.Count() > 0)
                                {
                                    findPositions2.First().ProfitBars = metaPosition.ProfitBars.ToList().Where(x => x.Date.ToString("yyyy-MM-dd") == ServerFormats.Now.ToString("yyyy-MM-dd")).ToList();
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    exception.ToString();
                }
            }

            /// <summary>
            /// _robotClosing is set first, then the connected brokers are saved with the settings
            /// before cleanup and closing of child windows. Any exception is logged and does not
            /// stop the close.
            /// </summary>
            private void Robot_FormClosing(object sender, FormClosingEventArgs e)
            {
                try
                {
                    _robotClosing = true;
                    _robotSettings.ConnectedBrokers = GetConnectedBrokers();
                    _robotSettings.Save();

                    PreCloseCleanup();
                    // Walks backward because closing a form removes it from OpenForms, which would
                    // shift later indexes in a forward loop. Only floating widget forms and order
                    // entry forms are closed here.
                    for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                    {
                        FormWithSingleControl _formWithSingleControl = Application.OpenForms[i] as FormWithSingleControl;
                        OrderEntryForm _orderEntryForm = Application.OpenForms[i] as OrderEntryForm;
                        if (_formWithSingleControl != null && !_formWithSingleControl.IsDisposed)
                        {
                            _formWithSingleControl.Close();
                        }
                        else if (_orderEntryForm != null && !_orderEntryForm.IsDisposed)
                        {
                            _orderEntryForm.Close();
                        }
                    }
                    CloseAllDocuments();
                }
                catch (Exception exception)
                {
                    AddMessage("Got exception in Robot_FormClosing: " + exception.Message + ", st=" + exception.StackTrace, "N/A", true);
                }
            }
        }
 }
