namespace CyleNia.TIProGUI.WatchlistV2
{
    /// <summary>
    /// A symbol offered for what the user has typed: the symbol and its company's name.
    /// </summary>
    public class SymbolSuggestion
    {
        public SymbolSuggestion(string symbol, string name)
        {
            Symbol = symbol ?? "";
            Name = name ?? "";
        }

        public string Symbol { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name == "" ? Symbol : Symbol + "  " + Name;
        }
    }
}
