/*
 * Holds one snapshot of every Options value as plain properties. The property grid shows them
 * under their Category names, and OptionsChoiceConverter supplies their choice lists by property
 * name. Clone gives the grid an independent copy to edit, and Differences compares two snapshots
 * property by property through reflection, so the world can apply only what changed. Every public
 * read/write instance property takes part in both automatically; Hashtags, a method, only parses
 * HashtagsText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CyleNia.TIProGUI.QuickButtonEditorV2;
using Newtonsoft.Json;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// Every value the Options window shows and edits, read from the live settings by the
    /// window's world. The window edits a copy; Differences names the values the user changed,
    /// and only those are applied.
    /// </summary>
    public class OptionsValues
    {
        /// <summary>
        /// The four properties with OptionsChoiceConverter get their lists under their own names:
        /// FontName, ConnectionName, TimeZoneId and NotificationMonitor. Renaming one without
        /// changing the key the window fills leaves it without a drop-down, though typing a value
        /// still works.
        /// </summary>
        [Category("Font")] [TypeConverter(typeof(OptionsChoiceConverter))] public string FontName { get; set; } = GuiEnvironment.DEFAULT_FONT;
        [Category("Font")] public int FontSize { get; set; } = 8;
        [Category("Font")] public bool FontBold { get; set; }

        [Category("Application")] public bool AdvancedConfigWindow { get; set; }
        [Category("Application")] public bool ShowGridLines { get; set; }
        [Category("Application")] public bool HighlightRows { get; set; }
        [Category("Application")] public bool SnapWindows { get; set; }
        [Category("Application")] public bool SharpDisplay { get; set; }
        [Category("Application")] public bool ShowCsvLogger { get; set; }
        [Category("Application")] public bool SendSymbolOnSingleClick { get; set; }
        [Category("Application")] public bool UseUpDownKeys { get; set; }
        [Category("Application")] public bool IdeaSurfing { get; set; }
        [Category("Application")] public bool BeakerOpensOddsMakerClassic { get; set; }
        [Category("Application")] public bool EndOfDayCard { get; set; }
        [Category("Application")] public bool LiveQuotesInLists { get; set; }

        [Category("Connection")] [TypeConverter(typeof(OptionsChoiceConverter))] public string ConnectionName { get; set; } = "";
        [Category("Connection")] public int HttpTimeoutMs { get; set; }
        [Category("Connection")] public bool ProxySocks5 { get; set; }
        [Category("Connection")] public string ProxyHost { get; set; } = "";
        [Category("Connection")] public string ProxyPort { get; set; } = "";
        [Category("Connection")] public string ProxyUserName { get; set; } = "";
        /// <summary>
        /// PasswordPropertyText makes the grid mask the proxy password as it is shown and typed.
        /// </summary>
        [Category("Connection")] [PasswordPropertyText(true)] public string ProxyPassword { get; set; } = "";

        /// <summary>
        /// Starts at Ask; the enum's numbers are the ones the user settings keep, so they must not
        /// be renumbered.
        /// </summary>
        [Category("Layouts")] public LayoutSaving SaveLayout { get; set; } = LayoutSaving.Ask;
        [Category("Layouts")] public bool OpenRelativeToMainWindow { get; set; }
        [Category("Layouts")] public bool OpenInDockWindow { get; set; }
        [Category("Layouts")] public bool ShowDockedWindowInstructions { get; set; }
        [Category("Layouts")] public bool AutosizeColumns { get; set; }
        [Category("Layouts")] public bool IgnoreMinColumnSizes { get; set; }
        [Category("Layouts")] public bool WarnOnPrivateList { get; set; }
        [Category("Layouts")] public bool OpenClassicWindowsAsV2 { get; set; }
        [Category("Layouts")] public bool ShowLayoutConversionSummary { get; set; }

        [Category("Time")] [TypeConverter(typeof(OptionsChoiceConverter))] public string TimeZoneId { get; set; } = "";
        [Category("Time")] public bool MilitaryTime { get; set; }

        /// <summary>
        /// One hashtag a line; Hashtags splits and trims it.
        /// </summary>
        [Category("X (Twitter)")] public string HashtagsText { get; set; } = "";

        /// <summary>
        /// A screen's device name as MonitorChoice.Id gives it, "" for the primary screen.
        /// </summary>
        [Category("On-screen messages")] [TypeConverter(typeof(OptionsChoiceConverter))] public string NotificationMonitor { get; set; } = "";
        [Category("On-screen messages")] public NotificationCorner NotificationCorner { get; set; }

        [Category("Advanced")] public bool ShowBetaUpgrades { get; set; }

        /// <summary>
        /// AiDollars, AiShares and AiRisk are kept side by side whatever AiSizing says, so
        /// switching the mode in the grid loses none of them.
        /// </summary>
        [Category("Trade sizes")] public GuiEnvironment.AiPositionSizing AiSizing { get; set; }
        [Category("Trade sizes")] public double AiDollars { get; set; }
        [Category("Trade sizes")] public int AiShares { get; set; }
        [Category("Trade sizes")] public double AiRisk { get; set; }
        [Category("Trade sizes")] public double HollyDollars { get; set; }
        [Category("Trade sizes")] public int MmSize { get; set; }
        [Category("Trade sizes")] public GuiEnvironment.MMPositionSizing MmMode { get; set; }
        [Category("Trade sizes")] public bool ChartFollowsAiSignal { get; set; }

        [Category("Brokerage+")] public bool AutoReconnectBrokers { get; set; }
        [Category("Brokerage+")] public bool UseLastTradePrice { get; set; }
        [Category("Brokerage+ orders")] public bool ShowOrderConfirmation { get; set; }
        [Category("Brokerage+ orders")] public double DefaultQuantity { get; set; }
        [Category("Brokerage+ orders")] public string QuantityUnits { get; set; } = "";
        [Category("Brokerage+ orders")] public bool MatchPositions { get; set; }
        [Category("Brokerage+ orders")] public double IncrementDollars { get; set; }
        [Category("Brokerage+ orders")] public int IncrementShares { get; set; }
        [Category("Brokerage+ orders")] public string OrderSide { get; set; } = "";
        [Category("Brokerage+ orders")] public string OrderType { get; set; } = "";
        [Category("Brokerage+ orders")] public string OrderPrice { get; set; } = "";
        [Category("Brokerage+ orders")] public double LimitPriceOffset { get; set; }
        [Category("Brokerage+ orders")] public string TimeInForce { get; set; } = "";
        [Category("Brokerage+ orders")] public int TimeInForceCustomValue { get; set; }
        [Category("Brokerage+ orders")] public string TimeInForceCustomUnit { get; set; } = "";
        [Category("Brokerage+ orders")] public bool FillAfterHours { get; set; }
        [Category("Brokerage+ orders")] public int TimeStopMinutes { get; set; }
        [Category("Brokerage+ orders")] public string TimeStopSetting { get; set; } = "";
        [Category("Brokerage+ orders")] public int TimeStopDays { get; set; }
        [Category("Brokerage+ orders")] public bool StopLoss { get; set; }
        [Category("Brokerage+ orders")] public double StopLossValue { get; set; }
        [Category("Brokerage+ orders")] public string StopLossType { get; set; } = "";
        [Category("Brokerage+ orders")] public bool ProfitTarget { get; set; }
        [Category("Brokerage+ orders")] public double ProfitTargetValue { get; set; }
        [Category("Brokerage+ orders")] public string ProfitTargetType { get; set; } = "";
        [Category("Brokerage+ orders")] public double MaxDollars { get; set; }
        [Category("Brokerage+ orders")] public int MaxShares { get; set; }

        /// <summary>
        /// These lists hold reference objects, which Equals would compare by reference, so
        /// Differences compares them by their JSON and Clone copies them button by button.
        /// </summary>
        [Category("Quick buttons")] public List<QuickButtonSetup> ActiveButtons { get; set; } = new List<QuickButtonSetup>();
        [Category("Quick buttons")] public List<QuickButtonSetup> CustomButtons { get; set; } = new List<QuickButtonSetup>();

        /// <summary>
        /// The hashtags, one a line of HashtagsText, trimmed, without empty lines.
        /// </summary>
        public IEnumerable<string> Hashtags()
        {
            // Example: the lines "#a", an empty line and " #b " give "#a" and "#b". "\r\n" is
            // listed first so a Windows line break counts as one separator, and a null text yields
            // nothing.
            return (HashtagsText ?? "")
                .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0);
        }

        /// <summary>
        /// The names of the values that differ between this and other. Quick button lists
        /// differ when any button differs in any field or in its place.
        /// </summary>
        public IEnumerable<string> Differences(OptionsValues other)
        {
            // Walks the same properties Values returns, so any read/write property added later is
            // compared with no change here. other must not be null, since GetValue would then
            // fail.
            foreach (PropertyInfo property in Values())
            {
                object mine = property.GetValue(this, null);
                object theirs = property.GetValue(other, null);
                // Button lists count as equal when their JSON matches, which covers every
                // serialized field and the order; a null list counts as empty. Everything else
                // goes through object.Equals on the boxed values: ints, doubles, bools and enums
                // compare by value, strings by content.
                bool same = property.PropertyType == typeof(List<QuickButtonSetup>)
                    ? JsonConvert.SerializeObject(mine ?? new List<QuickButtonSetup>()) == JsonConvert.SerializeObject(theirs ?? new List<QuickButtonSetup>())
                    : Equals(mine, theirs);
                if (!same)
                {
                    // Names come out lazily as the caller enumerates, so each enumeration reads
                    // both objects afresh.
                    yield return property.Name;
                }
            }
        }

        /// <summary>A copy to edit: the quick button lists are copied button by button.</summary>
        public OptionsValues Clone()
        {
            // MemberwiseClone copies every value and string, but the two lists would still be
            // shared. An edit to a button in the copy would then show in the original, and
            // Differences would find no change, so the next two lines replace them.
            OptionsValues copy = (OptionsValues)MemberwiseClone();
            copy.ActiveButtons = QuickButtons.CloneAll(ActiveButtons);
            copy.CustomButtons = QuickButtons.CloneAll(CustomButtons);
            return copy;
        }

        private static IEnumerable<PropertyInfo> Values()
        {
            // Only properties with both a getter and a setter count, so a get-only property added
            // to this class is not compared.
            return typeof(OptionsValues).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);
        }
    }
}
