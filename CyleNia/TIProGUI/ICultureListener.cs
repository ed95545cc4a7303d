namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that redraws its texts when GuiEnvironment.CultureManager.Current changes.
    /// </summary>
    public interface ICultureListener
    {
        void CultureChanged();
    }
}
