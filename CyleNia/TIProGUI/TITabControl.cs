using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A tab control with coloured selected tabs.
    /// </summary>
    public class TITabControl : TabControl
    {
    }
}
