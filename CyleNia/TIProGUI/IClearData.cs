namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window emptied by Windows > Clear All.
    /// </summary>
    public interface IClearData
    {
        void onClearData();
    }
}
