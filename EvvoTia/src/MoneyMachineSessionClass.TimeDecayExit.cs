/*
 * Decides whether an open position in one symbol should leave under the time-decay rule and, if
 * so, requests that exit. A position qualifies when it has been held past its configured minutes
 * without reaching a required percent or dollar gain. It then passes guards against pending market
 * orders, repeat requests, halted symbols and ExitMayGo. The percent gain or loss is computed,
 * halts and resumes are fetched, and ExitPrompt is called from that callback. The shared sets
 * _timeDecayExitingPositions and _haltedSymbols link this code to other session calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Returns the position's percent gain or loss only when an exit request is issued; every
        /// other path returns null.
        /// </summary>
        private decimal? ProcessTimeDecayExit(string symbol, bool exitPrompt)
        {
            // With no open position for the symbol, nothing is changed and null is returned.
            MoneyMachineSymbolPositionClass openSymbolPosition = _moneyMachineSymbolPositions.Find(e => e.Symbol == symbol && e.Open);
            decimal? percentGainLoss = null;
            if (openSymbolPosition != null)
            {
                int rowDataSymbolIndex = GetTopListRowDataSymbolIndex(symbol);
                double? lastPrice = GetTopListServiceSymbolLastPrice(symbol);
                if (lastPrice == null)
                {
                    // A missing price stops the check before Rank is updated.
                    TimoPriceMissing(symbol);
                    return null;
                }

                // Rank is one-based: a symbol at row index 0 gets rank 1.
                openSymbolPosition.Rank = rowDataSymbolIndex + 1;

                double totalMinutesInPosition = 0;
                double decimalExitPrice = 0, totalPositionDollars = 0;
                bool mayExit = false;
                // The rule runs only when minutes are set, at least one gain threshold is positive
                // and the trailing stop has not activated.
                if (openSymbolPosition.TimeDecayExitAfterMinutes > 0)
                {
                    if (openSymbolPosition.TimeDecayExitRequiredGainPercent > 0 || openSymbolPosition.TimeDecayExitRequiredGainDollars > 0)
                    {
                        if (!openSymbolPosition.TrailingStopActivated)
                        {
                            // The clock restarts from the stay-in-position response time when one
                            // is recorded, so answering a prompt defers the next check by the full
                            // interval.
                            double minutesInPosition = GuiEnvironment.MinutesBetweenDates(openSymbolPosition.TimeDecayExitStayInPositionRespondedTime ?? openSymbolPosition.EntryTime, GuiEnvironment.GetNowInMarketTimeZone());
                            totalMinutesInPosition = GuiEnvironment.MinutesBetweenDates(openSymbolPosition.EntryTime, GuiEnvironment.GetNowInMarketTimeZone());
                            if (minutesInPosition >= openSymbolPosition.TimeDecayExitAfterMinutes)
                            {
                                if (openSymbolPosition.TimeDecayExitRequiredGainPercent > 0)
                                {
                                    // Example: a long entry at 50 with a 2% requirement gives 51,
                                    // and a last price of 50.8 qualifies; a short gives 49, and
                                    // 49.5 qualifies.
                                    decimalExitPrice =
                                        openSymbolPosition.ShortPosition
                                            ? openSymbolPosition.EntryPrice * (double)((100m - openSymbolPosition.TimeDecayExitRequiredGainPercent) / 100)
                                            : openSymbolPosition.EntryPrice * (double)((100m + openSymbolPosition.TimeDecayExitRequiredGainPercent) / 100);

                                    if ((openSymbolPosition.ShortPosition && lastPrice > decimalExitPrice) ||
                                        (!openSymbolPosition.ShortPosition && lastPrice < decimalExitPrice))
                                    {
                                        mayExit = true;
                                    }
                                }

                                // Either threshold alone can set mayExit; both need not fail.
                                if (openSymbolPosition.TimeDecayExitRequiredGainDollars > 0)
                                {
                                    // Example: 100 long shares entered at 20 with last 20.30 give
                                    // 30 dollars, below a 50-dollar requirement, so the position
                                    // may exit.
                                    totalPositionDollars = openSymbolPosition.ShortPosition ? (openSymbolPosition.EntryPrice - (double)lastPrice.Value) * (double)openSymbolPosition.Shares : ((double)lastPrice.Value - openSymbolPosition.EntryPrice) * (double)openSymbolPosition.Shares;
                                    if (totalPositionDollars < (double)openSymbolPosition.TimeDecayExitRequiredGainDollars)
                                    {
                                        mayExit = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (mayExit)
                {
                    if (TimoStopOnly(symbol) != true && openSymbolPosition.EntryPriceUpdated && !HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market))
                    {
                        // A symbol already waiting on a halts answer is skipped, which stops
                        // duplicate prompts.
                        if (!_timeDecayExitingPositions.Contains(symbol))
                        {
                            if (!_haltedSymbols.Contains(symbol))
                            {
                                // The computed target price is passed only when the percent rule
                                // produced one; otherwise null.
                                if (ExitMayGo(openSymbolPosition, BrokeragePlusV2.OutageExitKind.TimeDecay, lastPrice.Value, decimalExitPrice > 0 ? decimalExitPrice : (double?)null, -1))
                                {
                                    if (exitPrompt)
                                    {
                                        // Outside prompt mode the symbol is not recorded, so the
                                        // guard above does not block repeat calls in that mode.
                                        _timeDecayExitingPositions.Add(symbol);
                                    }

                                    // Example: a short entered at 40 with last 38 gives (40 - 38)
                                    // / 40 * 100 = 5%.
                                    percentGainLoss = openSymbolPosition.ShortPosition ? (decimal)((openSymbolPosition.EntryPrice - (double)lastPrice.Value) / openSymbolPosition.EntryPrice * 100) : (decimal)(((double)lastPrice.Value - openSymbolPosition.EntryPrice) / openSymbolPosition.EntryPrice * 100);

                                    DateTime judgedEntryTime = openSymbolPosition.EntryTime;
                                    MarketDataClient.Instance.GetHaltsResumes(symbol, true, haltResumes =>
                                    {
                                        // Prompt mode always prompts. Otherwise the halt/resume
                                        // check decides whether the exit is triggered directly.
                                        // A late answer acts only on the trade judged here: not on a
                                        // later entry in the symbol or a session started since.
                                        if (_moneyMachineSymbolPositions.Find(e => e != null && e.Open && e.Symbol == symbol) == openSymbolPosition && openSymbolPosition.EntryTime == judgedEntryTime)
                                            ExitPrompt(symbol, openSymbolPosition.ShortPosition, openSymbolPosition.Shares, lastPrice.Value, percentGainLoss, openSymbolPosition.EntryPrice, openSymbolPosition.EntryTime, BrokeragePlusV2.OutageExitKind.TimeDecay, exitPrompt || MarketDataClient.CheckHaltResume(symbol, openSymbolPosition.ShortPosition, (double)openSymbolPosition.Shares, haltResumes), haltResumes);
                                        // The symbol is released whether or not ExitPrompt ran, so
                                        // a later call can try again.
                                        _timeDecayExitingPositions.Remove(symbol);
                                    });
                                }
                            }
                        }
                    }
                    else if (!openSymbolPosition.EntryPriceUpdated && HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, !openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market))
                    {
                        // When the entry price was never updated and an opposite-side market order
                        // is open, that order is cancelled and the position is marked closed
                        // instead of exiting.
                        CancelOpenOrder(openSymbolPosition.Symbol, !openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares));
                        openSymbolPosition.Open = false;
                    }
                }
            }

            // Null unless the exit request above was made.
            return percentGainLoss;
        }

    }
}
