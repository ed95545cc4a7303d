namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// When the layout is saved on exit; the values are the ones the user settings keep
    /// (ConfigSettings.Layouts).
    /// </summary>
    public enum LayoutSaving
    {
        Automatically = 0,
        Manually = 1,
        Ask = 2
    }
}
