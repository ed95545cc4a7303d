using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The details of symbols (the exchange each trades on), asked for once a symbol and kept
    /// (IConnectionMaster.SymbolDetailsCacheManager). Request answers at once with the cached Info, whose
    /// values are filled in when the server's answer arrives; a symbol whose request failed is asked for
    /// again on the next Request. The details come from a one-shot single-symbol top list request.
    /// </summary>
    public class SymbolDetailsCacheManager : TopListRequest.Listener
    {
        /// <summary>
        /// The details of one symbol.
        /// </summary>
        public class Info
        {
            internal Info(string symbol)
            {
                Symbol = symbol;
            }

            /// <summary>
            /// The symbol.
            /// </summary>
            public string Symbol { get; }

            /// <summary>
            /// The exchange the symbol trades on; null until the server answered.
            /// </summary>
            public string Exchange { get; internal set; }
        }

        private readonly ISendManager _sendManager;
        private readonly Dictionary<string, Info> _cache = new Dictionary<string, Info>(StringComparer.OrdinalIgnoreCase);

        public SymbolDetailsCacheManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// The details of the symbol, asking the server the first time.
        /// </summary>
        public Info Request(string symbol)
        {
            symbol = symbol ?? "";
            Info info;
            lock (_cache)
            {
                if (_cache.TryGetValue(symbol, out info))
                    return info;
                info = new Info(symbol);
                _cache[symbol] = info;
            }
            if (symbol != "")
            {
                TopListRequest request = new TopListRequest { SingleSymbol = symbol, OutsideMarketHours = true };
                request.AddExtraColumn("D_Exch");
                request.Send(_sendManager, this, info);
            }
            return info;
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            Info info = (Info)token.GetClientInfo();
            if (null != rows && rows.Count > 0)
                info.Exchange = rows[0].GetAsString("EXCHANGE", rows[0].GetAsString("c_D_Exch", ""));
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
        {
        }

        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
        {
            Info info = (Info)token.GetClientInfo();
            lock (_cache)
                _cache.Remove(info.Symbol);
        }
    }
}
