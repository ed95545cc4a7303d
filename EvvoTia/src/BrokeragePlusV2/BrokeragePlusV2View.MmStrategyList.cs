using System.Linq;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Money Machine pane's strategy chooser: a server trading rule, a list configured here,
    /// or a list pasted from Collaborate. A list of one's own is kept under its window name with
    /// the "[FAKE STRATEGY]" marker, as the chooser shows it.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private const string FakeStrategyMarker = "[FAKE STRATEGY]";

        /// <summary>
        /// Takes a trading rule's values into the saved settings, as the classic settings form
        /// does: every value the rule carries, its config (the cloud link for a race rule) and its
        /// ranking column. Sizing, times and the exits the rule does not carry stay. An unknown
        /// rule changes nothing.
        /// </summary>
        private void ApplyMoneyMachineTradingRule(string ruleName)
        {
            MoneyMachineTradingRule rule = GlobalDataSettings.MoneyMachineTradingRules.Find(r => r.RuleName == ruleName);
            if (rule == null) return;
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            foreach (var from in typeof(MoneyMachineTradingRule).GetProperties().Where(p => p.CanRead))
            {
                if (from.Name == nameof(MoneyMachineTradingRule.RuleTitle) || from.Name == nameof(MoneyMachineTradingRule.CloudLink)
                    || from.Name == nameof(MoneyMachineTradingRule.Config))
                    continue;
                var to = typeof(MoneyMachineSettingsClass).GetProperty(from.Name);
                if (to == null || !to.CanWrite) continue;
                object value = from.GetValue(rule);
                if (value != null && !to.PropertyType.IsInstanceOfType(value))
                {
                    try { value = System.Convert.ChangeType(value, System.Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType); }
                    catch (System.Exception) { continue; }
                }
                to.SetValue(settings, value);
            }
            settings.Config = rule.UseRaceForEntry ? rule.CloudLink : rule.Config;
            AdoptMoneyMachineSettings(settings);
        }

        /// <summary>
        /// Opens the configuration window on the strategy's list: an alert window when it enters
        /// on alerts, else a top-list window with the ranking column filled in. A confirmed
        /// configuration becomes the strategy, named after its window.
        /// </summary>
        private void ConfigureMoneyMachineList()
        {
            if (_robot?.ConnectionMaster == null) return;
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            ConfigWindowWrapper window;
            if (settings.UseAlertsForEntry)
            {
                window = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _robot.ConnectionMaster);
                window.InitialConfig = settings.Config ?? "";
            }
            else
            {
                window = ConfigWindowWrapper.DefaultFactory(ConfigurationType.List, _robot.ConnectionMaster);
                // The config keeps the "[FILTER_CODE]" placeholder; only the copy shown gets the
                // ranking column.
                window.InitialConfig = string.IsNullOrEmpty(settings.FilterCode)
                    ? settings.Config ?? ""
                    : (settings.Config ?? "").Replace("[FILTER_CODE]", settings.FilterCode);
                foreach (XmlNode column in GuiEnvironment.XmlConfig.Node("TOPLIST_WINDOW").Node("COLUMNS").Enum())
                    window.ExtraColumns.Add(new DisplayOnlyField(column));
            }
            window.ShowIt();
            if (window.Canceled) return;
            settings.Config = ConfigStringTools.UpdateConfigFilterCodeSyntax(window.Strategy.MakeConfigString());
            settings.RuleName = ConfigStringTools.GetConfigWindowName(settings.Config) + FakeStrategyMarker;
            AdoptMoneyMachineSettings(settings);
        }

        /// <summary>Opens the Collaborate panel to paste a shared top list; an imported list
        /// becomes the strategy, with the column it sorts by as the ranking.</summary>
        private void ImportMoneyMachineList()
        {
            if (_robot?.ConnectionMaster == null || collaborate == null) return;
            HookCollaborate();
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            _collaborateImport = pasted =>
            {
                collaborateOverlay.Visibility = System.Windows.Visibility.Collapsed;
                if (string.IsNullOrWhiteSpace(pasted)) return;
                var current = Ver2MoneyMachineSettingsOrDefaults;
                string filterCode;
                current.Config = MoneyMachineStrategyCatalog.ConfigFromPaste(pasted, out filterCode);
                if (!string.IsNullOrEmpty(filterCode)) current.FilterCode = filterCode;
                current.RuleName = ConfigStringTools.GetConfigWindowName(current.Config) + FakeStrategyMarker;
                AdoptMoneyMachineSettings(current);
            };
            collaborate.ShareRequested = null;
            collaborate.Show(MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName), settings.Config ?? "",
                CollaborateOverlay.Purpose.MoneyMachineList);
            collaborateOverlay.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Saves chosen settings and shows them: the fields, the chooser and the start button.</summary>
        private void AdoptMoneyMachineSettings(MoneyMachineSettingsClass settings)
        {
            MirrorRankedStop(settings);
            SaveVer2MoneyMachineSettings(settings);
            LoadSessionSettings();
            RefreshMoneyMachineStrategyRows();
            UpdateMoneyMachineStartEnabled();
        }
    }
}
