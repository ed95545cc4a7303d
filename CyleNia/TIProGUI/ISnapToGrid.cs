namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window whose snapping to the screen grid follows GuiEnvironment.SnapToGrid.
    /// </summary>
    public interface ISnapToGrid
    {
        void SetSnapToGrid(bool enabled);
    }
}
