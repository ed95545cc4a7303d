using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // The afternoon fork: one of three choices near the close.
    //
    //   EXIT  - everything closes now, winners included
    //   KEEP  - the checked winners run overnight; anything not checked closes
    //   HALF  - the checked positions are cut in half and the other half kept
    //           overnight; everything else closes
    public static class TimoCloseChoice
    {
        public enum Choice { None, Exit, Keep, Half }

        // The question comes this many minutes before the close.
        public const double AskMinutesBeforeClose = 30.0;

        public const double CloseOutMinutesBeforeClose = 6.0;

        public const double LatestSellMinutesBeforeClose = 5.0;
        public const string ExitLabel = "Exit and close";
        public const string KeepLabel = "Keep for swing";
        public const string HalfLabel = "Take half off the table";

        public static Choice Suggested(bool swing)
        {
            // The suggestion is always the no-answer fallback.
            return NoAnswer(swing);
        }

        // Day trading falls back to Exit, swing to Keep.
        public static Choice NoAnswer(bool swing)
        {
            return swing ? Choice.Keep : Choice.Exit;
        }

        // What the card starts with: green holdings held, everything else not.
        public static List<string> Prechecked(IEnumerable<KeyValuePair<string, double>> profits)
        {
            return (profits ?? Enumerable.Empty<KeyValuePair<string, double>>())
                .Where(p => p.Value > 0)
                .Select(p => p.Key).ToList();
        }

        // What no answer keeps: the boxes checked on the card when it was shown,
        // otherwise the green holdings as they are now.
        public static List<string> NoAnswerNames(bool cardShown, IEnumerable<string> checkedNow,
            IEnumerable<KeyValuePair<string, double>> profitsNow)
        {
            // Once the card was shown, its checks as they stand win even when empty, so unchecking
            // everything keeps nothing.
            return cardShown ? (checkedNow ?? Enumerable.Empty<string>()).ToList() : Prechecked(profitsNow);
        }

        public static string Ask(int minutes)
        {
            return minutes + " minutes to the close - here's what I'm holding. "
                + "Exit and close, keep the winners for a swing, or take half off the table?";
        }

        public static string Answer(Choice c, IList<string> chosen)
        {
            var names = (chosen == null || chosen.Count == 0) ? null : string.Join(", ", chosen);
            switch (c)
            {
                case Choice.Keep:
                    return names == null
                        ? "Nothing checked - I'll close everything by 3:55."
                        : "Got it - I'm keeping " + names + " overnight and closing the rest by 3:55 - " + StopComesBack + ".";
                case Choice.Half:
                    return names == null
                        ? "Nothing checked - I'll close everything by 3:55."
                        : "Banking half of " + names + " now and keeping the rest overnight - everything else closes by 3:55, and " + StopComesBack + ".";
                default:
                    return "Got it - I'll close everything by 3:55.";
            }
        }

        // The no-answer line: what was done with the fallback choice.
        public static string NoAnswerLine(Choice c, IList<string> kept)
        {
            if (c == Choice.Exit)
                return "No answer - day trade mode, so I'm closing everything now, before the bell.";
            if (kept == null || kept.Count == 0)
                return "No answer, and nothing's green to keep, so I'm closing everything now.";
            // Reached only for a non-Exit choice with names kept, which the fallback makes Keep.
            return "No answer - swing mode, so I'll keep the winners overnight: " + string.Join(", ", kept)
                + ". The rest closes now. " + Char.ToUpper(StopComesBack[0]) + StopComesBack.Substring(1) + ".";
        }

        // What the choice keeps - only the two keep answers keep anything.
        public static List<string> Keep(Choice c, IEnumerable<string> chosen)
        {
            // Exit and None keep nothing; Half keeps the same names it cuts, the other half of
            // each.
            return (c == Choice.Keep || c == Choice.Half) ? (chosen ?? Enumerable.Empty<string>()).ToList() : new List<string>();
        }

        // What HALF closes now; everything open that isn't in the list goes too.
        public static List<string> HalfNow(Choice c, IEnumerable<string> chosen)
        {
            // The names listed here are cut in half, not closed outright; every other open
            // position closes in full.
            return c == Choice.Half ? (chosen ?? Enumerable.Empty<string>()).ToList() : new List<string>();
        }

        // In one phrase rather than repeated, so it reads the same everywhere.
        public const string StopComesBack = "there's no stop on them while I'm off, and I put my own stop back the moment I start tomorrow";
    }
}
