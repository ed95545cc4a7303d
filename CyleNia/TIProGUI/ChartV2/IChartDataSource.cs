using System;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// Where a chart gets its bars and live quotes. Callbacks may come on any thread.
    /// </summary>
    public interface IChartDataSource : IDisposable
    {
        /// <summary>Asks for bars; done gets the result once (Failed when they could not be had).</summary>
        void RequestBars(BarsRequest request, Action<BarsResult> done);

        /// <summary>Streams the quotes of a symbol to onQuote until the returned handle is disposed.</summary>
        IDisposable SubscribeQuotes(string symbol, Action<ChartQuote> onQuote);
    }
}
