using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using EvvoTia;
using Xunit;
using static CyleNia.TIProGUI.Charts;

namespace Tests.Brokers
{
    /// <summary>
    /// 002's candle trade helper, found the way the Robot finds it (*CandleTrader.DLL beside the
    /// program, factory GetBrokerExtensions), and the trade signals of its candle handlers.
    /// </summary>
    public class CandleTraderTests
    {
        [Fact]
        public void LoaderFindsTheHelperWhoseHandlersSignalOnEachNewCandle()
        {
            IRobotHelper helper = Assert.Single(new ExtensionHelper(null, "*CandleTrader.DLL", "GetBrokerExtensions").GetExtensions<IRobotHelper>());
            List<RowData> signals = new List<RowData>();
            helper.TradeSignal += signals.Add;
            TIDataPoint candle = new TIDataPoint { Symbol = "AAPL", Time = DateTime.Today, Open = 10, High = 11, Low = 9, Close = 10.5, Volume = 1000 };
            List<TIDataPoint> candles = new List<TIDataPoint> { candle };

            List<ICandleDataHandler> handlers = helper.CandleDataHandlers();

            Assert.Equal(new[] { "Go Long using this candle", "Go Short using this candle" }, handlers.Select(h => h.GetHandlerDescription(candle, true)));
            foreach (ICandleDataHandler handler in handlers)
                handler.HandleCompletedCandle(candle, candles);
            Assert.Empty(signals);
            handlers[0].HandleCandleData(candle, candles);
            Assert.Single(signals);
            handlers[1].HandleCandleData(candle, candles);
            Assert.Equal(2, signals.Count);
            // Each signal carries the candle's symbol and close, and whether it is the long or the short choice.
            Assert.Equal(new[] { "AAPL", "AAPL" }, signals.Select(s => s.GetAsString("SYMBOL", "")));
            Assert.Equal(new[] { 10.5, 10.5 }, signals.Select(s => s.GetAsDouble("PRICE", 0D)));
            Assert.Equal(new bool?[] { true, false }, signals.Select(s => s.GetAsBool("IsLong")));
        }
    }
}
