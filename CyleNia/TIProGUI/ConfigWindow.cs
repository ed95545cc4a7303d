/*
 * Edits a strategy's config string in a modal form. The constructor parses the initial config into
 * per-code check dictionaries and builds the controls. FillLists then draws the alert list, filter
 * grid, sort choices and column list from those dictionaries and from a ConfigStrategy. Alert and
 * filter definitions are fetched into a static cache shared by every window and keyed by
 * connection and kind. When they arrive, DefinitionsLoaded snapshots the current edits with
 * MakeStrategy and refills the lists from that snapshot, with _filling raised so control events
 * count as neither checks nor edits. On OK, MakeStrategy copies the initial config and overwrites
 * only the name, alert, filter, sort and show keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The configuration window of a strategy (opened by a ConfigWindowWrapper): its window name,
    /// the alerts it shows (alert windows), the minimum and maximum of each filter, the sort of a
    /// top list, and the columns shown (showN). The alerts and filters come from the server
    /// (ConfigurationWindowManager, kept per connection and kind once loaded; PreloadImages loads
    /// them ahead). OK gives the edited Strategy: the initial config with these settings
    /// changed, every other setting kept.
    /// </summary>
    public class ConfigWindow : Form
    {
        /// <summary>
        /// Tells that the user chose the small (IsChecked) or the traditional window.
        /// </summary>
        public delegate void ConfigEventHandler(object sender, ConfigArgs e);

        /// <summary>
        /// Raised when the user changes the choice of window in a configuration window.
        /// </summary>
        public static event ConfigEventHandler OnAdvancedConfigWinChanged;

        /// <summary>
        /// Keys of the config string: the window name and the sort choice. A show key is SHOW
        /// followed by an index, and its value is a column code. An alert key is ALERT_PREFIX plus
        /// an alert code, with the value "on" when the alert is chosen.
        /// </summary>
        private const string WINDOW_NAME = "WN";
        private const string SORT = "sort";
        private const string SHOW = "show";
        private const string ALERT_PREFIX = "Sh_";

        /// <summary>
        /// Definitions shared by every window, keyed by connection and configuration kind. Each
        /// finished load stores its manager here. It is only touched under a lock on itself, since
        /// the load callback that writes it is not assumed to run on the window's thread.
        /// </summary>
        private static readonly Dictionary<Tuple<IConnectionMaster, ConfigurationType>, ConfigurationWindowManager> _loaded =
            new Dictionary<Tuple<IConnectionMaster, ConfigurationType>, ConfigurationWindowManager>();

        private readonly ConfigurationType _configurationType;
        private readonly IConnectionMaster _connectionMaster;
        /// <summary>
        /// The parsed starting config, never changed. Each MakeStrategy result starts from a copy
        /// of it, so keys this window does not edit pass through as they were.
        /// </summary>
        private readonly ConfigStrategy _initial;
        private readonly bool _advanced;
        private readonly List<DisplayOnlyField> _extraColumns;
        /// <summary>
        /// Alert code to checked state, from the initial config and the user's clicks. An unchecked
        /// alert stays in the dictionary as false, so FillLists still lists it when all are shown.
        /// </summary>
        private readonly Dictionary<string, bool> _alertChecked = new Dictionary<string, bool>();
        /// <summary>
        /// Column code to checked state, filled from the values of the show keys and from the
        /// user's clicks.
        /// </summary>
        private readonly Dictionary<string, bool> _columnChecked = new Dictionary<string, bool>();
        /// <summary>
        /// Alert code to display name, from the server definitions; codes missing here are shown by
        /// their code.
        /// </summary>
        private readonly Dictionary<string, string> _alertNames = new Dictionary<string, string>();
        /// <summary>
        /// Column code to display name: extra columns are entered first, then filter descriptions
        /// for codes not already named.
        /// </summary>
        private readonly Dictionary<string, string> _columnNames = new Dictionary<string, string>();
        /// <summary>
        /// Filters that become grid rows and sort choices: the server's filters once loaded, plus
        /// any the initial config sets that the server does not list.
        /// </summary>
        private readonly List<Filter> _filters = new List<Filter>();

        private readonly TextBox _nameBox = new TextBox();
        private readonly ComboBox _sortBox = new ComboBox();
        private readonly CheckedListBox _alertList = new CheckedListBox();
        private readonly DataGridView _filterGrid = new DataGridView();
        private readonly CheckedListBox _columnList = new CheckedListBox();
        private readonly CheckBox _showAllBox = new CheckBox();
        private readonly CheckBox _smallWindowBox = new CheckBox();
        private readonly Label _statusLabel = new Label();
        private readonly Button _okButton = new Button();
        /// <summary>
        /// The definitions in use; once set, later deliveries are ignored.
        /// </summary>
        private ConfigurationWindowManager _manager;
        /// <summary>
        /// True while controls are filled from data, so their change events neither record checks
        /// nor enable OK.
        /// </summary>
        private bool _filling;

        public ConfigWindow(ConfigurationType configurationType, IConnectionMaster connectionMaster, string initialConfig, bool advanced, List<DisplayOnlyField> extraColumns)
        {
            // Fields are assigned before BuildWindow, which reads the kind (HasSort, HasAlerts,
            // KindName) and _advanced. ReadInitialConfig must come before FillLists, which draws
            // from the dictionaries it fills.
            _configurationType = configurationType;
            _connectionMaster = connectionMaster;
            _initial = new ConfigStrategy(initialConfig);
            _advanced = advanced;
            _extraColumns = extraColumns ?? new List<DisplayOnlyField>();
            BuildWindow();
            ReadInitialConfig();
            FillLists();
        }

        /// <summary>
        /// The definitions are asked for once the window has its handle, so that their answer,
        /// which comes on the connection's thread, is always passed to the window's thread.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadDefinitions();
        }

        /// <summary>
        /// OK may be pressed before anything is changed.
        /// </summary>
        public bool AllowOkayImmediately
        {
            get { return _okButton.Enabled; }
            // Setting false leaves an already enabled button enabled; only true changes it.
            set { _okButton.Enabled = value || _okButton.Enabled; }
        }

        /// <summary>
        /// The window edits the default strategy of its kind of window.
        /// </summary>
        public bool IsDefaultStrategy
        {
            // Reads back the suffix the setter writes; for a top list, true gives the title
            // "Configure Top List (default)".
            get { return Text.EndsWith(" (default)"); }
            set { Text = "Configure " + KindName() + (value ? " (default)" : ""); }
        }

        /// <summary>
        /// The edited strategy, after OK; null before.
        /// </summary>
        public ConfigStrategy Strategy { get; private set; }

        /// <summary>
        /// Loads the alerts and filters of alert windows and top lists, so that their
        /// configuration windows open with them at once.
        /// </summary>
        public static void PreloadImages(IConnectionMaster connectionMaster)
        {
            if (connectionMaster == null)
            {
                return;
            }
            foreach (ConfigurationType configurationType in new[] { ConfigurationType.Alerts, ConfigurationType.TopList })
            {
                // No callback is passed, so the result lands only in the cache and the null
                // returned while loading is ignored.
                Definitions(connectionMaster, configurationType, null);
            }
        }

        /// <summary>
        /// The loaded definitions of a kind, or null while they are loading; onLoaded runs when
        /// a load started here ends.
        /// </summary>
        private static ConfigurationWindowManager Definitions(IConnectionMaster connectionMaster, ConfigurationType configurationType, Action<ConfigurationWindowManager> onLoaded)
        {
            Tuple<IConnectionMaster, ConfigurationType> key = Tuple.Create(connectionMaster, configurationType);
            lock (_loaded)
            {
                ConfigurationWindowManager known;
                // Only a finished manager counts; an entry whose Loaded is false does not stop a
                // new load from starting.
                if (_loaded.TryGetValue(key, out known) && known.Loaded)
                {
                    return known;
                }
            }
            // Each call that misses the cache starts its own load, and whichever load finishes
            // stores its manager under the key.
            ConfigurationWindowManager manager = new ConfigurationWindowManager();
            manager.LoadFromServer(connectionMaster, configurationType, loaded =>
            {
                lock (_loaded)
                {
                    // The handed-back manager replaces any earlier entry for the key; onLoaded
                    // then runs outside the lock.
                    _loaded[key] = loaded;
                }
                onLoaded?.Invoke(loaded);
            }, null, null, true);
            // Null tells the caller to wait for onLoaded.
            return null;
        }

        private bool HasAlerts
        {
            get { return _configurationType == ConfigurationType.Alerts; }
        }

        private bool HasSort
        {
            // Sorting applies to top lists and lists; columns apply to those and to alert windows.
            get { return _configurationType == ConfigurationType.TopList || _configurationType == ConfigurationType.List; }
        }

        private bool HasColumns
        {
            get { return HasAlerts || HasSort; }
        }

        private string KindName()
        {
            switch (_configurationType)
            {
                case ConfigurationType.Alerts:
                    return "Alert Window";
                case ConfigurationType.TopList:
                    return "Top List";
                case ConfigurationType.List:
                    return "List";
                default:
                    return "Strategy";
            }
        }

        #region Reading and writing the strategy

        private void ReadInitialConfig()
        {
            // Raised so that setting the name box's text does not enable OK.
            _filling = true;
            _nameBox.Text = _initial.Get(WINDOW_NAME) ?? "";
            foreach (KeyValuePair<string, string> pair in _initial.Values)
            {
                // Only an alert key whose value is exactly "on" counts as checked; for example,
                // "Sh_X" set to "on" checks alert X.
                if (pair.Key.StartsWith(ALERT_PREFIX) && pair.Value == "on")
                {
                    _alertChecked[pair.Key.Substring(ALERT_PREFIX.Length)] = true;
                }
                else if (IsShowKey(pair.Key) && pair.Value != "")
                {
                    // The value of a show key is the column code. The index is dropped here and
                    // renumbered by MakeStrategy, so "show2" set to "Price" checks column Price.
                    _columnChecked[pair.Value] = true;
                }
            }
            foreach (DisplayOnlyField field in _extraColumns)
            {
                // Entered before any definitions arrive, so filter descriptions added later do not
                // replace these names.
                _columnNames[field.InternalCode] = field.Description;
            }
            _filling = false;
        }

        private static bool IsShowKey(string key)
        {
            int index;
            // SHOW must be followed by text int.TryParse accepts: "show3" matches, while "show"
            // alone (empty rest) and "showAll" do not.
            return key.StartsWith(SHOW) && int.TryParse(key.Substring(SHOW.Length), out index);
        }

        /// <summary>
        /// The filters listed: those the server offers, and any the strategy sets that it does
        /// not (kept under their code).
        /// </summary>
        private void AddUnknownFiltersFromConfig()
        {
            foreach (KeyValuePair<string, string> pair in _initial.Values)
            {
                // Skips empty values and keys that are only "Min" or "Max". The code is what
                // follows the three-letter prefix, so "MinPrice" gives Price.
                if (pair.Value == "" || pair.Key.Length <= 3 || !(pair.Key.StartsWith("Min") || pair.Key.StartsWith("Max")))
                {
                    continue;
                }
                string code = pair.Key.Substring(3);
                // Runs on every fill, so this check keeps a filter from gaining a second row.
                if (!_filters.Any(filter => filter.InternalCode == code))
                {
                    _filters.Add(new Filter { InternalCode = code, Description = code, LongDescription = code });
                }
            }
        }

        private ConfigStrategy MakeStrategy()
        {
            ConfigStrategy strategy = new ConfigStrategy(_initial.MakeConfigString());
            strategy.Set(WINDOW_NAME, _nameBox.Text.Trim());
            if (HasAlerts)
            {
                // Every alert key is removed first, so alerts unchecked in the window drop out and
                // only checked ones are written back as "on".
                strategy.RemoveAll(key => key.StartsWith(ALERT_PREFIX));
                foreach (KeyValuePair<string, bool> alert in _alertChecked.Where(pair => pair.Value))
                {
                    strategy.Set(ALERT_PREFIX + alert.Key, "on");
                }
            }
            // Writes every row, hidden ones too, so values survive while rows are hidden. Tag
            // holds the Filter set in FillLists; cell 1 is Min and cell 2 is Max.
            foreach (DataGridViewRow row in _filterGrid.Rows)
            {
                Filter filter = (Filter)row.Tag;
                strategy.Set(filter.MinCode, CellText(row.Cells[1]));
                strategy.Set(filter.MaxCode, CellText(row.Cells[2]));
            }
            if (HasSort)
            {
                // A null selection writes an empty sort.
                SortChoice sort = _sortBox.SelectedItem as SortChoice;
                strategy.Set(SORT, sort == null ? "" : sort.Value);
            }
            if (HasColumns)
            {
                // Show keys are rebuilt without gaps. If A and B are checked, they become show0=A
                // and show1=B whatever indices they had, in the order _columnChecked yields them.
                strategy.RemoveAll(IsShowKey);
                int index = 0;
                foreach (string code in _columnChecked.Where(pair => pair.Value).Select(pair => pair.Key))
                {
                    strategy.Set(SHOW + index++, code);
                }
            }
            return strategy;
        }

        private static string CellText(DataGridViewCell cell)
        {
            // A null cell value becomes an empty string, so an untouched cell writes "".
            return (Convert.ToString(cell.Value) ?? "").Trim();
        }

        #endregion

        #region Lists

        private void LoadDefinitions()
        {
            if (_connectionMaster == null)
            {
                // Without a connection no definitions come, so the lists hold only what the
                // initial config names.
                _statusLabel.Text = "Not connected: only the strategy's own settings are shown.";
                return;
            }
            // The callback runs only when this call starts a load. BeginInvoke moves the result to
            // the window's thread, and a window already disposed or without a handle drops it.
            ConfigurationWindowManager manager = Definitions(_connectionMaster, _configurationType, loaded =>
            {
                if (!IsDisposed && IsHandleCreated)
                {
                    BeginInvoke((MethodInvoker)(() => DefinitionsLoaded(loaded)));
                }
            });
            if (manager != null)
            {
                // Cached definitions are applied at once, on the caller's thread.
                DefinitionsLoaded(manager);
            }
            else
            {
                _statusLabel.Text = "Loading the alerts and filters...";
            }
        }

        private void DefinitionsLoaded(ConfigurationWindowManager manager)
        {
            // Ignores a delivery that arrives after the window is disposed or after definitions
            // are already in place.
            if (IsDisposed || _manager != null)
            {
                return;
            }
            _manager = manager;
            _statusLabel.Text = "";
            // The edits made so far stay: they are read back after the lists are refilled.
            ConfigStrategy edited = MakeStrategy();
            foreach (Alert alert in manager.AlertsInOrder)
            {
                _alertNames[alert.InternalCode] = alert.Description;
            }
            // The server's filters replace the list; FillLists then re-adds those only the initial
            // config names.
            _filters.Clear();
            _filters.AddRange(manager.FiltersInOrder);
            foreach (Filter filter in manager.FiltersInOrder)
            {
                // Does not replace a name already entered for an extra column of the same code.
                if (!_columnNames.ContainsKey(filter.InternalCode))
                {
                    _columnNames[filter.InternalCode] = filter.Description;
                }
            }
            FillLists(edited);
        }

        private void FillLists(ConfigStrategy values = null)
        {
            // At construction no values are passed and the initial config fills the controls;
            // later refills pass the current edits.
            ConfigStrategy strategy = values ?? _initial;
            _filling = true;
            // The traditional window, or the show-all box, lists everything; otherwise only what
            // the strategy already uses.
            bool all = _advanced || _showAllBox.Checked;
            AddUnknownFiltersFromConfig();

            _alertList.Items.Clear();
            if (HasAlerts)
            {
                // Known alerts and checked codes are merged without duplicates. A code is listed
                // when all are shown or it is checked, and is named by its code if the server gave
                // no name.
                foreach (string code in _alertNames.Keys.Concat(_alertChecked.Keys).Distinct().ToList())
                {
                    bool on = _alertChecked.ContainsKey(code) && _alertChecked[code];
                    if (all || on)
                    {
                        _alertList.Items.Add(new NamedCode(code, _alertNames.ContainsKey(code) ? _alertNames[code] : code), on);
                    }
                }
            }

            _filterGrid.Rows.Clear();
            foreach (Filter filter in _filters)
            {
                string min = strategy.Get(filter.MinCode) ?? "";
                string max = strategy.Get(filter.MaxCode) ?? "";
                // Uses the code as the label when LongDescription is empty. A row stays hidden
                // unless all are shown or it has a min or max.
                int index = _filterGrid.Rows.Add(filter.LongDescription == "" ? filter.InternalCode : filter.LongDescription, min, max);
                DataGridViewRow row = _filterGrid.Rows[index];
                row.Tag = filter;
                row.Visible = all || min != "" || max != "";
            }

            if (HasSort)
            {
                string sort = strategy.Get(SORT) ?? "";
                _sortBox.Items.Clear();
                _sortBox.Items.Add(new SortChoice("", "(none)"));
                foreach (Filter filter in _filters)
                {
                    _sortBox.Items.Add(new SortChoice("Max" + filter.InternalCode, "Highest " + filter.Description));
                    _sortBox.Items.Add(new SortChoice("Min" + filter.InternalCode, "Lowest " + filter.Description));
                }
                // A sort of "MaxPrice" selects the "Highest" item made for filter Price. A value
                // matching no item gets its own item named by the value, so saving keeps it.
                SortChoice chosen = _sortBox.Items.Cast<SortChoice>().FirstOrDefault(choice => choice.Value == sort);
                if (chosen == null)
                {
                    chosen = new SortChoice(sort, sort);
                    _sortBox.Items.Add(chosen);
                }
                _sortBox.SelectedItem = chosen;
            }

            _columnList.Items.Clear();
            if (HasColumns)
            {
                // Built like the alert list: known names merged with checked codes, each listed
                // when all are shown or it is checked.
                foreach (string code in _columnNames.Keys.Concat(_columnChecked.Keys).Distinct().ToList())
                {
                    bool on = _columnChecked.ContainsKey(code) && _columnChecked[code];
                    if (all || on)
                    {
                        _columnList.Items.Add(new NamedCode(code, _columnNames.ContainsKey(code) ? _columnNames[code] : code), on);
                    }
                }
            }
            _filling = false;
        }

        private void Changed()
        {
            if (!_filling)
            {
                // Any user edit enables OK, and nothing disables it again.
                _okButton.Enabled = true;
            }
        }

        /// <summary>
        /// List item that displays Name while Code keys the check dictionaries when the user ticks
        /// it.
        /// </summary>
        private class NamedCode
        {
            public NamedCode(string code, string name)
            {
                Code = code;
                Name = name;
            }

            public string Code { get; }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Sort item that displays Name; Value is the sort key written to the config.
        /// </summary>
        private class SortChoice
        {
            public SortChoice(string value, string name)
            {
                Value = value;
                Name = name;
            }

            public string Value { get; }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }

        #endregion

        private void BuildWindow()
        {
            // Sets the starting title from the kind, which is why the kind is assigned before this
            // runs.
            IsDefaultStrategy = false;
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            Font = GuiEnvironment.FontSettings ?? Font;
            Size = new Size(640, 600);

            // Two columns hold captions and controls; AddRow and the blocks below add rows in
            // order, taking RowCount as the next row index.
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            _nameBox.Dock = DockStyle.Fill;
            _nameBox.TextChanged += (sender, e) => Changed();
            AddRow(table, "Window name:", _nameBox, SizeType.AutoSize);

            if (HasSort)
            {
                _sortBox.DropDownStyle = ComboBoxStyle.DropDownList;
                _sortBox.Dock = DockStyle.Fill;
                _sortBox.SelectedIndexChanged += (sender, e) => Changed();
                AddRow(table, "Sort by:", _sortBox, SizeType.AutoSize);
            }
            if (HasAlerts)
            {
                _alertList.Dock = DockStyle.Fill;
                _alertList.CheckOnClick = true;
                _alertList.IntegralHeight = false;
                _alertList.ItemCheck += (sender, e) =>
                {
                    if (_filling)
                    {
                        return;
                    }
                    // ItemCheck fires before the check changes, so NewValue, not the current
                    // state, is stored.
                    _alertChecked[((NamedCode)_alertList.Items[e.Index]).Code] = e.NewValue == CheckState.Checked;
                    Changed();
                };
                AddRow(table, "Alerts:", _alertList, SizeType.Percent);
            }

            _filterGrid.Dock = DockStyle.Fill;
            _filterGrid.AllowUserToAddRows = false;
            _filterGrid.AllowUserToDeleteRows = false;
            _filterGrid.RowHeadersVisible = false;
            _filterGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _filterGrid.Columns.Add("Filter", "Filter");
            _filterGrid.Columns.Add("Min", "Min");
            _filterGrid.Columns.Add("Max", "Max");
            _filterGrid.Columns[0].ReadOnly = true;
            _filterGrid.Columns[0].FillWeight = 300;
            _filterGrid.CellValueChanged += (sender, e) => Changed();
            AddRow(table, "Filters:", _filterGrid, SizeType.Percent);

            if (HasColumns)
            {
                _columnList.Dock = DockStyle.Fill;
                _columnList.CheckOnClick = true;
                _columnList.IntegralHeight = false;
                _columnList.ItemCheck += (sender, e) =>
                {
                    if (_filling)
                    {
                        return;
                    }
                    _columnChecked[((NamedCode)_columnList.Items[e.Index]).Code] = e.NewValue == CheckState.Checked;
                    Changed();
                };
                AddRow(table, "Columns:", _columnList, SizeType.Percent);
            }

            FlowLayoutPanel options = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
            _showAllBox.Text = "Show all alerts and filters";
            _showAllBox.AutoSize = true;
            // Hidden in the traditional window, which already lists everything.
            _showAllBox.Visible = !_advanced;
            // Refills from MakeStrategy, so typed min and max values and the sort choice survive;
            // check states live in the dictionaries.
            _showAllBox.CheckedChanged += (sender, e) => FillLists(MakeStrategy());
            _smallWindowBox.Text = "Use the small configuration window";
            _smallWindowBox.AutoSize = true;
            _smallWindowBox.Checked = !_advanced;
            // Checked means the small window. The event only reports the choice; this window stays
            // as it is.
            _smallWindowBox.CheckedChanged += (sender, e) => OnAdvancedConfigWinChanged?.Invoke(this, new ConfigArgs(_smallWindowBox.Checked));
            options.Controls.Add(_showAllBox);
            options.Controls.Add(_smallWindowBox);
            table.Controls.Add(options, 0, table.RowCount);
            table.SetColumnSpan(options, 2);
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowCount++;

            _statusLabel.AutoSize = true;
            table.Controls.Add(_statusLabel, 0, table.RowCount);
            table.SetColumnSpan(_statusLabel, 2);
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowCount++;

            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            _okButton.Text = "OK";
            // Starts disabled until an edit is made or AllowOkayImmediately is set.
            _okButton.Enabled = false;
            _okButton.Click += (sender, e) =>
            {
                // Commits a cell still being edited, so its text reaches MakeStrategy.
                _filterGrid.EndEdit();
                Strategy = MakeStrategy();
                // Setting DialogResult closes the modal window, and ShowDialog returns OK.
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(_okButton);
            table.Controls.Add(buttons, 0, table.RowCount);
            table.SetColumnSpan(buttons, 2);
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowCount++;

            Controls.Add(table);
            AcceptButton = _okButton;
            CancelButton = cancelButton;
        }

        private static void AddRow(TableLayoutPanel table, string caption, Control control, SizeType sizeType)
        {
            int row = table.RowCount;
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Margin = new Padding(3, 6, 3, 3) }, 0, row);
            table.Controls.Add(control, 1, row);
            // Percent rows each take 33, so the grid and lists share the leftover height; other
            // rows size to their content.
            table.RowStyles.Add(sizeType == SizeType.Percent ? new RowStyle(SizeType.Percent, 33) : new RowStyle(SizeType.AutoSize));
            table.RowCount++;
        }
    }
}
