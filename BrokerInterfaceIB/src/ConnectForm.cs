using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrokerInterfaceIB
{
    /// <summary>
    /// Asks where to reach Interactive Brokers: Trader Workstation or IB Gateway, live or paper
    /// (each has its own port in ROBOT_IB), and the API client id to connect with. Shown on a
    /// connect when the saved choice is unusable, and from the broker's settings; OK hands back
    /// TwsConnectionType and ClientId.
    /// </summary>
    public class ConnectForm : Form
    {
        private readonly RadioButton _twsProduction;
        private readonly RadioButton _twsPaperTrading;
        private readonly RadioButton _gatewayProduction;
        private readonly RadioButton _gatewayPaperTrading;
        private readonly NumericUpDown _clientId;
        private readonly Button _ok;

        /// <param name="clientId">The client id to start from; below 0 when none was chosen.</param>
        /// <param name="connectionType">The connection to start from; NotSet when none was chosen.</param>
        /// <param name="optima">Whether the program runs as the OPTIMA product (kept for the caller).</param>
        /// <param name="settingsRequest">True when opened from the broker's settings rather than a connect.</param>
        /// <param name="isConnected">Whether the broker is connected now, so a change means a reconnect.</param>
        public ConnectForm(int clientId, TwsConnectionType connectionType, bool optima, bool settingsRequest, bool isConnected)
        {
            Text = settingsRequest ? "Interactive Brokers Settings" : "Connect to Interactive Brokers";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 250);

            var group = new GroupBox { Text = "Connect to", Location = new Point(12, 12), Size = new Size(316, 130) };
            _twsProduction = new RadioButton { Text = "Trader Workstation - live", Location = new Point(12, 22), AutoSize = true };
            _twsPaperTrading = new RadioButton { Text = "Trader Workstation - paper trading", Location = new Point(12, 48), AutoSize = true };
            _gatewayProduction = new RadioButton { Text = "IB Gateway - live", Location = new Point(12, 74), AutoSize = true };
            _gatewayPaperTrading = new RadioButton { Text = "IB Gateway - paper trading", Location = new Point(12, 100), AutoSize = true };
            group.Controls.AddRange(new Control[] { _twsProduction, _twsPaperTrading, _gatewayProduction, _gatewayPaperTrading });

            var clientIdLabel = new Label { Text = "API client id:", Location = new Point(12, 156), AutoSize = true };
            _clientId = new NumericUpDown
            {
                Location = new Point(120, 153),
                Size = new Size(90, 22),
                Minimum = 0,
                Maximum = int.MaxValue,
                Value = Math.Max(0, clientId)
            };

            var note = new Label
            {
                AutoSize = false,
                Location = new Point(12, 182),
                Size = new Size(316, 30),
                Text = isConnected ? "A change reconnects to Interactive Brokers." : ""
            };

            _ok = new Button { Text = settingsRequest ? "Save" : "Connect", Location = new Point(154, 216), Size = new Size(84, 26), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Location = new Point(244, 216), Size = new Size(84, 26), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { group, clientIdLabel, _clientId, note, _ok, cancel });
            AcceptButton = _ok;
            CancelButton = cancel;

            switch (connectionType)
            {
                case TwsConnectionType.TwsProduction: _twsProduction.Checked = true; break;
                case TwsConnectionType.TwsPaperTrading: _twsPaperTrading.Checked = true; break;
                case TwsConnectionType.IBGatewayProduction: _gatewayProduction.Checked = true; break;
                case TwsConnectionType.IBGatewayPaperTrading: _gatewayPaperTrading.Checked = true; break;
            }

            // Nothing can be confirmed until a connection is chosen.
            EventHandler chosen = (s, e) => _ok.Enabled = TwsConnectionType != TwsConnectionType.NotSet;
            foreach (var choice in new[] { _twsProduction, _twsPaperTrading, _gatewayProduction, _gatewayPaperTrading })
                choice.CheckedChanged += chosen;
            chosen(this, EventArgs.Empty);
        }

        /// <summary>
        /// The chosen connection; NotSet while none is chosen.
        /// </summary>
        public TwsConnectionType TwsConnectionType
        {
            get
            {
                if (_twsProduction.Checked) return TwsConnectionType.TwsProduction;
                if (_twsPaperTrading.Checked) return TwsConnectionType.TwsPaperTrading;
                if (_gatewayProduction.Checked) return TwsConnectionType.IBGatewayProduction;
                if (_gatewayPaperTrading.Checked) return TwsConnectionType.IBGatewayPaperTrading;
                return TwsConnectionType.NotSet;
            }
        }

        /// <summary>
        /// The chosen API client id.
        /// </summary>
        public int ClientId => (int)_clientId.Value;
    }
}
