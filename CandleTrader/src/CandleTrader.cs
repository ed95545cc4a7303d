using System;
using EvvoTia;
using CyleNia.Extensions;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.Charts;

namespace CandleTrader
{
    public class CandleTrader : IRobotHelper
    {
        /// <summary>
        /// Take the parameter from the sample program (Program.cs) and convert it to the
        /// type where we can use it.  This must be a factory method because this is the
        /// way the robot program finds this code and creates it in the first place. 
        /// </summary>
        /// <param name="robotProgram">We want this to be of type IMainProgram but
        /// sometimes things are loaded in some different order so to be safe let's treat
        /// it as an object for a while.</param>
        /// <returns>Any plug ins created.  In our case this will always be just one item.
        /// </returns>
        public static System.Collections.Generic.IList<object> GetBrokerExtensions(object robotProgram) {
            // Capacity one matches the single plug-in this factory always returns.
            var ls = new System.Collections.Generic.List<Object>(1); // allocate room for one object
            // The cast throws InvalidCastException if robotProgram is not an IMainProgram, and
            // then no plug-in is returned; a null robotProgram casts to null without error.
            ls.Add(new CandleTrader((IMainProgram)robotProgram));    // initialize the one thing this factory method makes
            return ls;
        }

        /// <summary>
        /// This is the standard place to handle initialization.  This routine should not
        /// block because otherwise it will delay the initialization of the other plugins.
        /// </summary>
        /// <param name="mainProgram"></param>
        public CandleTrader(IMainProgram mainProgram) { 
        }

        /// <summary>
        /// This only matters if we are using a candle style chart.  In that case, use this
        /// object to implement a click-to-trade strategy.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<ICandleDataHandler> CandleDataHandlers() {
            // A new list with fresh handler objects is built on every call, so each call adds new
            // subscriptions; handlers from earlier calls stay attached to this instance as long as
            // they are referenced.
            var ls = new System.Collections.Generic.List<ICandleDataHandler>();
            var longs = new TradeCandleLong();
            // Both handlers feed the same TradeCandleRowData, so subscribers of
            // CandleTrader.TradeSignal get one stream; the row's IsLong tells a long signal from
            // a short one.
            longs.TradeSignal += TradeCandleRowData;
            ls.Add(longs);
            var shorts = new TradeCandleShort();
            shorts.TradeSignal += TradeCandleRowData;
            ls.Add(shorts);
            return ls;
        }

        /// <summary>
        /// This is linked to the ICandleDataHandler.TradeSignal.  When that triggers then
        /// this triggers.
        /// </summary>
        /// <param name="rowData">The candle where the user click-to-traded</param>
        private void TradeCandleRowData(CyleNia.MiscSupport.RowData rowData) {
            // Trigger our TradeSignal
            TradeSignal?.Invoke(rowData);
        }

        /// <summary>
        /// The signal for a click-to-trade on a candle, with what the robot reads from it: the
        /// candle's symbol, its close as the price and the direction.
        /// </summary>
        internal static CyleNia.MiscSupport.RowData CandleRowData(TIDataPoint candle, bool isLong) {
            var rowData = new CyleNia.MiscSupport.RowData();
            rowData.Data["SYMBOL"] = candle.Symbol;
            rowData.Data["PRICE"] = candle.Close;
            rowData.Data["IsLong"] = isLong;
            return rowData;
        }

        /// <summary>
        /// This ignores the trade.  We don't need to do anything there right now.
        /// </summary>
        /// <param name="tradeExecution">This tells us about completed trades.</param>
        /// <param name="tradeOrder">The order the execution belongs to.</param>
        public void HandleExecution(TradeExecution tradeExecution, TradeOrder tradeOrder) {
        }

        /// <summary>
        /// This event triggers whenever we get a valid rowData from a candle, and then it
        /// will be used to create a trade.
        /// </summary>
        public event TradeSignalHandler TradeSignal;
    }

    /// <summary>
    /// This is where we buy when the user clicks on our chart.
    /// </summary>
    public class TradeCandleLong : ICandleDataHandler
    {
        /// <summary>
        /// The description shown for this click-to-trade choice.
        /// </summary>
        /// <param name="point">A candle from the chart user clicked on.</param>
        /// <param name="clickToTrade"></param>
        /// <returns></returns>
        public string GetHandlerDescription(TIDataPoint point, bool clickToTrade) {
            // The text is fixed; point and clickToTrade do not change it.
            return "Go Long using this candle";
        }
        /// <summary>
        /// If the user template this is added to has a candle chart, then this triggers when the candle is
        /// generated.
        /// </summary>
        /// <param name="candleData">The candle generated.</param>
        /// <param name="candles">All of the candles in the chart, including ones from before.</param>
        public void HandleCandleData(TIDataPoint candleData, System.Collections.Generic.List<TIDataPoint> candles) {
            TradeSignal?.Invoke(CandleTrader.CandleRowData(candleData, true));
        }
        /// <summary>
        /// Called when a candle is completed.  Nothing to do here.
        /// </summary>
        /// <param name="comletedCandle"></param>
        /// <param name="candles"></param>
        public void HandleCompletedCandle(TIDataPoint comletedCandle, System.Collections.Generic.List<TIDataPoint> candles) {
        }
        /// <summary>
        /// Raised once per HandleCandleData call; with no subscriber the null-conditional call does
        /// nothing.
        /// </summary>
        public event TradeSignalHandler TradeSignal;
    }

    /// <summary>
    /// Mirrors TradeCandleLong and differs only in the description text and the direction.
    /// </summary>
    public class TradeCandleShort : ICandleDataHandler
    {
        public string GetHandlerDescription(TIDataPoint point, bool clickToTrade) {
            return "Go Short using this candle";
        }
        public void HandleCandleData(TIDataPoint candleData, System.Collections.Generic.List<TIDataPoint> candles) {
            TradeSignal?.Invoke(CandleTrader.CandleRowData(candleData, false));
        }
        public void HandleCompletedCandle(TIDataPoint comletedCandle, System.Collections.Generic.List<TIDataPoint> candles) {
        }
        /// <summary>
        /// Raised once per HandleCandleData call, with no effect when nothing is subscribed.
        /// </summary>
        public event TradeSignalHandler TradeSignal;
    }
}
