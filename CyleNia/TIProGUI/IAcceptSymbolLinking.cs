using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window (or the control of one) that follows the symbols sent on its link channel
    /// (GuiEnvironment.sendSymbolToExternalConnector).
    /// </summary>
    public interface IAcceptSymbolLinking
    {
        /// <summary>
        /// Shows symbol; rowData is the row it was picked from (may be null), sourceWindow names
        /// the sending window.
        /// </summary>
        void ChangeSymbol(string symbol, RowData rowData, string sourceWindow);

        /// <summary>
        /// The symbol shown now, "" for none.
        /// </summary>
        string CurrentSymbol();

        /// <summary>
        /// The channel (SymbolLinkChannels) this window listens on.
        /// </summary>
        string LinkChannel { get; set; }

        /// <summary>
        /// False while the window ignores linked symbols.
        /// </summary>
        bool LinkEnabled { get; set; }
    }
}
