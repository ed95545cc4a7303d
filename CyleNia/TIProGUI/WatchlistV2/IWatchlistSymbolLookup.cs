using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.WatchlistV2
{
    /// <summary>
    /// Finds symbols for typed text; the answer (the text asked about and the symbols found, null
    /// for none) may come later, on any thread.
    /// </summary>
    public interface IWatchlistSymbolLookup
    {
        void Search(string text, Action<string, IList<SymbolSuggestion>> answer);
    }
}
