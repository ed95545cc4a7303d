using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalneViaServer
{
    /// <summary>
    /// The broker side of the stand-in: one simulated book of accounts, positions and orders for
    /// each user, broker and environment, whose working orders are tried against every trade of
    /// the market.
    /// </summary>
    public sealed class BrokerSimulator
    {
        private readonly MarketBook _market;
        private readonly ConcurrentDictionary<string, BrokerBook> _books = new ConcurrentDictionary<string, BrokerBook>(StringComparer.OrdinalIgnoreCase);
        private int _nextSessionId;

        public BrokerSimulator(MarketBook market)
        {
            _market = market;
            _market.Traded += OnTraded;
        }

        public BrokerBook Book(string userName, string broker, string environment)
        {
            return _books.GetOrAdd(userName + "|" + broker + "|" + environment,
                _ => new BrokerBook(userName, broker, environment, System.Threading.Interlocked.Increment(ref _nextSessionId), _market));
        }

        private void OnTraded(IReadOnlyList<MarketQuote> traded)
        {
            foreach (var book in _books.Values)
            {
                book.WorkOrders();
            }
        }
    }
}
