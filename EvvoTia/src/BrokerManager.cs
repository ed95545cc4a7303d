/*
 * Turns a trading strategy's settings and an alert row into order parameters and a go/no-go
 * decision. Each price helper first takes an explicit value from the row, then falls back to
 * values derived from the strategy, rounding the result down to the minimum increment.
 * GetReferencePrice ties them together: for manually initiated rows it reuses the entry stop or
 * limit price, otherwise the alert price, and share sizing, stop, trailing stop and target all
 * build on it. ShouldTakeTrade runs ordered gate checks, records the instrument in the strategy's
 * in-progress and sent-towards-max collections, and reports the outcome as a TradeDecision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// Holds only static helpers, so the parameterless constructor creates an object with no state.
    /// </summary>
    public class BrokerManager
    {
        public BrokerManager()
        {
        }

        /// <summary>
        /// Returns a share count: an explicit row value wins, otherwise the strategy's sizing mode
        /// decides, and 0 means no size could be derived.
        /// </summary>
        public static decimal GetShares(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            // -1 is the absent sentinel, so any stored TotalShares above -1, including 0, is
            // returned as is and strategy sizing is skipped.
            var totalShares = (decimal)rowData.GetAsDouble("TotalShares", -1);
            if (totalShares > -1)
            {
                return totalShares;
            }

            // Computed before the sizing branch, so it runs even for FixedShares, which does not
            // use it.
            var referencePrice = GetReferencePrice(rowData, strategy, minIncrement);
            if (strategy.PositionSizing == TradePositionSizing.FixedShares)
            {
                // The int cast drops any fraction, so a size value of 100.7 gives 100 shares.
                return (decimal)(int)strategy.PositionSizeValue;
            }
            else if (strategy.PositionSizing == TradePositionSizing.FixedDollars && referencePrice > 0)
            {
                // Dollar amount divided by reference price, e.g. 10000 / 25 = 400 shares;
                // Math.Round on a decimal rounds midpoints to even, so 400.5 gives 400, and a
                // result outside the int range throws OverflowException on the cast.
                return (Decimal)(int)Math.Round(strategy.PositionSizeValue / referencePrice);
            }
            else if (strategy.PositionSizing == TradePositionSizing.BasedOnStopLoss && referencePrice > 0)
            {
                var stopPrice = GetStopPrice(rowData, strategy, minIncrement);
                if (stopPrice != null)
                {
                    // The size value is the money risked, divided by the per-share distance to the
                    // stop: risk 500, reference 50, stop 49 gives 500 / 1 = 500 shares.
                    return (Decimal)(int)Math.Round(strategy.PositionSizeValue / Math.Abs(referencePrice - (decimal)stopPrice));
                }
            }

            // Reached when the reference price is 0, the stop price is null, or the sizing mode is
            // none of the three handled.
            return 0;
        }
        /// <summary>
        /// Priority: row StopLossPrice, then a fixed strategy stop price, then an offset, percent
        /// or filter value applied around the reference price; null when nothing applies.
        /// </summary>
        public static decimal? GetStopPrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            var stopPrice = rowData.GetAsDouble("StopLossPrice", -1);
            if (stopPrice > -1)
            {
                return RoundToNearest((decimal)stopPrice, minIncrement);
            }
            // A fixed stop price is used only when it is positive and the type is Price; with
            // Price type and no fixed price the offset branch below is used instead.
            if (strategy.StopLossPrice > 0 && strategy.StopLossType == TradeStopLossType.Price)
            {
                return RoundToNearest((decimal)strategy.StopLossPrice, minIncrement);
            }
            var referencePrice = GetReferencePrice(rowData, strategy, minIncrement);
            // A zero reference price means no usable price, so no stop can be placed relative to
            // it.
            if (referencePrice == 0)
            {
                return null;
            }
            if (strategy.StopLossType == TradeStopLossType.Price)
            {
                // Long stops go below the reference and short stops above: offset 0.5 around
                // reference 20 gives 19.50 long or 20.50 short.
                if (strategy.Long)
                {
                    return RoundToNearest(referencePrice - strategy.StopLossOffset, minIncrement);
                }
                else
                {
                    return RoundToNearest(referencePrice + strategy.StopLossOffset, minIncrement);
                }
            }
            else if (strategy.StopLossType == TradeStopLossType.Percent)
            {
                if (strategy.Long)
                {
                    // Percent offset of the reference: 2 percent of 50 gives 50 - 1 = 49 for a
                    // long.
                    return RoundToNearest(referencePrice - (strategy.StopLossOffset / 100 * referencePrice), minIncrement);
                }
                else
                {
                    return RoundToNearest(referencePrice + (strategy.StopLossOffset / 100 * referencePrice), minIncrement);
                }
            }
            else if (strategy.StopLossType == TradeStopLossType.Filter)
            {
                // The filter's current value is read from the row column named "c_" plus the
                // filter name, defaulting to 0; it counts as a percentage only if
                // Robot.FORMULA_FILTERS lists that code with units "%".
                var filterValue = rowData.GetAsDouble("c_" + strategy.StopLossFilter, 0);
                var isPercentFilter = Robot.FORMULA_FILTERS.Where(x => x.InternalCode == strategy.StopLossFilter && x.Units == "%").Any();
                // A filter value of zero or below matches neither branch and the method returns
                // null.
                if (filterValue > 0.0 && isPercentFilter == false)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(referencePrice - (decimal)filterValue, minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(referencePrice + (decimal)filterValue, minIncrement);
                    }
                }
                else if (filterValue > 0.0 && isPercentFilter == true)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(referencePrice - ((decimal)filterValue / 100 * referencePrice), minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(referencePrice + ((decimal)filterValue / 100 * referencePrice), minIncrement);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Apart from the row override, results are amounts derived from the offset rather than
        /// levels placed around the reference price; the reference price only gates on zero and
        /// scales the percent cases, and long and short are treated alike. Percent 2 on reference
        /// 50 gives 1.00.
        /// </summary>
        public static decimal? GetTrailingStopPrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            var trailingStopPrice = rowData.GetAsDouble("TrailingStopPrice", -1);
            if (trailingStopPrice > -1)
            {
                return RoundToNearest((decimal)trailingStopPrice, minIncrement);
            }
            var referencePrice = GetReferencePrice(rowData, strategy, minIncrement);
            if (referencePrice == 0)
            {
                return null;
            }
            if (strategy.TrailingStopType == TradeStopLossType.Price)
            {
                // Price type returns the configured offset itself, rounded.
                return RoundToNearest(strategy.TrailingStopOffset, minIncrement);
            }
            else if (strategy.TrailingStopType == TradeStopLossType.Percent)
            {
                return RoundToNearest(strategy.TrailingStopOffset / 100 * referencePrice, minIncrement);
            }
            else if (strategy.TrailingStopType == TradeStopLossType.Filter)
            {
                // Same filter lookup as the stop price: row column "c_" plus name, percent when
                // FORMULA_FILTERS gives units "%"; non-positive values fall through to null.
                var filterValue = rowData.GetAsDouble("c_" + strategy.TrailingStopFilter, 0);
                var isPercentFilter = Robot.FORMULA_FILTERS.Where(x => x.InternalCode == strategy.TrailingStopFilter && x.Units == "%").Any();
                if (filterValue > 0.0 && isPercentFilter == false)
                {
                    return RoundToNearest((decimal)filterValue, minIncrement);
                }
                else if (filterValue > 0.0 && isPercentFilter == true)
                {
                    return RoundToNearest(((decimal)filterValue / 100 * referencePrice), minIncrement);
                }
            }
            return null;
        }

        /// <summary>
        /// Floors to a multiple of roundTo rather than rounding to the closest: 10.237 with 0.01
        /// gives 10.23, and -1.005 gives -1.01 because Floor moves toward negative infinity.
        /// </summary>
        public static decimal RoundToNearest(decimal number, double roundTo)
        {
            // A zero increment returns the number unrounded, which is how ValidateOrderMaximums
            // gets raw values by passing 0.
            if (roundTo == 0)
            {
                return number;
            }
            return Math.Floor(number / (decimal)roundTo) * (decimal)roundTo;
        }

        /// <summary>
        /// Uses the alert price directly rather than GetReferencePrice, because GetReferencePrice
        /// calls this method.
        /// </summary>
        public static decimal? GetEntryStopPrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            var entryStopPrice = rowData.GetAsDouble("EntryStopPrice", -1);
            if (entryStopPrice > -1)
            {
                return RoundToNearest((decimal)entryStopPrice, minIncrement);
            }
            // The alert price only gates here; a zero price yields null before any filter lookup.
            var price = (decimal)CommonAlertFields.GetPrice(rowData, 0);
            if (price == 0)
            {
                return null;
            }
            if (strategy.EntryStopOrderFilter == null)
            {
                return null;
            }

            // The row key comes from the strategy's mapping of the filter name, or the raw name
            // when the strategy is null.
            var filterKey = GetRowDataKey(strategy.EntryStopOrderFilter, strategy);
            var filter = rowData.GetAsDouble(filterKey, double.MinValue);
            // double.MinValue marks an absent value, so any stored value, including 0 or a
            // negative, is taken as the entry stop price itself, not as an offset.
            if (filter > double.MinValue)
            {
                Decimal? filterPrice = (decimal?)filter;
                if (filterPrice != null)
                {
                    return RoundToNearest((decimal)filterPrice, minIncrement);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns null unless time in force is "GTD"; then a row value of 0 also gives null, a
        /// positive row value is used, and an absent (-1) or other negative value falls back to the
        /// strategy's LimitGoodForSeconds.
        /// </summary>
        public static int? GetGoodForSeconds(RowData rowData, TradingStrategy strategy)
        {
            // The int cast truncates, so 30.9 seconds becomes 30.
            var goodFor = (int)rowData.GetAsDouble("GoodForSeconds", -1);
            if (goodFor == 0 || strategy.TimeInForce != "GTD")
            {
                return null;
            }
            if (goodFor > 0)
            {
                return goodFor;
            }
            else
            {
                return strategy.LimitGoodForSeconds;
            }
        }

        /// <summary>
        /// Works from the alert price, not GetReferencePrice, because GetReferencePrice calls this
        /// method.
        /// </summary>
        public static decimal? GetLimitPrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            var entryLimitPrice = rowData.GetAsDouble("EntryLimitPrice", -1);
            if (entryLimitPrice > -1)
            {
                return RoundToNearest((decimal)entryLimitPrice, minIncrement);
            }
            var price = (decimal)CommonAlertFields.GetPrice(rowData, 0);
            if (price == 0)
            {
                return null;
            }
            if (strategy.TradeEntryLimitReference == TradeEntryLimitReference.Offset && price > 0)
            {
                // LimitOffsetType 0 applies an absolute offset and any other value a percentage;
                // long limits sit below the price and short above, e.g. a short with 1 percent on
                // price 20 gives 20.20.
                if (strategy.LimitOffsetType == 0)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(price - strategy.LimitOrderOffset, minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(price + strategy.LimitOrderOffset, minIncrement);
                    }
                }
                else
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(price - (strategy.LimitOrderOffset / 100 * price), minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(price + (strategy.LimitOrderOffset / 100 * price), minIncrement);
                    }
                }
            }
            else if (strategy.TradeEntryLimitReference == TradeEntryLimitReference.Filter)
            {
                // Filter lookup as elsewhere: column "c_" plus the limit filter name, percent when
                // FORMULA_FILTERS gives units "%"; non-positive values return null.
                var filterValue = rowData.GetAsDouble("c_" + strategy.LimitOrderFilter, 0);
                var isPercentFilter = Robot.FORMULA_FILTERS.Where(x => x.InternalCode == strategy.LimitOrderFilter && x.Units == "%").Any();
                if (filterValue > 0.0 && isPercentFilter == false)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(price - (decimal)filterValue, minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(price + (decimal)filterValue, minIncrement);
                    }
                }
                else if (filterValue > 0.0 && isPercentFilter == true)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(price - ((decimal)filterValue / 100 * price), minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(price + ((decimal)filterValue / 100 * price), minIncrement);
                    }
                }
            }

            // Also reached when the limit reference is neither Offset nor Filter.
            return null;
        }

        /// <summary>
        /// Maps a filter name to its row column via the strategy; with no strategy the name is used
        /// unchanged.
        /// </summary>
        private static string GetRowDataKey(string filter, TradingStrategy strategy)
        {
            if (strategy == null)
            {
                return filter;
            }
            return strategy.GetRowDataKey(filter);
        }

        /// <summary>
        /// Mirrors GetStopPrice with directions reversed: long targets sit above the reference and
        /// short targets below, e.g. 5 percent on reference 40 gives 42 long or 38 short.
        /// </summary>
        public static decimal? GetTargetPrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            var targetPrice = rowData.GetAsDouble("ProfitTargetPrice", -1);
            if (targetPrice > -1)
            {
                return RoundToNearest((decimal)targetPrice, minIncrement);
            }
            // A fixed target price is used only when positive with type Price; otherwise the Price
            // type falls through to the offset branch.
            if (strategy.TargetPrice > 0 && strategy.TargetType == TradeStopLossType.Price)
            {
                return RoundToNearest((decimal)strategy.TargetPrice, minIncrement);
            }
            var referencePrice = GetReferencePrice(rowData, strategy, minIncrement);
            if (referencePrice == 0)
            {
                return null;
            }
            if (strategy.TargetType == TradeStopLossType.Price)
            {
                if (strategy.Long)
                {
                    return RoundToNearest(referencePrice + strategy.TargetOffset, minIncrement);
                }
                else
                {
                    return RoundToNearest(referencePrice - strategy.TargetOffset, minIncrement);
                }
            }
            else if (strategy.TargetType == TradeStopLossType.Percent)
            {
                if (strategy.Long)
                {
                    return RoundToNearest(referencePrice + (strategy.TargetOffset / 100 * referencePrice), minIncrement);
                }
                else
                {
                    return RoundToNearest(referencePrice - (strategy.TargetOffset / 100 * referencePrice), minIncrement);
                }
            }
            else if (strategy.TargetType == TradeStopLossType.Filter)
            {
                // Non-positive filter values return null; "%" units in FORMULA_FILTERS select the
                // percentage form.
                var filterValue = rowData.GetAsDouble("c_" + strategy.TargetFilter, 0);
                var isPercentFilter = Robot.FORMULA_FILTERS.Where(x => x.InternalCode == strategy.TargetFilter && x.Units == "%").Any();
                if (filterValue > 0.0 && isPercentFilter == false)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(referencePrice + (decimal)filterValue, minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(referencePrice - (decimal)filterValue, minIncrement);
                    }
                }
                else if (filterValue > 0.0 && isPercentFilter == true)
                {
                    if (strategy.Long)
                    {
                        return RoundToNearest(referencePrice + ((decimal)filterValue / 100 * referencePrice), minIncrement);
                    }
                    else
                    {
                        return RoundToNearest(referencePrice - ((decimal)filterValue / 100 * referencePrice), minIncrement);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Callers treat a zero result as no price and return null or 0 themselves.
        /// </summary>
        private static decimal GetReferencePrice(RowData rowData, TradingStrategy strategy, double minIncrement)
        {
            // Don't calculate based on stop or limit price when the automated robot.  
            // It will not have them until after the order is actually sent
            if (rowData.GetAsString("MANUALLY_INITIATED", "0") == "1" && !strategy.UseLastAsReference)
            {
                // Use entry stop order
                var entryStopPrice = GetEntryStopPrice(rowData, strategy, minIncrement);
                // Both stored values must be non-null and positive; otherwise the next source is
                // tried.
                if (entryStopPrice != null && entryStopPrice > 0)
                {
                    return (decimal)entryStopPrice;
                }

                // Try entry limit price before using default price
                var entryLimitPrice = GetLimitPrice(rowData, strategy, minIncrement);
                if (entryLimitPrice != null && entryLimitPrice > 0)
                {
                    return (decimal)entryLimitPrice;
                }
            }
            // Also used for automated rows and whenever the strategy chooses the last price as
            // reference.
            return (decimal)CommonAlertFields.GetPrice(rowData, 0);
        }

        /// <summary>
        /// A row TimeStopTimeT value wins; otherwise the strategy's time stop type decides, and
        /// null means no time stop.
        /// </summary>
        public static DateTime? GetTimeStopDate(RowData rowdata, TradingStrategy strategy)
        {
            if (rowdata != null)
            {
                var timeT = rowdata.GetAsDouble("TimeStopTimeT", -1);
                if (timeT > -1)
                {
                    return ServerFormats.FromTimeT((long)timeT);
                }
            }

            if (strategy == null)
            {
                return null;
            }

            if (strategy.TimeStopType == TradeTimeStopType.TimeOfDay)
            {
                // Get time of day
                var minutesFromOpen = strategy.TimeStopMinutesAfterOpen;
                // Minutes are added to today's local market open; a large value can run past the
                // close and is capped below.
                var timeStopDate = GuiEnvironment.GetMarketOpenLocalTime().AddMinutes(minutesFromOpen);

                if (strategy.TimeStopDays > 0)
                {
                    // For multi-day stops with minutes of 389 or 0, the date becomes the market
                    // open moved by TimeStopDays business days, dropping the minute offset.
                    if (strategy.TimeStopMinutesAfterOpen == 389 || strategy.TimeStopMinutesAfterOpen == 0)
                    {
                        timeStopDate = GuiEnvironment.AddBusinessDays(GuiEnvironment.GetMarketOpenLocalTime(), strategy.TimeStopDays);
                    }
                }

                // Any result later than that day's close is moved to the close minus the minimum
                // margin.
                var marketClose = GuiEnvironment.GetMarketCloseLocalTime(timeStopDate);
                if (timeStopDate > marketClose)
                {
                    timeStopDate = marketClose.AddMinutes(-TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP);
                }

                return timeStopDate;
            }
            else if (strategy.TimeStopType == TradeTimeStopType.AtCloseDays)
            {
                // Today's close moved forward by business days, then reset to that day's close
                // minus the margin, so the stop fires just before the bell.
                var futureTime = GuiEnvironment.AddBusinessDays(GuiEnvironment.GetMarketCloseLocalTime(), strategy.TimeStopDays);
                futureTime = GuiEnvironment.GetMarketCloseLocalTime(futureTime).AddMinutes(-TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP);
                // If the target day is a holiday, the stop moves on by one business day.
                if (HolidayManager.Instance().IsMarketClosed(futureTime))
                {
                    futureTime = GuiEnvironment.AddBusinessDays(futureTime, 1);
                    futureTime = GuiEnvironment.GetMarketCloseLocalTime(futureTime).AddMinutes(-TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP);
                }
                return futureTime;
            }
            else if (strategy.TimeStopType == TradeTimeStopType.AtOpenDays)
            {
                // The holiday check steps forward one business day once; no close margin is
                // applied to open-based stops.
                var futureTime = GuiEnvironment.AddBusinessDays(GuiEnvironment.GetMarketOpenLocalTime(), strategy.TimeStopDays);
                if (HolidayManager.Instance().IsMarketClosed(futureTime))
                {
                    futureTime = GuiEnvironment.AddBusinessDays(futureTime, 1);
                }
                return futureTime;
            }
            else if (strategy.TimeStopType == TradeTimeStopType.TimeAfterSignal)
            {
                // Duration in minutes after now, capped at today's close minus the margin, so the
                // stop never lands on a later day.
                var futureTime = ServerFormats.Now.AddMinutes(strategy.TimeStopDuration);
                var marketClose = GuiEnvironment.GetMarketCloseLocalTime(ServerFormats.Now);

                if (futureTime > marketClose)
                {
                    futureTime = marketClose.AddMinutes(-TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP);
                }

                return futureTime;
            }

            return null;
        }

        /// <summary>
        /// Runs gate checks in order and returns at the first failure; ignoreDisabled skips the
        /// enabled check and stops the instrument being recorded in either strategy collection.
        /// </summary>
        public static TradeDecision ShouldTakeTrade(RowData rowData, TradingStrategy strategy, List<Position> positions, bool ignoreDisabled = false)
        {
            var result = new TradeDecision();

            var symbol = CommonAlertFields.GetSymbol(rowData, "");
            // ReasonCode is not set on this path, so it keeps its default, the first member
            // InProgress.
            if (symbol == "")
            {
                result.TakeTrade = false;
                result.Reason = "No symbol in signal.";
                return result;
            }
            // CFD is used only when both the strategy and the robot enable it; the security type
            // is part of the instrument key.
            var securityType = "STK";
            if (strategy.CfdEnabled && Robot.CfdsEnabled)
            {
                securityType = "CFD";
            }
            var instrument = new Instrument(symbol, securityType);
            // Blocks a second signal for an instrument already being sent, which prevents
            // duplicate orders from rapid repeated alerts.
            if (strategy.OrdersBeingSent.Contains(instrument))
            {
                result.TakeTrade = false;
                result.ReasonCode = TradeDecision.TradeReason.InProgress;
                result.Reason = "Symbol has order in progress";

                return result;
            }

            if (!ignoreDisabled)
            {
                // Added before the remaining checks, so the instrument stays in the set even when
                // a later check rejects the trade; this method never removes it.
                strategy.OrdersBeingSent.Add(instrument);
            }

            // Matches on symbol only, not security type; the first match is used.
            var positionsByInstrument = from x in positions where x.Symbol == symbol select x;

            Position position = null;
            if (positionsByInstrument.Count() > 0)
                position = positionsByInstrument.First();

            var reason = "";

            // Manually initiated rows get only the order maximum and open position checks,
            // skipping the enabled flag, time window, throttles and one-chance rule, and are not
            // added to OrdersSentTowardsMax.
            if (rowData.Data.ContainsKey("MANUALLY_INITIATED"))
            {
                if (!ValidateOrderMaximums(rowData, strategy, out reason))
                {
                    result.TakeTrade = false;
                    result.ReasonCode = TradeDecision.TradeReason.OrderMax;
                    result.Reason = reason;
                    return result;
                }

                // Only the presence of the DUPLICATE_ALLOWED key matters; its value is never read.
                if (!rowData.Data.ContainsKey("DUPLICATE_ALLOWED") && position != null && position.Shares != 0 && !strategy.AllowDuplicateOrders)
                {
                    result.TakeTrade = false;
                    result.ReasonCode = TradeDecision.TradeReason.OpenPosition;
                    result.Reason = "Position or open order in " + symbol;
                    return result;
                }

                result.TakeTrade = true;
                return result;
            }

            if (!strategy.TradingEnabled && !ignoreDisabled)
            {
                result.TakeTrade = false;
                result.Reason = "Strategy is currently disabled.";
                result.ReasonCode = TradeDecision.TradeReason.NotEnabled;
                return result;
            }

            // Both time checks use the alert's own time when the row has one, otherwise the
            // current Eastern time.
            if (TooEarlyForStrategy(strategy, CommonAlertFields.GetTime(rowData)))
            {
                result.TakeTrade = false;
                var date = ServerFormats.Now;
                // The message shows StartTime on today's date, while the check itself uses
                // StartTimeMinutesFromOpen.
                var adjustedDate = new DateTime(date.Year, date.Month, date.Day, strategy.StartTime.Hour, strategy.StartTime.Minute, strategy.StartTime.Second);
                result.Reason = "Too early in day for strategy.  Start time: " + adjustedDate.ToLongTimeString();
                result.ReasonCode = TradeDecision.TradeReason.TooEarly;
                return result;
            }

            if (TooLateForStrategy(strategy, CommonAlertFields.GetTime(rowData)))
            {
                result.TakeTrade = false;
                var date = ServerFormats.Now;
                var adjustedDate = new DateTime(date.Year, date.Month, date.Day, strategy.EndTime.Hour, strategy.EndTime.Minute, strategy.EndTime.Second);
                result.ReasonCode = TradeDecision.TradeReason.TooLate;
                result.Reason = "Too late in day for strategy.  End time: " + adjustedDate.ToLongTimeString();
                return result;
            }

            if (!ValidateOrderMaximums(rowData, strategy, out reason))
            {
                result.TakeTrade = false;
                result.ReasonCode = TradeDecision.TradeReason.OrderMax;
                result.Reason = reason;
                return result;
            }

            if (strategy.UseOrderThrottle && strategy.UseSentOrderThrottling)
            {
                // A MaxDailyOrders of 0 blocks every trade; this variant counts sent orders, the
                // next counts filled entries.
                if (strategy.MaxDailyOrders == 0 || strategy.SentOrdersTowardsMax >= strategy.MaxDailyOrders)
                {
                    result.TakeTrade = false;
                    result.ReasonCode = TradeDecision.TradeReason.MaxTrades;
                    result.Reason = "Reached max daily sent orders for strategy.  Max: " + strategy.MaxDailyOrders;
                    return result;
                }
            }

            if (strategy.UseOrderThrottle && !strategy.UseSentOrderThrottling)
            {
                if (strategy.MaxDailyOrders == 0 || strategy.FilledEntryOrders >= strategy.MaxDailyOrders)
                {
                    result.TakeTrade = false;
                    result.ReasonCode = TradeDecision.TradeReason.MaxTrades;
                    result.Reason = "Reached max daily filled orders for strategy.  Max: " + strategy.MaxDailyOrders;
                    return result;
                }
            }

            // With one chance per symbol, any earlier sent order for this instrument today rejects
            // the signal.
            if (strategy.SentOrders.ContainsKey(instrument) && strategy.OneDailyChancePerSymbol)
            {
                result.TakeTrade = false;
                result.ReasonCode = TradeDecision.TradeReason.AlreadyTradedToday;
                result.Reason = "Already sent a trade today in " + symbol;
                return result;
            }

            if (position != null && position.Shares != 0 && !strategy.AllowDuplicateOrders)
            {
                result.TakeTrade = false;
                result.ReasonCode = TradeDecision.TradeReason.OpenPosition;
                result.Reason = "Position or open order in " + symbol;
                return result;
            }

            if (!ignoreDisabled)
            {
                // Recorded only once every check has passed.
                strategy.OrdersSentTowardsMax.Add(instrument);
            }

            result.TakeTrade = true;
            return result;
        }

        /// <summary>
        /// Passes increment 0 so prices stay unrounded; the notional checked is reference price
        /// times shares, e.g. 50 * 200 = 10000.
        /// </summary>
        private static bool ValidateOrderMaximums(RowData rowData, TradingStrategy strategy, out string reason)
        {
            var referencePrice = BrokerManager.GetReferencePrice(rowData, strategy, 0);
            var shares = GetShares(rowData, strategy, 0);
            return Robot.ValidateOrderMaximums(referencePrice * shares, shares, out reason);
        }

        private static bool TooEarlyForStrategy(TradingStrategy strategy, DateTime? referenceDate)
        {
            // Defaults to the current Eastern time; an alert time, when present, is converted into
            // the market time zone instead.
            var currentTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneConverter.TZConvert.GetTimeZoneInfo("Eastern Standard Time"));
            if (referenceDate != null)
            {
                currentTime = GuiEnvironment.ConvertTimeCheckingKindProperty((DateTime)referenceDate, ServerFormats.CurrentTimeZone, GuiEnvironment.GetMarketTimeZone());
            }

            // Market open on that date plus the start offset: if the open is 09:30 and the offset
            // 15 minutes, an alert at 09:40 is too early.
            var tradeTime = GuiEnvironment.GetMarketOpenInMarketTimeZone(currentTime).AddMinutes(strategy.StartTimeMinutesFromOpen);
            return currentTime < tradeTime;
        }

        private static bool TooLateForStrategy(TradingStrategy strategy, DateTime? referenceDate)
        {
            var currentTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneConverter.TZConvert.GetTimeZoneInfo("Eastern Standard Time"));
            if (referenceDate != null)
            {
                currentTime = GuiEnvironment.ConvertTimeCheckingKindProperty((DateTime)referenceDate, ServerFormats.CurrentTimeZone, GuiEnvironment.GetMarketTimeZone());
            }

            // Close minus the end offset: with a 16:00 close and 10 minutes, anything after 15:50
            // is too late.
            var tradeTime = GuiEnvironment.GetMarketCloseInMarketTimeZone(currentTime).AddMinutes(-strategy.EndTimeMinutesFromClose);
            // If the computed time falls on another date, its time of day is moved onto the
            // current date so the comparison stays within one day.
            if (tradeTime.Date != currentTime.Date)
            {
                tradeTime = currentTime.Date.Add(tradeTime.TimeOfDay);
            }
            return currentTime > tradeTime;
        }
    }

    /// <summary>
    /// Outcome of ShouldTakeTrade; Reason defaults to "N/A" and ReasonCode to InProgress, the first
    /// enum member, until a check sets them.
    /// </summary>
    public class TradeDecision
    {
        public TradeDecision()
        {

        }
        /// <summary>
        /// Leaves ReasonCode at its default InProgress.
        /// </summary>
        public TradeDecision(bool takeTrade, string reason)
        {
            TakeTrade = takeTrade;
            _reason = reason;
        }

        public enum TradeReason
        {
            InProgress,
            AlreadyTradedToday,
            NotConnected,
            TooLate,
            TooEarly,
            MaxTrades,
            OpenPosition,
            NotEnabled,
            OrderMax
        }
        public TradeReason ReasonCode { get; set; }

        public bool TakeTrade { get; set; }
        private string _reason = "N/A";
        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
    }
}
