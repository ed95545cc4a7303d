/*
 * Lets the user choose which broker accounts are linked: once the form is shown, it loads the
 * accounts through the manager's client and then saves the checked identifiers back through the
 * same client. The load runs on a worker thread. It fills the checked list with each account's
 * linked state, and only then is Save enabled. Save sends the checked identifiers as one
 * comma-joined string. Disconnect sets DiconnectFlag and closes with OK, leaving the caller to act
 * on it, while Close cancels. Both async steps stop early if the form was disposed while the call
 * ran.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DalneVia.Models;

namespace BrokerInterfaceAlpaca.UI
{
    /// <summary>
    /// Alpaca broker settings: which of the user's Alpaca accounts are linked to CyleNia (the
    /// accounts the portfolio shows), saved through the broker service, and a disconnect that
    /// removes CyleNia's token at Alpaca (DiconnectFlag, acted on by the manager).
    /// </summary>
    public class frmSettings : Form
    {
        /// <summary>
        /// May be null. The caption and LoadAccountsAsync check it, while SaveAsync uses it
        /// directly; that is reachable only after a load through a non-null Client enabled Save.
        /// </summary>
        private readonly AlpacaManager _manager;
        private readonly CheckedListBox _accounts;
        private readonly Label _status;
        private readonly Button _save;

        /// <summary>
        /// True when the user chose to disconnect.
        /// </summary>
        public bool DiconnectFlag { get; private set; }

        public frmSettings(AlpacaManager manager)
        {
            _manager = manager;

            Text = "Alpaca Broker Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 290);

            var caption = new Label
            {
                AutoSize = false,
                Location = new Point(12, 12),
                Size = new Size(356, 20),
                Text = "Accounts linked to " + (_manager?.Name() ?? "Alpaca") + ":"
            };
            _accounts = new CheckedListBox
            {
                Location = new Point(12, 36),
                Size = new Size(356, 170),
                CheckOnClick = true
            };
            _status = new Label
            {
                AutoSize = false,
                Location = new Point(12, 212),
                Size = new Size(356, 36),
                Text = "Loading accounts..."
            };
            _save = new Button { Text = "Save", Location = new Point(104, 254), Size = new Size(84, 26), Enabled = false };
            // The handler awaits SaveAsync, so the status text and button state are set after the
            // call returns.
            _save.Click += async (s, e) => await SaveAsync();
            var disconnect = new Button { Text = "Disconnect", Location = new Point(194, 254), Size = new Size(84, 26) };
            disconnect.Click += (s, e) =>
            {
                // Only records the choice. The form itself calls nothing at the broker; the caller
                // reads the flag together with the OK result.
                DiconnectFlag = true;
                DialogResult = DialogResult.OK;
                Close();
            };
            var close = new Button { Text = "Close", Location = new Point(284, 254), Size = new Size(84, 26), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { caption, _accounts, _status, _save, disconnect, close });
            CancelButton = close;
            // The load waits for Shown, so the dialog is already visible with its "Loading
            // accounts..." text while the client call runs.
            Shown += async (s, e) => await LoadAccountsAsync();
        }

        private async Task LoadAccountsAsync()
        {
            // Stays null when there is no client or the call throws, and the code below then
            // reports a load failure.
            IEnumerable<BrokerAccount> accounts = null;
            try
            {
                if (_manager?.Client != null)
                    accounts = await Task.Run(() => _manager.Client.GetPortfolioAllAccounts());
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, "", "Alpaca", null);
            }
            // The user may close the dialog while the call runs, and the controls below would then
            // be disposed.
            if (IsDisposed) return;

            _accounts.Items.Clear();
            if (accounts == null)
            {
                _status.Text = "The accounts could not be loaded.";
                return;
            }
            foreach (var account in accounts)
            {
                // Example: identifier A1 with nickname Main shows as "A1 (Main)"; with no nickname
                // it shows as just "A1".
                var shown = string.IsNullOrEmpty(account.nickname)
                    ? account.account_identifier
                    : account.account_identifier + " (" + account.nickname + ")";
                // The second argument pre-checks the row when the account is already linked.
                _accounts.Items.Add(new AccountItem { Identifier = account.account_identifier, Shown = shown }, account.linked);
            }
            // An empty but successful load leaves Save disabled.
            _status.Text = _accounts.Items.Count == 0 ? "Alpaca lists no accounts." : "";
            _save.Enabled = _accounts.Items.Count > 0;
        }

        private async Task SaveAsync()
        {
            // Disabled during the call so a second click cannot start an overlapping save.
            _save.Enabled = false;
            // Example: checked rows A1 and B2 give "A1,B2". With nothing checked, an empty string
            // is still sent.
            var linked = string.Join(",", _accounts.CheckedItems.Cast<AccountItem>().Select(a => a.Identifier));
            var saved = false;
            try
            {
                // A thrown call leaves saved false, so the failure text shows.
                saved = await Task.Run(() => _manager.Client.SaveLinkedAccountsSettings(linked));
            }
            catch (Exception ex)
            {
                CyleNia.Logging.TILogger.Error(ex.Message, ex, "", "Alpaca", null);
            }
            if (IsDisposed) return;
            _status.Text = saved
                ? "Saved. The linked accounts show after the next connect."
                : "The linked accounts could not be saved.";
            _save.Enabled = true;
        }

        /// <summary>
        /// One row of the account list.
        /// </summary>
        private class AccountItem
        {
            public string Identifier;
            public string Shown;
            /// <summary>
            /// CheckedListBox displays ToString, so the row shows Shown while Identifier is what
            /// gets saved.
            /// </summary>
            public override string ToString() => Shown;
        }
    }
}
