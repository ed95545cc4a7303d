using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrokerInterfaceMibeVio.Api;

namespace BrokerInterfaceMibeVio.UI
{
    /// <summary>
    /// MibeVio broker settings: which accounts are linked (the accounts the portfolio loads,
    /// saved with the API's linked-account setting, used from the next connect) and a sign-out
    /// that forgets the saved sign-in (SignOutFlag, acted on by the manager).
    /// </summary>
    public class frmSettings : Form
    {
        private readonly MibeVioApi _api;
        private readonly TextBox _linked;

        /// <summary>
        /// True when the user chose to sign out.
        /// </summary>
        public bool SignOutFlag { get; private set; }

        public frmSettings(MibeVioApi api)
        {
            _api = api;

            Text = "MibeVio Broker Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 170);

            var caption = new Label
            {
                AutoSize = false,
                Location = new Point(12, 12),
                Size = new Size(356, 36),
                Text = "Linked account ids, separated by commas (empty links every account). They load from the next connect."
            };
            _linked = new TextBox
            {
                Location = new Point(12, 52),
                Size = new Size(356, 22),
                Text = string.Join(",", _api?.GetLinkedAccountsSettings() ?? Enumerable.Empty<string>())
            };

            var save = new Button { Text = "Save", Location = new Point(104, 130), Size = new Size(84, 26), DialogResult = DialogResult.OK };
            save.Click += (s, e) => _api?.SaveLinkedAccountsSettings(
                _linked.Text.Split(',').Select(a => a.Trim()).Where(a => a != "").ToList());
            var signOut = new Button { Text = "Sign out", Location = new Point(194, 130), Size = new Size(84, 26) };
            signOut.Click += (s, e) =>
            {
                SignOutFlag = true;
                DialogResult = DialogResult.OK;
                Close();
            };
            var close = new Button { Text = "Close", Location = new Point(284, 130), Size = new Size(84, 26), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { caption, _linked, save, signOut, close });
            AcceptButton = save;
            CancelButton = close;
        }
    }
}
