using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalneVia.Models;
using Newtonsoft.Json.Linq;

namespace DalneViaServer
{
    /// <summary>
    /// One client's throttled market-data socket. The client subscribes (type 1), unsubscribes
    /// (type 2) or changes the data type (type 3) of symbols; the stream answers a subscribe with
    /// the current quote and then sends each trade of a subscribed symbol (type 53), at most one a
    /// symbol every throttle interval.
    /// </summary>
    public sealed class MarketDataStream
    {
        private const int CONNECTED_TYPE = 30;
        private const int TRADE_QUOTE_TYPE = 53;

        private readonly MarketBook _book;
        private readonly SocketChannel _channel;
        private readonly TimeSpan _throttle;
        private readonly Dictionary<string, MarketDataType> _subscriptions = new Dictionary<string, MarketDataType>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DateTime> _lastSent = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public MarketDataStream(MarketBook book, SocketChannel channel, int throttleMs)
        {
            _book = book;
            _channel = channel;
            _throttle = TimeSpan.FromMilliseconds(Math.Max(0, throttleMs));
        }

        /// <summary>
        /// Serves the socket until the client closes it.
        /// </summary>
        public async Task Run()
        {
            _book.Traded += OnTraded;
            try
            {
                await _channel.Send(new { MessageType = CONNECTED_TYPE, Message = "Connected" }).ConfigureAwait(false);
                await _channel.Run(OnClientMessage).ConfigureAwait(false);
            }
            finally
            {
                _book.Traded -= OnTraded;
            }
        }

        private void OnClientMessage(string text)
        {
            var message = JObject.Parse(text);
            var type = (WebSocketMessageType)message.Value<int>("MessageType");
            var symbols = (message["Symbols"] as JArray)?.Select(s => s.ToString().ToUpperInvariant()).ToList() ?? new List<string>();
            var dataTypes = (message["DataTypes"] as JArray)?.Select(t => (MarketDataType)t.Value<int>()).ToList() ?? new List<MarketDataType>();

            var added = new List<string>();
            lock (_lock)
            {
                for (var i = 0; i < symbols.Count; i++)
                {
                    // One type for all symbols, or one type a symbol in the same order.
                    var dataType = dataTypes.Count == symbols.Count ? dataTypes[i] : dataTypes.FirstOrDefault();
                    switch (type)
                    {
                        case WebSocketMessageType.MarketDataSubscription:
                            if (!_subscriptions.ContainsKey(symbols[i]))
                                added.Add(symbols[i]);
                            _subscriptions[symbols[i]] = dataType;
                            break;
                        case WebSocketMessageType.MarketDataUnsubscription:
                            _subscriptions.Remove(symbols[i]);
                            _lastSent.Remove(symbols[i]);
                            break;
                        case WebSocketMessageType.MarketDataTypeChange:
                            if (_subscriptions.ContainsKey(symbols[i]))
                                _subscriptions[symbols[i]] = dataType;
                            break;
                    }
                }
            }

            // A new subscription gets the current quote at once rather than at the next trade.
            var current = added.Select(_book.Find).Where(q => q != null).ToList();
            if (current.Count > 0)
                Send(current, true);
        }

        private void OnTraded(IReadOnlyList<MarketQuote> traded)
        {
            Send(traded, false);
        }

        private void Send(IEnumerable<MarketQuote> quotes, bool ignoreThrottle)
        {
            var now = DateTime.UtcNow;
            var rows = new List<List<object>>();
            lock (_lock)
            {
                foreach (var quote in quotes)
                {
                    if (!_subscriptions.ContainsKey(quote.Symbol))
                        continue;
                    if (!ignoreThrottle && _lastSent.TryGetValue(quote.Symbol, out var last) && now - last < _throttle)
                        continue;
                    _lastSent[quote.Symbol] = now;
                    lock (_book.Lock)
                    {
                        rows.Add(quote.Row());
                    }
                }
            }
            foreach (var row in rows)
            {
                _ = _channel.Send(new { MessageType = TRADE_QUOTE_TYPE, Data = row });
            }
        }
    }
}
