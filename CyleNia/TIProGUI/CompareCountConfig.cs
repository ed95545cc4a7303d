/*
 * Lets the user edit a compare count's series list and bar length, writing every change straight
 * into the Settings object it was given. Grid rows mirror AllSeries by index. The Add and Remove
 * buttons, a new colour and a name taken from a fresh alert config each change the list first and
 * then call FillGrid to rebuild every row, so row N always stands for AllSeries[N]. Typed names
 * flow back through the grid's value-changed event. The Alerts button opens an alert configuration
 * window and the Color button opens a colour dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Edits the settings of a compare count window in place: the strategies compared (a name,
    /// the alerts, picked in the configuration window, and a colour each) and the minutes a bar
    /// counts. The settings are changed as the user edits; a caller that may cancel passes a
    /// copy (Settings.Copy).
    /// </summary>
    public class CompareCountConfig : Form
    {
        /// <summary>
        /// Column indexes follow the order BuildWindow adds the columns in; reorder both together.
        /// </summary>
        private const int NAME_COLUMN = 0;
        private const int ALERTS_COLUMN = 1;
        private const int COLOR_COLUMN = 2;

        private readonly IConnectionMaster _connectionMaster;
        private readonly Settings _settings;
        private readonly DataGridView _grid = new DataGridView();
        private readonly NumericUpDown _minutesBox = new NumericUpDown();

        /// <param name="connectionMaster">The connection the configuration window loads its alerts through.</param>
        /// <param name="settings">The settings edited.</param>
        /// <param name="isNewWindow">The settings are for a window about to be opened (its OK button says Open).</param>
        public CompareCountConfig(IConnectionMaster connectionMaster, Settings settings, bool isNewWindow)
        {
            _connectionMaster = connectionMaster;
            _settings = settings ?? new Settings();
            Text = isNewWindow ? "New Compare Count" : "Compare Count Settings";
            // BuildWindow has to run first, because FillGrid adds rows of three values and needs
            // the three columns to exist.
            BuildWindow(isNewWindow ? "Open" : "OK");
            FillGrid();
        }

        private void FillGrid()
        {
            // Every row is dropped and rebuilt from AllSeries, so after any change to the list the
            // row indexes match the list again.
            _grid.Rows.Clear();
            foreach (Settings.Series series in _settings.AllSeries)
            {
                // The Alerts cell always shows the same button text; the Color cell has no text
                // and shows the series' colour as its background.
                int index = _grid.Rows.Add(series.Name, "Alerts...", "");
                _grid.Rows[index].Cells[COLOR_COLUMN].Style.BackColor = series.Color;
                _grid.Rows[index].Cells[COLOR_COLUMN].Style.SelectionBackColor = series.Color;
            }
        }

        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks give row -1; the upper bound keeps a click from reaching past the
            // list.
            if (e.RowIndex < 0 || e.RowIndex >= _settings.AllSeries.Count)
            {
                return;
            }
            Settings.Series series = _settings.AllSeries[e.RowIndex];
            if (e.ColumnIndex == ALERTS_COLUMN)
            {
                ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
                // The window opens on the series' current alerts; only when it is not canceled is
                // the config replaced by the edited strategy's config string.
                wrapper.InitialConfig = series.Config;
                wrapper.ShowIt();
                if (!wrapper.Canceled)
                {
                    series.Config = wrapper.Strategy.MakeConfigString();
                    string name = GuiEnvironment.GetWindowName(series.Config);
                    // A name read from the new config fills only an empty name, so a typed name is
                    // never overwritten; the grid is rebuilt only then, as the config itself is
                    // not shown.
                    if (name != "" && series.Name == "")
                    {
                        series.Name = name;
                        FillGrid();
                    }
                }
            }
            else if (e.ColumnIndex == COLOR_COLUMN)
            {
                using (ColorDialog dialog = new ColorDialog { Color = series.Color })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        series.Color = dialog.Color;
                        // Rebuilding repaints the Color cell; canceling the dialog leaves the
                        // colour unchanged.
                        FillGrid();
                    }
                }
            }
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == NAME_COLUMN && e.RowIndex >= 0 && e.RowIndex < _settings.AllSeries.Count)
            {
                // Typed names go straight into the series at the same index; a cleared cell gives
                // an empty name.
                _settings.AllSeries[e.RowIndex].Name = Convert.ToString(_grid.Rows[e.RowIndex].Cells[NAME_COLUMN].Value) ?? "";
            }
        }

        private void BuildWindow(string okText)
        {
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Font = GuiEnvironment.FontSettings ?? Font;
            Size = new Size(460, 340);

            _grid.Dock = DockStyle.Fill;
            // Rows change only through the Add and Remove buttons, which edit AllSeries first, so
            // the list and the rows stay aligned.
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Against the default weight of 100 for each button column, a weight of 200 gives the
            // name column half the grid's width.
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", FillWeight = 200 });
            _grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "Alerts" });
            // Flat style lets the button cell draw the background colour that FillGrid sets.
            _grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "Color", FlatStyle = FlatStyle.Flat });
            _grid.CellContentClick += Grid_CellContentClick;
            _grid.CellValueChanged += Grid_CellValueChanged;

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Button addButton = new Button { Text = "Add", AutoSize = true };
            addButton.Click += (sender, e) =>
            {
                _settings.AllSeries.Add(new Settings.Series { Name = "", Config = "", Color = Color.Blue });
                FillGrid();
            };
            Button removeButton = new Button { Text = "Remove", AutoSize = true };
            removeButton.Click += (sender, e) =>
            {
                if (_grid.CurrentRow != null && _grid.CurrentRow.Index < _settings.AllSeries.Count)
                {
                    _settings.AllSeries.RemoveAt(_grid.CurrentRow.Index);
                    FillGrid();
                }
            };
            _minutesBox.Minimum = 1;
            _minutesBox.Maximum = 390;
            // Setting Value outside Minimum..Maximum throws, so the stored minutes are clamped
            // first: 0 becomes 1 and 500 becomes 390. The handler is attached afterwards, so
            // opening the window never writes MinutesPerBar; only a user change does.
            _minutesBox.Value = Math.Max(1, Math.Min(390, _settings.MinutesPerBar));
            _minutesBox.Width = 60;
            _minutesBox.ValueChanged += (sender, e) => _settings.MinutesPerBar = (int)_minutesBox.Value;
            top.Controls.Add(addButton);
            top.Controls.Add(removeButton);
            top.Controls.Add(new Label { Text = "Minutes a bar:", AutoSize = true, Margin = new Padding(12, 8, 3, 3) });
            top.Controls.Add(_minutesBox);

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Each button's DialogResult closes a modally shown form with that result;
            // AcceptButton and CancelButton below tie them to Enter and Esc.
            Button okButton = new Button { Text = okText, DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);

            // The grid is added before the panels so the Top and Bottom panels claim their edges
            // first and the filled grid takes the space between them.
            Controls.Add(_grid);
            Controls.Add(top);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
