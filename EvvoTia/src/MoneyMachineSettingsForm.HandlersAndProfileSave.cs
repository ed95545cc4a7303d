/*
 * Implements the settings form's event handlers and the profile save path for the money machine
 * settings. Check boxes for the four entry modes (TradeWave, price alerts, alerts, race) uncheck
 * one another, and the price, volume and spread boxes are written back into the config string in
 * textBoxConfig. Panels are swapped between entry and exit settings. Saving runs
 * CheckMainSettings, then SaveSettings, then SaveProfile, which serializes _moneyMachineSettings
 * to JSON and passes it to the manager's add or update call. ProfileSaved then handles the
 * response, updating the shared profile list and the profile combo box while _skipLoadingProfile
 * keeps the selection change from reloading the profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.Logging;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.XML;
using System.Xml;
using Newtonsoft.Json;

namespace EvvoTia
{
    public partial class MoneyMachineSettingsForm : Form
    {
        /// <summary>
        /// Copies every listed property from the given settings onto the existing
        /// _moneyMachineSettings object, one by one. The field keeps its reference, so any code
        /// holding that same instance sees the new values. A property added to the settings class
        /// is not carried over unless it is also added here.
        /// </summary>
        private void CopySettings(MoneyMachineSettingsClass newMoneyMachineSettings)
        {
            _moneyMachineSettings.UserAccountId = newMoneyMachineSettings.UserAccountId;
            _moneyMachineSettings.BrokerInternalCode = newMoneyMachineSettings.BrokerInternalCode;
            _moneyMachineSettings.RuleName = newMoneyMachineSettings.RuleName;
            _moneyMachineSettings.FilterCode = newMoneyMachineSettings.FilterCode;
            _moneyMachineSettings.Config = newMoneyMachineSettings.Config;

            _moneyMachineSettings.EntrySymbolPositions = newMoneyMachineSettings.EntrySymbolPositions;
            _moneyMachineSettings.MaxSymbolPositions = newMoneyMachineSettings.MaxSymbolPositions;
            _moneyMachineSettings.ManualExitReentryTimeoutMinutes = newMoneyMachineSettings.ManualExitReentryTimeoutMinutes;
            _moneyMachineSettings.PositionSizingMode = newMoneyMachineSettings.PositionSizingMode;
            _moneyMachineSettings.PositionSize = newMoneyMachineSettings.PositionSize;

            _moneyMachineSettings.TradeDirection = newMoneyMachineSettings.TradeDirection;
            _moneyMachineSettings.TradeInitiation = newMoneyMachineSettings.TradeInitiation;

            _moneyMachineSettings.UseTradeWave = newMoneyMachineSettings.UseTradeWave;
            _moneyMachineSettings.UsePriceAlertsForEntry = newMoneyMachineSettings.UsePriceAlertsForEntry;
            _moneyMachineSettings.UseAlertsForEntry = newMoneyMachineSettings.UseAlertsForEntry;
            _moneyMachineSettings.UseRaceForEntry = newMoneyMachineSettings.UseRaceForEntry;
            _moneyMachineSettings.UseRaceForExit = newMoneyMachineSettings.UseRaceForExit;
            _moneyMachineSettings.RaceDefault = newMoneyMachineSettings.RaceDefault;

            _moneyMachineSettings.TradeWaveTimeFrame = newMoneyMachineSettings.TradeWaveTimeFrame;
            _moneyMachineSettings.TradeWaveCloudNumber = newMoneyMachineSettings.TradeWaveCloudNumber;

            _moneyMachineSettings.TradeWaveCloseAboveTop = newMoneyMachineSettings.TradeWaveCloseAboveTop;
            _moneyMachineSettings.TradeWaveCloseAboveBottom = newMoneyMachineSettings.TradeWaveCloseAboveBottom;
            _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent = newMoneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent;
            _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands = newMoneyMachineSettings.TradeWaveExcludeDistanceBetweenBands;

            _moneyMachineSettings.TradeWaveCloseBelowTop = newMoneyMachineSettings.TradeWaveCloseBelowTop;
            _moneyMachineSettings.TradeWaveCloseBelowBottom = newMoneyMachineSettings.TradeWaveCloseBelowBottom;
            _moneyMachineSettings.TradeWaveReentryTimeoutMinutes = newMoneyMachineSettings.TradeWaveReentryTimeoutMinutes;

            _moneyMachineSettings.TradeWavePreMarket = newMoneyMachineSettings.TradeWavePreMarket;
            _moneyMachineSettings.TradeWavePostMarket = newMoneyMachineSettings.TradeWavePostMarket;

            _moneyMachineSettings.PriceDropBufferPercent = newMoneyMachineSettings.PriceDropBufferPercent;
            _moneyMachineSettings.PriceDropMinimumDollars = newMoneyMachineSettings.PriceDropMinimumDollars;
            _moneyMachineSettings.ForcedPriceDropBufferPercent = newMoneyMachineSettings.ForcedPriceDropBufferPercent;
            _moneyMachineSettings.ForcedPriceDropMinimumDollars = newMoneyMachineSettings.ForcedPriceDropMinimumDollars;
            _moneyMachineSettings.ForcedExitReentryTimeoutMinutes = newMoneyMachineSettings.ForcedExitReentryTimeoutMinutes;

            _moneyMachineSettings.RankAdjustmentMinutes = newMoneyMachineSettings.RankAdjustmentMinutes;
            _moneyMachineSettings.RankAdjustmentPositions = newMoneyMachineSettings.RankAdjustmentPositions;

            _moneyMachineSettings.ProtectiveStopReverse = newMoneyMachineSettings.ProtectiveStopReverse;
            _moneyMachineSettings.ProtectiveStopReverseTimes = newMoneyMachineSettings.ProtectiveStopReverseTimes;

            _moneyMachineSettings.TrailingStopPriceIncreaseActivationPercent = newMoneyMachineSettings.TrailingStopPriceIncreaseActivationPercent;
            _moneyMachineSettings.TrailingStopInitialPercent = newMoneyMachineSettings.TrailingStopInitialPercent;
            _moneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent = newMoneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent;
            _moneyMachineSettings.TrailingStopTightenPercent = newMoneyMachineSettings.TrailingStopTightenPercent;
            _moneyMachineSettings.TrailingStopMinimumPercent = newMoneyMachineSettings.TrailingStopMinimumPercent;
            _moneyMachineSettings.TrailingStopReverse = newMoneyMachineSettings.TrailingStopReverse;
            _moneyMachineSettings.TrailingStopReverseTimes = newMoneyMachineSettings.TrailingStopReverseTimes;
            _moneyMachineSettings.TrailingStopSymbolPositions = newMoneyMachineSettings.TrailingStopSymbolPositions;
            _moneyMachineSettings.TrailingStopPullbackPercent = newMoneyMachineSettings.TrailingStopPullbackPercent;

            _moneyMachineSettings.ReEntryAboveExitPricePercent = newMoneyMachineSettings.ReEntryAboveExitPricePercent;
            _moneyMachineSettings.ReEntryExceedsMaxPositions = newMoneyMachineSettings.ReEntryExceedsMaxPositions;

            _moneyMachineSettings.ExitPositionsOnStop = newMoneyMachineSettings.ExitPositionsOnStop;

            _moneyMachineSettings.AutoAddManualPositions = newMoneyMachineSettings.AutoAddManualPositions;

            _moneyMachineSettings.CloudLink = newMoneyMachineSettings.CloudLink;

            _moneyMachineSettings.TimeDecayExitAfterMinutes = newMoneyMachineSettings.TimeDecayExitAfterMinutes;
            _moneyMachineSettings.TimeDecayExitRequiredGainPercent = newMoneyMachineSettings.TimeDecayExitRequiredGainPercent;
            _moneyMachineSettings.TimeDecayExitRequiredGainDollars = newMoneyMachineSettings.TimeDecayExitRequiredGainDollars;
            _moneyMachineSettings.TimeDecayExitReentryTimeoutMinutes = newMoneyMachineSettings.TimeDecayExitReentryTimeoutMinutes;
            _moneyMachineSettings.TimeDecayExitPromptTimeoutSeconds = newMoneyMachineSettings.TimeDecayExitPromptTimeoutSeconds;
            _moneyMachineSettings.StartTime = newMoneyMachineSettings.StartTime;
            _moneyMachineSettings.EntryCutoffTime = newMoneyMachineSettings.EntryCutoffTime;
            _moneyMachineSettings.Updated = newMoneyMachineSettings.Updated;
        }

        /// <summary>
        /// Only sets the dialog result, which closes a modally shown form. No settings are written
        /// back.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Each of the four filter boxes rebuilds the config from all four current values, not just
        /// its own. Changing the minimum price from 1 to 2 therefore also rewrites the maximum
        /// price, volume and spread that are already in textBoxConfig.
        /// </summary>
        private void numericUpDownMinimumPrice_ValueChanged(object sender, EventArgs e)
        {
            textBoxConfig.Text =
                ConfigStringTools.UpdateConfigMinimumMaximumPrices(textBoxConfig.Text,
                    numericUpDownMinimumPrice.Value, numericUpDownMaximumPrice.Value,
                    numericUpDownMinimumVolumeToday.Value, numericUpDownMaximumSpread.Value);
        }

        private void numericUpDownMaximumPrice_ValueChanged(object sender, EventArgs e)
        {
            textBoxConfig.Text =
                ConfigStringTools.UpdateConfigMinimumMaximumPrices(textBoxConfig.Text, numericUpDownMinimumPrice.Value,
                    numericUpDownMaximumPrice.Value,
                    numericUpDownMinimumVolumeToday.Value, numericUpDownMaximumSpread.Value);
        }

        /// <summary>
        /// Any direction other than exactly "Short" gets the long labels. For shorts, the TradeWave
        /// band checkboxes are mirrored, so the control bound to "close above top" reads "Close
        /// Below Bottom". Only the captions change, while the underlying settings properties keep
        /// their long-side names. The two stop price labels read the same in both branches.
        /// </summary>
        private void ShowTradeDirectionLabels(string tradeDirection)
        {
            if (tradeDirection == "Short")
            {
                checkBoxTradeWaveCloseAboveTop.Text = "Close Below Bottom";
                checkBoxTradeWaveCloseAboveBottom.Text = "Close Below Top";
                checkBoxTradeWaveCloseBelowTop.Text = "Close Above Bottom";
                checkBoxTradeWaveCloseBelowBottom.Text = "Close Above Top";
                labelExcludeDistanceAboveTopPercent.Text = "Exclude when distance Below Bottom is greater than %";

                labelPriceDropBufferPercent.Text = "Stop Price %";
                labelForcedPriceDropBufferPercent.Text = "Forced Stop Price %";
                labelPriceIncreaseActivationPercent.Text = "Price Drop Activation %";
                labelPriceIncreaseAdjustPercent.Text = "Price Drop Adjust %";
            }
            else
            {
                checkBoxTradeWaveCloseAboveTop.Text = "Close Above Top";
                checkBoxTradeWaveCloseAboveBottom.Text = "Close Above Bottom";
                checkBoxTradeWaveCloseBelowTop.Text = "Close Below Top";
                checkBoxTradeWaveCloseBelowBottom.Text = "Close Below Bottom";
                labelExcludeDistanceAboveTopPercent.Text = "Exclude when distance Above Top is greater than %";

                labelPriceDropBufferPercent.Text = "Stop Price %";
                labelForcedPriceDropBufferPercent.Text = "Forced Stop Price %";
                labelPriceIncreaseActivationPercent.Text = "Price Increase Activation %";
                labelPriceIncreaseAdjustPercent.Text = "Price Increase Adjust %";
            }
        }

        /// <summary>
        /// SelectedItem is converted with ToString, so this handler expects an item to be selected
        /// when it fires.
        /// </summary>
        private void comboBoxTradeDirection_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowTradeDirectionLabels(comboBoxTradeDirection.SelectedItem.ToString());
        }

        /// <summary>
        /// Pushes only position limits, exit-on-stop and three TradeWave values from
        /// _moneyMachineSettings into the controls. The TradeWave values are copied only when
        /// UseTradeWave is true, so otherwise their boxes keep whatever they already show.
        /// </summary>
        public void UpdateSettingsFromLauncher()
        {
            numericUpDownMaxSymbolPositions.Value = _moneyMachineSettings.MaxSymbolPositions;
            numericUpDownEntrySymbolPositions.Value = _moneyMachineSettings.EntrySymbolPositions;
            checkBoxExitPositionsOnStop.Checked = _moneyMachineSettings.ExitPositionsOnStop;
            if (_moneyMachineSettings.UseTradeWave == true)
            {
                numericUpDownExcludeDistanceAboveTopPercent.Value = _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent;
                numericUpDownExcludeDistanceBetweenBands.Value = _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands;
                numericUpDownTradeWaveReentryTimeoutMinutes.Value = _moneyMachineSettings.TradeWaveReentryTimeoutMinutes;
            }
        }

        /// <summary>
        /// Opens an alerts-type config window when alerts are used for entries, and a list-type
        /// window otherwise. Only the list window gets the placeholder substitution and the extra
        /// columns.
        /// </summary>
        private void ShowConfiguration()
        {
            ConfigWindowWrapper configWindow = null;

            if (checkBoxUseAlertsForEntries.Checked)
            {
                configWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
                configWindow.InitialConfig = textBoxConfig.Text;
            }
            else
            {
                configWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.List, _connectionMaster);
                if (comboBoxFilterCode.SelectedItem != null)
                {
                    // The stored config may hold the literal [FILTER_CODE] placeholder. It is
                    // replaced with the selected filter item's Tag so the window opens with a
                    // concrete filter, while textBoxConfig itself keeps the placeholder.
                    configWindow.InitialConfig =
                        textBoxConfig.Text.Replace("[FILTER_CODE]",
                            ((ComboBoxItem) comboBoxFilterCode.SelectedItem).Tag.ToString());
                }
                else
                {
                    configWindow.InitialConfig = textBoxConfig.Text;
                }

                // Adds each column node under TOPLIST_WINDOW/COLUMNS in the GUI XML config as a
                // display-only field on the list window.
                foreach (XmlNode column in GuiEnvironment.XmlConfig.Node("TOPLIST_WINDOW").Node("COLUMNS").Enum())
                {
                    configWindow.ExtraColumns.Add(new DisplayOnlyField(column));
                }
            }

            configWindow.ShowIt();
            // On OK, the strategy's config string is passed through UpdateConfigFilterCodeSyntax
            // before it is stored. The price fields, strategy name and trade direction are then
            // refreshed from that stored text, the same sequence the paste handler uses.
            if (configWindow.Canceled == false)
            {
                textBoxConfig.Text = ConfigStringTools.UpdateConfigFilterCodeSyntax(configWindow.Strategy.MakeConfigString());
                PopulateMinMaxPriceFields(textBoxConfig.Text);
                SetStrategyNameFromConfig(textBoxConfig.Text);
                UpdateTradeDirection(true);
            }
        }

        /// <summary>
        /// Takes the window name from the config and shows it as the strategy name. The selection
        /// is cleared first so the combo box displays free text instead of keeping a list item that
        /// no longer matches.
        /// </summary>
        private void SetStrategyNameFromConfig(string config)
        {
            string strategyName = ConfigStringTools.GetConfigWindowName(config);
            if (comboBoxStrategy.Text != strategyName)
            {
                comboBoxStrategy.SelectedItem = null;
                comboBoxStrategy.Text = strategyName;
            }
        }

        /// <summary>
        /// Entry symbol positions can be edited only while TradeWave is off.
        /// </summary>
        private void checkBoxUseTradeWave_CheckedChanged(object sender, EventArgs e)
        {
            numericUpDownEntrySymbolPositions.Enabled = !checkBoxUseTradeWave.Checked;

            // Turning TradeWave on unchecks the other three entry modes. Their own handlers run
            // with Checked false, so their exclusion blocks do not fire back.
            if (checkBoxUseTradeWave.Checked == true)
            {
                if (checkBoxUsePriceAlertsForEntries.Checked == true ||
                    checkBoxUseAlertsForEntries.Checked == true ||
                    checkBoxUseRaceForEntries.Checked == true)
                {
                    checkBoxUsePriceAlertsForEntries.Checked = false;
                    checkBoxUseAlertsForEntries.Checked = false;
                    checkBoxUseRaceForEntries.Checked = false;
                }
            }
        }

        private void MoneyMachineSettingsForm_Shown(object sender, EventArgs e)
        {
            // Clears the selection that can appear when the text box first receives focus.
            textBoxConfig.SelectionLength = 0; // remove highlighted text
            EnableDisableStrategyFields();
            UpdateFromAttachedRace();
        }

        /// <summary>
        /// Shared validator for numeric boxes. It parses the typed text, falls back to 0 for blank
        /// or unparsable input, and clamps the result to the control's range. For example, with
        /// Minimum 1 and Maximum 100, "abc" becomes 0 and then 1, and "250" becomes 100. Value is
        /// assigned only if it changed, so ValueChanged does not fire needlessly. The text is then
        /// reset to match Value.
        /// </summary>
        private void NumericUpDown_Validating(object sender, CancelEventArgs e)
        {
            if (sender is NumericUpDown thisNumericUpDown)
            {

                decimal value;
                if (string.IsNullOrWhiteSpace(thisNumericUpDown.Text))
                    value = 0.0m;
                else if (!decimal.TryParse(thisNumericUpDown.Text, out value))
                    value = 0.0m;

                if (value < thisNumericUpDown.Minimum)
                    value = thisNumericUpDown.Minimum;

                if (value > thisNumericUpDown.Maximum)
                    value = thisNumericUpDown.Maximum;

                if (thisNumericUpDown.Value != value)
                    thisNumericUpDown.Value = value;

                thisNumericUpDown.Text = thisNumericUpDown.Value.ToString();
            }
        }

        /// <summary>
        /// Order matters here. The main settings are checked first, then the form is copied into
        /// _moneyMachineSettings by SaveSettings, and only then serialized by SaveProfile. The
        /// dialog closes with OK only if SaveProfile returns true.
        /// </summary>
        private void buttonSaveProfile_Click(object sender, EventArgs e)
        {
            if (CheckMainSettings())
            {
                SaveSettings();
                if (SaveProfile(false))
                {
                    DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Same sequence as Save, but requests a new profile. SaveProfile still rejects a name that
        /// is already in use.
        /// </summary>
        private void buttonSaveAsNewProfile_Click(object sender, EventArgs e)
        {
            if (CheckMainSettings())
            {
                SaveSettings();
                if (SaveProfile(true))
                {
                    DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// ProfileSaved sets _skipLoadingProfile while it selects a newly added item, so that
        /// selection does not reload the profile over the settings just saved. The highlight set by
        /// GenerateNewProfileName is reset here.
        /// </summary>
        private void comboBoxProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_skipLoadingProfile == false)
            {
                comboBoxProfile.BackColor = SystemColors.Window;
                // The item Tag is unboxed as an int here, while SaveProfile reads the same Tag
                // through ToString.
                LoadProfile((int)((ComboBoxItem)comboBoxProfile.SelectedItem).Tag);
                SwapExitStrategyControlVisibility();
            }
        }

        /// <summary>
        /// Does nothing while the entry panel is showing. Otherwise it shows the TradeWave panel or
        /// the exit tab control, whichever matches the TradeWave checkbox, the same choice as
        /// ShowSettingsSection(true).
        /// </summary>
        private void SwapExitStrategyControlVisibility()
        {
            // swap from Entry Settings if Tradewave is selected
            if (roundedPanelEntrySettings.Visible == false)
            {
                if (checkBoxUseTradeWave.Checked == true)
                {
                    roundedPanelTradeWaveSettings.Visible = true;
                    roundedPanelTradeWaveSettings.BringToFront();
                    tabControlSettings.Visible = false;
                }
                else
                {
                    tabControlSettings.Visible = true;
                    tabControlSettings.BringToFront();
                    roundedPanelTradeWaveSettings.Visible = false;
                }
            }
        }

        /// <summary>
        /// Starts from the strategy text and appends a counter until no stored profile has that
        /// exact name. For strategy "Gap", with "Gap" and "Gap (1)" taken, the loop tries "Gap (1)"
        /// and then returns "Gap (2)". The combo box is tinted to mark a generated name. An empty
        /// string is returned when no profile list has been loaded.
        /// </summary>
        private string GenerateNewProfileName()
        {
            if (GlobalDataSettings.MoneyMachineProfilesRoot != null)
            {
                string profileName = comboBoxStrategy.Text;

                // Check if profile name has been taken before. If so, add a number at the end to make sure it is different from previous name.
                int index = 0;
                while ((GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.FindIndex(x => x.Name == profileName)) >= 0)
                {
                    profileName = $"{comboBoxStrategy.Text} ({++index})";
                }

                comboBoxProfile.BackColor = Color.BlanchedAlmond;
                return profileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false, leaving the dialog open, when no profile is selected and the typed name
        /// is blank, or when a new name collides with an existing one. Otherwise it sends an add or
        /// update request and returns true at once. The server response is handled later in
        /// ProfileSaved through the callback.
        /// </summary>
        private bool SaveProfile(bool saveAsNew)
        {
            bool profileSelected = comboBoxProfile.SelectedItem != null;

            if (profileSelected == false && comboBoxProfile.Text.Trim() == "")
            {
                MessageBox.Show("Select a profile or type in a new profile name before saving.", "CyleNia");
                comboBoxProfile.Focus();
                return false;
            }

            // Editing the combo text clears its selected item, so a plain Save with a typed name
            // turns into a create.
            if (saveAsNew == false && profileSelected == false)
            {
                MessageBox.Show("Since you updated the profile name, a new one will be created.", "CyleNia");
                saveAsNew = true;
            }

            if (saveAsNew == true)
            {
                // A typed name ending in "[Public]" has that tag removed before the duplicate
                // check. For example, "Momentum [Public]" is checked and saved as "Momentum".
                if (comboBoxProfile.Text.Trim().EndsWith("[Public]"))
                {
                    comboBoxProfile.Text = comboBoxProfile.Text.Trim().Replace("[Public]", "");
                }

                if (GlobalDataSettings.MoneyMachineProfilesRoot != null)
                {
                    // Names are compared exactly after trimming, so "Momentum" and "momentum"
                    // count as different names.
                    if ((GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.FindIndex(x => x.Name == comboBoxProfile.Text.Trim())) >= 0)
                    {
                        MessageBox.Show("Profile name already used. Enter a unique profile name.", "CyleNia");
                        comboBoxProfile.Focus();
                        return false;
                    }
                }
            }

            if (saveAsNew == true)
            {
                // The rule name combines the trimmed profile name and RuleName with a hyphen. For
                // profile "Morning" and rule "Gap", it becomes "Morning-Gap". The whole settings
                // object goes as JSON.
                _moneyMachineManager.AddProfile(_moneyMachineSettings.BrokerInternalCode,
                                                _moneyMachineSettings.UserAccountId.ToString(),
                                                comboBoxProfile.Text.Trim(),   // profile name
                                                /* rule name constructed from profile name + strategy name */ (comboBoxProfile.Text.Trim() + "-" + _moneyMachineSettings.RuleName),
                                                checkBoxDefaultProfile.Checked,
                                                JsonConvert.SerializeObject(_moneyMachineSettings),
                                                ProfileResponse =>
                                                {
                                                    ProfileSaved(true, ProfileResponse);
                                                });
            }
            else
            {
                // Updates target the id stored in the selected item's Tag. This branch is reached
                // only when an item is selected, because an unselected save was turned into a
                // create above.
                string profileId = ((ComboBoxItem)comboBoxProfile.SelectedItem).Tag.ToString();

                _moneyMachineManager.UpdateProfile(profileId,
                                                   _moneyMachineSettings.BrokerInternalCode,
                                                   _moneyMachineSettings.UserAccountId.ToString(),
                                                   comboBoxProfile.Text.Trim(),   // profile name
                                                   /* rule name constructed from profile name + strategy name */ (comboBoxProfile.Text.Trim() + "-" + _moneyMachineSettings.RuleName),
                                                   checkBoxDefaultProfile.Checked,
                                                   JsonConvert.SerializeObject(_moneyMachineSettings),
                                                   ProfileResponse =>
                                                   {
                                                       ProfileSaved(false, ProfileResponse);
                                                   });
            }

            // Logs Created or Updated when the request is issued, before any response has arrived.
            TILogger.Information("Money Machine Profile [" + comboBoxProfile.Text.Trim() + "] " + (saveAsNew == true ? "Created" : "Updated"), "MoneyMachineSettingsForm.SaveProfile", _moneyMachineSettings.BrokerInternalCode, _moneyMachineSettings);

            comboBoxProfile.BackColor = SystemColors.Window;

            _positionsGrid.UpdateMoneyMachineLauncherForm();

            return true;
        }

        /// <summary>
        /// Parses the JSON response into a MoneyMachineProfileRoot and points the positions grid at
        /// the returned profile id. The body runs through MiscHelper.InvokeIfRequired with this
        /// form, since it changes combo box items and selection.
        /// </summary>
        private void ProfileSaved(bool newProfile, string profileResponse)
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {

                var profileRoot = JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(profileResponse);
                _positionsGrid.MoneyMachineProfileId = profileRoot.Profile.Id;

                // A new profile is added to both the global profile list and the combo box, and is
                // then selected with _skipLoadingProfile raised. An updated profile replaces the
                // global entry whose Id matches.
                if (newProfile)
                {
                    ComboBoxItem cbi = new ComboBoxItem(profileRoot.Profile.Name, profileRoot.Profile.Id);
                    GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Add(profileRoot.Profile);
                    comboBoxProfile.Items.Add(cbi);

                    _skipLoadingProfile = true;
                    comboBoxProfile.SelectedItem = cbi;
                    _skipLoadingProfile = false;
                }
                else
                {
                    int index = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.FindIndex(x => x.Id == profileRoot.Profile.Id);
                    GlobalDataSettings.MoneyMachineProfilesRoot.Profiles[index] = profileRoot.Profile;
                }

                // A profile returned as default is passed to UpdateMoneyMachineProfilesDefault
                // with its id.
                if (profileRoot.Profile.IsDefault)
                {
                    GlobalDataSettings.UpdateMoneyMachineProfilesDefault(profileRoot.Profile.Id);
                }
            });

        }

        /// <summary>
        /// moveUp true hides the entry panel and shows the TradeWave panel or the exit tab control,
        /// depending on the TradeWave checkbox. false shows only the entry panel. BringToFront is
        /// called on the shown panel to put it on top of the others.
        /// </summary>
        public void ShowSettingsSection(bool moveUp)
        {
            if (moveUp == true)
            {
                roundedPanelEntrySettings.Visible = false;
                if (checkBoxUseTradeWave.Checked == true)
                {
                    roundedPanelTradeWaveSettings.Visible = true;
                    roundedPanelTradeWaveSettings.BringToFront();
                    tabControlSettings.Visible = false;
                }
                else
                {
                    tabControlSettings.Visible = true;
                    tabControlSettings.BringToFront();
                    roundedPanelTradeWaveSettings.Visible = false;
                }
            }
            else
            {
                roundedPanelEntrySettings.Visible = true;
                roundedPanelEntrySettings.BringToFront();
                roundedPanelTradeWaveSettings.Visible = false;
                tabControlSettings.Visible = false;
            }
        }

        /// <summary>
        /// The profiles dialog is modal. The profile list is fetched again only after it closes, so
        /// changes made there show up in this form.
        /// </summary>
        private void manageProfilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var profileForm = new MoneyMachineProfilesForm(_connectionMaster);
            profileForm.ShowDialog();

            GetMoneyMachineProfiles(false, true);
        }

        private void configureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowConfiguration();
        }

        /// <summary>
        /// Chooses the entry mode from the clipboard's URL prefix. The top-list result prefix turns
        /// alerts off, and the alerts view prefix turns them on. The checkbox handlers then apply
        /// the usual mode exclusion. Any other text leaves the mode unchanged.
        /// </summary>
        private void pasteCollaborateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (checkBoxUseAlertsForEntries.Checked == true &&
                Clipboard.GetText().Contains("https://www.collab-host.example/StockInfo/_TopListResult.html?"))
            {
                checkBoxUseAlertsForEntries.Checked = false;
            }

            if (checkBoxUseAlertsForEntries.Checked == false &&
                Clipboard.GetText().Contains("https://www.collab-host.example/View.php?"))
            {
                checkBoxUseAlertsForEntries.Checked = true;
            }

            // The pasted text is stored with its filter code syntax normalized, then the price
            // fields, strategy name and trade direction are refreshed, as after the config window.
            textBoxConfig.Text = ConfigStringTools.UpdateConfigFilterCodeSyntax(Clipboard.GetText());
            PopulateMinMaxPriceFields(textBoxConfig.Text);
            SetStrategyNameFromConfig(textBoxConfig.Text);
            UpdateTradeDirection(true);
        }

        /// <summary>
        /// Builds a shareable string from the config, with the [FILTER_CODE] placeholder filled in
        /// from the selected filter when there is one.
        /// </summary>
        private void copyCollaborateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string config = "";
            if (comboBoxFilterCode.SelectedItem != null)
            {
                config = textBoxConfig.Text.Replace("[FILTER_CODE]",
                    ((ComboBoxItem) comboBoxFilterCode.SelectedItem).Tag.ToString());
            }
            else
            {
                config = textBoxConfig.Text;
            }

            // Adds the alerts view prefix or the top-list result prefix to match the current mode.
            // The prefix is skipped when the config already starts with it, so copying twice does
            // not double it.
            if (checkBoxUseAlertsForEntries.Checked == true)
            {
                if (config.StartsWith("https://www.collab-host.example/View.php?") == false)
                    config = "https://www.collab-host.example/View.php?" + config;
            }
            else
            {
                if (config.StartsWith("https://www.collab-host.example/StockInfo/_TopListResult.html?") == false)
                    config = "https://www.collab-host.example/StockInfo/_TopListResult.html?" + config;
            }

            Clipboard.SetText(config);
        }

        private void buttonShowCollaborateMenu_MouseDown(object sender, MouseEventArgs e)
        {
            // Left or right click opens the menu anchored just below the button's bottom edge.
            if ((e.Button == MouseButtons.Left) || (e.Button == MouseButtons.Right))
            {
                contextMenuStripProfile.Show(buttonShowCollaborateMenu, new Point(0, buttonShowCollaborateMenu.Height));
            }
        }

        private void buttonShowStrategyMenu_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) || (e.Button == MouseButtons.Right))
            {
                contextMenuStripStrategy.Show(buttonShowStrategyMenu, new Point(0, buttonShowStrategyMenu.Height));
            }
        }

        /// <summary>
        /// Checking price alerts unchecks the other entry modes. The second block runs on every
        /// change, including uncheck events caused by those other handlers.
        /// </summary>
        private void checkBoxUsePriceAlertsForEntries_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxUsePriceAlertsForEntries.Checked == true)
            {
                if (checkBoxUseTradeWave.Checked == true ||
                    checkBoxUseAlertsForEntries.Checked == true ||
                    checkBoxUseRaceForEntries.Checked == true)
                {
                    checkBoxUseTradeWave.Checked = false;
                    checkBoxUseAlertsForEntries.Checked = false;
                    checkBoxUseRaceForEntries.Checked = false;
                }
            }

            // With price alerts or race entries, the config menu items are hidden and the price,
            // volume and spread boxes are disabled. They come back only when both modes are off.
            if (checkBoxUsePriceAlertsForEntries.Checked == true || checkBoxUseRaceForEntries.Checked == true)
            {
                configureToolStripMenuItem.Visible = false;
                copyCollaborateToolStripMenuItem.Visible = false;
                pasteCollaborateToolStripMenuItem.Visible = false;
                numericUpDownMinimumPrice.Enabled = false;
                numericUpDownMaximumPrice.Enabled = false;
                numericUpDownMinimumVolumeToday.Enabled = false;
                numericUpDownMaximumSpread.Enabled = false;
            }
            else
            {
                configureToolStripMenuItem.Visible = true;
                copyCollaborateToolStripMenuItem.Visible = true;
                pasteCollaborateToolStripMenuItem.Visible = true;
                numericUpDownMinimumPrice.Enabled = true;
                numericUpDownMaximumPrice.Enabled = true;
                numericUpDownMinimumVolumeToday.Enabled = true;
                numericUpDownMaximumSpread.Enabled = true;
            }
        }

        /// <summary>
        /// Mutual exclusion only. Unlike the price alerts handler, this one does not change menu
        /// visibility or the filter boxes.
        /// </summary>
        private void checkBoxUseAlertsForEntries_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxUseAlertsForEntries.Checked == true)
            {
                if (checkBoxUseTradeWave.Checked == true ||
                    checkBoxUsePriceAlertsForEntries.Checked == true ||
                    checkBoxUseRaceForEntries.Checked == true)
                {
                    checkBoxUseTradeWave.Checked = false;
                    checkBoxUsePriceAlertsForEntries.Checked = false;
                    checkBoxUseRaceForEntries.Checked = false;
                }
            }
        }

        /// <summary>
        /// Close Above Top and Close Above Bottom exclude each other. Checking one unchecks the
        /// other, and the other's handler then finds the pair not both checked, so nothing more
        /// happens.
        /// </summary>
        private void checkBoxTradeWaveCloseAboveTop_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTradeWaveCloseAboveTop.Checked == true && checkBoxTradeWaveCloseAboveBottom.Checked == true)
                checkBoxTradeWaveCloseAboveBottom.Checked = false;
        }

        private void checkBoxTradeWaveCloseAboveBottom_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTradeWaveCloseAboveTop.Checked == true && checkBoxTradeWaveCloseAboveBottom.Checked == true)
                checkBoxTradeWaveCloseAboveTop.Checked = false;
        }

        /// <summary>
        /// The same exclusion applies to the Close Below pair.
        /// </summary>
        private void checkBoxTradeWaveCloseBelowTop_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTradeWaveCloseBelowTop.Checked == true && checkBoxTradeWaveCloseBelowBottom.Checked == true)
                checkBoxTradeWaveCloseBelowBottom.Checked = false;
        }

        private void checkBoxTradeWaveCloseBelowBottom_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTradeWaveCloseBelowTop.Checked == true && checkBoxTradeWaveCloseBelowBottom.Checked == true)
                checkBoxTradeWaveCloseBelowTop.Checked = false;
        }

        /// <summary>
        /// Like the price handlers, this rewrites the config from all four current filter values.
        /// </summary>
        private void numericUpDownMinimumVolumeToday_ValueChanged(object sender, EventArgs e)
        {
            textBoxConfig.Text =
            ConfigStringTools.UpdateConfigMinimumMaximumPrices(textBoxConfig.Text, numericUpDownMinimumPrice.Value,
                numericUpDownMaximumPrice.Value,
                numericUpDownMinimumVolumeToday.Value, numericUpDownMaximumSpread.Value);
        }

        private void numericUpDownMaximumSpread_ValueChanged(object sender, EventArgs e)
        {
            textBoxConfig.Text =
            ConfigStringTools.UpdateConfigMinimumMaximumPrices(textBoxConfig.Text, numericUpDownMinimumPrice.Value,
                numericUpDownMaximumPrice.Value,
                numericUpDownMinimumVolumeToday.Value, numericUpDownMaximumSpread.Value);
        }
    }
}
