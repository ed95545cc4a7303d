/*
 * Places and tracks "Trade RS" pairs on a SIM account and watches live (non-SIM) broker
 * connections. A pair is a buy limit at support and a short limit at resistance. Each pair is kept
 * in _rsPairs under its OCA group name. Broker order updates come in through RsOrderSeen and go to
 * RsApply. RsApply asks RsOco.Decide which side to cancel, refreshes each side's note and then
 * calls RsTryProtect. RsTryProtect puts a stop and Money Machine trailing on a side once it has
 * filled. Each change bumps the pair's Version so RsStatusOf readers can tell it moved on. The
 * connection half records drops and returns in _liveDrops, and a five-second timer retries
 * reconnects or ends a pending rollover wait.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.Extensions;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        /// <summary>
        /// Reprices an existing pair's resting legs to a new plan's prices and shares, on the UI
        /// thread through InvokeIfRequired. Returns null when at least one leg was modified.
        /// Otherwise it returns a refusal text built from the per-leg reasons.
        /// </summary>
        private string RsRepricePair(string group, RsTradePlan plan)
        {
            string refusal = null;
            InvokeIfRequired(delegate
            {
                RsPair pair;
                if (plan == null || string.IsNullOrEmpty(group) || !_rsPairs.TryGetValue(group, out pair))
                {
                    refusal = "These orders are not being watched any more.";
                }
                else
                {
                    int moved = 0;
                    List<string> said = new List<string>();
                    // Handles the buy leg first, then the short leg.
                    foreach (var buy in new[] { true, false })
                    {
                        TradeOrder order = buy ? pair.BuyOrder : pair.ShortOrder;
                        RsTradeLeg leg = buy ? plan.Buy : plan.Short;
                        RsTradeLeg was = buy ? pair.Plan.Buy : pair.Plan.Short;
                        // A leg is left alone if it has no order or broker yet, has no new plan
                        // leg, has any fill, already has a cancel sent, or is not Working. Fills
                        // are already excluded here, so StateOf is given 0 filled shares.
                        if (order?.Broker == null || leg == null || (order.FilledShares > 0m)
                            || (buy ? pair.BuyCancelSent : pair.ShortCancelSent)
                            || RsOco.StateOf(order.Status.ToString(), 0, (double)order.Shares) != RsLegState.Working)
                        {
                            continue;
                        }
                        // A new leg that carries a refusal keeps the old order, and the reason is
                        // reported to the caller.
                        if (leg.Refusal != null)
                        {
                            said.Add((buy ? "the buy" : "the short") + " stays: " + leg.Refusal);
                            continue;
                        }
                        // Sends a copy of the live order with the tick-rounded new limit price and
                        // share count.
                        TradeOrder revised = new TradeOrder(order) { LimitPrice = TickRound((decimal)leg.Price), Shares = (decimal)leg.Shares };
                        order.Broker.ModifyOrder(revised);
                        // The moved leg replaces the stored plan leg, so later notes, status text
                        // and stop calculations use the new price.
                        leg.Off = false;
                        if (buy) { pair.Plan.Buy = leg; pair.BuyNote = "moving to " + RsTradePlan.Price(leg.Price); }
                        else { pair.Plan.Short = leg; pair.ShortNote = "moving to " + RsTradePlan.Price(leg.Price); }
                        // `was` was read before the stored leg was replaced, so the message shows
                        // the old price and then the new one. With no earlier leg it shows the
                        // price of 0.
                        said.Add((buy ? "buy " : "short ") + RsTradePlan.Price(was != null ? was.Price : 0) + " -> " + RsTradePlan.Price(leg.Price));
                        moved++;
                    }
                    // The mode and Version are updated even when nothing moved, so status readers
                    // still see a change.
                    pair.Plan.Mode = plan.Mode;
                    pair.Version++;
                    AddMessage("[Trade RS] " + pair.Symbol + ": " + RsEntryModes.RowFor(plan.Mode).Name + " - " + (said.Count == 0 ? "nothing to move" : string.Join(", ", said)) + ".");
                    if (moved == 0)
                    {
                        // Example: the buy is filled and skipped, and the short stays with a
                        // refusal. Then moved is 0 and said holds one entry, so that entry becomes
                        // the returned refusal.
                        refusal = said.Count > 0 ? string.Join("; ", said) : "Nothing is resting to move.";
                    }
                }
            });
            return refusal;
        }
        /// <summary>
        /// Reads the Money Machine settings stored as JSON. A blank or unparsable value gives null,
        /// and callers treat null as "no settings".
        /// </summary>
        private static MoneyMachineSettingsClass RsMoneyMachineSettings()
        {
            string json = BrokeragePlusV2Settings.Instance.MmSettingsJson;
            if (string.IsNullOrWhiteSpace(json)) { return null; }
            try { return JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(json); }
            catch (Exception e) { e.ToString(); return null; }
        }
        /// <summary>
        /// Only connected accounts whose broker code is "PAP" are considered. When the settings
        /// name a PAP account that is among them, that account wins. Otherwise the first one is
        /// used, or null if there are none.
        /// </summary>
        private Account RsPaperAccount(MoneyMachineSettingsClass settings)
        {
            List<Account> sims = _accounts.ToList().Where(a => a?.Broker != null && a.Broker.InternalCode() == "PAP" && a.Broker.IsConnected()).ToList();
            if (settings != null && settings.BrokerInternalCode == "PAP")
            {
                Account chosen = sims.FirstOrDefault(a => a.UserAccountId == settings.UserAccountId);
                if (chosen != null) { return chosen; }
            }
            return sims.FirstOrDefault();
        }
        /// <summary>
        /// Builds the defaults for a new plan from the Money Machine settings. UsingFallbacks is
        /// true when there are no settings or the position size is not positive. With no settings,
        /// only the account fields are filled in.
        /// </summary>
        private RsTradeDefaults RsDefaultsFor(string symbol)
        {
            MoneyMachineSettingsClass settings = RsMoneyMachineSettings();
            Account paper = RsPaperAccount(settings);
            RsTradeDefaults d = new RsTradeDefaults
            {
                AccountName = paper?.Name ?? "", AccountLabel = paper?.Name ?? "",
                UsingFallbacks = settings == null || !(settings.PositionSize > 0)
            };
            if (settings == null) { return d; }
            d.SizeInDollars = settings.PositionSizingMode == GuiEnvironment.MMPositionSizing.Dollars;
            d.Size = settings.PositionSize;
            d.StopPercent = (double)settings.ForcedPriceDropBufferPercent;
            d.StopMinimumDollars = (double)settings.ForcedPriceDropMinimumDollars;
            d.MaxStopPercent = (double)BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
            d.TargetGainPercents = new[] { (double)settings.ProfitTakeGainPercent1, (double)settings.ProfitTakeGainPercent2, (double)settings.ProfitTakeGainPercent3 };
            d.TargetSizePercents = new[] { (double)settings.ProfitTakeSizePercent1, (double)settings.ProfitTakeSizePercent2, (double)settings.ProfitTakeSizePercent3 };
            // Trailing counts as on only when it is enabled and its initial percent is positive.
            // RsProtect applies the same test.
            d.Trailing = settings.UseTrailingStop && settings.TrailingStopInitialPercent > 0;
            d.TrailActivatePercent = (double)settings.TrailingStopPriceIncreaseActivationPercent;
            d.TrailPercent = (double)settings.TrailingStopInitialPercent;
            return d;
        }
        /// <summary>
        /// Runs RsPlacePairNow on the UI thread and passes back its refusal text, or null on
        /// success.
        /// </summary>
        private string RsPlacePair(RsTradePlan plan, string group)
        {
            string refusal = null;
            InvokeIfRequired(delegate { refusal = RsPlacePairNow(plan, group); });
            return refusal;
        }

        /// <summary>
        /// The checks run in order: the plan has something to send, the group is not already
        /// tracked, the account is found by name, it is connected, and it is a PAP account. The
        /// first one that fails gives the refusal text.
        /// </summary>
        private string RsPlacePairNow(RsTradePlan plan, string group)
        {
            if (plan == null || !plan.AnySendable || string.IsNullOrEmpty(group)) { return "There is nothing to send."; }
            if (_rsPairs.ContainsKey(group)) { return "These orders were sent already."; }
            Account account = _accounts.ToList().FirstOrDefault(a => a?.Name == plan.Defaults?.AccountName);
            if (account?.Broker == null || !account.Broker.IsConnected()) { return "The SIM account is not connected: connect SIM in Brokerage Plus first."; }
            if (account.Broker.InternalCode() != "PAP") { return "Trade RS sends to SIM accounts only."; }
            // A settings snapshot is stored with the pair. It falls back to an empty settings
            // object so RsProtect never reads null settings.
            RsPair pair = new RsPair { Group = group, Symbol = plan.Symbol, Account = account, Plan = plan,
                Settings = RsMoneyMachineSettings() ?? new MoneyMachineSettingsClass() };
            // The pair is registered before any order is submitted. Broker updates for this group
            // can then be matched in RsOrderSeen.
            _rsPairs[group] = pair;
            // Both legs are submitted with this same OcaGroup. Its name is the key RsOrderSeen
            // uses to find the pair again.
            OcaGroup broker = new OcaGroup(group) { Broker = account.Broker };
            foreach (RsTradeLeg leg in new[] { plan.Buy, plan.Short })
            {
                if (leg == null) { continue; }
                // A leg that will not be sent gets a note saying why: it was ticked off, or the
                // leg's own refusal.
                if (!leg.Sendable)
                {
                    if (leg.IsBuy) { pair.BuyNote = leg.Off ? "not sent (ticked off)" : "not sent: " + leg.Refusal; }
                    else { pair.ShortNote = leg.Off ? "not sent (ticked off)" : "not sent: " + leg.Refusal; }
                    continue;
                }
                // Each leg goes out as a DAY limit order at a tick-rounded price. The resulting
                // TradeOrder is not kept here. It reaches the pair later through RsOrderSeen.
                account.Broker.SubmitOrder(account, plan.Symbol, leg.IsBuy, TradeType.Limit, (decimal)leg.Shares,
                    TickRound((decimal)leg.Price), null, null, null, null, broker, null, null, TradeOrderSource.TradeRS, "STK", "DAY");
                if (leg.IsBuy) { pair.BuyNote = "sent, waiting for the broker"; } else { pair.ShortNote = "sent, waiting for the broker"; }
            }
            pair.Version++;
            // The message lists only the legs that were sent, and mentions one-cancels-the-other
            // only for a two-sided plan.
            AddMessage("[Trade RS] " + plan.Symbol + " on " + account.Name + ": " +
                string.Join(" and ", new[] { plan.Buy, plan.Short }.Where(l => l != null && l.Sendable).Select(l => (l.IsBuy ? "buy " : "short ") + l.Shares.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " at " + RsTradePlan.Price(l.Price))) +
                (plan.IsPair ? ", one cancels the other" : "") + ", for the day. The side that fills gets a stop at the broker and the Money Machine's trail and targets (while TI Pro stays open).");
            return null;
        }
        /// <summary>
        /// Cancels both legs of a tracked pair on the UI thread. An unknown group does nothing.
        /// Version is bumped even if neither leg could be cancelled.
        /// </summary>
        private void RsCancelPair(string group)
        {
            InvokeIfRequired(delegate
            {
                RsPair pair;
                if (string.IsNullOrEmpty(group) || !_rsPairs.TryGetValue(group, out pair)) { return; }
                RsCancel(pair, true, "you cancelled it");
                RsCancel(pair, false, "you cancelled it");
                pair.Version++;
            });
        }
        /// <summary>
        /// Sends at most one cancel per leg, and only while the leg is Working or Partial. The
        /// CancelSent flag stops RsApply and RsRepricePair from cancelling or repricing that leg
        /// again.
        /// </summary>
        private void RsCancel(RsPair pair, bool buy, string why)
        {
            TradeOrder order = buy ? pair.BuyOrder : pair.ShortOrder;
            bool sent = buy ? pair.BuyCancelSent : pair.ShortCancelSent;
            if (order == null || sent || order.Broker == null) { return; }
            RsLegState state = RsOco.StateOf(order.Status.ToString(), (double)order.FilledShares, (double)order.Shares);
            if (state != RsLegState.Working && state != RsLegState.Partial) { return; }
            order.Broker.CancelOrder(order, TradeOrderSource.TradeRS);
            if (buy) { pair.BuyCancelSent = true; pair.BuyNote = "cancelling: " + why; }
            else { pair.ShortCancelSent = true; pair.ShortNote = "cancelling: " + why; }
            AddMessage("[Trade RS] " + pair.Symbol + ": cancelling the " + (buy ? "buy at support" : "short at resistance") + " - " + why + ".");
        }
        /// <summary>
        /// Ignores orders whose OCA group is not an RS group or is not tracked. Otherwise it stores
        /// the latest order object for that side and re-evaluates the pair.
        /// </summary>
        private void RsOrderSeen(TradeOrder order)
        {
            string group = order?.OcaGroup?.Name;
            RsPair pair;
            if (!RsTradePlan.IsRsGroup(group) || !_rsPairs.TryGetValue(group, out pair)) { return; }
            if (order.Buy) { pair.BuyOrder = order; } else { pair.ShortOrder = order; }
            RsApply(pair);
        }

        /// <summary>
        /// Works out both legs' states and fill sizes and asks RsOco.Decide what to do. The notes
        /// are refreshed before any cancel, so the "cancelling" note RsCancel writes is the one
        /// that remains.
        /// </summary>
        private void RsApply(RsPair pair)
        {
            RsLegState buy = RsStateOf(pair.BuyOrder, pair.Plan.Buy);
            RsLegState sell = RsStateOf(pair.ShortOrder, pair.Plan.Short);
            double buyShares = (double)(pair.BuyOrder?.FilledShares ?? 0m);
            double shortShares = (double)(pair.ShortOrder?.FilledShares ?? 0m);
            RsOcoAction action = RsOco.Decide(buy, buyShares, sell, shortShares);
            pair.BuyNote = RsNote(pair.BuyOrder, buy, pair.BuyCancelSent, pair.BuyNote, sell, "short");
            pair.ShortNote = RsNote(pair.ShortOrder, sell, pair.ShortCancelSent, pair.ShortNote, buy, "buy");
            // The reason depends on the other side. A buy with filled shares means it filled
            // first. With no buy fill, the decision came from the buy going away.
            if (action.CancelShort) { RsCancel(pair, false, buyShares > 0 ? "the buy at support filled first" : "the buy was cancelled"); }
            if (action.CancelBuy) { RsCancel(pair, true, shortShares > 0 ? "the short at resistance filled first" : "the short was cancelled"); }
            // BothFilledSaid keeps the offsetting-fills footer and message to a single time per
            // pair.
            if (action.BothFilled && !pair.BothFilledSaid)
            {
                pair.BothFilledSaid = true;
                pair.Footer = "Both sides filled before either could be cancelled: the buy and the short offset each other.";
                AddMessage("[Trade RS] " + pair.Symbol + ": " + pair.Footer);
            }
            pair.Version++;
            // Protection is checked across all pairs, not only this one.
            RsTryProtect();
        }
        /// <summary>
        /// With no broker order yet, a sendable leg counts as Working because it is submitted and
        /// awaiting the broker. An unsent or missing leg counts as Rejected, so it never keeps the
        /// pair open.
        /// </summary>
        private static RsLegState RsStateOf(TradeOrder order, RsTradeLeg leg)
        {
            if (order == null) { return leg != null && leg.Sendable ? RsLegState.Working : RsLegState.Rejected; }
            return RsOco.StateOf(order.Status.ToString(), (double)order.FilledShares, (double)order.Shares);
        }
        /// <summary>
        /// Builds a leg's status text from its order. With no order, the previous note is kept. For
        /// example, a Partial order with 50 filled reads "filled 50 at &lt;price&gt; so far, the
        /// rest working".
        /// </summary>
        private static string RsNote(TradeOrder order, RsLegState state, bool cancelSent, string before, RsLegState other, string otherName)
        {
            if (order == null) { return before; }
            string filled = order.FilledShares > 0
                ? "filled " + order.FilledShares.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) +
                  (order.FilledPrice > 0 ? " at " + RsTradePlan.Price((double)order.FilledPrice) : "")
                : "";
            switch (state)
            {
                case RsLegState.Filled: return filled;
                case RsLegState.Partial: return filled + " so far, the rest working";
                case RsLegState.Rejected: return "rejected by the broker";
                case RsLegState.Cancelled:
                    if (order.FilledShares > 0) { return filled + ", the rest cancelled"; }
                    if (other == RsLegState.Filled || other == RsLegState.Partial) { return "cancelled: the " + otherName + " filled first"; }
                    return "cancelled";
                default:
                    // This covers Working and any other state. While a cancel is pending, the
                    // earlier "cancelling" note is kept instead of the working price.
                    return cancelSent ? before : "working at " + RsTradePlan.Price((double)(order.LimitPrice ?? 0m));
            }
        }
        /// <summary>
        /// Re-evaluates every tracked pair, iterating over a copy of the values. The protected flag
        /// is set only when RsProtect succeeds. An attempt made before the position exists is
        /// therefore retried on a later call.
        /// </summary>
        private void RsTryProtect()
        {
            foreach (RsPair pair in _rsPairs.Values.ToList())
            {
                RsLegState buy = RsStateOf(pair.BuyOrder, pair.Plan.Buy);
                RsLegState sell = RsStateOf(pair.ShortOrder, pair.Plan.Short);
                RsOcoAction action = RsOco.Decide(buy, (double)(pair.BuyOrder?.FilledShares ?? 0m),
                    sell, (double)(pair.ShortOrder?.FilledShares ?? 0m));
                if (action.ProtectBuy && !pair.BuyProtected && RsProtect(pair, pair.BuyOrder, true)) { pair.BuyProtected = true; pair.Version++; }
                if (action.ProtectShort && !pair.ShortProtected && RsProtect(pair, pair.ShortOrder, false)) { pair.ShortProtected = true; pair.Version++; }
            }
        }
        /// <summary>
        /// Needs a filled order and a position on the same account and symbol with the matching
        /// sign. Without either it returns false so the caller tries again later. Shares are capped
        /// to the smaller of the fill and the position, so 100 filled against a 60-share position
        /// gives a 60-share stop.
        /// </summary>
        private bool RsProtect(RsPair pair, TradeOrder order, bool isLong)
        {
            if (order == null || order.FilledShares <= 0) { return false; }
            Position position = _positions.ToList().FirstOrDefault(p => p != null && ReferenceEquals(p.Account, pair.Account) &&
                string.Equals(p.Symbol, pair.Symbol, StringComparison.OrdinalIgnoreCase) && (isLong ? p.Shares > 0 : p.Shares < 0));
            if (position == null) { return false; }
            decimal shares = Math.Min(order.FilledShares, Math.Abs(position.Shares));
            // The stop is based on the fill price, or on the planned leg price when the order
            // reports no fill price.
            double? stop = RsTradePlan.StopFor(order.FilledPrice > 0 ? (double)order.FilledPrice : (isLong ? pair.Plan.Buy.Price : pair.Plan.Short.Price), isLong, pair.Plan.Defaults);
            string said;
            // A position that already has working stops is left unchanged. The method still
            // returns true when no stop could be worked out, so protection is not attempted again.
            if (WorkingStops(position).Count > 0) { said = "it already has a stop at the broker, left as it is"; }
            else if (stop != null) { PlaceStop(position, TradeType.Stop, (decimal)stop.Value, null, shares, "DAY"); said = "stop " + RsTradePlan.Price(stop.Value) + " at the broker"; }
            else { said = "no stop could be worked out"; }
            MoneyMachineSettingsClass settings = pair.Settings;
            bool trailable = settings.UseTrailingStop && settings.TrailingStopInitialPercent > 0;
            // Because && binds tighter than ||, a profit level counts only when both its gain
            // percent and its size percent are positive.
            bool targetable = settings.ProfitTakeGainPercent1 > 0 && settings.ProfitTakeSizePercent1 > 0
                || settings.ProfitTakeGainPercent2 > 0 && settings.ProfitTakeSizePercent2 > 0
                || settings.ProfitTakeGainPercent3 > 0 && settings.ProfitTakeSizePercent3 > 0;
            // The Money Machine takes over when trailing or any profit level is set, and the
            // message names which of the two apply.
            if (trailable || targetable)
            {
                StartTrailing(position,
                    settings.TrailingStopPriceIncreaseActivationPercent, settings.TrailingStopInitialPercent,
                    new[] { settings.ProfitTakeGainPercent1, settings.ProfitTakeGainPercent2, settings.ProfitTakeGainPercent3 },
                    new[] { settings.ProfitTakeSizePercent1, settings.ProfitTakeSizePercent2, settings.ProfitTakeSizePercent3 });
                said += trailable && targetable ? "; the Money Machine trails it and takes profits at your levels"
                    : trailable ? "; the Money Machine trails it" : "; the Money Machine takes profits at your levels";
            }
            pair.Footer = (isLong ? "Long " : "Short ") + shares.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) +
                " " + pair.Symbol + " protected: " + said + ".";
            AddMessage("[Trade RS] " + pair.Footer);
            return true;
        }
        /// <summary>
        /// Takes a snapshot of a pair for display, on the UI thread. It returns null for an unknown
        /// group. Done is true once neither leg is Working or Partial.
        /// </summary>
        private RsPairStatus RsStatusOf(string group)
        {
            RsPairStatus status = null;
            InvokeIfRequired(delegate
            {
                RsPair pair;
                if (string.IsNullOrEmpty(group) || !_rsPairs.TryGetValue(group, out pair)) { return; }
                RsLegState buy = RsStateOf(pair.BuyOrder, pair.Plan.Buy);
                RsLegState sell = RsStateOf(pair.ShortOrder, pair.Plan.Short);
                bool done = buy != RsLegState.Working && buy != RsLegState.Partial && sell != RsLegState.Working && sell != RsLegState.Partial;
                status = new RsPairStatus
                {
                    Group = pair.Group, Symbol = pair.Symbol, Version = pair.Version,
                    Footer = pair.Footer,
                    BuyText = pair.Plan.Buy == null ? "" : "Buy " + pair.Plan.Buy.Shares.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " at Support " + RsTradePlan.Price(pair.Plan.Buy.Price) + ": " + pair.BuyNote,
                    ShortText = pair.Plan.Short == null ? "" : "Short " + pair.Plan.Short.Shares.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " at Resistance " + RsTradePlan.Price(pair.Plan.Short.Price) + ": " + pair.ShortNote,
                    Done = done
                };
            });
            return status;
        }
        internal List<LiveDrop> LiveDrops { get { return _liveDrops.All; } }

        /// <summary>
        /// Returns the first broker whose internal code matches, or null for an empty code or no
        /// match.
        /// </summary>
        internal IBroker BrokerByCode(string code)
        {
            return string.IsNullOrEmpty(code) ? null : _brokerInterfaces.Values.FirstOrDefault(b => b.InternalCode() == code);
        }

        /// <summary>
        /// Marks a live broker as one that is expected to stay connected. SIM codes are never
        /// marked.
        /// </summary>
        private void ExpectLive(string code)
        {
            if (string.IsNullOrEmpty(code) || SimAlwaysOn.IsSim(code)) { return; }
            lock (_connectingLock) { _liveExpected.Add(code); }
        }


        /// <summary>
        /// An exception from IsConnected is treated as not connected. A null result means sending
        /// can go ahead, which is how RefuseIfDown reads it.
        /// </summary>
        internal string WhyCannotSend(IBroker broker)
        {
            bool connected = false;
            try { connected = broker != null && broker.IsConnected(); }
            catch (Exception e) { e.ToString(); }
            return LiveConnections.WhyCannotSend(broker != null ? broker.Name() : null, broker != null, connected, IsConnecting(broker));
        }

        private bool RefuseIfDown(IBroker broker, string what)
        {
            string ignored;
            return RefuseIfDown(broker, what, out ignored);
        }
        /// <summary>
        /// Returns true and posts a "NOT sent" message naming the reason when the broker cannot
        /// take orders. Returns false otherwise.
        /// </summary>
        private bool RefuseIfDown(IBroker broker, string what, out string said)
        {
            said = null;
            string why = WhyCannotSend(broker);
            if (why == null) { return false; }
            said = what + " NOT sent: " + why + ".";
            AddMessage(said);
            return true;
        }
        /// <summary>
        /// Records a live broker going up or down. It returns true when a drop was recorded or
        /// cleared. SIM brokers, empty codes and shutdown are ignored.
        /// </summary>
        private bool NoteLiveConnection(IBroker broker, bool nowConnected)
        {
            string code = broker?.InternalCode();
            if (string.IsNullOrEmpty(code) || SimAlwaysOn.IsSim(code) || _shuttingDown) { return false; }
            if (nowConnected)
            {
                ExpectLive(code);
                lock (_connectingLock) { _liveSeenUp.Add(code); }
                // On reconnect, any recorded drop is cleared. The "connected again" message is
                // skipped for a pending rollover reconnect.
                if (_liveDrops.Cleared(code) is LiveDrop back)
                {
                    if (!back.Pending) { AddMessage(broker.Name() + " is connected again (down since " + back.DroppedAt.ToString("h:mm:ss tt") + ")."); }
                    return true;
                }
                return false;
            }
            bool expected, connecting;
            lock (_connectingLock)
            {
                // After a user disconnect the broker is no longer expected, so the loss is not
                // treated as a drop.
                if (_userDisconnected.Contains(code)) { _liveExpected.Remove(code); }
                expected = _liveExpected.Contains(code);
                connecting = _liveSeenUp.Contains(code);
            }
            // An unexpected disconnect only clears any existing drop. A second disconnect for a
            // broker already down is ignored.
            if (!expected) { return _liveDrops.Cleared(code) != null; }
            if (_liveDrops.IsDown(code)) { return false; }
            // Records the exposure at the moment of the drop: open positions, this broker's
            // working orders and running Money Machine sessions.
            var exposure = _positions.ToList().Where(p => ReferenceEquals(p?.Broker, broker) && p.Shares != 0m).ToList();
            int sessions = 0;
            try
            {
                sessions = MoneyMachineEngineClass.Existing?.Sessions?.Count(s => s?.AutoTradingRunning == true && ReferenceEquals(s.Account?.Broker, broker)) ?? 0;
            }
            catch (Exception e) { e.ToString(); }
            bool rolling;
            lock (_connectingLock) { rolling = _rollingOver.Contains(code); }
            // AtStartup means the broker was never seen connected in this run. A drop during
            // rollover starts as Pending, so it is announced as a reconnect rather than as an
            // outage.
            var drop = _liveDrops.Dropped(new LiveDrop
            {
                Code = code, Name = broker.Name(), DroppedAt = DateTime.Now,
                Positions = exposure.Count, Symbols = exposure.Select(p => p.Symbol).ToList(),
                WorkingOrders = OpenOrders(null).Count(o => ReferenceEquals(o?.Broker, broker)),
                MoneyMachineSessions = sessions, AtStartup = !connecting,
                AutoRetry = broker is IReconnectsQuietly, LastAttemptUtc = DateTime.UtcNow,
                Pending = rolling, PendingSinceUtc = DateTime.UtcNow, FromRollOver = rolling
            });
            AddMessage(drop.Pending ? "New trading day: reconnecting " + drop.Name + "…" : LiveConnections.DownText(drop));
            return true;
        }

        /// <summary>
        /// Every five seconds, at background priority, each recorded drop with a known broker is
        /// checked. A pending rollover wait that is over is ended, and a quiet reconnect is started
        /// when a retry is due. Exceptions from the reconnect are swallowed so the timer keeps
        /// running.
        /// </summary>
        private void StartLiveWatch()
        {
            _liveTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, _dispatcher) { Interval = TimeSpan.FromSeconds(5) };
            _liveTimer.Tick += delegate
            {
                if (_shuttingDown) { return; }
                foreach (LiveDrop drop in _liveDrops.All)
                {
                    IBroker broker = BrokerByCode(drop.Code);
                    if (broker == null) { continue; }
                    if (LiveConnections.PendingOver(drop, IsConnecting(broker), DateTime.UtcNow)) { ReconnectFailed(drop.Code); }
                    if (LiveConnections.RetryDue(drop, IsConnecting(broker), DateTime.UtcNow))
                    {
                        try { BeginQuietReconnect(broker); } catch (Exception e) { e.ToString(); }
                    }
                }
            };
            _liveTimer.Start();
        }
        /// <summary>
        /// Acts only on a drop still marked Pending. Clearing the flag turns it into a normal drop
        /// and posts its down message once.
        /// </summary>
        private void ReconnectFailed(string code)
        {
            if (string.IsNullOrEmpty(code)) { return; }
            LiveDrop drop = _liveDrops.Get(code);
            if (drop == null || !drop.Pending) { return; }
            drop.Pending = false;
            AddMessage(LiveConnections.DownText(drop));
        }
        /// <summary>
        /// A non-SIM broker that implements IReconnectsQuietly is reconnected quietly. SIM brokers
        /// and all others use the normal connect.
        /// </summary>
        private void ReconnectUnattended(IBroker broker)
        {
            if (!SimAlwaysOn.IsSim(broker?.InternalCode()) && broker is IReconnectsQuietly) { BeginQuietReconnect(broker); }
            else { BeginConnect(broker); }
        }
    }
}
