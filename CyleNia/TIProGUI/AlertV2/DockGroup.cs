namespace CyleNia.TIProGUI.AlertV2
{
    /// <summary>
    /// The groups of a v2 window's dock menu, in the order they are shown.
    /// </summary>
    public enum DockGroup
    {
        /// <summary>Leave the dock and float as a window.</summary>
        Float,
        /// <summary>Move into one of the dock windows that are open.</summary>
        OpenDock,
        /// <summary>Move into a new dock window.</summary>
        NewDock
    }
}
