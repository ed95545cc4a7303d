using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.WatchlistV2
{
    /// <summary>
    /// The lookup that asks the server: a one-shot top list for the typed text as a single symbol,
    /// with the symbol and company name columns. A symbol the server knows comes back as the one
    /// suggestion; an unknown one, no connection or a lost connection answers null.
    /// </summary>
    public class SymbolServiceLookup : IWatchlistSymbolLookup
    {
        private readonly IConnectionMaster _connectionMaster;

        /// <param name="connectionMaster">The connection to ask; null for the program's default one.</param>
        public SymbolServiceLookup(IConnectionMaster connectionMaster = null)
        {
            _connectionMaster = connectionMaster;
        }

        public void Search(string text, Action<string, IList<SymbolSuggestion>> answer)
        {
            if (answer == null)
            {
                return;
            }
            IConnectionMaster connectionMaster = _connectionMaster ?? GuiEnvironment.FindConnectionMaster();
            ISendManager sendManager = connectionMaster?.SendManager;
            string symbol = (text ?? "").Trim().ToUpperInvariant();
            if (sendManager == null || symbol == "")
            {
                answer(text, null);
                return;
            }
            TopListRequest request = new TopListRequest { SingleSymbol = symbol, OutsideMarketHours = true, ResultCount = 1 };
            request.AddStandardRowDataColumns();
            request.Send(sendManager, new Answer(text, answer), null);
        }

        private class Answer : TopListRequest.Listener
        {
            private readonly string _text;
            private readonly Action<string, IList<SymbolSuggestion>> _answer;

            public Answer(string text, Action<string, IList<SymbolSuggestion>> answer)
            {
                _text = text;
                _answer = answer;
            }

            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                List<SymbolSuggestion> found = new List<SymbolSuggestion>();
                foreach (RowData row in rows ?? new List<RowData>())
                {
                    // A symbol the server does not know still gets a row, one without values.
                    string symbol = row.GetSymbol("");
                    string name = row.GetCompanyName("");
                    if (symbol != "" && (name != "" || row.GetAsString("c_Price", "") != ""))
                    {
                        found.Add(new SymbolSuggestion(symbol, name));
                    }
                }
                _answer(_text, found.Count == 0 ? null : found);
            }

            public void OnMetaData(TopListRequest.Token token)
            {
            }

            public void OnDisconnect(TopListRequest.Token token)
            {
                _answer(_text, null);
            }
        }
    }
}
