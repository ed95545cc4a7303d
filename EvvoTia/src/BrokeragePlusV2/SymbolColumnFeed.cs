/*
 * Keeps, while Enabled, one streaming single-symbol top-list request per wanted symbol, and stores
 * the latest RV, PUp5 and PUp15 values each delivers. SetSymbols replaces the wanted list, and
 * Sync cancels requests for symbols dropped from it and starts ones for new symbols, leaving
 * existing subscriptions alone. Rows arrive through OnRowData and are stored under _lock, which
 * Get also takes; _requests and _wanted are not locked. Disabling or Dispose cancels every request
 * and clears all stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia.BrokeragePlusV2
{
    // One streaming request per watched symbol, for a few extra columns.  Only the
    // latest value of each is kept.
    internal sealed class SymbolColumnFeed : TopListRequest.Listener
    {
        private readonly IConnectionMaster _connectionMaster;
        private readonly Action<string> _log;
        private readonly Dictionary<string, TopListRequest.Token> _requests =
            new Dictionary<string, TopListRequest.Token>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per symbol, column name to its last value received.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, double>> _values =
            new Dictionary<string, Dictionary<string, double>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private bool _enabled;
        /// <summary>
        /// Kept while disabled, so enabling subscribes whatever was last set.
        /// </summary>
        private List<string> _wanted = new List<string>();

        /// <summary>
        /// Requested as extra columns; OnRowData reads them back under a "c_" prefix.
        /// </summary>
        internal static readonly string[] Columns = { "RV", "PUp5", "PUp15" };

        public SymbolColumnFeed(IConnectionMaster connectionMaster, Action<string> log)
        {
            _connectionMaster = connectionMaster;
            _log = log ?? delegate { };
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_enabled) Sync();
                else StopAll();
            }
        }

        public void SetSymbols(IEnumerable<string> symbols)
        {
            // Blank names are dropped and duplicates removed ignoring case.
            _wanted = (symbols ?? Enumerable.Empty<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (_enabled) Sync();
        }

        public double? Get(string symbol, string column)
        {
            // Null until a row carrying that column has arrived.
            if (string.IsNullOrEmpty(symbol)) return null;
            lock (_lock)
            {
                Dictionary<string, double> row;
                double value;
                return _values.TryGetValue(symbol, out row) && row.TryGetValue(column, out value)
                    ? (double?)value : null;
            }
        }

        private void Sync()
        {
            // Without a connection nothing changes until Sync runs again through SetSymbols or
            // re-enabling.
            if (_connectionMaster == null || _connectionMaster.SendManager == null) return;
            foreach (string symbol in _requests.Keys.Except(_wanted, StringComparer.OrdinalIgnoreCase).ToList())
                Stop(symbol);
            foreach (string symbol in _wanted.Except(_requests.Keys, StringComparer.OrdinalIgnoreCase).ToList())
                Start(symbol);
        }

        private void Start(string symbol)
        {
            try
            {
                TopListRequest request = new TopListRequest
                {
                    SingleSymbol = symbol,
                    Streaming = true,
                    OutsideMarketHours = true,
                };
                foreach (string column in Columns) request.AddExtraColumn(column);
                // The symbol travels as client info so OnRowData knows whose row it is. If Send
                // throws, nothing is recorded and a later Sync tries again.
                _requests[symbol] = request.Send(_connectionMaster.SendManager, this, symbol);
            }
            catch (Exception ex)
            {
                _log("Positions: couldn't subscribe " + symbol + " column data - " + ex.Message);
            }
        }

        private void Stop(string symbol)
        {
            TopListRequest.Token token;
            if (!_requests.TryGetValue(symbol, out token)) return;
            // Removed before Cancel, so a failing cancel still forgets the request.
            _requests.Remove(symbol);
            try { token.Cancel(); }
            catch (Exception ex) { _log("Positions: couldn't drop " + symbol + " column data - " + ex.Message); }
            // Dropped values make Get return null for this symbol.
            lock (_lock) { _values.Remove(symbol); }
        }

        private void StopAll()
        {
            foreach (string symbol in _requests.Keys.ToList()) Stop(symbol);
            lock (_lock) { _values.Clear(); }
        }

        public void Dispose()
        {
            StopAll();
        }

        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            string symbol = token != null ? token.GetClientInfo() as string : null;
            if (string.IsNullOrEmpty(symbol) || rows == null || rows.Count == 0) return;
            // Only the first row is read.
            RowData row = rows[0];
            lock (_lock)
            {
                Dictionary<string, double> stored;
                if (!_values.TryGetValue(symbol, out stored))
                    _values[symbol] = stored = new Dictionary<string, double>();
                foreach (string column in Columns)
                {
                    double value = row.GetAsDouble("c_" + column, double.NaN);
                    // A missing field reads as NaN and keeps the previous value.
                    if (!double.IsNaN(value)) stored[column] = value;
                }
            }
        }

        /// <summary>
        /// Metadata and disconnects change nothing; stored values and tokens stay after a
        /// disconnect.
        /// </summary>
        public void OnMetaData(TopListRequest.Token token) { }
        public void OnDisconnect(TopListRequest.Token token) { }
    }
}
