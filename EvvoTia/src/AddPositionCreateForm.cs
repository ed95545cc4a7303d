/*
 * Collects a position entered by hand and reports it through read-only properties that the caller
 * reads after the dialog returns OK. The constructor fills the account list from the non-null
 * accounts, in order, and stacks six labeled rows with AddRow above the buttons. Shares and
 * EntryPrice parse the text each time they are read, turning empty or unreadable text into -1.
 * Ok_Click uses them to hold the dialog open when typed text can't be read, while an empty field
 * is let through as -1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// The classic Add a Position form: account, symbol, long or short, shares, entry price and
    /// entry date, for a position held outside the program. The results follow Position's
    /// conventions: -1 for a price or quantity left empty, IsLong 1 for long and 0 for short.
    /// </summary>
    public class AddPositionCreateForm : Form
    {
        private readonly ComboBox _account = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox _symbol = new TextBox { Width = 220, CharacterCasing = CharacterCasing.Upper };
        private readonly RadioButton _long = new RadioButton { Text = "Long", Checked = true, AutoSize = true };
        private readonly RadioButton _short = new RadioButton { Text = "Short", AutoSize = true };
        private readonly TextBox _shares = new TextBox { Width = 100 };
        private readonly TextBox _price = new TextBox { Width = 100 };
        private readonly DateTimePicker _date = new DateTimePicker { Width = 220, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
        private readonly List<Account> _accounts;

        public AddPositionCreateForm(List<Account> accounts)
        {
            // Nulls are dropped here, before the combo box is filled, so a combo index is also an
            // index into _accounts; SelectedAccount relies on that.
            _accounts = (accounts ?? new List<Account>()).Where(a => a != null).ToList();
            Text = "Add a Position";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            foreach (Account account in _accounts)
                _account.Items.Add(account.Name);
            // With no accounts nothing is selected, SelectedAccount stays null and OK is refused.
            if (_account.Items.Count > 0)
                _account.SelectedIndex = 0;
            _date.Value = DateTime.Now;

            var side = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
            side.Controls.Add(_long);
            side.Controls.Add(_short);

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            AddRow(table, "Account", _account);
            AddRow(table, "Symbol", _symbol);
            AddRow(table, "Side", side);
            AddRow(table, "Shares", _shares);
            AddRow(table, "Entry price", _price);
            AddRow(table, "Entry date", _date);

            // DialogResult.OK closes the dialog on a click unless Ok_Click, which runs after the
            // button has set the form's result, puts it back to None.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // RowCount is 6 after the six AddRow calls, so the buttons take the seventh row.
            table.Controls.Add(buttons, 0, table.RowCount);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The chosen account, or null when there is none.</summary>
        public Account SelectedAccount
        {
            // The bounds check also covers -1, the index when nothing is chosen.
            get { return _account.SelectedIndex >= 0 && _account.SelectedIndex < _accounts.Count ? _accounts[_account.SelectedIndex] : null; }
        }

        public string Symbol { get { return _symbol.Text.Trim().ToUpperInvariant(); } }

        /// <summary>1 when long, 0 when short.</summary>
        public short IsLong { get { return (short)(_long.Checked ? 1 : 0); } }

        /// <summary>The quantity typed, or -1 when empty or not a whole positive number.</summary>
        public int Shares
        {
            get
            {
                int shares;
                // Commas are stripped first, so "1,500" reads as 1500; "0" or "-5" parse but fail
                // the positive test and give -1, as does text that doesn't parse.
                return int.TryParse(_shares.Text.Trim().Replace(",", ""), NumberStyles.Integer, CultureInfo.CurrentCulture, out shares) && shares > 0 ? shares : -1;
            }
        }

        /// <summary>The price typed, or -1 when empty or not a positive number.</summary>
        public double EntryPrice
        {
            get
            {
                double price;
                // Only a leading dollar sign is removed: "$12.50" gives 12.5, while "0" or "abc"
                // gives -1.
                return double.TryParse(_price.Text.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.CurrentCulture, out price) && price > 0 ? price : -1;
            }
        }

        public DateTime EntryDate { get { return _date.Value; } }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            // The post-increment yields the row being filled and grows the table: the first call
            // puts its label and control in row 0 and leaves RowCount at 1.
            int row = table.RowCount++;
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 6, 8, 0) }, 0, row);
            table.Controls.Add(control, 1, row);
        }

        /// <summary>An account and a symbol are needed; a typed price or quantity must be readable.</summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            // The conditions are tried in order and only the first failure is reported. A blank
            // field passes, and only typed text that reads as -1 fails, so an empty price or
            // quantity reaches the caller as -1.
            string problem = SelectedAccount == null ? "Choose an account."
                : Symbol.Length == 0 ? "Type a symbol."
                : _shares.Text.Trim().Length > 0 && Shares < 0 ? "The shares must be a whole number above zero."
                : _price.Text.Trim().Length > 0 && EntryPrice < 0 ? "The entry price must be a number above zero."
                : null;
            if (problem == null)
                return;
            MessageBox.Show(this, problem, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Undoes the OK result the button set, keeping the dialog open for another try.
            DialogResult = DialogResult.None;
        }
    }
}
