/*
 * Holds per-callback state for a trading session and runs the exit logic when a TradeWave response
 * or a halt/resume lookup comes back. A TradeWave result moves the open position's stop and
 * redraws it on the chart. If an exit is called for and no pending order or recorded halt blocks
 * it, the code requests halt/resume records. That callback then records a halt, defers the exit,
 * or sends the closing market order and updates the session's exit statistics. Race Ranking and
 * Time Decay exits use the same halt check; Time Decay can instead show a prompt whose exit, stay
 * and tighten-stop choices each remove the symbol from the time-decay exiting set.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using DalneVia.Clients.MarketData;
using CyleNia.TIProData.TradeWaveClient.Models;
using CyleNia.TIProGUI;
using Newtonsoft.Json;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Ports;
using EvvoTia.BrokeragePlusV2;
#endregion
namespace EvvoTia{
    public partial class MoneyMachineSessionClass: TopListRequest.Listener
	{
		private sealed partial class eu
		{
			/// <summary>
			/// Continuation for a TradeWave request: on success with the position still open it
			/// updates the stop and decides whether to exit; on fault it only journals the base
			/// exception message. A cancelled task also has IsCompleted set without IsFaulted, so
			/// it enters the first branch, where reading Result throws and the catch below logs it.
			/// </summary>
			internal void OnTradeWaveResponse(Task<TradeWaveResponseModel> task)
			{
				if (task.IsCompleted && !task.IsFaulted)
				{
					try
					{
						// Closed positions are skipped entirely, so for them nothing is removed
						// from the exiting list either.
						if (csy.openSymbolPosition.Open)
						{
							TradeWaveResponseModel tradeWaveResponse = task.Result;
							// Shorts pass the response's FastValue and longs its SlowValue into
							// NextStop, together with the current stop and the chart-updated flag.
							csy.openSymbolPosition.TradeWaveStopPrice = TradeWaveStop.NextStop(csy.openSymbolPosition.TradeWaveStopPrice, csy.openSymbolPosition.TradeWaveStopPriceUpdated, csy.openSymbolPosition.ShortPosition ? tradeWaveResponse.FastValue : tradeWaveResponse.SlowValue, csy.openSymbolPosition.ShortPosition);
							csy.cso.UpdateChartPositionTradeWaveStopPrice(csy.openSymbolPosition, csy.openSymbolPosition.TradeWaveStopPrice, false);
							// There are two exit triggers. With no chart-set stop, CanExit
							// decides. Once the stop was moved on the chart, only price crossing
							// it counts: a long with stop 9.50 exits at last 9.40, a short with
							// stop 12.00 exits at 12.05. A null lastPrice makes both lifted
							// comparisons false.
							if ((!csy.openSymbolPosition.TradeWaveStopPriceUpdated && tradeWaveResponse.CanExit) || (csy.openSymbolPosition.TradeWaveStopPriceUpdated && ((csy.openSymbolPosition.ShortPosition && lastPrice >= csy.openSymbolPosition.TradeWaveStopPrice) || (!csy.openSymbolPosition.ShortPosition && lastPrice <= csy.openSymbolPosition.TradeWaveStopPrice))))
							{
								// The journal line names the cause: the chart stop when one was
								// set, otherwise ExitReason when it is non-empty.
								csy.cso._journal.Write(csy.cso._account, $"Exiting {tradeWaveResponse.Symbol} from {GlobalDataSettings.TradeWaveLabel} data" + (csy.openSymbolPosition.TradeWaveStopPriceUpdated ? " - through the stop set on the chart." : ((!string.IsNullOrEmpty(tradeWaveResponse.ExitReason)) ? (" - " + tradeWaveResponse.ExitReason + ".") : ".")));
								// An exit is attempted only if all of these hold: the entry price
								// is recorded, no same-side market order for the full share count
								// is pending, the symbol is not in the halted set, and ExitMayGo
								// accepts it. A null lastPrice reaches ExitMayGo as 0.0.
								if (csy.openSymbolPosition.EntryPriceUpdated && !csy.cso.HasOpenOrder(tradeWaveResponse.Symbol, csy.cso.SessionUserAccountId, csy.cso.SessionBrokerInternalCode, csy.openSymbolPosition.ShortPosition, Math.Abs(csy.openSymbolPosition.Shares), TradeType.Market) && !csy.cso._haltedSymbols.Contains(tradeWaveResponse.Symbol) && csy.cso.ExitMayGo(csy.openSymbolPosition, OutageExitKind.TradeWave, lastPrice ?? 0.0, null, -1))
								{
									// The halt/resume lookup runs before any order; its callback
									// chooses between recording a halt, deferring, and closing.
									MarketDataClient.Instance.GetHaltsResumes(tradeWaveResponse.Symbol, true, delegate(IEnumerable<HaltResume> halts)
									{
										// An empty result is only journalled; the position stays
										// open and stays in the exiting list.
										if (halts.Count() > 0)
										{
											try
											{
												// Only the first record's Type is examined, and a
												// halted symbol is added and journalled once, so
												// repeated responses do not repeat the journal line.
												if (halts.First().Type == "Halted")
												{
													if (!csy.cso._haltedSymbols.Contains(tradeWaveResponse.Symbol))
													{
														csy.cso._journal.Write(csy.cso._account, halts.First().Symbol + " " + halts.First().Type);
														csy.cso._haltedSymbols.Add(tradeWaveResponse.Symbol);
													}
												}
												else if (!csy.cso.CanSendExitNow())
												{
													// When CanSendExitNow refuses, the exit is noted as
													// waiting for the open and the position remains
													// open.
													csy.cso.NoteExitWaitsForOpen(csy.openSymbolPosition, GlobalDataSettings.TradeWaveLabel);
												}
												else
												{
													csy.cso._journal.Write(csy.cso._account, $"{tradeWaveResponse.Symbol} {((!csy.openSymbolPosition.ShortPosition) ? "Long" : "Short")} market position exited with {csy.openSymbolPosition.Shares} share(s).");
													// Any exit prompt still shown for the symbol is
													// closed before the closing order goes out.
													csy.cso._host.CloseExitPrompts(csy.symbol);
													// The order uses the position's own ShortPosition
													// flag and the absolute share count, so a position
													// of -200 shares sends 200.
													csy.cso.PlaceOrder(tradeWaveResponse.Symbol, csy.openSymbolPosition.ShortPosition, Math.Abs(csy.openSymbolPosition.Shares));
													// Pending TradeWave entries for the same symbol are
													// dropped as well.
													csy.cso._enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => x != null && x.Symbol == tradeWaveResponse.Symbol);
													csy.openSymbolPosition.ExitPrice = lastPrice;
													csy.openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
													csy.cso._tradeWaveExitsCount++;
													// Minutes are scaled to seconds: a 12.5-minute hold
													// adds 750 seconds to the total.
													csy.cso._totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(csy.openSymbolPosition.EntryTime, csy.openSymbolPosition.ExitTime) * 60.0;
													// A trade counts as a success only on a favourable
													// move, such as a short entered at 10.00 and exited
													// at 9.50. With a null ExitPrice neither comparison
													// holds and no counter changes.
													if (csy.openSymbolPosition.ShortPosition && csy.openSymbolPosition.EntryPrice > (double?)csy.openSymbolPosition.ExitPrice)
													{
														csy.cso._shortTradesSuccessCount++;
													}
													else if (!csy.openSymbolPosition.ShortPosition && csy.openSymbolPosition.EntryPrice < (double?)csy.openSymbolPosition.ExitPrice)
													{
														csy.cso._longTradesSuccessCount++;
													}
													// Open is cleared last, and later TradeWave
													// responses for this position are then skipped at
													// the Open check.
													csy.openSymbolPosition.Open = false;
												}
												// Whether the symbol was halted, deferred or closed,
												// it leaves the exiting list once halt data arrived.
												csy.cso._exitingPositions.RemoveAll((ExitingSymbolPosition x) => x != null && x.Symbol == csy.symbol);
											}
											catch (Exception ex)
											{
												// Failures inside the halt callback are logged under
												// the same context name as the outer handler.
												TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessTradeWaveExit", csy.cso._account.Broker.Name(), csy.cso._moneyMachineSettings);
												if (GuiEnvironment.DevelopmentMode)
												{
													csy.cso._journal.Write(csy.cso._account, ex.ToString());
												}
											}
										}
										else
										{
											csy.cso._journal.Write(csy.cso._account, "Get halts/resumes not found in data array");
										}
									});
								}
								else if (csy.openSymbolPosition.EntryPriceUpdated || !csy.cso.HasOpenOrder(tradeWaveResponse.Symbol, csy.cso.SessionUserAccountId, csy.cso.SessionBrokerInternalCode, !csy.openSymbolPosition.ShortPosition, Math.Abs(csy.openSymbolPosition.Shares), TradeType.Market))
								{
								}
								else
								{
									// Reached when the entry price is not yet recorded and a
									// market order on the !ShortPosition side for the full share
									// count is still pending. That order is cancelled and the
									// position is closed without any exit order. In the other
									// blocked cases nothing is done and the symbol stays in the
									// exiting list.
									csy.cso.CancelOpenOrder(csy.openSymbolPosition.Symbol, !csy.openSymbolPosition.ShortPosition, Math.Abs(csy.openSymbolPosition.Shares));
									csy.openSymbolPosition.Open = false;
									csy.cso._exitingPositions.RemoveAll((ExitingSymbolPosition x) => x != null && x.Symbol == csy.symbol);
								}
							}
							else
							{
								// No exit trigger fired, so the symbol is released from the
								// exiting list.
								csy.cso._exitingPositions.RemoveAll((ExitingSymbolPosition x) => x != null && x.Symbol == csy.symbol);
							}
						}
					}
					catch (Exception ex)
					{
						TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessTradeWaveExit", csy.cso._account.Broker.Name(), csy.cso._moneyMachineSettings);
						if (GuiEnvironment.DevelopmentMode)
						{
							csy.cso._journal.Write(csy.cso._account, ex.ToString());
						}
					}
				}
				else if (task.IsFaulted)
				{
					// GetBaseException unwraps the task's AggregateException to its innermost
					// cause before journalling.
					csy.cso._journal.Write(csy.cso._account, "Get" + GlobalDataSettings.TradeWaveLabel + ": Error: " + task.Exception?.GetBaseException()?.Message);
				}
			}
		}

		/// <summary>
		/// Holds the response and the eu instance it reads from. OnHaltsResumes runs the same halt,
		/// deferral and close steps as the inline callback in OnTradeWaveResponse, reaching
		/// position, price and session through exitContext.
		/// </summary>
		private sealed class TradeWaveHaltsContext
		{
			public TradeWaveResponseModel tradeWaveResponse;

			public eu exitContext;

			/// <summary>
			/// Predicate slot for searching entering TradeWave positions; MatchesTradeWaveSymbol
			/// has the matching signature.
			/// </summary>
			public Predicate<TradeWaveSymbolPosition> enteringPositionMatch;

			internal void OnHaltsResumes(IEnumerable<HaltResume> halts)
			{
				// An empty halt list only writes a journal note and leaves the exiting list
				// untouched.
				if (halts.Count() > 0)
				{
					try
					{
						// Only the first record decides, and a halted symbol is recorded once.
						if (halts.First().Type == "Halted")
						{
							if (!exitContext.csy.cso._haltedSymbols.Contains(tradeWaveResponse.Symbol))
							{
								exitContext.csy.cso._journal.Write(exitContext.csy.cso._account, halts.First().Symbol + " " + halts.First().Type);
								exitContext.csy.cso._haltedSymbols.Add(tradeWaveResponse.Symbol);
							}
						}
						else if (!exitContext.csy.cso.CanSendExitNow())
						{
							// When sending is not allowed now, the exit is queued for the open and
							// Open stays true.
							exitContext.csy.cso.NoteExitWaitsForOpen(exitContext.csy.openSymbolPosition, GlobalDataSettings.TradeWaveLabel);
						}
						else
						{
							exitContext.csy.cso._journal.Write(exitContext.csy.cso._account, $"{tradeWaveResponse.Symbol} {((!exitContext.csy.openSymbolPosition.ShortPosition) ? "Long" : "Short")} market position exited with {exitContext.csy.openSymbolPosition.Shares} share(s).");
							exitContext.csy.cso._host.CloseExitPrompts(exitContext.csy.symbol);
							// The closing order uses the side flag and the absolute share count;
							// ExitPrice is then taken from exitContext's lastPrice.
							exitContext.csy.cso.PlaceOrder(tradeWaveResponse.Symbol, exitContext.csy.openSymbolPosition.ShortPosition, Math.Abs(exitContext.csy.openSymbolPosition.Shares));
							exitContext.csy.cso._enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => x != null && x.Symbol == tradeWaveResponse.Symbol);
							exitContext.csy.openSymbolPosition.ExitPrice = exitContext.lastPrice;
							exitContext.csy.openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
							exitContext.csy.cso._tradeWaveExitsCount++;
							exitContext.csy.cso._totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(exitContext.csy.openSymbolPosition.EntryTime, exitContext.csy.openSymbolPosition.ExitTime) * 60.0;
							// Success needs a favourable move, e.g. a long entered at 20.00 and
							// exited at 21.00; a null lastPrice leaves both counters unchanged.
							if (exitContext.csy.openSymbolPosition.ShortPosition && exitContext.csy.openSymbolPosition.EntryPrice > (double?)exitContext.csy.openSymbolPosition.ExitPrice)
							{
								exitContext.csy.cso._shortTradesSuccessCount++;
							}
							else if (!exitContext.csy.openSymbolPosition.ShortPosition && exitContext.csy.openSymbolPosition.EntryPrice < (double?)exitContext.csy.openSymbolPosition.ExitPrice)
							{
								exitContext.csy.cso._longTradesSuccessCount++;
							}
							exitContext.csy.openSymbolPosition.Open = false;
						}
						// The symbol leaves the exiting list in all three outcomes: halted,
						// deferred or closed.
						exitContext.csy.cso._exitingPositions.RemoveAll((ExitingSymbolPosition x) => x != null && x.Symbol == exitContext.csy.symbol);
					}
					catch (Exception ex)
					{
						TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessTradeWaveExit", exitContext.csy.cso._account.Broker.Name(), exitContext.csy.cso._moneyMachineSettings);
						if (GuiEnvironment.DevelopmentMode)
						{
							exitContext.csy.cso._journal.Write(exitContext.csy.cso._account, ex.ToString());
						}
					}
				}
				else
				{
					exitContext.csy.cso._journal.Write(exitContext.csy.cso._account, "Get halts/resumes not found in data array");
				}
			}

			/// <summary>
			/// Null entries never match, and Symbol is compared with ordinal string equality.
			/// </summary>
			internal bool MatchesTradeWaveSymbol(TradeWaveSymbolPosition x)
			{
				return x != null && x.Symbol == tradeWaveResponse.Symbol;
			}
		}

		/// <summary>
		/// Per-symbol state for Race Ranking exits: the symbol, its session, the position found
		/// open for it, and predicates used to search session lists by symbol.
		/// </summary>
		private sealed class SymbolExitContext
		{
			public string symbol;

			public MoneyMachineSessionClass session;

			public MoneyMachineSymbolPositionClass openSymbolPosition;

			public Predicate<ExitingSymbolPosition> exitingPositionMatch;

			internal bool IsOpenPositionForSymbol(MoneyMachineSymbolPositionClass x)
			{
				// Only open positions match, so a closed position with the same symbol is ignored.
				return x != null && x.Symbol == symbol && x.Open;
			}

			internal bool IsRowForSymbol(RowData x)
			{
				// Compares against the symbol that CommonAlertFields extracts from the row.
				return CommonAlertFields.GetSymbol(x, "") == symbol;
			}

			internal bool IsExitingPositionForSymbol(ExitingSymbolPosition x)
			{
				return x != null && x.Symbol == symbol;
			}

			/// <summary>
			/// Same test as IsExitingPositionForSymbol: null entries are skipped and Symbol must
			/// equal the context's symbol.
			/// </summary>
			internal bool MatchesExitingPosition(ExitingSymbolPosition x)
			{
				return x != null && x.Symbol == symbol;
			}
		}

		/// <summary>
		/// State for the Race Ranking halt callback: the price captured for the exit plus the
		/// per-symbol context.
		/// </summary>
		private sealed class RaceExitContext
		{
			public double? lastPrice;

			public SymbolExitContext symbolContext;

			internal void OnHaltsResumes(IEnumerable<HaltResume> halts)
			{
				if (halts.Count() > 0)
				{
					try
					{
						if (halts.First().Type == "Halted")
						{
							if (!symbolContext.session._haltedSymbols.Contains(symbolContext.symbol))
							{
								symbolContext.session._journal.Write(symbolContext.session._account, halts.First().Symbol + " " + halts.First().Type);
								symbolContext.session._haltedSymbols.Add(symbolContext.symbol);
							}
						}
						else if (symbolContext.openSymbolPosition.Open)
						{
							// Only a still-open position is closed; the journal line and prompt
							// closing happen even when the market is shut.
							symbolContext.session._journal.Write(symbolContext.session._account, $"{symbolContext.symbol} {((!symbolContext.openSymbolPosition.ShortPosition) ? "Long" : "Short")} market position exited on Race Ranking with {symbolContext.openSymbolPosition.Shares} share(s).");
							symbolContext.session._host.CloseExitPrompts(symbolContext.symbol);
							// Outside market hours no order is sent, yet the position is still
							// marked closed with this exit price and time.
							if (GuiEnvironment.IsMarketOpenNow())
							{
								symbolContext.session.PlaceOrder(symbolContext.symbol, symbolContext.openSymbolPosition.ShortPosition, Math.Abs(symbolContext.openSymbolPosition.Shares));
							}
							symbolContext.openSymbolPosition.ExitPrice = lastPrice;
							symbolContext.openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
							// Unlike the TradeWave path, only trade duration is accumulated here;
							// no exit or success counters change.
							symbolContext.session._totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(symbolContext.openSymbolPosition.EntryTime, symbolContext.openSymbolPosition.ExitTime) * 60.0;
							symbolContext.openSymbolPosition.Open = false;
						}
						// The symbol leaves the exiting list whether it was halted, just closed or
						// already closed.
						symbolContext.session._exitingPositions.RemoveAll((ExitingSymbolPosition x) => x != null && x.Symbol == symbolContext.symbol);
					}
					catch (Exception ex)
					{
						TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessRaceExit", symbolContext.session._account.Broker.Name(), symbolContext.session._moneyMachineSettings);
						if (GuiEnvironment.DevelopmentMode)
						{
							symbolContext.session._journal.Write(symbolContext.session._account, ex.ToString());
						}
					}
				}
				else
				{
					symbolContext.session._journal.Write(symbolContext.session._account, "Get halts/resumes not found in data array");
				}
			}
		}

		/// <summary>
		/// Time Decay decision state for one symbol: whether to prompt, the gain/loss shown in the
		/// prompt, and prompt actions created once and then reused.
		/// </summary>
		private sealed class TimeDecayContext
		{
			public string symbol;

			public MoneyMachineSessionClass session;

			public MoneyMachineSymbolPositionClass openSymbolPosition;

			public bool exitPrompt;

			public decimal? percentGainLoss;

			public Action stayInPositionAction;

			public Action tightenStopAction;

			internal bool IsOpenPositionForSymbol(MoneyMachineSymbolPositionClass x)
			{
				return x != null && x.Symbol == symbol && x.Open;
			}

			/// <summary>
			/// Choosing to stay stamps the response time on an open position; the symbol is removed
			/// from the time-decay exiting set in every case.
			/// </summary>
			internal void StayInPosition()
			{
				if (openSymbolPosition != null && openSymbolPosition.Open)
				{
					openSymbolPosition.TimeDecayExitStayInPositionRespondedTime = GuiEnvironment.GetNowInMarketTimeZone();
				}
				session._timeDecayExitingPositions.Remove(symbol);
			}

			internal void TightenStop()
			{
				// The journal line is written before any check, so it appears even when the stop
				// does not change.
				session._journal.Write(session._account, symbol + " tightening Stop by 50% on Time Decay.");
				Position position = session.GetPosition(symbol, session.SessionUserAccountId, session.SessionBrokerInternalCode);
				if (openSymbolPosition != null && openSymbolPosition.Open)
				{
					// The stop moves only when a forced stop exists and the broker position is
					// found; otherwise only the time-decay entry is removed.
					if (openSymbolPosition.ForcedStopPrice.HasValue && position != null)
					{
						if (openSymbolPosition.ShortPosition)
						{
							// A short's stop sits above price and half the gap is removed: last
							// 10.00 with stop 12.00 gives 10.00 + (12.00 - 10.00) / 2 = 11.00.
							openSymbolPosition.ForcedStopPrice = (double)(position.Last + ((decimal)openSymbolPosition.ForcedStopPrice.Value - position.Last) / 2m);
						}
						else
						{
							// A long's stop sits below price: last 10.00 with stop 8.00 gives
							// 10.00 - (10.00 - 8.00) / 2 = 9.00.
							openSymbolPosition.ForcedStopPrice = (double)(position.Last - (position.Last - (decimal)openSymbolPosition.ForcedStopPrice.Value) / 2m);
						}
						// This flag is passed into later exit prompts as ForcedStopPriceUpdated.
						openSymbolPosition.ForcedStopPriceUpdated = true;
						openSymbolPosition.TimeDecayExitStayInPositionRespondedTime = GuiEnvironment.GetNowInMarketTimeZone();
					}
				}
				session._timeDecayExitingPositions.Remove(symbol);
			}
		}

		/// <summary>
		/// State for the Time Decay halt callback: the exit price, the minutes held shown in the
		/// prompt, and the shared TimeDecayContext.
		/// </summary>
		private sealed class TimeDecayHaltsContext
		{
			public double? lastPrice;

			public double totalMinutesInPosition;

			public TimeDecayContext decayContext;

			public Action exitAction;

			internal void OnHaltsResumes(IEnumerable<HaltResume> halts)
			{
				if (halts.Count() > 0)
				{
					try
					{
						if (halts.First().Type == "Halted")
						{
							if (!decayContext.session._haltedSymbols.Contains(decayContext.symbol))
							{
								decayContext.session._journal.Write(decayContext.session._account, halts.First().Symbol + " " + halts.First().Type);
								decayContext.session._haltedSymbols.Add(decayContext.symbol);
							}
						}
						else
						{
							// ExitPosition is bound to this instance, so a prompt's exit choice
							// uses this context's lastPrice.
							Action exitPrompt = ExitPosition;
							// The stay handler is built on first use and stored on decayContext,
							// so later prompts for the same context reuse one delegate; its body
							// matches TimeDecayContext.StayInPosition.
							Action stayInPosition = decayContext.stayInPositionAction ?? (decayContext.stayInPositionAction = delegate
							{
								if (decayContext.openSymbolPosition != null && decayContext.openSymbolPosition.Open)
								{
									decayContext.openSymbolPosition.TimeDecayExitStayInPositionRespondedTime = GuiEnvironment.GetNowInMarketTimeZone();
								}
								decayContext.session._timeDecayExitingPositions.Remove(decayContext.symbol);
							});
							// The tighten handler is cached the same way and points at
							// decayContext.TightenStop.
							Action tightenStop = decayContext.tightenStopAction ?? (decayContext.tightenStopAction = decayContext.TightenStop);
							// A positive timeout means the user is asked; zero or a negative value
							// exits at once without a prompt.
							if (decayContext.session._moneyMachineSettings.TimeDecayExitPromptTimeoutSeconds > 0)
							{
								// With a timeout set but the prompt flag off, nothing is shown and
								// no exit happens in this callback.
								if (decayContext.exitPrompt)
								{
									// The broker position supplies unrealized profit; when none is
									// found the prompt shows zero.
									Position position = decayContext.session.GetPosition(decayContext.symbol, decayContext.session.SessionUserAccountId, decayContext.session.SessionBrokerInternalCode);
									// PercentGainLoss reads .Value, so a null percentGainLoss
									// throws into the catch and no prompt is shown.
									// MinutesInPosition truncates, e.g. 12.9 minutes shows as 12.
									decayContext.session._host.ShowExitPrompt(new ExitPromptRequest
									{
										Symbol = decayContext.symbol,
										IsLong = !decayContext.openSymbolPosition.ShortPosition,
										Shares = decayContext.openSymbolPosition.Shares,
										MinutesInPosition = (int)totalMinutesInPosition,
										PercentGainLoss = decayContext.percentGainLoss.Value,
										UnrealizedProfit = position?.UnrealizedProfit ?? decimal.Zero,
										SecondsToRespond = decayContext.session._moneyMachineSettings.TimeDecayExitPromptTimeoutSeconds,
										ExitPosition = exitPrompt,
										StayInPosition = stayInPosition,
										TightenStop = tightenStop,
										ForcedStopPriceUpdated = decayContext.openSymbolPosition.ForcedStopPriceUpdated
									});
								}
							}
							else
							{
								exitPrompt();
							}
						}
					}
					catch (Exception ex)
					{
						TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessTimeDecayExit", decayContext.session._account.Broker.Name(), decayContext.session._moneyMachineSettings);
						if (GuiEnvironment.DevelopmentMode)
						{
							decayContext.session._journal.Write(decayContext.session._account, ex.ToString());
						}
					}
				}
				else
				{
					decayContext.session._journal.Write(decayContext.session._account, "Get halts/resumes not found in data array");
				}
			}

			/// <summary>
			/// Closes an open position on Time Decay. It runs directly when no prompt is used, or
			/// as the prompt's exit choice.
			/// </summary>
			internal void ExitPosition()
			{
				if (decayContext.openSymbolPosition != null && decayContext.openSymbolPosition.Open)
				{
					decayContext.session._journal.Write(decayContext.session._account, $"{decayContext.symbol} {((!decayContext.openSymbolPosition.ShortPosition) ? "Long" : "Short")} market position exited on Time Decay with {decayContext.openSymbolPosition.Shares} share(s).");
					// The order goes out only during market hours, but the position is marked
					// closed either way.
					if (GuiEnvironment.IsMarketOpenNow())
					{
						decayContext.session.PlaceOrder(decayContext.symbol, decayContext.openSymbolPosition.ShortPosition, Math.Abs(decayContext.openSymbolPosition.Shares));
					}
					decayContext.openSymbolPosition.ExitPrice = lastPrice;
					decayContext.openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
					decayContext.openSymbolPosition.Open = false;
					// The position is flagged as a Time Decay exit and its stay-response time is
					// cleared.
					decayContext.openSymbolPosition.TimeDecayExit = true;
					decayContext.openSymbolPosition.TimeDecayExitStayInPositionRespondedTime = null;
					// Minutes are converted to seconds, so a 30-minute hold adds 1800.
					decayContext.session._totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(decayContext.openSymbolPosition.EntryTime, decayContext.openSymbolPosition.ExitTime) * 60.0;
				}
				// The symbol leaves the time-decay exiting set even when the position was already
				// closed.
				decayContext.session._timeDecayExitingPositions.Remove(decayContext.symbol);
			}
		}

		/// <summary>
		/// Bundles the session, the strategy settings and the armed strategy for entry callbacks.
		/// </summary>
		private sealed class StrategyArmContext
		{
			public MoneyMachineSessionClass session;

			public MoneyMachineSettingsClass strategy;

			public ArmedStrategy armed;
		}

		/// <summary>
		/// Per-symbol entry state: the symbol, its last price (non-nullable here), the strategy
		/// context and predicate slots that all compare by symbol.
		/// </summary>
		private sealed class SymbolEntryContext
		{
			public string symbol;

			public double lastPrice;

			public StrategyArmContext strategyContext;

			public Predicate<string> symbolMatch;

			public Predicate<TradeWaveSymbolPosition> tradeWavePositionMatch;

			public Predicate<string> otherSymbolMatch;

			internal bool IsOpenPositionForSymbol(MoneyMachineSymbolPositionClass x)
			{
				// Only open positions with the same symbol match.
				return x != null && x.Symbol == symbol && x.Open;
			}

			internal bool IsTradeWavePositionForSymbol(TradeWaveSymbolPosition x)
			{
				return x != null && x.Symbol == symbol;
			}

			internal bool IsSymbol(string x)
			{
				// IsSymbol, MatchesSymbol and EqualsSymbol all perform the same ordinal string
				// comparison.
				return x == symbol;
			}

			internal bool MatchesTradeWavePosition(TradeWaveSymbolPosition x)
			{
				return x != null && x.Symbol == symbol;
			}

			internal bool MatchesSymbol(string x)
			{
				return x == symbol;
			}

			internal bool EqualsSymbol(string x)
			{
				return x == symbol;
			}
		}

		private sealed partial class ff
		{
			/// <summary>
			/// Per-symbol entry state that this instance shares.
			/// </summary>
			public SymbolEntryContext entryContext;

			public int rank;

			public decimal shares;

			/// <summary>
			/// Handler slot with the same shape as OnTradeWaveResponse, taking the completed
			/// TradeWave task.
			/// </summary>
			public Action<Task<TradeWaveResponseModel>> tradeWaveResponseHandler;
		}
	}
}
