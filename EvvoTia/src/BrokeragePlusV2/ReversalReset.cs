/*
 * Turns a stopped position into a position on the opposite side. Commit reads either the
 * trailing-stop or the protective-stop reversal settings and asks MayFlip whether another flip is
 * allowed. If it is, Commit raises the matching reversal count and adds the old leg's realized
 * dollars to the caller's running total. Only then does it call ForNewLeg to flip the side and
 * clear the per-leg state. MarkGiveUp records an abandoned reversal as a stop exit at the entry
 * price, and HoldsTheSymbol reports whether a closed position ended through the chosen stop.
 */
using System;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    public static class ReversalReset
    {
        /// <summary>
        /// Reversal counts and their limits are left untouched, so the caps that Commit checks hold
        /// across every leg. ReversalFromTrailingStop is kept for MarkGiveUp to read later.
        /// </summary>
        public static void ForNewLeg(MoneyMachineSymbolPositionClass position, double newEntryPrice, bool fromTrailingStop)
        {
            if (position == null)
                return;
            position.ReversalFromTrailingStop = fromTrailingStop;
            position.ShortPosition = !position.ShortPosition;
            position.EntryPrice = newEntryPrice;
            position.EntryPriceUpdated = false;
            // High and low marks start at the new entry price, so the new leg
            // measures its trail from entry.
            position.CurrentHigh = newEntryPrice;
            position.PreviousHigh = newEntryPrice;
            position.CurrentLow = newEntryPrice;
            position.PreviousLow = newEntryPrice;
            position.StopPrice = null;
            position.ForcedStopPrice = null;
            position.ForcedStopPriceUpdated = false;
            position.ForcedStopExit = false;
            position.NeverReverse = false;
            position.ProtectiveStopExit = false;
            position.TrailingStopExit = false;
            position.ManualExit = false;
            position.ReEntryBlocked = false;
            position.TrailingStopActivationAmount = null;
            position.TrailingStopActivated = false;
            position.TrailingStopPercent = null;
            position.TrailingStopPercentRecalculated = false;
            position.TrailingStopAmount = null;
            position.TrailingStopAmountUpdated = false;
            position.ProfitTakesTaken = 0;
            position.TakenProfitDollars = 0;
            position.SmartSignalPrice = 0;
            position.SmartWorkingPrice = 0;
            position.SmartLastMove = default(DateTime);
            position.SmartCancelSent = false;
            position.SmartGivingUp = false;
            position.ExitPrice = null;
            position.ExitTime = null;
            position.ExitPriceUpdated = false;
            // The new leg starts from the unsigned share count.
            position.EntryShares = Math.Abs(position.Shares);
            position.TradeWaveStopPrice = null;
            position.TradeWaveStopPriceUpdated = false;
            position.TimeDecayExit = false;
            position.TimeDecayExitStayInPositionRespondedTime = null;
            position.TimoMark = new TimoOpportunity.Mark();
            position.TimoScaleCuts = 0;
            position.TimoScaleFirstStop = null;
            position.TimoScaleFirstCutAt = null;
        }

        /// <summary>
        /// True only when every condition passes. For example, atMost 2 with alreadyFlipped 2 gives
        /// false, and atMost 0 never allows a flip.
        /// </summary>
        public static bool MayFlip(bool reverseOn, int alreadyFlipped, int atMost, bool neverReverse, bool useTradeWave, bool marketOpen)
        {
            return reverseOn && alreadyFlipped < atMost && !neverReverse && !useTradeWave && marketOpen;
        }

        public static bool Commit(MoneyMachineSymbolPositionClass position, double newEntryPrice, bool fromTrailingStop,
            bool marketOpen, ref double banked)
        {
            if (position == null)
                return false;

            bool reverseOn = fromTrailingStop ? position.TrailingStopReverse : position.ProtectiveStopReverse;
            int alreadyFlipped = fromTrailingStop ? position.TrailingStopReversedCount : position.ProtectiveStopReversedCount;
            int atMost = fromTrailingStop ? position.TrailingStopReverseTimes : position.ProtectiveStopReverseTimes;
            if (!MayFlip(reverseOn, alreadyFlipped, atMost, position.NeverReverse, position.UseTradeWave, marketOpen))
                return false;

            if (fromTrailingStop)
                position.TrailingStopReversedCount++;
            else
                position.ProtectiveStopReversedCount++;

            // This must run before ForNewLeg, which flips ShortPosition and clears the ExitPrice
            // and TakenProfitDollars that this sum reads.
            banked += RealizedBeforeFlip(position);
            ForNewLeg(position, newEntryPrice, fromTrailingStop);
            return true;
        }

        /// <summary>
        /// Taken profit plus the signed price move on the unsigned size. A long trade with entry
        /// 100, exit 105, 10 shares and 20 taken gives 20 + 50 = 70; the same trade short gives 20
        /// - 50 = -30.
        /// </summary>
        public static double RealizedBeforeFlip(MoneyMachineSymbolPositionClass position)
        {
            // With no positive entry price nothing is counted, not even taken profit.
            if (position == null || position.EntryPrice <= 0)
                return 0;
            double realized = position.TakenProfitDollars;
            if (position.ExitPrice != null && position.ExitPrice.Value > 0)
                realized += (position.ShortPosition ? -1.0 : 1.0)
                    * (position.ExitPrice.Value - position.EntryPrice) * (double)Math.Abs(position.Shares);
            return realized;
        }

        /// <summary>
        /// Picks the exit flag from the stop that started the reversal, then exits at the entry
        /// price with the pending reversal's start time.
        /// </summary>
        public static void MarkGiveUp(MoneyMachineSymbolPositionClass position)
        {
            if (position == null)
                return;
            if (position.ReversalFromTrailingStop)
                position.TrailingStopExit = true;
            else
                position.ForcedStopExit = true;
            position.ExitPrice = position.EntryPrice;
            position.ExitTime = position.ReversalEntryPendingSince;
        }
        /// <summary>
        /// True only for a closed position with a recorded exit price and the matching stop flag;
        /// the trailing argument selects which flag is checked.
        /// </summary>
        public static bool HoldsTheSymbol(MoneyMachineSymbolPositionClass position, bool trailing)
        {
            return position != null && !position.Open && position.ExitPrice != null
                && (trailing ? position.TrailingStopExit : position.ForcedStopExit);
        }
    }
}
