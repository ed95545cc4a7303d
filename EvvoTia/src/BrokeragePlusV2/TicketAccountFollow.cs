using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The ticket auto-switches its broker-account picker only when TIPro's account list is
    /// framed: one portfolio selected, carrying exactly one account - the only reading that makes
    /// "the account" a fact rather than a guess. This class holds the guard and the memory of
    /// which account a switch has already been applied for, so the picker stays free everywhere else.
    /// </summary>
    public sealed class TicketAccountFollow
    {
        /// <summary>The account a switch was last applied for - the guard that stops a switch
        /// fighting a manual pick and a repaint re-switching the same answer.</summary>
        public string Followed { get; private set; }

        /// <summary>
        /// The account a single-account selection names, or null where the framing is
        /// not a fact: nothing selected, or a selection carrying zero or more than one account.
        /// </summary>
        public static string ViewedAccount(IEnumerable<string> selection)
        {
            if (selection == null) return null;
            // Ordinal, because the picker binds the account number's own text - a culture-folded
            // collation would merge distinct accounts and frame a selection the trader never made.
            List<string> distinct = selection.Where(n => !string.IsNullOrEmpty(n))
                .Distinct(StringComparer.Ordinal).Take(2).ToList();
            return distinct.Count == 1 ? distinct[0] : null;
        }

        /// <summary>
        /// Switches the picker to the viewed account when the framing changed since the last
        /// call, and answers with the account asked for, or null when nothing was asked for:
        /// the picker already matched, nothing was in framing range, or the switch was not applied.
        /// </summary>
        public string Check(IEnumerable<string> selection, Func<string, bool> apply)
        {
            string viewed = ViewedAccount(selection);
            // Losing the framing clears the memory, so reframing onto the same account later
            // switches again.
            if (viewed == null) { Followed = null; return null; }
            // Same account as already applied: no switch, so a manual pick made since is not
            // overridden.
            if (string.Equals(viewed, Followed, StringComparison.Ordinal)) return null;
            // A refused or missing apply leaves Followed alone, so the next call tries again.
            if (apply == null || !apply(viewed)) return null;
            Followed = viewed;
            return viewed;
        }

        /// <summary>Forgets what was applied - a new ticket session has none applied for it yet.</summary>
        public void Reset() { Followed = null; }
    }
}
