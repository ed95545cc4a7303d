/*
 * Builds and maintains the Money Machine settings object for this positions grid, and runs its
 * start, stop and exit-countdown controls. Settings are filled into the existing
 * _moneyMachineSettings object from one of three sources: the server's default profile, the first
 * rule flagged for race entry and race default, or the first trading rule. New profile names are
 * made unique against the shared profile list, and a saved profile is added back to that list.
 * Starting is gated on accounts and market hours. A 60-tick exit countdown shares its started
 * flag, counter and timer between the start, stop and tick handlers, and both countdown buttons
 * end by stopping the machine.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WeifenLuo.WinFormsUI.Docking;

using CyleNia.TIProGUI;
using CyleNia.TIProData;

using CyleNia.TIProGUI.RealTimeStockRace;

namespace EvvoTia
{
    public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        /// <summary>
        /// Receives the server's reply after a profile save and updates shared state on the UI
        /// thread. It records the returned id as the current profile id and adds the profile to the
        /// global list. Adding it there means a later GenerateNewProfileName call counts this name
        /// as taken.
        /// </summary>
        private void ProfileSaved(string profileResponse) 
        {
            MiscHelper.InvokeIfRequired(this, delegate 
            {
                // Create our profile object from the request response JSON string.
                MoneyMachineProfileRoot jsonData = JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(profileResponse);

                _moneyMachineProfileId = jsonData.Profile.Id;
                ComboBoxItem item = new ComboBoxItem(jsonData.Profile.Name, jsonData.Profile.Id);

                GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Add(jsonData.Profile);
            });
        }

        /// <summary>
        /// Returns initProfileName if no loaded profile has exactly that name; otherwise it appends
        /// the smallest free " (n)" suffix, starting at 1. Example: with "Momentum" and "Momentum
        /// (1)" present, it tests "Momentum" (taken), then "Momentum (1)" (taken), then returns
        /// "Momentum (2)". It returns "" when the profile root has not been loaded.
        /// </summary>
        private string GenerateNewProfileName(string initProfileName) 
        {
            if (GlobalDataSettings.MoneyMachineProfilesRoot != null) 
            {
                string profileName = initProfileName;
                int index = 0;
                // The == comparison is case-sensitive, so "momentum" does not collide with
                // "Momentum". The loop ends because the list is finite and each pass tries a new
                // index.
                while (GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.FindIndex(x => x.Name == profileName) >= 0) 
                {
                    // Each candidate is built from the original name, not the previous candidate,
                    // so suffixes never stack up as "Name (1) (2)".
                    profileName = String.Format("{0} ({1})", initProfileName, ++index);
                }
                return profileName;
            }
            return "";
        }

        /// <summary>
        /// Copies the broker code and account id of the first account whose broker's runtime type
        /// name is "PaperManager", then stops looking. If there is no such account, the settings
        /// are left as they were. The loop runs over a ToList snapshot of Accounts.
        /// </summary>
        private void SetupPaperAccountInMoneyMachineSettings() 
        {
            // Select the default paper account when there is nothing connected.
            foreach (Account account in Accounts.ToList()) 
            {
                // The test compares the type's simple name as a string, so any broker class named
                // PaperManager matches, whatever its namespace.
                if (account.Broker.GetType().Name == "PaperManager") 
                {
                    _moneyMachineSettings.BrokerInternalCode = account.Broker.InternalCode();
                    _moneyMachineSettings.UserAccountId = account.UserAccountId;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the settings from the first trading rule that has both UseRaceForEntry and
        /// RaceDefault set. An empty rule list or no matching rule leaves the settings untouched
        /// and does not set Updated. The account fields are never touched here. Unlike
        /// CreateMoneyMachineSettingsFromFirstRule, it does not copy AutoAddManualPositions.
        /// </summary>
        private void CreateMoneyMachineSettingsFromRaceDefaultRule() 
        {
            // Create settings from the default race setting.
            // If multiple defaults, the first is used.
            // Used in cases where the  MoneyMachine profiles have not yet been read from the server config tables.
            if (GlobalDataSettings.MoneyMachineTradingRules.Count > 0) 
            {
                // List.Find returns the first match in list order, or null if none matches, which
                // the next check handles.
                MoneyMachineTradingRule defaultMoneyMachineTradingRule = GlobalDataSettings.MoneyMachineTradingRules.Find(x => x.UseRaceForEntry && x.RaceDefault);
	            if (defaultMoneyMachineTradingRule != null) 
	            {
                    _moneyMachineSettings.RuleName = defaultMoneyMachineTradingRule.RuleName;
                    _moneyMachineSettings.FilterCode = defaultMoneyMachineTradingRule.FilterCode;
                    _moneyMachineSettings.Config = defaultMoneyMachineTradingRule.Config;
                    _moneyMachineSettings.EntrySymbolPositions = defaultMoneyMachineTradingRule.EntrySymbolPositions;
                    _moneyMachineSettings.MaxSymbolPositions = defaultMoneyMachineTradingRule.MaxSymbolPositions;
                    _moneyMachineSettings.ManualExitReentryTimeoutMinutes = defaultMoneyMachineTradingRule.ManualExitReentryTimeoutMinutes;
                    // Position sizing comes from the global GUI environment values, not from the
                    // rule.
                    _moneyMachineSettings.PositionSizingMode = GuiEnvironment.MMPositionSizingMode;
                    _moneyMachineSettings.PositionSize = GuiEnvironment.MMPositionSize;
                    // Direction comes from the rule's Config text: any Config containing
                    // "sort=Min" gives "Short", and everything else gives "Long". The match is
                    // case-sensitive, so "sort=min" would give "Long".
                    _moneyMachineSettings.TradeDirection = defaultMoneyMachineTradingRule.Config.Contains("sort=Min") ? "Short" : "Long";
                    // Trade initiation is always set to "Market", whatever the rule holds.
                    _moneyMachineSettings.TradeInitiation = "Market";

                    // TradeWaveCloudNumber, TradeWavePreMarket and TradeWavePostMarket are not
                    // part of this rule copy, so they keep whatever values the settings already
                    // had.
                    _moneyMachineSettings.UseTradeWave = defaultMoneyMachineTradingRule.UseTradeWave;
                    _moneyMachineSettings.TradeWaveTimeFrame = defaultMoneyMachineTradingRule.TradeWaveTimeFrame;
                    _moneyMachineSettings.TradeWaveCloseAboveTop = defaultMoneyMachineTradingRule.TradeWaveCloseAboveTop;
                    _moneyMachineSettings.TradeWaveCloseAboveBottom = defaultMoneyMachineTradingRule.TradeWaveCloseAboveBottom;
                    // Several rule values go through an explicit decimal cast before assignment,
                    // while the others are assigned directly.
                    _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent = (decimal)defaultMoneyMachineTradingRule.TradeWaveExcludeDistanceAboveTopPercent;
                    _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands = defaultMoneyMachineTradingRule.TradeWaveExcludeDistanceBetweenBands;
                    _moneyMachineSettings.TradeWaveCloseBelowTop = defaultMoneyMachineTradingRule.TradeWaveCloseBelowTop;
                    _moneyMachineSettings.TradeWaveCloseBelowBottom = defaultMoneyMachineTradingRule.TradeWaveCloseBelowBottom;
                    _moneyMachineSettings.TradeWaveReentryTimeoutMinutes = defaultMoneyMachineTradingRule.TradeWaveReentryTimeoutMinutes;

                    _moneyMachineSettings.PriceDropBufferPercent = (decimal)defaultMoneyMachineTradingRule.PriceDropBufferPercent;
                    _moneyMachineSettings.PriceDropMinimumDollars = defaultMoneyMachineTradingRule.PriceDropMinimumDollars;
                    _moneyMachineSettings.ForcedPriceDropBufferPercent = (decimal)defaultMoneyMachineTradingRule.ForcedPriceDropBufferPercent;
                    _moneyMachineSettings.ForcedPriceDropMinimumDollars = defaultMoneyMachineTradingRule.ForcedPriceDropMinimumDollars;
                    _moneyMachineSettings.ForcedExitReentryTimeoutMinutes = defaultMoneyMachineTradingRule.ForcedExitReentryTimeoutMinutes;
                    _moneyMachineSettings.RankAdjustmentMinutes = defaultMoneyMachineTradingRule.RankAdjustmentMinutes;
                    _moneyMachineSettings.RankAdjustmentPositions = defaultMoneyMachineTradingRule.RankAdjustmentPositions;
                    _moneyMachineSettings.ProtectiveStopReverse = defaultMoneyMachineTradingRule.ProtectiveStopReverse;
                    _moneyMachineSettings.ProtectiveStopReverseTimes = defaultMoneyMachineTradingRule.ProtectiveStopReverseTimes;

                    _moneyMachineSettings.TrailingStopPriceIncreaseActivationPercent = (decimal)defaultMoneyMachineTradingRule.TrailingStopPriceIncreaseActivationPercent;
                    _moneyMachineSettings.TrailingStopInitialPercent = (decimal)defaultMoneyMachineTradingRule.TrailingStopInitialPercent;
                    _moneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent = (decimal)defaultMoneyMachineTradingRule.TrailingStopPriceIncreaseAdjustPercent;
                    _moneyMachineSettings.TrailingStopTightenPercent = defaultMoneyMachineTradingRule.TrailingStopTightenPercent;
                    _moneyMachineSettings.TrailingStopMinimumPercent = (decimal)defaultMoneyMachineTradingRule.TrailingStopMinimumPercent;
                    _moneyMachineSettings.TrailingStopReverse = defaultMoneyMachineTradingRule.TrailingStopReverse;
                    _moneyMachineSettings.TrailingStopReverseTimes = defaultMoneyMachineTradingRule.TrailingStopReverseTimes;
                    _moneyMachineSettings.TrailingStopSymbolPositions = defaultMoneyMachineTradingRule.TrailingStopSymbolPositions;
                    _moneyMachineSettings.TrailingStopPullbackPercent = (decimal)defaultMoneyMachineTradingRule.TrailingStopPullbackPercent;
                    _moneyMachineSettings.ReEntryAboveExitPricePercent = (decimal)defaultMoneyMachineTradingRule.ReentryAboveExitPricePercent;
                    _moneyMachineSettings.ReEntryExceedsMaxPositions = defaultMoneyMachineTradingRule.ReentryExceedsMaxPositions;
                    _moneyMachineSettings.UsePriceAlertsForEntry = defaultMoneyMachineTradingRule.UsePriceAlertsForEntry;
                    _moneyMachineSettings.UseAlertsForEntry = defaultMoneyMachineTradingRule.UseAlertsForEntry;
                    _moneyMachineSettings.UseRaceForEntry = defaultMoneyMachineTradingRule.UseRaceForEntry;
                    _moneyMachineSettings.UseRaceForExit = defaultMoneyMachineTradingRule.UseRaceForExit;
                    _moneyMachineSettings.RaceDefault = defaultMoneyMachineTradingRule.RaceDefault;
                    _moneyMachineSettings.CloudLink = defaultMoneyMachineTradingRule.CloudLink;

                    // Flag that these settings are different from what is on the server.
                    _moneyMachineSettings.Updated = true;
                }
            }
        }  

        /// <summary>
        /// Fills the settings from the first profile flagged IsDefault. If the profile root is
        /// null, the ?. operator yields null, which leads to the first-rule fallback just as when
        /// no profile is flagged default.
        /// </summary>
        public void CreateNewMoneyMachineSettings() 
        {
            // Create settings from the default profile.
            // If multiple defaults, the first is used.
	        MoneyMachineProfile defaultMoneyMachineProfile = GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles.Find(x => x.IsDefault);

	        // On the profile path, the stored Settings token is turned back into JSON text and
	        // deserialized into a new settings object. CopyMoneyMachineSettings then copies it
	        // into the current object. The Updated flag therefore comes from the profile's own
	        // JSON instead of being forced to true as on the rule paths.
	        if (defaultMoneyMachineProfile != null) 
            { 
                // Use the default profile id for when we need to clone/save as.
                _moneyMachineProfileId = (int)defaultMoneyMachineProfile.Id;

                // Deserialize the MoneyMachine Settings from JSON data object.
                MoneyMachineSettingsClass newMoneyMachineSettings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(defaultMoneyMachineProfile.Settings.ToString());

                // Copy the newMoneyMachineSettings to our settings class. Have to do this so it doesn't delete the account info.
                CopyMoneyMachineSettings(newMoneyMachineSettings);
            }
            else 
            {
                // Create settings from the frirst rule only.
                // Used in cases where the  MoneyMachine profiles have not been converted yet(DB config tables would be empty/blank).
                CreateMoneyMachineSettingsFromFirstRule();
            }
	    }

        /// <summary>
        /// Same field mapping as the race-default path, but it takes list entry 0 regardless of its
        /// flags, and it also copies AutoAddManualPositions. An empty rule list or a null first
        /// entry leaves the settings unchanged.
        /// </summary>
        private void CreateMoneyMachineSettingsFromFirstRule()
        {
            // Create settings from the first rule only.
            // Used in cases where the  MoneyMachine profiles have not been converted yet(DB config tables would be empty/blank).
            if (GlobalDataSettings.MoneyMachineTradingRules.Count > 0)
            {
                // Indexing is safe here only because the Count > 0 check above guarantees that
                // entry 0 exists.
                MoneyMachineTradingRule firstMoneyMachineTradingRule = GlobalDataSettings.MoneyMachineTradingRules[0];

                if (firstMoneyMachineTradingRule != null)
                {
                    _moneyMachineSettings.RuleName = firstMoneyMachineTradingRule.RuleName;
                    _moneyMachineSettings.FilterCode = firstMoneyMachineTradingRule.FilterCode;
                    _moneyMachineSettings.Config = firstMoneyMachineTradingRule.Config;
                    _moneyMachineSettings.EntrySymbolPositions = firstMoneyMachineTradingRule.EntrySymbolPositions;
                    _moneyMachineSettings.MaxSymbolPositions = firstMoneyMachineTradingRule.MaxSymbolPositions;
                    _moneyMachineSettings.ManualExitReentryTimeoutMinutes = firstMoneyMachineTradingRule.ManualExitReentryTimeoutMinutes;
                    _moneyMachineSettings.PositionSizingMode = GuiEnvironment.MMPositionSizingMode;
                    _moneyMachineSettings.PositionSize = GuiEnvironment.MMPositionSize;
                    // Same "sort=Min" test as the race-default path: a Config containing it gives
                    // "Short", and anything else gives "Long".
                    _moneyMachineSettings.TradeDirection = firstMoneyMachineTradingRule.Config.Contains("sort=Min") ? "Short" : "Long";
                    _moneyMachineSettings.TradeInitiation = "Market";

                    _moneyMachineSettings.UseTradeWave = firstMoneyMachineTradingRule.UseTradeWave;
                    _moneyMachineSettings.TradeWaveTimeFrame = firstMoneyMachineTradingRule.TradeWaveTimeFrame;
                    _moneyMachineSettings.TradeWaveCloseAboveTop = firstMoneyMachineTradingRule.TradeWaveCloseAboveTop;
                    _moneyMachineSettings.TradeWaveCloseAboveBottom = firstMoneyMachineTradingRule.TradeWaveCloseAboveBottom;
                    _moneyMachineSettings.TradeWaveExcludeDistanceAboveTopPercent = (decimal)firstMoneyMachineTradingRule.TradeWaveExcludeDistanceAboveTopPercent;
                    _moneyMachineSettings.TradeWaveExcludeDistanceBetweenBands = firstMoneyMachineTradingRule.TradeWaveExcludeDistanceBetweenBands;
                    _moneyMachineSettings.TradeWaveCloseBelowTop = firstMoneyMachineTradingRule.TradeWaveCloseBelowTop;
                    _moneyMachineSettings.TradeWaveCloseBelowBottom = firstMoneyMachineTradingRule.TradeWaveCloseBelowBottom;
                    _moneyMachineSettings.TradeWaveReentryTimeoutMinutes = firstMoneyMachineTradingRule.TradeWaveReentryTimeoutMinutes;

                    _moneyMachineSettings.PriceDropBufferPercent = (decimal)firstMoneyMachineTradingRule.PriceDropBufferPercent;
                    _moneyMachineSettings.PriceDropMinimumDollars = firstMoneyMachineTradingRule.PriceDropMinimumDollars;
                    _moneyMachineSettings.ForcedPriceDropBufferPercent = (decimal)firstMoneyMachineTradingRule.ForcedPriceDropBufferPercent;
                    _moneyMachineSettings.ForcedPriceDropMinimumDollars = firstMoneyMachineTradingRule.ForcedPriceDropMinimumDollars;
                    _moneyMachineSettings.ForcedExitReentryTimeoutMinutes = firstMoneyMachineTradingRule.ForcedExitReentryTimeoutMinutes;
                    _moneyMachineSettings.RankAdjustmentMinutes = firstMoneyMachineTradingRule.RankAdjustmentMinutes;
                    _moneyMachineSettings.RankAdjustmentPositions = firstMoneyMachineTradingRule.RankAdjustmentPositions;
                    _moneyMachineSettings.ProtectiveStopReverse = firstMoneyMachineTradingRule.ProtectiveStopReverse;
                    _moneyMachineSettings.ProtectiveStopReverseTimes = firstMoneyMachineTradingRule.ProtectiveStopReverseTimes;

                    _moneyMachineSettings.TrailingStopPriceIncreaseActivationPercent = (decimal)firstMoneyMachineTradingRule.TrailingStopPriceIncreaseActivationPercent;
                    _moneyMachineSettings.TrailingStopInitialPercent = (decimal)firstMoneyMachineTradingRule.TrailingStopInitialPercent;
                    _moneyMachineSettings.TrailingStopPriceIncreaseAdjustPercent = (decimal)firstMoneyMachineTradingRule.TrailingStopPriceIncreaseAdjustPercent;
                    _moneyMachineSettings.TrailingStopTightenPercent = firstMoneyMachineTradingRule.TrailingStopTightenPercent;
                    _moneyMachineSettings.TrailingStopMinimumPercent = (decimal)firstMoneyMachineTradingRule.TrailingStopMinimumPercent;
                    _moneyMachineSettings.TrailingStopReverse = firstMoneyMachineTradingRule.TrailingStopReverse;
                    _moneyMachineSettings.TrailingStopReverseTimes = firstMoneyMachineTradingRule.TrailingStopReverseTimes;
                    _moneyMachineSettings.TrailingStopSymbolPositions = firstMoneyMachineTradingRule.TrailingStopSymbolPositions;
                    _moneyMachineSettings.TrailingStopPullbackPercent = (decimal)firstMoneyMachineTradingRule.TrailingStopPullbackPercent;
                    _moneyMachineSettings.ReEntryAboveExitPricePercent = (decimal)firstMoneyMachineTradingRule.ReentryAboveExitPricePercent;
                    _moneyMachineSettings.ReEntryExceedsMaxPositions = firstMoneyMachineTradingRule.ReentryExceedsMaxPositions;
                    _moneyMachineSettings.UsePriceAlertsForEntry = firstMoneyMachineTradingRule.UsePriceAlertsForEntry;
                    _moneyMachineSettings.UseAlertsForEntry = firstMoneyMachineTradingRule.UseAlertsForEntry;
                    _moneyMachineSettings.UseRaceForEntry = firstMoneyMachineTradingRule.UseRaceForEntry;
                    _moneyMachineSettings.UseRaceForExit = firstMoneyMachineTradingRule.UseRaceForExit;
                    _moneyMachineSettings.RaceDefault = firstMoneyMachineTradingRule.RaceDefault;
                    _moneyMachineSettings.CloudLink = firstMoneyMachineTradingRule.CloudLink;
                    _moneyMachineSettings.AutoAddManualPositions = firstMoneyMachineTradingRule.AutoAddManualPositions;

                    // Flag that these settings are different from what is on the server.
                    _moneyMachineSettings.Updated = true;
                }
            }
        }

        /// <summary>
        /// Copies each listed field from newMoneyMachineSettings into the existing
        /// _moneyMachineSettings object, keeping the same reference. Fields not listed, such as
        /// StartTime and AutoAddManualPositions, keep their current values. UserAccountId and
        /// BrokerInternalCode are copied as well, so the source's values replace the current ones.
        /// </summary>
        private void CopyMoneyMachineSettings(MoneyMachineSettingsClass newMoneyMachineSettings) 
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
            _moneyMachineSettings.TradeWaveTimeFrame = newMoneyMachineSettings.TradeWaveTimeFrame;
            // TradeWaveCloudNumber, TradeWavePreMarket and TradeWavePostMarket are filled only by
            // this profile copy, not by either rule-based method.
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
            _moneyMachineSettings.UsePriceAlertsForEntry = newMoneyMachineSettings.UsePriceAlertsForEntry;
            _moneyMachineSettings.UseAlertsForEntry = newMoneyMachineSettings.UseAlertsForEntry;
            _moneyMachineSettings.UseRaceForEntry = newMoneyMachineSettings.UseRaceForEntry;
            _moneyMachineSettings.UseRaceForExit = newMoneyMachineSettings.UseRaceForExit;
            _moneyMachineSettings.RaceDefault = newMoneyMachineSettings.RaceDefault;
            _moneyMachineSettings.CloudLink = newMoneyMachineSettings.CloudLink;
            _moneyMachineSettings.ExitPositionsOnStop = newMoneyMachineSettings.ExitPositionsOnStop;

            // Updated mirrors the source object, so a freshly loaded profile can leave it false.
            _moneyMachineSettings.Updated = newMoneyMachineSettings.Updated;
        }

        /// <summary>
        /// Refreshes the launch form only when a robot form exists and its launch form is neither
        /// null, disposed nor hidden. The refresh attaches this grid first, then reloads the
        /// profile list and the start/stop button state.
        /// </summary>
        public void UpdateMoneyMachineLauncherForm()
        {
            // If the MoneyMachineLaunchForm is visible ..
            Robot existingRobotFormInstance = RobotUtils.FindExistingRobotForm();
            // The && chain short-circuits in order, so IsDisposed and Visible are read only after
            // the null checks have passed.
            if (existingRobotFormInstance != null &&
                existingRobotFormInstance.MoneyMachineLaunchForm != null &&
                !existingRobotFormInstance.MoneyMachineLaunchForm.IsDisposed &&
                existingRobotFormInstance.MoneyMachineLaunchForm.Visible)
            {
                existingRobotFormInstance.MoneyMachineLaunchForm.AttachPositionsGrid(this);
                existingRobotFormInstance.MoneyMachineLaunchForm.GetMoneyMachineProfiles();
                existingRobotFormInstance.MoneyMachineLaunchForm.UpdateStartStopButton();
            }
        }

        /// <summary>
        /// Shows the account name on the launch form once. The flag is set only after
        /// DisplayAccountName runs, so calls made while the form is hidden or has no grid attached
        /// are retried on the next call. After a success, further calls do nothing while the flag
        /// stays true.
        /// </summary>
        private void UpdateMoneyMachineLauncherAccount()
        {
            // If the MoneyMachineLaunchForm is visible ..
            if (!_moneyMachineLauncherAccountUpdated)
            {
                Robot existingRobotFormInstance = RobotUtils.FindExistingRobotForm();
                if (existingRobotFormInstance != null &&
                    existingRobotFormInstance.MoneyMachineLaunchForm != null &&
                    !existingRobotFormInstance.MoneyMachineLaunchForm.IsDisposed &&
                    existingRobotFormInstance.MoneyMachineLaunchForm.Visible &&
                    existingRobotFormInstance.MoneyMachineLaunchForm.PositionsGrid != null)
                {
                    existingRobotFormInstance.MoneyMachineLaunchForm.DisplayAccountName();
                    _moneyMachineLauncherAccountUpdated = true;
                }
            }
        }

        /// <summary>
        /// Returns the result of StartStopMoneyMachine, or false after showing a message box when
        /// any gate fails. The gates are: at least one account; the market open now, or a StartTime
        /// set and the market open today; and MinutesPostMarket() below -6.
        /// </summary>
        public bool StartStopMoneyMachineButtonClick(IMoneyMachineRace realTimeStockRaceForm = null)
        {
            bool moneyMachineRunning = false;

            if (Accounts.Count() > 0)
            {
                bool marketOpenNow = GuiEnvironment.IsMarketOpenNow();
                // && binds tighter than ||, so this reads marketOpenNow || (StartTime != null &&
                // IsMarketOpenToday()). A scheduled start can therefore pass before the open on a
                // trading day.
                if (marketOpenNow || _moneyMachineSettings.StartTime != null && GuiEnvironment.IsMarketOpenToday())
                {    
                    // Both conditions together mean MinutesPostMarket() < -6. Example: -10 passes;
                    // -6 fails because its absolute value is not greater than 6; 0 or any positive
                    // value fails.
                    if (GuiEnvironment.MinutesPostMarket() < 0 && Math.Abs(GuiEnvironment.MinutesPostMarket()) > 6)
                    {
                        // Do this first so an unhandled exception is not throw in the timer handler.
                        StopMoneyMachineCountdownTimer();

                        // Start the Money Machine.
                        moneyMachineRunning = StartStopMoneyMachine(false, realTimeStockRaceForm);
                    } 
                    else
                    {
                        MessageBox.Show("You can only run the Money Machine during market hours.", "CyleNia");
                    }
                }
                else
                {
                    MessageBox.Show("You can only run the Money Machine during market hours.", "CyleNia");
                }
            }
            else
            {
                MessageBox.Show("You must be connected to paper trading or another broker to start the Money Machine.", "CyleNia");
            }

            return moneyMachineRunning;
        }

        /// <summary>
        /// The boolean result is ignored here; the method's own message boxes report any refusal.
        /// </summary>
        private void buttonStartStopMoneyMachine_Click(object sender, EventArgs e)
        {
            StartStopMoneyMachineButtonClick();
        }

        /// <summary>
        /// Acts only when exactly one row is selected and the browser interface is off. Nothing
        /// happens if GetPosition finds no position for the selected row.
        /// </summary>
        private void showMoneyMachineExitStrategyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Currently the Money Machine exit strategy is not available in the Web Pro Interface.
            if (dataGridView1.SelectedRows.Count == 1 && !_useBrowserInterface)
            {
                Position position = GetPosition(dataGridView1.SelectedRows[0]);
                if (position != null)
                {
                    ShowMoneyMachineExitStrategy(position);
                }
            }
        }

        private void showMoneyMachineSymbolPositionDebugOnClickToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Only flips the flag; this handler does not read it.
            _showMoneyMachineSymbolPositionDebug = !_showMoneyMachineSymbolPositionDebug;

        }

        /// <summary>
        /// Takes effect only while the machine is running and the market is open now; otherwise the
        /// click does nothing and any countdown continues. It passes false to
        /// SetAllOpenPositionsToExit when a session is actively auto-trading, then stops the
        /// countdown and calls StartStopMoneyMachine(false).
        /// </summary>
        private void buttonKeepAllPositionsOpen_Click(object sender, EventArgs e)
        {
            if (_moneyMachineRunning && GuiEnvironment.IsMarketOpenNow())
            {
                MoneyMachineSessionClass session = _moneyMachineEngine.GetSessionByUserAccountID(_moneyMachineSettings.UserAccountId, _moneyMachineSettings.BrokerInternalCode);

                if (session != null && session.AutoTradingRunning)
                {
                    // The only difference between this handler and buttonCloseAllPositions_Click
                    // is this false argument; the other handler passes true.
                    session.SetAllOpenPositionsToExit(false);
                }

                // The countdown timer is disabled before StartStopMoneyMachine is called, the same
                // order used in StartStopMoneyMachineButtonClick.
                StopMoneyMachineCountdownTimer();
                StartStopMoneyMachine(false);
            }
        }

        private void buttonCloseAllPositions_Click(object sender, EventArgs e)
        {
            if (_moneyMachineRunning && GuiEnvironment.IsMarketOpenNow())
            {
                MoneyMachineSessionClass session = _moneyMachineEngine.GetSessionByUserAccountID(_moneyMachineSettings.UserAccountId, _moneyMachineSettings.BrokerInternalCode);

                if (session != null && session.AutoTradingRunning)
                {
                    // Same flow as buttonKeepAllPositionsOpen_Click, but passes true for every
                    // open position of an actively trading session.
                    session.SetAllOpenPositionsToExit(true);
                }

                StopMoneyMachineCountdownTimer();
                StartStopMoneyMachine(false);
            }
        }

        /// <summary>
        /// Starts the exit countdown on the UI thread by swapping the start/stop button for the two
        /// exit-choice buttons and arming the timer at 60. StopMoneyMachineCountdownTimer never
        /// clears _exitCountdownStarted, so once it is set, later calls here do nothing while it
        /// stays true.
        /// </summary>
        public void StartMoneyMachineCountdownTimer()
        {
            MiscHelper.InvokeIfRequired(this, delegate
            {
                if (!_exitCountdownStarted && _timerMoneyMachineExitCountdown.Enabled == false)
                {
                    _exitCountdownStarted = true;
                    buttonStartStopMoneyMachine.Visible = false;
                    buttonKeepAllPositionsOpen.Visible = true;
                    buttonCloseAllPositions.Visible = true;
                    // The tick handler decrements before it checks. From 60, the first tick shows
                    // "STOPPING IN 59", the 59th shows "STOPPING IN 1", and the 60th reaches 0 and
                    // stops.
                    _exitCountdownSeconds = 60;
                    _timerMoneyMachineExitCountdown.Enabled = true;
                }
            });
        }

        /// <summary>
        /// Restores the start/stop button, hides the exit-choice buttons and disables the timer,
        /// but only if a countdown was started and the timer is still running. It leaves the
        /// counter and the status label text as they were.
        /// </summary>
        private void StopMoneyMachineCountdownTimer()
        {
            MiscHelper.InvokeIfRequired(this, delegate
            {
                if (_exitCountdownStarted && _timerMoneyMachineExitCountdown.Enabled == true)
                {
                    buttonStartStopMoneyMachine.Visible = true;
                    buttonKeepAllPositionsOpen.Visible = false;
                    buttonCloseAllPositions.Visible = false;
                    _timerMoneyMachineExitCountdown.Enabled = false;
                }
            });
        }


        /// <summary>
        /// Each tick lowers the counter by one. Above zero, it shows the remaining count in the
        /// status label; at zero or below, it ends the countdown.
        /// </summary>
        private void timerMoneyMachineExitCountdown_Tick(object sender, EventArgs e)
        {
            _exitCountdownSeconds--;

            if (_exitCountdownSeconds > 0)
            {
                MiscHelper.InvokeIfRequired(this, delegate
                {
                    labelMoneyMachineStatus.Text = String.Format("STOPPING IN {0}", _exitCountdownSeconds);
                });
            }
            else
            {
                // The timer is disabled first, so no further tick can run this branch again. The
                // machine is then stopped only if it is still running and the market is open now;
                // otherwise it is left as is.
                StopMoneyMachineCountdownTimer();

                if (_moneyMachineRunning && GuiEnvironment.IsMarketOpenNow())
                {
                    StartStopMoneyMachine(false);
                }
            }
        }

        /// <summary>
        /// When disposing, a running Money Machine is stopped with StartStopMoneyMachine(true)
        /// before the designer components are disposed. The button, countdown and timer paths pass
        /// false instead. base.Dispose runs on both the disposing and non-disposing paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Do a normal stop. This will also be triggererd under normal circumstances by the QuoteSocket.MoneyMachineMarketCloseStop() method.
                // Stop the Money Machine.
                if (_moneyMachineRunning)
                {
                    StartStopMoneyMachine(true);
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Both label Resize handlers call ResizeMoneyMachineStatusPanel, so any text change that
        /// resizes either label reflows the panel.
        /// </summary>
        private void labelMoneyMachineStatus_Resize(object sender, EventArgs e)
        {
            ResizeMoneyMachineStatusPanel();
        }

        private void labelMoneyMachineStrategy_Resize(object sender, EventArgs e)
        {
            ResizeMoneyMachineStatusPanel();
        }

        /// <summary>
        /// Places the strategy label directly after the status label and sizes the rounded panel to
        /// both labels plus 5 pixels. Example: a 120-wide status label and an 80-wide strategy
        /// label give a panel width of 205. Invalidate forces the panel to repaint at its new size.
        /// </summary>
        private void ResizeMoneyMachineStatusPanel() 
        {
            labelMoneyMachineStrategy.Left = labelMoneyMachineStatus.Right;
            roundedPanelMoneyMachineStatus.Width = labelMoneyMachineStatus.Width + labelMoneyMachineStrategy.Width + 5;
            roundedPanelMoneyMachineStatus.Invalidate();
        }

        /// <summary>
        /// With race entry on, it shows the attached race window title, or an empty string if none
        /// is attached. Otherwise it shows RuleName with "[FAKE STRATEGY]" removed when the name
        /// ends with that marker. Example: "Gap Up [FAKE STRATEGY]" shows "Gap Up " with its
        /// trailing space. For any other rule name it shows the RuleTitle of the first rule with
        /// that exact name, or "" if none matches.
        /// </summary>
        private void ShowMoneyMachineStrategy()
        {
            if (_moneyMachineSettings.UseRaceForEntry) 
            {
                labelMoneyMachineStrategy.Text = GetMoneyMachineAttachedRaceStrategyName();
            }
            else 
            {
                labelMoneyMachineStrategy.Text = _moneyMachineSettings.RuleName.EndsWith("[FAKE STRATEGY]") ? _moneyMachineSettings.RuleName.Replace("[FAKE STRATEGY]", "") : GlobalDataSettings.MoneyMachineTradingRules.Find(x => x.RuleName == _moneyMachineSettings.RuleName)?.RuleTitle ?? "";
            }
        }

        /// <summary>
        /// Returns the title of the race window attached to this account's session. It returns ""
        /// unless race entry is on, a session exists for the current account and broker code, and
        /// that session's race form is attached to the Money Machine.
        /// </summary>
        public string GetMoneyMachineAttachedRaceStrategyName()
        {
            string attachedRaceStrategyName = "";

            if (_moneyMachineSettings.UseRaceForEntry)
            {
                MoneyMachineSessionClass session = _moneyMachineEngine.GetSessionByUserAccountID(_moneyMachineSettings.UserAccountId, _moneyMachineSettings.BrokerInternalCode);

                if (session != null && session.RealTimeStockRaceForm != null && session.RealTimeStockRaceForm.AttachedToMoneyMachine)
                {
                    attachedRaceStrategyName = session.RealTimeStockRaceForm.BaseWindowTitle;
                }
            }

            return attachedRaceStrategyName;
        }
    }
}
