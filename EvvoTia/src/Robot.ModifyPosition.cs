/*
 * Turns a request to change an open position into broker orders, either as a percentage of the
 * position or from a quick-button setup. positionsGrid_ModifyPosition sizes a market order from a
 * signed percentage, checks the fractional-share minimum and the order maximums, lists the
 * position as pending and submits a GTC market order. positionsGrid_ModifyPositionQuickButton
 * hands plain market buttons sized in positions, with no time stop and no stop loss or profit
 * target, to that percentage path. For other buttons it derives the price, limit price, share
 * count, order type, time in force and time stop, and fills in the assigned strategy when its Id
 * is "1" or "-1". It then passes bracketed orders to the strategy as an alert, sends time-stopped
 * new positions through SubmitOrders with row data, or calls SubmitOrder directly. When a check
 * fails, both methods report a message and return without sending.
 */
using System;
using System.Linq;
using System.Reflection.Emit;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using CefSharp;
using CefSharp.WinForms;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;
using WinFormsUI.ThemeVS2015;

namespace EvvoTia
{
    #region Robot
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost {

        #region Member Variables

        #region Broker
        /// <summary>
        /// The percentage is signed: the quick-button path passes a negative value for sells.
        /// GetBuy and GetShares turn it into an order side and a quantity for this position, and
        /// only a non-zero quantity goes on to the checks.
        /// </summary>
        private void positionsGrid_ModifyPosition(Position position, double percentage, TradeOrderSource source) {

            string symbol = position.Symbol;
            bool buy = GetBuy(position, percentage);
            decimal numberOfShares = GetShares(position, percentage);

            if (numberOfShares != 0) {
                // Without an Instrument the order value stays 0, so ValidateOrderMaximums sees
                // only the share count as non-zero in that case.
                decimal orderValue = 0;
                if (position.Instrument != null)
                    orderValue = numberOfShares * position.Instrument.Last;

                // The fractional minimum applies only when the account has fractional trading
                // enabled; otherwise any non-zero quantity passes this check.
                if (position.Account.FractionalTrading.Enabled && numberOfShares < position.Account.FractionalTrading.MinimumShares) {
                    AddMessage("Not sending order: " + symbol + "; Fraction Share Quantity is Less Than the Minimum", "Quick Button", true);
                    return;
                }

                string tmp = "";
                // tmp receives the rejection reason from ValidateOrderMaximums, and it is appended
                // to the message.
                if (!ValidateOrderMaximums(orderValue, numberOfShares, out tmp)) {
                    AddMessage("Not sending order: " + symbol + "; " + tmp,"Quick Button", true);
                    return;
                }

                AddMessage("Sending order: " + symbol + ", shares=" + numberOfShares.ToString() + ", buy=" + buy.ToString(), "N/A", true);
                // The broker is taken from the account only when the position has none, because
                // the order below is sent through position.Broker.
                if (position.Broker == null && position.Account != null)
                    position.Broker = position.Account.Broker;

                // The security type defaults to "STK" and is replaced by the Instrument's own type
                // when one exists.
                string secType = "STK";
                if (position.Instrument != null)
                    secType = position.Instrument.SecType;


                // The position is listed as pending before the order goes out. The order uses
                // Instrument.Symbol, so a position without an Instrument, which the checks above
                // allow, sends nothing.
                if (position.Instrument == null) {
                    AddMessage("Not sending order: " + symbol + "; no instrument", "Quick Button", true);
                    return;
                }
                // The position goes on the pending list just before the submit, so it is already
                // listed when the order goes out.
                AddPositionToPendingActionsList(position);
                // A plain market order with no limit or stop price, good till cancelled, carrying
                // the position's own strategy.
                position.Broker.SubmitOrder(position.Account, position.Instrument.Symbol, buy, TradeType.Market, 
                    numberOfShares, null, null, position.Strategy, null, null, null, null, null, source, secType, "GTC");
            }
            else {
                // A zero quantity is reported rather than silently dropped.
                AddMessage("Not sending order: " + symbol + "; for 0 Shares", "Quick Button", true);
            }
        }

        private void positionsGrid_ModifyPositionQuickButton(Position position, QuickButtonSetup quickButtonSetup, TradeOrderSource source) {

            // Only market buttons sized in positions, with no time stop, stop loss or profit
            // target, take the percentage path. OrderQuantity is a fraction of the position, so it
            // is scaled to a percent. For example, quantity 1 with "1/2 Pos." and Sell gives 100,
            // then 50, then -50.
            if (quickButtonSetup.OrderType == "Market" && (quickButtonSetup.OrderSide == "Buy" || quickButtonSetup.OrderSide == "Sell") && quickButtonSetup.OrderQuantity > 0 &&
                (quickButtonSetup.OrderQuantityUnits == "Position" || quickButtonSetup.OrderQuantityUnits.Contains("Pos.")) && quickButtonSetup.TimeStopDays == 0 &&
                quickButtonSetup.TimeStopMinutes == 0 && !quickButtonSetup.StopLoss && !quickButtonSetup.ProfitTarget) {

                double percentageOrder = Convert.ToDouble(quickButtonSetup.OrderQuantity) * 100;
                if (quickButtonSetup.OrderQuantityUnits == "1/2 Pos.")
                    percentageOrder /= 2;
                else if (quickButtonSetup.OrderQuantityUnits == "1/4 Pos.")
                    percentageOrder /= 4;
                if (quickButtonSetup.OrderSide == "Sell")
                    percentageOrder *= -1;

                positionsGrid_ModifyPosition(position, percentageOrder, source);
                return;
            }

            // From here the button is turned into a full order: price, limit price, size, order
            // type, time in force and time stop.
            string symbol = position.Symbol;
            bool buy = quickButtonSetup.OrderSide == "Buy";
            string secType = "STK";
            if (position.Instrument != null)
                secType = position.Instrument.SecType;

            decimal? price = null;

            // Market orders keep a null price. Other order types take their default price from the
            // Instrument's Last, Ask or Bid.
            if (quickButtonSetup.OrderType != "Market" && position.Instrument != null) {
                if (quickButtonSetup.OrderDefaultPrice == "Last")
                    price = position.Instrument.Last;
                else if (quickButtonSetup.OrderDefaultPrice == "Ask")
                    price = position.Instrument.Ask;
                else if (quickButtonSetup.OrderDefaultPrice == "Bid")
                    price = position.Instrument.Bid;

                // A "Prompt" setting, an unrecognised default or a zero quote opens the price
                // dialog. Cancelling it abandons the action with no message.
                if (quickButtonSetup.OrderDefaultPrice == "Prompt" || !price.HasValue || price == 0) {
                    OrderPriceForm form = new OrderPriceForm(quickButtonSetup, position, null, (decimal?)null);
                    if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        price = form.Price;
                    else
                        return;
                }
            }

            decimal? limitPrice = null;

            // The limit price is offset from the stop price: above it for a buy and below it for a
            // sell. For example, a buy stop at 10.00 with offset 0.05 gives a limit of 10.05. With
            // a zero offset, no limit price is set.
            if (quickButtonSetup.OrderType == "Stop Limit" && price.HasValue && price > 0 && quickButtonSetup.OrderLimitPriceOffset != 0) {
                if (buy)
                    limitPrice = price.Value + quickButtonSetup.OrderLimitPriceOffset;
                else
                    limitPrice = price.Value - quickButtonSetup.OrderLimitPriceOffset;
            }

            // Dollar amounts are floored to whole shares. For example, 1000 at 25.50 is 39.2,
            // which gives 39. Market orders have no price, so position.Last is used instead. If
            // neither is positive, shares stays 0 and nothing is sent further down.
            int shares = 0;
            if (quickButtonSetup.OrderQuantityUnits == "Dollars") {
                if (price.HasValue && price > 0)
                    shares = Convert.ToInt32(Math.Floor(quickButtonSetup.OrderQuantity / price.Value));
                else if (position.Instrument != null && position.Last > 0)
                    shares = Convert.ToInt32(Math.Floor(quickButtonSetup.OrderQuantity / position.Last));
            }
            else if (quickButtonSetup.OrderQuantityUnits == "Shares")
                shares = Convert.ToInt32(quickButtonSetup.OrderQuantity);
            else if (quickButtonSetup.OrderQuantityUnits == "Position")
                shares = Convert.ToInt32(quickButtonSetup.OrderQuantity * position.Shares);
            else if (quickButtonSetup.OrderQuantityUnits == "1/2 Pos.")
                shares = Convert.ToInt32(quickButtonSetup.OrderQuantity * position.Shares / 2);
            else if (quickButtonSetup.OrderQuantityUnits == "1/4 Pos.")
                shares = Convert.ToInt32(quickButtonSetup.OrderQuantity * position.Shares / 4);

            // An unmatched order type stays Unknown. Neither SubmitOrder branch at the end then
            // fires, so nothing is sent.
            TradeType tradeType = TradeType.Unknown;
            if (quickButtonSetup.OrderType == "Market")
                tradeType = TradeType.Market;
            else if (quickButtonSetup.OrderType == "Limit")
                tradeType = TradeType.Limit;
            else if (quickButtonSetup.OrderType == "Stop")
                tradeType = TradeType.Stop;
            else if (quickButtonSetup.OrderType == "Stop Limit")
                tradeType = TradeType.StopLimit;

            string tif = "Day";
            int goodForSeconds = 0;
            // A custom setting becomes GTD with a lifetime in seconds. For example, 2 Hours gives
            // 2 * 60 * 60 = 7200. Any other setting is passed through upper-cased with no
            // lifetime.
            if (quickButtonSetup.TIFSetting == "Custom") {
                tif = "GTD";
                if (quickButtonSetup.TIFCustomIncrement == "Seconds")
                    goodForSeconds = quickButtonSetup.TIFCustomValue;
                else if (quickButtonSetup.TIFCustomIncrement == "Minutes")
                    goodForSeconds = quickButtonSetup.TIFCustomValue * 60;
                else if (quickButtonSetup.TIFCustomIncrement == "Hours")
                    goodForSeconds = quickButtonSetup.TIFCustomValue * 60 * 60;
                else if (quickButtonSetup.TIFCustomIncrement == "Days")
                    goodForSeconds = quickButtonSetup.TIFCustomValue * 60 * 60 * 24;
            }
            else {
                tif = quickButtonSetup.TIFSetting.ToUpper();
                goodForSeconds = 0;
            }

            DateTime? timeStop = null;
            DateTime? timeStopTimeOfDay = null;
            DateTime? timeStopDate = null;
            DateTime marketOpen = GuiEnvironment.GetMarketOpenLocalTime();
            DateTime marketClose = GuiEnvironment.GetMarketCloseLocalTime();

            // The time stop is a time of day taken from market open or close, placed on today or
            // TimeStopDays ahead. For example, "Before Close" with 15 minutes and a 16:00 close
            // gives 15:45 today. Any other setting leaves timeStop null.
            if (quickButtonSetup.TimeStopMinutes > 0) {
                if (quickButtonSetup.TimeStopSetting == "After Open")
                    timeStopTimeOfDay = marketOpen.AddMinutes(quickButtonSetup.TimeStopMinutes);
                else if (quickButtonSetup.TimeStopSetting == "Before Close")
                    timeStopTimeOfDay = marketClose.AddMinutes(quickButtonSetup.TimeStopMinutes * -1);

                if (quickButtonSetup.TimeStopDays > 0)
                    timeStopDate = DateTime.Now.Date.AddDays(quickButtonSetup.TimeStopDays);
                else
                    timeStopDate = DateTime.Now.Date;

                if (timeStopDate.HasValue && timeStopTimeOfDay.HasValue)
                    timeStop = timeStopDate.Value.Date.Add(timeStopTimeOfDay.Value.TimeOfDay);
            }

            DateTime? limitGoodTill = null;
            // A good-till time exists only for GTD orders with a positive lifetime, counted from
            // the server clock.
            if (tif == "GTD" && goodForSeconds > 0)
                limitGoodTill = ServerFormats.Now.AddSeconds(goodForSeconds);

            // Only strategies with Id "1" or "-1" are filled in from the button. Any other
            // strategy returned is used as it is.
            TradingStrategy strategy = AssignStrategyToOrder(symbol, buy);
            if (strategy != null && (strategy.Id == "1" || strategy.Id == "-1")) {

                strategy.LastSymbol = symbol;
                CyleNia.MiscSupport.Instrument instrument = GetInstrument(strategy.LastSymbol, secType);
                // The signal price is updated only when the looked-up instrument has a positive
                // Last.
                if (instrument.Last > 0)
                    strategy.LastSignalPrice = instrument.Last;
                strategy.LastSignalTime = ServerFormats.Now;
                strategy.Account = position.Account;
                strategy.TimeInForce = tif;
                strategy.LimitGoodForSeconds = goodForSeconds;

                // The entry type mirrors the order type. For Unknown the existing TradeEntryType
                // is left as it was.
                if (tradeType == TradeType.StopLimit)
                    strategy.TradeEntryType = TradeEntryType.StopLimit;
                else if (tradeType == TradeType.Stop)
                    strategy.TradeEntryType = TradeEntryType.Stop;
                else if (tradeType == TradeType.Limit)
                    strategy.TradeEntryType = TradeEntryType.Limit;
                else if (tradeType == TradeType.Market)
                    strategy.TradeEntryType = TradeEntryType.Market;

                if (quickButtonSetup.StopLoss) {
                    strategy.StopLossType = TradeStopLossType.IfTouched;
                    strategy.StopLossFilter = "Price";

                    // A "$" stop is an absolute offset. A "%" stop is a share of Last for market
                    // orders or of the chosen price otherwise. For example, 2% at 50.00 gives an
                    // offset of 1.00. If neither base is available, the previous offset is kept.
                    if (quickButtonSetup.StopLossType == "$")
                        strategy.StopLossOffset = quickButtonSetup.StopLossValue;
                    else if (quickButtonSetup.StopLossType == "%" && tradeType == TradeType.Market && position.Instrument != null)
                        strategy.StopLossOffset = quickButtonSetup.StopLossValue / 100 * position.Instrument.Last;
                    else if (quickButtonSetup.StopLossType == "%" && price.HasValue)
                        strategy.StopLossOffset = quickButtonSetup.StopLossValue / 100 * price.Value;

                    // Duplicate orders are allowed only when a stop loss is attached.
                    strategy.AllowDuplicateOrders = true;
                }
                else {
                    strategy.StopLossType = TradeStopLossType.None;
                }

                if (quickButtonSetup.ProfitTarget) {
                    strategy.TargetType = TradeStopLossType.IfTouched;
                    strategy.TargetFilter = "Price";

                    // The profit target offset is derived the same way as the stop loss: absolute
                    // for "$", or a percentage of Last for market orders and of the chosen price
                    // otherwise.
                    if (quickButtonSetup.ProfitTargetType == "$")
                        strategy.TargetOffset = quickButtonSetup.ProfitTargetValue;
                    else if (quickButtonSetup.ProfitTargetType == "%" && tradeType == TradeType.Market && position.Instrument != null)
                        strategy.TargetOffset = quickButtonSetup.ProfitTargetValue / 100 * position.Instrument.Last;
                    else if (quickButtonSetup.ProfitTargetType == "%" && price.HasValue)
                        strategy.TargetOffset = quickButtonSetup.ProfitTargetValue / 100 * price.Value;
                }
                else {
                    strategy.TargetType = TradeStopLossType.None;
                }

                strategy.OutsideRth = quickButtonSetup.TIFFillAfterHours;
            }

            // The row data describes the entry for the strategy or for SubmitOrders.
            // TradeDirection is "1" for a buy and "0" for a sell.
            CyleNia.MiscSupport.RowData rowData = new CyleNia.MiscSupport.RowData();
            rowData.Data.Add("SYMBOL", symbol);
            rowData.Data.Add("TradeDirection", (buy ? "1" : "0"));
            rowData.Data["TRADE_SOURCE"] = "quick_button";
            rowData.Data.Add("MANUALLY_INITIATED", "1");

            if (tradeType == TradeType.Market || tradeType == TradeType.Limit) {
                if (price.HasValue && price > 0)
                    rowData.Data.Add("EntryLimitPrice", price);
            }
            else if (tradeType == TradeType.Stop || tradeType == TradeType.StopLimit) {
                if (limitPrice.HasValue && limitPrice > 0)
                    rowData.Data.Add("EntryLimitPrice", limitPrice);
                if (price.HasValue && price > 0)
                    rowData.Data.Add("EntryStopPrice", price);
            }

            rowData.Data.Add("GoodForSeconds", goodForSeconds);

            // Zero shares leaves TotalShares out of the row data.
            if (shares > 0)
                rowData.Data.Add("TotalShares", shares);
            // The time stop is sent as a time_t value through ServerFormats.
            if (timeStop.HasValue)
                rowData.Data.Add("TimeStopTimeT", ServerFormats.ToTimeT(timeStop.Value));

            // A share count of 0 ends the method here without any message.
            if (shares != 0) {
                decimal orderValue = 0;

                if (tradeType == TradeType.Market || tradeType == TradeType.Limit) {
                    if (price.HasValue && price > 0)
                        orderValue = Convert.ToDecimal(shares) * price.Value;
                    else if (position.Instrument != null)
                        orderValue = Convert.ToDecimal(shares) * position.Instrument.Last;
                }
                else if (tradeType == TradeType.Stop || tradeType == TradeType.StopLimit) {
                    // Stop orders are valued at the offset limit price when there is one,
                    // otherwise at Last, never at the stop price itself.
                    if (limitPrice.HasValue && limitPrice > 0)
                        orderValue = Convert.ToDecimal(shares) * limitPrice.Value;
                    else if (position.Instrument != null)
                        orderValue = Convert.ToDecimal(shares) * position.Instrument.Last;
                }

                string tmp = "";
                if (!ValidateOrderMaximums(orderValue, shares, out tmp)) {
                    AddMessage("Not sending order initiated from " + quickButtonSetup.ButtonName + " Quick Button for " + symbol + "; " + tmp, "Quick Button", true);
                    return;
                }

                // The broker is filled in from the account before either submit path uses
                // position.Broker.
                if (position.Broker == null && position.Account != null)
                    position.Broker = position.Account.Broker;

                // Bracketed orders are handed to the strategy as an alert and never go through
                // SubmitOrder. This step, and the time stop below, need a non-null strategy.
                if (strategy == null && (quickButtonSetup.StopLoss || quickButtonSetup.ProfitTarget || (timeStop.HasValue && !IsExistingPosition(symbol, position.Account)))) {
                    AddMessage("Not sending order initiated from " + quickButtonSetup.ButtonName + " Quick Button for " + symbol + "; no strategy available", "Quick Button", true);
                    return;
                }
                // With a stop loss or profit target the strategy receives the row data as an
                // alert, and the method returns without calling SubmitOrder.
                if (quickButtonSetup.StopLoss || quickButtonSetup.ProfitTarget) {
                    strategy.ProcessAlert(rowData);
                    return;
                }

                // A time stop is honoured only when opening a new position: the order goes through
                // SubmitOrders with the row data and strategy. For an existing position the order
                // falls through to SubmitOrder, which carries no time stop.
                if (timeStop.HasValue && !IsExistingPosition(symbol, position.Account)) {

                    CyleNia.MiscSupport.Instrument instrument = GetInstrument(symbol, secType);
                    AddMessage("Sending manual trade initiated from " + quickButtonSetup.ButtonName + " Quick Button for " + symbol + " from " + strategy.Name + ", rowdata=" + rowData.ToString(), "Order Sent", true);
                    position.Broker.SubmitOrders(position.Account, instrument, rowData, strategy);
                    return;
                }

                AddMessage(string.Format("Sending trade initiated from {0} Quick Button for {1}, buy={2}, tradetype={3}, shares={4}, limitprice={5}, stopprice={6}",
                    quickButtonSetup.ButtonName, symbol, buy, tradeType, shares, tradeType == TradeType.Market || tradeType == TradeType.Limit ? price : limitPrice, (tradeType == TradeType.Stop || tradeType == TradeType.StopLimit) ? price : (decimal?)null), "Quick Button", true);

                // Market and limit orders pass the chosen price as the limit price with no stop.
                // Stop orders pass the offset limit first and the trigger price as the stop. Both
                // carry the good-till time and time in force worked out above.
                if (tradeType == TradeType.Market || tradeType == TradeType.Limit)
                    position.Broker.SubmitOrder(position.Account, symbol, buy, tradeType, Convert.ToDecimal(shares), price, null, position.Strategy, null, null, null, limitGoodTill, null, source, secType, tif);
                else if (tradeType == TradeType.Stop || tradeType == TradeType.StopLimit)
                    position.Broker.SubmitOrder(position.Account, symbol, buy, tradeType, Convert.ToDecimal(shares), limitPrice, price, position.Strategy, null, null, null, limitGoodTill, null, source, secType, tif);
            }
        }

        #endregion Broker
        #endregion Member Variables

    }
    #endregion Robot
}
