using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// What the classic and the v2 price alerts windows show: the row where the user sets an
    /// alert (a symbol, a price and whether the price is to rise or fall to it) and the alerts
    /// kept on the server in the table below (LimitAlertsGrid), following
    /// GuiEnvironment.LimitAlertsMessageManager from the window's load to its close. At most
    /// GuiEnvironment.MaxLimitAlerts alerts are kept.
    /// </summary>
    internal sealed class LimitAlertsView
    {
        private readonly Form _window;
        private readonly DataGridView _table = LimitAlertsGrid.CreateTable();
        private readonly TextBox _symbol = new TextBox { Width = 80, CharacterCasing = CharacterCasing.Upper };
        private readonly TextBox _price = new TextBox { Width = 80 };
        private readonly ComboBox _direction = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button _add = new Button { Text = "Add", AutoSize = true };
        private readonly Label _message = new Label { AutoSize = true, ForeColor = Color.DarkRed };
        private LimitAlertsManager _manager;

        public LimitAlertsView(Form window)
        {
            _window = window;
            _direction.Items.AddRange(new object[] { "Rises to", "Falls to" });
            _direction.SelectedIndex = 0;
            FlowLayoutPanel entry = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            entry.Controls.AddRange(new Control[] { new Label { Text = "Symbol", AutoSize = true, Anchor = AnchorStyles.Left }, _symbol, _direction, _price, _add, _message });
            window.Controls.Add(_table);
            window.Controls.Add(entry);
            _add.Click += (sender, e) => AddAlert();
            window.AcceptButton = _add;
            window.Load += (sender, e) => Attach();
            window.FormClosed += (sender, e) => Detach();
        }

        /// <summary>
        /// Follows GuiEnvironment.LimitAlertsMessageManager (again, once the main window started
        /// it or a new one) and shows its alerts.
        /// </summary>
        public void Attach()
        {
            Detach();
            _manager = GuiEnvironment.LimitAlertsMessageManager;
            if (null != _manager)
                _manager.MessageProcessed += OnMessageProcessed;
            LimitAlertsGrid.Fill(_table, GuiEnvironment.LimitAlerts);
        }

        private void Detach()
        {
            if (null != _manager)
                _manager.MessageProcessed -= OnMessageProcessed;
            _manager = null;
        }

        private void OnMessageProcessed(string type, XmlNode message)
        {
            if (!_window.IsDisposed)
                _window.BeginInvokeIfRequired(() => LimitAlertsGrid.Fill(_table, GuiEnvironment.LimitAlerts));
        }

        private void AddAlert()
        {
            double price;
            string symbol = _symbol.Text.Trim();
            if (null == _manager)
                _message.Text = "Not connected.";
            else if (symbol == "")
                _message.Text = "Enter a symbol.";
            else if (!double.TryParse(_price.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out price) || price <= 0)
                _message.Text = "Enter a price.";
            else if (GuiEnvironment.LimitAlerts.Count >= GuiEnvironment.MaxLimitAlerts)
                _message.Text = "You can have at most " + GuiEnvironment.MaxLimitAlerts + " price alerts.";
            else
            {
                _message.Text = "";
                _manager.Add(symbol, price, _direction.SelectedIndex == 0);
                _price.Text = "";
            }
        }
    }
}
