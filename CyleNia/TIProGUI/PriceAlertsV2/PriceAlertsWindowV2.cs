using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.LimitAlerts;
using CyleNia.XML;

namespace CyleNia.TIProGUI.PriceAlertsV2
{
    /// <summary>
    /// The v2 price alerts window: the price alerts of the classic window (the alerts that
    /// GuiEnvironment.LimitAlertsMessageManager keeps on the server), in the same table, with the
    /// same fields to set one. One is open at a time (FindOpen), and it comes to the front when a
    /// price alert goes off (ShowForAlert).
    /// </summary>
    public class PriceAlertsWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "PRICE_ALERTS_V2";

        private readonly DataGridView _table = LimitAlertsGrid.CreateTable();
        private readonly TextBox _symbol = new TextBox { Width = 80, CharacterCasing = CharacterCasing.Upper };
        private readonly TextBox _price = new TextBox { Width = 80 };
        private readonly ComboBox _direction = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button _add = new Button { Text = "Add", AutoSize = true };
        private readonly Label _message = new Label { AutoSize = true, ForeColor = Color.DarkRed };
        private LimitAlertsManager _manager;

        /// <param name="connectionMaster">The connection the window was opened for; the alerts come through GuiEnvironment.LimitAlertsMessageManager, which the main window starts on it.</param>
        public PriceAlertsWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = ScaledDefaultClientSize;
            _direction.Items.AddRange(new object[] { "Rises to", "Falls to" });
            _direction.SelectedIndex = 0;
            FlowLayoutPanel entry = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            entry.Controls.AddRange(new Control[] { new Label { Text = "Symbol", AutoSize = true, Anchor = AnchorStyles.Left }, _symbol, _direction, _price, _add, _message });
            Controls.Add(_table);
            Controls.Add(entry);
            _add.Click += (sender, e) => AddAlert();
            AcceptButton = _add;
            Load += (sender, e) => Attach();
            FormClosed += (sender, e) => Detach();
            SetOwnName("Price Alerts");
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(600, 330); }
        }

        /// <summary>
        /// Takes the size of the classic price alerts window of a saved layout (its WINDOW node).
        /// </summary>
        public void BorrowFromClassic(XmlNode classicWindow)
        {
            if (null == classicWindow)
                return;
            Width = classicWindow.Property("Width", Width);
            Height = classicWindow.Property("Height", Height);
        }

        /// <summary>
        /// A price alert went off: the window comes to the front.
        /// </summary>
        public void ShowForAlert()
        {
            ShowForUse();
        }

        /// <summary>
        /// Follows GuiEnvironment.LimitAlertsMessageManager (the one the main window started) and
        /// shows its alerts.
        /// </summary>
        private void Attach()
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
            if (!IsDisposed)
                this.BeginInvokeIfRequired(() => LimitAlertsGrid.Fill(_table, GuiEnvironment.LimitAlerts));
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

        public static PriceAlertsWindowV2 FindOpen()
        {
            return FindOpenWindow<PriceAlertsWindowV2>();
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new PriceAlertsWindowV2(connectionMaster));
        }
    }
}
