/*
 * Counts the alerts of each strategy in Settings.AllSeries and draws the counts as grouped bars.
 * UpdateChartDisplay stops the old streams, clears _counts, then gives each series an empty table
 * and a started StreamingAlerts. Each stream's handler is bound to its series index, so OnAlerts
 * knows which table to add to. OnAlerts adds each batch's row count to the stretch that holds the
 * arrival time, on the UI thread, and repaints; Draw scales all bars to the largest count.
 * Settings must be set before UpdateChartDisplay, as RestoreLayout and Configure both do.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The compare count window: counts the alerts of several strategies (Settings) as they
    /// come in and draws the counts side by side, one bar a strategy for each stretch of
    /// Settings.MinutesPerBar minutes, so that one can see which is running more often (new
    /// highs against new lows, for instance). Its settings are kept in the layout.
    /// </summary>
    public class CompareCount : Form, ISaveLayout
    {
        public const string FORM_TYPE = "COMPARE_COUNT";

        /// <summary>
        /// One icon cache is shared by every window of this type and is handed out both statically
        /// and through ISaveLayout.
        /// </summary>
        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly Panel _plot = new Panel();
        /// <summary>
        /// Only the streams started by the latest UpdateChartDisplay; OnAlerts drops any batch
        /// whose source is not in this list, so late events from a stopped stream are not counted.
        /// </summary>
        private readonly List<StreamingAlerts> _alerts = new List<StreamingAlerts>();

        /// <summary>
        /// The count of each strategy (by index in Settings.AllSeries) in each stretch (by its
        /// start).
        /// </summary>
        private readonly Dictionary<int, SortedDictionary<DateTime, int>> _counts = new Dictionary<int, SortedDictionary<DateTime, int>>();

        /// <summary>
        /// When connectionMaster or its StreamingAlertsManager is null, UpdateChartDisplay still
        /// makes an empty table for each series but starts no streams.
        /// </summary>
        public CompareCount(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            Text = "Compare Count";
            Size = new Size(500, 350);
            _windowIconCache.SetIcon(this);
            _plot.Dock = DockStyle.Fill;
            _plot.BackColor = Color.White;
            _plot.Paint += (sender, e) => Draw(e.Graphics);
            // The bars are scaled to the panel's size, so a resize needs a full repaint.
            _plot.Resize += (sender, e) => _plot.Invalidate();
            // DoubleBuffered is not public on Panel, so it is set through reflection; this cuts
            // flicker, since every alert batch repaints the panel.
            typeof(Panel).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(_plot, true, null);
            Controls.Add(_plot);
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Configure...", null, (sender, e) => Configure());
            ContextMenuStrip = menu;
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
        /// The strategies compared. UpdateChartDisplay puts a change into effect.
        /// </summary>
        public Settings Settings { get; set; } = Settings.DecentSample();

        /// <summary>
        /// Makes compare count windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            // The CONNECTION property picks the connection master; an empty string is passed when
            // the layout has none.
            CompareCount form = new CompareCount(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")));
            form.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle);
            // Restore only loads the settings; this call starts the streams and counting.
            form.UpdateChartDisplay();
        }

        /// <summary>
        /// Takes the settings, title and bounds saved in a window's node and shows the window.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle)
        {
            if (description == null)
            {
                return;
            }
            Settings.Load(description);
            Text = XmlHelper.Property(description, "TITLE", Text);
            Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "TITLE", Text);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            Settings.Save(description);
        }

        /// <summary>
        /// Starts counting the strategies of Settings from now, with a new chart.
        /// </summary>
        public void UpdateChartDisplay()
        {
            // The old streams must stop before the tables are cleared, or their callbacks could
            // fill tables that the new series reuse by index.
            StopAlerts();
            _counts.Clear();
            _plot.Invalidate();
            for (int index = 0; index < Settings.AllSeries.Count; index++)
            {
                Settings.Series settings = Settings.AllSeries[index];
                // Keys are positions in Settings.AllSeries, which Draw also uses for colours, so
                // the two must stay in step.
                _counts[index] = new SortedDictionary<DateTime, int>();
                if (_connectionMaster?.StreamingAlertsManager == null)
                {
                    continue;
                }
                // A copy of the loop variable: a for loop has one variable for all iterations, so
                // without the copy every handler would see its final value.
                int seriesIndex = index;
                StreamingAlerts alerts = _connectionMaster.StreamingAlertsManager.GetAlerts(settings.Config, false);
                alerts.StreamingAlertsData += (rows, source) => OnAlerts(seriesIndex, rows, source);
                _alerts.Add(alerts);
                alerts.Start();
            }
        }

        private void OnAlerts(int seriesIndex, List<RowData> rows, StreamingAlerts source)
        {
            // The stretch is taken on arrival, before the switch to the UI thread, so a delayed
            // batch still counts in the stretch it came in; the times in the rows are not used.
            DateTime stretch = StretchStart(DateTime.Now);
            if (IsDisposed || !_alerts.Contains(source))
            {
                return;
            }
            MethodInvoker count = () =>
            {
                SortedDictionary<DateTime, int> counts;
                // Checked again on the UI thread, because UpdateChartDisplay may have replaced the
                // streams and tables after the batch was queued.
                if (!_counts.TryGetValue(seriesIndex, out counts) || !_alerts.Contains(source))
                {
                    return;
                }
                int before;
                counts.TryGetValue(stretch, out before);
                // With 3 already counted in this stretch and a batch of 5 rows, the stretch holds
                // 8.
                counts[stretch] = before + rows.Count;
                _plot.Invalidate();
            };
            // Without a window handle there is no thread to post to, so the count runs at once on
            // the calling thread.
            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(count);
            }
            else
            {
                count();
            }
        }

        /// <summary>
        /// The start of the stretch of minutes that a time falls in.
        /// </summary>
        private DateTime StretchStart(DateTime time)
        {
            // Values under 1 count as 1. With 5 minutes and 10:17, minuteOfDay is 617, 617 % 5 is
            // 2, and the stretch starts at 10:15. Stretches start again at midnight, so when the
            // length does not divide 1440 the last one of the day is shorter.
            int minutes = Math.Max(1, Settings.MinutesPerBar);
            int minuteOfDay = time.Hour * 60 + time.Minute;
            return time.Date.AddMinutes(minuteOfDay - minuteOfDay % minutes);
        }

        /// <summary>
        /// The count of each strategy in each stretch so far: [strategy index][stretch start].
        /// </summary>
        public IDictionary<int, SortedDictionary<DateTime, int>> Counts
        {
            get { return _counts; }
        }

        /// <summary>
        /// The bars: for each stretch, one bar a strategy, side by side; the names of the
        /// strategies in their colours under them.
        /// </summary>
        private void Draw(Graphics graphics)
        {
            // The stretch starts of every series, merged and sorted, so a stretch with alerts for
            // only one series still gets a slot where the others draw zero-height bars.
            List<DateTime> stretches = _counts.Values.SelectMany(counts => counts.Keys).Distinct().OrderBy(time => time).ToList();
            int legendHeight = Font.Height + 4;
            // The area leaves 30 pixels on the left for the top count and two text rows
            // underneath, one for times and one for the legend.
            Rectangle area = new Rectangle(30, 6, Math.Max(1, _plot.Width - 36), Math.Max(1, _plot.Height - 12 - legendHeight * 2));
            using (Brush textBrush = new SolidBrush(ForeColor))
            {
                float legendX = area.Left;
                for (int index = 0; index < Settings.AllSeries.Count; index++)
                {
                    Settings.Series series = Settings.AllSeries[index];
                    using (Brush brush = new SolidBrush(series.Color))
                    {
                        // The legend is drawn before the early return, so the names show before
                        // any alert arrives.
                        graphics.FillRectangle(brush, legendX, area.Bottom + legendHeight + 4, 10, 10);
                    }
                    graphics.DrawString(series.Name, Font, textBrush, legendX + 12, area.Bottom + legendHeight + 1);
                    legendX += 24 + graphics.MeasureString(series.Name, Font).Width;
                }
                if (stretches.Count == 0 || _counts.Count == 0)
                {
                    return;
                }
                // At least 1 so the heights below never divide by zero; every bar is scaled to
                // this one largest count.
                int most = Math.Max(1, _counts.Values.SelectMany(counts => counts.Values).DefaultIfEmpty(0).Max());
                graphics.DrawString(most.ToString(), Font, textBrush, 0, area.Top);
                // With 400 pixels, 4 stretches and 2 series: the slot is 100, each bar 40, and the
                // first bar starts 10 in, so the bars fill the middle 80 of each slot.
                float slot = (float)area.Width / stretches.Count;
                float barWidth = Math.Max(1f, slot * 0.8f / Math.Max(1, _counts.Count));
                for (int stretchIndex = 0; stretchIndex < stretches.Count; stretchIndex++)
                {
                    float left = area.Left + slot * stretchIndex + slot * 0.1f;
                    for (int seriesIndex = 0; seriesIndex < Settings.AllSeries.Count; seriesIndex++)
                    {
                        SortedDictionary<DateTime, int> counts;
                        int count = 0;
                        if (_counts.TryGetValue(seriesIndex, out counts))
                        {
                            counts.TryGetValue(stretches[stretchIndex], out count);
                        }
                        // With the area 200 high, a count of 6 against a largest of 12 gives a bar
                        // 100 high.
                        float height = area.Height * count / (float)most;
                        using (Brush brush = new SolidBrush(Settings.AllSeries[seriesIndex].Color))
                        {
                            graphics.FillRectangle(brush, left + barWidth * seriesIndex, area.Bottom - height, barWidth, height);
                        }
                    }
                    // Only the first and last stretches are labelled, which keeps the time labels
                    // from overlapping when there are many slots.
                    if (stretchIndex == 0 || stretchIndex == stretches.Count - 1)
                    {
                        graphics.DrawString(stretches[stretchIndex].ToString("HH:mm"), Font, textBrush, left, area.Bottom + 1);
                    }
                }
            }
        }

        private void Configure()
        {
            // The dialog edits a copy, so Cancel leaves the current settings and the running
            // streams as they were.
            Settings edited = Settings.Copy();
            using (CompareCountConfig config = new CompareCountConfig(_connectionMaster, edited, false))
            {
                if (config.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }
            Settings = edited;
            // New settings start counting from zero: all earlier counts are dropped.
            UpdateChartDisplay();
        }

        private void StopAlerts()
        {
            foreach (StreamingAlerts alerts in _alerts)
            {
                alerts.Stop();
            }
            _alerts.Clear();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the streams so that no more batches arrive for a closed window.
            StopAlerts();
            base.OnFormClosed(e);
        }
    }
}
