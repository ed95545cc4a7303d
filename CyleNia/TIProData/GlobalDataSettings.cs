using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The settings from the server's global settings document (get_tipro_settings) that the data side and
    /// the trading parts read, and the money machine profiles last loaded from the server.
    /// The nodes read:
    /// <code>
    /// &lt;DOCK_PANEL_INSTRUCTIONS TITLE="..." URL="..." /&gt;
    /// &lt;SHOW_NEW_ORDER_ENTRY_CONTROL VALUE="1" /&gt;
    /// &lt;MONEY_MACHINE ONE_SESSION_ONLY="1" PAPER_TRADING_ONLY="0" ACCOUNT_CODES="PAP,IBR" TRADE_WAVE_LABEL="..."&gt;
    ///   &lt;TRADING_RULES&gt;[ {MoneyMachineTradingRule as JSON}, ... ]&lt;/TRADING_RULES&gt;
    /// &lt;/MONEY_MACHINE&gt;
    /// &lt;DATA_GRID_COLUMNS&gt;&lt;COLUMN FORM_TYPE="POSITIONS_GRID" CODE="Symbol" FORMAT="symbolplus" /&gt;...&lt;/DATA_GRID_COLUMNS&gt;
    /// </code>
    /// A value missing from a document leaves the one loaded before (or the default) in place, so a cached
    /// document loaded after the server's overrides only what it holds.
    /// </summary>
    public static class GlobalDataSettings
    {
        private static readonly Dictionary<string, ColumnInfo> _dataGridColumnSettings = new Dictionary<string, ColumnInfo>();

        /// <summary>
        /// The title of the window that explains dock panels.
        /// </summary>
        public static string DockPanelInstructionsTitle { get; private set; } = "";

        /// <summary>
        /// The page that explains dock panels; empty when there is none.
        /// </summary>
        public static string DockPanelInstructionsURL { get; private set; } = "";

        /// <summary>
        /// True when order entry uses the newer order entry control.
        /// </summary>
        public static bool ShowNewOrderEntryControl { get; private set; } = true;

        /// <summary>
        /// True when only one money machine session may run at a time.
        /// </summary>
        public static bool MoneyMachineOneSessionOnly { get; private set; }

        /// <summary>
        /// True when the money machine may only trade paper accounts.
        /// </summary>
        public static bool MoneyMachinePaperTradingOnly { get; private set; }

        /// <summary>
        /// The internal codes of the brokers whose accounts the money machine may trade.
        /// </summary>
        public static List<string> MoneyMachineAccountCodes { get; private set; } = new List<string>();

        /// <summary>
        /// The name under which the trade wave service is shown.
        /// </summary>
        public static string TradeWaveLabel { get; private set; } = "TradeWave";

        /// <summary>
        /// The ready-made money machine rules.
        /// </summary>
        public static List<MoneyMachineTradingRule> MoneyMachineTradingRules { get; private set; } = new List<MoneyMachineTradingRule>();

        /// <summary>
        /// The money machine profiles last loaded with LoadMoneyMachineProfiles; null before the first load.
        /// </summary>
        public static MoneyMachineProfilesRoot MoneyMachineProfilesRoot { get; private set; }

        /// <summary>
        /// Reads the settings above from a global settings document.
        /// </summary>
        public static void LoadGlobalSettings(XmlNode globalSettings)
        {
            if (null == globalSettings)
                return;
            XmlNode instructions = globalSettings.SelectSingleNode("DOCK_PANEL_INSTRUCTIONS");
            DockPanelInstructionsTitle = Attribute(instructions, "TITLE", DockPanelInstructionsTitle);
            DockPanelInstructionsURL = Attribute(instructions, "URL", DockPanelInstructionsURL);
            ShowNewOrderEntryControl = Flag(globalSettings.SelectSingleNode("SHOW_NEW_ORDER_ENTRY_CONTROL"), "VALUE", ShowNewOrderEntryControl);

            XmlNode moneyMachine = globalSettings.SelectSingleNode("MONEY_MACHINE");
            MoneyMachineOneSessionOnly = Flag(moneyMachine, "ONE_SESSION_ONLY", MoneyMachineOneSessionOnly);
            MoneyMachinePaperTradingOnly = Flag(moneyMachine, "PAPER_TRADING_ONLY", MoneyMachinePaperTradingOnly);
            TradeWaveLabel = Attribute(moneyMachine, "TRADE_WAVE_LABEL", TradeWaveLabel);
            string accountCodes = Attribute(moneyMachine, "ACCOUNT_CODES", null);
            if (null != accountCodes)
                MoneyMachineAccountCodes = accountCodes.Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
            XmlNode rules = moneyMachine?.SelectSingleNode("TRADING_RULES");
            if (null != rules && rules.InnerText.Trim() != "")
                MoneyMachineTradingRules = JsonConvert.DeserializeObject<List<MoneyMachineTradingRule>>(rules.InnerText) ?? new List<MoneyMachineTradingRule>();

            XmlNode columns = globalSettings.SelectSingleNode("DATA_GRID_COLUMNS");
            if (null != columns)
            {
                foreach (XmlNode column in columns.SelectNodes("COLUMN"))
                {
                    string code = Attribute(column, "CODE", "");
                    _dataGridColumnSettings[Key(Attribute(column, "FORM_TYPE", ""), code)] = new ColumnInfo
                    {
                        InternalCode = code,
                        WireName = "c_" + code,
                        Description = Attribute(column, "DESCRIPTION", code),
                        Format = Attribute(column, "FORMAT", "")
                    };
                }
            }
        }

        /// <summary>
        /// The global setting for one column of one kind of grid. A column with no setting gives a column
        /// with an empty format, never null.
        /// </summary>
        public static ColumnInfo GetDataGridColumnSetting(string formType, string columnCode)
        {
            ColumnInfo setting;
            if (_dataGridColumnSettings.TryGetValue(Key(formType, columnCode), out setting))
                return setting;
            return new ColumnInfo { InternalCode = columnCode ?? "", WireName = "c_" + columnCode, Description = columnCode ?? "" };
        }

        /// <summary>
        /// Replaces MoneyMachineProfilesRoot with the profiles in a server answer (<c>{"Profiles": [...]}</c>).
        /// An empty answer gives an empty list.
        /// </summary>
        public static void LoadMoneyMachineProfiles(string profilesMessage)
        {
            MoneyMachineProfilesRoot root = string.IsNullOrWhiteSpace(profilesMessage)
                ? null : JsonConvert.DeserializeObject<MoneyMachineProfilesRoot>(profilesMessage);
            if (null == root)
                root = new MoneyMachineProfilesRoot();
            if (null == root.Profiles)
                root.Profiles = new List<MoneyMachineProfile>();
            MoneyMachineProfilesRoot = root;
        }

        /// <summary>
        /// Makes the profile with this id the only default one among the loaded profiles.
        /// </summary>
        public static void UpdateMoneyMachineProfilesDefault(int profileId)
        {
            if (null == MoneyMachineProfilesRoot)
                return;
            foreach (MoneyMachineProfile profile in MoneyMachineProfilesRoot.Profiles)
                profile.IsDefault = profile.Id == profileId;
        }

        private static string Key(string formType, string columnCode)
        {
            return (formType ?? "") + "\n" + (columnCode ?? "");
        }

        private static string Attribute(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return null == attribute ? defaultValue : attribute.Value;
        }

        private static bool Flag(XmlNode node, string name, bool defaultValue)
        {
            string value = Attribute(node, name, null);
            if (null == value)
                return defaultValue;
            value = value.Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}
