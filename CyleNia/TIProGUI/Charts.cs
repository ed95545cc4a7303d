using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The classic chart window.
    /// </summary>
    public class Charts : Form
    {
    }
}
