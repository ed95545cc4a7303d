// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Threading;

namespace MibeVioServer
{
    /// <summary>
    /// The stand-in's market: every symbol asked for gets a quote, starting between 10 and 200
    /// dollars at a price taken from its letters, then stepping once a step period. After each
    /// step, Stepped is raised (the brokerage works its orders then). Callers lock on Lock to read
    /// a consistent quote.
    /// </summary>
    public sealed class Market : IDisposable
    {
        private readonly Dictionary<string, MarketQuote> _quotes = new Dictionary<string, MarketQuote>(StringComparer.OrdinalIgnoreCase);
        private readonly Random _random = new Random();
        private readonly Timer _timer;

        public Market(TimeSpan step)
        {
            _timer = new Timer(_ => Step(), null, step, step);
        }

        public object Lock { get; } = new object();

        public event Action Stepped;

        /// <summary>The symbol's quote, made on first use.</summary>
        public MarketQuote Quote(string symbol)
        {
            lock (Lock)
            {
                symbol = symbol.Trim().ToUpperInvariant();
                if (!_quotes.TryGetValue(symbol, out var quote))
                {
                    uint hash = 2166136261;
                    foreach (var c in symbol)
                    {
                        hash = (hash ^ c) * 16777619;
                    }
                    _quotes[symbol] = quote = new MarketQuote(symbol, 10m + hash % 19000 / 100m);
                }
                return quote;
            }
        }

        private void Step()
        {
            lock (Lock)
            {
                foreach (var quote in _quotes.Values)
                {
                    quote.Step(_random);
                }
                Stepped?.Invoke();
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
