using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One tab of a TITabControl.
    /// </summary>
    public class TITab : TabPage
    {
    }
}
