using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.UpdatesV2
{
    /// <summary>
    /// The box shown when the program hits an error it did not expect. For an error the
    /// program can go on after, it offers Continue (OK) and Quit (Abort); for one it cannot
    /// (irremediable), only Quit.
    /// </summary>
    public class CustomMessageForm : Form
    {
        public CustomMessageForm(string title, bool irremediableException)
        {
            Text = string.IsNullOrEmpty(title) ? "Error" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 140);

            Label message = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16),
                Text = irremediableException
                    ? "The program has run into a problem it cannot recover from and must close. The details were written to the support log."
                    : "The program has run into a problem. The details were written to the support log. You may continue, but it is best to restart soon."
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(8) };
            Button quit = new Button { Text = "Quit", DialogResult = DialogResult.Abort };
            buttons.Controls.Add(quit);
            if (irremediableException)
            {
                AcceptButton = quit;
                CancelButton = quit;
            }
            else
            {
                Button go = new Button { Text = "Continue", DialogResult = DialogResult.OK };
                buttons.Controls.Add(go);
                AcceptButton = go;
                CancelButton = go;
            }
            Controls.Add(message);
            Controls.Add(buttons);
        }
    }
}
