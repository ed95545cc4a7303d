namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window told when the program enters or leaves demo mode.
    /// </summary>
    public interface IDemoMode
    {
        void OnDemoModeChanged();
    }
}
