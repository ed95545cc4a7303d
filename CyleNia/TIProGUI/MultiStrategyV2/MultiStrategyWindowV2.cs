/*
 * Shows the streamed alerts of several strategies in one grid. Each strategy added through
 * AddCandidates gets a StreamingAlerts from the connection's manager, unless its config is already
 * present. Incoming rows are tagged with the strategy's name and inserted at the top of a row list
 * that the grid is bound to. Strategies come from callers, from ShowAddCard through the context
 * menu, or from a saved layout via the rule that RegisterLayout installs. SaveSettings writes each
 * strategy's name and config, and that rule feeds them back into AddCandidates. Closing the form
 * stops every stream that was started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.MultiStrategyV2
{
    /// <summary>
    /// The v2 multi-strategy window: the alerts of several strategies in one grid, newest on top,
    /// each row naming its strategy. Strategies are added from candidates or from the config
    /// dialog (ShowAddCard).
    /// </summary>
    public class MultiStrategyWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "MULTI_STRATEGY_V2";
        private readonly IConnectionMaster _connectionMaster;
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        /// <summary>
        /// Holds only the strategies whose stream was obtained. Strategies can also hold candidates
        /// with no stream, when there is no connection or manager.
        /// </summary>
        private readonly Dictionary<MsCandidate, StreamingAlerts> _alerts = new Dictionary<MsCandidate, StreamingAlerts>();

        public MultiStrategyWindowV2(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            ClientSize = ScaledDefaultClientSize;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false };
            grid.SetGridDefaults();
            foreach (string[] column in new[] { new[] { "Strategy", "STRATEGY" }, new[] { "Symbol", "SYMBOL" }, new[] { "Description", "DESCRIPTION" } })
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column[0], Name = column[1] });
            // The columns have no DataPropertyName, so each cell reads the row's data by column
            // Name. For example, column "SYMBOL" shows the row's SYMBOL value. The bounds check
            // skips indexes outside _rows.
            grid.CellFormatting += (sender, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    e.Value = _rows[e.RowIndex].GetAsString(grid.Columns[e.ColumnIndex].Name, "");
            };
            grid.DataSource = _rows;
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Add Strategy...", null, (sender, e) => ShowAddCard("menu"));
            grid.ContextMenuStrip = menu;
            Controls.Add(grid);
            MultiStrategy.WindowIconCache.SetIcon(this);
            SetOwnName("Multi-Strategy");
        }

        /// <summary>
        /// The window's strategies, in the order they were added.
        /// </summary>
        public List<MsCandidate> Strategies { get; } = new List<MsCandidate>();

        /// <summary>
        /// Adds the strategies and starts their alerts; a config already there is skipped.
        /// </summary>
        public void AddCandidates(IEnumerable<MsCandidate> candidates)
        {
            foreach (MsCandidate candidate in candidates ?? Enumerable.Empty<MsCandidate>())
            {
                // Duplicates are matched by config alone, so the first name given for a config is
                // kept.
                if (Strategies.Any(strategy => strategy.Config == candidate.Config))
                    continue;
                Strategies.Add(candidate);
                StreamingAlerts alerts = _connectionMaster?.StreamingAlertsManager?.GetAlerts(candidate.Config, false);
                if (null == alerts)
                    continue;
                // The handler captures this candidate so that its rows name it in STRATEGY. _rows
                // is bound to the grid, so changes are marshalled to the UI thread. Each row is
                // inserted at index 0, so a batch of A then B ends with B above A.
                alerts.StreamingAlertsData += (rows, source) => this.BeginInvokeIfRequired(() =>
                {
                    foreach (RowData row in rows)
                    {
                        row.Data["STRATEGY"] = candidate.Name;
                        _rows.Insert(0, row);
                    }
                });
                _alerts[candidate] = alerts;
                // The handler is attached before Start so that data arriving once the stream
                // starts reaches it.
                alerts.Start();
            }
        }

        /// <summary>
        /// Asks the user for a strategy to add (the alert config dialog); why names what led here.
        /// </summary>
        public void ShowAddCard(string why)
        {
            ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            wrapper.ShowIt();
            if (wrapper.Canceled)
                return;
            string config = wrapper.Strategy.MakeConfigString();
            AddCandidates(new[] { new MsCandidate(GuiEnvironment.GetWindowName(config), config) });
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            // Each strategy becomes a STRATEGY node with NAME and CONFIG, the shape the restore
            // rule reads back.
            XmlNode strategies = description.NewNode("STRATEGIES");
            foreach (MsCandidate strategy in Strategies)
            {
                XmlNode node = strategies.NewNode("STRATEGY");
                node.SetProperty("NAME", strategy.Name);
                node.SetProperty("CONFIG", strategy.Config);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (StreamingAlerts alerts in _alerts.Values)
                alerts.Stop();
            base.OnFormClosed(e);
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                MultiStrategyWindowV2 window = new MultiStrategyWindowV2(connectionMaster);
                // Restoring goes through AddCandidates, so a config repeated in the layout is
                // added once and its stream starts again.
                window.AddCandidates(description.Node("STRATEGIES").Enum()
                    .Select(node => new MsCandidate(node.Property("NAME", ""), node.Property("CONFIG", ""))).ToList());
                return window;
            });
        }
    }
}
