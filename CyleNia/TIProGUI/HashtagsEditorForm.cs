using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Edits the hashtags offered with posts, one a line, in tbEditedHashtags.
    /// </summary>
    public class HashtagsEditorForm : Form
    {
        /// <summary>
        /// The hashtags, one a line: the caller fills it and reads it back after OK.
        /// </summary>
        public TextBox tbEditedHashtags = new TextBox();

        public HashtagsEditorForm()
        {
            Text = "Hashtags";
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            Font = GuiEnvironment.FontSettings ?? Font;
            Size = new Size(300, 320);

            tbEditedHashtags.Multiline = true;
            tbEditedHashtags.ScrollBars = ScrollBars.Vertical;
            tbEditedHashtags.AcceptsReturn = true;
            tbEditedHashtags.Dock = DockStyle.Fill;

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(tbEditedHashtags);
            Controls.Add(buttons);
            CancelButton = cancel;
        }
    }
}
