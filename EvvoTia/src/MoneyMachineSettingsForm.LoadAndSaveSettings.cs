/*
 * Moves trading settings between the settings form's controls and the shared _moneyMachineSettings
 * object, and checks the form before a save. PopulateStrategyFields fills controls from a trading
 * rule found by name, and LoadProfile fills them from a stored profile's JSON through
 * LoadSettings. The save path is CheckMainSettings, then SaveSettings. SaveSettings copies every
 * control back into _moneyMachineSettings and marks it Updated, which is the flag LoadSettings
 * needs before it will repopulate the form. When the saved settings are the race default, other
 * profiles that also claim that flag are cleared and updated through the manager.
 */
using System;
using System.Windows.Forms;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using Newtonsoft.Json;

namespace EvvoTia
{
    public partial class MoneyMachineSettingsForm : Form
    {
        /// <summary>
        /// Fills the strategy-related controls from the first trading rule whose RuleName matches
        /// exactly. If no rule matches, nothing changes. Position sizing, trade initiation, time
        /// decay, start and cutoff times and exit-on-stop are not set here, so those controls keep
        /// their current values.
        /// </summary>
        private void PopulateStrategyFields(string ruleName)
        {
            MoneyMachineTradingRule setup = GlobalDataSettings.MoneyMachineTradingRules.Find(x => x.RuleName == ruleName);
            if (setup != null)
            {
                _filterCode = setup.FilterCode;
                SetFilterCode();
                numericUpDownEntrySymbolPositions.Value = setup.EntrySymbolPositions;
                numericUpDownMaxSymbolPositions.Value = setup.MaxSymbolPositions;
                // The config text box is filled before UpdateTradeDirection(true) because that
                // call derives Long or Short from this text. With race entry on, the box shows the
                // cloud link, while the min/max price fields below are still parsed from Config.
                textBoxConfig.Text = setup.UseRaceForEntry ? setup.CloudLink : setup.Config;
                UpdateTradeDirection(true);
                numericUpDownManualExitReentryTimeoutMinutes.Value = setup.ManualExitReentryTimeoutMinutes;
                PopulateMinMaxPriceFields(setup.Config);

                checkBoxUseTradeWave.Checked = setup.UseTradeWave;
                checkBoxUsePriceAlertsForEntries.Checked = setup.UsePriceAlertsForEntry;
                checkBoxUseAlertsForEntries.Checked = setup.UseAlertsForEntry;
                checkBoxUseRaceForEntries.Checked = setup.UseRaceForEntry;
                checkBoxUseRaceForExits.Checked = setup.UseRaceForExit;
                checkBoxAutoAddManualPositions.Checked = setup.AutoAddManualPositions;
                checkBoxRaceDefault.Checked = setup.RaceDefault;

                // The (decimal) casts are needed because these rule properties are not decimal.
                // NumericUpDown.Value throws ArgumentOutOfRangeException when a value lies outside
                // the control's Minimum and Maximum, so rule values must fit the designer ranges.
                numericUpDownPriceDropBufferPercent.Value = (decimal) setup.PriceDropBufferPercent;
                numericUpDownPriceDropMinimumDollars.Value = setup.PriceDropMinimumDollars;
                numericUpDownRankAdjustmentMinutes.Value = setup.RankAdjustmentMinutes;
                numericUpDownRankAdjustmentPositions.Value = setup.RankAdjustmentPositions;
                checkBoxReverseOnProtectiveStop.Checked = setup.ProtectiveStopReverse;
                numericUpDownProtectiveStopReverseTimes.Value = setup.ProtectiveStopReverseTimes;
                numericUpDownForcedPriceDropBufferPercent.Value = (decimal) setup.ForcedPriceDropBufferPercent;
                numericUpDownForcedPriceDropMinimumDollars.Value = setup.ForcedPriceDropMinimumDollars;
                numericUpDownProtectiveStopReentryTimeoutMinutes.Value = setup.ForcedExitReentryTimeoutMinutes;

                numericUpDownPriceIncreaseActivationPercent.Value = (decimal) setup.TrailingStopPriceIncreaseActivationPercent;
                numericUpDownInitialStopPercent.Value = (decimal) setup.TrailingStopInitialPercent;
                numericUpDownPriceIncreaseAdjustPercent.Value = (decimal) setup.TrailingStopPriceIncreaseAdjustPercent;
                numericUpDownTightenStopPercent.Value = setup.TrailingStopTightenPercent;
                numericUpDownMinimumStopPercent.Value = (decimal) setup.TrailingStopMinimumPercent;
                checkBoxReverseOnTrailingStop.Checked = setup.TrailingStopReverse;
                numericUpDownTrailingStopReverseTimes.Value = setup.TrailingStopReverseTimes;
                numericUpDownStopSymbolPositions.Value = setup.TrailingStopSymbolPositions;
                numericUpDownStopPullbackPercent.Value = (decimal) setup.TrailingStopPullbackPercent;


                numericUpDownReentryAboveExitPercent.Value = (decimal) setup.ReentryAboveExitPricePercent;
                checkBoxReentryExceedsMaxPositions.Checked = setup.ReentryExceedsMaxPositions;

                // SelectedItem is matched against the combo's items, so a time frame string that
                // is not in the list selects nothing.
                comboBoxTradeWaveTimeFrame.SelectedItem = setup.TradeWaveTimeFrame;
                checkBoxTradeWaveCloseAboveTop.Checked = setup.TradeWaveCloseAboveTop;
                checkBoxTradeWaveCloseAboveBottom.Checked = setup.TradeWaveCloseAboveBottom;
                numericUpDownExcludeDistanceAboveTopPercent.Value = (decimal) setup.TradeWaveExcludeDistanceAboveTopPercent;
                numericUpDownExcludeDistanceBetweenBands.Value = setup.TradeWaveExcludeDistanceBetweenBands;
                checkBoxTradeWaveCloseBelowTop.Checked = setup.TradeWaveCloseBelowTop;
                checkBoxTradeWaveCloseBelowBottom.Checked = setup.TradeWaveCloseBelowBottom;
                numericUpDownTradeWaveReentryTimeoutMinutes.Value = setup.TradeWaveReentryTimeoutMinutes;
            }
        }

