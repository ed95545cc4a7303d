/*
 * Adds a docked row of controls to a window, where the user picks an account, a size in dollars or
 * shares, a side and a stop percent, then arms or disarms that window's strategy. Accounts come
 * from ArmSurface when it is available, else from the existing Robot form's account list, filtered
 * by MoneyMachineLiveAccess.Offer. A two-second timer asks ArmedWindows whether the window is
 * armed. It flips the button between Arm and Disarm, locks the inputs while armed, and reloads an
 * empty account list. SaveTo and RestoreFrom keep the choices as properties of a
 * MONEY_MACHINE_STRIP child of the window's layout node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The Money Machine strip on an alert, top-list or race window: pick an account, the size,
    /// the side and the stop, and arm the window's strategy on that account (or disarm it). The
    /// strip is saved with the window's layout and restored with it.
    /// </summary>
    internal sealed class MmStrip : UserControl
    {
        private const string NodeName = "MONEY_MACHINE_STRIP";

        private readonly ArmableWindow _source;
        private readonly ComboBox _account = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        private readonly NumericUpDown _size = new NumericUpDown { Minimum = 1, Maximum = 1000000, Value = 1000, Width = 80 };
        private readonly ComboBox _sizeUnit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly ComboBox _side = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly NumericUpDown _stop = new NumericUpDown { Minimum = 0, Maximum = 100, DecimalPlaces = 1, Increment = 0.5m, Value = 2, Width = 55 };
        private readonly Button _arm = new Button { AutoSize = true };
        private readonly Label _status = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        /// <summary>
        /// Polls every two seconds, so arming or disarming done elsewhere shows up in the strip
        /// without any event.
        /// </summary>
        private readonly Timer _refresh = new Timer { Interval = 2000 };
        /// <summary>
        /// Kept in step with the account combo: its items are the names of these accounts, so
        /// arming matches the selected name back to an Account here.
        /// </summary>
        private List<Account> _accounts = new List<Account>();
        /// <summary>The saved account, kept until the accounts it is among are there.</summary>
        private string _savedAccount;

        private MmStrip(ArmableWindow source)
        {
            _source = source;
            Dock = DockStyle.Top;
            Height = 32;
            _sizeUnit.Items.AddRange(new object[] { "dollars", "shares" });
            _sizeUnit.SelectedIndex = 0;
            _side.Items.AddRange(new object[] { "Long", "Short", "Strategy" });
            _side.SelectedIndex = 0;
            var row = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Padding = new Padding(4, 3, 4, 0) };
            row.Controls.Add(new Label { Text = "Money Machine", AutoSize = true, Padding = new Padding(0, 6, 4, 0) });
            row.Controls.Add(_account);
            row.Controls.Add(new Label { Text = "size", AutoSize = true, Padding = new Padding(6, 6, 0, 0) });
            row.Controls.Add(_size);
            row.Controls.Add(_sizeUnit);
            row.Controls.Add(_side);
            row.Controls.Add(new Label { Text = "stop %", AutoSize = true, Padding = new Padding(6, 6, 0, 0) });
            row.Controls.Add(_stop);
            row.Controls.Add(_arm);
            row.Controls.Add(_status);
            Controls.Add(row);
            _arm.Click += (s, e) => ArmOrDisarm();
            // The timer keeps running until Dispose, which happens when Toggle removes the strip.
            _refresh.Tick += (s, e) => ShowState();
            _refresh.Start();
            // Accounts are loaded before ShowState, so the first state check already sees a filled
            // list when accounts exist.
            LoadAccounts();
            ShowState();
        }

        /// <summary>True when the window carries a strip.</summary>
        public static bool On(Form window)
        {
            // Only the window's direct child controls are searched, which is where Toggle and
            // RestoreFrom put the strip.
            return window != null && window.Controls.OfType<MmStrip>().Any();
        }

        /// <summary>Puts a strip on the window, or takes it off.</summary>
        public static void Toggle(ArmableWindow source)
        {
            if (source?.Window == null) return;
            // Toggling is idempotent per window: an existing strip is removed and disposed, which
            // stops its timer; otherwise a single new one is added.
            MmStrip strip = source.Window.Controls.OfType<MmStrip>().FirstOrDefault();
            if (strip != null)
            {
                source.Window.Controls.Remove(strip);
                strip.Dispose();
                return;
            }
            source.Window.Controls.Add(new MmStrip(source));
        }

        /// <summary>Saves the strip's choices under the window's layout node.</summary>
        public static void SaveTo(Form window, XmlNode description)
        {
            MmStrip strip = window?.Controls.OfType<MmStrip>().FirstOrDefault();
            if (strip == null || description == null) return;
            XmlElement node = description.NewNode(NodeName);
            // When nothing is selected yet, the name restored from the layout is written back, so
            // saving before the accounts load keeps the earlier choice.
            node.SetProperty("ACCOUNT", strip._account.SelectedItem as string ?? strip._savedAccount ?? "");
            node.SetProperty("SIZE", strip._size.Value.ToString(CultureInfo.InvariantCulture));
            node.SetProperty("SHARES", strip.Shares ? "1" : "0");
            node.SetProperty("SIDE", strip._side.SelectedItem as string ?? "Long");
            node.SetProperty("STOP", strip._stop.Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Puts the saved strip back on a restored window.</summary>
        public static void RestoreFrom(ArmableWindow source, XmlNode description)
        {
            XmlElement node = description?.Node(NodeName);
            // Skips restoring when the window already carries a strip, so restoring twice never
            // adds a second one.
            if (node == null || source?.Window == null || On(source.Window)) return;
            var strip = new MmStrip(source);
            decimal value;
            if (decimal.TryParse(node.Property("SIZE", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                strip._size.Value = Math.Max(strip._size.Minimum, Math.Min(strip._size.Maximum, value));
            strip._sizeUnit.SelectedIndex = "1" == node.Property("SHARES", "0") ? 1 : 0;
            // An unknown saved side leaves the constructor's default, Long.
            int side = strip._side.Items.IndexOf(node.Property("SIDE", "Long"));
            if (side >= 0) strip._side.SelectedIndex = side;
            if (decimal.TryParse(node.Property("STOP", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                strip._stop.Value = Math.Max(strip._stop.Minimum, Math.Min(strip._stop.Maximum, value));
            // The constructor has already loaded accounts and may have selected the first one; the
            // saved name overrides that when present, and is otherwise kept for LoadAccounts to
            // match once the accounts arrive.
            strip._savedAccount = node.Property("ACCOUNT", "");
            int account = strip._account.Items.IndexOf(strip._savedAccount);
            if (account >= 0) strip._account.SelectedIndex = account;
            source.Window.Controls.Add(strip);
        }

        /// <summary>
        /// Index 1 of the unit combo is "shares"; index 0, dollars, is the default.
        /// </summary>
        private bool Shares { get { return 1 == _sizeUnit.SelectedIndex; } }

        /// <summary>
        /// The accounts the Money Machine may trade: Brokerage Plus ver2's when it runs, else the
        /// classic Brokerage Plus window's.
        /// </summary>
        private void LoadAccounts()
        {
            if (ArmSurface.Available)
            {
                _accounts = ArmSurface.Accounts();
            }
            else
            {
                Robot robot = RobotUtils.FindExistingRobotForm();
                _accounts = robot == null ? new List<Account>()
                    : robot.AccountsList.ToList().Where(a => a?.Broker != null && MoneyMachineLiveAccess.Offer(a)).ToList();
            }
            // The current selection, or else the saved name, is remembered before the items are
            // cleared, so reloading keeps the user's account. When that name is gone, the first
            // account is chosen.
            string chosen = _account.SelectedItem as string ?? _savedAccount;
            _account.Items.Clear();
            foreach (Account a in _accounts) _account.Items.Add(a.Name);
            int index = chosen == null ? -1 : _account.Items.IndexOf(chosen);
            if (index >= 0) _account.SelectedIndex = index;
            else if (_account.Items.Count > 0) _account.SelectedIndex = 0;
        }

        private void ShowState()
        {
            bool armed = ArmedWindows.For(_source.Window) != null;
            _arm.Text = armed ? "Disarm" : "Arm";
            _account.Enabled = _size.Enabled = _sizeUnit.Enabled = _side.Enabled = _stop.Enabled = !armed;
            // While unarmed with no accounts, each tick tries loading again, so accounts that
            // appear after the strip was added are picked up within two seconds.
            if (!armed && _account.Items.Count == 0) LoadAccounts();
        }

        private void ArmOrDisarm()
        {
            ArmedWindows.Entry entry = ArmedWindows.For(_source.Window);
            if (entry != null)
            {
                ArmController.Disarm(entry);
                _status.Text = "Disarmed.";
                ShowState();
                return;
            }
            // The account is found by its display name; when two accounts share a name, the first
            // one in the list is used.
            Account account = _accounts.FirstOrDefault(a => a.Name == _account.SelectedItem as string);
            if (account == null)
            {
                _status.Text = "Pick an account first.";
                return;
            }
            string side = _side.SelectedItem as string ?? "Long";
            MoneyMachineSessionClass session = ArmSurface.SessionFor(account);
            // A session that is already auto-trading is armed in place. Otherwise
            // ArmController.Start is called with the strip's form as owner. Either call returns
            // null on success, or the reason it refused.
            string refused = session != null && session.AutoTradingRunning
                ? ArmController.Arm(_source, session, _size.Value, Shares, side, _stop.Value, "")
                : ArmController.Start(FindForm(), _source, account, _size.Value, Shares, side, _stop.Value, "");
            _status.Text = refused == null ? "Armed on " + account.Name + "." : "Not armed: " + refused;
            ShowState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer stops the two-second polling when the strip is removed.
                _refresh.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
