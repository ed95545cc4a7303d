namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>The corner of the screen the on-screen messages appear in.</summary>
    public enum NotificationCorner
    {
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft
    }
}
