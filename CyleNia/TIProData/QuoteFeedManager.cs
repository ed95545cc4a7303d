using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Keeps the current quote of every symbol a window asked for: the price (c_Price) and the change from
    /// the close in dollars (c_FCD) and percent (c_FCP). Each symbol is a streaming single-symbol top list
    /// request on the first connection (ConnectionMaster.First); a lost connection asks again.
    /// </summary>
    public class QuoteFeedManager : TopListRequest.Listener
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, TopListRequest.Token> _feeds = new Dictionary<string, TopListRequest.Token>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RowData> _values = new Dictionary<string, RowData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Fresh values for a symbol; on the connection's thread.
        /// </summary>
        public event QuoteFeedDataReceivedHandler QuoteFeedDataReceived;

        /// <summary>
        /// Starts the feed of a symbol; a symbol already fed is left as it is.
        /// </summary>
        public void AddQuoteFeed(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return;
            lock (_lock)
            {
                if (_feeds.ContainsKey(symbol))
                    return;
                _feeds[symbol] = null;
            }
            Start(symbol);
        }

        /// <summary>
        /// The last values of a symbol, or null before the first arrived.
        /// </summary>
        public RowData GetCurrentValues(string symbol)
        {
            RowData values;
            lock (_lock)
                return symbol != null && _values.TryGetValue(symbol, out values) ? values : null;
        }

        private void Start(string symbol)
        {
            ConnectionMaster connectionMaster = ConnectionMaster.First;
            if (null == connectionMaster)
                return;
            TopListRequest request = new TopListRequest { SingleSymbol = symbol, Streaming = true, OutsideMarketHours = true };
            request.AddExtraColumn("Price");
            request.AddExtraColumn("FCD");
            request.AddExtraColumn("FCP");
            TopListRequest.Token token = request.Send(connectionMaster.SendManager, this, symbol);
            lock (_lock)
                _feeds[symbol] = token;
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            string symbol = (string)token.GetClientInfo();
            if (null == rows || rows.Count == 0)
                return;
            lock (_lock)
                _values[symbol] = rows[0];
            QuoteFeedDataReceived?.Invoke(symbol, rows[0]);
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
        {
        }

        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
        {
            Start((string)token.GetClientInfo());
        }
    }
}
