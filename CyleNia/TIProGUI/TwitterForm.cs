using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Posts a symbol to Twitter.
    /// </summary>
    public class TwitterForm : Form
    {
    }
}
