using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.Messaging
{
    /// <summary>Works out the message plan from the account and its authorizations.</summary>
    public static class MessagePlans
    {
        /// <summary>
        /// A signed-in account that is not authorized for Holly gets the promotions; one that
        /// is gets the Holly messages. Nothing before the account is known, except in a
        /// first-run sandbox (development mode), which shows what a new user sees: the promotions.
        /// </summary>
        public static MessagePlan Current(bool accountAvailable, IDictionary<string, bool> authorizations, string[] args, bool developmentMode)
        {
            if (FirstRunV2.FirstRunSandbox.IsRequested(args, developmentMode))
            {
                return new MessagePlan(true, false);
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
