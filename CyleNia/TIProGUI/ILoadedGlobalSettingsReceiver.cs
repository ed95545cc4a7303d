namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window told when the global settings have arrived from the server
    /// (GuiEnvironment.GlobalSettings).
    /// </summary>
    public interface ILoadedGlobalSettingsReceiver
    {
        void GlobalSettingsLoaded();
    }
}
