using System;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EvvoTia.BrokeragePlusV2
{
    // Trading ONE stock.
    //
    // The plan is handed a search that can match exactly one name, with every entry
    // strategy switched off. What it replaced is kept, so the strategy can be put back.
    public static class MmOneStock
    {
        // Marks a plan scoped to one stock; the symbol follows it.
        public const string RulePrefix = "One stock: ";

        // The search that matches exactly this stock.
        public static string Config(string symbol)
        {
            // A null symbol becomes empty, so the search is still built and names no stock.
            string s = symbol ?? "";
            return "form=1&sort=MaxFCP&count=1&EntireUniverse=3&SingleSymbol=" + s +
                   "&X_NYSE=on&X_ARCA=on&X_AMEX=on&XN=on&show0=D_Symbol&show1=Price&show2=FCP" +
                   "&col_ver=1&WN=Money+Machine+" + s;
        }

        public static bool IsOneStock(MoneyMachineSettingsClass s)
        {
            return s != null && (s.RuleName ?? "").StartsWith(RulePrefix, StringComparison.Ordinal);
        }

        public static string SymbolOf(MoneyMachineSettingsClass s)
        {
            if (!IsOneStock(s)) return null;
            // IsOneStock has already proved RuleName non-null and long enough for the prefix.
            string rest = s.RuleName.Substring(RulePrefix.Length);
            int br = rest.IndexOf('[');
            // Anything from the first '[' on is a tag, not part of the symbol: "One stock:
            // AAPL[FAKE STRATEGY]" gives "AAPL".
            return (br < 0 ? rest : rest.Substring(0, br)).Trim();
        }

        // A rule with no scan, no price alert and no race has nothing to run.
        public static bool HasStrategy(MoneyMachineSettingsClass s)
        {
            return s != null && (!string.IsNullOrWhiteSpace(s.Config) || s.UsePriceAlertsForEntry || s.UseRaceForEntry);
        }

        public sealed class Kept
        {
            public string RuleName;
            public string Config;
            public string FilterCode;
            public bool UseAlertsForEntry;
            public bool UsePriceAlertsForEntry;
            public bool UseRaceForEntry;
        }

        public static Kept Keep(MoneyMachineSettingsClass s)
        {
            return new Kept { RuleName = s.RuleName, Config = s.Config, FilterCode = s.FilterCode,
                UseAlertsForEntry = s.UseAlertsForEntry, UsePriceAlertsForEntry = s.UsePriceAlertsForEntry,
                UseRaceForEntry = s.UseRaceForEntry };
        }

        /// <summary>
        /// Puts back every field Apply overwrote; a null kept means there was nothing to put back,
        /// so the plan stays as it is.
        /// </summary>
        public static void Restore(MoneyMachineSettingsClass s, Kept kept)
        {
            if (s == null || kept == null) return;
            s.RuleName = kept.RuleName; s.Config = kept.Config; s.FilterCode = kept.FilterCode;
            s.UseAlertsForEntry = kept.UseAlertsForEntry; s.UsePriceAlertsForEntry = kept.UsePriceAlertsForEntry;
            s.UseRaceForEntry = kept.UseRaceForEntry;
        }

        // Make the machine trade ONE stock: a search that can match nothing else, screened
        // the plain way, with every entry strategy switched off. Returns the strategy it
        // replaced (or null), so it can be restored later.
        public static Kept Apply(MoneyMachineSettingsClass s, string symbol)
        {
            if (s == null) throw new ArgumentNullException("s");
            symbol = MmRiskExample.CleanSymbol(symbol);
            if (symbol == null) throw new ArgumentException("No symbol", "symbol");

            // Only a real strategy is kept; a plan already on one stock would hand back its own
            // one-stock search, which is nothing to restore.
            Kept strategy = HasStrategy(s) && !IsOneStock(s) ? Keep(s) : null;
            // The built search goes through the same syntax update as any other config before it
            // is stored.
            s.Config = ConfigStringTools.UpdateConfigFilterCodeSyntax(Config(symbol));
            s.FilterCode = "FCP";
            s.UseAlertsForEntry = false;
            s.UsePriceAlertsForEntry = false;
            s.UseRaceForEntry = false;
            // The tag after the symbol is stripped again by SymbolOf, and the prefix is what
            // IsOneStock looks for.
            s.RuleName = RulePrefix + symbol + "[FAKE STRATEGY]";
            return strategy;
        }
    }
}
