/*
 * A fixed-size dialog that asks for a race's cloud link. The caller shows it modally; OK or Enter
 * closes it with DialogResult.OK, and Cancel or Escape closes it with Cancel, after which
 * CloudLink reads the trimmed text.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.RealTimeStockRace
{
    /// <summary>
    /// Asks for the cloud link of a shared race; OK with the link in CloudLink (empty when none was
    /// entered). Built in code in its plainest form.
    /// </summary>
    public class RaceLauncherForm : Form
    {
        private readonly TextBox _link = new TextBox { Dock = DockStyle.Top };

        public RaceLauncherForm(IConnectionMaster connectionMaster)
        {
            ConnectionMaster = connectionMaster;
            Text = "Race Launcher";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            var label = new Label { Text = "Paste the cloud link of a race:", Dock = DockStyle.Top, Height = 22, Padding = new Padding(4, 4, 4, 0) };
            // Setting DialogResult on a button closes the modal dialog with that result, so
            // neither button needs a click handler.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            // Controls dock from the last added, so Cancel takes the right edge first and OK sits
            // to its left.
            buttons.Controls.Add(cancel);
            Controls.Add(buttons);
            Controls.Add(_link);
            // The label, added last, takes the top edge before the text box, which therefore sits
            // just below it.
            Controls.Add(label);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public IConnectionMaster ConnectionMaster { get; }

        /// <summary>The link entered, trimmed.</summary>
        public string CloudLink
        {
            // A null Text becomes empty, and pasted surrounding whitespace is dropped.
            get { return (_link.Text ?? "").Trim(); }
        }
    }
}
