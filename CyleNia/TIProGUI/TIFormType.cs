namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The kinds of window that take extra menu items from other parts
    /// (GuiEnvironment.AddExtraMenuItem).
    /// </summary>
    public enum TIFormType
    {
        /// <summary>The alert window (version 2).</summary>
        Type_Alert_V2,
        /// <summary>The real-time stock race.</summary>
        Race
    }
}
