namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Saves and restores the windows of a layout.
    /// </summary>
    public class LayoutManager
    {
        private static readonly LayoutManager _instance = new LayoutManager();

        public static LayoutManager Instance()
        {
            return _instance;
        }
    }
}
