/*
 * Builds a fixed dialog in code and keeps it open until the typed name and value pass Validate.
 * Ok_Click passes the trimmed name, the whole-number value and CurrentSimulatedTradingAccounts to
 * the static Validate. It then either shows the returned reason in the red label or closes with
 * DialogResult.OK. The caller fills CurrentSimulatedTradingAccounts before showing the dialog and
 * reads AccountName and AccountValue after it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// Asks for the name and starting value of a new simulated trading account. The name must be
    /// new (compared without case against CurrentSimulatedTradingAccounts) and the value above
    /// zero; OK stays closed until both hold.
    /// </summary>
    public class AccountForm : Form
    {
        private readonly TextBox _nameBox = new TextBox { Width = 200 };
        /// <summary>
        /// Minimum 0 lets the box hold zero, which Validate turns down; the maximum fits in an int,
        /// so the cast in AccountValue can't overflow.
        /// </summary>
        private readonly NumericUpDown _valueBox = new NumericUpDown { Width = 200, Minimum = 0, Maximum = 100000000, Increment = 1000, Value = 100000, ThousandsSeparator = true };
        private readonly Label _error = new Label { AutoSize = true, ForeColor = System.Drawing.Color.Red };
        /// <summary>
        /// Unlike _cancel this button has no DialogResult, so pressing OK or Enter only runs
        /// Ok_Click, and the dialog stays open until that handler sets the result.
        /// </summary>
        private readonly Button _ok = new Button { Text = "OK" };
        private readonly Button _cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public AccountForm()
        {
            Text = "Add Simulated Trading Account";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = "Account Name", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(_nameBox, 1, 0);
            layout.Controls.Add(new Label { Text = "Account Value", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            layout.Controls.Add(_valueBox, 1, 1);
            layout.Controls.Add(_error, 0, 2);
            layout.SetColumnSpan(_error, 2);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(_cancel);
            buttons.Controls.Add(_ok);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = _ok;
            CancelButton = _cancel;
            _ok.Click += Ok_Click;
        }

        /// <summary>
        /// The simulated accounts that exist, by upper-case name.
        /// </summary>
        public Dictionary<string, bool> CurrentSimulatedTradingAccounts { get; set; } = new Dictionary<string, bool>();

        public string AccountName => _nameBox.Text.Trim();

        public int AccountValue => (int)_valueBox.Value;

        private void Ok_Click(object sender, EventArgs e)
        {
            string error = Validate(AccountName, AccountValue, CurrentSimulatedTradingAccounts);
            // A failed check leaves the dialog open with the reason shown, so the user can edit
            // and press OK again.
            if (error != null)
            {
                _error.Text = error;
                return;
            }
            // On a modal dialog, setting DialogResult is what ends ShowDialog with OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Why the name and value cannot make a new account, or null when they can.
        /// </summary>
        public static string Validate(string name, int value, Dictionary<string, bool> existing)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "Please enter an account name.";
            }
            // The keys are expected in upper case, so the name is trimmed and upper-cased before
            // the lookup: typing " acme " finds the key "ACME". A null dictionary skips this
            // check.
            if (existing != null && existing.ContainsKey(name.Trim().ToUpperInvariant()))
            {
                return "An account with this name already exists.";
            }
            // Checked last, so an empty or duplicate name is reported before a value of zero.
            if (value <= 0)
            {
                return "The account value must be above zero.";
            }
            return null;
        }
    }
}
