using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A tab page that holds one widget and saves it in the layout.
    /// </summary>
    public class TITabPageWithSingleControl : TabPage
    {
    }
}
