/*
 * Shows a monthly trading-journal calendar built from server messages. The constructor applies the
 * font, gets the shared "all" journal data source and requests accounts; when the accounts arrive,
 * it subscribes to updates for the current month. A "monthly_stats" message rebuilds the child
 * JournalCalendar from scratch, while "update" and "intraday" messages patch the existing calendar
 * and are ignored until one has been built. Messages are parsed on the thread that raised the
 * event, and only the control changes are marshalled to the UI thread. Choosing another month in
 * the calendar moves the subscription to that month, Cleanup detaches everything, and the pinned
 * flag round-trips through XML under "PINNED".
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
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public class Calendar : UserControl, CyleNia.TIProGUI.ICleanup, IRobotSaveable, IFont
    {
        /// <summary>
        /// Pinned state saved and restored as "PINNED"; a menu click copies it to a hosting
        /// FormWithSingleControl.
        /// </summary>
        private bool _pinned;
        /// <summary>
        /// Decides whether the Pinned menu item is offered; it is applied to Visible when set and
        /// to Available each time the context menu opens.
        /// </summary>
        private bool _usingPinnedMenuItem;
        private IJournalData _journalDataMain;
        /// <summary>
        /// Month passed to every SubscribeToUpdates call; it starts at construction time and is
        /// replaced whenever the calendar reports a new month.
        /// </summary>
        private DateTime _currentMonth = DateTime.Now;
        /// <summary>
        /// Rebuilt on each monthly_stats message; while it is still null, update and intraday
        /// messages are skipped.
        /// </summary>
        private JournalCalendar _journalCalendar;

        public Calendar()
        {
            Text = "Calendar";
            InitializeComponent();

            // Kept hidden until the menu opens, when contextMenuStrip1_Opening sets it from
            // _usingPinnedMenuItem.
            pinnedToolStripMenuItem.Available = false;
            selectTheFont();
            JournalDataManager journalDataManager = JournalDataManager.Instance();
            _journalDataMain = journalDataManager.GetJournalData( "all" );
            // Must follow the assignment above, since it hooks events on _journalDataMain; the
            // update subscription itself waits for the accounts reply.
            GetJournalAccounts();
        }

        // Double -wrapper to ignore designer warning: 
        // designer requires settable property
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        private void GetJournalAccounts()
        {
            // Removing before adding keeps a single handler attached if this is ever called again;
            // removing a handler that was never added does nothing.
            _journalDataMain.JournalAccountsReceived -= _journalDataMain_JournalAccountsReceived;
            _journalDataMain.JournalAccountsReceived += _journalDataMain_JournalAccountsReceived;
            _journalDataMain.RequestAccounts();
        }

        /// <summary>
        /// The account list and window id are not used; the reply only triggers subscribing to
        /// every account for _currentMonth, again with remove-then-add so the handler is attached
        /// once.
        /// </summary>
        private void _journalDataMain_JournalAccountsReceived(List<string> accounts, string windowId)
        {
            _journalDataMain.JournalUpdateReceived -= _journalDataMain_JournalUpdateReceived;
            _journalDataMain.JournalUpdateReceived += _journalDataMain_JournalUpdateReceived;
            _journalDataMain.SubscribeToUpdates( "all", _currentMonth );
        }

        /// <summary>
        /// Every failure, including bad dates in the payload, ends in the catch below, so a
        /// malformed message changes nothing on screen.
        /// </summary>
        private void _journalDataMain_JournalUpdateReceived(IJournalData sender, XmlNode message, int epoch, string account, string windowId, string updateType)
        {
            try
            {
                if (updateType.Equals("monthly_stats"))
                {
                    // Get payload
                    int first_trade_epoch = XmlHelper.Property(message, "first_date", 0);
                    // If this_month or this_year is missing, the default of 0 makes the DateTime
                    // constructor throw, and the whole message is dropped by the catch.
                    int selected_month = XmlHelper.Property(message, "this_month", 0);
                    int selected_year = XmlHelper.Property(message, "this_year", 0);

                    DateTime selectedMonthDateTime = new DateTime(selected_year, selected_month, 1);
                    DateTime? firstTradeDateTime = ServerFormats.FromTimeT( first_trade_epoch );

                    // Field config is parsed first because GetJournalDays reads one extra value
                    // per configured field name.
                    List<RowData> dayFields = GetDayFields( message );
                    List<JournalDay> journalDays = GetJournalDays(message, dayFields);

                    // add days to the calendar
                    MiscHelper.BeginInvokeIfRequired(this, () => 
                    {
                        BuildCalendar( selectedMonthDateTime, journalDays, firstTradeDateTime, dayFields );
                    });
                    
                }
                else if (_journalCalendar != null) // requires a loaded calendar
                {
                    if (updateType.Equals("update")) 
                    {
                        // get day fields, in case there are new aggregated columns being added
                        List<RowData> dayFields = GetDayFields(message);
                        List<JournalDay> journalDays = GetJournalDays(message, dayFields);
                        MiscHelper.BeginInvokeIfRequired(this, () =>
                        {
                            _journalCalendar.UpdateDays(journalDays);
                        });
                    }
                    else if (updateType.Equals("intraday"))
                    {
                        // Keys are "yyyy-MM-dd" strings, and the calendar's whole intraday map is
                        // replaced rather than merged.
                        Dictionary<string, List<double>> intradayProfits = GetIntradayUpdate(message);
                        MiscHelper.BeginInvokeIfRequired(this, () =>
                        {
                            _journalCalendar.IntradayProfits = intradayProfits;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                string strace = ex.StackTrace;
            }

                

        }
        /// <summary>
        /// Reads entries numbered 1 to "count", each with a "dateN" epoch and a comma-separated
        /// "profitsN" list. Entries with a non-positive epoch, a null conversion or empty profits
        /// are skipped, and values that don't parse are dropped one by one. For example, profits1 =
        /// "1.5,x,2" yields [1.5, 2]. Two entries on the same date keep the later list.
        /// </summary>
        private Dictionary<string, List<double>> GetIntradayUpdate(XmlNode message)
        {
            int count = XmlHelper.Property(message, "count", 0);
            Dictionary<string, List<double>> intradayProfits = new Dictionary<string, List<double>>();
            for (int i = 1; i <= count; i++)
            {
                long epoch = XmlHelper.Property(message, "date" + i.ToString(), 0);
                DateTime? dateTime = null;
                if (epoch > 0L)
                {
                    dateTime = ServerFormats.FromTimeT(epoch);
                }
                if (dateTime.HasValue)
                {
                    string profits = XmlHelper.Property(message, "profits" + i.ToString(), "");
                    if (profits != "")
                    {
                        var profitSeries = new List<double>();
                        foreach (var val in profits.Split(',').ToList())
                        {
                            double d;
                            if (ServerFormats.TryParse(val, out d))
                            {
                                profitSeries.Add(d);
                            }
                        }
                        intradayProfits[dateTime.Value.ToString("yyyy-MM-dd")] = profitSeries;
                    }
                }
            }
            return intradayProfits;
        }
        /// <summary>
        /// Builds one RowData per index 1 to "dayconfig_count", holding name, display_name, tooltip
        /// and format, with "" for any missing attribute; the server's order is kept, and a count
        /// of 0 gives an empty list.
        /// </summary>
        private List<RowData> GetDayFields( XmlNode message )
        {
            int dayConfigCount = XmlHelper.Property(message, "dayconfig_count", 0);
            List<RowData> fieldConfig = new List<RowData>();
            for (int i = 1; i <= dayConfigCount; i++)
            {
                RowData currField = new RowData();
                // setup default fields
                currField.Data.Add("name", XmlHelper.Property(message, "dayconfig_name" + i.ToString(), ""));
                currField.Data.Add("display_name", XmlHelper.Property(message, "dayconfig_display" + i.ToString(), ""));
                currField.Data.Add("tooltip", XmlHelper.Property(message, "dayconfig_tooltip" + i.ToString(), ""));
                currField.Data.Add("format", XmlHelper.Property(message, "dayconfig_format" + i.ToString(), ""));

                fieldConfig.Add(currField);
            }

            return fieldConfig;
        }

        /// <summary>
        /// Reads day entries 1 to "count" and skips any entry whose year, month or day is missing
        /// or 0. With count = 3 and no "day2", two days come back. An impossible date such as month
        /// 13 throws out to the caller's catch, which drops the whole message.
        /// </summary>
        private List<JournalDay> GetJournalDays( XmlNode message, List<RowData> dayFields)
        {
            int count = XmlHelper.Property(message, "count", 0);
            List<JournalDay> days = new List<JournalDay>();
            for (int i = 1; i <= count; i++)
            {
                int year = XmlHelper.Property(message, "year" + i.ToString(), 0);
                int month = XmlHelper.Property(message, "month" + i.ToString(), 0);
                int day = XmlHelper.Property(message, "day" + i.ToString(), 0);

                if (year > 0 && month > 0 && day > 0)
                {
                    double profit = XmlHelper.Property(message, "profit" + i.ToString(), 0.0);
                    double totalProfit = XmlHelper.Property(message, "total_profit" + i.ToString(), 0.0);
                    double avgProfit = XmlHelper.Property(message, "avg_profit" + i.ToString(), 0.0);
                    int executions = XmlHelper.Property(message, "executions" + i.ToString(), 0);
                    // Server names are mapped onto JournalDay fields: holdings to Holdings,
                    // SPY_percent_change to MarketChange and roi to PortfolioGain.
                    int cap_count = XmlHelper.Property(message, "holdings" + i.ToString(), 0);
                    double market_change = XmlHelper.Property(message, "SPY_percent_change" + i.ToString(), 0.0);
                    double roi = XmlHelper.Property(message, "roi" + i.ToString(), 0.0);

                    JournalDay currDay = new JournalDay {
                        Day = new DateTime(year, month, day),
                        MarketChange = market_change,
                        PortfolioGain = roi,
                        Profit = profit,
                        TotalProfit = totalProfit,
                        AvgGainDollars = avgProfit,
                        TradeCount = executions,
                        Holdings = cap_count,
                        FieldData = new RowData()
                    };
                    
                    // Each configured field is read from an attribute formed by the field name
                    // plus the entry index, so field "fees" on entry 2 reads "fees2"; a missing
                    // one is stored as "".
                    foreach (RowData configField in dayFields)
                    {
                        string fieldName = configField.GetAsString("name", "");
                        
                        string fieldData = XmlHelper.Property(message, fieldName + i.ToString(), "");

                        currDay.FieldData.Data.Add(fieldName, fieldData);
                    }

                    days.Add(currDay);
                }
            }
            return days;
        }

        /// <summary>
        /// Replaces the child calendar rather than updating it. The old one is unhooked, removed,
        /// cleaned up and disposed, and only then is the new one built. The oldest date and the
        /// days are loaded before the month handler is attached and the control is shown.
        /// </summary>
        private void BuildCalendar( DateTime selectedMonth, List<JournalDay> journalDays, DateTime? firstDate, List<RowData> fieldConfig )
        {
            MiscHelper.BeginInvokeIfRequired(this, () =>
            {
                // clear all controls - to reload newest days
                try
                {
                    if (_journalCalendar != null)
                    {

                        // Detached first so the discarded calendar can no longer move the
                        // subscription.
                        _journalCalendar.NewMonthSelected -= _journalCalendar_NewMonthSelected;
                        if (Controls.Contains(_journalCalendar)) Controls.Remove(_journalCalendar);
                        _journalCalendar.Cleanup();
                        _journalCalendar.Dispose();
                    }

                    // Docked to fill, so the calendar takes up the whole control.
                    _journalCalendar = new JournalCalendar { CurrentMonth = selectedMonth, Dock = DockStyle.Fill };
                    if (firstDate.HasValue)
                        _journalCalendar.SetOldestDate(firstDate.Value);
                    _journalCalendar.AddDays(journalDays, fieldConfig);

                    _journalCalendar.NewMonthSelected += _journalCalendar_NewMonthSelected;
                    Controls.Add(_journalCalendar);
                }
                catch (Exception ex)
                {
                    string trace = ex.StackTrace;
                }

            });
        }
        
        /// <summary>
        /// Moves the subscription to the chosen month by dropping the current one and subscribing
        /// again; a monthly_stats message for that month then rebuilds the calendar through
        /// BuildCalendar.
        /// </summary>
        private void _journalCalendar_NewMonthSelected(DateTime selectedMonth)
        {
            _currentMonth = selectedMonth;


            _journalDataMain.UnsubscribeToUpdates();
            _journalDataMain.SubscribeToUpdates("all", _currentMonth);
        }

        /// <summary>
        /// Detaches from the data source and stops updates, then tears down the calendar in the
        /// same order as BuildCalendar. Clearing _journalDataMain makes a second call skip the data
        /// part, and the IsDisposed check skips a calendar that is already gone.
        /// </summary>
        public void Cleanup()
        {
            if (_journalDataMain != null)
            {
                _journalDataMain.JournalAccountsReceived -= _journalDataMain_JournalAccountsReceived;
                _journalDataMain.JournalUpdateReceived -= _journalDataMain_JournalUpdateReceived;
                _journalDataMain.UnsubscribeToUpdates();
            }

            if (_journalCalendar != null && !_journalCalendar.IsDisposed)
            {
                _journalCalendar.NewMonthSelected -= _journalCalendar_NewMonthSelected;

                if (Controls.Contains(_journalCalendar)) Controls.Remove(_journalCalendar);

                _journalCalendar.Cleanup();
                _journalCalendar.Dispose();
            }
            _journalDataMain = null;
        }
   

        /// <summary>
        /// This window may be inside some sort of tabbed pane.  In
        /// that case, we need to set the Pinned property when the
        /// state of this tab changes.
        /// </summary>
        public bool UsingPinnedMenuItem {
            get {
                return _usingPinnedMenuItem; 
            }
            // Visibility is applied immediately as well as on every menu opening.
            set {
                _usingPinnedMenuItem = value;
                pinnedToolStripMenuItem.Visible = _usingPinnedMenuItem;
            }
        }

        public void Restore(XmlNode source) {
            // A missing PINNED property restores as false.
            Pinned = XmlHelper.Property(source, "PINNED", false);
        }

        public void Save(XmlNode destination) {
            XmlHelper.SetProperty(destination, "PINNED", Pinned);
        }

        public bool Pinned {
            set {
                _pinned = value;
                if (_pinned) {
                    pinnedToolStripMenuItem.Checked = true;
                }
            }
            get {
                return _pinned;
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked by the time Click fires, so this reads the new
        /// state; it is passed on only when the direct parent is a FormWithSingleControl.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e) {
            _pinned = pinnedToolStripMenuItem.Checked;
            FormWithSingleControl formWithSingleControl = Parent as FormWithSingleControl;
            if (null != formWithSingleControl) {
                formWithSingleControl.Pinned = _pinned;
            }
        }

        #region IFont Members

        /// <summary>
        /// The context menu is not a child control, so it gets the shared font explicitly.
        /// </summary>
        public void selectTheFont() {
            this.Font = CyleNia.TIProGUI.GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = this.Font;
        }

        #endregion IFont Members

        /// <summary>
        /// Re-evaluated on every opening, so changes to UsingPinnedMenuItem take effect the next
        /// time the menu opens.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e) {
            pinnedToolStripMenuItem.Available = _usingPinnedMenuItem;
        }

        private IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem pinnedToolStripMenuItem;

        /// <summary>
        /// The components container owns the context menu, so disposing it also disposes the menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates the context menu with a single check-on-click "Pinned" item and attaches it to
        /// this control.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            contextMenuStrip1 = new ContextMenuStrip(components);
            pinnedToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { pinnedToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(112, 26);
            contextMenuStrip1.Opening += new CancelEventHandler(contextMenuStrip1_Opening);
            // 
            // pinnedToolStripMenuItem
            // 
            pinnedToolStripMenuItem.CheckOnClick = true;
            pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            pinnedToolStripMenuItem.Size = new Size(111, 22);
            pinnedToolStripMenuItem.Text = "Pinned";
            pinnedToolStripMenuItem.Click += new EventHandler(pinnedToolStripMenuItem_Click);
            // 
            // Calendar
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(1, 53, 79);
            this.ContextMenuStrip = contextMenuStrip1;
            this.Margin = new Padding(0);
            this.Name = "Calendar";
            this.Size = new Size(491, 280);
            contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
