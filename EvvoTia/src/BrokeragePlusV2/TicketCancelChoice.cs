using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What clicking "Cancel working" on a ticket should act on.
    /// </summary>
    public static class TicketCancelChoice
    {
        /// <returns>
        /// A choice whose Order is null when the account has nothing working.
        /// A ticket that has never sent leaves
        /// <paramref name="rememberThisOne"/> null and this falls back to the
        /// newest order by creation time.
        /// </returns>
        public static Choice SingleOrder(IEnumerable<TradeOrder> inThisAccount, Func<TradeOrder, bool> rememberThisOne)
        {
            // Null entries are dropped here so neither the creation-time sort nor the remember
            // test ever sees a null order.
            var orders = (inThisAccount ?? Enumerable.Empty<TradeOrder>()).Where(order => order != null).ToList();

            if (rememberThisOne == null)
                return new Choice { Order = orders.OrderBy(order => order.Created).LastOrDefault() };

            // When several orders match, the last one in the account's own sequence wins, not the
            // newest by creation time.
            var choice = orders.LastOrDefault(order => Matches(rememberThisOne, order));
            return choice == null
                ? new Choice { LastOrderIsElsewhere = true }
                : new Choice { Order = choice };
        }

        /// <summary>
        /// Wraps the caller's test so an exception inside it reads as false instead of escaping
        /// SingleOrder.
        /// </summary>
        static bool Matches(Func<TradeOrder, bool> test, TradeOrder order)
        {
            // A test that throws counts as no match, so one bad order cannot stop the search
            // through the rest.
            try { return test(order); }
            catch (Exception) { return false; }
        }

        public sealed class Choice
        {
            public TradeOrder Order;

            /// <summary>
            /// The ticket has sent one and none of the account's orders
            /// matches it any more.
            /// </summary>
            public bool LastOrderIsElsewhere;
        }
    }
}
