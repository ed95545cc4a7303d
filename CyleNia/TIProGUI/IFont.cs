namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that takes the font chosen in the options (GuiEnvironment.FontSettings).
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Applies the current font setting to the window.
        /// </summary>
        void selectTheFont();
    }
}
