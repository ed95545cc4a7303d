using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace AIStrategyWindow {
    public partial class AIHistoryForm : Form {

        private IConnectionMaster _connectionMaster;
        private DateTime _start = ServerFormats.Now;
        private DateTime _timeNow;
        private DateTime _today;
        private DateTime _end;
        private DateTime _startDateTime;
        private DateTime _endDateTime;
        private ToolTip _okTip;
        private List<System.Xml.XmlNode> _phrases, _commonPhrases, _endTimes;
        private int _preserveIndex;
        private DateTime _oldestTradeDate;
        private string _currentLanguage;
        private bool _firstComboLoad = true;
        private bool _firstViewing = true;
        private string _tradeDateFormat = "yyyy-MM-dd";
        private const float DEFAULT_FONT_SIZE = 8.25f;
        private StrategyTradesForm _strategyTradesForm;

        /// <summary>
        /// Beginning time frame of trade
        /// </summary>
        public DateTime OldestTradeDate {
            get { return _oldestTradeDate; }
            set { _oldestTradeDate = value; }
        }

        /// <summary>
        /// To determine if cancel button or OK button was clicked.
        /// </summary>
        public bool ClickOK { get; set; } 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionMaster"></param>
        public AIHistoryForm(IConnectionMaster connectionMaster, StrategyTradesForm strategyTradeForm) {
            InitializeComponent();
            _connectionMaster = (IConnectionMaster)connectionMaster;
            _strategyTradesForm = strategyTradeForm;
            StartPosition = FormStartPosition.CenterParent;
            Icon = GuiEnvironment.Icon;
            startDatePicker.Format = DateTimePickerFormat.Custom;
            endDatePicker.Format = DateTimePickerFormat.Custom;

            // Set the dateTimePicker format
            startDatePicker.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            endDatePicker.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            // wire up the hover tips
            _phrases = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "HISTORY_TIME_FRAME"), "PHRASES");
            _commonPhrases = XmlHelper.Node(GuiEnvironment.XmlConfig, "COMMON_PHRASES");
            _endTimes = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "HISTORY_TIME_FRAME"), "END_TIMES");
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(startDatePicker, XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "RECENT_ALERTS"), "TEXT", "***"));
            toolTip.SetToolTip(endDatePicker, XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "OLDEST_ALERTS"), "TEXT", "***"));
            toolTip.SetToolTip(cboEndDays, XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "OLDEST_ALERTS"), "TEXT", "***"));

            _okTip = new ToolTip();
            // Both buttons share the error tip. It stays inactive until checkDateEntries finds an
            // invalid range.
            _okTip.SetToolTip(btnOK, XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ERROR_DATES"), "TEXT", "***"));
            _okTip.SetToolTip(btnCancel, XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ERROR_DATES"), "TEXT", "***"));
            _okTip.Active = false;

            // Called again when the form becomes visible, so limits reflect any OldestTradeDate
            // assigned after construction.
            SetMinMaxDates();
            Font = GuiEnvironment.FontSettings;
            Shown += HistoryTimeFrame_Shown;
        }

        private void HistoryTimeFrame_Shown(object sender, EventArgs e) {
            // Set the min and max dates
            SetMinMaxDates();
        }

        private void SetMinMaxDates() {
            // Get the current time
            _timeNow = GuiEnvironment.Truncate(_start, 10000L);
            // Set the minimum range
            startDatePicker.MaxDate = _timeNow.AddDays(1);
            // The minimum is set after the maximum. If OldestTradeDate is still default(DateTime),
            // the DateTimePicker's own minimum is used instead.
            DateTime minDate = _oldestTradeDate < DateTimePicker.MinimumDateTime ? DateTimePicker.MinimumDateTime : _oldestTradeDate;
            startDatePicker.MinDate = minDate;
            endDatePicker.MaxDate = _timeNow.AddDays(-1);
            endDatePicker.MinDate = minDate;
        }

        /// <summary>
        /// Everything that needs to be redone if culture is changed, should be done here.
        /// This method is useful in the case where no instructor is around to modify the
        /// xml file in real time yet the client wants to change languages.
        /// </summary>

        public void CultureChanged() {
            _currentLanguage = GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName;

            // Non-English cultures take the picker format from the phrase file instead of the
            // system short date pattern.
            if (!_currentLanguage.Equals("en")) {
                // Date picker dates
                startDatePicker.CustomFormat = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DATE_FORMAT"), "TEXT", "***");
                endDatePicker.CustomFormat = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DATE_FORMAT"),"TEXT","***");
            } else {
                startDatePicker.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                endDatePicker.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }

            Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "WINDOW_TITLE"), "TEXT", "***");
            grpStart.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "AI_START"), "TEXT", "***");
            grpEnd.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "AI_END"), "TEXT", "***");
            rdoStartToday.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TODAY"), "TEXT", "***");
            btnOK.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_commonPhrases, "OK"),"TEXT","***");
            btnCancel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_commonPhrases, "CANCEL"),"TEXT","***");

            // Clear the days combo box
            cboEndDays.Items.Clear();

            // Load the end days
            for (int i = 0; i < 15; i++) {
                string content = "";
                if (i == 0) {
                    content = XmlHelper.PropertyForCulture(XmlHelper.Node(_endTimes, "TODAY"),"TEXT","***");
                    cboEndDays.Items.Add(content);
                } else if (i == 1) {
                    content = XmlHelper.PropertyForCulture(XmlHelper.Node(_endTimes, "YESTERDAY"), "TEXT", "***");
                    cboEndDays.Items.Add(content);
                } else {
                    content = string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(_endTimes, "PAST_DAYS"), "TEXT", "***"), i);
                    cboEndDays.Items.Add(content);
                }
            }
            cboEndDays.Items.Add(string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(_endTimes, "PAST_DAYS"), "TEXT", "***"), 30));
            cboEndDays.Items.Add(string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(_endTimes, "PAST_DAYS"), "TEXT", "***"), 60));

            // Select the combo box
            if (_firstComboLoad) {
                cboEndDays.SelectedIndex = 0; // Mostly for a time when the dialog loads when culture is changed
                _firstComboLoad = false;
            } else if (rdoEndDays.Checked) {
                cboEndDays.SelectedIndex = _preserveIndex; // Mostly for a time when the dialog loads when culture is changed
            } else {
                cboEndDays.SelectedIndex = _preserveIndex; // Mostly for a time when the dialog loads when culture is changed
                rdoEndDate.Checked = true;
            }

            // Get today
            _today = GuiEnvironment.GetNowInMarketTimeZone().Date;
        }

        private void loadSettings() {
            if (rdoStartToday.Checked) { // Start from today
                if (rdoEndDays.Checked) {
                    // "Oldest" is counted back from the market-time-zone today, so with 7 days
                    // chosen and today 2024-05-10, _end is 2024-05-03. Both dates are sent as
                    // yyyy-MM-dd, oldest first and most recent second.
                    _end = _today.AddDays(-extractDays(cboEndDays.SelectedItem));
                    _strategyTradesForm.RequestHistoricalAiTrades(_end.ToString(_tradeDateFormat), _today.ToString(_tradeDateFormat));
                } else {
                    _strategyTradesForm.RequestHistoricalAiTrades(_endDateTime.ToString(_tradeDateFormat), _today.ToString(_tradeDateFormat));
                }
            }

            if (rdoStartDate.Checked) { // Start from custom date
                if (rdoEndDays.Checked) {
                    _end = _today.AddDays(-extractDays(cboEndDays.SelectedItem));
                    // The oldest date is still counted back from today, not from the custom start
                    // date, so checkDateEntries must have already rejected the case where it lands
                    // after the start.
                    _strategyTradesForm.RequestHistoricalAiTrades(_end.ToString(_tradeDateFormat), _startDateTime.ToString(_tradeDateFormat));
                } else {
                    _strategyTradesForm.RequestHistoricalAiTrades(_endDateTime.ToString(_tradeDateFormat), _startDateTime.ToString(_tradeDateFormat));
                }
            }
        }

        private void checkDateEntries() {
            _startDateTime = startDatePicker.Value.Date;
            _endDateTime = endDatePicker.Value.Date;

            if (rdoStartToday.Checked) { // Start from today
                if (rdoEndDays.Checked) { // No worry
                    btnOK.Enabled = true;
                    _okTip.Active = false;
                } else { // Check dates
                    // Compares against the server's current date rather than _today, which is
                    // taken in the market time zone. Near midnight the two can differ by a day.
                    if (_endDateTime.Date > ServerFormats.Now.Date) {
                        btnOK.Enabled = false;
                         _okTip.Active = true;
                    } else {
                        btnOK.Enabled = true;
                        _okTip.Active = false;
                    }    
                }
            }

            if (rdoStartDate.Checked) { // Start from custom date
                if (rdoEndDays.Checked) { // Check days
                    DateTime endTime = default(DateTime);
                    if (cboEndDays.SelectedItem == null) {
                        // Just add one day to today - this should never happen.
                        endTime = _today.AddDays(1);
                    } else {
                        endTime = _today.AddDays(-extractDays(cboEndDays.SelectedItem));
                    }
                    
                    // An oldest date later than the most recent date is an empty range, so OK is
                    // disabled and the error tooltip is turned on.
                    if (endTime.Date > _startDateTime.Date) {
                        btnOK.Enabled = false;
                        _okTip.Active = true;
                    } else {
                        btnOK.Enabled = true;
                        _okTip.Active = false;
                    }
                } else { // Check dates
                    if (_endDateTime.Date > _startDateTime.Date) {
                        btnOK.Enabled = false;
                        _okTip.Active = true;
                    } else {
                        btnOK.Enabled = true;
                        _okTip.Active = false;
                    }
                }
            }
        }

        #region Event Handlers

        private void btnOK_Click(object sender, EventArgs e) {
            ClickOK = true;
            loadSettings();
            // The form is hidden instead of closed, so the same instance and its saved state can
            // be shown again.
            Hide();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            ClickOK = false;
            Hide();
        }

        private void rdoStartNow_CheckedChanged(object sender, EventArgs e) {
            checkDateEntries();
        }

        private void rdoStartDate_CheckedChanged(object sender, EventArgs e) {
            checkDateEntries();
        }

        private void rdoEndDays_CheckedChanged(object sender, EventArgs e) {
            checkDateEntries();
        }

        private void rdoEndDate_CheckedChanged(object sender, EventArgs e) {
            checkDateEntries();
        }

        private void cboEndDays_SelectedIndexChanged(object sender, EventArgs e) {
            // The index is saved here so CultureChanged can restore the same choice after it
            // clears and reloads the combo box.
            _preserveIndex = cboEndDays.SelectedIndex;
            // Picking a day count also switches the end mode to days. Setting the radio raises its
            // CheckedChanged, which runs checkDateEntries, so it is only called directly when the
            // radio was already checked.
            if (!rdoEndDays.Checked) {
                rdoEndDays.Checked = true;
            } else {
                checkDateEntries();
            }
        }

        private void startDatePicker_ValueChanged(object sender, EventArgs e) {
            // Same pattern as the combo box: editing a date selects its radio button, and
            // validation runs once through that radio's CheckedChanged.
            if (!rdoStartDate.Checked) {
                rdoStartDate.Checked = true;
            } else {
                checkDateEntries();
            }
        }

        private void endDatePicker_ValueChanged(object sender, EventArgs e) {
            if (!rdoEndDate.Checked) {
                rdoEndDate.Checked = true;
            } else {
                checkDateEntries();
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Extracts the number of days from the drop box
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private int extractDays(object obj) {
            // Keeps only the digits of the item's text, so "Today" and "Yesterday" give no digits.
            // Those items use their position in the list (0 and 1), and a label with digits of its own would
            // have them merged in. Example: a label reading "Past 30 days" yields 30.
            string digits = Regex.Replace((string)obj, @"[^0-9]", "");
            return digits.Length == 0 ? cboEndDays.Items.IndexOf(obj) : Convert.ToInt32(digits);
        }
        #endregion

        private void AIHistoryForm_VisibleChanged(object sender, EventArgs e) {
            if (Visible) {
                // Reset on every showing, so the caller reads OK only when btnOK_Click ran during
                // this showing.
                ClickOK = false;
                CultureChanged();
                this.Font = GuiEnvironment.FontSettings;
                if (_firstViewing) {
                    _start = ServerFormats.Now;
                    _firstViewing = false;
                }
                SetMinMaxDates();
            }
        }



    }
}
