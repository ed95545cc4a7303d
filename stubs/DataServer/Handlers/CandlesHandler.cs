using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "candles_command" (the Robot's MAKE_AND_SHOW_COMMAND setting names it): make_and_show
    /// (prototype, symbols separated by spaces) answers the candles of each symbol, made from the
    /// prices of MarketData.PriceAt. The prototype is "daily" or "intraday", then the columns
    /// ({NAME {{formula}}} ...; START, OPEN, HIGH, LOW, CLOSE and VOLUME are known, and any other,
    /// like adjCLOSE, is the close: the stand-in's prices need no adjusting), then the options
    /// {row_count N minutes_per_candle M start_offset S end_offset E ...}. Daily candles cover the
    /// regular sessions of the last row_count market days; intraday candles of M minutes (1 by
    /// default) cover today's session (the last market day's when the market has not opened
    /// today), widened by start_offset minutes before the 9:30 open and end_offset after the 16:00
    /// close, up to now; the last row_count are kept. Each symbol's answer is API type="result"
    /// symbol= whose text is CSV: a header, then a row a candle, oldest first, of SYMBOL, DATE
    /// (New York time) and the prototype's columns (START is the candle's start as time_t). A
    /// symbol with no prices has the header alone. Then API type="done" ends the answer.
    /// </summary>
    public class CandlesHandler : ICommandHandler
    {
        private readonly MarketData _market;

        public CandlesHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public virtual string Command
        {
            get { return "candles_command"; }
        }

        public void Handle(Request request)
        {
            if (request.Get("subcommand") != "make_and_show")
            {
                request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                return;
            }
            string prototype = request.Get("prototype").Trim();
            bool daily = prototype.StartsWith("daily", StringComparison.Ordinal);
            List<string> columns = Regex.Matches(prototype, @"\{([A-Za-z_][A-Za-z0-9_]*)\s+\{\{").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Dictionary<string, int> options = Options(prototype);
            int rowCount = Option(options, "row_count", 100);
            int minutes = Math.Max(1, Option(options, "minutes_per_candle", 1));
            List<KeyValuePair<DateTime, DateTime>> candles = daily
                ? DailyCandles(rowCount)
                : IntradayCandles(minutes, Option(options, "start_offset", 0), Option(options, "end_offset", 0), rowCount);
            foreach (string symbol in request.Get("symbols").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlDocument result = PaperBook.Message("result");
                result.DocumentElement.SetAttribute("symbol", symbol.ToUpperInvariant());
                result.DocumentElement.InnerText = Csv(symbol, columns, candles);
                request.Reply(result);
            }
            request.Reply(PaperBook.Message("done"));
        }

        private string Csv(string symbol, List<string> columns, List<KeyValuePair<DateTime, DateTime>> candles)
        {
            StringBuilder csv = new StringBuilder("SYMBOL,DATE," + string.Join(",", columns) + "\n");
            if (_market.PriceAt(symbol, DateTime.UtcNow) == null)
                return csv.ToString();
            Dictionary<string, string> values = _market.Find(symbol);
            double perMinute = (MarketData.Number(values, "Vol") ?? 0) / 390;
            foreach (KeyValuePair<DateTime, DateTime> candle in candles)
            {
                List<double> prices = new List<double>();
                for (DateTime t = candle.Key; t <= candle.Value; t = t.AddMinutes(1))
                    prices.Add(_market.PriceAt(symbol, t).Value);
                prices.Add(_market.PriceAt(symbol, candle.Value).Value);
                List<string> row = new List<string>
                {
                    symbol.ToUpperInvariant(),
                    PaperBook.MarketTime(candle.Key).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                };
                foreach (string column in columns)
                {
                    switch (column)
                    {
                        case "START":
                            row.Add(PaperBook.Text(PaperBook.TimeT(candle.Key)));
                            break;
                        case "OPEN":
                            row.Add(PaperBook.Text(prices[0]));
                            break;
                        case "HIGH":
                            row.Add(PaperBook.Text(prices.Max()));
                            break;
                        case "LOW":
                            row.Add(PaperBook.Text(prices.Min()));
                            break;
                        case "VOLUME":
                            row.Add(PaperBook.Text(Math.Round(perMinute * (candle.Value - candle.Key).TotalMinutes)));
                            break;
                        default:
                            row.Add(PaperBook.Text(prices[prices.Count - 1]));
                            break;
                    }
                }
                csv.Append(string.Join(",", row)).Append('\n');
            }
            return csv.ToString();
        }

        /// <summary>The regular sessions (UTC start, end) of the last count market days, oldest first.</summary>
        private static List<KeyValuePair<DateTime, DateTime>> DailyCandles(int count)
        {
            DateTime now = DateTime.UtcNow;
            List<KeyValuePair<DateTime, DateTime>> days = new List<KeyValuePair<DateTime, DateTime>>();
            for (DateTime day = PaperBook.MarketTime(now).Date; days.Count < count && day.Year > 1990; day = day.AddDays(-1))
            {
                KeyValuePair<DateTime, DateTime>? session = Session(day, 0, 0);
                if (session != null && session.Value.Key <= now)
                    days.Add(new KeyValuePair<DateTime, DateTime>(session.Value.Key, session.Value.Value < now ? session.Value.Value : now));
            }
            days.Reverse();
            return days;
        }

        /// <summary>
        /// The candles (UTC start, end) of the latest session that has begun, widened by the
        /// offsets, up to now; the last count of them.
        /// </summary>
        private static List<KeyValuePair<DateTime, DateTime>> IntradayCandles(int minutes, int startOffset, int endOffset, int count)
        {
            DateTime now = DateTime.UtcNow;
            KeyValuePair<DateTime, DateTime>? session = null;
            for (DateTime day = PaperBook.MarketTime(now).Date; session == null && day.Year > 1990; day = day.AddDays(-1))
            {
                session = Session(day, startOffset, endOffset);
                if (session != null && session.Value.Key > now)
                    session = null;
            }
            List<KeyValuePair<DateTime, DateTime>> candles = new List<KeyValuePair<DateTime, DateTime>>();
            for (DateTime start = session.Value.Key; start < session.Value.Value && start <= now; start = start.AddMinutes(minutes))
            {
                DateTime end = start.AddMinutes(minutes);
                candles.Add(new KeyValuePair<DateTime, DateTime>(start, end < now ? end : now));
            }
            return candles.Skip(Math.Max(0, candles.Count - count)).ToList();
        }

        /// <summary>A market day's session in UTC, widened by the offsets (minutes); null on a weekend or holiday.</summary>
        private static KeyValuePair<DateTime, DateTime>? Session(DateTime marketDay, int startOffset, int endOffset)
        {
            if (marketDay.DayOfWeek == DayOfWeek.Saturday || marketDay.DayOfWeek == DayOfWeek.Sunday
                || HolidaysHandler.Holidays(marketDay.Year).Contains(marketDay))
                return null;
            DateTime open = PaperBook.MarketTimeToUtc(marketDay.AddHours(9.5).AddMinutes(-startOffset));
            DateTime close = PaperBook.MarketTimeToUtc(marketDay.AddHours(16).AddMinutes(endOffset));
            return new KeyValuePair<DateTime, DateTime>(open, close);
        }

        private static Dictionary<string, int> Options(string prototype)
        {
            Dictionary<string, int> options = new Dictionary<string, int>();
            int at = prototype.LastIndexOf('{');
            if (at < 0)
                return options;
            string[] words = prototype.Substring(at + 1).TrimEnd('}').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < words.Length; i += 2)
            {
                int value;
                if (int.TryParse(words[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    options[words[i]] = value;
            }
            return options;
        }

        private static int Option(Dictionary<string, int> options, string name, int defaultValue)
        {
            int value;
            return options.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
