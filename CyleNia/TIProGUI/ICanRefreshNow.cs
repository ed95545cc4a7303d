namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that can redraw its data at once, without waiting for its timer.
    /// </summary>
    public interface ICanRefreshNow
    {
        void RefreshNow();
    }
}
