using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// The price alerts window: the user sets an alert (a symbol, a price and whether the price
    /// is to rise or fall to it) and sees the alerts kept on the server in the table below
    /// (LimitAlertsGrid). At most GuiEnvironment.MaxLimitAlerts alerts are kept. The window
    /// follows GuiEnvironment.LimitAlertsMessageManager once the main window starts it
    /// (AttachLimitAlertsManagerListening).
    /// </summary>
    public class LimitAlertsForm : Form, ISaveLayout
    {
        public const string FORM_TYPE = "LIMIT_ALERTS";

        /// <summary>True while logged in as the demo user: the window opens smaller.</summary>
        public static bool inDemoMode;

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly DataGridView _table = LimitAlertsGrid.CreateTable();
        private readonly TextBox _symbol = new TextBox { Width = 80, CharacterCasing = CharacterCasing.Upper };
        private readonly TextBox _price = new TextBox { Width = 80 };
        private readonly ComboBox _direction = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button _add = new Button { Text = "Add", AutoSize = true };
        private readonly Label _message = new Label { AutoSize = true, ForeColor = Color.DarkRed };
        private LimitAlertsManager _manager;

        /// <param name="connectionMaster">The connection the window was opened for; the alerts come through GuiEnvironment.LimitAlertsMessageManager.</param>
        public LimitAlertsForm(IConnectionMaster connectionMaster)
        {
            Text = "Price Alerts";
            Size = inDemoMode ? new Size(480, 260) : new Size(600, 360);
            _windowIconCache.SetIcon(this);
            _direction.Items.AddRange(new object[] { "Rises to", "Falls to" });
            _direction.SelectedIndex = 0;
            FlowLayoutPanel entry = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            entry.Controls.AddRange(new Control[] { new Label { Text = "Symbol", AutoSize = true, Anchor = AnchorStyles.Left }, _symbol, _direction, _price, _add, _message });
            Controls.Add(_table);
            Controls.Add(entry);
            _add.Click += (sender, e) => AddAlert();
            AcceptButton = _add;
            Load += (sender, e) => AttachLimitAlertsManagerListening();
            FormClosed += (sender, e) => Detach();
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        public bool Pinned { get; set; }

        /// <summary>Makes price alerts windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            LimitAlertsForm form = new LimitAlertsForm(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")));
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        /// <summary>
        /// Follows GuiEnvironment.LimitAlertsMessageManager (again, once the main window started
        /// it or a new one) and shows its alerts.
        /// </summary>
        public void AttachLimitAlertsManagerListening()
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
    }
}
