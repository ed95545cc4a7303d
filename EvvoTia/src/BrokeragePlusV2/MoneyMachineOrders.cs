using System;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// How the Money Machine recognises ITS OWN orders
    /// </summary>
    public static class MoneyMachineOrders
    {
        /// <summary>
        /// Is this an order the Money Machine made
        /// </summary>
        /// <remarks>
        /// Recognised by its entry method's name, or - where the entry method is empty - by the order's source.
        /// </remarks>
        public static bool IsMoneyMachineOrder(TradeOrder order)
        {
            if (order == null) return false;
            // Exact, case-sensitive match on the display name comes first. The next check also
            // accepts the enum name in any case.
            if ("Money Machine" == order.EntryMethod) return true;

            if (string.Equals(TradeOrderSource.MoneyMachine.ToString(), order.EntryMethod, StringComparison.OrdinalIgnoreCase)) return true;

            // The source is only consulted when the entry method is empty. A different, non-empty
            // entry method rules the order out whatever its source.
            return string.IsNullOrEmpty(order.EntryMethod) && TradeOrderSource.MoneyMachine == order.Source;
        }

        /// <summary>
        /// Is the order still working at the broker
        /// </summary>
        public static bool IsWorking(TradeOrderStatus status) { return TradeOrderStatus.Submitted == status || TradeOrderStatus.Queued == status || TradeOrderStatus.PartiallyFilled == status || TradeOrderStatus.Accepted == status || TradeOrderStatus.New == status || TradeOrderStatus.Held == status; }

        /// <summary>
        /// An order that says nothing about where it came from - no entry method and no source
        /// </summary>
        public static bool SaidNothing(TradeOrder order) { return order != null && string.IsNullOrEmpty(order.EntryMethod) && TradeOrderSource.None == order.Source; }

        /// <summary>
        /// What to do with a reversal whose new entry is still pending
        /// </summary>
        public static MoneyMachineOrders.PendingReversal JudgePendingReversal(decimal heldShares, double waitedSeconds, bool marketOpen, int waitLimitSeconds, bool brokerUp = true)
        {
            // A closed market ends the reversal before anything else, even while the broker is
            // down or the wait has time left.
            if (!marketOpen) return MoneyMachineOrders.PendingReversal.GiveUpMarketClosed;

            // The wait is exhausted exactly at the limit. For example, with a limit of 30, waiting
            // 30 seconds counts as exhausted.
            var exhausted = waitedSeconds >= waitLimitSeconds;

            //while the broker is down, wait until the limit runs out
            if (!brokerUp && !exhausted) return MoneyMachineOrders.PendingReversal.Wait;

            //the old position has not settled yet
            if (0 != heldShares) return exhausted ? MoneyMachineOrders.PendingReversal.GiveUpNotSettled : MoneyMachineOrders.PendingReversal.Wait;

            // Reaching here means flat, and the broker is up or the time is out. A flat position
            // past the limit gives up instead of entering late.
            return !exhausted ? MoneyMachineOrders.PendingReversal.Enter : MoneyMachineOrders.PendingReversal.GiveUpTooLate;
        }

        /// <summary>
        /// What a fill means for the symbol's position - the exit of a reversal, the entry to arm, or nothing
        /// </summary>
        public static MoneyMachineOrders.FillVerdict JudgeFill(TradeOrder order, MoneyMachineSymbolPositionClass waiting, out string note)
        {
            note = null;
            if (order == null) return MoneyMachineOrders.FillVerdict.Ignore;

            //while a reversal settles, the first order that fills is the old position's exit
            if (waiting != null && waiting.AwaitingExitFillBeforeEntry)
            {
                // A fill with neither broker id nor local id gives an empty key, so it cannot be
                // told apart from another order.
                var key = OrderKey(order);
                if (string.IsNullOrEmpty(key))
                {
                    note = "a fill arrived with no order id while the reversal was still settling - not treated as the new entry.";
                    return MoneyMachineOrders.FillVerdict.Ignore;
                }
                if (string.IsNullOrEmpty(waiting.ReversalExitOrderKey))
                {
                    // The first keyed fill while settling is taken as the exit, and its key is
                    // remembered. Later fills of that same order, such as partial fills, stay on
                    // the exit.
                    waiting.ReversalExitOrderKey = key;
                    note = "the reversed position's exit is order " + key + " - its fills will not be read as the new entry.";
                    return MoneyMachineOrders.FillVerdict.ExitOfReversal;
                }
                if (waiting.ReversalExitOrderKey == key || waiting.ReversalExitOrderKey == order.LocalOrderId) return MoneyMachineOrders.FillVerdict.ExitOfReversal;

                // A fill from a different order ends the settling state. That fill then goes on to
                // be judged as a possible entry below.
                waiting.AwaitingExitFillBeforeEntry = false;
                waiting.ReversalExitOrderKey = null;
            }

            if (!IsMoneyMachineOrder(order))
            {
                if (waiting == null) return MoneyMachineOrders.FillVerdict.Ignore;
                // An order from elsewhere only counts when it states no origin at all, has filled,
                // and is on the pending entry's side.
                if (!CouldBeThePendingEntry(order, waiting.ShortPosition)) return MoneyMachineOrders.FillVerdict.Ignore;
            }

            // A fill with no positive price is never armed, whatever its origin.
            if (order.FilledPrice <= 0) return MoneyMachineOrders.FillVerdict.Ignore;
            return MoneyMachineOrders.FillVerdict.ArmEntry;
        }

        /// <summary>
        /// The broker's order id, or the local one where the broker has not given one
        /// </summary>
        public static string OrderKey(TradeOrder order)
        {
            if (order == null) return "";
            // The broker id wins once known. Before that, the local id stands in, so the key can
            // change between fills of the same order.
            if (!string.IsNullOrEmpty(order.OrderId)) return order.OrderId;
            return order.LocalOrderId ?? "";
        }

        /// <summary>
        /// Could an order with no origin be the pending entry - filled, and on the pending entry's side
        /// </summary>
        public static bool CouldBeThePendingEntry(TradeOrder order, bool pendingIsShort) { return order != null && SaidNothing(order) && order.FilledPrice > 0 && order.Buy == !pendingIsShort; }

        /// <summary>
        /// The verdict on a fill
        /// </summary>
        public enum FillVerdict
        {
            Ignore,
            ExitOfReversal,
            ArmEntry,
        }

        /// <summary>
        /// The verdict on a pending reversal
        /// </summary>
        public enum PendingReversal
        {
            Enter,
            Wait,
            GiveUpNotSettled,
            GiveUpMarketClosed,
            GiveUpTooLate,
        }
    }
}
