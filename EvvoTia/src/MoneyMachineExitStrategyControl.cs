/*
 * Provides a WinForms panel that edits the exit settings of one symbol position in one of two
 * modes, fixed by the position's UseTradeWave flag. PopulateStrategyFields stores the grid, the
 * position and the account details, fills the shared controls, lets UpdateTabs show only the
 * active mode's pages, and loads that mode's values. Save lets SaveSettings write the controls
 * back into the same position object, then hands it to the grid's HideMoneyMachineExitStrategy.
 * Cancel calls the same grid method without a position. Every numeric field is normalised by
 * NumericUpDown_Validating, and two wave fields also show zero as blank through
 * NumericUpDown_TextChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace EvvoTia
{
    /// <summary>
    /// Panel for editing one symbol's exit strategy. The position's UseTradeWave flag picks which
    /// tabs are shown and which fields are loaded and saved.
    /// </summary>
    public class MoneyMachineExitStrategyControl : UserControl
    {
        /// <summary>
        /// Set only by PopulateStrategyFields. Both button handlers call
        /// HideMoneyMachineExitStrategy through it.
        /// </summary>
        private PositionsGrid _positionsGrid;
        /// <summary>
        /// Holds the reference passed in, not a copy, so SaveSettings changes the caller's object
        /// directly.
        /// </summary>
        private MoneyMachineSymbolPositionClass _moneyMachineSymbolPosition;
        /// <summary>
        /// Forwarded unchanged to the grid on Save. Cancel sends false in its place.
        /// </summary>
        private bool _saveAndAddSymbolTopListService;
        /// <summary>
        /// This and the broker code are forwarded to the grid on Save. Cancel sends 0 and an empty
        /// string instead.
        /// </summary>
        private int _userAccountId;
        private string _brokerInternalCode;

        /// <summary>
        /// These hold the same instances as the designer page fields. UpdateTabs tests presence
        /// with the designer fields and re-adds pages through these.
        /// </summary>
        private TabPage saveTabPageRank;
        private TabPage saveTabPageTrailingStop;
        private TabPage saveTabPageTradeWave;

        /// <summary>
        /// Owns toolTip1 and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private Label labelTitle;
        /// <summary>
        /// Shared by both modes and always loaded and saved as whole minutes.
        /// </summary>
        private NumericUpDown numericUpDownManualExitReentryTimeoutMinutes;
        private Label label6;
        private CheckBox checkBoxExitPositionOnStop;
        /// <summary>
        /// Display only. SaveSettings and UpdateTabs read the position's flag, never this checkbox.
        /// </summary>
        private CheckBox checkBoxUseTradeWave;
        /// <summary>
        /// Holds the Rank, Trailing Stop and wave pages, in that order, after InitializeComponent.
        /// </summary>
        private TabControl tabControlSettings;
        private TabPage tabPageRank;
        private NumericUpDown numericUpDownProtectiveStopReentryTimeoutMinutes;
        private NumericUpDown numericUpDownForcedPriceDropBufferPercent;
        private NumericUpDown numericUpDownProtectiveStopReverseTimes;
        private CheckBox checkBoxReverseOnProtectiveStop;
        private NumericUpDown numericUpDownRankAdjustmentPositions;
        private NumericUpDown numericUpDownRankAdjustmentMinutes;
        private NumericUpDown numericUpDownPriceDropBufferPercent;
        private Label label18;
        private Label labelForcedPriceDropBufferPercent;
        private Label label16;
        private Label label15;
        private Label label14;
        private Label labelPriceDropBufferPercent;
        private TabPage tabPageTrailingStop;
        private CheckBox checkBoxReentryExceedsMaxPositions;
        private NumericUpDown numericUpDownReentryAboveExitPercent;
        private NumericUpDown numericUpDownStopPullbackPercent;
        private NumericUpDown numericUpDownStopSymbolPositions;
        private NumericUpDown numericUpDownTrailingStopReverseTimes;
        private CheckBox checkBoxReverseOnTrailingStop;
        private NumericUpDown numericUpDownMinimumStopPercent;
        private NumericUpDown numericUpDownTightenStopPercent;
        private NumericUpDown numericUpDownPriceIncreaseAdjustPercent;
        private NumericUpDown numericUpDownInitialStopPercent;
        private Label label27;
        private Label label26;
        private Label label25;
        private Label label24;
        private Label label23;
        private Label label22;
        private Label labelPriceIncreaseAdjustPercent;
        private Label label20;
        private NumericUpDown numericUpDownPriceIncreaseActivationPercent;
        private Label labelPriceIncreaseActivationPercent;
        private TabPage tabPageTradeWave;
        private Label label17;
        private Label label13;
        private NumericUpDown numericUpDownExcludeDistanceBetweenBands;
        private NumericUpDown numericUpDownExcludeDistanceAboveTopPercent;
        private CheckBox checkBoxTradeWaveCloseBelowBottom;
        private CheckBox checkBoxTradeWaveCloseBelowTop;
        private CheckBox checkBoxTradeWaveCloseAboveBottom;
        private CheckBox checkBoxTradeWaveCloseAboveTop;
        /// <summary>
        /// DropDownList style, so only one of the eleven listed strings can be selected and no free
        /// text can be typed.
        /// </summary>
        private ComboBox comboBoxTradeWaveTimeFrame;
        private Label label30;
        private Label labelExcludeDistanceAboveTopPercent;
        private Label label28;
        private Button buttonCancel;
        private Button buttonSave;
        /// <summary>
        /// Created with components as its container. Its texts are set in InitializeComponent and,
        /// for the mode checkbox, replaced in the constructor.
        /// </summary>
        private ToolTip toolTip1;
        private NumericUpDown numericUpDownTradeWaveReentryTimeoutMinutes;
        private Label label19;

        public MoneyMachineExitStrategyControl()
        {
            // Must run first, because every line below touches controls created there.
            InitializeComponent();

            // These two fields show zero as blank text, which their tooltips describe as
            // "disabled". The TextChanged handler keeps blanking them whenever they parse to zero,
            // while Value stays 0.
            numericUpDownExcludeDistanceAboveTopPercent.Text = "";
            numericUpDownExcludeDistanceAboveTopPercent.TextChanged += NumericUpDown_TextChanged;
            numericUpDownExcludeDistanceBetweenBands.Text = "";
            numericUpDownExcludeDistanceBetweenBands.TextChanged += NumericUpDown_TextChanged;

            // Keep references to the pages because UpdateTabs removes pages from the TabControl.
            // Re-adding them needs the instances, and a removed page cannot be found through
            // TabPages.
            this.saveTabPageRank = this.tabPageRank;
            this.saveTabPageTrailingStop = this.tabPageTrailingStop;
            this.saveTabPageTradeWave = this.tabPageTradeWave;

            // Replaces the fixed designer text with the configured label, so the checkbox, its
            // tooltip and the wave tab all show the same name.
            this.checkBoxUseTradeWave.Text = "Use " + GlobalDataSettings.TradeWaveLabel + " for Entries/Exits";
            this.toolTip1.SetToolTip(this.checkBoxUseTradeWave, "Use the " + GlobalDataSettings.TradeWaveLabel + " service for trade entries and exits.");
            // Index 2 is the wave page only while all three designer pages are still present. This
            // must run before UpdateTabs removes or re-adds any page.
            this.tabControlSettings.TabPages[2].Text = GlobalDataSettings.TradeWaveLabel;
        }

        /// <summary>
        /// Must be called before Save or Cancel can be used, because both rely on the fields stored
        /// here. The position must be non-null.
        /// </summary>
        public void PopulateStrategyFields(PositionsGrid positionsGrid, MoneyMachineSymbolPositionClass moneyMachineSymbolPosition, bool saveAndAddSymbolTopListService, int userAccountId, string brokerInternalCode)
        {
            // All five values are kept only so the button handlers can pass them on. Nothing is
            // sent to the grid here.
            _positionsGrid = positionsGrid;
            _moneyMachineSymbolPosition = moneyMachineSymbolPosition;
            _saveAndAddSymbolTopListService = saveAndAddSymbolTopListService;
            _userAccountId = userAccountId;
            _brokerInternalCode = brokerInternalCode;

            // A null position throws NullReferenceException here, before any control is changed.
            labelTitle.Text = _moneyMachineSymbolPosition.Symbol + " Money Machine Exit Strategy";
            // Setting NumericUpDown.Value outside Minimum..Maximum throws
            // ArgumentOutOfRangeException, so every stored value must fit its control's range. The
            // designer sets no range, which leaves the default of 0 to 100.
            numericUpDownManualExitReentryTimeoutMinutes.Value = _moneyMachineSymbolPosition.ManualExitReentryTimeoutMinutes;
            // The checkbox is disabled in the designer, so the mode is fixed by the position and
            // cannot be switched in this panel.
            checkBoxUseTradeWave.Checked = _moneyMachineSymbolPosition.UseTradeWave;
            // Like the manual-exit timeout, this is loaded in both modes.
            checkBoxExitPositionOnStop.Checked = _moneyMachineSymbolPosition.ExitPositionOnStop;
            // Reads the position's UseTradeWave flag, so it must run after the position is stored
            // above.
            UpdateTabs();

            // Only the active mode's fields are loaded. Controls on the hidden tabs keep their
            // designer defaults and are not saved either.
            if (!_moneyMachineSymbolPosition.UseTradeWave)
            {
                // Integer properties convert implicitly to decimal. Percent values outside 0 to
                // 100 would throw when assigned.
                numericUpDownPriceDropBufferPercent.Value = _moneyMachineSymbolPosition.PriceDropBufferPercent;
                numericUpDownRankAdjustmentMinutes.Value = _moneyMachineSymbolPosition.RankAdjustmentMinutes;
                numericUpDownRankAdjustmentPositions.Value = _moneyMachineSymbolPosition.RankAdjustmentPositions;
                checkBoxReverseOnProtectiveStop.Checked = _moneyMachineSymbolPosition.ProtectiveStopReverse;
                // Loaded regardless of the reverse checkbox. No handler here enables or disables
                // one based on the other.
                numericUpDownProtectiveStopReverseTimes.Value = _moneyMachineSymbolPosition.ProtectiveStopReverseTimes;
                numericUpDownForcedPriceDropBufferPercent.Value = _moneyMachineSymbolPosition.ForcedPriceDropBufferPercent;
                // The control named for protective stops maps to the position's
                // ForcedExitReentryTimeoutMinutes property. SaveSettings uses the same pairing.
                numericUpDownProtectiveStopReentryTimeoutMinutes.Value = _moneyMachineSymbolPosition.ForcedExitReentryTimeoutMinutes;
                numericUpDownPriceIncreaseActivationPercent.Value = _moneyMachineSymbolPosition.TrailingStopPriceIncreaseActivationPercent;
                numericUpDownInitialStopPercent.Value = _moneyMachineSymbolPosition.TrailingStopInitialPercent;
                numericUpDownPriceIncreaseAdjustPercent.Value = _moneyMachineSymbolPosition.TrailingStopPriceIncreaseAdjustPercent;
                numericUpDownTightenStopPercent.Value = _moneyMachineSymbolPosition.TrailingStopTightenPercent;
                numericUpDownMinimumStopPercent.Value = _moneyMachineSymbolPosition.TrailingStopMinimumPercent;
                checkBoxReverseOnTrailingStop.Checked = _moneyMachineSymbolPosition.TrailingStopReverse;
                numericUpDownTrailingStopReverseTimes.Value = _moneyMachineSymbolPosition.TrailingStopReverseTimes;
                // A rank count, so a stored value above 100 would not fit this control.
                numericUpDownStopSymbolPositions.Value = _moneyMachineSymbolPosition.TrailingStopSymbolPositions;
                numericUpDownStopPullbackPercent.Value = _moneyMachineSymbolPosition.TrailingStopPullbackPercent;
                numericUpDownReentryAboveExitPercent.Value = _moneyMachineSymbolPosition.ReEntryAboveExitPricePercent;
                checkBoxReentryExceedsMaxPositions.Checked = _moneyMachineSymbolPosition.ReEntryExceedsMaxPositions;
            }
            else
            {
                // This selects the item only if the stored string equals one of the list entries,
                // such as "5m". Any other value leaves the combo box with no selection.
                comboBoxTradeWaveTimeFrame.SelectedItem = _moneyMachineSymbolPosition.TradeWaveTimeFrame;
                // Entry conditions come first on the page, and the Close Below exit conditions
                // come after.
                checkBoxTradeWaveCloseAboveTop.Checked = _moneyMachineSymbolPosition.TradeWaveCloseAboveTop;
                checkBoxTradeWaveCloseAboveBottom.Checked = _moneyMachineSymbolPosition.TradeWaveCloseAboveBottom;
                // A stored zero shows as blank once the TextChanged handler sees the text parse to
                // zero.
                numericUpDownExcludeDistanceAboveTopPercent.Value = _moneyMachineSymbolPosition.TradeWaveExcludeDistanceAboveTopPercent;
                numericUpDownExcludeDistanceBetweenBands.Value = _moneyMachineSymbolPosition.TradeWaveExcludeDistanceBetweenBands;
                checkBoxTradeWaveCloseBelowTop.Checked = _moneyMachineSymbolPosition.TradeWaveCloseBelowTop;
                checkBoxTradeWaveCloseBelowBottom.Checked = _moneyMachineSymbolPosition.TradeWaveCloseBelowBottom;
                // Wave mode has its own re-entry timeout, separate from the forced-exit timeout on
                // the Rank page.
                numericUpDownTradeWaveReentryTimeoutMinutes.Value = _moneyMachineSymbolPosition.TradeWaveReentryTimeoutMinutes;
            }
        }

        /// <summary>
        /// Makes the visible pages match the mode. Each add or remove is guarded, so calling this
        /// repeatedly never duplicates a page. Pages that are re-added go to the end of the tab
        /// order.
        /// </summary>
        private void UpdateTabs()
        {
            // Wave mode leaves one page. Rank mode leaves two. The mode comes from the stored
            // position, not from the disabled checkbox.
            if (_moneyMachineSymbolPosition.UseTradeWave)
            {
                if (!tabControlSettings.TabPages.Contains(tabPageTradeWave))
                {
                    // Adds the saved instance, which is the same object the Contains check tests,
                    // so a second call finds it and skips the add.
                    tabControlSettings.TabPages.Add(saveTabPageTradeWave);
                }
                if (tabControlSettings.TabPages.Contains(tabPageRank))
                {
                    // Removing detaches the page without disposing it, so its controls keep their
                    // values for a later re-add.
                    tabControlSettings.TabPages.Remove(tabPageRank);
                }
                if (tabControlSettings.TabPages.Contains(tabPageTrailingStop))
                {
                    tabControlSettings.TabPages.Remove(tabPageTrailingStop);
                }
            }
            else
            {
                // On the first call in rank mode, only this removal takes effect, leaving Rank and
                // Trailing Stop in designer order. For example, a call in wave mode followed by
                // one in rank mode re-adds Rank and then Trailing Stop, giving the same order.
                if (tabControlSettings.TabPages.Contains(tabPageTradeWave))
                {
                    tabControlSettings.TabPages.Remove(tabPageTradeWave);
                }
                if (!tabControlSettings.TabPages.Contains(tabPageRank))
                {
                    // Rank is added before Trailing Stop, so re-added pages keep their designer
                    // order.
                    tabControlSettings.TabPages.Add(saveTabPageRank);
                }
                if (!tabControlSettings.TabPages.Contains(tabPageTrailingStop))
                {
                    tabControlSettings.TabPages.Add(saveTabPageTrailingStop);
                }
            }
        }

        /// <summary>
        /// Writes back only the active mode's fields. The other mode's values on the position are
        /// left untouched.
        /// </summary>
        private void SaveSettings()
        {
            // Saved in both modes. The cast truncates, but this control shows no decimal places,
            // so its values are whole numbers anyway.
            _moneyMachineSymbolPosition.ManualExitReentryTimeoutMinutes = (int)numericUpDownManualExitReentryTimeoutMinutes.Value;

            // Uses the same test as PopulateStrategyFields, so the branch taken on save matches
            // the set of fields loaded.
            if (_moneyMachineSymbolPosition.UseTradeWave)
            {
                // With nothing selected, SelectedItem is null and the position keeps its stored
                // time frame.
                if (comboBoxTradeWaveTimeFrame.SelectedItem != null)
                {
                    // The items are strings, so ToString returns the entry itself, for example
                    // "15m".
                    _moneyMachineSymbolPosition.TradeWaveTimeFrame = comboBoxTradeWaveTimeFrame.SelectedItem.ToString();
                }
                // Fixed values, not shown in this panel. They overwrite whatever the position held
                // on every save in wave mode.
                _moneyMachineSymbolPosition.TradeWaveCloudNumber = 2;
                // Entry conditions: candle closes above the top or above the bottom of the wave.
                _moneyMachineSymbolPosition.TradeWaveCloseAboveTop = checkBoxTradeWaveCloseAboveTop.Checked;
                _moneyMachineSymbolPosition.TradeWaveCloseAboveBottom = checkBoxTradeWaveCloseAboveBottom.Checked;
                // A field shown blank still has Value 0, so zero is saved and the tooltip's
                // "disabled" meaning is kept.
                _moneyMachineSymbolPosition.TradeWaveExcludeDistanceAboveTopPercent = numericUpDownExcludeDistanceAboveTopPercent.Value;
                _moneyMachineSymbolPosition.TradeWaveExcludeDistanceBetweenBands = numericUpDownExcludeDistanceBetweenBands.Value;
                _moneyMachineSymbolPosition.TradeWaveCloseBelowTop = checkBoxTradeWaveCloseBelowTop.Checked;
                _moneyMachineSymbolPosition.TradeWaveCloseBelowBottom = checkBoxTradeWaveCloseBelowBottom.Checked;
                // Whole minutes, because this control has no decimal places.
                _moneyMachineSymbolPosition.TradeWaveReentryTimeoutMinutes = (int)numericUpDownTradeWaveReentryTimeoutMinutes.Value;
                // Pre-market and post-market are always turned off on save, whatever the position
                // held before.
                _moneyMachineSymbolPosition.TradeWavePreMarket = false;
                _moneyMachineSymbolPosition.TradeWavePostMarket = false;
            }
            else
            {
                // The percent fields keep their decimal Value, with one decimal place as shown.
                _moneyMachineSymbolPosition.PriceDropBufferPercent = numericUpDownPriceDropBufferPercent.Value;
                _moneyMachineSymbolPosition.ForcedPriceDropBufferPercent = numericUpDownForcedPriceDropBufferPercent.Value;
                // Saves the protective-stop timeout control into ForcedExitReentryTimeoutMinutes,
                // mirroring the load.
                _moneyMachineSymbolPosition.ForcedExitReentryTimeoutMinutes = (int)numericUpDownProtectiveStopReentryTimeoutMinutes.Value;
                // Minute and count fields have no DecimalPlaces, so the int cast loses nothing
                // here. For example, 15 stays 15.
                _moneyMachineSymbolPosition.RankAdjustmentMinutes = (int)numericUpDownRankAdjustmentMinutes.Value;
                _moneyMachineSymbolPosition.RankAdjustmentPositions = (int)numericUpDownRankAdjustmentPositions.Value;
                // The checkbox and its Times value are saved independently of each other.
                _moneyMachineSymbolPosition.ProtectiveStopReverse = checkBoxReverseOnProtectiveStop.Checked;
                _moneyMachineSymbolPosition.ProtectiveStopReverseTimes = (int)numericUpDownProtectiveStopReverseTimes.Value;
                _moneyMachineSymbolPosition.TrailingStopPriceIncreaseActivationPercent = numericUpDownPriceIncreaseActivationPercent.Value;
                _moneyMachineSymbolPosition.TrailingStopInitialPercent = numericUpDownInitialStopPercent.Value;
                _moneyMachineSymbolPosition.TrailingStopPriceIncreaseAdjustPercent = numericUpDownPriceIncreaseAdjustPercent.Value;
                _moneyMachineSymbolPosition.TrailingStopTightenPercent = numericUpDownTightenStopPercent.Value;
                _moneyMachineSymbolPosition.TrailingStopMinimumPercent = numericUpDownMinimumStopPercent.Value;
                _moneyMachineSymbolPosition.TrailingStopReverse = checkBoxReverseOnTrailingStop.Checked;
                _moneyMachineSymbolPosition.TrailingStopReverseTimes = (int)numericUpDownTrailingStopReverseTimes.Value;
                _moneyMachineSymbolPosition.TrailingStopSymbolPositions = (int)numericUpDownStopSymbolPositions.Value;
                _moneyMachineSymbolPosition.TrailingStopPullbackPercent = numericUpDownStopPullbackPercent.Value;
                _moneyMachineSymbolPosition.ReEntryAboveExitPricePercent = numericUpDownReentryAboveExitPercent.Value;
                _moneyMachineSymbolPosition.ReEntryExceedsMaxPositions = checkBoxReentryExceedsMaxPositions.Checked;
            }

            // Saved in both modes, after the mode-specific fields.
            _moneyMachineSymbolPosition.ExitPositionOnStop = checkBoxExitPositionOnStop.Checked;
        }

        /// <summary>
        /// Runs SaveSettings before the grid call, so the grid always receives the already-updated
        /// position.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Writes the active mode's fields into the stored position. Any exception here stops
            // the grid call below.
            this.SaveSettings();
            // The grid receives the edited position along with the add flag and the account
            // details given to PopulateStrategyFields.
            _positionsGrid.HideMoneyMachineExitStrategy(_saveAndAddSymbolTopListService, _userAccountId, _brokerInternalCode, _moneyMachineSymbolPosition);
        }

        /// <summary>
        /// Changes to the controls are simply discarded. The next PopulateStrategyFields reloads
        /// them from the position.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Cancel passes no position and a false add flag, so the edited controls are
            // discarded. SaveSettings is not called, so the position is unchanged.
            _positionsGrid.HideMoneyMachineExitStrategy(false, 0, "", null);
        }

        /// <summary>
        /// Normalises typed text on leaving the field. Blank or unparsable text becomes 0, and the
        /// result is clamped to Minimum..Maximum. For example, with the default range of 0 to 100,
        /// "250" becomes 100, "abc" becomes 0, and "-3" becomes 0.
        /// </summary>
        private void NumericUpDown_Validating(object sender, CancelEventArgs e)
        {
            // A sender that is not a NumericUpDown yields null and is ignored.
            NumericUpDown numericUpDown = sender as NumericUpDown;

            if (numericUpDown != null)
            {
                decimal value;

                // Whitespace-only text counts as blank. This covers the blanked zero fields, which
                // validate back to 0.
                if (string.IsNullOrWhiteSpace(numericUpDown.Text))
                {
                    value = 0;
                }
                else if (!decimal.TryParse(numericUpDown.Text, out value))
                {
                    value = 0;
                }

                // The Minimum check runs first. With the default 0 to 100 range, at most one of
                // the two clamps applies to any value.
                if (value < numericUpDown.Minimum)
                {
                    value = numericUpDown.Minimum;
                }

                if (value > numericUpDown.Maximum)
                {
                    value = numericUpDown.Maximum;
                }

                // Only assign when the value differs, so ValueChanged is not raised for no change.
                if (numericUpDown.Value != value)
                {
                    // Cannot throw, because the value has already been clamped into range.
                    numericUpDown.Value = value;
                }

                // Rewrites the text from Value so the display matches what will be saved. For the
                // two blank-when-zero fields, a "0" written here is blanked again by the
                // TextChanged handler.
                numericUpDown.Text = numericUpDown.Value.ToString();
            }
        }

        /// <summary>
        /// Shows a zero value as blank text. Blank text does not parse, so clearing the text here
        /// does not re-enter this branch, and the handler cannot loop.
        /// </summary>
        private void NumericUpDown_TextChanged(object sender, EventArgs e)
        {
            // Attached only to the two exclude-distance fields, in the constructor.
            NumericUpDown numericUpDown = sender as NumericUpDown;
            decimal value;

            if (numericUpDown != null)
            {
                // Formatted zeros parse too, for example "0.000" in the three-decimal field, so
                // they also blank. Values such as "0.005" do not.
                if (decimal.TryParse(numericUpDown.Text, out value))
                {
                    if (value == 0)
                    {
                        // Only the displayed text is cleared. Value stays 0, and SaveSettings
                        // reads Value.
                        numericUpDown.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// The child controls still attached to the panel are disposed by base.Dispose. components
        /// covers the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposing components disposes toolTip1, which was registered with it.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and pages and hooks NumericUpDown_Validating on every NumericUpDown.
        /// It sets no Minimum or Maximum, so every numeric field keeps the 0 to 100 range that load
        /// values must fit. BeginInit and EndInit bracket each NumericUpDown's setup, and layout is
        /// suspended until all children are added. The three pages are added in Rank, Trailing
        /// Stop, wave order, which the constructor's index 2 relies on. The longer tooltips are
        /// read from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MoneyMachineExitStrategyControl));
            this.labelTitle = new Label();
            this.numericUpDownManualExitReentryTimeoutMinutes = new NumericUpDown();
            this.label6 = new Label();
            this.checkBoxExitPositionOnStop = new CheckBox();
            this.checkBoxUseTradeWave = new CheckBox();
            this.tabControlSettings = new TabControl();
            this.tabPageRank = new TabPage();
            this.numericUpDownProtectiveStopReentryTimeoutMinutes = new NumericUpDown();
            this.numericUpDownForcedPriceDropBufferPercent = new NumericUpDown();
            this.numericUpDownProtectiveStopReverseTimes = new NumericUpDown();
            this.checkBoxReverseOnProtectiveStop = new CheckBox();
            this.numericUpDownRankAdjustmentPositions = new NumericUpDown();
            this.numericUpDownRankAdjustmentMinutes = new NumericUpDown();
            this.numericUpDownPriceDropBufferPercent = new NumericUpDown();
            this.label18 = new Label();
            this.labelForcedPriceDropBufferPercent = new Label();
            this.label16 = new Label();
            this.label15 = new Label();
            this.label14 = new Label();
            this.labelPriceDropBufferPercent = new Label();
            this.tabPageTrailingStop = new TabPage();
            this.checkBoxReentryExceedsMaxPositions = new CheckBox();
            this.numericUpDownReentryAboveExitPercent = new NumericUpDown();
            this.numericUpDownStopPullbackPercent = new NumericUpDown();
            this.numericUpDownStopSymbolPositions = new NumericUpDown();
            this.numericUpDownTrailingStopReverseTimes = new NumericUpDown();
            this.checkBoxReverseOnTrailingStop = new CheckBox();
            this.numericUpDownMinimumStopPercent = new NumericUpDown();
            this.numericUpDownTightenStopPercent = new NumericUpDown();
            this.numericUpDownPriceIncreaseAdjustPercent = new NumericUpDown();
            this.numericUpDownInitialStopPercent = new NumericUpDown();
            this.label27 = new Label();
            this.label26 = new Label();
            this.label25 = new Label();
            this.label24 = new Label();
            this.label23 = new Label();
            this.label22 = new Label();
            this.labelPriceIncreaseAdjustPercent = new Label();
            this.label20 = new Label();
            this.numericUpDownPriceIncreaseActivationPercent = new NumericUpDown();
            this.labelPriceIncreaseActivationPercent = new Label();
            this.tabPageTradeWave = new TabPage();
            this.numericUpDownTradeWaveReentryTimeoutMinutes = new NumericUpDown();
            this.label19 = new Label();
            this.label17 = new Label();
            this.label13 = new Label();
            this.numericUpDownExcludeDistanceBetweenBands = new NumericUpDown();
            this.numericUpDownExcludeDistanceAboveTopPercent = new NumericUpDown();
            this.checkBoxTradeWaveCloseBelowBottom = new CheckBox();
            this.checkBoxTradeWaveCloseBelowTop = new CheckBox();
            this.checkBoxTradeWaveCloseAboveBottom = new CheckBox();
            this.checkBoxTradeWaveCloseAboveTop = new CheckBox();
            this.comboBoxTradeWaveTimeFrame = new ComboBox();
            this.label30 = new Label();
            this.labelExcludeDistanceAboveTopPercent = new Label();
            this.label28 = new Label();
            this.buttonCancel = new Button();
            this.buttonSave = new Button();
            this.toolTip1 = new ToolTip(this.components);
            ((ISupportInitialize)(this.numericUpDownManualExitReentryTimeoutMinutes)).BeginInit();
            this.tabControlSettings.SuspendLayout();
            this.tabPageRank.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownProtectiveStopReentryTimeoutMinutes)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownForcedPriceDropBufferPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownProtectiveStopReverseTimes)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownRankAdjustmentPositions)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownRankAdjustmentMinutes)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownPriceDropBufferPercent)).BeginInit();
            this.tabPageTrailingStop.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownReentryAboveExitPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownStopPullbackPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownStopSymbolPositions)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownTrailingStopReverseTimes)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownMinimumStopPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownTightenStopPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownPriceIncreaseAdjustPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownInitialStopPercent)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownPriceIncreaseActivationPercent)).BeginInit();
            this.tabPageTradeWave.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownTradeWaveReentryTimeoutMinutes)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownExcludeDistanceBetweenBands)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownExcludeDistanceAboveTopPercent)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new Point(18, 10);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(451, 23);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Money Machine Exit Strategy";
            this.labelTitle.TextAlign = ContentAlignment.TopCenter;
            // 
            // numericUpDownManualExitReentryTimeoutMinutes
            // 
            this.numericUpDownManualExitReentryTimeoutMinutes.Location = new Point(331, 40);
            this.numericUpDownManualExitReentryTimeoutMinutes.Name = "numericUpDownManualExitReentryTimeoutMinutes";
            this.numericUpDownManualExitReentryTimeoutMinutes.Size = new Size(52, 20);
            this.numericUpDownManualExitReentryTimeoutMinutes.TabIndex = 13;
            this.toolTip1.SetToolTip(this.numericUpDownManualExitReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position that was manually exited.");
            this.numericUpDownManualExitReentryTimeoutMinutes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(15, 42);
            this.label6.Name = "label6";
            this.label6.Size = new Size(187, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Manual Exit Re-Entry Timeout Minutes";
            // 
            // checkBoxExitPositionOnStop
            // 
            this.checkBoxExitPositionOnStop.AutoSize = true;
            this.checkBoxExitPositionOnStop.Location = new Point(255, 68);
            this.checkBoxExitPositionOnStop.Name = "checkBoxExitPositionOnStop";
            this.checkBoxExitPositionOnStop.Size = new Size(123, 17);
            this.checkBoxExitPositionOnStop.TabIndex = 31;
            this.checkBoxExitPositionOnStop.Text = "Exit Position on Stop";
            this.toolTip1.SetToolTip(this.checkBoxExitPositionOnStop, "Exit Money Machine position on stop.");
            this.checkBoxExitPositionOnStop.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseTradeWave
            // 
            this.checkBoxUseTradeWave.AutoSize = true;
            this.checkBoxUseTradeWave.Enabled = false;
            this.checkBoxUseTradeWave.Location = new Point(18, 68);
            this.checkBoxUseTradeWave.Name = "checkBoxUseTradeWave";
            this.checkBoxUseTradeWave.Size = new Size(182, 17);
            this.checkBoxUseTradeWave.TabIndex = 30;
            this.checkBoxUseTradeWave.Text = "Use TI Wave for Entries/Exits";
            this.toolTip1.SetToolTip(this.checkBoxUseTradeWave, "Use the TI Wave service for trade entries and exits.");
            this.checkBoxUseTradeWave.UseVisualStyleBackColor = true;
            // 
            // tabControlSettings
            // 
            this.tabControlSettings.Controls.Add(this.tabPageRank);
            this.tabControlSettings.Controls.Add(this.tabPageTrailingStop);
            this.tabControlSettings.Controls.Add(this.tabPageTradeWave);
            this.tabControlSettings.Location = new Point(18, 101);
            this.tabControlSettings.Name = "tabControlSettings";
            this.tabControlSettings.SelectedIndex = 0;
            this.tabControlSettings.Size = new Size(455, 198);
            this.tabControlSettings.TabIndex = 32;
            // 
            // tabPageRank
            // 
            this.tabPageRank.Controls.Add(this.numericUpDownProtectiveStopReentryTimeoutMinutes);
            this.tabPageRank.Controls.Add(this.numericUpDownForcedPriceDropBufferPercent);
            this.tabPageRank.Controls.Add(this.numericUpDownProtectiveStopReverseTimes);
            this.tabPageRank.Controls.Add(this.checkBoxReverseOnProtectiveStop);
            this.tabPageRank.Controls.Add(this.numericUpDownRankAdjustmentPositions);
            this.tabPageRank.Controls.Add(this.numericUpDownRankAdjustmentMinutes);
            this.tabPageRank.Controls.Add(this.numericUpDownPriceDropBufferPercent);
            this.tabPageRank.Controls.Add(this.label18);
            this.tabPageRank.Controls.Add(this.labelForcedPriceDropBufferPercent);
            this.tabPageRank.Controls.Add(this.label16);
            this.tabPageRank.Controls.Add(this.label15);
            this.tabPageRank.Controls.Add(this.label14);
            this.tabPageRank.Controls.Add(this.labelPriceDropBufferPercent);
            this.tabPageRank.Location = new Point(4, 22);
            this.tabPageRank.Name = "tabPageRank";
            this.tabPageRank.Padding = new Padding(3);
            this.tabPageRank.Size = new Size(447, 172);
            this.tabPageRank.TabIndex = 0;
            this.tabPageRank.Text = "Rank";
            this.tabPageRank.UseVisualStyleBackColor = true;
            // 
            // numericUpDownProtectiveStopReentryTimeoutMinutes
            // 
            this.numericUpDownProtectiveStopReentryTimeoutMinutes.Location = new Point(375, 89);
            this.numericUpDownProtectiveStopReentryTimeoutMinutes.Name = "numericUpDownProtectiveStopReentryTimeoutMinutes";
            this.numericUpDownProtectiveStopReentryTimeoutMinutes.Size = new Size(52, 20);
            this.numericUpDownProtectiveStopReentryTimeoutMinutes.TabIndex = 21;
            this.toolTip1.SetToolTip(this.numericUpDownProtectiveStopReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position that exited on a forced stop.");
            this.numericUpDownProtectiveStopReentryTimeoutMinutes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownForcedPriceDropBufferPercent
            // 
            this.numericUpDownForcedPriceDropBufferPercent.DecimalPlaces = 1;
            this.numericUpDownForcedPriceDropBufferPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownForcedPriceDropBufferPercent.Location = new Point(164, 89);
            this.numericUpDownForcedPriceDropBufferPercent.Name = "numericUpDownForcedPriceDropBufferPercent";
            this.numericUpDownForcedPriceDropBufferPercent.Size = new Size(52, 20);
            this.numericUpDownForcedPriceDropBufferPercent.TabIndex = 20;
            this.toolTip1.SetToolTip(this.numericUpDownForcedPriceDropBufferPercent, "When the price drops (long position) or increases (short position) by this percentage of the entry price, the position will be exited with a protective stop.");
            this.numericUpDownForcedPriceDropBufferPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownProtectiveStopReverseTimes
            // 
            this.numericUpDownProtectiveStopReverseTimes.Location = new Point(375, 63);
            this.numericUpDownProtectiveStopReverseTimes.Name = "numericUpDownProtectiveStopReverseTimes";
            this.numericUpDownProtectiveStopReverseTimes.Size = new Size(52, 20);
            this.numericUpDownProtectiveStopReverseTimes.TabIndex = 19;
            this.toolTip1.SetToolTip(this.numericUpDownProtectiveStopReverseTimes, "Number of times to reverse the position on protective stops.");
            this.numericUpDownProtectiveStopReverseTimes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // checkBoxReverseOnProtectiveStop
            // 
            this.checkBoxReverseOnProtectiveStop.AutoSize = true;
            this.checkBoxReverseOnProtectiveStop.Location = new Point(15, 63);
            this.checkBoxReverseOnProtectiveStop.Name = "checkBoxReverseOnProtectiveStop";
            this.checkBoxReverseOnProtectiveStop.Size = new Size(157, 17);
            this.checkBoxReverseOnProtectiveStop.TabIndex = 18;
            this.checkBoxReverseOnProtectiveStop.Text = "Reverse on Protective Stop";
            this.toolTip1.SetToolTip(this.checkBoxReverseOnProtectiveStop, "Reverse the position on protective stops.");
            this.checkBoxReverseOnProtectiveStop.UseVisualStyleBackColor = true;
            // 
            // numericUpDownRankAdjustmentPositions
            // 
            this.numericUpDownRankAdjustmentPositions.Location = new Point(375, 37);
            this.numericUpDownRankAdjustmentPositions.Name = "numericUpDownRankAdjustmentPositions";
            this.numericUpDownRankAdjustmentPositions.Size = new Size(52, 20);
            this.numericUpDownRankAdjustmentPositions.TabIndex = 17;
            this.toolTip1.SetToolTip(this.numericUpDownRankAdjustmentPositions, "If the position stays in the Entry Symbol Positions ranking for Rank Adjustment Minutes, then it's ranking must also fall out of this ranking for the position to exit.");
            this.numericUpDownRankAdjustmentPositions.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownRankAdjustmentMinutes
            // 
            this.numericUpDownRankAdjustmentMinutes.Location = new Point(164, 37);
            this.numericUpDownRankAdjustmentMinutes.Name = "numericUpDownRankAdjustmentMinutes";
            this.numericUpDownRankAdjustmentMinutes.Size = new Size(52, 20);
            this.numericUpDownRankAdjustmentMinutes.TabIndex = 16;
            this.toolTip1.SetToolTip(this.numericUpDownRankAdjustmentMinutes, "If the position stays in the Entry Symbol Positions ranking for this many minutes, then it's ranking must also fall out of the Adjustment Positions for the position to exit.");
            this.numericUpDownRankAdjustmentMinutes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownPriceDropBufferPercent
            // 
            this.numericUpDownPriceDropBufferPercent.DecimalPlaces = 1;
            this.numericUpDownPriceDropBufferPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownPriceDropBufferPercent.Location = new Point(164, 11);
            this.numericUpDownPriceDropBufferPercent.Name = "numericUpDownPriceDropBufferPercent";
            this.numericUpDownPriceDropBufferPercent.Size = new Size(52, 20);
            this.numericUpDownPriceDropBufferPercent.TabIndex = 15;
            this.toolTip1.SetToolTip(this.numericUpDownPriceDropBufferPercent, resources.GetString("numericUpDownPriceDropBufferPercent.ToolTip"));
            this.numericUpDownPriceDropBufferPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new Point(238, 91);
            this.label18.Name = "label18";
            this.label18.Size = new Size(129, 13);
            this.label18.TabIndex = 5;
            this.label18.Text = "Re-Entry Timeout Minutes";
            // 
            // labelForcedPriceDropBufferPercent
            // 
            this.labelForcedPriceDropBufferPercent.AutoSize = true;
            this.labelForcedPriceDropBufferPercent.Location = new Point(13, 91);
            this.labelForcedPriceDropBufferPercent.Name = "labelForcedPriceDropBufferPercent";
            this.labelForcedPriceDropBufferPercent.Size = new Size(135, 13);
            this.labelForcedPriceDropBufferPercent.TabIndex = 4;
            this.labelForcedPriceDropBufferPercent.Text = "Forced Price Drop Buffer %";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new Point(238, 65);
            this.label16.Name = "label16";
            this.label16.Size = new Size(78, 13);
            this.label16.TabIndex = 3;
            this.label16.Text = "Reverse Times";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new Point(238, 39);
            this.label15.Name = "label15";
            this.label15.Size = new Size(104, 13);
            this.label15.TabIndex = 2;
            this.label15.Text = "Adjustment Positions";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new Point(13, 39);
            this.label14.Name = "label14";
            this.label14.Size = new Size(113, 13);
            this.label14.TabIndex = 1;
            this.label14.Text = "Rank Adjustment Mins";
            // 
            // labelPriceDropBufferPercent
            // 
            this.labelPriceDropBufferPercent.AutoSize = true;
            this.labelPriceDropBufferPercent.Location = new Point(12, 13);
            this.labelPriceDropBufferPercent.Name = "labelPriceDropBufferPercent";
            this.labelPriceDropBufferPercent.Size = new Size(99, 13);
            this.labelPriceDropBufferPercent.TabIndex = 0;
            this.labelPriceDropBufferPercent.Text = "Price Drop Buffer %";
            // 
            // tabPageTrailingStop
            // 
            this.tabPageTrailingStop.Controls.Add(this.checkBoxReentryExceedsMaxPositions);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownReentryAboveExitPercent);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownStopPullbackPercent);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownStopSymbolPositions);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownTrailingStopReverseTimes);
            this.tabPageTrailingStop.Controls.Add(this.checkBoxReverseOnTrailingStop);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownMinimumStopPercent);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownTightenStopPercent);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownPriceIncreaseAdjustPercent);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownInitialStopPercent);
            this.tabPageTrailingStop.Controls.Add(this.label27);
            this.tabPageTrailingStop.Controls.Add(this.label26);
            this.tabPageTrailingStop.Controls.Add(this.label25);
            this.tabPageTrailingStop.Controls.Add(this.label24);
            this.tabPageTrailingStop.Controls.Add(this.label23);
            this.tabPageTrailingStop.Controls.Add(this.label22);
            this.tabPageTrailingStop.Controls.Add(this.labelPriceIncreaseAdjustPercent);
            this.tabPageTrailingStop.Controls.Add(this.label20);
            this.tabPageTrailingStop.Controls.Add(this.numericUpDownPriceIncreaseActivationPercent);
            this.tabPageTrailingStop.Controls.Add(this.labelPriceIncreaseActivationPercent);
            this.tabPageTrailingStop.Location = new Point(4, 22);
            this.tabPageTrailingStop.Name = "tabPageTrailingStop";
            this.tabPageTrailingStop.Size = new Size(447, 172);
            this.tabPageTrailingStop.TabIndex = 2;
            this.tabPageTrailingStop.Text = "Trailing Stop";
            this.tabPageTrailingStop.UseVisualStyleBackColor = true;
            // 
            // checkBoxReentryExceedsMaxPositions
            // 
            this.checkBoxReentryExceedsMaxPositions.AutoSize = true;
            this.checkBoxReentryExceedsMaxPositions.Location = new Point(260, 141);
            this.checkBoxReentryExceedsMaxPositions.Name = "checkBoxReentryExceedsMaxPositions";
            this.checkBoxReentryExceedsMaxPositions.Size = new Size(179, 17);
            this.checkBoxReentryExceedsMaxPositions.TabIndex = 35;
            this.checkBoxReentryExceedsMaxPositions.Text = "Re-Entry Exceeds Max Positions";
            this.toolTip1.SetToolTip(this.checkBoxReentryExceedsMaxPositions, "Allow trailing stop exit re-entries to exceed the Max Symbol Positions.");
            this.checkBoxReentryExceedsMaxPositions.UseVisualStyleBackColor = true;
            // 
            // numericUpDownReentryAboveExitPercent
            // 
            this.numericUpDownReentryAboveExitPercent.DecimalPlaces = 1;
            this.numericUpDownReentryAboveExitPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownReentryAboveExitPercent.Location = new Point(154, 140);
            this.numericUpDownReentryAboveExitPercent.Name = "numericUpDownReentryAboveExitPercent";
            this.numericUpDownReentryAboveExitPercent.Size = new Size(52, 20);
            this.numericUpDownReentryAboveExitPercent.TabIndex = 34;
            this.toolTip1.SetToolTip(this.numericUpDownReentryAboveExitPercent, resources.GetString("numericUpDownReentryAboveExitPercent.ToolTip"));
            this.numericUpDownReentryAboveExitPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownStopPullbackPercent
            // 
            this.numericUpDownStopPullbackPercent.DecimalPlaces = 1;
            this.numericUpDownStopPullbackPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownStopPullbackPercent.Location = new Point(376, 115);
            this.numericUpDownStopPullbackPercent.Name = "numericUpDownStopPullbackPercent";
            this.numericUpDownStopPullbackPercent.Size = new Size(52, 20);
            this.numericUpDownStopPullbackPercent.TabIndex = 33;
            this.toolTip1.SetToolTip(this.numericUpDownStopPullbackPercent, "If the trailing stop hasn't been activated and the position rank drops below Stop Symbol Positions and pulls back by this percent, then exit the position.");
            this.numericUpDownStopPullbackPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownStopSymbolPositions
            // 
            this.numericUpDownStopSymbolPositions.Location = new Point(154, 114);
            this.numericUpDownStopSymbolPositions.Name = "numericUpDownStopSymbolPositions";
            this.numericUpDownStopSymbolPositions.Size = new Size(52, 20);
            this.numericUpDownStopSymbolPositions.TabIndex = 32;
            this.toolTip1.SetToolTip(this.numericUpDownStopSymbolPositions, "If the trailing stop hasn't been activated and the position rank drops below this setting and pulls back by the Stop Pullback %, then exit the position.");
            this.numericUpDownStopSymbolPositions.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownTrailingStopReverseTimes
            // 
            this.numericUpDownTrailingStopReverseTimes.Location = new Point(376, 89);
            this.numericUpDownTrailingStopReverseTimes.Name = "numericUpDownTrailingStopReverseTimes";
            this.numericUpDownTrailingStopReverseTimes.Size = new Size(52, 20);
            this.numericUpDownTrailingStopReverseTimes.TabIndex = 31;
            this.toolTip1.SetToolTip(this.numericUpDownTrailingStopReverseTimes, "Number of times to reverse the position on trailing stops.");
            this.numericUpDownTrailingStopReverseTimes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // checkBoxReverseOnTrailingStop
            // 
            this.checkBoxReverseOnTrailingStop.AutoSize = true;
            this.checkBoxReverseOnTrailingStop.Location = new Point(15, 89);
            this.checkBoxReverseOnTrailingStop.Name = "checkBoxReverseOnTrailingStop";
            this.checkBoxReverseOnTrailingStop.Size = new Size(143, 17);
            this.checkBoxReverseOnTrailingStop.TabIndex = 30;
            this.checkBoxReverseOnTrailingStop.Text = "Reverse on Trailing Stop";
            this.toolTip1.SetToolTip(this.checkBoxReverseOnTrailingStop, "Reverse the position on trailing stops.");
            this.checkBoxReverseOnTrailingStop.UseVisualStyleBackColor = true;
            // 
            // numericUpDownMinimumStopPercent
            // 
            this.numericUpDownMinimumStopPercent.DecimalPlaces = 1;
            this.numericUpDownMinimumStopPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownMinimumStopPercent.Location = new Point(154, 63);
            this.numericUpDownMinimumStopPercent.Name = "numericUpDownMinimumStopPercent";
            this.numericUpDownMinimumStopPercent.Size = new Size(52, 20);
            this.numericUpDownMinimumStopPercent.TabIndex = 29;
            this.toolTip1.SetToolTip(this.numericUpDownMinimumStopPercent, "The minimum trailing stop percent to use after adjustments.");
            this.numericUpDownMinimumStopPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownTightenStopPercent
            // 
            this.numericUpDownTightenStopPercent.DecimalPlaces = 1;
            this.numericUpDownTightenStopPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownTightenStopPercent.Location = new Point(376, 38);
            this.numericUpDownTightenStopPercent.Name = "numericUpDownTightenStopPercent";
            this.numericUpDownTightenStopPercent.Size = new Size(52, 20);
            this.numericUpDownTightenStopPercent.TabIndex = 28;
            this.toolTip1.SetToolTip(this.numericUpDownTightenStopPercent, "Adjust the trailing stop amount by this percent if the price continues to increase (long position) or decrease (short position) by the Price Increase Adjust %.");
            this.numericUpDownTightenStopPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownPriceIncreaseAdjustPercent
            // 
            this.numericUpDownPriceIncreaseAdjustPercent.DecimalPlaces = 1;
            this.numericUpDownPriceIncreaseAdjustPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownPriceIncreaseAdjustPercent.Location = new Point(154, 37);
            this.numericUpDownPriceIncreaseAdjustPercent.Name = "numericUpDownPriceIncreaseAdjustPercent";
            this.numericUpDownPriceIncreaseAdjustPercent.Size = new Size(52, 20);
            this.numericUpDownPriceIncreaseAdjustPercent.TabIndex = 27;
            this.toolTip1.SetToolTip(this.numericUpDownPriceIncreaseAdjustPercent, "If the price continues to increase (long position) or decrease (short position) this percent, then the trailing stop will be decreased by the Tighten Stop %.");
            this.numericUpDownPriceIncreaseAdjustPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownInitialStopPercent
            // 
            this.numericUpDownInitialStopPercent.DecimalPlaces = 1;
            this.numericUpDownInitialStopPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownInitialStopPercent.Location = new Point(376, 12);
            this.numericUpDownInitialStopPercent.Name = "numericUpDownInitialStopPercent";
            this.numericUpDownInitialStopPercent.Size = new Size(52, 20);
            this.numericUpDownInitialStopPercent.TabIndex = 26;
            this.toolTip1.SetToolTip(this.numericUpDownInitialStopPercent, resources.GetString("numericUpDownInitialStopPercent.ToolTip"));
            this.numericUpDownInitialStopPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new Point(257, 90);
            this.label27.Name = "label27";
            this.label27.Size = new Size(78, 13);
            this.label27.TabIndex = 25;
            this.label27.Text = "Reverse Times";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new Point(12, 142);
            this.label26.Name = "label26";
            this.label26.Size = new Size(113, 13);
            this.label26.TabIndex = 24;
            this.label26.Text = "Re-Entry Above Exit %";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new Point(256, 116);
            this.label25.Name = "label25";
            this.label25.Size = new Size(84, 13);
            this.label25.TabIndex = 23;
            this.label25.Text = "Stop Pullback %";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new Point(12, 116);
            this.label24.Name = "label24";
            this.label24.Size = new Size(111, 13);
            this.label24.TabIndex = 22;
            this.label24.Text = "Stop Symbol Positions";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new Point(12, 65);
            this.label23.Name = "label23";
            this.label23.Size = new Size(84, 13);
            this.label23.TabIndex = 21;
            this.label23.Text = "Minimum Stop %";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new Point(256, 39);
            this.label22.Name = "label22";
            this.label22.Size = new Size(79, 13);
            this.label22.TabIndex = 20;
            this.label22.Text = "Tighten Stop %";
            // 
            // labelPriceIncreaseAdjustPercent
            // 
            this.labelPriceIncreaseAdjustPercent.AutoSize = true;
            this.labelPriceIncreaseAdjustPercent.Location = new Point(12, 39);
            this.labelPriceIncreaseAdjustPercent.Name = "labelPriceIncreaseAdjustPercent";
            this.labelPriceIncreaseAdjustPercent.Size = new Size(118, 13);
            this.labelPriceIncreaseAdjustPercent.TabIndex = 19;
            this.labelPriceIncreaseAdjustPercent.Text = "Price Increase Adjust %";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new Point(256, 13);
            this.label20.Name = "label20";
            this.label20.Size = new Size(67, 13);
            this.label20.TabIndex = 18;
            this.label20.Text = "Initial Stop %";
            // 
            // numericUpDownPriceIncreaseActivationPercent
            // 
            this.numericUpDownPriceIncreaseActivationPercent.DecimalPlaces = 1;
            this.numericUpDownPriceIncreaseActivationPercent.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownPriceIncreaseActivationPercent.Location = new Point(154, 11);
            this.numericUpDownPriceIncreaseActivationPercent.Name = "numericUpDownPriceIncreaseActivationPercent";
            this.numericUpDownPriceIncreaseActivationPercent.Size = new Size(52, 20);
            this.numericUpDownPriceIncreaseActivationPercent.TabIndex = 17;
            this.toolTip1.SetToolTip(this.numericUpDownPriceIncreaseActivationPercent, "Trailing stop will be activated when price increases (long position) or decreases (short position) this percent from the entry price.");
            this.numericUpDownPriceIncreaseActivationPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // labelPriceIncreaseActivationPercent
            // 
            this.labelPriceIncreaseActivationPercent.AutoSize = true;
            this.labelPriceIncreaseActivationPercent.Location = new Point(12, 13);
            this.labelPriceIncreaseActivationPercent.Name = "labelPriceIncreaseActivationPercent";
            this.labelPriceIncreaseActivationPercent.Size = new Size(136, 13);
            this.labelPriceIncreaseActivationPercent.TabIndex = 16;
            this.labelPriceIncreaseActivationPercent.Text = "Price Increase Activation %";
            // 
            // tabPageTradeWave
            // 
            this.tabPageTradeWave.Controls.Add(this.numericUpDownTradeWaveReentryTimeoutMinutes);
            this.tabPageTradeWave.Controls.Add(this.label19);
            this.tabPageTradeWave.Controls.Add(this.label17);
            this.tabPageTradeWave.Controls.Add(this.label13);
            this.tabPageTradeWave.Controls.Add(this.numericUpDownExcludeDistanceBetweenBands);
            this.tabPageTradeWave.Controls.Add(this.numericUpDownExcludeDistanceAboveTopPercent);
            this.tabPageTradeWave.Controls.Add(this.checkBoxTradeWaveCloseBelowBottom);
            this.tabPageTradeWave.Controls.Add(this.checkBoxTradeWaveCloseBelowTop);
            this.tabPageTradeWave.Controls.Add(this.checkBoxTradeWaveCloseAboveBottom);
            this.tabPageTradeWave.Controls.Add(this.checkBoxTradeWaveCloseAboveTop);
            this.tabPageTradeWave.Controls.Add(this.comboBoxTradeWaveTimeFrame);
            this.tabPageTradeWave.Controls.Add(this.label30);
            this.tabPageTradeWave.Controls.Add(this.labelExcludeDistanceAboveTopPercent);
            this.tabPageTradeWave.Controls.Add(this.label28);
            this.tabPageTradeWave.Location = new Point(4, 22);
            this.tabPageTradeWave.Name = "tabPageTradeWave";
            this.tabPageTradeWave.Padding = new Padding(3);
            this.tabPageTradeWave.Size = new Size(447, 172);
            this.tabPageTradeWave.TabIndex = 1;
            this.tabPageTradeWave.Text = "TI Wave";
            this.tabPageTradeWave.UseVisualStyleBackColor = true;
            // 
            // numericUpDownTradeWaveReentryTimeoutMinutes
            // 
            this.numericUpDownTradeWaveReentryTimeoutMinutes.Location = new Point(324, 146);
            this.numericUpDownTradeWaveReentryTimeoutMinutes.Name = "numericUpDownTradeWaveReentryTimeoutMinutes";
            this.numericUpDownTradeWaveReentryTimeoutMinutes.Size = new Size(52, 20);
            this.numericUpDownTradeWaveReentryTimeoutMinutes.TabIndex = 37;
            this.toolTip1.SetToolTip(this.numericUpDownTradeWaveReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position.");
            this.numericUpDownTradeWaveReentryTimeoutMinutes.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new Point(13, 148);
            this.label19.Name = "label19";
            this.label19.Size = new Size(129, 13);
            this.label19.TabIndex = 36;
            this.label19.Text = "Re-Entry Timeout Minutes";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new Point(13, 125);
            this.label17.Name = "label17";
            this.label17.Size = new Size(28, 13);
            this.label17.TabIndex = 33;
            this.label17.Text = "Exit";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new Point(13, 38);
            this.label13.Name = "label13";
            this.label13.Size = new Size(36, 13);
            this.label13.TabIndex = 32;
            this.label13.Text = "Entry";
            // 
            // numericUpDownExcludeDistanceBetweenBands
            // 
            this.numericUpDownExcludeDistanceBetweenBands.DecimalPlaces = 3;
            this.numericUpDownExcludeDistanceBetweenBands.Increment = new decimal(new int[] { 5, 0, 0, 131072 });
            this.numericUpDownExcludeDistanceBetweenBands.Location = new Point(324, 90);
            this.numericUpDownExcludeDistanceBetweenBands.Name = "numericUpDownExcludeDistanceBetweenBands";
            this.numericUpDownExcludeDistanceBetweenBands.Size = new Size(52, 20);
            this.numericUpDownExcludeDistanceBetweenBands.TabIndex = 31;
            this.toolTip1.SetToolTip(this.numericUpDownExcludeDistanceBetweenBands, "Exclude when distance between wave bands is less than this amount. Leave zero to disable.");
            this.numericUpDownExcludeDistanceBetweenBands.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // numericUpDownExcludeDistanceAboveTopPercent
            // 
            this.numericUpDownExcludeDistanceAboveTopPercent.Location = new Point(324, 64);
            this.numericUpDownExcludeDistanceAboveTopPercent.Name = "numericUpDownExcludeDistanceAboveTopPercent";
            this.numericUpDownExcludeDistanceAboveTopPercent.Size = new Size(52, 20);
            this.numericUpDownExcludeDistanceAboveTopPercent.TabIndex = 30;
            this.toolTip1.SetToolTip(this.numericUpDownExcludeDistanceAboveTopPercent, "Exclude when candle distance is greater than this percent from the wave. Leave zero to disable.");
            this.numericUpDownExcludeDistanceAboveTopPercent.Validating += new CancelEventHandler(this.NumericUpDown_Validating);
            // 
            // checkBoxTradeWaveCloseBelowBottom
            // 
            this.checkBoxTradeWaveCloseBelowBottom.AutoSize = true;
            this.checkBoxTradeWaveCloseBelowBottom.Location = new Point(230, 124);
            this.checkBoxTradeWaveCloseBelowBottom.Name = "checkBoxTradeWaveCloseBelowBottom";
            this.checkBoxTradeWaveCloseBelowBottom.Size = new Size(120, 17);
            this.checkBoxTradeWaveCloseBelowBottom.TabIndex = 29;
            this.checkBoxTradeWaveCloseBelowBottom.Text = "Close Below Bottom";
            this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseBelowBottom, "Candle closes below the bottom of the wave for exits.");
            this.checkBoxTradeWaveCloseBelowBottom.UseVisualStyleBackColor = true;
            // 
            // checkBoxTradeWaveCloseBelowTop
            // 
            this.checkBoxTradeWaveCloseBelowTop.AutoSize = true;
            this.checkBoxTradeWaveCloseBelowTop.Location = new Point(80, 124);
            this.checkBoxTradeWaveCloseBelowTop.Name = "checkBoxTradeWaveCloseBelowTop";
            this.checkBoxTradeWaveCloseBelowTop.Size = new Size(106, 17);
            this.checkBoxTradeWaveCloseBelowTop.TabIndex = 28;
            this.checkBoxTradeWaveCloseBelowTop.Text = "Close Below Top";
            this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseBelowTop, "Candle closes below the top of the wave for exits.");
            this.checkBoxTradeWaveCloseBelowTop.UseVisualStyleBackColor = true;
            // 
            // checkBoxTradeWaveCloseAboveBottom
            // 
            this.checkBoxTradeWaveCloseAboveBottom.AutoSize = true;
            this.checkBoxTradeWaveCloseAboveBottom.Location = new Point(228, 37);
            this.checkBoxTradeWaveCloseAboveBottom.Name = "checkBoxTradeWaveCloseAboveBottom";
            this.checkBoxTradeWaveCloseAboveBottom.Size = new Size(122, 17);
            this.checkBoxTradeWaveCloseAboveBottom.TabIndex = 27;
            this.checkBoxTradeWaveCloseAboveBottom.Text = "Close Above Bottom";
            this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseAboveBottom, "Candle closes above the bottom of the wave for entries.");
            this.checkBoxTradeWaveCloseAboveBottom.UseVisualStyleBackColor = true;
            // 
            // checkBoxTradeWaveCloseAboveTop
            // 
            this.checkBoxTradeWaveCloseAboveTop.AutoSize = true;
            this.checkBoxTradeWaveCloseAboveTop.Location = new Point(80, 37);
            this.checkBoxTradeWaveCloseAboveTop.Name = "checkBoxTradeWaveCloseAboveTop";
            this.checkBoxTradeWaveCloseAboveTop.Size = new Size(108, 17);
            this.checkBoxTradeWaveCloseAboveTop.TabIndex = 26;
            this.checkBoxTradeWaveCloseAboveTop.Text = "Close Above Top";
            this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseAboveTop, "Candle closes above the top of the wave for entries.");
            this.checkBoxTradeWaveCloseAboveTop.UseVisualStyleBackColor = true;
            // 
            // comboBoxTradeWaveTimeFrame
            // 
            this.comboBoxTradeWaveTimeFrame.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTradeWaveTimeFrame.FormattingEnabled = true;
            this.comboBoxTradeWaveTimeFrame.Items.AddRange(new object[] {
            "1m",
            "2m",
            "3m",
            "5m",
            "10m",
            "15m",
            "30m",
            "60m",
            "Day",
            "Week",
            "Month"});
            this.comboBoxTradeWaveTimeFrame.Location = new Point(80, 10);
            this.comboBoxTradeWaveTimeFrame.Name = "comboBoxTradeWaveTimeFrame";
            this.comboBoxTradeWaveTimeFrame.Size = new Size(71, 21);
            this.comboBoxTradeWaveTimeFrame.TabIndex = 25;
            this.toolTip1.SetToolTip(this.comboBoxTradeWaveTimeFrame, "Time frame based on candles.");
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new Point(12, 92);
            this.label30.Name = "label30";
            this.label30.Size = new Size(248, 13);
            this.label30.TabIndex = 19;
            this.label30.Text = "Exclude when distance between bands is less than";
            // 
            // labelExcludeDistanceAboveTopPercent
            // 
            this.labelExcludeDistanceAboveTopPercent.AutoSize = true;
            this.labelExcludeDistanceAboveTopPercent.Location = new Point(12, 66);
            this.labelExcludeDistanceAboveTopPercent.Name = "labelExcludeDistanceAboveTopPercent";
            this.labelExcludeDistanceAboveTopPercent.Size = new Size(254, 13);
            this.labelExcludeDistanceAboveTopPercent.TabIndex = 18;
            this.labelExcludeDistanceAboveTopPercent.Text = "Exclude when distance Above Top is greater than %";
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new Point(12, 13);
            this.label28.Name = "label28";
            this.label28.Size = new Size(62, 13);
            this.label28.TabIndex = 17;
            this.label28.Text = "Time Frame";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(258, 305);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 34;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new Point(163, 305);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(75, 23);
            this.buttonSave.TabIndex = 33;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // MoneyMachineExitStrategyControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.tabControlSettings);
            this.Controls.Add(this.checkBoxExitPositionOnStop);
            this.Controls.Add(this.checkBoxUseTradeWave);
            this.Controls.Add(this.numericUpDownManualExitReentryTimeoutMinutes);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.labelTitle);
            this.Name = "MoneyMachineExitStrategyControl";
            this.Size = new Size(492, 337);
            ((ISupportInitialize)(this.numericUpDownManualExitReentryTimeoutMinutes)).EndInit();
            this.tabControlSettings.ResumeLayout(false);
            this.tabPageRank.ResumeLayout(false);
            this.tabPageRank.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownProtectiveStopReentryTimeoutMinutes)).EndInit();
            ((ISupportInitialize)(this.numericUpDownForcedPriceDropBufferPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownProtectiveStopReverseTimes)).EndInit();
            ((ISupportInitialize)(this.numericUpDownRankAdjustmentPositions)).EndInit();
            ((ISupportInitialize)(this.numericUpDownRankAdjustmentMinutes)).EndInit();
            ((ISupportInitialize)(this.numericUpDownPriceDropBufferPercent)).EndInit();
            this.tabPageTrailingStop.ResumeLayout(false);
            this.tabPageTrailingStop.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownReentryAboveExitPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownStopPullbackPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownStopSymbolPositions)).EndInit();
            ((ISupportInitialize)(this.numericUpDownTrailingStopReverseTimes)).EndInit();
            ((ISupportInitialize)(this.numericUpDownMinimumStopPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownTightenStopPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownPriceIncreaseAdjustPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownInitialStopPercent)).EndInit();
            ((ISupportInitialize)(this.numericUpDownPriceIncreaseActivationPercent)).EndInit();
            this.tabPageTradeWave.ResumeLayout(false);
            this.tabPageTradeWave.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownTradeWaveReentryTimeoutMinutes)).EndInit();
            ((ISupportInitialize)(this.numericUpDownExcludeDistanceBetweenBands)).EndInit();
            ((ISupportInitialize)(this.numericUpDownExcludeDistanceAboveTopPercent)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
