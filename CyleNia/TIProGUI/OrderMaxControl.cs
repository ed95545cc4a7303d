using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Shows the order size limits (shares and dollars).
    /// </summary>
    public class OrderMaxControl : UserControl
    {
    }
}
