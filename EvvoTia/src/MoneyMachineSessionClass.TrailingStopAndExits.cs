/*
 * Runs exit checks for one symbol's open position in a money-machine session, each time looking up
 * the position and its last price from the top-list service. ProcessTrailingStop tracks the
 * running high or low, computes an activation price and a trailing-stop percent and stop price,
 * and exits on a stop cross or on a pullback after the symbol drops in rank. ProcessTradeWaveExit,
 * ProcessRaceExit and ProcessTestedExit decide exits from TradeWave data, race ranking and a
 * tested-exit rule. All four share _exitingPositions, which marks exits in flight so that repeated
 * calls do not send duplicate orders. ClearStaleExitingPositions expires those marks after 5
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.TradeWaveClient.Models;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
	public partial class MoneyMachineSessionClass : TopListRequest.Listener
	{
		#region SendOrderToBroker Heartbeat

		/// <summary>
		/// Positions in the Thirds lane return at once, and this method leaves them untouched.
		/// </summary>
		private void ProcessTrailingStop( string symbol )
		{
			// Used as the 100 in percent maths: stop = high * (100 - pct) / 100, so a high of
			// 10.00 with pct 2 gives 9.80.
			const int additionalCents = 100;
			var openSymbolPosition = _moneyMachineSymbolPositions.Find( msp => msp.Open && msp.Symbol.Equals( symbol ) );

			if (openSymbolPosition != null && EvvoTia.BrokeragePlusV2.TimoPullback.Lane.Thirds == openSymbolPosition.TimoLane)
				return;
			if (openSymbolPosition != null)
			{
				var topListRowDataSymbolIndex = GetTopListRowDataSymbolIndex( symbol );
				var lastPrice = GetTopListServiceSymbolLastPrice( symbol );

				// A missing or non-positive price changes no position state on this heartbeat.
				if ( lastPrice == null || 0 >= lastPrice )
				{
					TimoPriceMissing(symbol);
					return;
				}

				// Track running high or low for the move
				if ( openSymbolPosition.ShortPosition )
				{
					// A null extreme is seeded with the current price, and after that only the
					// minimum is kept.
					if ( openSymbolPosition.CurrentLow != null )
						openSymbolPosition.CurrentLow = Math.Min( (double)openSymbolPosition.CurrentLow, (double)lastPrice );
					else
						openSymbolPosition.CurrentLow = lastPrice;

					if ( openSymbolPosition.PreviousLow != null )
						openSymbolPosition.PreviousLow = Math.Min( (double)openSymbolPosition.PreviousLow, (double)lastPrice );
					else
						openSymbolPosition.PreviousLow = lastPrice;
				}
				else
				{
					// The long side mirrors this and keeps the maximum price seen.
					if ( openSymbolPosition.CurrentHigh != null )
						openSymbolPosition.CurrentHigh = Math.Max( (double)openSymbolPosition.CurrentHigh, (double)lastPrice );
					else
						openSymbolPosition.CurrentHigh = lastPrice;

					if ( openSymbolPosition.PreviousHigh != null )
						openSymbolPosition.PreviousHigh = Math.Max( (double)openSymbolPosition.PreviousHigh, (double)lastPrice );
					else
						openSymbolPosition.PreviousHigh = lastPrice;
				}

				openSymbolPosition.Rank = topListRowDataSymbolIndex + 1;

				// Set by the stop or pullback tests below, and it can be cleared by the later
				// gates before any exit is sent.
				bool updateStop = false;
				// Compare this heartbeat's position against the last: if price increased do nothing, if it decreased then sell the position.
				if (openSymbolPosition.UseTrailingStop && !TimoStopOnly(openSymbolPosition.Symbol) && decimal.Zero != openSymbolPosition.TrailingStopPriceIncreaseActivationPercent && decimal.Zero != openSymbolPosition.TrailingStopInitialPercent)
				{
					// Computed once from the entry price. For example, entry 10.00 with 5%
					// activation gives 10.50 for a long and 9.50 for a short.
					if (null == openSymbolPosition.TrailingStopActivationAmount)
					{
						if (openSymbolPosition.ShortPosition)
						{
							openSymbolPosition.TrailingStopActivationAmount =
								openSymbolPosition.EntryPrice * (double)((100 - openSymbolPosition.TrailingStopPriceIncreaseActivationPercent) / 100);
						}
						else
						{
							openSymbolPosition.TrailingStopActivationAmount =
								openSymbolPosition.EntryPrice * (double)((100 + openSymbolPosition.TrailingStopPriceIncreaseActivationPercent) / 100);
						}
					}

					// && binds tighter than ||, so each side needs both a favourable move since
					// the last stored LastPrice and the activation price reached.
					if (openSymbolPosition.ShortPosition && lastPrice < openSymbolPosition.LastPrice && lastPrice <= openSymbolPosition.TrailingStopActivationAmount ||
						!openSymbolPosition.ShortPosition && lastPrice > openSymbolPosition.LastPrice && lastPrice >= openSymbolPosition.TrailingStopActivationAmount)
					{
						// Nothing in this method resets the flag, so once set it stays set.
						openSymbolPosition.TrailingStopActivated = true;

						if (!openSymbolPosition.TrailingStopAmountUpdated)
						{
							openSymbolPosition.TrailingStopPercent = openSymbolPosition.TrailingStopInitialPercent;
							if (decimal.Zero != openSymbolPosition.TrailingStopPriceIncreaseAdjustPercent && decimal.Zero != openSymbolPosition.TrailingStopTightenPercent)
							{
								// Counts whole adjust steps past activation, measured as a percent
								// of entry. For example, entry 10, activation 10.50, last 11.10
								// and adjust 0.5 give 6% / 0.5 = 12 steps. The percent is rebuilt
								// from the initial value each time, so it does not compound.
								decimal priceChangePercentCount = Math.Floor(
									(decimal) ((openSymbolPosition.ShortPosition ? openSymbolPosition.TrailingStopActivationAmount - (double) lastPrice : (double) lastPrice - openSymbolPosition.TrailingStopActivationAmount) / openSymbolPosition.EntryPrice * 100) / openSymbolPosition.TrailingStopPriceIncreaseAdjustPercent);

								// Continuing the example, an initial 5 with tighten 0.25 gives 5 -
								// 12 * 0.25 = 2, which the minimum percent then floors.
								if (0 < priceChangePercentCount)
									openSymbolPosition.TrailingStopPercent = openSymbolPosition.TrailingStopPercent - (priceChangePercentCount * openSymbolPosition.TrailingStopTightenPercent);

								if (0 != openSymbolPosition.TrailingStopMinimumPercent)
									openSymbolPosition.TrailingStopPercent = Math.Max((decimal)openSymbolPosition.TrailingStopPercent, openSymbolPosition.TrailingStopMinimumPercent);
							}
						}
					}
				}

				// Runs once per manual amount, guarded by the Recalculated flag. For a long, a
				// high of 12 and an amount of 11.40 give 5%.
				if (openSymbolPosition.TrailingStopActivated && openSymbolPosition.TrailingStopAmountUpdated && !openSymbolPosition.TrailingStopPercentRecalculated)
				{
					// Manually entered amount so calculate percent
					openSymbolPosition.TrailingStopPercent = openSymbolPosition.ShortPosition ? (decimal)((Math.Abs((double)openSymbolPosition.TrailingStopAmount - (double)openSymbolPosition.CurrentLow) / openSymbolPosition.CurrentLow) * 100)
						: (decimal)((Math.Abs((double)openSymbolPosition.CurrentHigh - (double)openSymbolPosition.TrailingStopAmount) / openSymbolPosition.CurrentHigh) * 100);
					openSymbolPosition.TrailingStopPercentRecalculated = true;
					_journal.Write(_account, string.Format("{0} Trailing Stop Percent manually set to {1}", symbol, openSymbolPosition.TrailingStopPercent));
				}

				double? trailingStopAmount = openSymbolPosition.TrailingStopAmount;
				openSymbolPosition.TrailingStopAmount = null;

				if (openSymbolPosition.TrailingStopActivated && null != openSymbolPosition.TrailingStopPercent)
				{
					if (openSymbolPosition.ShortPosition)
						openSymbolPosition.TrailingStopAmount = openSymbolPosition.CurrentLow * (double)((additionalCents + openSymbolPosition.TrailingStopPercent) / additionalCents);
					else
						openSymbolPosition.TrailingStopAmount = openSymbolPosition.CurrentHigh * (double)((additionalCents - openSymbolPosition.TrailingStopPercent) / additionalCents);

					// Runner positions have their stop passed through Clamp against
					// TimoRunnerFloor, with the side given.
					if (openSymbolPosition.TimoRunner && null != openSymbolPosition.TimoRunnerFloor)
					{
						if (null != openSymbolPosition.TrailingStopAmount)
							openSymbolPosition.TrailingStopAmount = EvvoTia.BrokeragePlusV2.TimoRunner.Clamp((double) openSymbolPosition.TrailingStopAmount, (double) openSymbolPosition.TimoRunnerFloor, openSymbolPosition.ShortPosition);
					}

					// Journals only when the stop price actually moved.
					if (openSymbolPosition.TrailingStopAmount != trailingStopAmount)
						_journal.Write(_account, string.Format("{0} Trailing Stop set to {1}", symbol, openSymbolPosition.TrailingStopAmount));

					if (openSymbolPosition.ShortPosition && lastPrice >= openSymbolPosition.TrailingStopAmount ||
						!openSymbolPosition.ShortPosition && lastPrice <= openSymbolPosition.TrailingStopAmount)
					{
						updateStop = true;
					}
					else if (topListRowDataSymbolIndex >= openSymbolPosition.TrailingStopSymbolPositions || -1 == topListRowDataSymbolIndex)
					{
						if (openSymbolPosition.ShortPosition && lastPrice >= openSymbolPosition.LastPrice * (double)((100 + openSymbolPosition.TrailingStopPullbackPercent) / 100) ||
							!openSymbolPosition.ShortPosition && lastPrice <= openSymbolPosition.LastPrice * (double)((100 - openSymbolPosition.TrailingStopPullbackPercent) / 100))
						{
							updateStop = true;
						}
					}
				}

				// Either of these checks can cancel a triggered exit: an opportunity-cost position
				// that is not trail-confirmed, or one that CalrarelBankHalf handles.
				if (updateStop && openSymbolPosition.TimoOpportunityCost && !CalrarelTrailConfirmed(openSymbolPosition))
					updateStop = false;

				if (updateStop && CalrarelBankHalf(openSymbolPosition, lastPrice))
					updateStop = false;

				// An exit needs a filled entry, no open market order for these shares, no exit
				// already marked, a symbol not halted, and ExitMayGo's consent.
				if (updateStop && openSymbolPosition.EntryPriceUpdated && !HasOpenOrder(openSymbolPosition.Symbol, SessionUserAccountId, SessionBrokerInternalCode, openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market) && !_exitingPositions.Any(x => x.Symbol.Equals(openSymbolPosition.Symbol)) && !_haltedSymbols.Contains(openSymbolPosition.Symbol) && ExitMayGo(openSymbolPosition, OutageExitKind.TrailingStop, lastPrice.GetValueOrDefault(), openSymbolPosition.TrailingStopAmount, -1))
				{
					// The mark is added before the halt lookup, so later heartbeats skip this
					// symbol until the mark is cleared, and GetHaltResumeCompleted takes the halt
					// answer.
					_exitingPositions.Add(new ExitingSymbolPosition { Symbol = openSymbolPosition.Symbol, Time = DateTime.Now, TradeWave = false });
					MarketDataClient.Instance.GetHaltsResumes( openSymbolPosition.Symbol, true, haltsResumes => { GetHaltResumeCompleted( haltsResumes ); } );
				}
				else
				{
					openSymbolPosition.LastPrice = (double)lastPrice;

					// The stop fired before the entry filled and an opening-side market order is
					// still open, so the order is cancelled and the position is closed without an
					// exit order.
					if (updateStop && !openSymbolPosition.EntryPriceUpdated && HasOpenOrder(openSymbolPosition.Symbol, SessionUserAccountId, SessionBrokerInternalCode, !openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market))
					{ // API ONLY
						// __________ Cancel the buy order as the stop was triggered.
						CancelOpenOrder( openSymbolPosition.Symbol, !openSymbolPosition.ShortPosition, Math.Abs( openSymbolPosition.Shares ) );
						openSymbolPosition.Open = false; // Remove position so that it is a duplicate buy.   This is done so when a manual sell is done later this symbol can be immediately bought normally without interference.
					}

				}
			}
		}

		/// <summary>
		/// Clear the stale exiting positions.   The exiting positions is used to stop orders from being sent multiple times.  It is cleared after 5 seconds.
		/// </summary>
		private void ClearStaleExitingPositions(bool tradeWave)
		{
			// Removes only marks of the given kind. TestedExit marks carry TradeWave false, so a
			// call with false also expires them after 5 seconds.
			_exitingPositions.RemoveAll( x => null != x && x.TradeWave == tradeWave && (DateTime.Now - x.Time).TotalSeconds >= 5 );
		}

		/// <summary>
		/// Handles the TradeWave exit for an open position with no exit already marked; the
		/// decision arrives later, from a task continuation.
		/// </summary>
		private void ProcessTradeWaveExit(string symbol)
		{
			var openSymbolPosition = _moneyMachineSymbolPositions.Find(msp => msp.Open && msp.Symbol.Equals(symbol));
			if (openSymbolPosition != null && _exitingPositions.Find(ex => ex.Symbol.Equals(symbol)) == null)
			{
				// Marked before the asynchronous request, so repeat calls return until the mark
				// expires.
				_exitingPositions.Add(new ExitingSymbolPosition { Symbol = openSymbolPosition.Symbol, Time = DateTime.Now, TradeWave = true });
				var topListRowDataSymbolIndex = GetTopListRowDataSymbolIndex(symbol);
				var lastPrice = GetTopListServiceSymbolLastPrice(symbol);

				// On a missing price the exit mark stays in place until ClearStaleExitingPositions
				// removes it.
				if (null == lastPrice)
				{
					TimoPriceMissing(symbol);
					return;
				}

				// Track running high or low for the move
				if (openSymbolPosition.ShortPosition)
				{
					openSymbolPosition.CurrentLow = Math.Min((double) openSymbolPosition.CurrentLow, (double) lastPrice);
					openSymbolPosition.PreviousLow = Math.Min((double) openSymbolPosition.PreviousLow, (double) lastPrice);
				}
				else
				{
					openSymbolPosition.CurrentHigh = Math.Max((double) openSymbolPosition.CurrentHigh, (double) lastPrice);
					openSymbolPosition.PreviousHigh = Math.Max((double) openSymbolPosition.PreviousHigh, (double) lastPrice);
				}

				openSymbolPosition.Rank = topListRowDataSymbolIndex + 1;

				// Asks for the direction that matches the position's side. The continuation runs
				// after the task ends, with the lastPrice captured here.
				GetTradeWaveData(openSymbolPosition.Symbol, openSymbolPosition.ShortPosition ? TradeWaveDirection.Down : TradeWaveDirection.Up, null)
				.ContinueWith(
					x =>
					{
						// LastPrice is set only after the TradeWave data task completes; the
						// answer then goes through the trend exit rule, which checks halts.
						openSymbolPosition.LastPrice = (double)lastPrice;
						// The TradeWave result goes to OnTradeWaveResponse, together with a scope
						// holding the symbol, this session and the position.
						new eu { csy = new TradeWaveExitScope { symbol = symbol, cso = this, openSymbolPosition = openSymbolPosition }, lastPrice = lastPrice }.OnTradeWaveResponse(x);
					}
				);
			}
		}

		/// <summary>
		/// Exits a position whose symbol has fallen out of the top EntrySymbolPositions of the
		/// attached race form.
		/// </summary>
		private void ProcessRaceExit(string symbol)
		{
			var openSymbolPosition = _moneyMachineSymbolPositions.Find(msp => msp.Open && msp.Symbol.Equals(symbol));

			if (openSymbolPosition != null)
			{
				if (CheckForAttachedRaceForm())
				{
					List<RowData> sortedRaceData = _realTimeStockRaceForm.GetSortedRaceData();

					if (0 < sortedRaceData.Count)
					{
						// Gives -1 when the symbol is missing from the race data, which counts as
						// out of the race below.
						int raceIndex = sortedRaceData.FindIndex(x => x.CustomText == openSymbolPosition.Symbol);
						var lastPrice = GetTopListServiceSymbolLastPrice(symbol);
						openSymbolPosition.Rank = raceIndex + 1;

						// Determines if the race can run
						bool raceRunning = false; ;
						// For example, with EntrySymbolPositions 5, indexes 5 and above, as well
						// as -1, end the race for this position.
						raceRunning = raceIndex >= _moneyMachineSettings.EntrySymbolPositions || -1 == raceIndex;

						// Race running and position not pending
						if (raceRunning && openSymbolPosition.EntryPriceUpdated && !HasOpenOrder(openSymbolPosition.Symbol, SessionUserAccountId, SessionBrokerInternalCode, openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market) && !_exitingPositions.Any(x => x.Symbol.Equals(openSymbolPosition.Symbol)) && !_haltedSymbols.Contains(symbol))
						{
							// Race no longer running as not in race data limited by user setting EntrySymbolPositions

							if (ExitMayGo(openSymbolPosition, OutageExitKind.RaceRanking, lastPrice.GetValueOrDefault(), null, -1))
							{
                                // Marked before the halt lookup, the same as in the trailing stop,
                                // so the same exit is not sent twice.
                                _exitingPositions.Add(new ExitingSymbolPosition { Symbol = openSymbolPosition.Symbol, Time = DateTime.Now, TradeWave = false });
                                MarketDataClient.Instance.GetHaltsResumes(openSymbolPosition.Symbol, true,
                                    haltsResumes => { GetHaltResumeCompleted(haltsResumes); });
                                return;
                            }
						}

						// An unfilled entry order is cancelled and the position is closed, and
						// ExitMayGo is not consulted.
						if (raceRunning && !openSymbolPosition.EntryPriceUpdated && HasOpenOrder(openSymbolPosition.Symbol, SessionUserAccountId, SessionBrokerInternalCode, !openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares), TradeType.Market))
						{ // API ONLY
							// _____ Race running and order not filled so cancel order as not having been filled.
							CancelOpenOrder( openSymbolPosition.Symbol, !openSymbolPosition.ShortPosition, Math.Abs( openSymbolPosition.Shares ) );
							openSymbolPosition.Open = false; // Remove position so that it is a duplicate buy.   This is done so when a manual sell is done later this symbol can be immediately bought normally without interference.
							return;
						}
					}
				}
				else
				{
					// Without an attached race form no ranking is possible, so the call only
					// journals this.
					_journal.Write(_account, "Race form no longer Attached.");
				}
			}
		}
		#endregion

		/// <summary>
		/// Tested exit: the position is exited when the tested-exit rule gives a reason, unless the symbol turns out to be
		/// halted or the market is no longer open. Serialized through _exitingPositions.
		/// </summary>
		private void ProcessTestedExit(MoneyMachineSymbolPositionClass position)
		{
			if (null == position)
				return;
			string symbol = position.Symbol;

			// The tested-exit guard times this symbol's entries out on its own ~30s clock (TimoGuardQuietSeconds), so an
			// old exit that never filled does not block later decisions for that symbol
			_exitingPositions.RemoveAll(x => null != x && x.Symbol == symbol && x.TestedExit && (DateTime.Now - x.Time).TotalSeconds >= TimoGuardQuietSeconds);
			// A mark of any kind for this symbol, or an open market order for these shares, counts
			// as an exit in flight and is passed to the rule.
			bool exitInFlight = _exitingPositions.Any(x => null != x && x.Symbol == symbol);
			if (!exitInFlight && HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, position.ShortPosition, Math.Abs(position.Shares), TradeType.Market))
				exitInFlight = true;
			var lastPrice = GetTopListServiceSymbolLastPrice(symbol);
			DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
			// Why receives the market state, the halt state, whether an exit is in flight, the
			// minutes held, the negated post-market minutes and the price. A null reason means the
			// position stays open.
			string reason = EvvoTia.MoneyMachineTestedExit.Why(position, GuiEnvironment.IsMarketOpenNow(), _haltedSymbols.Contains(symbol), exitInFlight, EvvoTia.MoneyMachineTestedExit.HeldMinutes(position, now), -GuiEnvironment.MinutesPostMarket(), lastPrice);
			if (null == reason)
				return;

			_exitingPositions.Add(new ExitingSymbolPosition { Symbol = symbol, Time = DateTime.Now, TradeWave = false, TestedExit = true });
			MarketDataClient.Instance.GetHaltsResumes(symbol, true, halts =>
			{
				try
				{
					// Only the first halt record is checked. A halt adds the symbol to
					// _haltedSymbols and journals it once, and no order is sent.
					var halt = halts != null ? halts.FirstOrDefault() : null;
					if (null != halt && "Halted".Equals(halt.Type))
					{
						if (!_haltedSymbols.Contains(symbol))
						{
							_journal.Write(_account, halt.Symbol + " " + halt.Type);
							_haltedSymbols.Add(symbol);
						}
						return;
					}
					// The position may have been closed, or the market may have shut, while the
					// halt lookup was pending.
					if (!position.Open || !GuiEnvironment.IsMarketOpenNow())
						return;
					_journal.Write(_account, string.Format("{0} {1} position exited as tested ({2}) with {3} share(s).", symbol, !position.ShortPosition ? "Long" : "Short", reason, position.Shares));
					PlaceOrder(symbol, position.ShortPosition, Math.Abs(position.Shares));
					// Falls back to the entry price when no last price was available.
					position.ExitPrice = lastPrice ?? position.EntryPrice;
					position.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
					position.Open = false;
					// MinutesBetweenDates returns minutes, so the result is scaled to seconds for
					// the running total.
					_totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(position.EntryTime, position.ExitTime) * 60.0;
				}
				catch (Exception ex)
				{
					TILogger.Error(ex.Message, ex, nameof(MoneyMachineSessionClass) + "." + nameof(ProcessTestedExit), _account.Broker.Name(), _moneyMachineSettings);
				}
				finally
				{
					// Clears this symbol's tested-exit mark on every path, including errors and
					// halts, so the next call can evaluate again.
					_exitingPositions.RemoveAll(x => null != x && x.Symbol == symbol && x.TestedExit);
				}
			});
		}
	}
}
