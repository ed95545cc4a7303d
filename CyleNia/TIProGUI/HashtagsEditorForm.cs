using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Edits the list of default hashtags.
    /// </summary>
    public class HashtagsEditorForm : Form
    {
    }
}
