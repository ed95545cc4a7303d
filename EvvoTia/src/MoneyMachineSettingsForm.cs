/*
 * Lets the user edit the money machine's trading settings: account, strategy, scanner filter,
 * entry and exit parameters, and named profiles. The constructor builds the controls, blanks the
 * optional numeric limits, fills the account and strategy lists, and runs LoadSettings. It then
 * starts two asynchronous server requests: one for the scanner filter definitions and one for the
 * profile list. Both callbacks return to the UI thread through MiscHelper.InvokeIfRequired before
 * they touch any control. Several skip flags are set only around code that changes a selection, so
 * that the selection-change handlers can leave out some of their side effects.
 * EnableDisableStrategyFields locks most inputs while the money machine is running.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using static CyleNia.TIProGUI.GuiEnvironment;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using System.Xml.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia
{
    public partial class MoneyMachineSettingsForm : Form
    {
        /// <summary>
        /// Assigned only in the constructor, after PopulateFields and LoadSettings have run. It is
        /// used to load the scanner configuration and is the source of _moneyMachineManager.
        /// </summary>
        readonly IConnectionMaster _connectionMaster;
        PositionsGrid _positionsGrid;
        /// <summary>
        /// Replaced on every InitConfigWindowManager call, which first abandons the previous
        /// instance.
        /// </summary>
        ConfigurationWindowManager _configurationWindowManager;
        MoneyMachineManager _moneyMachineManager;
        MoneyMachineSettingsClass _moneyMachineSettings;
        /// <summary>
        /// Profile id that SetProfile selects when the profile list loads and no _saveProfileId is
        /// pending. ProfileId exposes it.
        /// </summary>
        int _profileId;
        /// <summary>
        /// Holds the id that was selected before the profile list was reloaded with
        /// saveSelectedProfile true, so SetProfile can select it again and
        /// SetDefaultProfileCheckBox uses it instead of _profileId. It is reset to null at the
        /// start of each list load.
        /// </summary>
        int? _saveProfileId = null;
        /// <summary>
        /// True only while SetProfile assigns comboBoxProfile.SelectedItem with loadProfile false.
        /// It is cleared again right after that assignment.
        /// </summary>
        bool _skipLoadingProfile = false;
        /// <summary>
        /// Set by SetStrategy around its own selection, so comboBoxStrategy_SelectedIndexChanged
        /// does not fill in a generated profile name.
        /// </summary>
        bool _skipSettingProfileName = false;
        /// <summary>
        /// Set together with _skipSettingProfileName, so the strategy handler skips
        /// SwapExitStrategyControlVisibility during a programmatic selection.
        /// </summary>
        bool _skipUpdatingExitStrategy = false;
        /// <summary>
        /// Copied from GlobalDataSettings in the constructor. PopulateFields uses it to decide
        /// which accounts are listed.
        /// </summary>
        private bool _paperTradingOnly = true;
        /// <summary>
        /// Compared as a string with each filter item's tag in SetFilterCode to pick the filter
        /// selection.
        /// </summary>
        private string _filterCode = "";

        private IContainer components;
        private Label label1;
        private ComboBox comboBoxActiveAccount;
        private Label label2;
        private ComboBox comboBoxStrategy;
        private Label label3;
        private ComboBox comboBoxFilterCode;
        private Label label4;
        private Label label5;
        private NumericUpDown numericUpDownEntrySymbolPositions;
        private NumericUpDown numericUpDownMaxSymbolPositions;
        private Label label6;
        private NumericUpDown numericUpDownManualExitReentryTimeoutMinutes;
        private Label label7;
        private Label label8;
        private NumericUpDown numericUpDownMinimumPrice;
        private NumericUpDown numericUpDownMaximumPrice;
        private TabControl tabControlSettings;
        private TabPage tabPageRank;
        private Label label9;
        private Label label10;
        private Label label11;
        private Label label12;
        private ComboBox comboBoxPositionSizing;
        private ComboBox comboBoxTradeDirection;
        private ComboBox comboBoxTradeInitiation;
        private NumericUpDown numericUpDownPositionSize;
        private CheckBox checkBoxUseTradeWave;
        private TabPage tabPageTrailingStop;
        private Label label18;
        private Label labelForcedPriceDropBufferPercent;
        private Label label16;
        private Label label15;
        private Label label14;
        private Label labelPriceDropBufferPercent;
        private NumericUpDown numericUpDownRankAdjustmentPositions;
        private NumericUpDown numericUpDownRankAdjustmentMinutes;
        private NumericUpDown numericUpDownPriceDropBufferPercent;
        private CheckBox checkBoxReverseOnProtectiveStop;
        private NumericUpDown numericUpDownProtectiveStopReentryTimeoutMinutes;
        private NumericUpDown numericUpDownForcedPriceDropBufferPercent;
        private NumericUpDown numericUpDownProtectiveStopReverseTimes;
        private NumericUpDown numericUpDownPriceIncreaseActivationPercent;
        private Label labelPriceIncreaseActivationPercent;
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
        private CheckBox checkBoxReentryExceedsMaxPositions;
        private NumericUpDown numericUpDownReentryAboveExitPercent;
        private NumericUpDown numericUpDownStopPullbackPercent;
        private NumericUpDown numericUpDownStopSymbolPositions;
        private NumericUpDown numericUpDownTrailingStopReverseTimes;
        private CheckBox checkBoxReverseOnTrailingStop;
        private Label label30;
        private Label labelExcludeDistanceAboveTopPercent;
        private Label labelTradeWaveTimeFrame;
        private ComboBox comboBoxTradeWaveTimeFrame;
        private CheckBox checkBoxTradeWaveCloseAboveTop;
        private CheckBox checkBoxTradeWaveCloseBelowBottom;
        private CheckBox checkBoxTradeWaveCloseBelowTop;
        private CheckBox checkBoxTradeWaveCloseAboveBottom;
        private NumericUpDown numericUpDownExcludeDistanceBetweenBands;
        private NumericUpDown numericUpDownExcludeDistanceAboveTopPercent;
        private TextBox textBoxConfig;
        private Button buttonCancel;
        private CheckBox checkBoxExitPositionsOnStop;
        private Label label17;
        private Label label13;
        private ToolTip toolTip1;
        private NumericUpDown numericUpDownTradeWaveReentryTimeoutMinutes;
        private Label label19;
        private Label label21;
        private ComboBox comboBoxProfile;
        private Button buttonSaveProfile;
        private Button buttonSaveAsNewProfile;
        private RoundedPanel roundedPanel1;
        private SettingsControl settingsControl1;
        private RoundedPanel roundedPanel2;
        private RoundedPanel roundedPanel3;
        private RoundedPanel roundedPanel4;
        private RoundedPanel roundedPanelEntrySettings;
        private RoundedPanel roundedPanelTradeWaveSettings;
        private ContextMenuStrip contextMenuStripProfile;
        private ContextMenuStrip contextMenuStripStrategy;
        private ToolStripMenuItem manageProfilesToolStripMenuItem;
        private ToolStripMenuItem configureToolStripMenuItem;
        private ToolStripMenuItem pasteCollaborateToolStripMenuItem;
        private ToolStripMenuItem copyCollaborateToolStripMenuItem;
        private Button buttonShowCollaborateMenu;
        private Button buttonShowStrategyMenu;
        private CheckBox checkBoxDefaultProfile;
        private CheckBox checkBoxAutoAddManualPositions;
        private CheckBox checkBoxUsePriceAlertsForEntries;
        private Label label29;
        private NumericUpDown numericUpDownMinimumVolumeToday;
        private Label label31;
        private NumericUpDown numericUpDownMaximumSpread;
        private CheckBox checkBoxUseAlertsForEntries;
        private CheckBox checkBoxUseRaceForExits;
        private CheckBox checkBoxUseRaceForEntries;
        private NumericUpDown numericUpDownForcedPriceDropMinimumDollars;
        private NumericUpDown numericUpDownPriceDropMinimumDollars;
        private Label label33;
        private Label label32;
        private TabPage tabPageTimeDecay;
        private NumericUpDown numericUpDownTimeDecayExitPromptTimeoutSeconds;
        private Label label37;
        private NumericUpDown numericUpDownTimeDecayExitReentryTimeoutMinutes;
        private Label label36;
        private NumericUpDown numericUpDownTimeDecayExitRequiredGainPercent;
        private Label label35;
        private NumericUpDown numericUpDownTimeDecayExitAfterMinutes;
        private Label label34;
        private NumericUpDown numericUpDownTimeDecayExitRequiredGainDollars;
        private Label label38;
        private RoundedPanel roundedPanel5;
        private Label label39;
        private RoundedPanel roundedPanel6;
        private Label label40;
        private DateTimePicker dateTimePickerStartTime;
        private DateTimePicker dateTimePickerEntryCutoffTime;
        private CheckBox checkBoxRaceDefault;
        private TextBox textBoxStrategy;
        private TextBox textBoxProfile;


        public MoneyMachineSettingsForm(IConnectionMaster connectionMaster, PositionsGrid positionsGrid, MoneyMachineSettingsClass moneyMachineSetting)
        {
            InitializeComponent();

            // Each optional limit starts with empty text. The shared TextChanged handler then
            // blanks the text every time it parses as zero, so a zero limit appears empty instead
            // of showing 0.
            numericUpDownMinimumPrice.Text = "";
            numericUpDownMinimumPrice.TextChanged += NumericUpDown_TextChanged;
            numericUpDownMaximumPrice.Text = "";
            numericUpDownMaximumPrice.TextChanged += NumericUpDown_TextChanged;

            numericUpDownExcludeDistanceAboveTopPercent.Text = "";
            numericUpDownExcludeDistanceAboveTopPercent.TextChanged += NumericUpDown_TextChanged;
            numericUpDownExcludeDistanceBetweenBands.Text = "";
            numericUpDownExcludeDistanceBetweenBands.TextChanged += NumericUpDown_TextChanged;

            numericUpDownMinimumVolumeToday.Text = "";
            numericUpDownMinimumVolumeToday.TextChanged += NumericUpDown_TextChanged;
            numericUpDownMaximumSpread.Text = "";
            numericUpDownMaximumSpread.TextChanged += NumericUpDown_TextChanged;

            // The trade wave label comes from GlobalDataSettings, so the captions and tooltips
            // that use it are built here in code.
            labelTradeWaveTimeFrame.Text = GlobalDataSettings.TradeWaveLabel + " Time Frame";
            checkBoxUseTradeWave.Text = "Use " + GlobalDataSettings.TradeWaveLabel;

            toolTip1.SetToolTip(numericUpDownEntrySymbolPositions, "Number of symbols to create positions for when not in " + GlobalDataSettings.TradeWaveLabel
                + " mode. These are initially the first symbols returned using the selected strategy.");
            toolTip1.SetToolTip(checkBoxUseTradeWave, "Use the " + GlobalDataSettings.TradeWaveLabel + " service for trade entries and exits.");
            // Gives settingsControl1 a delegate back to this form's ShowSettingsSection.
            settingsControl1.ShowSettingsSection = new SettingsControl.ShowSettingsSectionDelegate(ShowSettingsSection);

            _positionsGrid = positionsGrid;
            _moneyMachineSettings = moneyMachineSetting;
            _paperTradingOnly = GlobalDataSettings.MoneyMachinePaperTradingOnly;

            // In development mode the form grows by 65 pixels, and the three bottom buttons move
            // down by the same 65 to stay in line with it. textBoxConfig is made visible.
            if (GuiEnvironment.DevelopmentMode)
            {
                Height += 65;
                buttonSaveProfile.Location = new Point(buttonSaveProfile.Location.X, buttonSaveProfile.Location.Y + 65);
                buttonSaveAsNewProfile.Location = new Point(buttonSaveAsNewProfile.Location.X, buttonSaveAsNewProfile.Location.Y + 65);
                buttonCancel.Location = new Point(buttonCancel.Location.X, buttonCancel.Location.Y + 65);

                textBoxConfig.Visible = true;
            }

            ShowSettingsSection(false);

            // PopulateFields fills the account and strategy lists and sets the sizing, direction
            // and initiation defaults before LoadSettings runs.
            PopulateFields();
            LoadSettings();

            // The connection and manager are set only at this point. InitConfigWindowManager and
            // GetMoneyMachineProfiles both use them, so those calls must stay after these
            // assignments.
            _connectionMaster = connectionMaster;
            _moneyMachineManager = connectionMaster.MoneyMachineManager;

            InitConfigWindowManager();
            // loadProfile true and saveSelectedProfile false. When the list arrives, the item
            // whose id equals _profileId is selected without the skip flag.
            GetMoneyMachineProfiles(true, false);
        }

        /// <summary>
        /// While entries come from a race and the money machine is running, two text boxes are
        /// shown and raised in the z-order: "Selected Race" for the profile, and the attached
        /// race's strategy name for the strategy. Otherwise both are hidden and sent back in the
        /// z-order.
        /// </summary>
        public void UpdateFromAttachedRace()
        {
            if (_moneyMachineSettings.UseRaceForEntry && _positionsGrid.MoneyMachineRunning)
            {
                textBoxProfile.Visible = true;
                textBoxProfile.Text = "Selected Race";
                textBoxProfile.BringToFront();
                textBoxStrategy.Visible = true;
                textBoxStrategy.Text = _positionsGrid.GetMoneyMachineAttachedRaceStrategyName();
                textBoxStrategy.BringToFront();
            }
            else
            {
                textBoxProfile.Visible = false;
                textBoxProfile.SendToBack();
                textBoxStrategy.Visible = false;
                textBoxStrategy.SendToBack();
            }
        }

        /// <summary>
        /// Blanks any of the optional numeric fields whose text parses as zero. For example, "0.00"
        /// becomes "", while non-numeric text stays as it is. Setting Text to "" fires TextChanged
        /// again, but "" fails TryParse, so the handler does not loop.
        /// </summary>
        private void NumericUpDown_TextChanged(object sender, EventArgs e)
        {
            var numericUpDown = sender as NumericUpDown;
            if (numericUpDown != null && Decimal.TryParse(numericUpDown.Text, out decimal num) && num == 0)
            {
                numericUpDown.Text = "";
            }
        }

        /// <summary>
        /// Read by SetProfile and LoadMoneyMachineProfiles whenever the profile list is loaded.
        /// Setting it does not change the current selection.
        /// </summary>
        public int ProfileId
        {
            get { return _profileId; }
            set { _profileId = value; }
        }

        /// <summary>
        /// Runs once from the constructor. It fills the account and strategy combos and sets the
        /// sizing, size, direction and initiation defaults.
        /// </summary>
        private void PopulateFields()
        {
            var accountList = _positionsGrid.Accounts.ToList();
            foreach (var account in accountList)
            {
                // In paper-only mode, only accounts whose broker object's type is named
                // PaperManager are listed. Otherwise, only accounts whose broker internal code is
                // in MoneyMachineAccountCodes are listed. Each item's tag is the user account id,
                // a pipe, and then the broker code. For example, account 42 gets a tag that starts
                // "42|", which is the format SetActiveAccount parses.
                if ((_paperTradingOnly && account.Broker.GetType().Name == "PaperManager") ||
                    (!_paperTradingOnly && GlobalDataSettings.MoneyMachineAccountCodes.Contains(account.Broker.InternalCode())))
                {
                    comboBoxActiveAccount.Items.Add(new ComboBoxItem(account.PrivacyName, account.UserAccountId + "|" + account.Broker.InternalCode()));
                }
            }

            // The first listed account is selected by default. If no account passes the filter,
            // nothing is selected.
            if (comboBoxActiveAccount.Items.Count > 0)
            {
                comboBoxActiveAccount.SelectedIndex = 0;
            }

            // Each trading rule is shown by its title and tagged with its rule name. SetStrategy
            // and the selection handler both work with that name.
            foreach (var rule in GlobalDataSettings.MoneyMachineTradingRules)
            {
                comboBoxStrategy.Items.Add(new ComboBoxItem(rule.RuleTitle, rule.RuleName));
            }

            // The selection is made by string value, so it takes effect only if the combo's items
            // are those strings. A sizing mode other than these two leaves the selection
            // unchanged.
            if (GuiEnvironment.MMPositionSizingMode == MMPositionSizing.DollarsPerTrade)
            {
                comboBoxPositionSizing.SelectedItem = "Dollars";
            }
            else if (GuiEnvironment.MMPositionSizingMode == MMPositionSizing.SharesPerTrade)
            {
                comboBoxPositionSizing.SelectedItem = "Shares";
            }
            // Setting NumericUpDown.Value outside the control's Minimum to Maximum range throws
            // ArgumentOutOfRangeException.
            numericUpDownPositionSize.Value = GuiEnvironment.MMPositionSize;
            comboBoxTradeDirection.SelectedIndex = 0;
            comboBoxTradeInitiation.SelectedIndex = 0;
        }

        /// <summary>
        /// Abandons any earlier manager and asks the server for the scanner configuration. The
        /// result arrives later in OnConfigWindowManagerLoaded.
        /// </summary>
        private void InitConfigWindowManager()
        {
            if (null != _configurationWindowManager)
                _configurationWindowManager.Abandon();

            _configurationWindowManager = new ConfigurationWindowManager();
            _configurationWindowManager.LoadFromServer(_connectionMaster, ConfigurationType.Scanner, OnConfigWindowManagerLoaded);
        }

        /// <summary>
        /// Ignores a null manager, one that is not loaded, or one whose configuration type is not
        /// Scanner. Otherwise, on the UI thread, it adds one item per filter in FiltersInOrder
        /// order, showing LongDescription and tagged with InternalCode. It then calls SetFilterCode
        /// to select the filter that matches _filterCode.
        /// </summary>
        private void OnConfigWindowManagerLoaded(ConfigurationWindowManager configurationWindowManager)
        {
            if (null != configurationWindowManager && configurationWindowManager.Loaded &&
                configurationWindowManager.ConfigurationType == ConfigurationType.Scanner)
            {
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    foreach (Filter filter in configurationWindowManager.FiltersInOrder.ToList())
                    {
                        comboBoxFilterCode.Items.Add(new ComboBoxItem(filter.LongDescription, filter.InternalCode));
                    }

                    SetFilterCode();
                });
            }
        }

        /// <summary>
        /// Requests every profile from the manager. The response string arrives later and is passed
        /// on together with both flags unchanged.
        /// </summary>
        private void GetMoneyMachineProfiles(bool loadProfile, bool saveSelectedProfile)
        {
            _moneyMachineManager.GetAllProfiles(delegate (string profilesResponse)
            {
                LoadMoneyMachineProfiles(profilesResponse, loadProfile, saveSelectedProfile);
            });
        }

        /// <summary>
        /// Rebuilds the profile list on the UI thread. When saveSelectedProfile is set, the
        /// selected profile's id is recorded first, because Items.Clear discards the selection.
        /// Public profiles (UserId -1) get a " [Public]" suffix, and every item is tagged with its
        /// integer Id. For example, after profile 7 is saved while _profileId is 3, profile 7 is
        /// selected again and the default checkbox reflects 7.
        /// </summary>
        private void LoadMoneyMachineProfiles(string profilesMessage, bool loadProfile, bool saveSelectedProfile)
        {
            MiscHelper.InvokeIfRequired(this, delegate ()
            {
                _saveProfileId = null;
                if (saveSelectedProfile && (comboBoxProfile.SelectedItem != null))
                {
                    _saveProfileId = (int)((ComboBoxItem)comboBoxProfile.SelectedItem).Tag;
                }
                GlobalDataSettings.LoadMoneyMachineProfiles(profilesMessage);
                comboBoxProfile.Items.Clear();
                foreach (MoneyMachineProfile profile in GlobalDataSettings.MoneyMachineProfilesRoot.Profiles)
                {
                    comboBoxProfile.Items.Add(new ComboBoxItem(
                            profile.Name + ((profile.UserId == -1) ? " [Public]" : ""),
                            profile.Id));
                }
                // Selection happens only after the item list is complete, so SetProfile can find
                // the target id.
                SetProfile(loadProfile);

                SetDefaultProfileCheckBox(_saveProfileId != null ? (int)_saveProfileId : _profileId);
            });
        }

        /// <summary>
        /// Picks the item whose tag equals _saveProfileId if one is pending, otherwise the item
        /// whose tag equals _profileId. With duplicate ids the last match wins. If nothing matches,
        /// the combo stays without a selection after the Clear.
        /// </summary>
        private void SetProfile(bool loadProfile)
        {
            ComboBoxItem selectedItem = null;
            foreach (ComboBoxItem item in comboBoxProfile.Items)
            {
                if ((_saveProfileId != null) && ((int)item.Tag == (int)_saveProfileId))
                {
                    selectedItem = item;
                }
                else if ((_saveProfileId == null) && ((int)item.Tag == _profileId))
                {
                    selectedItem = item;
                }
            }
            if (selectedItem != null)
            {
                // Setting SelectedItem raises the combo's selection events synchronously, so the
                // flag is true for the whole of that handling and false again afterwards.
                _skipLoadingProfile = !loadProfile;
                comboBoxProfile.SelectedItem = selectedItem;
                _skipLoadingProfile = false;
            }
        }

        /// <summary>
        /// Selects the filter item whose tag string equals _filterCode, with the last match
        /// winning. If nothing matches, the current selection stays.
        /// </summary>
        private void SetFilterCode()
        {
            ComboBoxItem selectedItem = null;
            foreach (ComboBoxItem item in comboBoxFilterCode.Items)
            {
                if (item.Tag.ToString() == _filterCode)
                {
                    selectedItem = item;
                }
            }
            if (selectedItem != null)
            {
                comboBoxFilterCode.SelectedItem = selectedItem;
            }
        }

        /// <summary>
        /// Selects the account whose tag starts with the given id. The text before the first pipe
        /// is parsed as an integer, so "42|..." yields 42. Convert.ToInt32 throws if that prefix is
        /// not numeric. Every tag built in PopulateFields contains a pipe.
        /// </summary>
        private void SetActiveAccount(int userAccountID)
        {
            ComboBoxItem selectedItem = null;
            foreach (ComboBoxItem item in comboBoxActiveAccount.Items)
            {
                var account = item.Tag.ToString();
                var thisUserAccountID = Convert.ToInt32(account.Substring(0, account.IndexOf("|")));
                if (thisUserAccountID == userAccountID)
                {
                    selectedItem = item;
                }
            }
            if (selectedItem != null)
            {
                comboBoxActiveAccount.SelectedItem = selectedItem;
            }
        }

        /// <summary>
        /// When a rule with this name is listed, it is selected with both skip flags set. The
        /// handler then still populates the strategy fields but neither swaps the exit controls nor
        /// generates a profile name. When no rule matches, the selection is cleared and the name is
        /// shown as free text with the "[FAKE STRATEGY]" marker removed. For example, "[FAKE
        /// STRATEGY]Momentum" is shown as "Momentum".
        /// </summary>
        private void SetStrategy(string ruleName)
        {
            ComboBoxItem selectedItem = null;
            foreach (ComboBoxItem item in comboBoxStrategy.Items)
            {
                if (item.Tag.ToString() == ruleName)
                {
                    selectedItem = item;
                }
            }
            if (selectedItem != null)
            {
                _skipSettingProfileName = true;
                _skipUpdatingExitStrategy = true;
                comboBoxStrategy.SelectedItem = selectedItem;
                _skipSettingProfileName = false;
                _skipUpdatingExitStrategy = false;
            }
            else
            {
                comboBoxStrategy.SelectedItem = null;
                comboBoxStrategy.Text = ruleName.Replace("[FAKE STRATEGY]", "");
            }
        }

        /// <summary>
        /// Does nothing when the selection is null, which is the case after SetStrategy's no-match
        /// branch. Otherwise it loads the fields for the selected rule name.
        /// </summary>
        private void comboBoxStrategy_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxStrategy.SelectedItem != null)
            {
                PopulateStrategyFields(((ComboBoxItem)comboBoxStrategy.SelectedItem).Tag.ToString());
                if (!_skipUpdatingExitStrategy)
                {
                    SwapExitStrategyControlVisibility();
                }
                // A new profile name is generated only when the profile box has blank text and no
                // profile is selected, so an existing or typed name is never overwritten.
                if (!_skipSettingProfileName && ((comboBoxProfile.Text.Trim() == "") && (comboBoxProfile.SelectedItem == null)))
                {
                    comboBoxProfile.Text = GenerateNewProfileName();
                }
            }
        }

        /// <summary>
        /// Each listed control is disabled while the money machine is running and re-enabled when
        /// it is not. This has to be called again whenever the running state or the entry
        /// checkboxes change.
        /// </summary>
        public void EnableDisableStrategyFields()
        {
            comboBoxProfile.Enabled = !_positionsGrid.MoneyMachineRunning;
            comboBoxActiveAccount.Enabled = !_positionsGrid.MoneyMachineRunning;
            comboBoxStrategy.Enabled = !_positionsGrid.MoneyMachineRunning;

            //COLLABORATE
            comboBoxFilterCode.Enabled = !_positionsGrid.MoneyMachineRunning;

            //SELECTED RACE
            numericUpDownManualExitReentryTimeoutMinutes.Enabled = !_positionsGrid.MoneyMachineRunning;

            //RANK
            comboBoxPositionSizing.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownPositionSize.Enabled = !_positionsGrid.MoneyMachineRunning;
            comboBoxTradeDirection.Enabled = !_positionsGrid.MoneyMachineRunning;
            comboBoxTradeInitiation.Enabled = !_positionsGrid.MoneyMachineRunning;

            //ENTRY SETTINGS
            checkBoxUseTradeWave.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxUsePriceAlertsForEntries.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxUseAlertsForEntries.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxUseRaceForEntries.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxUseRaceForExits.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxRaceDefault.Enabled = !_positionsGrid.MoneyMachineRunning;
            // The price, volume and spread limits are also disabled when price alerts or the race
            // drive entries. The same condition hides the configure and paste menu items below.
            numericUpDownMinimumPrice.Enabled = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked;
            numericUpDownMaximumPrice.Enabled = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked;
            numericUpDownMinimumVolumeToday.Enabled = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked;
            numericUpDownMaximumSpread.Enabled = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked;

            //TRADEWAVE
            comboBoxTradeWaveTimeFrame.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxTradeWaveCloseAboveTop.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxTradeWaveCloseAboveBottom.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxTradeWaveCloseBelowTop.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxTradeWaveCloseBelowBottom.Enabled = !_positionsGrid.MoneyMachineRunning;

            //TRAILING STOP
            numericUpDownPriceDropBufferPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownPriceDropMinimumDollars.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownForcedPriceDropBufferPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownForcedPriceDropMinimumDollars.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownProtectiveStopReentryTimeoutMinutes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownRankAdjustmentMinutes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownRankAdjustmentPositions.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxReverseOnProtectiveStop.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownProtectiveStopReverseTimes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownPriceIncreaseActivationPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownInitialStopPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownPriceIncreaseAdjustPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTightenStopPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownMinimumStopPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxReverseOnTrailingStop.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTrailingStopReverseTimes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownStopSymbolPositions.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownStopPullbackPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownReentryAboveExitPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            checkBoxReentryExceedsMaxPositions.Enabled = !_positionsGrid.MoneyMachineRunning;
            configureToolStripMenuItem.Visible = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked; ;
            pasteCollaborateToolStripMenuItem.Visible = !_positionsGrid.MoneyMachineRunning && !checkBoxUsePriceAlertsForEntries.Checked && !checkBoxUseRaceForEntries.Checked;

            //PROFILE
            buttonSaveAsNewProfile.Enabled = !_positionsGrid.MoneyMachineRunning;

            //TIMEOUTS
            numericUpDownTimeDecayExitAfterMinutes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTimeDecayExitRequiredGainPercent.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTimeDecayExitRequiredGainDollars.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTimeDecayExitReentryTimeoutMinutes.Enabled = !_positionsGrid.MoneyMachineRunning;
            numericUpDownTimeDecayExitPromptTimeoutSeconds.Enabled = !_positionsGrid.MoneyMachineRunning;

            //SCHEDULE
            dateTimePickerStartTime.Enabled = !_positionsGrid.MoneyMachineRunning;
        }

        /// <summary>
        /// Reads the minimum and maximum price, today's minimum volume and the maximum spread from
        /// a config string. Each value is capped with Math.Min at the control's Maximum, so an
        /// oversized value does not throw when assigned. For example, a maximum price of 50000 on a
        /// control whose Maximum is 10000 is set to 10000. Only the upper bound is capped. A
        /// resulting zero is shown blank by NumericUpDown_TextChanged.
        /// </summary>
        private void PopulateMinMaxPriceFields(string config)
        {
            numericUpDownMinimumPrice.Value = Math.Min(ConfigStringTools.GetConfigMinimumPrice(config), numericUpDownMinimumPrice.Maximum);
            numericUpDownMaximumPrice.Value = Math.Min(ConfigStringTools.GetConfigMaximumPrice(config), numericUpDownMaximumPrice.Maximum);
            numericUpDownMinimumVolumeToday.Value = Math.Min(ConfigStringTools.GetConfigMinimumVolumeToday(config), numericUpDownMinimumVolumeToday.Maximum);
            numericUpDownMaximumSpread.Value = Math.Min(ConfigStringTools.GetConfigMaximumSpread(config), numericUpDownMaximumSpread.Maximum);
        }
    }
}
