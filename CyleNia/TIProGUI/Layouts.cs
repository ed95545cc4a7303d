namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The values of the layout-saving choice (ConfigSettings.Layouts, the Options' "save
    /// layout" setting; OptionsV2.LayoutSaving names the same values).
    /// </summary>
    public static class Layouts
    {
        /// <summary>The layout is saved every time the program closes, so the default layout always follows the windows.</summary>
        public const int AlwaysAlign = (int)OptionsV2.LayoutSaving.Automatically;
    }
}
