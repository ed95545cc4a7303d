/*
 * Edits a TradingStrategy across five tabs and writes the settings back only when OK passes
 * validation. The constructor fills the lookup dictionaries and bound combo boxes, sizes the time
 * sliders from the local market open and close, and copies the strategy's values into the
 * controls. It also starts an asynchronous load of scan filters; the callback fills the formula
 * combo boxes and the alert-icon summary. While _formLoaded is false the combo-box change handlers
 * skip their enable/disable logic, so UpdateFormWithStrategyConfig runs that logic once by direct
 * calls. The Configure and Collaborate buttons replace the strategy's MainAlerts at once, and the
 * first prior config is kept so that FormClosing can restore it on Cancel.
 */
using CyleNia.TIProData;
using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using CyleNia.XML;
using System.Timers;
using System.Reflection;

namespace EvvoTia
{
    public partial class TradingStrategyForm : Form, IFont
    {
        /// <summary>
        /// Shared by every instance of this form. The constructor calls SetIcon on it, so each
        /// window gets the icon cached for FORM_TYPE. FORM_TYPE is a const, so using it here before
        /// its declaration is fine.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);
        /// <summary>
        /// Pixel gap between a TrackBar's bounds and the ends of its thumb travel. Each
        /// label-positioning method subtracts it from both ends of its slider.
        /// </summary>
        private const int TRACKBAR_TICK_HORIZONTAL_BORDER = 15;

        // Attribute strings are used for obtaining images for dynamic buttons. 
        private const string FORM_TYPE = "TRADING_STRATEGY_FORM";
        /// <summary>
        /// Maps display text to an enum value. It is bound through a BindingSource, so the text
        /// (Key) shows in the combo and the enum (Value) comes back as SelectedValue.
        /// </summary>
        private Dictionary<string, TradePositionSizing> _positionSizingTypes = new Dictionary<string, TradePositionSizing>();
        private Dictionary<string, TradeEntryType> _entryOrderTypes = new Dictionary<string, TradeEntryType>();
        /// <summary>
        /// One map serves the stop loss, target and trailing stop. Each of those combos gets its
        /// own BindingSource over it, so their selections stay independent.
        /// </summary>
        private Dictionary<string, TradeStopLossType> _exitOrderTypes = new Dictionary<string, TradeStopLossType>();
        private Dictionary<string, TradeEntryLimitReference> _entryLimitTypes = new Dictionary<string, TradeEntryLimitReference>();
        /// <summary>
        /// Unit for the limit offset, either $ or %. Filled in DoInitialFormSetup.
        /// </summary>
        private Dictionary<string, TradeEntryLimitOffsetType> _entryLimitOffsetTypes = new Dictionary<string, TradeEntryLimitOffsetType>();
        /// <summary>
        /// Scan filters offered as price formulas, replaced by OnConfigLoaded. The list is empty
        /// until the asynchronous load completes, so the formula combos start with no items.
        /// </summary>
        private List<Filter> _filters = new List<Filter>();
        /// <summary>
        /// Gate for the combo-box change handlers. While it is false they skip their Update*Status
        /// calls, because binding data sources and loading saved values both raise
        /// SelectedIndexChanged before the form is consistent.
        /// </summary>
        private bool _formLoaded = false;
        private IConnectionMaster _connectionMaster;
        /// <summary>
        /// Tooltips for the alert and filter icons built in AddStrategySummary. This is separate
        /// from the designer's toolTip1, which serves the last-price checkbox.
        /// </summary>
        private ToolTip tt = new ToolTip();              
        /// <summary>
        /// Edited in place. UpdateStrategyFromForm writes straight into this object, and the alert
        /// buttons replace its MainAlerts immediately.
        /// </summary>
        private TradingStrategy _tradingStrategy;       
        /// <summary>
        /// Config the strategy's alerts had before the first accepted Configure or Collaborate
        /// edit. Null means there were no alerts, so a Cancel leaves MainAlerts null.
        /// </summary>
        private string _originalConfig; 
        /// <summary>
        /// Set on the first accepted Configure or Collaborate edit, so _originalConfig is captured
        /// once and later edits don't overwrite it.
        /// </summary>
        private bool _configChanged = false;             
        /// <summary>
        /// Handed to the allocation dialog as the accounts the user may choose from.
        /// </summary>
        private List<Account> _accounts = new List<Account>();

        public IConnectionMaster ConnectionMaster
        {
            get { return _connectionMaster; }
            set { _connectionMaster = value; }
        }

        /// <summary>
        /// Returns the same object the form edits. After OK it holds the values copied in by
        /// UpdateStrategyFromForm.
        /// </summary>
        public TradingStrategy TradingStrategy
        {
            get
            {
                return _tradingStrategy;
            }

            set
            {
                _tradingStrategy = value;
            }
        }
        
        /// <summary>
        /// The call order below matters. Slider ranges must exist before InitializeTimeSliders
        /// positions labels. DoInitialFormSetup must create the dictionaries and data sources
        /// before UpdateFormWithStrategyConfig assigns SelectedValue. _formLoaded stays false until
        /// all of that is done. When no strategy is passed, a new TradingStrategy with default
        /// settings is created.
        /// </summary>
        public TradingStrategyForm(IConnectionMaster connectionMaster, List<Account> accounts, 
                                    TradingStrategy tradingStrategy = null)
        {
            _accounts = accounts;
            InitializeComponent();
            MinimizeBox = false;

            _connectionMaster = connectionMaster;

            // Subscribed so that icons arriving later in the image cache are redrawn in the
            // strategy summary. The handler marshals itself onto the UI thread.
            _connectionMaster.ImageCacheManager.CachedImageAvailable += ImageCacheManager_CachedImageAvailable;

            if (tradingStrategy != null)
                _tradingStrategy = tradingStrategy;
            else
                _tradingStrategy = new TradingStrategy(_connectionMaster);  // use default strategy settings

            //  Check API Permissions        
            if (GuiEnvironment.Authorizations.ContainsKey("oddsmaker") && GuiEnvironment.Authorizations["oddsmaker"])
            {
                // The Configure and Collaborate buttons and the icon summary appear only when the
                // authorizations map holds that key with the value true. A missing key counts as
                // false.
                buttonConfigureStrategy.Visible = true;
                buttonCollaborate.Visible = true;
                flowLayoutPanelStrategySummary.Visible = true;
            }
            else
            {
                buttonConfigureStrategy.Visible = false;
                buttonCollaborate.Visible = false;
                flowLayoutPanelStrategySummary.Visible = false;
            }
            // The CFD checkbox is hidden by default and is shown only when Robot.OPTIMA and
            // Robot.CfdsEnabled are both true.
            checkBoxCFDEnabled.Visible = false;
            if (Robot.OPTIMA)
            {
                // not yet supported
                buttonCollaborate.Enabled = false;
                buttonCollaborate.Hide();

                if (Robot.CfdsEnabled)
                {
                    checkBoxCFDEnabled.Visible = true;
                }
            }

            // Must run before InitializeTimeSliders, because the label positions computed there
            // divide by each slider's Maximum minus Minimum.
            SetSlidersMinMax();

            // Gives four formula combos one shared measured width.
            SetFormulaComboBoxes();            

            InitializeTimeSliders();

            DoInitialFormSetup();

            // Starts the asynchronous filter load. Its callback may run after the constructor
            // returns, so the formula combos and the icon summary can fill in later.
            RetrieveStrategySummary();
            
            // Copies the strategy into the controls while _formLoaded is still false, then applies
            // the enable/disable rules once by direct calls.
            UpdateFormWithStrategyConfig();

            // Contra not available now. Hide it.
            labelContra.Visible = false;
            textBoxContra.Visible = false;

            // From here on, user changes to the combo boxes trigger their Update*Status logic.
            _formLoaded = true;

            //  Sort out the settings - this is copied from StrategyListForm
            StartPosition = FormStartPosition.CenterParent;

            //  Set the form icon
            WindowIconCache.SetIcon(this);

            // Applies the user's configured font to the form and the slider labels.
            selectTheFont();
            // Sets the initial Prev/Next state for the tab that is open first.
            UpdatePrevNextButtons();
        }

