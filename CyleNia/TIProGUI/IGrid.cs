namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window whose grid lines follow GuiEnvironment.ShowGridLines.
    /// </summary>
    public interface IGrid
    {
        void setGridLines();
    }
}
