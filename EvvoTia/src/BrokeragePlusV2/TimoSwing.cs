using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // Swing-trade mode.
    //
    // In swing mode the day's winners are kept overnight; in day trade mode
    // everything is sold before the bell.
    public static class TimoSwing
    {
        public static string Label(bool swing)
        {
            return swing
                ? "Swing - I keep the winners overnight, no stop while I'm off"
                : "Day trade - I close everything before the bell";
        }

        public static string RulesLine(bool swing)
        {
            return swing
                ? "Swing mode: I stop new trades at 3:30. At 3:30 I'll ask what to keep - if you don't answer, I keep the winners overnight and sell the rest by 3:55. There's no stop on them while I'm off - I put my own stop back the moment I start tomorrow."
                : "Day trade mode: I stop new trades at 3:30, and I sell everything by 3:55 so nothing gets caught at the bell.";
        }

        public const string Question = "Day trade or swing?";

        // What gets written down for the night - day|account|symbols - and what is
        // read back on a later day for the same account.
        public static string Overnight(string day, string account, IList<string> held)
        {
            // An empty list writes an empty string, which ToPickUp reads back as nothing.
            return (held == null || held.Count == 0) ? "" : day + "|" + account + "|" + string.Join(",", held);
        }

        public static List<string> ToPickUp(string saved, string account, string today)
        {
            var f = (saved ?? "").Split('|');
            // Anything not exactly day|account|symbols, or saved today, picks up nothing, so a
            // same-day restart never re-reads tonight's list.
            if (f.Length != 3 || f[0] == today) return new List<string>();
            // An empty account skips the account check and accepts any saved account.
            if (!string.IsNullOrEmpty(account) && !string.Equals(f[1], account, StringComparison.OrdinalIgnoreCase))
                return new List<string>();
            // Blank entries between commas are dropped after trimming.
            return new List<string>(f[2].Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        public const string Style = ", swing style";
    }
}