        /// <summary>
        /// Measures the text that XmlHelper.PropertyForCulture returns for the STRING_LENGTH_SET
        /// phrase node, in the stop-loss formula combo's font. The stop-loss, target, trailing-stop
        /// and entry-limit formula combos all get that width.
        /// </summary>
        private void SetFormulaComboBoxes()
        {
            //  Set the combobox size to fit the largest possible text
            int comboWidth = TextRenderer.MeasureText(XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node( GuiEnvironment.XmlConfig, 
                "CONFIG_WINDOW"), "PHRASES"), "STRING_LENGTH_SET"), "TEXT", "***"), comboBoxStopLossFormula.Font).Width;

            comboBoxStopLossFormula.Width = comboWidth;
            comboBoxTargetFormula.Width = comboWidth;
            comboBoxTrailingStopFormula.Width = comboWidth;
            comboBoxEntryLimitFormula.Width = comboWidth;
        }

        /// <summary>
        /// Loads the scan configuration through a new ConfigurationWindowManager, passing the
        /// strategy's alert config. When there are no alerts it passes an empty string, so the
        /// filter list is still fetched for the formula combos. OnConfigLoaded receives the result.
        /// </summary>
        private void RetrieveStrategySummary()
        {
            ConfigurationWindowManager configManager = new ConfigurationWindowManager();

            // MainAlerts is set when the window is initially created when a user has a strategy defined.
            if ((_tradingStrategy.MainAlerts != null))
                configManager.LoadFromServer(_connectionMaster, ConfigurationType.Scan, OnConfigLoaded, _tradingStrategy.MainAlerts.Config);
            else
                configManager.LoadFromServer(_connectionMaster, ConfigurationType.Scan, OnConfigLoaded, "");
        }

        /// <summary>
        /// Callback from LoadFromServer. It sorts the filters by LongDescription and keeps only
        /// those whose Units are "$", "%" or empty. Filtering after the sort preserves that order.
        /// The control work runs through InvokeIfRequired because the callback may arrive on
        /// another thread.
        /// </summary>
        private void OnConfigLoaded(ConfigurationWindowManager configManager)
        {
            _filters = configManager.FiltersInOrder.OrderBy(x => x.LongDescription).ToList();
            _filters = _filters.Where(x => x.Units == "$" || x.Units == "%" || x.Units == "").ToList();

            this.InvokeIfRequired(() =>
            {
                // Marks the form as loaded from this path as well. If the callback lands before
                // the constructor reaches its own assignment, the combo handlers become active
                // from this point.
                _formLoaded = true;

                // Don't try to process this loading data until we know the form has loaded or the InvokeIfRequired will spin back 
                // and try to call this method again.
                AddFilters();

                // The icon summary is rebuilt only when the strategy already has alerts.
                if (_tradingStrategy.MainAlerts != null)
                    AddStrategySummary(flowLayoutPanelStrategySummary, configManager);
            });
        }

        /// <summary>
        /// Binds each formula combo to its own BindingSource over _filters, since sharing one would
        /// make the combos move together. Each shows LongDescription and returns InternalCode as
        /// SelectedValue. Saved filter codes are then reselected; a null code leaves the combo on
        /// whatever row binding selected.
        /// </summary>
        private void AddFilters()
        {
            this.InvokeIfRequired(() =>
            {
                comboBoxStopLossFormula.DataSource = new BindingSource(_filters, null);
                comboBoxStopLossFormula.DisplayMember = "LongDescription";
                comboBoxStopLossFormula.ValueMember = "InternalCode";

                comboBoxTargetFormula.DataSource = new BindingSource(_filters, null);
                comboBoxTargetFormula.DisplayMember = "LongDescription";
                comboBoxTargetFormula.ValueMember = "InternalCode";

                comboBoxTrailingStopFormula.DataSource = new BindingSource(_filters, null);
                comboBoxTrailingStopFormula.DisplayMember = "LongDescription";
                comboBoxTrailingStopFormula.ValueMember = "InternalCode";

                comboBoxEntryStopFormula.DataSource = new BindingSource(_filters, null);
                comboBoxEntryStopFormula.DisplayMember = "LongDescription";
                comboBoxEntryStopFormula.ValueMember = "InternalCode";

                comboBoxEntryLimitFormula.DataSource = new BindingSource(_filters, null);
                comboBoxEntryLimitFormula.DisplayMember = "LongDescription";
                comboBoxEntryLimitFormula.ValueMember = "InternalCode";

                if (_tradingStrategy.StopLossFilter != null)
                    comboBoxStopLossFormula.SelectedValue = _tradingStrategy.StopLossFilter;

                if (_tradingStrategy.TargetFilter != null)
                    comboBoxTargetFormula.SelectedValue = _tradingStrategy.TargetFilter;

                if (_tradingStrategy.TrailingStopFilter != null)
                    comboBoxTrailingStopFormula.SelectedValue = _tradingStrategy.TrailingStopFilter;

                // When a saved entry-limit filter exists, the limit reference is reapplied from
                // the strategy together with the filter selection.
                if (_tradingStrategy.LimitOrderFilter != null)
                    {
                    comboBoxLimitReference.SelectedValue = _tradingStrategy.TradeEntryLimitReference;
                    comboBoxEntryLimitFormula.SelectedValue = _tradingStrategy.LimitOrderFilter;
                }

                if (_tradingStrategy.EntryStopOrderFilter != null)
                    comboBoxEntryStopFormula.SelectedValue = _tradingStrategy.EntryStopOrderFilter;
            });
        }
      
        /// <summary>
        /// Rebuilds the icon row from scratch: one 44x24 PictureBox per alert, then per minimum
        /// filter, then per maximum filter. Only tooltips and names are set here. Images come from
        /// ReDisplayImages, which looks each picture's Name up in the image cache. When
        /// configManager.CurrentSettings is null, the panel is only cleared.
        /// </summary>
        private void AddStrategySummary(Control control, ConfigurationWindowManager configManager)
        {
            control.Controls.Clear();

            if (configManager.CurrentSettings != null)
            {
                AlertStrategy strategy = new AlertStrategy(configManager.CurrentSettings);

                // Layout is suspended while the pictures are added and resumed once after
                // ReDisplayImages, so the panel reflows a single time.
                control.SuspendLayout();

                foreach (Alert alert in strategy.Alerts)
                {
                    PictureBox picture = new PictureBox();
                    picture.Visible = true;
                    picture.Height = 24;
                    picture.Width = 44;
                    picture.SizeMode = PictureBoxSizeMode.CenterImage;
                    picture.BorderStyle = BorderStyle.None;

                    // An alert's tooltip is its description, plus its quality filter value and the
                    // filter's description when the strategy sets one.
                    String tooltipText = alert.Description;
                    if (strategy.AlertQuality.ContainsKey(alert))
                    {
                        string qualityFilterValue = strategy.AlertQuality[alert];
                        double criteriaValue;
                        // A value that ServerFormats parses as a number is reformatted with
                        // double.ToString; for example, a value parsed as 5.5 displays in that
                        // form rather than as the server text. If parsing fails, the raw string is
                        // kept.
                        if (ServerFormats.TryParse(qualityFilterValue, out criteriaValue))
                        {
                            qualityFilterValue = criteriaValue.ToString();
                        }

                        tooltipText += $"; Filter = {qualityFilterValue} ({alert.FilterDescription})";
                    }
                    // Uses the form's own tt tooltip.
                    tt.SetToolTip(picture, tooltipText);

                    // The name is the alert's internal code with no prefix. ReDisplayImages treats
                    // any unprefixed name as an alert.
                    picture.Name = alert.InternalCode;
                    picture.Margin = new Padding(1);
                    control.Controls.Add(picture);
                }

                foreach (KeyValuePair<Filter, string> filterCriteria in strategy.MinFilters)
                {
                    PictureBox picture = new PictureBox();
                    picture.Visible = true;
                    picture.Height = 24;
                    picture.Width = 44;
                    picture.SizeMode = PictureBoxSizeMode.CenterImage;
                    picture.BorderStyle = BorderStyle.None;

                    string criteria = filterCriteria.Value;
                    double criteriaValue;
                    if (ServerFormats.TryParse(filterCriteria.Value, out criteriaValue))
                    {
                        criteria = criteriaValue.ToString();
                    }

                    // Produces tooltips such as "Min <description> = 5 ($)", built from the
                    // filter's description, the normalised value and its units.
                    string tooltipText = "Min " + (string)filterCriteria.Key.Description + " = " + criteria + " (" + filterCriteria.Key.Units + ")";
                    tt.SetToolTip(picture, tooltipText);

                    // The "WSF_MIN_" prefix tells ReDisplayImages to fetch a filter image for
                    // MinCode instead of an alert image.
                    picture.Name = "WSF_MIN_" + (string)filterCriteria.Key.MinCode;
                    picture.Margin = new Padding(1);
                    control.Controls.Add(picture);
                }

                foreach (KeyValuePair<Filter, string> filterCriteria in strategy.MaxFilters)
                {
                    PictureBox picture = new PictureBox();
                    picture.Visible = true;
                    picture.Height = 24;
                    picture.Width = 44;
                    picture.SizeMode = PictureBoxSizeMode.CenterImage;
                    picture.BorderStyle = BorderStyle.None;

                    string criteria = filterCriteria.Value;
                    double criteriaValue;
                    if (ServerFormats.TryParse(filterCriteria.Value, out criteriaValue))
                    {
                        criteria = criteriaValue.ToString();
                    }

                    string tooltipText = "Max " + (string)filterCriteria.Key.Description + " = " + criteria + " (" + filterCriteria.Key.Units + ")";
                    tt.SetToolTip(picture, tooltipText);
                    // Max filters use the "WSF_MAX_" prefix with the filter's MaxCode for the same
                    // kind of lookup.
                    picture.Name = "WSF_MAX_" + (string)filterCriteria.Key.MaxCode;
                    picture.Margin = new Padding(1);
                    control.Controls.Add(picture);
                }

                // Images are attached in one cache pass, after all pictures exist.
                ReDisplayImages();
                control.ResumeLayout();
            }
        }

        /// <summary>
        /// Raised by the image cache, possibly off the UI thread. BeginInvoke re-posts this same
        /// method to the UI thread without blocking the caller, and that second pass refreshes
        /// every icon.
        /// </summary>
        private void ImageCacheManager_CachedImageAvailable()
        {
            if (InvokeRequired) { BeginInvoke(new MethodInvoker(ImageCacheManager_CachedImageAvailable)); return; }
            ReDisplayImages();
        }

        /// <summary>
        /// Refreshes each picture's image by decoding its Name: prefixed names are filter codes,
        /// and all others are alert codes. A picture gets whatever GetFilter or GetAlert returns
        /// now, and is redrawn the next time CachedImageAvailable fires.
        /// </summary>
        private void ReDisplayImages()
        {
            // Showing no images. The control's not initialized yet
            if (flowLayoutPanelStrategySummary != null)
            {
                // Iterates a snapshot list of the panel's PictureBox children.
                foreach (PictureBox pic in flowLayoutPanelStrategySummary.Controls.OfType<PictureBox>().ToList())
                {
                    String alertInternalCode = pic.Name;

                    if (pic.Name.StartsWith("WSF_MIN_"))
                    {
                        // Replace strips the prefix, so "WSF_MIN_X" becomes "X" before the filter
                        // lookup.
                        alertInternalCode = pic.Name.Replace("WSF_MIN_", "");
                        pic.Image = _connectionMaster.ImageCacheManager.GetFilter(alertInternalCode);
                    }
                    else if (pic.Name.StartsWith("WSF_MAX_"))
                    {
                        alertInternalCode = pic.Name.Replace("WSF_MAX_", "");
                        pic.Image = _connectionMaster.ImageCacheManager.GetFilter(alertInternalCode);
                    }
                    else
                    {
                        // Alert name is just name
                        pic.Image = _connectionMaster.ImageCacheManager.GetAlert(alertInternalCode);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the designer-set slider ranges with ranges sized to the session. Example: an
        /// open of 08:00 and a close of 15:00 give 420 minutes. Start then runs 0..420 minutes
        /// after open, and end runs -420..0 relative to close. The time-of-day stop runs from -420
        /// up to MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP minutes before close. Minutes-after-entry
        /// runs 1..420 and its max label reads "420 min".
        /// </summary>
        private void SetSlidersMinMax()
        {
            // Track Bar Min and Max values of 0 base on Market Open and Close
            // because negative numbers are displayed in 24 hour time
            DateTime startTime = GuiEnvironment.GetMarketOpenLocalTime();
            DateTime endTime = GuiEnvironment.GetMarketCloseLocalTime();
            TimeSpan startEndTimeSpan = endTime - startTime;
            int minutes = (int)startEndTimeSpan.TotalMinutes;

            trackBarEndTime.Maximum = 0;
            trackBarEndTime.Minimum = -minutes;
            trackBarStartTime.Minimum = 0;
            trackBarStartTime.Maximum = minutes;
            trackBarTimeStop.Maximum = -TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP;
            trackBarTimeStop.Minimum = -minutes;
            trackBarTimeAfterEntry.Minimum = 1;

            int duration = (int)(endTime - startTime).TotalMinutes;
            trackBarTimeAfterEntry.Maximum = duration;
            labelTimeAfterEntryMax.Text = duration.ToString() + " min";
        }

        /// <summary>
        /// Hooks ValueChanged on the start and end sliders, which keeps start before end, and
        /// Scroll on the three exit sliders, which only repositions labels. It then positions every
        /// value label and writes the fixed range labels from the market open and close.
        /// </summary>
        private void InitializeTimeSliders()
        {
            DateTime startTime;

            // These hooks are attached before UpdateFormWithStrategyConfig loads saved values, so
            // the loaded start and end minutes already pass through the start-before-end
            // correction.
            trackBarStartTime.ValueChanged += trackBarStartTime_ValueChanged;
            trackBarEndTime.ValueChanged += trackBarEndTime_ValueChanged;

            trackBarTimeStop.Scroll += trackBarTimeStop_Scroll;
            trackBarDailyExitDays.Scroll += trackBarDailyExitDays_Scroll;
            trackBarTimeAfterEntry.Scroll += trackBarTimeAfterEntry_Scroll;

            SetStartTime();
            SetEndTime();
            SetTimeStop();
            SetDailyExitDays();
            SetTimeAfterEntryExit();

            // Start and end both span the whole session, so both sliders show the same open and
            // close at their ends.
            labelEndTimeMax.Text = GuiEnvironment.GetMarketCloseLocalTime().ToShortTimeString();
            labelStartTimeMax.Text = GuiEnvironment.GetMarketCloseLocalTime().ToShortTimeString();

            labelEndTimeMin.Text = GuiEnvironment.GetMarketOpenLocalTime().ToShortTimeString();
            labelStartTimeMin.Text = GuiEnvironment.GetMarketOpenLocalTime().ToShortTimeString();

            // The latest allowed time-of-day stop is the close minus
            // MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP, which matches trackBarTimeStop.Maximum.
            startTime = GuiEnvironment.GetMarketCloseLocalTime();
            startTime = startTime.AddMinutes(-TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP);
            labelTimeStopMax.Text = startTime.ToShortTimeString();

            labelTimeStopMin.Text = GuiEnvironment.GetMarketOpenLocalTime().ToShortTimeString();
            
            // Sets the initial enabled state of the exit rows from the radio the designer checked.
            // UpdateFormWithStrategyConfig repeats this after the saved exit type is loaded.
            UpdateExitConfigStatus();
        }

        /// <summary>
        /// The days-later slider and its labels apply only to the at-open and at-close exits. Every
        /// other exit choice greys them out.
        /// </summary>
        private void HideShowDailyExitConfig()
        {
            if (rdoExitTimeAtTheOpen.Checked || rdoExitAtMarketClose.Checked)
            {
                trackBarDailyExitDays.Enabled = true;
                labelDaysLater.Enabled = true;
                labelDailyExitDaysValue.Enabled = true;
                labelDaysLaterMin.Enabled = true;
                labelDaysLaterMax.Enabled = true;
            }
            else
            {
                trackBarDailyExitDays.Enabled = false;
                labelDaysLater.Enabled = false;
                labelDailyExitDaysValue.Enabled = false;
                labelDaysLaterMin.Enabled = false;
                labelDaysLaterMax.Enabled = false;
            }
        }

        /// <summary>
        /// The exit-time slider row is live only for the "At Time" choice.
        /// </summary>
        private void HideShowExitTODSection()
        {
            if (rdoExitTimeOfDay.Checked)
            {
                trackBarTimeStop.Enabled = true;
                labelTimeStopValue.Enabled = true;
                labelTimeStopMax.Enabled = true;
                labelTimeStopMin.Enabled = true;
            }
            else
            {
                trackBarTimeStop.Enabled = false;
                labelTimeStopValue.Enabled = false;
                labelTimeStopMax.Enabled = false;
                labelTimeStopMin.Enabled = false;
            }
        }

        /// <summary>
        /// The minutes-after-entry slider row is live only while that radio is checked.
        /// </summary>
        private void HideShowMinutesAfterEntrySection()
        {
            if (rdoExitTimeMinutesAfter.Checked)
            {
                labelTimeAfterEntryMax.Enabled = true;
                labelTimeAfterEntryMin.Enabled = true;
                labelTimeAfterEntryValue.Enabled = true;
                trackBarTimeAfterEntry.Enabled = true;
            }
            else
            {
                labelTimeAfterEntryMax.Enabled = false;
                labelTimeAfterEntryMin.Enabled = false;
                labelTimeAfterEntryValue.Enabled = false;
                trackBarTimeAfterEntry.Enabled = false;
            }
        }

        /// <summary>
        /// Called from each exit radio's CheckedChanged. SetDailyExitDays is rerun because its text
        /// says Open or Close depending on which radio is checked.
        /// </summary>
        private void UpdateExitConfigStatus()
        {
            HideShowDailyExitConfig();
            HideShowExitTODSection();
            HideShowMinutesAfterEntrySection();
            SetDailyExitDays();
        }

        private void trackBarTimeAfterEntry_Scroll(object sender, EventArgs e)
        {
            SetTimeAfterEntryExit();
        }

        /// <summary>
        /// Shows the slider's raw minute count and centres the label over the thumb. Example with
        /// Left 187, Right 594, Minimum 1, Maximum 401 and value 201: percent = 200/400 = 0.5,
        /// usable track = 594-15-187-15 = 377, and Math.Round(188.5) = 188 because halves round to
        /// even. So X = 188+187+15 = 390, minus half the text width.
        /// </summary>
        private void SetTimeAfterEntryExit()
        {
            this.InvokeIfRequired(() =>
            {
                labelTimeAfterEntryValue.Text = trackBarTimeAfterEntry.Value.ToString();
                SizeF length = this.CreateGraphics().MeasureString(labelTimeAfterEntryValue.Text, this.Font);

                double percent = ((double)trackBarTimeAfterEntry.Value - (double)trackBarTimeAfterEntry.Minimum) /
            (double)((double)trackBarTimeAfterEntry.Maximum - (double)trackBarTimeAfterEntry.Minimum);

                // The left edge of the slider hardware isn't where the visual slider starts. 
                // There's a 15 pixel gap. This calculation compensates for that gap.
                int pos = ((int)Math.Round((trackBarTimeAfterEntry.Right - TRACKBAR_TICK_HORIZONTAL_BORDER -
                    trackBarTimeAfterEntry.Left - TRACKBAR_TICK_HORIZONTAL_BORDER) * percent, 0) + trackBarTimeAfterEntry.Left + TRACKBAR_TICK_HORIZONTAL_BORDER - (int)(length.Width / 2));

                Point thePoint;
                thePoint = labelTimeAfterEntryValue.Location;
                thePoint.X = pos;
                labelTimeAfterEntryValue.Location = thePoint;
            });
        }

        private void trackBarDailyExitDays_Scroll(object sender, EventArgs e)
        {
            SetDailyExitDays();
        }

        /// <summary>
        /// Writes the description into labelDaysLater. labelDailyExitDaysValue is cleared but still
        /// positioned by the thumb formula. Examples: value 1 gives "Tomorrow at the Open", and
        /// value 5 with at-close checked gives "Tomorrow + 4 days at the Close". The slider's
        /// minimum of 1 means one of the three branches always runs.
        /// </summary>
        private void SetDailyExitDays()
        {
            this.InvokeIfRequired(() =>
            {
                string closingOfMarket = "Open";

                // "Open" is the default wording, and it also shows for non-daily exits, whose row
                // is disabled.
                if (rdoExitAtMarketClose.Checked)
                {
                    closingOfMarket = "Close";           
                }

                labelDailyExitDaysValue.Text = "";
                if (trackBarDailyExitDays.Value == 1)
                {
                    labelDaysLater.Text = "Tomorrow at the " + closingOfMarket;
                }
                else if (trackBarDailyExitDays.Value == 2)
                {
                    labelDaysLater.Text = "Day after tomorrow (tomorrow + 1 day) at the " + closingOfMarket;
                }
                else if (trackBarDailyExitDays.Value > 2)
                {
                    labelDaysLater.Text = "Tomorrow + " + (trackBarDailyExitDays.Value - 1).ToString() + " days at the " + closingOfMarket;
                }

                SizeF length = this.CreateGraphics().MeasureString(labelDailyExitDaysValue.Text, this.Font);

                double percent = ((double)trackBarDailyExitDays.Value - (double)trackBarDailyExitDays.Minimum) /
            (double)((double)trackBarDailyExitDays.Maximum - (double)trackBarDailyExitDays.Minimum);

                // The left edge of the slider hardware isn't where the visual slider starts. 
                // There's a 15 pixel gap. This calculation compensates for that gap.
                int pos = ((int)Math.Round((trackBarDailyExitDays.Right - TRACKBAR_TICK_HORIZONTAL_BORDER -
                    trackBarDailyExitDays.Left - TRACKBAR_TICK_HORIZONTAL_BORDER) * percent, 0) + trackBarDailyExitDays.Left + TRACKBAR_TICK_HORIZONTAL_BORDER - (int)(length.Width / 2));

                Point thePoint;
                thePoint = labelDailyExitDaysValue.Location;
                thePoint.X = pos;
                labelDailyExitDaysValue.Location = thePoint;
            });
        }

        private void trackBarTimeStop_Scroll(object sender, EventArgs e)
        {
            SetTimeStop();
        }

        /// <summary>
        /// Turns the slider's non-positive offset into a clock time relative to close; for example,
        /// a 15:00 close and value -45 display 14:15. The label is then centred over the thumb the
        /// same way as in SetTimeAfterEntryExit.
        /// </summary>
        private void SetTimeStop()
        {
            this.InvokeIfRequired(() => {
                DateTime closeTime = GuiEnvironment.GetMarketCloseLocalTime();
                closeTime = closeTime.AddMinutes(trackBarTimeStop.Value);

                labelTimeStopValue.Text = closeTime.ToShortTimeString();
                SizeF length = this.CreateGraphics().MeasureString(labelTimeStopValue.Text, this.Font);

                double percent = ((double)trackBarTimeStop.Value - (double)trackBarTimeStop.Minimum) /
            (double)((double)trackBarTimeStop.Maximum - (double)trackBarTimeStop.Minimum);

                // The left edge of the slider hardware isn't where the visual slider starts. 
                // There's a 15 pixel gap. This calculation compensates for that gap.
                int pos = ((int)Math.Round((trackBarTimeStop.Right - TRACKBAR_TICK_HORIZONTAL_BORDER -
                    trackBarTimeStop.Left - TRACKBAR_TICK_HORIZONTAL_BORDER) * percent, 0) + trackBarTimeStop.Left + TRACKBAR_TICK_HORIZONTAL_BORDER - (int)(length.Width / 2));

                Point thePoint;
                thePoint = labelTimeStopValue.Location;
                thePoint.X = pos;
                labelTimeStopValue.Location = thePoint;
            });
        }

        /// <summary>
        /// Keeps the end strictly after the start. If the end falls to or before the start, the end
        /// slider moves to one minute after the start. Example: with open 08:00, close 15:00, start
        /// 300 (13:00) and end -150 (12:30), end becomes (13:00-15:00)+1 = -119, which is 13:01.
        /// That assignment raises ValueChanged again, and the check then passes.
        /// </summary>
        private void trackBarEndTime_ValueChanged(object sender, EventArgs e)
        {
            DateTime startTime = GuiEnvironment.GetMarketOpenLocalTime().AddMinutes(trackBarStartTime.Value);
            DateTime endTime = GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(trackBarEndTime.Value);

            if (startTime >= endTime)
            {
                trackBarEndTime.Value = (int)(startTime - GuiEnvironment.GetMarketCloseLocalTime()).TotalMinutes + 1 ;
            }

            SetEndTime();
        }

        /// <summary>
        /// Mirror rule for the start slider: a start at or past the end is pulled back to one
        /// minute before the end. Under the same hours, with end -120 (13:00) and start 330
        /// (13:30), start becomes 300-1 = 299, which is 12:59.
        /// </summary>
        private void trackBarStartTime_ValueChanged(object sender, EventArgs e)
        {
            DateTime startTime = GuiEnvironment.GetMarketOpenLocalTime().AddMinutes(trackBarStartTime.Value);
            DateTime endTime = GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(trackBarEndTime.Value);

            if (startTime >= endTime)
            {
                trackBarStartTime.Value = (int)(endTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes - 1;
            }

            SetStartTime();
        }

        /// <summary>
        /// Fills the lookup dictionaries and binds them to their combos; all of this must exist
        /// before LoadLocalStrategySettings assigns SelectedValue. The position-sizing change
        /// handler is called directly, since it has no _formLoaded guard, to set the units label
        /// and the order-maximum display for the initial selection.
        /// </summary>
        private void DoInitialFormSetup()
        {
            _entryLimitOffsetTypes.Add("$", TradeEntryLimitOffsetType.Dollars);
            _entryLimitOffsetTypes.Add("%", TradeEntryLimitOffsetType.Percent);

            comboBoxLimitOffsetType.DataSource = new BindingSource(_entryLimitOffsetTypes, null);
            comboBoxLimitOffsetType.DisplayMember = "Key";
            comboBoxLimitOffsetType.ValueMember = "Value";

            // Entry Order
            _positionSizingTypes.Add("Fixed Dollars", TradePositionSizing.FixedDollars);
            _positionSizingTypes.Add("Fixed Shares", TradePositionSizing.FixedShares);
            _positionSizingTypes.Add("Based on Stop Loss", TradePositionSizing.BasedOnStopLoss);

            comboBoxPositionSizing.DisplayMember = "Key";
            comboBoxPositionSizing.ValueMember = "Value";
            comboBoxPositionSizing.DataSource = new BindingSource(_positionSizingTypes, null);
            comboBoxPositionSizing_SelectedIndexChanged(this, new EventArgs());

            _entryOrderTypes.Add("Limit", TradeEntryType.Limit);
            _entryOrderTypes.Add("Market", TradeEntryType.Market);
            _entryOrderTypes.Add("Stop Limit", TradeEntryType.StopLimit);
            _entryOrderTypes.Add("Stop", TradeEntryType.Stop);

            comboBoxEntryOrder.DataSource = new BindingSource(_entryOrderTypes, null);
            comboBoxEntryOrder.DisplayMember = "Key";
            comboBoxEntryOrder.ValueMember = "Value";

            _entryLimitTypes.Add("Last Price", TradeEntryLimitReference.Last);
            _entryLimitTypes.Add("Filter", TradeEntryLimitReference.Filter);

            comboBoxLimitReference.DataSource = new BindingSource(_entryLimitTypes, null);
            comboBoxLimitReference.DisplayMember = "Key";
            comboBoxLimitReference.ValueMember = "Value";
            // The limit-reference combo is sized to the text "Last Price" plus 20 pixels.
            comboBoxLimitReference.Width = TextRenderer.MeasureText("Last Price", comboBoxLimitReference.Font).Width + 20;

            _exitOrderTypes.Add("None", TradeStopLossType.None);
            _exitOrderTypes.Add("Percent", TradeStopLossType.Percent);
            _exitOrderTypes.Add("Dollars", TradeStopLossType.Dollars);
            // Shown as "Filter" but stored as TradeStopLossType.Formula. Validation and the
            // formula-combo enabling both key on Formula.
            _exitOrderTypes.Add("Filter", TradeStopLossType.Formula);

            comboBoxStopLoss.DataSource = new BindingSource(_exitOrderTypes, null);
            comboBoxStopLoss.DisplayMember = "Key";
            comboBoxStopLoss.ValueMember = "Value";

            comboBoxTarget.DataSource = new BindingSource(_exitOrderTypes, null);
            comboBoxTarget.DisplayMember = "Key";
            comboBoxTarget.ValueMember = "Value";

            comboBoxTrailingStop.DataSource = new BindingSource(_exitOrderTypes, null);
            comboBoxTrailingStop.DisplayMember = "Key";
            comboBoxTrailingStop.ValueMember = "Value";


            // Plain strings, not bound. The strategy's TimeInForce text is matched against them
            // with FindString, and choosing GTD enables the good-for time boxes.
            comboBoxEntryTimeInForce.Items.Add("DAY");
            comboBoxEntryTimeInForce.Items.Add("GTD");
            comboBoxEntryTimeInForce.Items.Add("GTC");

            // Tooltips
            string tip = "When this option is selected, your exit orders will be placed relative to " +
                        "\nthe last price. When this is NOT selected, your exit orders will be placed " +
                        "\nrelative to the order price (including delta offset).";
            toolTip1.SetToolTip(checkBoxUseLastAsReference, tip);
        }

        /// <summary>
        /// Nothing is applied unless StrategyValid passes. With DialogResult set to OK, FormClosing
        /// skips its Cancel rollback. Existing alerts are stopped and restarted before
        /// UpdateStrategyFromForm copies the controls into the strategy.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (StrategyValid())
            {
                DialogResult = DialogResult.OK;

                // Restart the strategy after the user makes changes.
                if ((_tradingStrategy.MainAlerts != null))
                {
                    _tradingStrategy.MainAlerts.Stop();
                    _tradingStrategy.MainAlerts.Start();
                }

                UpdateStrategyFromForm();
                Close();
            }
        }

        /// <summary>
        /// Runs its checks in order and returns false at the first failure shown to the user. A
        /// zero Dollars or Percent stop-loss offset asks whether to go back: Yes returns false, No
        /// continues. A Formula stop loss or target needs a selected filter. Stop and Stop Limit
        /// entries need an entry-stop filter. Limit and Stop Limit entries with a Filter reference
        /// need an entry-limit filter. Each cast unboxes SelectedValue, so every enum combo must
        /// have a selection.
        /// </summary>
        private bool StrategyValid()
        {

            TradeStopLossType exitOrderTypem = (TradeStopLossType)comboBoxStopLoss.SelectedValue;

            if (exitOrderTypem == TradeStopLossType.Dollars || exitOrderTypem == TradeStopLossType.Percent)
            {
                if (numericUpDownStopOffset.Value == 0)
                {
                    if (MessageBox.Show("Stop Loss Offset is set to zero.  Do you want to change it?", "Stop Loss Offset Is Zero", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        return false;
                }
            }

            if (exitOrderTypem == TradeStopLossType.Formula)
            {
                if (comboBoxStopLossFormula.SelectedValue == null)
                {
                    MessageBox.Show("Stop Loss filter value not selected.  Select one before clicking OK.", "Stop Loss Filter Is Null", MessageBoxButtons.OK);
                    return false;
                }
            }

            exitOrderTypem = (TradeStopLossType)comboBoxTarget.SelectedValue;
            if (exitOrderTypem == TradeStopLossType.Formula)
            {
                if (comboBoxTargetFormula.SelectedValue == null)
                {
                    MessageBox.Show("Target filter value not selected.  Select one before clicking OK.", "Target Filter Is Null", MessageBoxButtons.OK);
                    return false;
                }
            }

            TradeEntryType entryOrderType = (TradeEntryType)comboBoxEntryOrder.SelectedValue;

            if (entryOrderType == TradeEntryType.StopLimit || entryOrderType == TradeEntryType.Stop)
            {
                if (comboBoxEntryStopFormula.SelectedValue == null)
                {
                    MessageBox.Show("Entry stop filter value not selected. Select one before clicking OK.", "Entry Stop Filter is Null", MessageBoxButtons.OK);
                    return false;
                }
            }

            TradeEntryLimitReference limitOrderType = (TradeEntryLimitReference)comboBoxLimitReference.SelectedValue;

            if (entryOrderType == TradeEntryType.StopLimit || entryOrderType == TradeEntryType.Limit)
            {
                if (limitOrderType == TradeEntryLimitReference.Filter)
                {
                    if (comboBoxEntryLimitFormula.SelectedValue == null)
                    {
                        MessageBox.Show("Entry limit filter value not selected. Select one before clicking OK.", "Entry Limit Filter is Null", MessageBoxButtons.OK);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the values first, then applies the enabled-state rules by direct calls, since the
        /// guarded change handlers skipped them while loading. Finally it repositions every slider
        /// value label for the loaded values.
        /// </summary>
        private void UpdateFormWithStrategyConfig()
        {
            LoadLocalStrategySettings();
            UpdateEntrySectionEnabledStatus();
            UpdateExitConfigStatus();
            UpdateLimitReferenceEnabledStatus();
            // Stop loss runs before trailing stop, so a saved strategy with both set keeps its
            // stop loss. This call forces the trailing combo to None, and the trailing update then
            // sees None.
            UpdateStopLossSectionEnabledStatus();
            UpdateTrailingStopEnabledStatus();
            UpdateTargetSectionEnabledStatus();

            SetTimeAfterEntryExit();
            SetTimeStop();
            SetStartTime();
            SetEndTime();
            SetDailyExitDays();
        }

        /// <summary>
        /// Copies each strategy property into its control, the inverse of UpdateStrategyFromForm.
        /// Several numbers are clamped first, because TrackBar.Value and NumericUpDown.Value throw
        /// when given a value outside Minimum..Maximum.
        /// </summary>
        private void LoadLocalStrategySettings()
        {
            textBoxName.Text = _tradingStrategy.Name;
            radioButtonGoLong.Checked = _tradingStrategy.Long;
            checkBoxCFDEnabled.Checked = _tradingStrategy.CfdEnabled;

            checkBoxUseLastAsReference.Checked = _tradingStrategy.UseLastAsReference;
            // Short is set as well as Long, so exactly one of the pair ends up checked.
            radioButtonGoShort.Checked = !_tradingStrategy.Long;
            checkBoxOneTradePerSymbol.Checked = _tradingStrategy.OneDailyChancePerSymbol;
            checkBoxSendWhenHoldingsExist.Checked = _tradingStrategy.AllowDuplicateOrders;
            checkBoxUseCustomRoute.Checked = _tradingStrategy.UseCustomRoute;
            textBoxRoute.Text = _tradingStrategy.Route;
            textBoxContra.Text = _tradingStrategy.Contra;
            checkBoxUseOrderThrottle.Checked = _tradingStrategy.UseOrderThrottle;
            // The throttle flag is stored as a bool and shown as one of the combo's two strings.
            comboBoxThrottleType.Text = _tradingStrategy.UseSentOrderThrottling ? "sending" : "filling";
            numericUpDownOrderLimit.Value = _tradingStrategy.MaxDailyOrders;

            comboBoxPositionSizing.SelectedValue = _tradingStrategy.PositionSizing;
            numericUpDownRiskUnits.Value = _tradingStrategy.PositionSizeValue;

            comboBoxEntryOrder.SelectedValue = _tradingStrategy.TradeEntryType;
            comboBoxLimitReference.SelectedValue = _tradingStrategy.TradeEntryLimitReference;
            // The designer creates this combo disabled, and it is enabled here before the saved
            // value is selected. FindString returns -1 when no item starts with the saved text,
            // which leaves nothing selected.
            comboBoxEntryTimeInForce.Enabled = true;
            comboBoxEntryTimeInForce.SelectedIndex = comboBoxEntryTimeInForce.FindString(_tradingStrategy.TimeInForce);
            // Capped at 23400 seconds, and the cap is written back to the strategy. The cap keeps
            // both boxes in range: 23400/60 = 390 equals the minutes box's maximum, and the
            // remainder is always 0..59. Example: 125 seconds shows as 2 minutes and 5 seconds.
            if(_tradingStrategy.LimitGoodForSeconds > 23400)
                _tradingStrategy.LimitGoodForSeconds = 23400;
            numericUpDownGoodForSeconds.Value = _tradingStrategy.LimitGoodForSeconds % 60;
            numericUpDownGoodForMinutes.Value = _tradingStrategy.LimitGoodForSeconds / 60;
            numericUpDownLimitOffset.Value = _tradingStrategy.LimitOrderOffset;
            comboBoxLimitOffsetType.SelectedValue = _tradingStrategy.LimitOffsetType;

            comboBoxStopLoss.SelectedValue = _tradingStrategy.StopLossType;
            numericUpDownStopOffset.Value = _tradingStrategy.StopLossOffset;

            comboBoxTarget.SelectedValue = _tradingStrategy.TargetType;
            numericUpDownTargetOffset.Value = _tradingStrategy.TargetOffset;

            comboBoxTrailingStop.SelectedValue = _tradingStrategy.TrailingStopType;
            numericUpDownTrailingStopOffset.Value = _tradingStrategy.TrailingStopOffset;

            // Hold Time tab
            if(_tradingStrategy.TimeStopType == TradeTimeStopType.TimeOfDay)
                rdoExitTimeOfDay.Checked = true;
            else if (_tradingStrategy.TimeStopType == TradeTimeStopType.AtCloseDays)
                rdoExitAtMarketClose.Checked = true;
            else if (_tradingStrategy.TimeStopType == TradeTimeStopType.AtOpenDays)
                rdoExitTimeAtTheOpen.Checked = true;
            else if (_tradingStrategy.TimeStopType == TradeTimeStopType.TimeAfterSignal)
                rdoExitTimeMinutesAfter.Checked = true;

            // Set after the chain above so that the None radio reflects the saved type. A type
            // matching none of the branches leaves the designer's default, minutes after entry,
            // checked.
            rdoNoTimeStop.Checked = (_tradingStrategy.TimeStopType == TradeTimeStopType.None);

            trackBarTimeAfterEntry.Value = _tradingStrategy.TimeStopDuration;

            // The saved time stop is in minutes after open. Subtracting 390 gives the slider's
            // negative offset, so 360 becomes -30, which is then clamped to the slider range.
            // UpdateStrategyFromForm adds the 390 back.
            int reverseClose = _tradingStrategy.TimeStopMinutesAfterOpen - 390;

            if (reverseClose > trackBarTimeStop.Maximum)
                trackBarTimeStop.Value = trackBarTimeStop.Maximum;     
            else if (reverseClose < trackBarTimeStop.Minimum)
                trackBarTimeStop.Value = trackBarTimeStop.Minimum;
            else
                trackBarTimeStop.Value = reverseClose;

            // Days are clamped to the slider's 1..29 range.
            if (_tradingStrategy.TimeStopDays > trackBarDailyExitDays.Maximum)
                trackBarDailyExitDays.Value = trackBarDailyExitDays.Maximum;
            else if (_tradingStrategy.TimeStopDays < trackBarDailyExitDays.Minimum)
                trackBarDailyExitDays.Value = trackBarDailyExitDays.Minimum;
            else
                trackBarDailyExitDays.Value = _tradingStrategy.TimeStopDays;

            //  Based on open and close of market
            int minutes = _tradingStrategy.StartTimeMinutesFromOpen;            
            // Start is stored as minutes after open, which is the slider's own scale.
            if (minutes < trackBarStartTime.Minimum)
                trackBarStartTime.Value = trackBarStartTime.Minimum;                
            else if (minutes > trackBarStartTime.Maximum )                           
                trackBarStartTime.Value = trackBarStartTime.Maximum;                
            else            
                trackBarStartTime.Value = minutes;                         

            // End is stored as a positive count of minutes before close and negated for the
            // slider, so 15 becomes -15.
            minutes = -_tradingStrategy.EndTimeMinutesFromClose;            
            if (minutes < trackBarEndTime.Minimum)            
                trackBarEndTime.Value = trackBarEndTime.Minimum;                
            else if (minutes > trackBarEndTime.Maximum)            
                trackBarEndTime.Value = trackBarEndTime.Maximum;                
            else            
                trackBarEndTime.Value = minutes;                

            SetFormAccountStatus();            
        }

        /// <summary>
        /// Writes the account line in one of four forms. With profiles in use it shows the profile
        /// name. With no account name it shows "None" in red. When the account's broker reports
        /// connected it shows the account's DisplayName. Otherwise it shows the saved name plus a
        /// not-connected note in red.
        /// </summary>
        private void SetFormAccountStatus()
        {
            // Custom Profile: if the strategy is using profiles, modify the label
            if (_tradingStrategy.UsingProfiles)
            {
                labelCurrentAccount.Text = "Profile: " + _tradingStrategy.AllocationProfile;
                labelCurrentAccount.ForeColor = SystemColors.ControlText;
                return;
            }

            if (string.IsNullOrEmpty(_tradingStrategy.AccountName))
            {
                labelCurrentAccount.Text = "None";
                labelCurrentAccount.ForeColor = Color.Red;
                return;
            }

            // ST-1986 Verify broker is connected for display account name
            if (_tradingStrategy.Account != null && _tradingStrategy.Account.Broker != null && _tradingStrategy.Account.Broker.IsConnected())
            {
                labelCurrentAccount.Text = "Account: " + _tradingStrategy.Account.DisplayName;
                labelCurrentAccount.ForeColor = SystemColors.ControlText;
            }
            else
            {
                labelCurrentAccount.Text = "Account: " + _tradingStrategy.AccountName + " - Broker not connected";
                labelCurrentAccount.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Minutes from today's market open to the time of day in date; the date part is replaced
        /// by ServerFormats.Now's date. The int cast truncates seconds, so 09:15:40 against an
        /// 08:00 open gives 75.
        /// </summary>
        private int GetMinutesFromOpen(DateTime date)
        {
            DateTime marketOpen = GuiEnvironment.GetMarketOpenLocalTime();
            DateTime dtFullDate = new DateTime(ServerFormats.Now.Year, ServerFormats.Now.Month, ServerFormats.Now.Day, date.Hour, date.Minute, date.Second);
            TimeSpan timeSpan = dtFullDate - marketOpen;
            return (int)timeSpan.TotalMinutes;
        }

        /// <summary>
        /// Minutes from market close to the time of day in date, placed on the close's own date.
        /// The result is negative before the close; for example, 14:45 against a 15:00 close gives
        /// -15.
        /// </summary>
        private int GetMinutesFromClose(DateTime date)
        {
            DateTime marketClose = GuiEnvironment.GetMarketCloseLocalTime();
            DateTime dtFullDate = new DateTime(marketClose.Year, marketClose.Month, marketClose.Day, date.Hour, date.Minute, date.Second);
            TimeSpan timeSpan = dtFullDate - GuiEnvironment.GetMarketCloseLocalTime();
            return (int)timeSpan.TotalMinutes;
        }

        /// <summary>
        /// Writes every control back into the strategy, mirroring LoadLocalStrategySettings. Enum
        /// combos are unboxed directly from SelectedValue. Formula combos are cast with (string),
        /// so a combo with no selection stores null.
        /// </summary>
        private void UpdateStrategyFromForm()
        {
            _tradingStrategy.Name = textBoxName.Text;
            _tradingStrategy.Long = radioButtonGoLong.Checked;
            _tradingStrategy.CfdEnabled = checkBoxCFDEnabled.Checked;

            _tradingStrategy.UseLastAsReference = checkBoxUseLastAsReference.Checked;

            _tradingStrategy.OneDailyChancePerSymbol = checkBoxOneTradePerSymbol.Checked;
            _tradingStrategy.AllowDuplicateOrders = checkBoxSendWhenHoldingsExist.Checked;
            _tradingStrategy.UseOrderThrottle = checkBoxUseOrderThrottle.Checked;
            _tradingStrategy.UseSentOrderThrottling = comboBoxThrottleType.Text == "sending";
            _tradingStrategy.MaxDailyOrders = (int)numericUpDownOrderLimit.Value;
            _tradingStrategy.UseCustomRoute = checkBoxUseCustomRoute.Checked;
            _tradingStrategy.Route = textBoxRoute.Text;
            _tradingStrategy.Contra = textBoxContra.Text;

            _tradingStrategy.PositionSizing = (TradePositionSizing)comboBoxPositionSizing.SelectedValue;
            _tradingStrategy.PositionSizeValue = numericUpDownRiskUnits.Value;

            _tradingStrategy.TradeEntryType = (TradeEntryType)comboBoxEntryOrder.SelectedValue;
            _tradingStrategy.TradeEntryLimitReference = (TradeEntryLimitReference)comboBoxLimitReference.SelectedValue;
            _tradingStrategy.EntryStopOrderFilter = (string)comboBoxEntryStopFormula.SelectedValue;
            _tradingStrategy.LimitOrderFilter = (string)comboBoxEntryLimitFormula.SelectedValue;
            _tradingStrategy.TimeInForce = comboBoxEntryTimeInForce.GetItemText(comboBoxEntryTimeInForce.SelectedItem);

            // Minutes and seconds recombine, so 2 and 5 give 125. The total is capped at 23400, as
            // on load.
            int numSeconds = (int)numericUpDownGoodForSeconds.Value + ((int)numericUpDownGoodForMinutes.Value * 60);
            if(numSeconds > 23400)
                numSeconds = 23400;

            _tradingStrategy.LimitGoodForSeconds = numSeconds;
            _tradingStrategy.LimitOrderOffset = numericUpDownLimitOffset.Value;
            _tradingStrategy.LimitOffsetType = (TradeEntryLimitOffsetType)comboBoxLimitOffsetType.SelectedValue;


            _tradingStrategy.StopLossType = (TradeStopLossType)comboBoxStopLoss.SelectedValue;
            _tradingStrategy.StopLossFilter = (string)comboBoxStopLossFormula.SelectedValue;
            _tradingStrategy.StopLossOffset = numericUpDownStopOffset.Value;

            _tradingStrategy.TargetType = (TradeStopLossType)comboBoxTarget.SelectedValue;
            _tradingStrategy.TargetFilter = (string)comboBoxTargetFormula.SelectedValue;
            _tradingStrategy.TargetOffset = numericUpDownTargetOffset.Value;

            _tradingStrategy.TrailingStopType = (TradeStopLossType)comboBoxTrailingStop.SelectedValue;
            _tradingStrategy.TrailingStopFilter = (string)comboBoxTrailingStopFormula.SelectedValue;
            _tradingStrategy.TrailingStopOffset = numericUpDownTrailingStopOffset.Value;

            // Hold Time tab
            _tradingStrategy.StartTimeMinutesFromOpen = trackBarStartTime.Value;
            _tradingStrategy.EndTimeMinutesFromClose = -trackBarEndTime.Value;

            // Only the At Time choice recomputes TimeStopMinutesAfterOpen, as the inverse of the
            // load: slider -30 gives 360. Other choices leave the stored value unchanged.
            if (rdoExitTimeOfDay.Checked)
            {
                _tradingStrategy.TimeStopType = TradeTimeStopType.TimeOfDay;
                _tradingStrategy.TimeStopMinutesAfterOpen = 390 + trackBarTimeStop.Value;
            }
            else if (rdoExitTimeAtTheOpen.Checked)
            {
                _tradingStrategy.TimeStopType = TradeTimeStopType.AtOpenDays;
            }
            else if (rdoExitAtMarketClose.Checked)
            {
                _tradingStrategy.TimeStopType = TradeTimeStopType.AtCloseDays;
            }
            else if (rdoExitTimeMinutesAfter.Checked)
            {
                _tradingStrategy.TimeStopType = TradeTimeStopType.TimeAfterSignal;
            }
            else if (rdoNoTimeStop.Checked)
            {
                _tradingStrategy.TimeStopType = TradeTimeStopType.None;
            }

            // Duration and days are saved whichever exit is chosen, so they reload unchanged if
            // the user switches back later.
            _tradingStrategy.TimeStopDuration = trackBarTimeAfterEntry.Value;
            _tradingStrategy.TimeStopDays = trackBarDailyExitDays.Value;
        }                          

        /// <summary>
        /// The rollback of alert edits happens in FormClosing, which reads this Cancel result.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Opens the collaboration dialog seeded with the current alert config, with a warning flag
        /// when that config uses a private symbol list. On OK it remembers the first pre-edit
        /// config for Cancel, stops and drops the old alerts, builds new alerts from the edited
        /// string and reloads the summary. Any other dialog result changes nothing.
        /// </summary>
        private void buttonCollaborate_Click(object sender, EventArgs e)
        {
            CollaborateForm collaborateForm = new CollaborateForm();
            string configString = "";

            // copied from FormSignalStrategy.cs
            if (TradingStrategy != null && (TradingStrategy.MainAlerts != null))
            {
                collaborateForm.ConfigString = TradingStrategy.MainAlerts.Config;
                configString = TradingStrategy.MainAlerts.Config;

                // The ?. operator yields null when there is no symbol-list cache manager, and that
                // null is passed on to the private-list check.
                List<SymbolListsCacheManager.SymbolListInfo> symbolLists = GuiEnvironment.GetSymbolListsCacheManager(_connectionMaster)?.GetSymbolLists();

                //  Check for any private symbol lists in the strategy
                collaborateForm.ShowWarning = HandlesStrategyUtils.StrategyConfigContainsPrivateList(TradingStrategy.MainAlerts.Config, symbolLists);
            }
                        
            collaborateForm.ShowDialog();

            if (collaborateForm.DialogResult == DialogResult.OK)
            {
                // Only the first accepted edit records the original config. An empty string
                // becomes null, meaning there were no alerts to restore.
                if (!_configChanged)
                {
                    _configChanged = true;

                    if (configString == "")
                        _originalConfig = null;
                    else
                        _originalConfig = configString;
                }

                // The edited config passes through TradingStrategy.MakeConfigStringEdits before
                // new alerts are requested from it.
                string newStratConfig = TradingStrategy.MakeConfigStringEdits(collaborateForm.ConfigString);

                // Since the user changed the config values, stop the existing strategy and re-download the config with the new strategy.
                // The MainAlerts (AlertPointFeedManager) are essentially built to be one-time use. There's no stopping the strategy and then starting a new one.
                if (TradingStrategy != null && (TradingStrategy.MainAlerts != null))
                {
                    TradingStrategy.MainAlerts.Stop();
                    TradingStrategy.MainAlerts = null;
                }

                // Assigned whether or not alerts existed before, so a strategy can gain alerts
                // here.
                TradingStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStratConfig);

                RetrieveStrategySummary();

                // new strat does not have a name, give it the window name
                if (textBoxName.Text == "")
                    textBoxName.Text = GuiEnvironment.GetWindowName(collaborateForm.ConfigString);
            }
        }

        /// <summary>
        /// Shows the start as open plus the slider minutes and centres the label over the thumb;
        /// for example, value 90 with an 08:00 open shows 09:30.
        /// </summary>
        private void SetStartTime()
        {
            this.InvokeIfRequired(() => {
                DateTime lookBackTime = GuiEnvironment.GetMarketOpenLocalTime().AddMinutes(trackBarStartTime.Value);
                labelStartTimeValue.Text = lookBackTime.ToShortTimeString();
                SizeF length = this.CreateGraphics().MeasureString(labelStartTimeValue.Text, this.Font);

                double percent = ((double)trackBarStartTime.Value - (double)trackBarStartTime.Minimum) /
            (double)((double)trackBarStartTime.Maximum - (double)trackBarStartTime.Minimum);

                // The left edge of the slider hardware isn't where the visual slider starts. 
                // There's a 15 pixel gap. This calculation compensates for that gap.
                int pos = ((int)Math.Round((trackBarStartTime.Right - TRACKBAR_TICK_HORIZONTAL_BORDER -
                    trackBarStartTime.Left - TRACKBAR_TICK_HORIZONTAL_BORDER) * percent, 0) + trackBarStartTime.Left + TRACKBAR_TICK_HORIZONTAL_BORDER - (int)(length.Width / 2));

                Point thePoint;
                thePoint = labelStartTimeValue.Location;
                thePoint.X = pos;
                labelStartTimeValue.Location = thePoint;
            });
        }

        /// <summary>
        /// Both Scroll and ValueChanged lead to SetStartTime, so the label follows drags as well as
        /// programmatic moves.
        /// </summary>
        private void trackBarStartTime_Scroll(object sender, EventArgs e)
        {
            SetStartTime();
        }

        /// <summary>
        /// Shows the end as close plus the slider's non-positive minutes and centres the label over
        /// the thumb; for example, -60 with a 15:00 close shows 14:00.
        /// </summary>
        private void SetEndTime()
        {
            this.InvokeIfRequired(() => {
                DateTime lookBackTime = GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(trackBarEndTime.Value);

                labelEndTimeValue.Text = lookBackTime.ToShortTimeString();
                SizeF length = this.CreateGraphics().MeasureString(labelEndTimeValue.Text, this.Font);

                double percent = ((double)trackBarEndTime.Value - (double)trackBarEndTime.Minimum) /
            (double)((double)trackBarEndTime.Maximum - (double)trackBarEndTime.Minimum);

                // The left edge of the slider hardware isn't where the visual slider starts. 
                // There's a 15 pixel gap. This calculation compensates for that gap.
                int pos = ((int)Math.Round((trackBarEndTime.Right - TRACKBAR_TICK_HORIZONTAL_BORDER -
                    trackBarEndTime.Left - TRACKBAR_TICK_HORIZONTAL_BORDER) * percent, 0) + trackBarEndTime.Left + TRACKBAR_TICK_HORIZONTAL_BORDER - (int)(length.Width / 2));

                Point thePoint;
                thePoint = labelEndTimeValue.Location;
                thePoint.X = pos;
                labelEndTimeValue.Location = thePoint;
            });
        }

        private void trackBarEndTime_Scroll(object sender, EventArgs e)
        {
            SetEndTime();
        }

        /// <summary>
        /// All four radio handlers rerun the same full exit refresh. rdoNoTimeStop has no handler,
        /// but checking it unchecks whichever of these was set, which raises that radio's handler.
        /// </summary>
        private void rdoExitTimeMinutesAfter_CheckedChanged(object sender, EventArgs e)
        {
            UpdateExitConfigStatus();
        }

        private void rdoExitTAtTheClose_CheckedChanged(object sender, EventArgs e)
        {
            UpdateExitConfigStatus();
        }

        private void rdoExitTimeAtTheOpen_CheckedChanged(object sender, EventArgs e)
        {
            UpdateExitConfigStatus();
        }

        private void rdoExitTimeFutureClose_CheckedChanged(object sender, EventArgs e)
        {
            UpdateExitConfigStatus();
        }
        
        /// <summary>
        /// Skipped until _formLoaded, so binding and loading don't run the enable rules on half-set
        /// controls.
        /// </summary>
        private void comboBoxEntryOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_formLoaded)
                UpdateEntrySectionEnabledStatus();
            }

        /// <summary>
        /// Enables only the entry fields the chosen order type uses. Market enables none. Stop
        /// enables only the entry-stop filter. Limit and Stop Limit enable the limit reference,
        /// then either the limit filter (Filter reference) or the offset with its $/% unit (Last
        /// Price reference). Stop Limit also keeps the entry-stop filter on.
        /// </summary>
        private void UpdateEntrySectionEnabledStatus()
            {
            TradeEntryType entryOrderType = (TradeEntryType)comboBoxEntryOrder.SelectedValue;

            if (entryOrderType == TradeEntryType.Market)
            {
                comboBoxLimitReference.Enabled = false;
                numericUpDownLimitOffset.Enabled = false;
                comboBoxLimitOffsetType.Enabled = false;
                comboBoxEntryLimitFormula.Enabled = false;
                comboBoxEntryStopFormula.Enabled = false;
            }
            else if (entryOrderType == TradeEntryType.Stop)
            {
                comboBoxLimitReference.Enabled = false;
                numericUpDownLimitOffset.Enabled = false;
                comboBoxLimitOffsetType.Enabled = false;
                comboBoxEntryStopFormula.Enabled = true;
                comboBoxEntryLimitFormula.Enabled = false;
            }
            else if (entryOrderType == TradeEntryType.StopLimit)
            {
                comboBoxLimitReference.Enabled = true;
                numericUpDownLimitOffset.Enabled = true;
                comboBoxLimitOffsetType.Enabled = true;
                comboBoxEntryStopFormula.Enabled = true;

                // Avoid limit enabled with no filter values available, which leads to a null exception when the strategy is started
                if ((TradeEntryLimitReference)comboBoxLimitReference.SelectedValue == TradeEntryLimitReference.Filter)
                {
                    comboBoxEntryLimitFormula.Enabled = true;
                    comboBoxLimitOffsetType.Enabled = false;
                    numericUpDownLimitOffset.Enabled = false;
                }
                else
                {
                    comboBoxEntryLimitFormula.Enabled = false;
                    comboBoxLimitOffsetType.Enabled = true;
                    numericUpDownLimitOffset.Enabled = true;
                }
            }
            else if (entryOrderType == TradeEntryType.Limit)
            {
                comboBoxLimitReference.Enabled = true;
                numericUpDownLimitOffset.Enabled = true;
                comboBoxLimitOffsetType.Enabled = true;
                comboBoxEntryStopFormula.Enabled = false;

                // Avoid limit enabled with no filter values available, which leads to a null exception when the strategy is started
                if ((TradeEntryLimitReference)comboBoxLimitReference.SelectedValue == TradeEntryLimitReference.Filter)
                {
                    comboBoxEntryLimitFormula.Enabled = true;
                    comboBoxLimitOffsetType.Enabled = false;
                    numericUpDownLimitOffset.Enabled = false;
                }
                else
                {
                    comboBoxEntryLimitFormula.Enabled = false;
                    comboBoxLimitOffsetType.Enabled = true;
                    numericUpDownLimitOffset.Enabled = true;
                }
            }
        }



        /// <summary>
        /// Guarded by _formLoaded; UpdateFormWithStrategyConfig sets the initial state.
        /// </summary>
        private void comboBoxStopLoss_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_formLoaded)
                UpdateStopLossSectionEnabledStatus();
            }

        /// <summary>
        /// Stop loss and trailing stop exclude each other. Any stop loss other than None shows the
        /// red Disabled label on the trailing stop and forces the trailing combo to None;
        /// FindString("None") finds the "None" key, the only key starting with that text. That
        /// selection fires the trailing handler, which sees None and only hides the stop-loss
        /// Disabled label, so the pair settles. The formula combo is live only for Filter, and the
        /// offset only for Percent or Dollars.
        /// </summary>
        private void UpdateStopLossSectionEnabledStatus()
            {
            TradeStopLossType stopLossOrderType = (TradeStopLossType)comboBoxStopLoss.SelectedValue;            

            if (stopLossOrderType != TradeStopLossType.None)
                {
                lblStopLossDisabled.Visible = false;
                lblTrailingStopDisabled.Visible = true;
                comboBoxTrailingStop.SelectedIndex = comboBoxTrailingStop.FindString(TradeStopLossType.None.ToString());
                }
            else
                {
                lblTrailingStopDisabled.Visible = false;
                }

            comboBoxStopLossFormula.Enabled = stopLossOrderType == TradeStopLossType.Formula;

            numericUpDownStopOffset.Enabled = (stopLossOrderType != TradeStopLossType.None && stopLossOrderType != TradeStopLossType.Formula);
        }

        private void comboBoxTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_formLoaded)
                UpdateTargetSectionEnabledStatus();
                }

        /// <summary>
        /// The target has no exclusion rule; only its formula and offset enabling follow the chosen
        /// type.
        /// </summary>
        private void UpdateTargetSectionEnabledStatus()
                {
            TradeStopLossType stopLossOrderType = (TradeStopLossType)comboBoxTarget.SelectedValue;

            comboBoxTargetFormula.Enabled = stopLossOrderType == TradeStopLossType.Formula;
            numericUpDownTargetOffset.Enabled = (stopLossOrderType != TradeStopLossType.None && stopLossOrderType != TradeStopLossType.Formula);
        }

        private void comboBoxTrailingStop_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_formLoaded)
                UpdateTrailingStopEnabledStatus();
            }

        /// <summary>
        /// Mirror of the stop-loss rule. Any trailing type other than None marks the stop loss
        /// Disabled and resets its combo to None, and that combo's handler then only hides the
        /// trailing Disabled label.
        /// </summary>
        private void UpdateTrailingStopEnabledStatus()
            {
            TradeStopLossType stopLossOrderType = (TradeStopLossType)comboBoxTrailingStop.SelectedValue;

            if (stopLossOrderType != TradeStopLossType.None)
            {
                lblStopLossDisabled.Visible = true;
                lblTrailingStopDisabled.Visible = false;
                comboBoxStopLoss.SelectedIndex = comboBoxStopLoss.FindString(TradeStopLossType.None.ToString());
            }
            else
            {
                lblStopLossDisabled.Visible = false;
            }

            comboBoxTrailingStopFormula.Enabled = stopLossOrderType == TradeStopLossType.Formula;

            numericUpDownTrailingStopOffset.Enabled = (stopLossOrderType != TradeStopLossType.None && stopLossOrderType != TradeStopLossType.Formula);
            }      

        private void comboBoxLimitReference_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_formLoaded)
                UpdateLimitReferenceEnabledStatus();
            }

        /// <summary>
        /// Splits the limit inputs by reference. Filter enables the limit formula and disables the
        /// offset and its unit; Last Price does the reverse. The entry order type is not consulted
        /// here.
        /// </summary>
        private void UpdateLimitReferenceEnabledStatus()
        {
            TradeEntryLimitReference limitOrderType = (TradeEntryLimitReference)comboBoxLimitReference.SelectedValue;

            comboBoxEntryLimitFormula.Enabled = limitOrderType == TradeEntryLimitReference.Filter;
            comboBoxLimitOffsetType.Enabled = !comboBoxEntryLimitFormula.Enabled;
            numericUpDownLimitOffset.Enabled = !comboBoxEntryLimitFormula.Enabled;
            }

        /// <summary>
        /// Opens the scan configuration window on the current alert config, or an empty one when
        /// there are no alerts. Unless the user cancels, it records the pre-edit config once,
        /// builds new alerts from the resulting strategy, reloads the icon summary and fills a
        /// blank name from the window name.
        /// </summary>
        private void buttonConfigureStrategy_Click(object sender, EventArgs e)
        {
            string initialConfig = "";
            
            // do we have an existing sig strategy?
            if (_tradingStrategy != null && (_tradingStrategy.MainAlerts != null))
            {
                initialConfig = _tradingStrategy.MainAlerts.Config;
            }
            
            // Configure the strategy
            ConfigWindowWrapper strategyConfig = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Scan, _connectionMaster);
            strategyConfig.InitialConfig = initialConfig;
            strategyConfig.ShowIt();

            // The user didn't click cancel
            if(!strategyConfig.Canceled)
            {
                // First output from this window. Store to reset later if user closes window without clicking Ok
                if (!_configChanged)
                {
                    _configChanged = true;

                    if (initialConfig == "")
                        _originalConfig = null;
                    else
                        _originalConfig = initialConfig;
                }

                string newStratConfig = strategyConfig.Strategy.MakeConfigString();

                // Make sure we don't include the content lines
                newStratConfig = TradingStrategy.MakeConfigStringEdits(newStratConfig);

                // Since the user changed the config values, stop the existing strategy and re-download the config with the new strategy.
                // The MainAlerts (AlertPointFeedManager) are essentially built to be one-time use. There's no stopping the strategy and then starting a new one.
                if (_tradingStrategy != null && (_tradingStrategy.MainAlerts != null))
                {
                    // The old alerts are stopped and dropped before new ones are requested.
                    _tradingStrategy.MainAlerts.Stop();
                    _tradingStrategy.MainAlerts = null;
                    _tradingStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStratConfig);
                }
                else
                {
                    // brand new strat - set for sig strat default configs
                    TradingStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStratConfig);      
                }

                // Update the pictures in the display
                RetrieveStrategySummary();

                // new strategy, give it the window name if no name defined
                if (textBoxName.Text == "")
                    textBoxName.Text = GuiEnvironment.GetWindowName(strategyConfig.Strategy.MakeConfigString());
            }
        }
        #region Options

        /// <summary>
        /// Sets the value label's text to match the sizing mode and refreshes the order-maximum
        /// display. The enum cast throws when SelectedValue is null, and the catch absorbs any
        /// failure here.
        /// </summary>
        private void comboBoxPositionSizing_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // This section largely revolves around the descriptions that are in use.
                // The labels are the same for all the edits. They're what the labels were before this.
                TradePositionSizing sizing = (TradePositionSizing)comboBoxPositionSizing.SelectedValue;
                // ST-1923 position sizing string to be Risk Value 
                if (sizing == TradePositionSizing.BasedOnStopLoss)                
                    labelRiskUnits.Text = "Risk Value";                 
                else if (sizing == TradePositionSizing.FixedDollars)
                    labelRiskUnits.Text = "Dollars";
                else if (sizing == TradePositionSizing.FixedShares)
                    labelRiskUnits.Text = "Shares";
                UpdateOrderMaximumsControl();
            }
            catch (Exception ex)
            {
                // It isn't critical if this part of the GUI doesn't work.
                // No need to stop the entire GUI for this.
                string stackTrace = ex.StackTrace;  // Just for the debugger.
            }
        }

        /// <summary>
        /// The route text box is editable only while the custom-route box is checked. The designer
        /// creates it disabled.
        /// </summary>
        private void checkBoxUseCustomRoute_CheckedChanged(object sender, EventArgs e)
        {
            textBoxRoute.Enabled = checkBoxUseCustomRoute.Checked;
        }
                        
        private void TradingStrategyForm_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the account/profile dialog on the current choices. On OK it copies the profile,
        /// the profile flag and the account back. When profiles are on, it also sets the broker to
        /// the first Robot.BROKERS entry whose InternalCode() is "IBR"; First throws if there is
        /// none. Finally it refreshes the account label.
        /// </summary>
        private void buttonAllocations_Click(object sender, EventArgs e)
        {
            AllocationForm frmAllocations = new AllocationForm()
            {
                Accounts = _accounts,
                Account = _tradingStrategy.Account,
                AllocationProfiles = Robot.ALLOCATION_PROFILES,
                AllocationProfile = _tradingStrategy.AllocationProfile,
                UseProfiles = _tradingStrategy.UsingProfiles
            };

            if (frmAllocations.ShowDialog() == DialogResult.OK)
            {
                _tradingStrategy.AllocationProfile = frmAllocations.AllocationProfile;                
                _tradingStrategy.UsingProfiles = frmAllocations.UseProfiles;
                _tradingStrategy.Account = frmAllocations.Account;                

                // needed to avoid null references
                if (frmAllocations.UseProfiles)                
                    _tradingStrategy.Broker = Robot.BROKERS.First(x => x.InternalCode() == "IBR");

                SetFormAccountStatus();
            }
        }

        /// <summary>
        /// Applies GuiEnvironment.FontSettings to the form and the slider-related labels and
        /// radios. The order-maximum status font grows by as many points as the configured size
        /// exceeds DEFAULT_FONTSIZE; for example, 2 points larger gives OrigStatusFontSize+2 in
        /// bold. A font of the same size or smaller leaves it unchanged.
        /// </summary>
        public void selectTheFont()
        {
            this.Font = GuiEnvironment.FontSettings;
            lblStartTime.Font = GuiEnvironment.FontSettings;
            lblEndtime.Font = GuiEnvironment.FontSettings;
            labelStartTimeMin.Font = GuiEnvironment.FontSettings;
            labelEndTimeMax.Font = GuiEnvironment.FontSettings;
            lblLookBackDate.Font = GuiEnvironment.FontSettings;
            labelEndTimeMin.Font = GuiEnvironment.FontSettings;
            labelEndTimeValue.Font = GuiEnvironment.FontSettings;
            labelStartTimeMax.Font = GuiEnvironment.FontSettings;
            rdoNoTimeStop.Font = GuiEnvironment.FontSettings;
            rdoExitTimeMinutesAfter.Font = GuiEnvironment.FontSettings;
            rdoExitTimeOfDay.Font = GuiEnvironment.FontSettings;
            label11.Font = GuiEnvironment.FontSettings;
            rdoExitTimeAtTheOpen.Font = GuiEnvironment.FontSettings;
            rdoExitAtMarketClose.Font = GuiEnvironment.FontSettings;
            labelTimeAfterEntryMin.Font = GuiEnvironment.FontSettings;
            labelTimeAfterEntryValue.Font = GuiEnvironment.FontSettings;
            labelTimeAfterEntryMax.Font = GuiEnvironment.FontSettings;
            labelTimeStopMin.Font = GuiEnvironment.FontSettings;
            labelTimeStopValue.Font = GuiEnvironment.FontSettings;
            labelTimeStopMax.Font = GuiEnvironment.FontSettings;
            labelDaysLater.Font = GuiEnvironment.FontSettings;
            labelDaysLaterMin.Font = GuiEnvironment.FontSettings;
            labelDaysLaterMax.Font = GuiEnvironment.FontSettings;

            float orderMaximumControOffsetSize = GuiEnvironment.FontSettings.Size - GuiEnvironment.DEFAULT_FONTSIZE;

            if (orderMaximumControOffsetSize > 0)
            {
                orderMaxControl1.StatusFont = new Font(orderMaxControl1.StatusFont.FontFamily,
                orderMaxControl1.OrigStatusFontSize + orderMaximumControOffsetSize,
                FontStyle.Bold);
            }
        }

        #endregion  

        // Put this in the FormClosing event so it handles ESC, clicking the X, etc.
        private void TradingStrategyForm_FormClosing(object sender, FormClosingEventArgs e)
        {            
            // Cancel button clicked
            if (this.DialogResult == DialogResult.Cancel)
            {
                //  Return the strategy to it's original from before the config was edited
                if (_configChanged)
                {                    
                    // Runs only on Cancel with a changed config. The edited alerts are stopped and
                    // dropped, then rebuilt from _originalConfig when there was one, so the
                    // strategy ends with its pre-edit alerts or with none. Closing with OK skips
                    // all of this.
                    if ((_tradingStrategy != null) && (_tradingStrategy.MainAlerts != null))
                    {
                        _tradingStrategy.MainAlerts.Stop();
                        _tradingStrategy.MainAlerts = null;

                        if (_originalConfig != null)
                            _tradingStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(_originalConfig);
                    }
                }
            }            
        }

        /// <summary>
        /// Steps one tab back in the fixed order Configuration, Entry Time, Order Details, Risk
        /// Mgmt, Hold Time. On Configuration it stays where it is.
        /// </summary>
        private void buttonPrevious_Click(object sender, EventArgs e)
        {
            if (tabControlMain.SelectedTab == tabPageHoldTime)
                tabControlMain.SelectedTab = tabPageRiskMgmt;
            else if (tabControlMain.SelectedTab == tabPageRiskMgmt)
                tabControlMain.SelectedTab = tabPageOrderDetails;
            else if (tabControlMain.SelectedTab == tabPageOrderDetails)
                tabControlMain.SelectedTab = tabPageEntryTime;
            else if (tabControlMain.SelectedTab == tabPageEntryTime)
                tabControlMain.SelectedTab = tabPageConfiguration;

            UpdatePrevNextButtons();
        }

        /// <summary>
        /// Steps one tab forward in the same order. On Hold Time it stays where it is.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (tabControlMain.SelectedTab == tabPageConfiguration)
                tabControlMain.SelectedTab = tabPageEntryTime;
            else if (tabControlMain.SelectedTab == tabPageEntryTime)
            tabControlMain.SelectedTab = tabPageOrderDetails;
            else if (tabControlMain.SelectedTab == tabPageOrderDetails)
                tabControlMain.SelectedTab = tabPageRiskMgmt;
            else if (tabControlMain.SelectedTab == tabPageRiskMgmt)
                tabControlMain.SelectedTab = tabPageHoldTime;

            UpdatePrevNextButtons();
        }

        /// <summary>
        /// Prev is disabled on the first tab and Next on the last. This also runs on every tab
        /// change, including clicks on the tab headers.
        /// </summary>
        private void UpdatePrevNextButtons()
        {
            buttonPrevious.Enabled = (tabControlMain.SelectedTab != tabPageConfiguration);
            buttonNext.Enabled = (tabControlMain.SelectedTab != tabPageHoldTime);
        }

        private void tabControlMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePrevNextButtons();
        }

        /// <summary>
        /// Only GTD uses the good-for time, so the minute and second boxes are enabled only for
        /// that choice.
        /// </summary>
        private void comboBoxEntryTimeInForce_SelectedIndexChanged(object sender, EventArgs e)
        {
            numericUpDownGoodForSeconds.Enabled = comboBoxEntryTimeInForce.GetItemText(comboBoxEntryTimeInForce.SelectedItem) == "GTD";
            numericUpDownGoodForMinutes.Enabled = numericUpDownGoodForSeconds.Enabled;
        }

        /// <summary>
        /// Resets both maxima to zero, then sets just one from the value box. Fixed Shares sets
        /// Shares, Fixed Dollars sets Dollars, and Based on Stop Loss or a zero value leaves both
        /// at zero. The match uses SelectedItem.ToString(), which for these bound KeyValuePair
        /// items contains the display key, as in "[Fixed Shares, FixedShares]".
        /// </summary>
        private void UpdateOrderMaximumsControl()
        {
            // Increased visual size of control & needed to fix to use decimal vs. int
            orderMaxControl1.Shares = 0.00M;
            orderMaxControl1.Dollars = 0.00M;

            if ((comboBoxPositionSizing.SelectedItem != null) && (numericUpDownRiskUnits.Value > 0))
            {
                if (comboBoxPositionSizing.SelectedItem.ToString().Contains("Fixed Shares"))
                {
                    orderMaxControl1.Shares = Convert.ToInt32(numericUpDownRiskUnits.Value);
                }
                else
                {
                    if (comboBoxPositionSizing.SelectedItem.ToString().Contains("Fixed Dollars"))
                    {
                        orderMaxControl1.Dollars = numericUpDownRiskUnits.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the order-maximum display in step with the value box.
        /// </summary>
        private void numericUpDownRiskUnits_ValueChanged(object sender, EventArgs e)
        {
            UpdateOrderMaximumsControl();
        }
    }
}
