/*
 * Builds the text of the account cards from an account name, a dollar value or a count, and keeps
 * no state of its own. Each builder that takes a name passes it through Named, so a null or empty
 * name reads as "the account". Dollar amounts are formatted as US currency with no cents.
 */
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The wording of the account cards: resetting, clearing and deleting paper accounts, and
    /// the reasons one can't be done.
    /// </summary>
    internal static class AccountWords
    {
        /// <summary>The body of the card that resets the only paper account on the server.</summary>
        public const string ResetOnlyBody =
            "Every position, order and trade on it is cleared and its balance goes back to where it started.";

        private static string Named(string name)
        {
            return string.IsNullOrEmpty(name) ? "the account" : name;
        }

        public static string ResetHead(string name) { return "Reset " + Named(name) + "?"; }

        public static string ResetBody(int opening)
        {
            // C0 in en-US gives whole dollars with thousands commas: 100000 becomes "$100,000".
            return "It is deleted and added back with " + opening.ToString("C0", CultureInfo.GetCultureInfo("en-US"))
                + ", the value it started with.";
        }

        public static string ResetNote(string name)
        {
            return "Positions and orders on " + Named(name) + " are closed by the reset.";
        }

        public static string ResetLabel(string name) { return "Reset " + Named(name); }

        /// <summary>The note of a reset card with what the reset costs: the account's history.</summary>
        public static string WithCost(string note, string name)
        {
            string cost = "The trade history of " + Named(name) + " is lost. This can't be undone.";
            // Without a note the cost text stands alone; otherwise it follows the note after a
            // space.
            return string.IsNullOrEmpty(note) ? cost : note + " " + cost;
        }

        public static string ResetRefusedHead(string name) { return Named(name) + " can't be reset now"; }

        public static string StopMachineBody(string name)
        {
            return "The Money Machine is trading " + Named(name) + ". Stop it there, then reset the account.";
        }

        public static string StillResettingBody(string name)
        {
            return Named(name) + " is still being reset. Try again when it is back in the list.";
        }

        public static string BackOfficeBody(string name, int others)
        {
            // The noun follows the count: 1 gives "1 other paper account", and 3 gives "3 other
            // paper accounts".
            return Named(name) + " is the main paper account and has " + others
                + (others == 1 ? " other paper account" : " other paper accounts")
                + " under it, so it is reset from the paper trading back office.";
        }

        public static string NotResetHead(string name) { return Named(name) + " was not reset"; }

        public static string ServerRefusedBody(string type)
        {
            // A null or empty type is taken to mean no answer came; otherwise the type is shown in
            // parentheses.
            return string.IsNullOrEmpty(type)
                ? "The server did not answer. Nothing was changed."
                : "The server refused (" + type + "). Nothing was changed.";
        }

        public static string DeleteHead(string name) { return "Delete " + Named(name) + "?"; }

        public static string DeleteLabel(string name) { return "Delete " + Named(name); }
    }
}
