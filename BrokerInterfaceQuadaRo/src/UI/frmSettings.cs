using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrokerInterfaceQuadaRo.UI
{
    /// <summary>
    /// QuadaRo broker settings. The link between CyleNia and QuadaRo is held on the server, so the
    /// one setting is to drop it: DiconnectFlag asks the manager to reset the link and disconnect
    /// the paper and the live connection.
    /// </summary>
    public class frmSettings : Form
    {
        private readonly QuadaRoManager _manager;

        /// <summary>
        /// True when the user chose to disconnect.
        /// </summary>
        public bool DiconnectFlag { get; private set; }

        public frmSettings(QuadaRoManager manager)
        {
            _manager = manager;

            Text = "QuadaRo Broker Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 140);

            var status = new Label
            {
                AutoSize = false,
                Location = new Point(12, 12),
                Size = new Size(356, 60),
                Text = (_manager?.Name() ?? "QuadaRo") + (_manager != null && _manager.IsConnected() ? ": connected." : ": not connected.") +
                       Environment.NewLine + Environment.NewLine +
                       "Disconnecting also removes CyleNia's authorization at QuadaRo; the next connect asks for it again."
            };

            var disconnect = new Button
            {
                Text = "Disconnect",
                Location = new Point(196, 100),
                Size = new Size(84, 26),
                Enabled = _manager != null && _manager.IsConnected()
            };
            disconnect.Click += (s, e) =>
            {
                DiconnectFlag = true;
                DialogResult = DialogResult.OK;
                Close();
            };

            var close = new Button
            {
                Text = "Close",
                Location = new Point(286, 100),
                Size = new Size(84, 26),
                DialogResult = DialogResult.Cancel
            };

            Controls.Add(status);
            Controls.Add(disconnect);
            Controls.Add(close);
            CancelButton = close;
        }
    }
}
