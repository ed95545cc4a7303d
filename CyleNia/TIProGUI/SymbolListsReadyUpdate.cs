namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The symbol lists of a SymbolListsCacheManager arrived from the server (or failed to).
    /// </summary>
    public delegate void SymbolListsReadyUpdate(SymbolListsCacheManager sender);
}
