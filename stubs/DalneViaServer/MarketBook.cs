using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace DalneViaServer
{
    /// <summary>
    /// The stand-in's market: the symbols of a small data file, whose prices move on a timer: to
    /// the data-server stand-in's price of the moment (MarketData.PriceAt over its MarketData.xml)
    /// for a symbol that its market holds, in random one-to-three-tick steps for the others.
    /// Listeners hear of the symbols that traded in each step.
    /// </summary>
    public sealed class MarketBook : IDisposable
    {
        private readonly Dictionary<string, MarketQuote> _quotes = new Dictionary<string, MarketQuote>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private DataServer.MarketData _market;
        private Timer _timer;

        /// <summary>
        /// Raised after each step with the symbols that traded, outside the book's lock.
        /// </summary>
        public event Action<IReadOnlyList<MarketQuote>> Traded;

        /// <summary>
        /// Reads "symbol,price,previous_close,exchange" lines; '#' lines and the header are
        /// skipped. The data-server stand-in's market file is DataServerData/MarketData.xml
        /// beside the exe unless one is named.
        /// </summary>
        public static MarketBook Load(string path, string marketFile = null)
        {
            var book = new MarketBook();
            book._market = new DataServer.MarketData(marketFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData", "MarketData.xml"));
            foreach (var line in File.ReadAllLines(path))
            {
                var fields = line.Split(',').Select(f => f.Trim()).ToArray();
                if (fields.Length < 4 || line.StartsWith("#") || !decimal.TryParse(fields[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var price))
                    continue;
                var previousClose = decimal.Parse(fields[2], CultureInfo.InvariantCulture);
                price = (decimal?)book._market.PriceAt(fields[0], DateTime.UtcNow) ?? price;
                book._quotes[fields[0]] = new MarketQuote(fields[0].ToUpperInvariant(), price, previousClose, fields[3]);
            }
            return book;
        }

        public void Start(TimeSpan stepInterval)
        {
            _timer = new Timer(_ => Step(), null, stepInterval, stepInterval);
        }

        /// <summary>
        /// The quote of a symbol, or null for a symbol the market does not list. Callers read it
        /// under Lock.
        /// </summary>
        public MarketQuote Find(string symbol)
        {
            lock (_lock)
            {
                return symbol != null && _quotes.TryGetValue(symbol, out var quote) ? quote : null;
            }
        }

        /// <summary>
        /// Guards reads of a quote's fields against a step changing them.
        /// </summary>
        public object Lock => _lock;

        /// <summary>
        /// One step: about half of the symbols trade, at the data-server stand-in's price or one to
        /// three ticks up or down (a tick is a cent, or two hundredths of a percent of the price
        /// when that is larger).
        /// </summary>
        public void Step()
        {
            var traded = new List<MarketQuote>();
            lock (_lock)
            {
                foreach (var quote in _quotes.Values)
                {
                    if (_random.Next(2) == 0)
                        continue;
                    var tick = Math.Max(0.01m, Math.Round(quote.Last * 0.0002m, 2));
                    var steps = _random.Next(1, 4) * (_random.Next(2) == 0 ? -1 : 1);
                    var price = (decimal?)_market.PriceAt(quote.Symbol, DateTime.UtcNow) ?? Math.Max(0.01m, quote.Last + steps * tick);
                    quote.Trade(price, _random.Next(1, 10) * 100, _random.Next(1, 20) * 100, _random.Next(1, 20) * 100);
                    traded.Add(quote);
                }
            }
            if (traded.Count > 0)
                Traded?.Invoke(traded);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
