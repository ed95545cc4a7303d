namespace CyleNia.TIProGUI.DockV2
{
    /// <summary>How a dock window is drawn.</summary>
    public enum DockLook
    {
        /// <summary>The classic look.</summary>
        Classic,
        /// <summary>The flat look of the v2 windows.</summary>
        Style2k
    }
}
