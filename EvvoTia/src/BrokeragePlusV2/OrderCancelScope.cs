using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Which working orders an exit's cancel sweep may touch, how the cancels are sent, and what the
    /// journal says about the orders that could not be canceled.
    /// </summary>
    public static class OrderCancelScope
    {
        private const string NeverConfirmed =
            "its entry was never confirmed, so there is no broker order id to cancel it by - it may or may not be working at the broker: check the broker's own orders, and cancel it there if it is working";

        /// <summary>
        /// The orders a sweep for this symbol may touch: the trader's own working orders for it, so a
        /// symbol shared with some other account's position is never hit. When the trader's account is
        /// unidentifiable nothing can be scoped against, so everything for the symbol is offered.
        /// </summary>
        public static List<TradeOrder> WorkingOrdersFor(IEnumerable<TradeOrder> all, string symbol, Account target)
        {
            // A null sequence gives an empty list and null entries are dropped. Symbols must match
            // exactly (ordinal), and canceled or filled orders are never offered.
            return (all ?? Enumerable.Empty<TradeOrder>())
                .Where(order => order != null
                                && order.Symbol == symbol
                                && order.Status != TradeOrderStatus.Canceled
                                && order.Status != TradeOrderStatus.Filled
                                && InScope(order, target))
                .ToList();
        }

        /// <summary>
        /// Asks for each order's cancel, counting the requests that went out and the ones that failed.
        /// Every failure is reported to the caller; the walk stops once a failure means the exit may not
        /// go. Returns whether the exit may still go.
        /// </summary>
        public static bool CancelEach(IEnumerable<TradeOrder> orders, Account target, TradeOrderSource source,
            Func<TradeOrder, bool> cancel, Action<TradeOrder, Exception, bool> failed,
            out int requestsSent, out int cancelsFailed)
        {
            // The out values are assigned before the argument check so they are defined even when
            // it throws.
            requestsSent = 0;
            cancelsFailed = 0;

            if (cancel == null)
            {
                throw new ArgumentNullException(nameof(cancel));
            }

            var go = true;

            foreach (var order in orders ?? Enumerable.Empty<TradeOrder>())
            {
                if (order == null)
                {
                    continue;
                }

                // The stop check comes after the null skip and before the next cancel. The order
                // that cleared go has already been counted and reported, and nothing after it is
                // tried.
                if (!go)
                {
                    break;
                }

                Exception refusal = null;
                bool sent;
                try
                {
                    // A cancel that throws counts as not sent. refusal stays null when cancel
                    // simply returned false, and FailureText words that as "never sent".
                    sent = cancel(order);
                }
                catch (Exception ex)
                {
                    refusal = ex;
                    sent = false;
                }

                if (sent)
                {
                    requestsSent++;
                    continue;
                }

                cancelsFailed++;
                // Attribution depends only on whether the order's own account can be identified
                // (see MayBelongToTheTarget).
                var mayBeTheirs = MayBelongToTheTarget(order.Account, target);
                try
                {
                    // The callback sees every failure, including the one that then stops the walk.
                    failed?.Invoke(order, refusal, mayBeTheirs);
                }
                catch (Exception)
                {
                    // A failing callback must not stop the sweep.
                }

                // Only a failed Reverse whose order may be the trader's stops the walk. Every
                // other failure is counted and the walk continues.
                if (!ExitMayStillGo(source, mayBeTheirs))
                {
                    go = false;
                }
            }

            return go;
        }

        public static bool InScope(TradeOrder order, Account target)
        {
            if (order == null)
            {
                return false;
            }

            // Nothing to scope against: offer everything.
            if (!CanIdentify(target))
            {
                // With an unidentifiable target, every working order for the symbol is in scope.
                return true;
            }

            // An order without an identifiable account is offered when it is at the target's broker,
            // or when either broker is unknown.
            if (!CanIdentify(order.Account))
            {
                // A blank broker code on either side counts as a match.
                return AtSameBrokerOrUnknown(order.Broker, target);
            }
            return SameAccount(order.Account, target);
        }

        public static bool SameAccount(Account orderAccount, Account target)
        {
            // Either side unidentifiable: there is nothing to compare, so it counts as the same.
            if (!CanIdentify(target) || !CanIdentify(orderAccount))
            {
                // An unidentifiable side matches anything, so a missing account never keeps an
                // order out of scope.
                return true;
            }

            if (ReferenceEquals(orderAccount, target))
            {
                return true;
            }

            // Two distinct Account instances count as the same account when their keys are equal
            // under an ordinal comparison.
            var orderKey = EngineTradingBackend.KeyOf(orderAccount);
            var targetKey = EngineTradingBackend.KeyOf(target);
            return string.Equals(orderKey, targetKey, StringComparison.Ordinal);
        }

        /// <summary>
        /// Whether an account can be told apart from others: it needs a broker with an internal code and
        /// either a user account id or a name.
        /// </summary>
        public static bool CanIdentify(Account account)
        {
            // A UserAccountId of 0 is treated as absent, so a name alone is then enough to
            // identify the account.
            return account != null
                   && !string.IsNullOrEmpty(Code(account))
                   && (account.UserAccountId != 0 || !string.IsNullOrEmpty(account.Name));
        }

        private static bool AtSameBrokerOrUnknown(IBroker orderBroker, Account target)
        {
            // A blank code cannot be compared, so the order is offered rather than withheld.
            var orderCode = Code(orderBroker);
            var targetCode = Code(target);
            return string.IsNullOrEmpty(orderCode)
                   || string.IsNullOrEmpty(targetCode)
                   || string.Equals(orderCode, targetCode, StringComparison.Ordinal);
        }

        private static string Code(Account account)
        {
            return Code(account?.Broker);
        }

        private static string Code(IBroker broker)
        {
            try
            {
                // A null broker and a broker that throws both yield "", which every caller treats
                // as unknown.
                return broker?.InternalCode() ?? "";
            }
            catch (Exception)
            {
                // A broker that cannot answer has no code.
                return "";
            }
        }

        /// <summary>
        /// The journal line for one cancel that could not be made: the symbol, the order id, why it
        /// failed, and what the trader should do about it.
        /// </summary>
        public static string FailureText(TradeOrder order, Exception ex, bool mayBeTheirs, TradeOrderSource source)
        {
            // An order with a null or empty id is written as "(no id)", and an empty symbol as
            // "?", e.g. "?: could NOT cancel order (no id) - it was never sent to the broker."
            var id = string.IsNullOrEmpty(order?.OrderId) ? "(no id)" : order.OrderId;
            var reason = ex == null
                ? " - it was never sent to the broker."
                : " - " + ex.Message;
            // A false mayBeTheirs means the order's account cannot be identified. That case gets
            // the long fixed advice; otherwise the advice depends on whether the exit was held
            // back.
            var advice = mayBeTheirs
                ? " " + FailureAdvice(source)
                : " Nobody can say which account it belongs to, so it MAY be this position's stop and may still be working - check it. This order does NOT refuse the exit on its own, because one stray must not hold a position shut for the session - but it is not a promise that the exit went either: two checks still follow the sweep. THIS JOURNAL is the record of what happened; the message at the button MAY be showing something else - the worst of this click, or a louder warning from an earlier one that is still standing.";
            return (string.IsNullOrEmpty(order?.Symbol) ? "?" : order.Symbol)
                   + ": could NOT cancel order " + id + reason + advice;
        }

        /// <summary>The exit's name as the journal lines use it.</summary>
        public static string Verb(TradeOrderSource source)
        {
            switch (source)
            {
                case TradeOrderSource.Flatten:
                    return "Flatten";
                case TradeOrderSource.Reverse:
                    return "Reverse";
                case TradeOrderSource.Half:
                    return "Half";
                case TradeOrderSource.Double:
                    return "Double";
                default:
                    return "The exit";
            }
        }

        /// <summary>
        /// The journal line for an exit that was not sent because an order that may be the trader's
        /// could not be canceled.
        /// </summary>
        public static string RefusalText(string symbol, TradeOrderSource source, int otherRequestsSent)
        {
            // With otherRequestsSent = 1 this reads "1 other cancel request went out"; with 3 it
            // reads "3 other cancel requests went out"; with 0 it reads "canceled nothing".
            return symbol + ": " + Verb(source) + " NOT sent - an order that may be yours could not be canceled and may still be working."
                   + (TradeOrderSource.Reverse == source
                       ? " Reverse TRADES twice the position - selling 2N on a long, buying 2N on a short - so going past an order that is still working can leave you holding the opposite position with nothing managing it."
                       : " Going past an order that is still working can leave the position without the protection you think it has.")
                   + (otherRequestsSent > 0
                       ? " WARNING: " + otherRequestsSent + " other cancel request" + (1 == otherRequestsSent ? " went" : "s went") + " out before this one failed. Whether the broker acted on them is not known here, so the position may or may not still have its stop."
                       : " This attempt canceled nothing.")
                   + " Check the Orders tab before retrying.";
        }

        /// <summary>
        /// The line that names the working orders for this symbol the sweep leaves alone because they
        /// belong to other accounts; null when there are none.
        /// </summary>
        public static string SweepScopeText(IEnumerable<TradeOrder> all, string symbol, Account target,
            int inScope)
        {
            // A null target makes InScope true for every order, so this counts all working orders
            // for the symbol across accounts. E.g. 5 in the symbol and 3 in scope leaves 2; Max
            // keeps the count from going negative.
            var inSymbol = WorkingOrdersFor(all, symbol, null).Count;
            var left = System.Math.Max(0, inSymbol - inScope);
            if (0 == inSymbol)
            {
                // Nothing for this symbol at all: there is no scope story to tell.
                return null;
            }
            if (0 == left)
            {
                return null;
            }
            var where = Where(target);
            var canceling = 0 == inScope
                ? symbol + ": nothing to cancel in " + where
                : symbol + ": canceling " + inScope + " working order" + (1 == inScope ? "" : "s") + " in " + where;
            return canceling + ", and LEAVING " + left + " for this symbol in other account"
                   + (1 == left ? "" : "s") + " alone. If one of those is a stop, it is still working.";
        }

        private static string Where(Account target)
        {
            return target != null && !string.IsNullOrEmpty(target.PrivacyName)
                ? target.PrivacyName
                : "this account";
        }

        /// <summary>
        /// What the trader is told about an order that may be theirs and could not be canceled,
        /// depending on whether the exit was held back over it.
        /// </summary>
        public static string FailureAdvice(TradeOrderSource source)
        {
            // This asks the same rule CancelEach uses, with the order taken as the trader's, so
            // the advice matches whether the exit was actually held back.
            var sends = ExitMayStillGo(source, true);
            if (!sends)
            {
                return "It is STILL WORKING - and because of that, " + Verb(source) + " was NOT sent. YOUR POSITION IS STILL OPEN, so this order may be the stop protecting it: do NOT cancel it without looking at what it is - leave it alone and check the Orders tab.";
            }
            return "It is STILL WORKING, and " + Verb(source) + " was NOT refused over it. If the exit does go out, a stop left resting behind a closed position opens a new one when it triggers - so check the Orders tab and cancel it by hand if it is a stop.";
        }

        /// <summary>
        /// Whether an exit may still be sent after a cancel failed. Only Reverse is held back, and only
        /// when the failed order may be the trader's own.
        /// </summary>
        public static bool ExitMayStillGo(TradeOrderSource source, bool theFailedOrderWasAttributable)
        {
            // Only the pair (Reverse, attributable) returns false. Any other exit, or an
            // unattributable order, lets the exit go.
            return !theFailedOrderWasAttributable || TradeOrderSource.Reverse != source;
        }

        /// <summary>
        /// One account-scoped cancel sweep. Names the orders left alone in other accounts, refuses before
        /// the first cancel when an order that holds the exit cannot be handed over at all, then cancels
        /// each order and journals every failure and, when the exit may not go, the refusal.
        /// </summary>
        public static bool Sweep(IEnumerable<TradeOrder> all, string symbol, Account target, TradeOrderSource source,
            Func<TradeOrder, bool> send, Action<string> journal, out int requestsSent, out int cancelsFailed,
            Func<TradeOrder, string> whyCannotSend = null)
        {
            requestsSent = 0;
            cancelsFailed = 0;

            // The pre-check and the cancel walk use this same list, so both judge exactly the
            // orders named in the scope line.
            var list = WorkingOrdersFor(all, symbol, target);
            Say(journal, SweepScopeText(all, symbol, target, list.Count));

            // An order that cannot be handed over at all and that would hold the exit refuses the sweep
            // before anything is canceled.
            if (whyCannotSend != null)
            {
                // This runs before any cancel, so a refusal here leaves every order untouched.
                // That is why RefusalText gets 0 below.
                foreach (var order in list)
                {
                    string why;
                    try
                    {
                        why = whyCannotSend(order);
                    }
                    catch (Exception)
                    {
                        // An order that cannot be asked about is left to the cancel walk below.
                        continue;
                    }

                    if (string.IsNullOrEmpty(why))
                    {
                        continue;
                    }

                    var mayBeTheirs = MayBelongToTheTarget(order.Account, target);
                    // An order that would not hold the exit back is left to the cancel walk, which
                    // reports it if its cancel fails.
                    if (ExitMayStillGo(source, mayBeTheirs))
                    {
                        continue;
                    }

                    Say(journal, FailureText(order, null, mayBeTheirs, source)
                                 + " Checked before anything was canceled: " + why);
                    Say(journal, RefusalText(symbol, source, 0));
                    return false;
                }
            }

            // Each failure is written to the journal as it happens. The refusal line follows only
            // once the walk has decided the exit may not go.
            var polite = CancelEach(list, target, source, send, (order, ex, mayBeTheirs) =>
                    Say(journal, FailureText(order, ex, mayBeTheirs, source)),
                out requestsSent, out cancelsFailed);
            if (!polite)
            {
                Say(journal, RefusalText(symbol, source, requestsSent));
            }

            return polite;
        }

        private static void Say(Action<string> journal, string line)
        {
            // Null or empty lines are dropped. This is how the null from SweepScopeText becomes
            // "write nothing".
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            // A journal that throws must not stop the sweep.
            try
            {
                journal?.Invoke(line);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Why an order's cancel cannot be handed to its broker, or null when it can: a listed-only order
        /// has no broker order id, an order without a broker has nowhere to go, and otherwise the broker
        /// check decides.
        /// </summary>
        public static string WhyNotHandedOver(TradeOrder order, Func<IBroker, string> brokerCannot)
        {
            if (order == null)
            {
                return null;
            }

            // This check comes before the broker check, so a listed-only order is reported as
            // never confirmed even when it has a broker.
            if (TradeOrder.IsListOnlyId(order.LocalOrderId))
            {
                return NeverConfirmed;
            }

            if (order.Broker == null)
            {
                return "the order has no broker";
            }

            // With no broker check supplied, an order that has a broker yields null and is treated
            // as one that can be handed over.
            return brokerCannot?.Invoke(order.Broker);
        }

        /// <summary>
        /// Whether an order could be this trader's: only an order whose account can be identified is
        /// counted as theirs.
        /// </summary>
        private static bool MayBelongToTheTarget(Account orderAccount, Account target)
        {
            // target is not consulted here. Any order with an identifiable account counts, even
            // one belonging to a different account.
            return CanIdentify(orderAccount);
        }
    }
}
