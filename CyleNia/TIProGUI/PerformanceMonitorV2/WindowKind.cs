namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>The kinds of window the performance census counts.</summary>
    public enum WindowKind
    {
        Other,
        AutoTrade,
        AIWindow,
        Chart,
        Dock
    }
}
