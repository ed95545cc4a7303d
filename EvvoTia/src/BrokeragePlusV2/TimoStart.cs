using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // <summary>
    // One choice row for MM's launch - either an account the brokerage already holds,
    // or a LOGIN we can connect to it with.
    // </summary>
    // <remarks>
    // A login row is keyed "connect:" plus its broker, so it can never collide with
    // an account's name.
    // </remarks>
    public static class TimoStart
    {
        public const string ConnectPrefix = "connect:";

        public sealed class Option
        {
            public string Name;            // the account name
            public string Display;         // the broker's own human label
            public bool Live;
            public string Broker;          // for a Connect option: the login to connect
            public bool Connect;           // true = a login to connect, not an account yet
            public bool Hidden;

            /// <summary>
            /// The prefix keeps a login key from colliding with an account named the same as a
            /// broker.
            /// </summary>
            public string Key { get { return Connect ? ConnectPrefix + Broker : Name; } }
        }

        public static List<Option> ForCard(IEnumerable<Option> all)
        {
            // Hidden accounts and duplicate keys are dropped. Simulator accounts come
            // first, then live ones, then logins to connect; each keeps its list order.
            var rows = (all ?? new Option[0])
                .Where(o => o != null && !string.IsNullOrEmpty(o.Name) && !TimoAccountSwitch.Hidden(o.Name))
                .GroupBy(o => o.Key).Select(g => g.First())
                .Select((o, i) => new { o, i });

            return rows
                .OrderBy(x => x.o.Connect ? 2 : x.o.Live ? 1 : 0)
                .ThenBy(x => x.i)
                .Select(x => x.o)
                .ToList();
        }

        /// <summary>
        /// The chip text for one option.
        /// </summary>
        public static string Chip(Option o)
        {
            if (o == null)
                return "";

            if (o.Connect)
                return "Connect " + TimoAccountSwitch.BrokerLabel(o.Display ?? o.Name) + "...";

            return (o.Display ?? o.Name) + " (" + TimoAccountSwitch.Tag(o.Live) + ")";
        }

        /// <summary>
        /// Which account the dropdown should land on, given what the user last ran.
        /// </summary>
        public static Option Preselect(IList<Option> options, string savedAccount)
        {
            if (options == null || options.Count == 0)
                return null;

            // Fallbacks in order: the saved account, then the first simulator, then any account,
            // and a login only when nothing else is left.
            return options.FirstOrDefault(o => !o.Connect && !string.IsNullOrEmpty(savedAccount) && o.Name == savedAccount)
                ?? options.FirstOrDefault(o => !o.Connect && !o.Live)
                ?? options.FirstOrDefault(o => !o.Connect)
                ?? options[0];
        }

        /// <summary>
        /// The account a login should land on after it connects - the one the user
        /// last ran if this is that broker, else its first visible account.
        /// </summary>
        public static Option AfterConnect(IList<Option> options, string broker, string preferred)
        {
            var mine = (options ?? new Option[0])
                .Where(o => o != null && !o.Connect && o.Broker == broker && !TimoAccountSwitch.Hidden(o.Name))
                .ToList();

            // Returns null when the login has no visible account yet.
            return mine.FirstOrDefault(o => o.Name == preferred) ?? mine.FirstOrDefault();
        }

        // <summary>
        // Wording helpers live with the other pure string builders so what the panel
        // says can be checked without a browser.
        // </summary>
        public static string LiveRefused(string label, bool extendedHours, bool otherRunning)
        {
            if (otherRunning)
                return "A Money Machine is already running in " + label + " - I won't share a live account. Stop it first.";

            if (extendedHours)
                return "On a live account I trade regular hours only. Pick SIM for pre and post market, or start me at the open.";

            return null;
        }
    }
}
