using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A message with an OK button, in the program's font and with its icon.
    /// </summary>
    public class OkForm : Form
    {
        public OkForm(string title, string message)
        {
            MessageDialogLayout.Build(this, title, message, new Button { Text = "OK", DialogResult = DialogResult.OK });
        }
    }
}
