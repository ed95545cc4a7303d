/*
 * Shows the monitor's readings in a form that keeps at most one instance in the static _open: a
 * summary label of health, processor, memory, UI delay and ping, and a list with one row per
 * window kind giving the count of census entries and their summed rows. The form subscribes to
 * PerformanceMonitorService.Sampled when built and unsubscribes when closed, so it redraws on each
 * reading. Open and the layout restore rule both reuse the open instance before creating one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>
    /// The Performance Monitor window: the monitor's last reading and the census of the open
    /// windows by kind. One at a time; it opens in the main dock window when windows open
    /// docked, and is saved in layouts.
    /// </summary>
    public class PerformanceMonitorWindowV2 : Form, ISaveLayout
    {
        public const string FORM_TYPE = "PERFORMANCE_MONITOR_V2";

        /// <summary>
        /// The one open monitor, or null; cleared by the form's own FormClosed handler.
        /// </summary>
        private static PerformanceMonitorWindowV2 _open;

        private readonly Label _summary = new Label { Dock = DockStyle.Top, Height = 60, Padding = new Padding(6) };
        private readonly ListView _census = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly Action<PerformanceSample> _sampled;

        public static WindowIconCache MonitorIcon { get; } = new WindowIconCache(FORM_TYPE);

        public PerformanceMonitorWindowV2()
        {
            Text = "Performance Monitor";
            Name = "PerformanceMonitorWindowV2";
            ClientSize = new Size(420, 320);
            Font = GuiEnvironment.FontSettings ?? Font;
            _census.Columns.Add("Kind", 100);
            _census.Columns.Add("Windows and grids", 120);
            _census.Columns.Add("Rows", 80);
            Controls.Add(_census);
            // Added after the Fill list so it is docked first: WinForms docks from the end of the
            // Controls collection, so the Top label takes its strip and the list fills the rest.
            Controls.Add(_summary);
            MonitorIcon.SetIcon(this);
            _sampled = sample => Show(sample);
            PerformanceMonitorService.Sampled += _sampled;
            FormClosed += (s, e) =>
            {
                PerformanceMonitorService.Sampled -= _sampled;
                // Cleared only when this form is still the one held.
                if (_open == this)
                {
                    _open = null;
                }
            };
            // Fills the window at once from the latest reading instead of waiting up to five
            // seconds for the next.
            if (PerformanceMonitorService.Last != null)
            {
                Show(PerformanceMonitorService.Last);
            }
        }

        public bool Pinned { get; set; }

        public WindowIconCache WindowIconCache
        {
            get { return MonitorIcon; }
        }

        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, Restore);
        }

        /// <summary>Opens the monitor (docked when windows open docked), or brings it forward.</summary>
        public static void Open(string mainDockPanelName, string mainDockPanelTitle)
        {
            if (_open != null && !_open.IsDisposed)
            {
                // Takes an existing monitor out of the minimized or maximized state before
                // bringing it forward.
                _open.WindowState = FormWindowState.Normal;
                _open.BringToFront();
                return;
            }
            _open = new PerformanceMonitorWindowV2();
            if (GuiEnvironment.openInDockWindow)
            {
                LayoutManager.AddFormToDockPanelForm(_open, _open.Text, mainDockPanelName, mainDockPanelTitle);
            }
            else
            {
                GuiEnvironment.SetWindowOpeningPosition(_open, null);
                _open.Show();
            }
        }

        public void SaveLayout(XmlNode parent)
        {
            LayoutManager.SaveBase(parent, this, FORM_TYPE);
        }

        private static void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            // A restored layout reuses the open monitor, so restoring does not make a second one.
            PerformanceMonitorWindowV2 window = _open != null && !_open.IsDisposed ? _open : new PerformanceMonitorWindowV2();
            _open = window;
            LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            if (!window.Visible)
            {
                window.Show();
            }
        }

        private void Show(PerformanceSample sample)
        {
            // Guards against a reading arriving after the form is disposed.
            if (IsDisposed)
            {
                return;
            }
            _summary.Text = "Health: " + sample.Health
                + "\r\nProcessor " + sample.CpuPercent.ToString("0") + "%, memory " + sample.WorkingSetMB + " MB"
                + "\r\nUI answers in " + (sample.UiDelay.HasValue ? sample.UiDelay.Value.TotalMilliseconds.ToString("0") + " ms" : "-")
                + ", ping " + (sample.Ping.HasValue ? sample.Ping.Value.TotalMilliseconds.ToString("0") + " ms" : "-");
            _census.BeginUpdate();
            _census.Items.Clear();
            // Grouped by kind and ordered by the enum's values, Other first and Dock last; the
            // second column counts entries, so a window with three grids counts 3.
            foreach (var group in sample.Census.GroupBy(e => e.Kind).OrderBy(g => g.Key))
            {
                _census.Items.Add(new ListViewItem(new[] { group.Key.ToString(), group.Count().ToString(), group.Sum(e => e.Rows).ToString() }));
            }
            _census.EndUpdate();
        }
    }
}
