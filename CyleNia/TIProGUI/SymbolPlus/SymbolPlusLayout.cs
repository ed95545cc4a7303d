namespace CyleNia.TIProGUI.SymbolPlus
{
    /// <summary>
    /// How a symbol cell shows a symbol: with the company's logo, as text, or both, on one line or two.
    /// Table is the saved name of Normal and comes last.
    /// </summary>
    public enum SymbolPlusLayout
    {
        /// <summary>The logo, then the symbol, on one line.</summary>
        Normal,
        /// <summary>The symbol alone.</summary>
        TextOnly,
        /// <summary>The logo alone.</summary>
        TableOnly,
        /// <summary>Logo, symbol and price, with the day's change under them (two lines).</summary>
        NormalNoLogo,
        /// <summary>Symbol and price, with the day's change under them (two lines).</summary>
        NoLogo,
        /// <summary>The name Normal is saved under.</summary>
        Table
    }
}
