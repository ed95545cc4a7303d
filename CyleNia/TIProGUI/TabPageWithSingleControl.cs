using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A tab page that holds one control.
    /// </summary>
    public class TabPageWithSingleControl : TabPage
    {
    }
}
