using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Paper account resets: a hook that can refuse one, and the record of each one made.
    /// </summary>
    public static class AccountResets
    {
        /// <summary>
        /// Asked with the account's name before a reset; a non-null answer is the reason the reset
        /// is refused. Null (no hook) refuses nothing.
        /// </summary>
        public static Func<string, string> Refusal { get; set; }

        /// <summary>
        /// Writes the reset to the messages through <paramref name="note"/>: which account, whether
        /// it was reset to a value or emptied on the server, and when.
        /// </summary>
        public static void Record(Action<string> note, AccountResetKind kind, string name, int? value, DateTime whenUtc)
        {
            if (note == null)
                return;
            string what = AccountResetKind.Emptied == kind
                ? "emptied on the server"
                : "reset" + (value.HasValue ? " to " + value.Value.ToString("C0", CultureInfo.GetCultureInfo("en-US")) : "");
            note("[Accounts] " + (name ?? "The account") + " was " + what + " at "
                + whenUtc.ToLocalTime().ToString("T", CultureInfo.CurrentCulture) + ".");
        }
    }
}
