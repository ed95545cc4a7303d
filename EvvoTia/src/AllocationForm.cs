/*
 * Shows the caller's choices, lets the user switch between an account and a profile, and writes
 * the choice back to the same properties. The caller sets Accounts, Account, AllocationProfiles,
 * AllocationProfile and UseProfiles before showing the dialog. Fill copies them into the controls
 * on Load, and OnFormClosing copies the controls back only when the dialog ends with OK.
 * UpdateEnabled keeps only the combo box of the checked choice usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// Chooses where a strategy's orders go: one account, or an allocation profile of a broker
    /// that supports them (the profiles the brokers reported).
    /// </summary>
    public class AllocationForm : Form
    {
        private readonly RadioButton _accountChoice = new RadioButton { Text = "Account", AutoSize = true, Checked = true };
        private readonly RadioButton _profileChoice = new RadioButton { Text = "Allocation Profile", AutoSize = true };
        private readonly ComboBox _accountBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly ComboBox _profileBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };

        public AllocationForm()
        {
            Text = "Allocations";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(_accountChoice, 0, 0);
            layout.Controls.Add(_accountBox, 1, 0);
            layout.Controls.Add(_profileChoice, 0, 1);
            layout.Controls.Add(_profileBox, 1, 1);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 2);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;

            // Both radio buttons sit in the same panel, so they uncheck each other, and this one
            // handler sees every switch.
            _accountChoice.CheckedChanged += (sender, e) => UpdateEnabled();
            // Filling waits for Load, so the property values set after construction are the ones
            // shown.
            Load += (sender, e) => Fill();
        }

        public List<Account> Accounts { get; set; } = new List<Account>();

        public Account Account { get; set; }

        public Dictionary<IBroker, List<string>> AllocationProfiles { get; set; } = new Dictionary<IBroker, List<string>>();

        public string AllocationProfile { get; set; } = "";

        public bool UseProfiles { get; set; }

        private void Fill()
        {
            _accountBox.Items.Clear();
            foreach (Account account in (Accounts ?? new List<Account>()).Where(x => x != null))
            {
                _accountBox.Items.Add(new ComboBoxItem(account.DisplayName, account));
            }
            // Tag is compared by reference with Account, so only that same Account object is
            // preselected; otherwise nothing is.
            _accountBox.SelectedItem = _accountBox.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag == Account);
            _profileBox.Items.Clear();
            // Profile names from all brokers are merged and duplicates dropped; a broker with a
            // null list adds none.
            foreach (string profile in (AllocationProfiles ?? new Dictionary<IBroker, List<string>>()).Values.SelectMany(x => x ?? new List<string>()).Distinct())
            {
                _profileBox.Items.Add(profile);
            }
            _profileBox.SelectedItem = AllocationProfile;
            // With no profiles the profile choice is disabled and UseProfiles is ignored, so the
            // account choice ends up checked.
            _profileChoice.Enabled = _profileBox.Items.Count > 0;
            _profileChoice.Checked = UseProfiles && _profileChoice.Enabled;
            _accountChoice.Checked = !_profileChoice.Checked;
            // Called directly because CheckedChanged fires only when a value changes, which
            // checking an already checked account choice does not do.
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            _accountBox.Enabled = _accountChoice.Checked;
            _profileBox.Enabled = !_accountChoice.Checked;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Cancel leaves every property as the caller set it. On OK only the chosen side is
                // updated: picking a profile keeps the old Account, and picking an account keeps
                // the old AllocationProfile.
                UseProfiles = _profileChoice.Checked;
                if (UseProfiles)
                {
                    // With no profile selected this gives an empty string.
                    AllocationProfile = _profileBox.SelectedItem as string ?? "";
                }
                else if (_accountBox.SelectedItem is ComboBoxItem item)
                {
                    Account = item.Tag as Account;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
