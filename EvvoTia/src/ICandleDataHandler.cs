using System.Collections.Generic;
using static CyleNia.TIProGUI.Charts;

namespace EvvoTia
{
    /// <summary>
    /// A click-to-trade choice on candle charts, supplied by a robot helper (*CandleTrader.DLL):
    /// it sees each candle as it is built and completed, and raises TradeSignal to trade.
    /// </summary>
    public interface ICandleDataHandler
    {
        event TradeSignalHandler TradeSignal;

        string GetHandlerDescription(TIDataPoint point, bool clickToTrade);

        void HandleCandleData(TIDataPoint candleData, List<TIDataPoint> candles);

        void HandleCompletedCandle(TIDataPoint comletedCandle, List<TIDataPoint> candles);
    }
}
