namespace CyleNia.TIProGUI
{
    /// <summary>
    /// How the program last closed, recorded in the default layout by
    /// LayoutManager.UpdateDefaulLayout.
    /// </summary>
    public enum ApplicationClosingState
    {
        /// <summary>The user closed the program and the layout was saved as the default.</summary>
        Saved,
        /// <summary>The user closed the program without saving the default layout.</summary>
        NotSaved,
        /// <summary>The program closed after an unhandled exception.</summary>
        Exception,
        /// <summary>Windows shut down while the program ran.</summary>
        WindowsShutdown
    }
}
