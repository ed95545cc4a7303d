/*
 * Shows one month of trading-journal days as a WinForms calendar grid, one row per week and one
 * column per weekday. Each day cell is coloured by its profit, scaled against the month's best and
 * worst days, and lists the configured field values beside an optional intraday profit chart. Data
 * comes in through AddDays, UpdateDays, IntradayProfits and TradeRecords. Every CreateCalendar
 * call disposes all child controls and rebuilds them through Cleanup and Initialize, at most once
 * per five seconds, with a timer running any rebuild that was held back. The arrow labels only
 * raise NewMonthSelected, so the handler must set CurrentMonth and supply that month's data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;

namespace EvvoTia;

public class JournalCalendar : UserControl
{
    /// <summary>
    /// Fills the control, both layout panels and every day cell that has no journal entry or a
    /// profit of exactly zero.
    /// </summary>
    private readonly Color _backgroundColor = Color.FromArgb(1, 53, 79);
    private readonly Color _defaultForeColor = Color.Gray;
    /// <summary>
    /// _toolTip holds the month-name hints on the arrow labels; _toolTipApplicator holds the
    /// day-cell and field-name hints and is emptied by Cleanup before each rebuild.
    /// </summary>
    private readonly ToolTip _toolTip = new ToolTip();
    private readonly ToolTip _toolTipApplicator = new ToolTip();
    /// <summary>
    /// Read only by ComputeExtremeDays, which runs whenever TradeRecords is assigned.
    /// </summary>
    private List<OddsMakerTradeRecord> _tradeRecords = [];
    /// <summary>
    /// Replaced as a whole by AddDays, which keeps the caller's list object, so the in-place
    /// replacements made by UpdateDays also change that list. Days are matched by their yyyy-MM-dd
    /// text, so the time part is ignored.
    /// </summary>
    private List<JournalDay> _journalDays = [];
    /// <summary>
    /// Each row gives a field's name, display_name, tooltip and format, and becomes one label/value
    /// pair in every day cell, in list order.
    /// </summary>
    private List<RowData> _fieldConfig = [];
    /// <summary>
    /// Day labels created during a rebuild, kept so Cleanup can dispose them on the next rebuild.
    /// </summary>
    private readonly List<Control> _toCleanup = [];
    private readonly double _minUpdateFrequencySeconds = 5.0;
    /// <summary>
    /// Maps each weekday to its grid column, Sunday 0 through Saturday 6, matching the header
    /// letters. It is rebuilt by every Initialize call.
    /// </summary>
    private Dictionary<DayOfWeek, int> _dayOfWeekColumn;
    /// <summary>
    /// When true, ComputeExtremeDays groups trades by exit time rather than entry time.
    /// </summary>
    private bool _useExitDate = false;
    private TableLayoutPanel _mainLayout;
    private TableLayoutPanel _calendarPanel;
    private Label _previousMonthLabel;
    private Label _nextMonthLabel;
    private Label _titleLabel;
    /// <summary>
    /// Only its year and month decide which month is drawn; it changes only through the
    /// CurrentMonth setter.
    /// </summary>
    private DateTime _currentMonth;
    /// <summary>
    /// Lower bound for backward navigation. It stays DateTime.MinValue until SetOldestDate is
    /// called, and in that case going back is always allowed.
    /// </summary>
    private DateTime _oldestDate;
    /// <summary>
    /// These six values are set by ComputeExtremeDays, and the two profit values are also set by
    /// SetProfitExtremes. The two profit values are the scale that GetDayBackColor uses, so
    /// whichever method ran last decides the colours.
    /// </summary>
    public int MostConsecutiveWinningDays { get; private set; }
    public int MostConsecutiveLosingDays { get; private set; }
    public DateTime MostProfitableDay { get; private set; }
    public DateTime LeastProfitableDay { get; private set; }
    public double MostProfitableDayProfit { get; private set; }
    public double LeastProfitableDayProfit { get; private set; }
    /// <summary>
    /// Keyed by yyyy-MM-dd date text; each list is handed to AiUtils.DrawProfitChart for that day's
    /// cell.
    /// </summary>
    private Dictionary<string, List<double>> _intradayProfits;
    // Number of updates received.
    int _updateCount;
    // The last timestamp an update was applied.  If enough time has passed we can request an update again.  This will prevent too many updates from clogging up the UI.
    DateTime? _lastUpdateApplied = null;
    // Runs a rebuild that was held back by the update throttle once the window has passed.
    private readonly System.Windows.Forms.Timer _pendingUpdateTimer = new System.Windows.Forms.Timer();

    public JournalCalendar()
    {
        // The timer is only started by CreateCalendar when a rebuild falls inside the throttle
        // window.
        _pendingUpdateTimer.Tick += PendingUpdateTimer_Tick;
    }

    private void PendingUpdateTimer_Tick(object sender, EventArgs e)
    {
        // Stopped first so that each deferral causes one rebuild; if the window has somehow not
        // yet passed, CreateCalendar starts the timer again.
        _pendingUpdateTimer.Stop();
        CreateCalendar();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The timer is not part of Controls, so the base class does not dispose it.
            _pendingUpdateTimer.Dispose();
        }
        base.Dispose(disposing);
    }

    protected override void OnCreateControl()
    {
        base.OnCreateControl();
        // Double buffering on top of the composited style below cuts flicker while the whole grid
        // is rebuilt.
        SetStyle(ControlStyles.CacheText | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            // WS_EX_COMPOSITED makes Windows paint this control and all its children together in
            // one double-buffered pass.
            cp.ExStyle = cp.ExStyle | NativeMethods.WS_EX_COMPOSITED;
            return cp;
        }
    }

    /// <summary>
    /// Prevents a visible container from updating until you do endupdate
    /// </summary>
    public void BeginUpdate()
    {
        // A zero WPARAM for WM_SETREDRAW stops the window from redrawing until EndUpdate turns
        // drawing back on.
        NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// Allows the update to complete
    /// </summary>
    public void EndUpdate()
    {
        NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
        // Turning redraw back on does not repaint by itself, so the parent and its children are
        // invalidated. This needs Parent to be set.
        Parent.Invalidate(true);
    }

    /// <summary>
    /// Raised with the month next to or before CurrentMonth; the control does not move itself.
    /// </summary>
    public event NewMonthSelectedHandler NewMonthSelected;
    
    /// <summary>
    /// Row 0 holds the back arrow, title and forward arrow; row 1 holds the day grid spanning all
    /// three columns. CreateCalendar calls this on each rebuild, after Cleanup has disposed the
    /// previous set.
    /// </summary>
    private void SetupControls()
    {
        BackColor = _backgroundColor;
        _mainLayout = new TableLayoutPanel()
        {
            BackColor = _backgroundColor,
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 3
        };

        _previousMonthLabel = new Label
        {
            Text = "<<",
            ForeColor = _defaultForeColor,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft
        };
        _previousMonthLabel.Click += _previousMonthLabel_Click;

        _nextMonthLabel = new Label
        {
            Text = ">>",
            ForeColor = _defaultForeColor,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleRight
        };
        _nextMonthLabel.Click += _nextMonthLabel_Click;

        _titleLabel = new Label
        {
            ForeColor = _defaultForeColor,
            Text = "MONTH",
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter,
        };
        // The bold font is built from the label's inherited font, so the title keeps the same
        // family and size.
        _titleLabel.Font = new Font(_titleLabel.Font, FontStyle.Bold);
        _mainLayout.Controls.Add(_previousMonthLabel, 0, 0);
        _mainLayout.Controls.Add(_titleLabel, 1, 0);
        _mainLayout.Controls.Add(_nextMonthLabel, 2, 0);
        
        _calendarPanel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill
        };
        _mainLayout.Controls.Add(_calendarPanel, 0, 1);
        _mainLayout.SetColumnSpan(_calendarPanel, 3);

        var c1 = new ColumnStyle
        {
            SizeType = SizeType.Percent,
            Width = 15
        };
        var c2 = new ColumnStyle
        {
            SizeType = SizeType.Percent,
            Width = 15
        };
        var c3 = new ColumnStyle
        {
            SizeType = SizeType.Percent,
            Width = 70
        };
        // Added in the order c1, c3, c2, so the arrow columns get 15% each and the title column in
        // the middle gets 70%.
        _mainLayout.ColumnStyles.Add(c1);
        _mainLayout.ColumnStyles.Add(c3);
        _mainLayout.ColumnStyles.Add(c2);
            
        Controls.Add(_mainLayout);
    }

    private void _nextMonthLabel_Click(object sender, EventArgs e)
    {
        // Checked again at click time because a hidden arrow still has a blank but clickable
        // label.
        if (NextMonthTradesAvailable())
        {
            NewMonthSelected?.Invoke(_currentMonth.AddMonths(1));
        }
    }

    private void _previousMonthLabel_Click(object sender, EventArgs e)
    {
        if (PreviousMonthTradesAvailable())
        {
            NewMonthSelected?.Invoke(_currentMonth.AddMonths(-1));
        }
    }

    /// <summary>
    /// Called by CreateCalendar after Cleanup on each rebuild; row 0 of the grid gets the weekday
    /// letters, and the week rows are added afterwards.
    /// </summary>
    public void Initialize()
    {
        SetupControls();
        _calendarPanel.ColumnCount = 7;
        _calendarPanel.RowCount = 1;
        _calendarPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;

        _dayOfWeekColumn = new Dictionary<DayOfWeek, int>
        {
            { DayOfWeek.Sunday, 0 },
            { DayOfWeek.Monday, 1 },
            { DayOfWeek.Tuesday, 2 },
            { DayOfWeek.Wednesday, 3 },
            { DayOfWeek.Thursday, 4 },
            { DayOfWeek.Friday, 5 },
            { DayOfWeek.Saturday, 6 },
        };

        // Letters are placed by index, so they line up with the column numbers in
        // _dayOfWeekColumn.
        var columns = new[] { "S", "M", "T", "W", "Th", "F", "S" };
        for (var i = 0; i < columns.Length; i++)
        {
            var bol = new Label
            {
                ForeColor = _defaultForeColor,
                Text = columns[i],
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            bol.Font = new Font(bol.Font, FontStyle.Bold);
            _calendarPanel.Controls.Add(bol, i, 0);
        }
    }

    public void SetOldestDate(DateTime oldestDate)
    {
        _oldestDate = oldestDate;
    }
    
    /// <summary>
    /// True only when the first day of the following month is already in the past by local clock,
    /// so a user viewing the current month cannot move forward.
    /// </summary>
    bool NextMonthTradesAvailable()
    {
        var nextMonth = _currentMonth.AddMonths(1);
        // We always want to allow to the new month.
        var nextMonthStart = new DateTime(nextMonth.Year, nextMonth.Month, 1);
        return nextMonthStart < DateTime.Now;
    }

    bool PreviousMonthTradesAvailable()
    {
        // The day part of _currentMonth is dropped, so any date inside the month gives the same
        // answer.
        var currentMonthStart = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
        // Strictly earlier: if the oldest date is exactly midnight on the first of the current
        // month, going back is refused.
        return _oldestDate < currentMonthStart;
    }


    /// <summary>
    /// An offset of -1 or 1 names the month next to CurrentMonth, such as "March 2024" with
    /// culture-dependent month names.
    /// </summary>
    string GetFormattedMonthName(int offset = 0)
    {
        var monthToDisplay = _currentMonth.AddMonths(offset);
        return monthToDisplay.ToString("MMMM") + " " + monthToDisplay.Year;
    }
    
    /// <summary>
    /// A blank Text hides an arrow while keeping its label in place, so the title does not move.
    /// </summary>
    void UpdatePreviousNextLinks()
    {
        if (PreviousMonthTradesAvailable())
        {
            _previousMonthLabel.Text = "<<";
            _toolTip.ShowAlways = true;
            _toolTip.SetToolTip(_previousMonthLabel, GetFormattedMonthName(-1));
        }
        else
        {
            _previousMonthLabel.Text = "";
        }

        if (NextMonthTradesAvailable())
        {
            _toolTip.ShowAlways = true;
            _toolTip.SetToolTip(_nextMonthLabel, GetFormattedMonthName(1));
            _nextMonthLabel.Text = ">>";
        }
        else
        {
            _nextMonthLabel.Text = "";
        }

    }

    public List<OddsMakerTradeRecord> TradeRecords
    {
        get {
            // Returns the assigned list itself, not a copy.
            return _tradeRecords;
        }
        set
        {
            _tradeRecords = value;
            // Only the summary properties are recomputed; the grid is not redrawn.
            ComputeExtremeDays();
        }
    }
    
    /// <summary>
    /// Trades are grouped into market-time-zone calendar days and each day's profits are summed,
    /// and then the best and worst days and the longest winning and losing day streaks are found.
    /// Of the values built per group, only Profit and Day are read afterwards.
    /// </summary>
    void ComputeExtremeDays()
    {
        var groups = from t in
                _tradeRecords
            group t by
                GuiEnvironment.ToMarketTimeZone(t.EntryTime).ToString("yyyy-MM-dd")
            into
                g
            select
                new
                {
                    // Day is the market-time entry of the group's first trade, so it can carry a
                    // time of day.
                    Entry_Date = g.Key,
                    Day = GuiEnvironment.ToMarketTimeZone(g.First().EntryTime),
                    Total_Trades = g.Count(),
                    Profit = g.Sum(x => x.ProfitDollars()),
                    Percent_Profitable = g.Count(x => x.ProfitDollars() > 0),
                    Avg_Profit = g.Where(x => x.ProfitDollars() > 0).Sum(x => x.ProfitDollars()),
                    Avg_Loss = Math.Abs(g.Where(x => x.ProfitDollars() < 0).Sum(x => x.ProfitDollars())),
                    Reward_to_risk = Math.Round((double)g.Count(x => x.ProfitDollars() > 0) / (double)g.Count() * 100, 1),
                    Percent_Move_Per_Trade = g.Average(x => x.ProfitPercent()),
                    Profit_Per_Trade = g.Average(x => x.ProfitDollars()),
                    Percentage_Move = g.Sum(x => x.ProfitPercent()),
                    Move_Per_Day = g.Sum(x => x.ProfitDollars())
                };
        // The exit-time grouping replaces the entry-time query before anything is enumerated, so
        // only one of the two ever runs.
        if (_useExitDate)
        {
            groups = from t in
                    _tradeRecords
                group t by
                    GuiEnvironment.ToMarketTimeZone(t.ExitTime).ToString("yyyy-MM-dd")
                into
                    g
                select
                    new
                    {
                        Entry_Date = g.Key,
                        Day = GuiEnvironment.ToMarketTimeZone(g.First().ExitTime),
                        Total_Trades = g.Count(),
                        Profit = g.Sum(x => x.ProfitDollars()),
                        Percent_Profitable = g.Count(x => x.ProfitDollars() > 0),
                        Avg_Profit = g.Where(x => x.ProfitDollars() > 0).Sum(x => x.ProfitDollars()),
                        Avg_Loss = Math.Abs(g.Where(x => x.ProfitDollars() < 0).Sum(x => x.ProfitDollars())),
                        Reward_to_risk = Math.Round((double)g.Count(x => x.ProfitDollars() > 0) / (double)g.Count() * 100, 1),
                        Percent_Move_Per_Trade = g.Average(x => x.ProfitPercent()),
                        Profit_Per_Trade = g.Average(x => x.ProfitDollars()),
                        Percentage_Move = g.Sum(x => x.ProfitPercent()),
                        Move_Per_Day = g.Sum(x => x.ProfitDollars())
                    };
        }
        
        // GroupBy keeps the order in which each date first appears in _tradeRecords, so streaks
        // follow record order and not calendar order.
        var list = groups.ToList();
        if (list.Count == 0)
        {
            // With no trades, all six summary properties keep whatever values they had before.
            return;
        }
        // Most profitable day.    
        var maxDailyProfit = list.Max(x => x.Profit);
        MostProfitableDayProfit = maxDailyProfit;
        try
        {
            // The maximum matches its own group exactly, so the 0.01 tolerance only matters for
            // ties, where the earliest group in list order wins.
            MostProfitableDay = list.First(x => Math.Abs(x.Profit - maxDailyProfit) < 0.01).Day;
        }
        catch
        {
            // ignored
        }
        // Highest loss day.
        var minDailyProfit = list.Min(x => x.Profit);
        LeastProfitableDayProfit = minDailyProfit;
        try
        {
            LeastProfitableDay = list.First(x => Math.Abs(x.Profit - minDailyProfit) < 0.01).Day;
        }
        catch
        {
            // ignored
        }
        
        // Find the longest winning and losing streaks.
        int currentWinningStreak = 0;
        // Example: daily profits +10, +5, 0, -3, +2 give a longest winning run of 2 and a longest
        // losing run of 2, because the zero day starts the losing run.
        int currentLosingStreak = 0;
        MostConsecutiveWinningDays = 0;
        MostConsecutiveLosingDays = 0;

        // A day with zero profit counts as a losing day. The maxima are reset here, so each
        // assignment of TradeRecords starts afresh.
        foreach (var day in list)
        {

            if (day.Profit > 0)
            {
                currentLosingStreak = 0;
                currentWinningStreak++;
            }
            else
            {
                currentWinningStreak = 0;
                currentLosingStreak++;
            }

            if (currentWinningStreak > MostConsecutiveWinningDays)
            {
                MostConsecutiveWinningDays = currentWinningStreak;
            }

            if (currentLosingStreak > MostConsecutiveLosingDays)
            {
                MostConsecutiveLosingDays = currentLosingStreak;
            }
        }
    }

    /// <summary>
    /// Setting this does not redraw; a rebuild through CreateCalendar, AddDays, UpdateDays or
    /// IntradayProfits must follow.
    /// </summary>
    public DateTime CurrentMonth
    {
        get
        {
            return _currentMonth;
        }
        set
        {
            _currentMonth = value;
        }
    }
    
    public Dictionary<string, List<double>> IntradayProfits
    {
        get
        {
            return _intradayProfits;
        }
        set
        {
            _intradayProfits = value;
            // Assigning null is allowed; the grid is then drawn without charts.
            CreateCalendar();
        }
    }

    internal void UpdateDays(List<JournalDay> journalDays)
    {
        // Counted but not read by the code shown here.
        _updateCount += 1;

        // A partial update is running.  We need to replace the days that are already in the calendar.
        foreach (var day in journalDays)
        {
            // Only the first entry with the same date is replaced. A day not already in the list
            // is dropped rather than added.
            var exists = _journalDays.Where(x => x.Day.ToString("yyyy-MM-dd") == day.Day.ToString("yyyy-MM-dd")).ToList();
            if (exists.Count > 0)
            {
                var originalDay = exists.First();
                var index = _journalDays.IndexOf(originalDay);
                _journalDays[index] = day;
            }
        }

        // The colour scale is recomputed from all days, so a replaced day can move the best or
        // worst value.
        SetProfitExtremes();
        CreateCalendar();
    }

    /// <summary>
    /// The field configuration must be supplied with the days because GetDayContent needs both to
    /// build each cell.
    /// </summary>
    public void AddDays(List<JournalDay> days, List<RowData> fieldConfig)
    {
        _journalDays = days;
        _fieldConfig = fieldConfig;
        SetProfitExtremes();
        CreateCalendar();
    }

    private void SetProfitExtremes()
    {
        // With no days, the previous extremes stay in place, including any set by
        // ComputeExtremeDays.
        if (_journalDays.Count <= 0)
        {
            return;
        }
        MostProfitableDayProfit = _journalDays.Max(x => x.Profit);
        LeastProfitableDayProfit = _journalDays.Min(x => x.Profit);
    }

    public void CreateCalendar()
    {
        // Redraws are throttled: if the last full rebuild finished less than
        // _minUpdateFrequencySeconds (5 s) ago, the call returns without doing anything. Anything
        // that sets data and then calls this within that window (AddDays, UpdateDays, the
        // IntradayProfits setter) has its rebuild scheduled for when the window has passed.
        if (_lastUpdateApplied.HasValue)
        {
            var deltaSeconds = (DateTime.Now - _lastUpdateApplied.Value).TotalSeconds;
            if (deltaSeconds < _minUpdateFrequencySeconds)
            {
                // The wait is what is left of the window, in milliseconds, and at least 1 because
                // a Forms timer needs a positive interval. For example, 1.2 s after the last
                // rebuild gives (5 - 1.2) * 1000 = 3800 ms. The first call always runs because
                // _lastUpdateApplied starts out null.
                _pendingUpdateTimer.Interval = Math.Max(1, (int)Math.Ceiling((_minUpdateFrequencySeconds - deltaSeconds) * 1000));
                _pendingUpdateTimer.Start();
                return;
            }
        }
        // Every child control is disposed and created again, so nothing from the previous month
        // stays in the grid.
        Cleanup();
        Initialize();

        _titleLabel.Text = _currentMonth.ToString("MMMM") + " " + _currentMonth.Year;
        UpdatePreviousNextLinks();
        
        // Despite its name, this is the grid row of the current week; it starts at 1 because row 0
        // holds the weekday letters.
        var columnIndex = 1;
        var maxDay = DateTime.MinValue;
        var firstWeek = true;
        var firstDayOfMonth = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
        var startDate = firstDayOfMonth.SundayOfWeek();
        var endDate = firstDayOfMonth.SaturdayOfLastWeek();
        
        // One cell is made for each date from startDate through endDate, including days of the
        // next and previous months that fill out the first and last weeks.
        for (var day = startDate; day <= endDate; day = day.AddDays(1))
        {
            var dayData = _journalDays.Where(x => x.Day.ToString("yyyy-MM-dd") == day.ToString("yyyy-MM-dd"));

            // maxDay is the last date of the week row being filled. The first date always passes
            // DateTime.MinValue but keeps row 1 because firstWeek is still true. Every later week
            // start moves to the next row.
            if (day > maxDay)
            {
                if (!firstWeek)
                {
                    columnIndex++;
                }

                maxDay = day.SaturdayOfWeek();
            }

            var column = _dayOfWeekColumn[day.DayOfWeek];

            var dowLabel = new DayOfWeekLabel(day)
            {
                Text = day.Day == 1 ? day.ToString("M/d") : day.Day.ToString()
            };

            _toCleanup.Add(dowLabel);

            // Only the month is compared, not the year; the grid spans a few weeks, so a matching
            // month is always the current one.
            if (day.Month == _currentMonth.Month || day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
            {
                dowLabel.ForeColor = _defaultForeColor;
            }
            
            System.Windows.Forms.DataVisualization.Charting.Chart systemChart = null;
            var key = day.ToString("yyyy-MM-dd");
            // A chart is made only for dates with intraday data, and the day cell shows it only
            // when there is also a journal entry for that date.
            if (_intradayProfits != null && _intradayProfits.ContainsKey(key))
            {
                // Initialize the chart.
                systemChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
                var chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
                chartArea1.AxisX.LabelStyle.Format = "N0";
                chartArea1.Position = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(0, 0, 100, 100);
                chartArea1.AxisY.LabelStyle.Enabled = false;
                chartArea1.Name = "ChartArea1";
                systemChart.ChartAreas.Add(chartArea1);
                systemChart.Name = "chartTotalProfit";
                var series1 = new System.Windows.Forms.DataVisualization.Charting.Series
                {
                    ChartArea = "ChartArea1",
                    ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Area,
                    Name = "Series1",
                };
                systemChart.Series.Add(series1);
                systemChart.TabIndex = 0;
                systemChart.Text = "chart1";

                // AiUtils applies the chart's look and then plots that day's list of profit
                // values.
                AiUtils.SetupProfitChart(systemChart, false);
                var profitData = _intradayProfits[key];
                AiUtils.DrawProfitChart(systemChart, profitData, 1);
            }            

            var backgroundColor = _backgroundColor;
            var foreColor = _defaultForeColor;
            Control dayContent = null;
            // dayData is a deferred query, and it is enumerated only here. If several journal days
            // share a date, the first one fills the cell.
            var data = dayData.ToList();
            if (data.Any())
            {
                var journalDay = data.First();
                dayContent = GetDayContent(journalDay.FieldData, _fieldConfig, systemChart);
                // Each day is shaded against LeastProfitableDayProfit and MostProfitableDayProfit,
                // so adding one large day lightens or darkens every other cell.
                backgroundColor = GetDayBackColor(journalDay.Profit, LeastProfitableDayProfit, MostProfitableDayProfit);
                foreColor = GetDayForeColor(backgroundColor, journalDay);
            }            

            dowLabel.MouseDoubleClick += DowLabel_MouseDoubleClick;
            dowLabel.Margin = new Padding(0);
            _toolTipApplicator.SetToolTip(dowLabel, day.ToString("M/d/yyyy") + "\nDouble click to view details");
                                
            // Row 0 sizes to the date label and row 1 takes the rest of the cell for the field
            // values and chart.
            var panel = new TableLayoutPanel
            {
                Margin = new Padding(0),
                Dock = DockStyle.Fill,
                BackColor = backgroundColor,
                ForeColor = foreColor
            };

            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            panel.Controls.Add(dowLabel, 0, 0);

            if (dayContent != null)
            {
                panel.Controls.Add(dayContent, 0, 1);
            }

            // Column is the weekday and columnIndex is the week row.
            _calendarPanel.Controls.Add(panel, column, columnIndex);

            firstWeek = false;
        }

        // One row per week plus the header row.
        _calendarPanel.RowCount = columnIndex + 1;

        for (var i = 0; i < 7; i++)
        {
            var cs = new ColumnStyle
            {
                SizeType = SizeType.Percent
            };
                
            if (i == 0 || i == 6)
            {
                // Percent styles share the space in proportion, so weekend columns get 7 parts and
                // weekdays 12 parts of the width.
                cs.Width = 7;
            }
            else
            {
                cs.Width = 12f;
            }
                
            _calendarPanel.ColumnStyles.Add(cs);
        }

        var rs = new RowStyle
        {
            Height = 7,
            SizeType = SizeType.Percent
        };

        // Cleared so the header-row style is first, and the styles added by earlier rebuilds do
        // not pile up.
        _calendarPanel.RowStyles.Clear();
        _calendarPanel.RowStyles.Add(rs);

        for (var i = 0; i < columnIndex; i++)
        {
            var rowStyle = new RowStyle
            {
                SizeType = SizeType.Percent,
                Height = (100f - rs.Height) / (_calendarPanel.RowCount - 1)
            };
            _calendarPanel.RowStyles.Add(rowStyle);
        }
        
        // Stamped after the rebuild finishes, so the five-second window counts from the end of the
        // work.
        _lastUpdateApplied = DateTime.Now;
    }

    private void DowLabel_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (sender is DayOfWeekLabel lbl)
        {
            StartJournalDay(lbl.Day);
        }
    }

    /// <summary>
    /// Each double-click opens a separate window for that date.
    /// </summary>
    private void StartJournalDay(DateTime day)
    {
        var journal = new JournalCalendarDay();
        // Shown first, so that the day's answer finds the window's handle and reaches the UI thread.
        journal.Show();
        journal.RequestData(day);
    }

    /// <summary>
    /// Builds a two-column table: on the left, an auto-sized grid with one name/value label pair
    /// per fieldConfig row; on the right, the chart when one is given.
    /// </summary>
    private Control GetDayContent(RowData fieldData, List<RowData> fieldConfig, System.Windows.Forms.DataVisualization.Charting.Chart chart)
    {
        var outerTable = new TableLayoutPanel();
        outerTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        outerTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        outerTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        
        // The labels
        var innerTable = new TableLayoutPanel()
        {
            Margin = new Padding(0),
            AutoSize = true
        };
        var t2CS1 = new ColumnStyle(SizeType.AutoSize);
        var t2CS2 = new ColumnStyle(SizeType.AutoSize);
        innerTable.ColumnStyles.Add(t2CS1);
        innerTable.ColumnStyles.Add(t2CS2);
        var counter = 0;
        foreach (var row in fieldConfig)
        {
            var displayName = row.GetAsString("display_name", "");
            var displayLabel = new Label
            {
                Text = displayName,
                AutoSize = true,
            };
            _toolTipApplicator.SetToolTip(displayLabel, row.GetAsString("tooltip", ""));

            var displayValue = new Label();

            var fieldName = row.GetAsString("name", "");
            var format = row.GetAsString("format", "");
            // A missing field reads as 0 for the numeric formats and as an empty string otherwise.
            // An unrecognised format shows the raw string value.
            var value = fieldData.GetAsDouble(fieldName, 0);
            var strValue = fieldData.GetAsString(fieldName, "");
            // Examples with value 1234.567: "0" gives 1,235, "1" gives 1,234.6 and "2" gives
            // 1,234.57, with separators that depend on the current culture.
            if (format == "0")
            {
                strValue = value.ToString("N0");
            }
            else if (format == "1")
            {
                strValue = value.ToString("N1");
            }
            else if (format == "2")
            {
                strValue = value.ToString("N2");
            }
            else if (format == "p1") {
                // The value is taken as already being a percentage: 12.34 with "p1" shows 12.3%,
                // not 1,234.0%.
                strValue = value.ToString("N1") + "%";
            }
            else if (format == "p2") {
                strValue = value.ToString("N2") + "%";
            }
            else if (format == "profit")
            {
                strValue = value.ToString("N2");
                // Only gains get a sign added, so 12.5 shows +12.50, -3 shows -3.00 and 0 shows
                // 0.00.
                if (value > 0)
                {
                    strValue = "+" + value.ToString("N2");
                }
            }

            displayValue.Text = strValue;
            displayValue.AutoSize = true;
            innerTable.Controls.Add(displayLabel, 0, counter);
            innerTable.Controls.Add(displayValue, 1, counter);
            counter++;
        }
        
        outerTable.Controls.Add(innerTable, 0, 0);
        
        if (chart != null)
        {
            chart.Dock = DockStyle.Fill;
            chart.AutoSize = true;
            outerTable.Controls.Add(chart, 1, 0);
        }

        outerTable.Dock = DockStyle.Fill;
        return outerTable;
    }
    
    /// <summary>
    /// Profit days use green and loss days red. Both are scaled against the largest absolute value
    /// of the two extremes, so a larger amount gives a smaller lightening argument. With extremes
    /// +200 and -100, the scale is 200: a profit of 50 gives val 0.25 and argument 1.5, a profit of
    /// 200 gives 0, and a loss of -50 gives val 0.75 and argument 1.5.
    /// </summary>
    Color GetDayBackColor(double dailyProfit, double minProfit, double maxProfit)
    {
        var color = _backgroundColor;
        // A day that breaks exactly even keeps the calendar background.
        if (dailyProfit == 0)
        {
            return color;
        }
    
        var winBaseColor = Color.Red;
        var buyLoss = false;
    
        double maxAbsoluteProfit = maxProfit;
        if (Math.Abs(minProfit) > maxAbsoluteProfit) {
            maxAbsoluteProfit = Math.Abs(minProfit);
        }
    
        double maxValue = 0;
        // The default range -max..0 is for losses; a positive profit switches it to 0..max below.
        double minValue = -maxAbsoluteProfit;

        if (dailyProfit > 0)
        {
            winBaseColor = Color.Green;
            buyLoss = true;
            maxValue = maxAbsoluteProfit;
            minValue = 0;
        }
    
        // val lies between 0 at the low end of the range and 1 at the high end.
        var val = (float)(dailyProfit - minValue) / (float)(maxValue - minValue);
        if (buyLoss)
        {
            color = ControlPaint.Light(winBaseColor, (1 - val) * 2);
        }
        else
        {
            color = ControlPaint.Light(winBaseColor, val * 2);
        }
        return color;
    }
    
    /// <summary>
    /// Days with no holdings and no trades keep the default grey text. Otherwise the text is black
    /// or white, whichever stands out against the cell, using the 0.299/0.587/0.114 luminance
    /// weights. For pure green (0,128,0), luminance is about 0.29, so the text is white.
    /// </summary>
    Color GetDayForeColor(Color color, JournalDay day)
    {
        if (day.Holdings == 0 && day.TradeCount == 0)
        {
            return _defaultForeColor;
        }
        var luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
        var newColor = luminance > 0.5 ? 0 : 255;
        return Color.FromArgb( newColor, newColor, newColor );
    }
    
    /// <summary>
    /// Works from the last child to the first because each removal shifts the later indexes.
    /// Children are emptied before their parent is disposed, and day labels lose their double-click
    /// handler first.
    /// </summary>
    void DeepDisposeChildControls(Control control)
    {
        if (control?.Controls == null || control.Controls.Count <= 0) return;
        for (var i = control.Controls.Count - 1; i >= 0; i--)
        {
            var childControl = control.Controls[i];

            if (childControl is DayOfWeekLabel lbl)
            {
                lbl.MouseDoubleClick -= DowLabel_MouseDoubleClick;
            }
            
            // Recursively clean up child controls
            DeepDisposeChildControls(childControl);

            // Dispose of the control and remove it

            control.Controls.Remove(childControl);
            childControl.Dispose();
        }
    }

    public void Cleanup()
    {
        // Hints go first so no tooltip keeps references to labels that are about to be disposed.
        _toolTipApplicator.RemoveAll();
        // The grid, then the outer layout, then this control: the last call also removes
        // _mainLayout itself from Controls.
        DeepDisposeChildControls(_calendarPanel);
        DeepDisposeChildControls(_mainLayout);
        DeepDisposeChildControls(this);
        // A copy is iterated because entries are removed from _toCleanup inside the loop.
        foreach (var control in _toCleanup.ToList())
        {
            control.Dispose();
            _toCleanup.Remove(control);
        }
        _titleLabel?.Dispose();
        
        if (_previousMonthLabel != null) {
            // The arrow labels have their Click handlers detached before disposal, matching how
            // DeepDisposeChildControls treats the day labels.
            _previousMonthLabel.Click -= _previousMonthLabel_Click;
            _previousMonthLabel.Dispose();
        }

        if (_nextMonthLabel != null) {
            _nextMonthLabel.Click -= _nextMonthLabel_Click;
            _nextMonthLabel.Dispose();
        }
    }
}
