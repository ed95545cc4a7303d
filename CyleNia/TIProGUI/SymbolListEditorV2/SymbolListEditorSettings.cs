namespace CyleNia.TIProGUI.SymbolListEditorV2
{
    /// <summary>
    /// What a v2 symbol list editor shows: the list it edits.
    /// </summary>
    public class SymbolListEditorSettings
    {
        /// <summary>
        /// The id of the list being edited.
        /// </summary>
        public int ListId { get; set; } = 1;
    }
}
