using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Edits one quick trade button.
    /// </summary>
    public class QuickButtonForm : Form
    {
    }
}
