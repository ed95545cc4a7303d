using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.Messaging
{
    /// <summary>Works out the message plan from the account and its authorizations.</summary>
    public static class MessagePlans
    {
        /// <summary>The switch that shows every message in development mode.</summary>
        public const string AllMessagesSwitch = "ALL_MESSAGES";

        /// <summary>
        /// A signed-in account that is not authorized for Holly gets the promotions; one that
        /// is gets the Holly messages. Nothing before the account is known, except in
        /// development mode with the ALL_MESSAGES switch, which shows everything.
        /// </summary>
        public static MessagePlan Current(bool accountAvailable, IDictionary<string, bool> authorizations, string[] args, bool developmentMode)
        {
            if (developmentMode && args != null && args.Any(a => a != null && a.ToUpperInvariant().Contains(AllMessagesSwitch)))
            {
                return new MessagePlan(true, true);
            }
            if (!accountAvailable)
            {
                return MessagePlan.Nothing;
            }
            bool holly = authorizations != null && authorizations.TryGetValue("holly", out bool authorized) && authorized;
            return new MessagePlan(!holly, holly);
        }
    }
}
