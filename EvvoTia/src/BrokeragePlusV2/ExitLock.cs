using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>What we sent for a position, and what the broker says came back.</summary>
    public static class ExitLock
    {
        /// <summary>One exit we handed the broker, and where it came from.</summary>
        public sealed class SentOrder
        {
            public string Symbol;
            public Account Account;
            public bool IsBuy;
            public decimal Shares;
            public TradeOrderSource Source;
            public DateTime Sent;
            public bool ClosesThePosition;
        }

        /// <summary>Rejected, canceled or filled: the broker is done with it.</summary>
        public static bool IsTerminal(TradeOrderStatus status)
        {
            return TradeOrderStatus.Rejected == status
                || TradeOrderStatus.Canceled == status
                || TradeOrderStatus.Filled == status;
        }

        /// <summary>This order is one we handed the broker.
        ///
        /// SYMBOL, ACCOUNT, SIDE, SHARES AND SOURCE MUST ALL MATCH.</summary>
        public static bool IsTheOrderWeSent(TradeOrder order, SentOrder sent)
        {
            if (order == null || sent == null)
                return false;
            // Only plain market orders with no strategy and no start time can be the one we sent;
            // any of these makes it someone else's order.
            if (TradeType.Market != order.TradeType)
                return false;
            // The account is compared by reference, not by value.
            if (order.Buy != sent.IsBuy || order.Symbol != sent.Symbol
                || !ReferenceEquals(order.Account, sent.Account) || order.Shares != sent.Shares)
                return false;
            if (order.TradingStrategy != null)
                return false;
            if (order.GoodAfterTime.HasValue)
                return false;
            // A source of zero means nothing was said.
            if (order.Source != default(TradeOrderSource) && order.Source != sent.Source)
                return false;
            return true;
        }

        /// <summary>A market order on the same side, symbol and account with no start
        /// time. The account check is not redundant: a second account's holding can
        /// share this one's symbol, side and shares.</summary>
        public static bool CouldBeOurs(TradeOrder order, SentOrder sent)
        {
            if (order == null || sent == null)
                return false;
            // Shares and source are left out on purpose: any order on the same side still working
            // would make a second send a double send.
            return TradeType.Market == order.TradeType
                && order.Buy == sent.IsBuy
                && order.Symbol == sent.Symbol
                && ReferenceEquals(order.Account, sent.Account)
                && order.GoodAfterTime == null;
        }

        /// <summary>Anything at the broker that would make a second send a double send.</summary>
        public static bool AnyWorking(IEnumerable<TradeOrder> orders, SentOrder sent)
        {
            if (orders == null || sent == null)
                return false;
            return orders.Any(o => o != null && !IsTerminal(o.Status) && CouldBeOurs(o, sent));
        }

        /// <summary>Our order, terminal: nothing is protecting the position and the guard
        /// stops. Scoped by <see cref="IsTheOrderWeSent"/>.</summary>
        public static bool ReleasedBy(TradeOrder order, SentOrder sent)
        {
            if (order == null)
                return false;
            return IsTerminal(order.Status) && IsTheOrderWeSent(order, sent);
        }

        /// <summary>Keep the guard standing: always inside the grace window, and after
        /// it only while a matching order is still working.</summary>
        public static bool StillPending(TimeSpan sinceSent, TimeSpan grace, bool anyWorking)
        {
            // The grace window covers the gap before the broker has listed the order at all, when
            // anyWorking would still be false.
            return sinceSent < grace || anyWorking;
        }

        /// <summary>The headline when the guard refuses - every triggerer says the same
        /// thing in its own mouth.</summary>
        public static string AlreadyPendingHeadline(string symbol, SentOrder sent, bool working)
        {
            string what = string.IsNullOrEmpty(symbol) ? "This position" : symbol;
            return sent == null
                ? what + ": an order for this position is already pending, so nothing was sent."
                : what + ": an " + (sent.ClosesThePosition ? "exit" : "order") + " sent at "
                    + sent.Sent.ToString("HH:mm:ss") + (working
                        ? " is still working at the broker"
                        : " has had no answer from the broker yet")
                    + ", so nothing was sent. The journal says which order.";
        }
    }
}
