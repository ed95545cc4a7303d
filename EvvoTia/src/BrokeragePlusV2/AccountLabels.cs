using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The pure rule behind naming accounts: the family numbering and the scrub
    /// of a hidden name live HERE, where they can be tested, and the UI layer
    /// just applies them.
    /// </summary>
    public static class AccountLabels
    {
        /// <summary>
        /// One account as a label sees it. Kept as plain data so the rule runs
        /// without any broker connection.
        /// </summary>
        public sealed class Entry
        {
            public string Name;
            public string BrokerCode;
            public string BrokerName;
            public bool Hidden;
        }

        /// <summary>
        /// The name an account is SHOWN under. A visible account keeps its own name.
        /// A hidden account shows its family name, and when two or more hidden
        /// accounts share that name, every one after the first (in key order)
        /// carries a one-based number.
        /// </summary>
        public static string Shown(Entry account, IEnumerable<Entry> all)
        {
            if (account == null)
                return "";
            if (!account.Hidden)
                return account.Name ?? "";

            string bare = Base(account);

            // The family is the hidden accounts that would read identically as a
            // bare name.
            var family = new List<Entry>();
            bool seen = false;
            foreach (Entry a in all ?? Enumerable.Empty<Entry>())
            {
                if (a == null || !a.Hidden || Base(a) != bare)
                    continue;

                family.Add(a);
                // Matching is by key, not reference, so a copy of the same account still counts as
                // itself and is not added twice below.
                seen |= SameAccount(a, account);
            }

            // Always count the account itself, whatever the caller lists.
            if (!seen)
                family.Add(account);

            if (family.Count < 2)
                return bare;

            // Ordinal order on "BrokerCode|Name" keeps the numbering stable whatever order the
            // caller lists the accounts in, and the same on every culture.
            family.Sort((a, b) => string.CompareOrdinal(Key(a), Key(b)));

            // The first in key order gets index 0 and stays bare; the next reads "bare 2". With
            // keys "ETR|Acct 111" and "ETR|Acct 222" both bare "E*TRADE Live", the second shows
            // "E*TRADE Live 2".
            int index = family.FindIndex(e => SameAccount(e, account));

            return index > 0
                ? bare + " " + (index + 1).ToString(CultureInfo.InvariantCulture)
                : bare;
        }

        /// <summary>
        /// Replaces every hidden account's real name in a sentence with the name
        /// it is shown under. Longer names are replaced first.
        /// </summary>
        public static string Scrub(string text, IEnumerable<Entry> book)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var all = (book ?? Enumerable.Empty<Entry>()).Where(e => e != null).ToList();

            // Longest first, so a name that contains a shorter hidden name is replaced whole
            // before the shorter one can split it.
            foreach (Entry a in all.Where(e => e.Hidden && !string.IsNullOrEmpty(e.Name))
                                   .OrderByDescending(e => e.Name.Length))
            {
                // Each account is numbered against the whole book, not only the names found in the
                // text, so the same account reads the same in every sentence.
                if (text.Contains(a.Name))
                    text = text.Replace(a.Name, Shown(a, all));
            }

            return text;
        }

        /// <summary>
        /// The family name: the account's own name unless it is empty or carries a
        /// number, in which case the broker's label stands in for it.
        /// </summary>
        public static string Base(Entry account)
        {
            if (account == null)
                return "";

            string name = account.Name ?? "";

            // A name with a three-digit run is treated as exposing a number and is never shown,
            // even as a family name.
            if (name.Length > 0 && !CarriesNumber(name))
                return name;

            return BrokerLabel(account.BrokerCode, account.BrokerName);
        }

        /// <summary>
        /// The label for a broker FAMILY, used wherever one has to be made up for a
        /// hidden account. Carries its mode: anything not already ending in
        /// " Live" or " Paper" gets " Live".
        /// </summary>
        public static string BrokerLabel(string code, string brokerName)
        {
            // PAP is the simulator.
            if ("PAP" == code)
                return "SIM";

            string label = TimoAccountSwitch.BrokerLabel(brokerName);

            // Both spellings of E*TRADE end up under one label, so their hidden accounts share one
            // family and are numbered together.
            if (string.Equals(brokerName, "MibeVioServer", StringComparison.OrdinalIgnoreCase)
                || "ETR" == code || "ETRS" == code)
            {
                label = "E*TRADE";
            }

            // With no broker name or code at all the label is "Account Live".
            if (string.IsNullOrEmpty(label))
                label = string.IsNullOrEmpty(code) ? "Account" : code;

            if (label.EndsWith(" Live", StringComparison.OrdinalIgnoreCase)
                || label.EndsWith(" Paper", StringComparison.OrdinalIgnoreCase))
            {
                return label;
            }

            return label + " Live";
        }

        /// <summary>
        /// Three digits in a row - the whole test for whether a name carries an
        /// account number.
        /// </summary>
        public static bool CarriesNumber(string name)
        {
            int run = 0;
            string t = name ?? "";

            for (int i = 0; i < t.Length; i++)
            {
                // The run resets on any non-digit, so "12-34" carries no number but "a1234" does.
                run = char.IsDigit(t[i]) ? run + 1 : 0;

                if (run >= 3)
                    return true;
            }

            return false;
        }

        static string Key(Entry e)
        {
            // Two accounts with the same code and name count as one account here.
            return e.BrokerCode + "|" + e.Name;
        }

        static bool SameAccount(Entry a, Entry b)
        {
            return Key(a) == Key(b);
        }
    }
}
