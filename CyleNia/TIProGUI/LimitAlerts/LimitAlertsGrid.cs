/*
 * Shows the user's price alerts in a read-only grid window that reloads itself whenever the alerts
 * manager has processed a message from the server. The window subscribes on Load and unsubscribes
 * on FormClosed, so only an open window listens. Each refill clears the grid and rebuilds every
 * row from GuiEnvironment.LimitAlerts, whatever the message was. Each row keeps its LimitAlert in
 * Tag, which is how the Delete key finds the alert to remove.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// The user's price alerts as a table alone (symbol, price, direction, status, when and at
    /// what price each went off), kept up to date from GuiEnvironment.LimitAlertsMessageManager;
    /// the Delete key removes the selected alerts. LimitAlertsForm shows the same table under
    /// the fields that set an alert.
    /// </summary>
    public class LimitAlertsGrid : Form, ISaveLayout
    {
        /// <summary>
        /// Key under which the window is saved in layouts and matched by the restore rule.
        /// </summary>
        public const string FORM_TYPE = "LIMIT_ALERTS_GRID";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly DataGridView _table = CreateTable();
        /// <summary>
        /// The manager this window is subscribed to, kept so that Detach unsubscribes from that
        /// same instance even if GuiEnvironment's manager changes later.
        /// </summary>
        private LimitAlertsManager _manager;

        public LimitAlertsGrid()
        {
            Text = "Price Alerts";
            Size = new Size(560, 300);
            _windowIconCache.SetIcon(this);
            Controls.Add(_table);
            Load += (sender, e) => Attach();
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

        /// <summary>Makes the table's windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            LimitAlertsGrid form = new LimitAlertsGrid();
            // A description without PINNED restores an unpinned window.
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        private void Attach()
        {
            // Dropping any earlier subscription first keeps a repeated Attach from adding the
            // handler twice, which would refill the grid twice per message.
            Detach();
            _manager = GuiEnvironment.LimitAlertsMessageManager;
            if (null != _manager)
                _manager.MessageProcessed += OnMessageProcessed;
            // Fills right away, so the window shows the alerts already known before any new
            // message comes.
            Fill(_table, GuiEnvironment.LimitAlerts);
        }

        private void Detach()
        {
            if (null != _manager)
                _manager.MessageProcessed -= OnMessageProcessed;
            _manager = null;
        }

        private void OnMessageProcessed(string type, XmlNode message)
        {
            // The event can come on a thread other than the window's, so the refill goes through
            // BeginInvokeIfRequired; a disposed window skips it.
            if (!IsDisposed)
                this.BeginInvokeIfRequired(() => Fill(_table, GuiEnvironment.LimitAlerts));
        }

        /// <summary>
        /// A table of price alerts; the Delete key asks the manager to remove the selected ones.
        /// </summary>
        internal static DataGridView CreateTable()
        {
            DataGridView table = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            table.SetGridDefaults();
            foreach (string header in new[] { "Symbol", "Price", "Direction", "Status", "Triggered", "Triggered Price" })
                table.Columns.Add(header.Replace(" ", ""), header);
            table.KeyDown += (sender, e) =>
            {
                // Without a manager the key is left unhandled and nothing is sent.
                if (e.KeyCode != Keys.Delete || null == GuiEnvironment.LimitAlertsMessageManager)
                    return;
                foreach (DataGridViewRow row in table.SelectedRows)
                    GuiEnvironment.LimitAlertsMessageManager.Delete(row.Tag as LimitAlert);
                e.Handled = true;
            };
            return table;
        }

        /// <summary>Shows the alerts in a table of CreateTable, the newest setting last.</summary>
        internal static void Fill(DataGridView table, List<LimitAlert> alerts)
        {
            table.Rows.Clear();
            foreach (LimitAlert alert in alerts)
            {
                // "0.00##" keeps two to four decimals: 12.5 shows as "12.50" and 12.34567 as
                // "12.3457". Alerts that have not gone off have no Triggered time or price and
                // show empty cells.
                int index = table.Rows.Add(alert.Symbol, alert.Price.ToString("0.00##", CultureInfo.CurrentCulture),
                    alert.IsLong ? "Rises to" : "Falls to", alert.Status,
                    alert.Triggered?.ToString("g", CultureInfo.CurrentCulture) ?? "",
                    alert.CurrentPrice?.ToString("0.00##", CultureInfo.CurrentCulture) ?? "");
                table.Rows[index].Tag = alert;
            }
        }
    }
}
