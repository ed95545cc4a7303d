using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A settings page with a top and a bottom label.
    /// </summary>
    public class SettingsControl : UserControl
    {
    }
}
