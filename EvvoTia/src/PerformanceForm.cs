/*
 * A WinForms control that shows a performance summary beside three charts. It asks a shared
 * journal data source for accounts, and once they arrive it subscribes to monthly updates. Each
 * update is parsed under a lock into headings and numbered groups of fields. The GUI thread then
 * copies that state, disposes the previous labels and fonts, builds one nested table per heading
 * with name/value rows formatted by each field's format code, and refills the charts. The pinned
 * flag is saved and restored through XML and passed to a hosting FormWithSingleControl, and
 * Cleanup detaches every data subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;

namespace EvvoTia
{
    public class PerformanceForm : UserControl, ICleanup, IRobotSaveable, IFont
    {
        /// <summary>
        /// Backing value for Pinned, written by the property, by the menu click handler and
        /// indirectly by Restore.
        /// </summary>
        private bool _pinned;

        /// <summary>
        /// Whether the Pinned menu entry may be shown; the context menu reapplies it each time it
        /// opens.
        /// </summary>
        private bool _usingPinnedMenuItem;

        /// <summary>
        /// Data source obtained from the PerformanceDataManager singleton under the key "all";
        /// Cleanup sets it to null after detaching.
        /// </summary>
        private IJournalData _performanceDataMain;
        /// <summary>
        /// Multiplier on the control's font size for heading labels, defaulting to 1.0 when the
        /// update lacks the property.
        /// </summary>
        private double _headerSizeRatio;

        /// <summary>
        /// Read from each update with a default of 2.
        /// </summary>
        private int _columnCount;

        /// <summary>
        /// Uniform margin in pixels around every heading label.
        /// </summary>
        private int _headerPadding;

        /// <summary>
        /// Uniform margin in pixels around both the name and value label of each field row.
        /// </summary>
        private int _fieldPadding;

        /// <summary>
        /// The styles are set after the base call, once the control exists, so both flags are
        /// applied together.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.SetStyle(ControlStyles.CacheText | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= NativeMethods.WS_EX_COMPOSITED; // WS_EX_COMPOSITED settings reduces flickering
                return cp;
            }
        }
        /// <summary>
        /// Sending WM_SETREDRAW with 0 stops the window repainting until EndUpdate sends it with 1,
        /// so calls must be paired.
        /// </summary>
        public void BeginUpdate()
        {
            NativeMethods.SendMessage(this.Handle, NativeMethods.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Invalidating the parent and its children repaints everything changed while redraw was
        /// off; Parent must be non-null here.
        /// </summary>
        public void EndUpdate()
        {
            NativeMethods.SendMessage(this.Handle, NativeMethods.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            this.Parent.Invalidate(true);
        }

        /// <summary>
        /// Month passed to SubscribeToUpdates, fixed when the control is constructed.
        /// </summary>
        private DateTime _currentMonth = DateTime.Now;

        /// <summary>
        /// Heading texts in update order; the heading at position n (counting from 1) pairs with
        /// the field group keyed n in _fields.
        /// </summary>
        private readonly List<string> _headings = new List<string>();

        /// <summary>
        /// Field rows grouped by the heading number each field declares, kept in the order the
        /// fields appear in the update.
        /// </summary>
        private readonly Dictionary<int, List<RowData>> _fields = new Dictionary<int, List<RowData>>();

        /// <summary>
        /// Guards _headings and _fields, which are rebuilt in the update handler and copied out in
        /// UpdateGui.
        /// </summary>
        private readonly object _dataLock = new object();

        /// <summary>
        /// Fonts created by the last UpdateGui; they stay alive while its labels use them and are
        /// disposed at the start of the next rebuild.
        /// </summary>
        private readonly List<Font> _layoutFonts = new List<Font>();
        // Use this to insert fields with blank fields to create structure.
        private readonly List<string> _breakPointSpace = new List<string>()
        {
            "today_profit",
            "today_exposure",
            "today_trades",
            "buying_power_available",
            "total_gain",
            "unrealized_profit",
            "avg_hold_time"
        };
        /// <summary>
        /// InitializeComponent must run before the menu item and context menu are touched; the
        /// accounts request goes last, once the data source is stored.
        /// </summary>
        public PerformanceForm()
        {
            Text = "Performance";
            InitializeComponent();
            pinnedToolStripMenuItem.Available = false;
            selectTheFont();
            PerformanceDataManager dataManager = PerformanceDataManager.Instance();
            _performanceDataMain = dataManager.GetPerformanceData("all");
            GetJournalAccounts();
        }
        /// <summary>
        /// Removing before adding keeps a repeat call from attaching the handler twice, and
        /// attaching before RequestAccounts means the reply reaches the handler.
        /// </summary>
        private void GetJournalAccounts()
        {
            _performanceDataMain.JournalAccountsReceived -= new JournalAccountsReceivedHandler(OnJournalAccountsReceived);
            _performanceDataMain.JournalAccountsReceived += new JournalAccountsReceivedHandler(OnJournalAccountsReceived);
            _performanceDataMain.RequestAccounts();
        }

        /// <summary>
        /// When accounts arrive, the update handler is attached with the same remove-then-add guard
        /// and updates are requested for all accounts for _currentMonth.
        /// </summary>
        private void OnJournalAccountsReceived(List<string> accounts, string windowId)
        {
            _performanceDataMain.JournalUpdateReceived -= new JournalUpdateReceivedHandler(OnJournalUpdateReceived);
            _performanceDataMain.JournalUpdateReceived += new JournalUpdateReceivedHandler(OnJournalUpdateReceived);
            _performanceDataMain.SubscribeToUpdates("all", _currentMonth);
        }

        /// <summary>
        /// Rebuilds the layout state from flat properties: perfconfig_headers gives the heading
        /// count N and perfconfig_header1..N the texts; perfconfig_fields gives the field count M
        /// and each field i reads its settings from properties ending in i.
        /// </summary>
        private void OnJournalUpdateReceived(IJournalData sender, XmlNode message, int epoch, string account, string windowId, string updateType)
        {
            // Clearing and refilling both collections inside one lock means UpdateGui never copies
            // a half-built state.
            lock (_dataLock)
            {
            _headings.Clear();
            _fields.Clear();

            _headerPadding = XmlHelper.Property(message, "perfconfig_header_padding", 0);
            _headerSizeRatio = XmlHelper.Property(message, "perfconfig_header_size", 1.0);
            _fieldPadding = XmlHelper.Property(message, "perfconfig_field_padding", 0);
            _columnCount = XmlHelper.Property(message, "perfconfig_column_count", 2);
            // Headings
            {
                int headers = XmlHelper.Property(message, "perfconfig_headers", 0);
                for (int i = 1; i <= headers; i++)
                {
                    var heading = XmlHelper.Property(message, "perfconfig_header" + i, "");
                    _headings.Add(heading);
                }
            }
            // Fields
            {
                int fields = XmlHelper.Property(message, "perfconfig_fields", 0);

                for (int i = 1; i <= fields; i++)
                {
                    RowData field = new RowData();
                    // The field's name also names the property holding its value, so
                    // perfconfig_name3 = "total_gain" takes its value from the "total_gain"
                    // property.
                    var name = XmlHelper.Property(message, "perfconfig_name" + i, "");
                    field.Data.Add("name", name);
                    field.Data.Add("display_name", XmlHelper.Property(message, "perfconfig_display" + i, ""));
                    // A missing heading number defaults to 0, and UpdateGui only looks up keys
                    // from 1 upward.
                    var heading = XmlHelper.Property(message, "perfconfig_heading" + i, 0);
                    field.Data.Add("heading", heading);
                    field.Data.Add("tooltip", XmlHelper.Property(message, "perfconfig_tooltip" + i, ""));
                    field.Data.Add("format", XmlHelper.Property(message, "perfconfig_format" + i, ""));
                    field.Data.Add("color", XmlHelper.Property(message, "perfconfig_color" + i, AiUtils.FontColor));
                    field.Data.Add("value", XmlHelper.Property(message, name, ""));

                    var list = new List<RowData>();
                    // Fields sharing a heading number are appended to one list, so e.g. fields 1,
                    // 4 and 5 with heading 2 form the second table in that order.
                    if (_fields.ContainsKey(heading))
                    {
                        list = _fields[heading];
                    }
                    list.Add(field);
                    _fields[heading] = list;
                }
            }
            }


            // Control work is moved to the UI thread after the lock is released, and UpdateGui
            // takes the lock again only to copy.
            MiscHelper.BeginInvokeIfRequired(this, UpdateGui);

        }

        private void UpdateGui()
        {
            // The old controls and fonts are disposed here, and each update makes new labels and
            // fonts.
            DeepDisposeChildControls(resumeFlowLayoutPanel);
            // The fonts are disposed only after DeepDisposeChildControls has removed the labels
            // that used them.
            foreach (var oldFont in _layoutFonts)
            {
                oldFont.Dispose();
            }
            _layoutFonts.Clear();
            // label layout
            var fieldNum = 1;
            // The size is truncated to a whole point: a 9 pt font with ratio 1.5 gives 13.5, cast
            // to 13.
            var headerFont = new Font(this.Font.FontFamily, (int)(this.Font.Size * _headerSizeRatio), FontStyle.Bold);
            var fieldFont = new Font(this.Font, FontStyle.Regular);
            _layoutFonts.Add(headerFont);
            _layoutFonts.Add(fieldFont);
            List<string> headings;
            Dictionary<int, List<RowData>> fields;
            // Copying under the lock lets the slow control building run without holding it, so a
            // concurrent update cannot change the collections mid-loop.
            lock (_dataLock)
            {
                headings = _headings.ToList();
                fields = _fields.ToDictionary(kv => kv.Key, kv => kv.Value.ToList());
            }
            // fieldNum counts headings from 1, so the first heading shows the fields keyed 1, the
            // second those keyed 2, and so on.
            foreach (var heading in headings)
            {
                Label headerLabel = new Label
                {
                    Text = heading,
                    Font = headerFont,
                    ForeColor = AiUtils.FontColor,
                    AutoSize = true,
                    Margin = new Padding(_headerPadding)
                };
                TableLayoutPanel headerLayout = new TableLayoutPanel
                {
                    AutoSize = true
                };
                headerLayout.Controls.Add(headerLabel);
                resumeFlowLayoutPanel.Controls.Add(headerLayout);

                // A heading with no matching field group gets only its label.
                if (fields.TryGetValue(fieldNum, out List<RowData> _fieldsItem))
                {
                    TableLayoutPanel fieldLayout = new TableLayoutPanel
                    {
                        AutoSize = true,
                    };
                    // Row index in the field table; spacer rows advance it too, so later fields
                    // move down.
                    var i = 0;
                    foreach (RowData item in _fieldsItem.ToList())
                    {

                        Label fieldLabel = new Label
                        {
                            Text = item.GetAsString("display_name", ""),
                            Font = fieldFont,
                            ForeColor = AiUtils.FontColor,
                            AutoSize = true,
                            Margin = new Padding(_fieldPadding),
                        };

                        fieldLayout.Controls.Add(fieldLabel, 0, i);

                        // The value is read both as a number and as raw text; the raw text is
                        // shown when the format matches none of the codes below.
                        var fieldValue = item.GetAsDouble("value", 0);
                        var fieldValueColor = item.GetAsColor("color", AiUtils.FontColor);
                        var fieldValueText = item.GetAsString("value", "");
                        var fieldFormat = item.GetAsString("format", "");

                        // Codes map to numeric formats in the current culture: value 1234.5 shows
                        // as "1,235" for "0", "1,234.50%" for "p2", "$1,234.50" for "dollar" and
                        // "+1,234.50" for "profit" in en-US.
                        if (fieldFormat == "0")
                        {
                            fieldValueText = fieldValue.ToString("N0");
                        }
                        else if (fieldFormat == "1")
                        {
                            fieldValueText = fieldValue.ToString("N1");
                        }
                        else if (fieldFormat == "2")
                        {
                            fieldValueText = fieldValue.ToString("N2");
                        }
                        else if (fieldFormat == "p1")
                        {
                            fieldValueText = fieldValue.ToString("N1") + "%";

                        }
                        else if (fieldFormat == "p2")
                        {
                            fieldValueText = fieldValue.ToString("N2") + "%";

                        }
                        else if (fieldFormat == "dollar" || fieldFormat == "dollar2")
                        {
                            fieldValueText = "$" + fieldValue.ToString("N2");
                        }
                        else if (fieldFormat == "dollar0")
                        {
                            fieldValueText = "$" + fieldValue.ToString("N0");
                        }
                        else if (fieldFormat == "profit" || fieldFormat == "profit0")
                        {
                            string number_format = "N2";
                            if (fieldFormat == "profit0")
                            {
                                number_format = "N0";
                            }
                            fieldValueText = fieldValue.ToString(number_format);
                            // Only values above zero get a "+" sign; negatives keep their "-" and
                            // zero gets no sign, e.g. -3 with "profit0" shows "-3".
                            if (fieldValue > 0)
                            {
                                fieldValueText = "+" + fieldValue.ToString(number_format);
                            }
                        }

                        // The value goes in column 1, right-aligned, and Fill docking lets it span
                        // the column width beside the name in column 0.
                        Label valueLabel = new Label
                        {
                            Text = fieldValueText,
                            AutoSize = true,
                            ForeColor = fieldValueColor,
                            TextAlign = ContentAlignment.MiddleRight,
                            Dock = DockStyle.Fill,
                            Margin = new Padding(_fieldPadding)
                        };
                        fieldLayout.Controls.Add(valueLabel, 1, i);
                        i++;

                        // add blank row if name is in list
                        var name = item.GetAsString("name", "");
                        // Names in _breakPointSpace get a blank label in the next row to separate
                        // groups.
                        if (_breakPointSpace.Contains(name))
                        {
                            Label newLine = new Label
                            {
                                Text = " "
                            };
                            fieldLayout.Controls.Add(newLine, 0, i);
                            i++;
                        }
                    }
                    fieldLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                    // The field table is nested inside the heading's table, below the heading
                    // label.
                    headerLayout.Controls.Add(fieldLayout);

                }

                fieldNum++;
            }
            mainSplitContainer.Panel1.Controls.Add(resumeFlowLayoutPanel);

            // The charts are refreshed on every update, after the field tables are rebuilt.
            PopulateCharts();
        }

        /// <summary>
        /// Takes the shared font setting; UpdateGui derives its heading and field fonts from
        /// this.Font, so a change shows on the next rebuild.
        /// </summary>
        public void selectTheFont()
        {
            this.Font = GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = this.Font;
        }

        public sealed override string Text
        {
            // APIs need to see the EXACT name of the data type to detect features correctly.
            // So use the "sealed override" keywords to remove the virtual.
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Setting true also checks the menu item; setting false leaves its check state as it was.
        /// </summary>
        public bool Pinned
        {
            get
            {
                return _pinned;
            }
            set
            {
                _pinned = value;
                if (_pinned)
                {
                    pinnedToolStripMenuItem.Checked = true;
                }
            }
        }
        /// <summary>
        /// Because the item toggles itself on click, Checked already holds the new state when this
        /// runs.
        /// </summary>
        private void ToolStripMenuItemPinned_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
            if (this.Parent is FormWithSingleControl)
            {
                ((FormWithSingleControl)this.Parent).Pinned = _pinned;
            }
        }

        /// <summary>
        /// Removes and disposes descendants depth-first, walking backwards because Remove shifts
        /// later indices; the control passed in is not disposed.
        /// </summary>
        private void DeepDisposeChildControls(Control control)
        {
            if (control?.Controls == null || control.Controls.Count <= 0)
            {
                return;
            }

            for (var i = control.Controls.Count - 1; 0 <= i; --i)
            {
                var itemControl = control.Controls[i];

                DeepDisposeChildControls(itemControl);

                control.Controls.Remove(itemControl);
                itemControl.Dispose();
            }
        }

        /// <summary>
        /// Tears down generated labels, detaches both handlers and unsubscribes before nulling the
        /// data source, so no further update reaches UpdateGui; a second call skips the data-source
        /// steps through the null checks.
        /// </summary>
        public void Cleanup()
        {
            DeepDisposeChildControls(this.resumeFlowLayoutPanel);
            if (this._performanceDataMain != null)
            {
                _performanceDataMain.JournalAccountsReceived -= new JournalAccountsReceivedHandler(OnJournalAccountsReceived);
                _performanceDataMain.JournalUpdateReceived -= new JournalUpdateReceivedHandler(OnJournalUpdateReceived);
            }
            _performanceDataMain?.UnsubscribeToUpdates();
            resumeFlowLayoutPanel?.Dispose();
            this._performanceDataMain = null;
        }

        /// <summary>
        /// Setting this changes Visible at once, while the Opening handler applies the same value
        /// to Available whenever the menu opens.
        /// </summary>
        public bool UsingPinnedMenuItem
        {
            get
            {
                return _usingPinnedMenuItem;
            }
            set
            {
                _usingPinnedMenuItem = value;
                pinnedToolStripMenuItem.Visible = _usingPinnedMenuItem;
            }
        }

        /// <summary>
        /// Reads the PINNED property, defaulting to false, through the Pinned setter so the menu
        /// item is checked when true.
        /// </summary>
        public void Restore(XmlNode source)
        {
            Pinned = XmlHelper.Property(source, "PINNED", false);
        }

        /// <summary>
        /// Writes the same PINNED property that Restore reads.
        /// </summary>
        public void Save(XmlNode destination)
        {
            XmlHelper.SetProperty(destination, "PINNED", Pinned);
        }

        /// <summary>
        /// Reapplied at each opening because the constructor starts the item unavailable.
        /// </summary>
        private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            pinnedToolStripMenuItem.Available = _usingPinnedMenuItem;
        }

        private void PerformanceForm_Load(object sender, EventArgs e)
        {
            // Puts the splitter so the chart panel is the chart width plus 32 pixels: a 484-wide
            // control with a 319-wide chart gives 133.
            mainSplitContainer.SplitterDistance = this.Width - chart1.Width - 32; // This is all the way right for the chart.
        }
        /// <summary>
        /// Refills the charts from values defined in this method; the series names must match those
        /// given in InitializeComponent or the lookups fail.
        /// </summary>
        private void PopulateCharts()
        {
            // reset chart
            chart1.Series["_performanceDayWeek"].Points.Clear();
            chart2.Series["_tradeDistributionDayWeek"].Points.Clear();
            chart3.Series["_tradeDistributionTimeOfDay"].Points.Clear();



            var whatever = new Dictionary<string, int>
            {
                { "Fri", -1500 },
                { "Thu", 400 },
                { "Wednesday", 450 },
                { "Tue", -1500 },
                { "Mon", 2000 }
            };

            var fd = new Dictionary<string, int>
            {
                {"Fri", 400 },
                {"Thu", 310 },
                {"Wednesday", 300 },
                {"Tue", 150 },
                {"Mon", 200 }
            };

            var time = new int[] { 500, 400, 450, 500, 200 };

            foreach (var dataPoint in whatever.Select(x =>
            {
                var point = new DataPoint();
                // Values above zero draw blue and the rest red, so -1500 is red and 400 is blue.
                point.Color = (x.Value > 0) ? Color.Blue : Color.Red;
                point.AxisLabel = x.Key;
                point.YValues = new[] { (double)x.Value };
                return point;
            }))
            {
                chart1.Series["_performanceDayWeek"].Points.Add(dataPoint);
            }

            foreach (var item in fd)
            {
                var dataPointCollection = chart2.Series["_tradeDistributionDayWeek"].Points;
                dataPointCollection.Add(new DataPoint() { Color = Color.LightGray, AxisLabel = item.Key, YValues = new[] { (double)item.Value } });
            }

            chart3.Series["_tradeDistributionTimeOfDay"].Color = Color.LightGray;
            // DataBindY uses the array positions as x values, giving five points at indexes 0 to
            // 4.
            chart3.Series["_tradeDistributionTimeOfDay"].Points.DataBindY(time);

        }

        /// <summary>
        /// Holds the context menu, so Dispose releases it with the other components.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem pinnedToolStripMenuItem;
        private FlowLayoutPanel resumeFlowLayoutPanel;
        private FlowLayoutPanel chartFlowLayoutPanel;
        private Chart chart1;
        private Chart chart2;
        private Chart chart3;
        private SplitContainer mainSplitContainer;

        /// <summary>
        /// Disposes the component container when disposing is true, then lets the base class
        /// dispose the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the split layout: field tables in Panel1 and the three stacked charts in Panel2,
        /// which stays fixed in size while Panel1 absorbs resizing; the initial chart points are
        /// replaced by PopulateCharts after the first update.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ChartArea chartArea1 = new ChartArea();
            Series series1 = new Series();
            DataPoint dataPoint1 = new DataPoint(0D, -1000D);
            DataPoint dataPoint2 = new DataPoint(0D, 100D);
            DataPoint dataPoint3 = new DataPoint(0D, 400D);
            DataPoint dataPoint4 = new DataPoint(0D, -450D);
            DataPoint dataPoint5 = new DataPoint(0D, 2000D);
            Title title1 = new Title();
            ChartArea chartArea2 = new ChartArea();
            Series series2 = new Series();
            DataPoint dataPoint6 = new DataPoint(0D, 300D);
            DataPoint dataPoint7 = new DataPoint(0D, 310D);
            DataPoint dataPoint8 = new DataPoint(0D, 330D);
            DataPoint dataPoint9 = new DataPoint(0D, 315D);
            DataPoint dataPoint10 = new DataPoint(0D, 340D);
            Title title2 = new Title();
            ChartArea chartArea3 = new ChartArea();
            Series series3 = new Series();
            DataPoint dataPoint11 = new DataPoint(0D, 100D);
            DataPoint dataPoint12 = new DataPoint(0D, 90D);
            DataPoint dataPoint13 = new DataPoint(0D, 95D);
            DataPoint dataPoint14 = new DataPoint(0D, 85D);
            DataPoint dataPoint15 = new DataPoint(0D, 75D);
            DataPoint dataPoint16 = new DataPoint(0D, 80D);
            DataPoint dataPoint17 = new DataPoint(0D, 68D);
            Title title3 = new Title();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.pinnedToolStripMenuItem = new ToolStripMenuItem();
            this.resumeFlowLayoutPanel = new FlowLayoutPanel();
            this.chartFlowLayoutPanel = new FlowLayoutPanel();
            this.chart1 = new Chart();
            this.chart2 = new Chart();
            this.chart3 = new Chart();
            this.mainSplitContainer = new SplitContainer();
            this.contextMenuStrip1.SuspendLayout();
            this.chartFlowLayoutPanel.SuspendLayout();
            ((ISupportInitialize)(this.chart1)).BeginInit();
            ((ISupportInitialize)(this.chart2)).BeginInit();
            ((ISupportInitialize)(this.chart3)).BeginInit();
            ((ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.pinnedToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(124, 28);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.ContextMenuStrip1_Opening);
            // 
            // pinnedToolStripMenuItem
            // 
            this.pinnedToolStripMenuItem.CheckOnClick = true;
            this.pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            this.pinnedToolStripMenuItem.Size = new Size(123, 24);
            this.pinnedToolStripMenuItem.Text = "Pinned";
            this.pinnedToolStripMenuItem.Click += new EventHandler(this.ToolStripMenuItemPinned_Click);
            // 
            // resumeFlowLayoutPanel
            // 
            this.resumeFlowLayoutPanel.AutoScroll = true;
            this.resumeFlowLayoutPanel.Dock = DockStyle.Fill;
            this.resumeFlowLayoutPanel.Location = new Point(0, 0);
            this.resumeFlowLayoutPanel.Name = "resumeFlowLayoutPanel";
            this.resumeFlowLayoutPanel.Size = new Size(150, 471);
            this.resumeFlowLayoutPanel.TabIndex = 0;
            // 
            // chartFlowLayoutPanel
            // 
            this.chartFlowLayoutPanel.AutoScroll = true;
            this.chartFlowLayoutPanel.Controls.Add(this.chart1);
            this.chartFlowLayoutPanel.Controls.Add(this.chart2);
            this.chartFlowLayoutPanel.Controls.Add(this.chart3);
            this.chartFlowLayoutPanel.Dock = DockStyle.Fill;
            this.chartFlowLayoutPanel.Location = new Point(0, 0);
            this.chartFlowLayoutPanel.Name = "chartFlowLayoutPanel";
            this.chartFlowLayoutPanel.Size = new Size(330, 471);
            this.chartFlowLayoutPanel.TabIndex = 0;
            // 
            // chart1
            // 
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            this.chart1.Location = new Point(3, 3);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = SeriesChartType.Bar;
            series1.Name = "_performanceDayWeek";
            dataPoint1.Color = Color.Red;
            dataPoint2.Color = Color.Blue;
            dataPoint3.Color = Color.Blue;
            dataPoint4.Color = Color.Red;
            dataPoint5.Color = Color.Blue;
            series1.Points.Add(dataPoint1);
            series1.Points.Add(dataPoint2);
            series1.Points.Add(dataPoint3);
            series1.Points.Add(dataPoint4);
            series1.Points.Add(dataPoint5);
            series1.XValueType = ChartValueType.String;
            this.chart1.Series.Add(series1);
            this.chart1.Size = new Size(319, 300);
            this.chart1.TabIndex = 0;
            this.chart1.Text = "chart1";
            title1.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
            title1.Name = "Title1";
            title1.Text = "Performance by Day of Week";
            this.chart1.Titles.Add(title1);
            // 
            // chart2
            // 
            chartArea2.AxisX.MajorGrid.Enabled = false;
            chartArea2.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea2.Name = "ChartArea1";
            this.chart2.ChartAreas.Add(chartArea2);
            this.chart2.Location = new Point(3, 309);
            this.chart2.Name = "chart2";
            series2.ChartArea = "ChartArea1";
            series2.ChartType = SeriesChartType.Bar;
            series2.Name = "_tradeDistributionDayWeek";
            dataPoint6.Color = Color.LightGray;
            dataPoint7.Color = Color.LightGray;
            dataPoint8.Color = Color.LightGray;
            dataPoint9.Color = Color.LightGray;
            dataPoint10.Color = Color.LightGray;
            series2.Points.Add(dataPoint6);
            series2.Points.Add(dataPoint7);
            series2.Points.Add(dataPoint8);
            series2.Points.Add(dataPoint9);
            series2.Points.Add(dataPoint10);
            this.chart2.Series.Add(series2);
            this.chart2.Size = new Size(319, 300);
            this.chart2.TabIndex = 1;
            this.chart2.Text = "chart2";
            title2.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
            title2.Name = "Title1";
            title2.Text = "Trade Distribution by Day of Week";
            this.chart2.Titles.Add(title2);
            // 
            // chart3
            // 
            chartArea3.AxisX.MajorGrid.Enabled = false;
            chartArea3.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea3.Name = "ChartArea1";
            this.chart3.ChartAreas.Add(chartArea3);
            this.chart3.Location = new Point(3, 615);
            this.chart3.Name = "chart3";
            series3.ChartArea = "ChartArea1";
            series3.Name = "_tradeDistributionTimeOfDay";
            dataPoint11.Color = Color.LightGray;
            dataPoint12.Color = Color.LightGray;
            dataPoint13.Color = Color.LightGray;
            dataPoint14.Color = Color.LightGray;
            dataPoint15.Color = Color.LightGray;
            dataPoint16.Color = Color.LightGray;
            dataPoint17.Color = Color.LightGray;
            series3.Points.Add(dataPoint11);
            series3.Points.Add(dataPoint12);
            series3.Points.Add(dataPoint13);
            series3.Points.Add(dataPoint14);
            series3.Points.Add(dataPoint15);
            series3.Points.Add(dataPoint16);
            series3.Points.Add(dataPoint17);
            this.chart3.Series.Add(series3);
            this.chart3.Size = new Size(319, 300);
            this.chart3.TabIndex = 2;
            this.chart3.Text = "chart3";
            title3.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
            title3.Name = "Title1";
            title3.Text = "Trade Distribution by Time of Day";
            this.chart3.Titles.Add(title3);
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.Dock = DockStyle.Fill;
            this.mainSplitContainer.FixedPanel = FixedPanel.Panel2;
            this.mainSplitContainer.IsSplitterFixed = true;
            this.mainSplitContainer.Location = new Point(0, 0);
            this.mainSplitContainer.Name = "mainSplitContainer";
            this.mainSplitContainer.Panel1.Controls.Add(this.resumeFlowLayoutPanel);
            this.mainSplitContainer.Panel2.Controls.Add(this.chartFlowLayoutPanel);
            this.mainSplitContainer.Size = new Size(484, 471);
            this.mainSplitContainer.SplitterDistance = 150;
            this.mainSplitContainer.TabIndex = 1;
            // 
            // PerformanceForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(1, 53, 79);
            this.Controls.Add(this.mainSplitContainer);
            this.Margin = new Padding(0);
            this.Name = "PerformanceForm";
            this.Size = new Size(484, 471);
            this.Load += new EventHandler(this.PerformanceForm_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.chartFlowLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.chart1)).EndInit();
            ((ISupportInitialize)(this.chart2)).EndInit();
            ((ISupportInitialize)(this.chart3)).EndInit();
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
