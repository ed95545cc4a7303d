namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Called when LayoutManager has restored a layout. closedOldWindows is true when the
    /// windows open before were closed first (a whole layout replaced them).
    /// </summary>
    public delegate void LayoutRestoreCompleteHandler(bool closedOldWindows);
}
