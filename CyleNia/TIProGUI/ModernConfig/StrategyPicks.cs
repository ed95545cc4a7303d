using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>
    /// What the program tells the strategy picks: who the user is, whose picks count
    /// (Publishers), and how each kind of pick opens (Openers, by kind).
    /// </summary>
    public static class StrategyPicks
    {
        public static Func<string> CurrentUser { get; set; } = () => null;

        public static Func<IEnumerable<string>> Publishers { get; set; } = () => Enumerable.Empty<string>();

        public static Dictionary<string, Action<StrategyPick>> Openers { get; } = new Dictionary<string, Action<StrategyPick>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The names in a list separated by commas, semicolons or spaces.</summary>
        public static List<string> NamesIn(string list)
        {
            return (list ?? "").Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>True when the pick's publisher is one whose picks count.</summary>
        public static bool FromPublisher(StrategyPick pick)
        {
            IEnumerable<string> publishers = Publishers?.Invoke() ?? Enumerable.Empty<string>();
            return pick != null && publishers.Contains(pick.Publisher ?? "", StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The first pick of a kind that is live on the day, or null.</summary>
        public static StrategyPick FirstLive(IEnumerable<StrategyPick> picks, string kind, DateTime day)
        {
            return (picks ?? Enumerable.Empty<StrategyPick>())
                .FirstOrDefault(p => string.Equals(p.Kind, kind, StringComparison.OrdinalIgnoreCase) && p.IsLiveOn(day));
        }

        /// <summary>Opens a pick the way its kind opens; false when no opener knows the kind.</summary>
        public static bool Open(StrategyPick pick)
        {
            if (pick == null || !Openers.TryGetValue(pick.Kind ?? "", out Action<StrategyPick> open) || open == null)
            {
                return false;
            }
            open(pick);
            return true;
        }
    }
}