        /// <summary>
        /// Returns false and shows one message box for the first failed check, in this order:
        /// account, strategy, filter code, then times. SaveSettings relies on this having passed,
        /// since it casts the account and filter code selections without a null check.
        /// </summary>
        private bool CheckMainSettings()
        {
            if (comboBoxActiveAccount.SelectedItem == null)
            {
                MessageBox.Show("Select an Active Account.", "CyleNia");
                return false;
            }

            // A strategy counts as chosen either by selecting an item or by typing text into the
            // combo. The check fails only when both are missing.
            if (comboBoxStrategy.SelectedItem == null && comboBoxStrategy.Text == "")
            {
                MessageBox.Show("Select a Strategy.", "CyleNia");
                return false;
            }
            
            if (comboBoxFilterCode.SelectedItem == null)
            {
                MessageBox.Show("Select a Filter Code.", "CyleNia");
                return false;
            }

            // Both pickers are checked through ValidateMarketTime. Either one outside the window
            // fails the whole check.
            if (!ValidateMarketTime(dateTimePickerStartTime.Value) || !ValidateMarketTime(dateTimePickerEntryCutoffTime.Value))
            {
                MessageBox.Show("Start Time and Entry Cut-off Time must be between the market open and 7:00 PM ET.", "CyleNia");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the form into _moneyMachineSettings, records the selected profile id, and
        /// enforces a single race default. The account, filter code, position sizing, trade
        /// direction and trade initiation combos must all have a selection, or the casts and
        /// ToString calls below throw.
        /// </summary>
        private void SaveSettings()
        {
            // The account item's Tag holds the id and the broker code separated by '|'. For
            // example, a Tag of "42|XY" gives UserAccountId 42 and BrokerInternalCode "XY". A Tag
            // without '|' makes mapTarget[1] throw, and a non-numeric id makes Convert.ToInt32
            // throw FormatException.
            string[] mapTarget = ((ComboBoxItem) comboBoxActiveAccount.SelectedItem).Tag.ToString().Split('|');
            _moneyMachineSettings.UserAccountId = Convert.ToInt32(mapTarget[0]);
            _moneyMachineSettings.BrokerInternalCode = mapTarget[1];
            // A selected strategy saves its Tag. A typed name saves the typed text with a fixed
            // suffix appended, so the two cases can be told apart later.
            _moneyMachineSettings.RuleName = comboBoxStrategy.SelectedItem != null ? ((ComboBoxItem) comboBoxStrategy.SelectedItem).Tag.ToString() : comboBoxStrategy.Text + "[FAKE STRATEGY]";
            _moneyMachineSettings.FilterCode = ((ComboBoxItem) comboBoxFilterCode.SelectedItem).Tag.ToString();
            // With race entry on, only CloudLink is written and Config keeps its previous value.
            // Otherwise only Config is written and CloudLink keeps its previous value.
            if (checkBoxUseRaceForEntries.Checked)
            {
                // Text that does not start with the expected link prefix is stored as an empty
                // CloudLink, not rejected.
                if (textBoxConfig.Text.StartsWith("https://www.cylenia.com/Cloud.html?code="))
                {
                    _moneyMachineSettings.CloudLink = textBoxConfig.Text;
                }
                else
                {
                    _moneyMachineSettings.CloudLink = "";
                }
            }
            else
            {
                _moneyMachineSettings.Config = textBoxConfig.Text;
            }
            _moneyMachineSettings.EntrySymbolPositions = (int) numericUpDownEntrySymbolPositions.Value;
            _moneyMachineSettings.MaxSymbolPositions = (int) numericUpDownMaxSymbolPositions.Value;
            _moneyMachineSettings.ManualExitReentryTimeoutMinutes = (int) numericUpDownManualExitReentryTimeoutMinutes.Value;
            // If the selected text is neither "Dollars" nor "Shares", PositionSizingMode keeps
            // whatever it held before.
            if (comboBoxPositionSizing.SelectedItem.ToString() == "Dollars")
            {
                _moneyMachineSettings.PositionSizingMode = GuiEnvironment.MMPositionSizing.Dollars;
            }
            else if (comboBoxPositionSizing.SelectedItem.ToString() == "Shares")
            {
                _moneyMachineSettings.PositionSizingMode = GuiEnvironment.MMPositionSizing.Shares;
            }
            _moneyMachineSettings.PositionSize = (int) numericUpDownPositionSize.Value;
            _moneyMachineSettings.TradeDirection = comboBoxTradeDirection.SelectedItem.ToString();
            _moneyMachineSettings.TradeInitiation = comboBoxTradeInitiation.SelectedItem.ToString();
            _moneyMachineSettings.UseTradeWave = checkBoxUseTradeWave.Checked;
            _moneyMachineSettings.UsePriceAlertsForEntry = checkBoxUsePriceAlertsForEntries.Checked;
            _moneyMachineSettings.UseAlertsForEntry = checkBoxUseAlertsForEntries.Checked;
            _moneyMachineSettings.UseRaceForEntry = checkBoxUseRaceForEntries.Checked;
            _moneyMachineSettings.UseRaceForExit = checkBoxUseRaceForExits.Checked;
            _moneyMachineSettings.RaceDefault = checkBoxRaceDefault.Checked;
            // With no time frame selected, "10m" is saved, so the setting is never null.
            _moneyMachineSettings.TradeWaveTimeFrame = comboBoxTradeWaveTimeFrame.SelectedItem != null ? comboBoxTradeWaveTimeFrame.SelectedItem.ToString() : "10m";
            // These TradeWave values are fixed here and have no control on this form.
            _moneyMachineSettings.TradeWaveCloudNumber = 2;
            _moneyMachineSettings.TradeWaveCloseAboveTop = checkBoxTradeWaveCloseAboveTop.Checked;
            _moneyMachineSettings.TradeWaveCloseAboveBottom = checkBoxTradeWaveCloseAboveBottom.Checked;
            _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent = numericUpDownExcludeDistanceAboveTopPercent.Value;
            _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands = numericUpDownExcludeDistanceBetweenBands.Value;
            _moneyMachineSettings.TradeWaveCloseBelowTop = checkBoxTradeWaveCloseBelowTop.Checked;
            _moneyMachineSettings.TradeWaveCloseBelowBottom = checkBoxTradeWaveCloseBelowBottom.Checked;
            _moneyMachineSettings.TradeWaveReentryTimeoutMinutes = (int) numericUpDownTradeWaveReentryTimeoutMinutes.Value;
            _moneyMachineSettings.TradeWavePreMarket = false;
            _moneyMachineSettings.TradeWavePostMarket = false;
            _moneyMachineSettings.PriceDropBufferPercent = numericUpDownPriceDropBufferPercent.Value;
            _moneyMachineSettings.PriceDropMinimumDollars = numericUpDownPriceDropMinimumDollars.Value;
            _moneyMachineSettings.ForcedPriceDropBufferPercent = numericUpDownForcedPriceDropBufferPercent.Value;
            _moneyMachineSettings.ForcedPriceDropMinimumDollars = numericUpDownForcedPriceDropMinimumDollars.Value;
            _moneyMachineSettings.ForcedExitReentryTimeoutMinutes = (int) numericUpDownProtectiveStopReentryTimeoutMinutes.Value;
            _moneyMachineSettings.RankAdjustmentMinutes = (int) numericUpDownRankAdjustmentMinutes.Value;
            _moneyMachineSettings.RankAdjustmentPositions = (int) numericUpDownRankAdjustmentPositions.Value;
            _moneyMachineSettings.ProtectiveStopReverse = checkBoxReverseOnProtectiveStop.Checked;
            _moneyMachineSettings.ProtectiveStopReverseTimes = (int) numericUpDownProtectiveStopReverseTimes.Value;
            _moneyMachineSettings.TrailingStopPriceIncreaseActivationPercent = numericUpDownPriceIncreaseActivationPercent.Value;
            _moneyMachineSettings.TrailingStopInitialPercent = numericUpDownInitialStopPercent.Value;
            _moneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent = numericUpDownPriceIncreaseAdjustPercent.Value;
            _moneyMachineSettings.TrailingStopTightenPercent = numericUpDownTightenStopPercent.Value;
            _moneyMachineSettings.TrailingStopMinimumPercent = numericUpDownMinimumStopPercent.Value;
            _moneyMachineSettings.TrailingStopReverse = checkBoxReverseOnTrailingStop.Checked;
            _moneyMachineSettings.TrailingStopReverseTimes = (int) numericUpDownTrailingStopReverseTimes.Value;
            _moneyMachineSettings.TrailingStopSymbolPositions = (int) numericUpDownStopSymbolPositions.Value;
            _moneyMachineSettings.TrailingStopPullbackPercent = numericUpDownStopPullbackPercent.Value;
            _moneyMachineSettings.ReEntryAboveExitPricePercent = numericUpDownReentryAboveExitPercent.Value;
            _moneyMachineSettings.ReEntryExceedsMaxPositions = checkBoxReentryExceedsMaxPositions.Checked;
            _moneyMachineSettings.ExitPositionsOnStop = checkBoxExitPositionsOnStop.Checked;
            _moneyMachineSettings.AutoAddManualPositions = checkBoxAutoAddManualPositions.Checked;
            _moneyMachineSettings.TimeDecayExitAfterMinutes = (int) numericUpDownTimeDecayExitAfterMinutes.Value;
            _moneyMachineSettings.TimeDecayExitRequiredGainPercent = numericUpDownTimeDecayExitRequiredGainPercent.Value;
            _moneyMachineSettings.TimeDecayExitRequiredGainDollars = numericUpDownTimeDecayExitRequiredGainDollars.Value;
            _moneyMachineSettings.TimeDecayExitReentryTimeoutMinutes = (int) numericUpDownTimeDecayExitReentryTimeoutMinutes.Value;
            _moneyMachineSettings.TimeDecayExitPromptTimeoutSeconds = (int) numericUpDownTimeDecayExitPromptTimeoutSeconds.Value;
            _moneyMachineSettings.StartTime = dateTimePickerStartTime.Value;
            _moneyMachineSettings.EntryCutoffTime = dateTimePickerEntryCutoffTime.Value;
            // Updated = true is what lets LoadSettings repopulate the form from these values
            // later.
            _moneyMachineSettings.Updated = true;

            if (comboBoxProfile.SelectedItem != null)
            {
                // The profile item's Tag must hold a boxed int, because the unboxing cast throws
                // for any other type. With no profile selected, the id becomes 0.
                _profileId = (int) ((ComboBoxItem) comboBoxProfile.SelectedItem).Tag;
            }
            else
            {
                _profileId = 0;
            }

            // Only runs when this save claims the race default, so saving with the box unchecked
            // never changes other profiles.
            if (_moneyMachineSettings.RaceDefault)
            {
                SetDistinctRaceDefault(_profileId);
            }
        }

        /// <summary>
        /// Walks every cached profile except profileID, parses its Settings JSON, and for each one
        /// whose RaceDefault is true, sends an update with the flag cleared. The callback is empty,
        /// so results are ignored. Only the parsed copy and the update request carry the change:
        /// profile.Settings in the cache is not rewritten here. With profileID 0, every profile
        /// whose Id is not 0 is examined.
        /// </summary>
        private void SetDistinctRaceDefault(int profileID)
        {
            // Only one profile can have RaceDefault as true
            foreach (var profile in GlobalDataSettings.MoneyMachineProfilesRoot.Profiles)
            {
                if (profile.Id != profileID)
                {
                    {
                        var profileSettings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
                        if (profileSettings.RaceDefault)
                        {
                            profileSettings.RaceDefault = false;
                            // All other profile fields are passed through unchanged, so only
                            // RaceDefault differs in the update.
                            _moneyMachineManager.UpdateProfile(profile.Id.ToString(), profile.Broker, profile.UserAccountId, profile.Name, profile.Description, profile.IsDefault, JsonConvert.SerializeObject(profileSettings), profileResponse => {});
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive and compare full DateTime values, date included. A picker
        /// value on a different day than the computed market open therefore fails even if its time
        /// of day falls in range. The upper bound is computed from the current local time.
        /// </summary>
        private bool ValidateMarketTime(DateTime dateTime)
        {
            return dateTime >= GuiEnvironment.GetMarketOpenLocalTime()
                && dateTime <= MoneyMachineConstants.LatestEntryLocalTime(GuiEnvironment.GetNowInLocalTimeZone());
        }

        /// <summary>
        /// When reset is true, or the stored direction is "Strategy", the direction is inferred
        /// from the config text: text containing "sort=Min" (case-sensitive) selects "Short" and
        /// anything else selects "Long". Otherwise the stored direction string is selected as is.
        /// </summary>
        private void UpdateTradeDirection(bool reset)
        {
            if (_moneyMachineSettings.TradeDirection == "Strategy" || reset)
            {
                comboBoxTradeDirection.SelectedItem = textBoxConfig.Text.Contains("sort=Min") ? "Short" : "Long";
            }
            else
            {
                comboBoxTradeDirection.SelectedItem = _moneyMachineSettings.TradeDirection;
            }
        }

        /// <summary>
        /// Does nothing unless _moneyMachineSettings.Updated is true, so settings that were never
        /// saved or copied in leave the form untouched. The strategy is set before the config text,
        /// and the config text is set before UpdateTradeDirection(false), which may read it.
        /// </summary>
        private void LoadSettings()
        {
            if (_moneyMachineSettings.Updated)
            {
                SetActiveAccount(_moneyMachineSettings.UserAccountId);
                SetStrategy(_moneyMachineSettings.RuleName);
                _filterCode = _moneyMachineSettings.FilterCode;
                SetFilterCode();
                // Mirrors SaveSettings: race entry shows CloudLink, otherwise Config. The min/max
                // price fields always parse Config.
                textBoxConfig.Text = _moneyMachineSettings.UseRaceForEntry ? _moneyMachineSettings.CloudLink : _moneyMachineSettings.Config;
                PopulateMinMaxPriceFields(_moneyMachineSettings.Config);
                numericUpDownEntrySymbolPositions.Value = _moneyMachineSettings.EntrySymbolPositions;
                numericUpDownMaxSymbolPositions.Value = _moneyMachineSettings.MaxSymbolPositions;
                numericUpDownManualExitReentryTimeoutMinutes.Value = _moneyMachineSettings.ManualExitReentryTimeoutMinutes;
                // The item is picked by value: each sizing choice has several names (those its
                // windows use), so the mode's name need not be the item's text.
                comboBoxPositionSizing.SelectedItem = _moneyMachineSettings.PositionSizingMode == GuiEnvironment.MMPositionSizing.Shares ? "Shares" : "Dollars";
                numericUpDownPositionSize.Value = _moneyMachineSettings.PositionSize;
                // Passing false keeps an explicitly stored Long or Short. Only a stored "Strategy"
                // falls back to inferring the direction from the config text.
                UpdateTradeDirection(false);
                comboBoxTradeInitiation.SelectedItem = _moneyMachineSettings.TradeInitiation;

                checkBoxUseTradeWave.Checked = _moneyMachineSettings.UseTradeWave;
                checkBoxUsePriceAlertsForEntries.Checked = _moneyMachineSettings.UsePriceAlertsForEntry;
                checkBoxUseAlertsForEntries.Checked = _moneyMachineSettings.UseAlertsForEntry;
                checkBoxUseRaceForEntries.Checked = _moneyMachineSettings.UseRaceForEntry;
                checkBoxUseRaceForExits.Checked = _moneyMachineSettings.UseRaceForExit;
                checkBoxRaceDefault.Checked = _moneyMachineSettings.RaceDefault;
                comboBoxTradeWaveTimeFrame.SelectedItem = _moneyMachineSettings.TradeWaveTimeFrame;
                checkBoxTradeWaveCloseAboveTop.Checked = _moneyMachineSettings.TradeWaveCloseAboveTop;
                checkBoxTradeWaveCloseAboveBottom.Checked = _moneyMachineSettings.TradeWaveCloseAboveBottom;
                numericUpDownExcludeDistanceAboveTopPercent.Value = _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent;
                numericUpDownExcludeDistanceBetweenBands.Value = _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands;
                checkBoxTradeWaveCloseBelowTop.Checked = _moneyMachineSettings.TradeWaveCloseBelowTop;
                checkBoxTradeWaveCloseBelowBottom.Checked = _moneyMachineSettings.TradeWaveCloseBelowBottom;
                numericUpDownTradeWaveReentryTimeoutMinutes.Value = _moneyMachineSettings.TradeWaveReentryTimeoutMinutes;
                numericUpDownPriceDropBufferPercent.Value = _moneyMachineSettings.PriceDropBufferPercent;
                numericUpDownPriceDropMinimumDollars.Value = _moneyMachineSettings.PriceDropMinimumDollars;
                numericUpDownForcedPriceDropBufferPercent.Value = _moneyMachineSettings.ForcedPriceDropBufferPercent;
                numericUpDownForcedPriceDropMinimumDollars.Value = _moneyMachineSettings.ForcedPriceDropMinimumDollars;
                numericUpDownProtectiveStopReentryTimeoutMinutes.Value = _moneyMachineSettings.ForcedExitReentryTimeoutMinutes;
                numericUpDownRankAdjustmentMinutes.Value = _moneyMachineSettings.RankAdjustmentMinutes;
                numericUpDownRankAdjustmentPositions.Value = _moneyMachineSettings.RankAdjustmentPositions;
                checkBoxReverseOnProtectiveStop.Checked = _moneyMachineSettings.ProtectiveStopReverse;
                numericUpDownProtectiveStopReverseTimes.Value = _moneyMachineSettings.ProtectiveStopReverseTimes;
                numericUpDownPriceIncreaseActivationPercent.Value = _moneyMachineSettings.TrailingStopPriceIncreaseActivationPercent;
                numericUpDownInitialStopPercent.Value = _moneyMachineSettings.TrailingStopInitialPercent;
                numericUpDownPriceIncreaseAdjustPercent.Value = _moneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent;
                numericUpDownTightenStopPercent.Value = _moneyMachineSettings.TrailingStopTightenPercent;
                numericUpDownMinimumStopPercent.Value = _moneyMachineSettings.TrailingStopMinimumPercent;
                checkBoxReverseOnTrailingStop.Checked = _moneyMachineSettings.TrailingStopReverse;
                numericUpDownTrailingStopReverseTimes.Value = _moneyMachineSettings.TrailingStopReverseTimes;
                numericUpDownStopSymbolPositions.Value = _moneyMachineSettings.TrailingStopSymbolPositions;
                numericUpDownStopPullbackPercent.Value = _moneyMachineSettings.TrailingStopPullbackPercent;
                numericUpDownReentryAboveExitPercent.Value = _moneyMachineSettings.ReEntryAboveExitPricePercent;
                checkBoxReentryExceedsMaxPositions.Checked = _moneyMachineSettings.ReEntryExceedsMaxPositions;
                checkBoxExitPositionsOnStop.Checked = _moneyMachineSettings.ExitPositionsOnStop;
                checkBoxAutoAddManualPositions.Checked = _moneyMachineSettings.AutoAddManualPositions;
                numericUpDownTimeDecayExitAfterMinutes.Value = _moneyMachineSettings.TimeDecayExitAfterMinutes;
                numericUpDownTimeDecayExitRequiredGainPercent.Value = _moneyMachineSettings.TimeDecayExitRequiredGainPercent;
                // NumericUpDown values throw ArgumentOutOfRangeException outside the control's
                // range, so stored values outside the designer limits stop the load partway
                // through.
                numericUpDownTimeDecayExitRequiredGainDollars.Value = (decimal) _moneyMachineSettings.TimeDecayExitRequiredGainDollars;
                numericUpDownTimeDecayExitReentryTimeoutMinutes.Value = _moneyMachineSettings.TimeDecayExitReentryTimeoutMinutes;
                numericUpDownTimeDecayExitPromptTimeoutSeconds.Value = _moneyMachineSettings.TimeDecayExitPromptTimeoutSeconds;
                // A start time stored for today is used as is. A start time from another day keeps
                // its time of day, moved onto today, so 09:45 on an earlier day becomes today at
                // 09:45. A null start time falls back to today's market open, which keeps the
                // picker inside the window ValidateMarketTime accepts.
                dateTimePickerStartTime.Value = _moneyMachineSettings.StartTime != null ? (_moneyMachineSettings.StartTime.Value.Date == GuiEnvironment.GetNowInLocalTimeZone().Date ? _moneyMachineSettings.StartTime.Value : GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.StartTime.Value.TimeOfDay)) : GuiEnvironment.GetMarketOpenLocalTime();
                // Same rule as the start time. A null cutoff becomes five minutes before market
                // close, for example 15:55 when the close is 16:00 local time.
                dateTimePickerEntryCutoffTime.Value = _moneyMachineSettings.EntryCutoffTime != null ? (_moneyMachineSettings.EntryCutoffTime.Value.Date == GuiEnvironment.GetNowInLocalTimeZone().Date ? _moneyMachineSettings.EntryCutoffTime.Value : GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.EntryCutoffTime.Value.TimeOfDay)) : GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(-5);
            }
        }

        /// <summary>
        /// Loads the first cached profile with this id into the form. An unknown id does nothing.
        /// </summary>
        private void LoadProfile(int id)
        {
            MoneyMachineProfile profile = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Find(x => x.Id == id);
            if (profile != null)
            {
                // This local variable shares its name with the field and hides it inside this
                // block. LoadSettings reads the field, so the form shows whatever CopySettings
                // leaves there, not this object directly.
                var _moneyMachineSettings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
                CopySettings(_moneyMachineSettings);
                LoadSettings();
                SetDefaultProfileCheckBox(id);
                // Saving is allowed only for profiles whose UserId is not -1.
                EnableDisableSaveProfile(profile.UserId != -1);
            }
        }

        private void EnableDisableSaveProfile(bool enabled)
        {
            buttonSaveProfile.Enabled = enabled;
        }
        
        /// <summary>
        /// Looks the profile up again by id and mirrors its IsDefault flag. If the id is missing,
        /// the checkbox keeps its state, and with duplicate ids only the first match counts.
        /// </summary>
        private void SetDefaultProfileCheckBox(int id)
        {
            MoneyMachineProfile profile = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Find(x => x.Id == id);
            if (profile != null)
            {
                checkBoxDefaultProfile.Checked = profile.IsDefault;
            }
        }
    }
}
