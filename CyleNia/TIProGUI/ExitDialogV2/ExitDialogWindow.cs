/*
 * A modal save-layout dialog, built in the private constructor and shown only through Ask. Its
 * texts come from the PHRASES node of the app configuration, with English text as the fallback. A
 * streak line is added only when the recorded streak is over one day.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNia.XML;

namespace CyleNia.TIProGUI.ExitDialogV2
{
    /// <summary>
    /// Asks, when the program closes with a changed layout, whether to save it: Yes saves,
    /// No closes without saving, Cancel keeps the program open. It also shows the day streak.
    /// </summary>
    public class ExitDialogWindow : Form
    {
        private ExitDialogWindow()
        {
            Text = Phrase("SAVE_LAYOUT_CAPTION", "Closing");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 130);
            // A null font setting keeps the form's default font.
            Font = GuiEnvironment.FontSettings ?? Font;

            // Reads the recorded streak without counting today.
            int streak = DayStreak.Days;
            Label question = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = Phrase("SAVE_LAYOUT_Q", "Do you want to save your layout?")
                    + (streak > 1 ? "\r\n\r\n" + streak + " days in a row - see you tomorrow!" : "")
            };
            // With right-to-left flow, the first button added sits at the far right, so Cancel
            // ends up rightmost and Save leftmost.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38, Padding = new Padding(4) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            Button no = new Button { Text = "Don't save", DialogResult = DialogResult.No, AutoSize = true };
            Button yes = new Button { Text = "Save", DialogResult = DialogResult.Yes, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(no);
            buttons.Controls.Add(yes);
            AcceptButton = yes;
            CancelButton = cancel;
            // The fill label is added before the bottom panel, so the panel takes its strip first
            // and the label does not cover the buttons.
            Controls.Add(question);
            Controls.Add(buttons);
        }

        /// <summary>Yes (save), No (don't) or Cancel (stay open).</summary>
        public static DialogResult Ask(IWin32Window owner)
        {
            // The using block disposes the form, since a form shown with ShowDialog is not
            // disposed when it closes.
            using (ExitDialogWindow window = new ExitDialogWindow())
            {
                DialogResult answer = window.ShowDialog(owner);
                // Any other result, such as closing with the title bar or Esc, is reported as
                // Cancel.
                return answer == DialogResult.Yes || answer == DialogResult.No ? answer : DialogResult.Cancel;
            }
        }

        private static string Phrase(string name, string fallback)
        {
            string text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "PHRASES"), name), "TEXT", fallback);
            // Empty text or the text *** falls back to the given English wording.
            return string.IsNullOrEmpty(text) || text == "***" ? fallback : text;
        }
    }
}
