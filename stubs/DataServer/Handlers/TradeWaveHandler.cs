using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "trade_wave" (symbol, direction Buy/Sell/Up/Down, time_frame 1m ... 60m, Day, Week, Month):
    /// the trend of a symbol's price for the Money Machine, from the prices of MarketData.PriceAt.
    /// FAST is the average of the last FAST_CANDLES closes of candles of the time frame (1m when
    /// none is given), SLOW that of the last SLOW_CANDLES. The wave has turned against a long
    /// (Buy, Up) when FAST is below SLOW and against a short (Sell, Down) when it is above; then
    /// CAN_EXIT is 1 and REASON says so. Answer: API with TRADE_WAVE SYMBOL DIRECTION CAN_EXIT
    /// FAST SLOW REASON; a symbol with no prices, or an unknown direction, gets an error reply.
    /// </summary>
    public class TradeWaveHandler : ICommandHandler
    {
        public const int FAST_CANDLES = 5;
        public const int SLOW_CANDLES = 20;

        private readonly MarketData _market;

        public TradeWaveHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "trade_wave"; }
        }

        public void Handle(Request request)
        {
            string symbol = request.Get("symbol").Trim().ToUpperInvariant();
            string direction = request.Get("direction");
            bool? isLong = direction == "Buy" || direction == "Up" ? true : direction == "Sell" || direction == "Down" ? false : (bool?)null;
            TimeSpan candle = CandleLength(request.Get("time_frame"));
            DateTime now = DateTime.UtcNow;
            double? last = _market.PriceAt(symbol, now);
            if (last == null || isLong == null)
            {
                request.ReplyError(last == null ? "no prices for " + symbol : "unknown direction: " + direction);
                return;
            }
            double fast = Average(symbol, now, candle, FAST_CANDLES);
            double slow = Average(symbol, now, candle, SLOW_CANDLES);
            bool canExit = isLong.Value ? fast < slow : fast > slow;
            XmlDocument answer = Request.NewApi();
            XmlElement wave = answer.CreateElement("TRADE_WAVE");
            wave.SetAttribute("SYMBOL", symbol);
            wave.SetAttribute("DIRECTION", direction);
            wave.SetAttribute("CAN_EXIT", canExit ? "1" : "0");
            wave.SetAttribute("FAST", Text(fast));
            wave.SetAttribute("SLOW", Text(slow));
            wave.SetAttribute("REASON", canExit
                ? "Fast average " + Text(fast) + (isLong.Value ? " crossed below" : " crossed above") + " slow average " + Text(slow)
                : "");
            answer.DocumentElement.AppendChild(wave);
            request.Reply(answer);
        }

        /// <summary>The average close of the last count candles before now.</summary>
        private double Average(string symbol, DateTime now, TimeSpan candle, int count)
        {
            return Enumerable.Range(0, count).Select(i => _market.PriceAt(symbol, now - TimeSpan.FromTicks(candle.Ticks * i)) ?? 0).Average();
        }

        private static TimeSpan CandleLength(string timeFrame)
        {
            switch (timeFrame)
            {
                case "Day":
                    return TimeSpan.FromDays(1);
                case "Week":
                    return TimeSpan.FromDays(7);
                case "Month":
                    return TimeSpan.FromDays(30);
            }
            int minutes;
            if (timeFrame.EndsWith("m") && int.TryParse(timeFrame.TrimEnd('m'), NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes) && minutes > 0)
                return TimeSpan.FromMinutes(minutes);
            return TimeSpan.FromMinutes(1);
        }

        private static string Text(double value)
        {
            return Math.Round(value, 4).ToString(CultureInfo.InvariantCulture);
        }
    }
}
