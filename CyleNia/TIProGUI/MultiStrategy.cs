/*
 * Runs several alert strategies in one window and merges their rows into one grid, newest first.
 * AddStrategy starts each strategy's alert stream. Its handler tags each row with the strategy's
 * name and time and inserts it into a BindingList bound to the grid, on the window's thread.
 * Removing a strategy or closing the window stops its stream, and the strategy list is checked
 * again before rows are added. Layouts restore through RestoreLayout, which calls AddStrategy for
 * each saved CONFIG. SaveLayout writes each strategy back from the node it was restored from, so
 * extra children of that node survive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Several alert strategies in one window: the strategies on the left (added through the
    /// configuration window, removed with Remove), and the alerts of all of them on the right,
    /// newest on top, each with the name of its strategy. In the layout each strategy is a
    /// STRATEGY node of STRATEGIES with its CONFIG; what else a saved strategy held (its
    /// OddsMaker settings, for instance) is kept as it was.
    /// </summary>
    public class MultiStrategy : Form, ISaveLayout
    {
        /// <summary>
        /// Serves both as the layout's form type and as the key of the window's icon cache.
        /// </summary>
        public const string FORM_TYPE = "MULTI_STRATEGY_WINDOW";

        /// <summary>
        /// These are extra keys written into each row's data. The grid columns of the same codes
        /// display them.
        /// </summary>
        private const string STRATEGY_NAME = "STRATEGY_NAME";
        private const string TIME_SHOWN = "ALERT_TIME";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly List<Strategy> _strategies = new List<Strategy>();
        private readonly ListBox _strategyList = new ListBox();
        private readonly DataGridView _grid = new DataGridView();
        /// <summary>
        /// The data source of the grid. Inserting at index 0 puts new alerts on top.
        /// </summary>
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();

        /// <summary>
        /// One strategy of the window.
        /// </summary>
        private class Strategy
        {
            /// <summary>
            /// The strategy's config string, never null, since AddStrategy turns null into an empty
            /// string.
            /// </summary>
            public string Config = "";
            /// <summary>
            /// A deep copy of the layout's STRATEGY node, or null for a strategy added through the
            /// Add button.
            /// </summary>
            public XmlNode Saved;
            /// <summary>
            /// Stays null when the connection has no streaming alerts manager, which is why every
            /// Stop call uses a null check.
            /// </summary>
            public StreamingAlerts Alerts;

            public string Name
            {
                get
                {
                    string name = GuiEnvironment.GetWindowName(Config);
                    // Falls back to the raw config when the config holds no window name. The
                    // ListBox shows this through ToString.
                    return name == "" ? Config : name;
                }
            }

            public override string ToString()
            {
                return Name;
            }
        }

        public MultiStrategy(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            Text = "Multi-Strategy";
            Size = new Size(640, 400);
            _windowIconCache.SetIcon(this);
            BuildWindow();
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

        /// <summary>
        /// The configs of the strategies, in order.
        /// </summary>
        public List<string> GetConfigStrings()
        {
            return _strategies.Select(strategy => strategy.Config).ToList();
        }

        /// <summary>
        /// Makes multi-strategy windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            // The connection is looked up by the layout's CONNECTION property, and a default empty
            // string is passed when that property is missing.
            MultiStrategy form = new MultiStrategy(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")));
            form.Text = XmlHelper.Property(description, "TITLE", form.Text);
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            XmlNode strategies = XmlHelper.Node(description, "STRATEGIES");
            if (strategies != null)
            {
                foreach (XmlNode saved in strategies.ChildNodes.OfType<XmlElement>())
                {
                    string config = XmlHelper.Property(saved, "CONFIG", "");
                    // Saved strategies with an empty CONFIG are skipped rather than added as blank
                    // entries.
                    if (config != "")
                    {
                        form.AddStrategy(config, saved.CloneNode(true));
                    }
                }
            }
            // Position and docking are restored last, after every strategy is already running.
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "TITLE", Text);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlNode strategies = XmlHelper.NewNode(description, "STRATEGIES");
            foreach (Strategy strategy in _strategies)
            {
                // A restored node is imported whole, OddsMaker settings and all. Only its CONFIG
                // is then overwritten, and a new strategy gets a fresh STRATEGY node.
                XmlNode node = strategy.Saved == null
                    ? XmlHelper.NewNode(strategies, "STRATEGY")
                    : strategies.AppendChild(strategies.OwnerDocument.ImportNode(strategy.Saved, true));
                XmlHelper.SetProperty(node, "CONFIG", strategy.Config);
            }
        }

        /// <summary>
        /// Adds a strategy and starts its alerts; saved is what a layout held for it.
        /// </summary>
        public void AddStrategy(string config, XmlNode saved = null)
        {
            Strategy strategy = new Strategy { Config = config ?? "", Saved = saved };
            _strategies.Add(strategy);
            // The strategy is listed even when no alerts can be started for it.
            _strategyList.Items.Add(strategy);
            if (_connectionMaster?.StreamingAlertsManager == null)
            {
                return;
            }
            strategy.Alerts = _connectionMaster.StreamingAlertsManager.GetAlerts(strategy.Config);
            // The lambda captures this strategy, so each incoming batch can be tagged with the
            // right name.
            strategy.Alerts.StreamingAlertsData += (rows, source) => OnAlerts(strategy, rows);
            strategy.Alerts.Start();
        }

        private void RemoveStrategy(Strategy strategy)
        {
            // The strategy's rows already in the grid stay there. The alert handler is not
            // detached, which is why OnAlerts rechecks membership.
            strategy.Alerts?.Stop();
            _strategies.Remove(strategy);
            _strategyList.Items.Remove(strategy);
        }

        private void OnAlerts(Strategy strategy, List<RowData> rows)
        {
            MethodInvoker add = () =>
            {
                // Drops batches that arrive after the strategy was removed.
                if (!_strategies.Contains(strategy))
                {
                    return;
                }
                foreach (RowData row in rows)
                {
                    row.Data[STRATEGY_NAME] = strategy.Name;
                    DateTime? time = CommonAlertFields.GetTime(row);
                    if (time.HasValue)
                    {
                        // Rows whose time cannot be read leave the Time cell empty.
                        row.Data[TIME_SHOWN] = time.Value;
                    }
                    // Rows are inserted one at a time at the top, so in a batch [A, B] row B ends
                    // up above A.
                    _rows.Insert(0, row);
                }
            };
            if (IsDisposed)
            {
                return;
            }
            // Before the handle exists there is nothing to marshal onto, so the rows are added
            // directly.
            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(add);
            }
            else
            {
                add();
            }
        }

        private void NewStrategy()
        {
            ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            wrapper.ShowIt();
            // Only a configuration window that was not canceled adds a strategy, built from its
            // config string.
            if (!wrapper.Canceled)
            {
                AddStrategy(wrapper.Strategy.MakeConfigString());
            }
        }

        private void BuildWindow()
        {
            // The left panel, 160 pixels wide, holds the strategy list above the buttons.
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 160 };
            _strategyList.Dock = DockStyle.Fill;
            _strategyList.IntegralHeight = false;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            Button add = new Button { Text = "Add...", AutoSize = true };
            add.Click += (sender, e) => NewStrategy();
            Button remove = new Button { Text = "Remove", AutoSize = true };
            remove.Click += (sender, e) =>
            {
                Strategy chosen = _strategyList.SelectedItem as Strategy;
                if (chosen != null)
                {
                    RemoveStrategy(chosen);
                }
            };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            split.Panel1.Controls.Add(_strategyList);
            // The buttons panel is added after the filling list, so it takes the bottom edge first
            // and the list fills the rest.
            split.Panel1.Controls.Add(buttons);

            _grid.Dock = DockStyle.Fill;
            _grid.SetGridDefaults();
            // Only the four columns below are shown, whatever other fields the rows carry.
            _grid.AutoGenerateColumns = false;
            _grid.DataSource = _rows;
            foreach (ColumnInfo column in new[]
            {
                new ColumnInfo { InternalCode = TIME_SHOWN, WireName = TIME_SHOWN, Description = "Time", Format = "tod", SizeHint = "00:00:00 PM" },
                new ColumnInfo { InternalCode = STRATEGY_NAME, WireName = STRATEGY_NAME, Description = "Strategy", TextField = true, SizeHint = "A strategy's name" },
                new ColumnInfo { InternalCode = "SYMBOL", WireName = "SYMBOL", Description = "Symbol", TextField = true, SizeHint = "SYMBOL" },
                new ColumnInfo { InternalCode = "DESCRIPTION", WireName = "DESCRIPTION", Description = "Description", TextField = true, SizeHint = "A new high of the day, well above" },
            })
            {
                _grid.Columns.Add(DataCell.GetColumn(column, _connectionMaster, this, null));
            }
            _grid.CellDoubleClick += (sender, e) =>
            {
                // Skips header clicks (index -1) and any index past the rows.
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                {
                    RowData row = _rows[e.RowIndex];
                    // Sends the clicked row's symbol to the external connector, with this window's
                    // title as the source.
                    GuiEnvironment.sendSymbolToExternalConnector(row.GetSymbol(""), "", "", this, row, false, Text);
                }
            };
            split.Panel2.Controls.Add(_grid);
            Controls.Add(split);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Walks a copy of the list, then stops every strategy that has a running stream.
            foreach (Strategy strategy in _strategies.ToList())
            {
                strategy.Alerts?.Stop();
            }
            base.OnFormClosed(e);
        }
    }
}
