/*
 * Counts, for each series in its settings, the alerts its strategy's stream delivers: one grid row
 * per series, starting at 0 and raised by the size of each batch. The streams are opened and
 * started in the constructor and stopped when the window closes. SaveSettings writes the settings
 * to the layout, and the restore rule that RegisterLayout adds reads them back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;

namespace CyleNia.TIProGUI.CompareCountV2
{
    /// <summary>
    /// The v2 compare count window: for each series of its settings, how many alerts of the
    /// series' strategy came since the window opened, side by side.
    /// </summary>
    public class CompareCountWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "COMPARE_COUNT_V2";
        private readonly CompareCountSettings _settings;
        private readonly List<StreamingAlerts> _alerts = new List<StreamingAlerts>();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();

        public CompareCountWindowV2(IConnectionMaster connectionMaster, CompareCountSettings settings)
        {
            // Without settings the window uses the default sample series.
            _settings = settings ?? CompareCountSettings.Defaults();
            ClientSize = new System.Drawing.Size(360, 160);
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
            grid.SetGridDefaults();
            grid.AutoGenerateColumns = false;
            // Cells are filled by CellFormatting, not by binding: each column's Name is the key
            // read from RowData, so NAME and COUNT must match the keys set below.
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Series", DataPropertyName = "", Name = "NAME", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Alerts", Name = "COUNT" });
            grid.CellFormatting += (sender, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    e.Value = _rows[e.RowIndex].GetAsString(grid.Columns[e.ColumnIndex].Name, "");
            };
            grid.DataSource = _rows;
            Controls.Add(grid);
            CompareCount.WindowIconCache.SetIcon(this);
            SetOwnName("Compare Count");
            for (int index = 0; index < _settings.AllSeries.Count; index++)
            {
                RowData row = new RowData();
                row.Data["NAME"] = _settings.AllSeries[index].Name;
                row.Data["COUNT"] = 0;
                _rows.Add(row);
                StreamingAlerts alerts = connectionMaster?.StreamingAlertsManager?.GetAlerts(_settings.AllSeries[index].Config, false);
                // A series without a stream, for example when there is no connection, keeps its
                // row at 0 and is never started or stopped.
                if (null == alerts)
                    continue;
                // Each handler captures its own row, so a batch of 3 rows and then one of 2 take
                // that series from 0 to 5.
                alerts.StreamingAlertsData += (rows, source) => this.BeginInvokeIfRequired(() =>
                {
                    row.Data["COUNT"] = row.GetAsInt("COUNT", 0) + rows.Count;
                    // The row's index is looked up on each update, then ResetItem makes the bound
                    // grid redraw just that row.
                    _rows.ResetItem(_rows.IndexOf(row));
                });
                _alerts.Add(alerts);
                alerts.Start();
            }
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            _settings.Save(description);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops every stream the constructor started.
            _alerts.ForEach(alerts => alerts.Stop());
            base.OnFormClosed(e);
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                // The saved description is loaded over the defaults before the window is made.
                CompareCountSettings settings = CompareCountSettings.Defaults();
                settings.Load(description);
                return new CompareCountWindowV2(connectionMaster, settings);
            });
        }
    }
}
