/*
 * Turns incoming alert rows and Race symbols into new positions, and closes or reverses open
 * positions when a protective, trailing or watermark stop fires. The entry methods size a trade
 * with CalculateShares, can run a halt check on a worker task, and then call CreateSymbolPosition
 * followed by CreateSymbolTopListDataFeed. _enteringSymbolPositions holds symbols whose
 * halt-checked entry is still pending, _haltedSymbols makes a halt journal line appear once per
 * symbol, and _symbolPositionRecords is searched for the open record of a symbol. The stop methods
 * check CanSendExitNow and halts, place the exit order, add the trade to the session profit,
 * duration and success counters, and then let ReversalReset.Commit decide between reversing the
 * record and closing it. Failures are logged through TILogger and also journaled in development
 * mode.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Forms;

using System.Security.Cryptography;


using System.Web;
using System.Web.Security;

using System.Collections.Generic;
using System.Collections.Concurrent;

using System.Threading.Tasks;

using System.Media;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using CyleNia.MiscSupport;
using CyleNia.SnapUI;
using CyleNia.Server;
using CyleNia.TIProGUI;

using CyleNia.Logging;
using CyleNia.TIProData;
using CyleNia.ServerInterface;
using CyleNia.TIProExtensions;

using DalneVia;
using DalneVia.Clients.Account;
using DalneVia.Clients.MarketData;
using DalneVia.Clients.Message;
using DalneVia.Clients.Position;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Enters at most one position per call, taken from the last row of the collection; earlier
        /// rows are ignored. Eligibility settings are read from _moneyMachineSettings, while
        /// strategy supplies UseTradeWave, the arm name and the logging context. A null rows
        /// collection makes Any throw inside the outer try, so it is only logged.
        /// </summary>
        public void ProcessAlertRows(ICollection<AlertConnection.OldAlert> rows, MoneyMachineSettingsClass strategy)
        {
            #region ProcessAlertRows

            try
            {
               if (rows.Any())
               {
                  // only process the latest/top row in the recent alerts feed
                  var alertRow = rows.Last();

                  // create alert symbol with exchange
                  var alertSymbol = alertRow.SYMBOL;
                  // A row without a symbol ends processing before anything is journaled.
                  if (string.IsNullOrEmpty(alertSymbol))
                     return;

                  // The exchange suffix follows a priority: a configured MarketDataExchange wins
                  // over the row's own EXCHANGE, and a row exchange of "NDQ" adds no suffix.
                  // Example: symbol "ABC" with MarketDataExchange "X" becomes "ABC:X"; with no
                  // setting and EXCHANGE "NDQ" it stays "ABC".
                  if (!String.IsNullOrEmpty(_moneyMachineSettings.MarketDataExchange))
                  {
                     alertSymbol = $"{alertSymbol}:{_moneyMachineSettings.MarketDataExchange}";
                  }
                  else if (!String.IsNullOrEmpty(alertRow.EXCHANGE) && alertRow.EXCHANGE != "NDQ")
                  {
                     alertSymbol = $"{alertSymbol}:{alertRow.EXCHANGE}";
                  }

                  // journal the alert row
                  _journal.Write(_account, $"Alert: {alertSymbol}");

                  // get alert item price
                  decimal alertPrice = Decimal.Round(alertRow.PRICE, 2);

                  // get trade shares amount from position size or default shares
                  decimal shares = CalculateShares(_moneyMachineSettings, alertSymbol, alertPrice, alertRow.EXCHANGE);
                  // Going past the session maximum needs both settings on; with either one off,
                  // the free-slot rule alone decides.
                  bool allowReEntryExceedingMax = _moneyMachineSettings.AllowReEntryPositionsExceedingMaximum && _moneyMachineSettings.ReEnterAfterProfitableEximTransition;
                  // Zero or negative shares from CalculateShares drop the alert after the "Alert:"
                  // line, with no entry or decline line.
                  if (shares > 0)
                  {
                     // With halt checks off, the else branch enters at once; the free-slot and
                     // front-of-list tests apply only on the halt-check path.
                     if (_moneyMachineSettings.CheckForHalts)
                     {
                        // The symbol is added before the task starts so the index test inside the
                        // task can find it. The later RemoveAll calls clear every copy of the
                        // symbol, not just one.
                        _enteringSymbolPositions.Add(alertSymbol);

                        Task.Run(async () =>
                        {
                           // The halt check runs on a worker task, so this method returns before
                           // the entry decision is made. The symbol stays in
                           // _enteringSymbolPositions until that decision, and every branch below
                           // removes it again.
                           try
                           {
                              // Only the first returned record is inspected, and its Type alone
                              // decides between halted and tradable. A failure of the request
                              // itself is caught by the task's outer handler, which also releases
                              // the symbol.
                              var halts = (await _account.MarketDataClient.GetHaltsResumesAsync(alertSymbol)).ToList();
                              // An empty halts list means no entry and no journal entry other than
                              // the not-found line. The symbol is also removed from
                              // _enteringSymbolPositions on this path.
                              if (halts.Count > 0)
                              {
                                 try
                                 {
                                    // A symbol reported as "Halted" is not entered from this
                                    // alert. _haltedSymbols keeps the halt from being journaled
                                    // again when more alerts arrive for the same symbol.
                                    if (halts.First().Type == "Halted")
                                    {
                                       if (!_haltedSymbols.Contains(alertSymbol))
                                       {
                                          _journal.Write(_account, $"{halts.First().Symbol} {halts.First().Type}");
                                          _haltedSymbols.Add(alertSymbol);
                                       }
                                       // Released after the halt, so a later alert for the symbol
                                       // starts a fresh check.
                                       _enteringSymbolPositions.RemoveAll(x => x == alertSymbol);
                                    }
                                    else
                                    {
                                       // Entry needs a free slot and this symbol at index 0 of
                                       // _enteringSymbolPositions, the front of the pending list;
                                       // the re-entry override skips both tests. Example: pending
                                       // ["AAA","BBB"], 2 of 5 slots committed, alert for BBB
                                       // gives index 1, so it is declined with the broker-first
                                       // reason.
                                       if ((CommittedPositionCount < SessionMaxPositions && _enteringSymbolPositions.FindIndex(x => x != null && x == alertSymbol) == 0) || (allowReEntryExceedingMax))
                                       {
                                          // The arm name is appended only when more than one arm
                                          // is armed, giving "Entering ABC:X from Alert for
                                          // <arm>." instead of "Entering ABC:X from Alert.".
                                          _journal.Write(_account, $"Entering {alertSymbol} from Alert" + ((_armed.Count > 1) ? " for " + ArmName(strategy) : "") + ".");
                                          // Index 0 marks an alert entry; Race entries pass idx +
                                          // 1 instead.
                                          CreateSymbolPosition(alertSymbol, 0, shares, (double)alertPrice, strategy.UseTradeWave, strategy);
                                          // The top-list feed is created after the position record
                                          // and seeded with the same rounded alert price.
                                          CreateSymbolTopListDataFeed(alertSymbol, (double)alertPrice);
                                       }
                                       else if (CommittedPositionCount >= SessionMaxPositions)
                                       {
                                          // Reached only when the slots are full and going past
                                          // the maximum is not allowed.
                                          DeclinedNoFreeSlot();
                                       }
                                       else
                                       {
                                          // Reached when a slot is free but another pending entry
                                          // sits ahead of this symbol in _enteringSymbolPositions.
                                          Declined(alertSymbol, "another entry for it reached the broker first", null);
                                       }
                                       // Removal on every outcome of this branch lets a later
                                       // alert enter the symbol again.
                                       _enteringSymbolPositions.RemoveAll(x => x == alertSymbol);
                                    }
                                 }
                                 catch (Exception exc)
                                 {
                                    // Catches failures in journaling or position creation; the
                                    // symbol is still released so it does not block later entries.
                                    TILogger.Error(exc.Message, exc, "MoneyMachineSessionClass.ProcessAlertRows", _account.Broker.Name(), strategy);
                                    if (GuiEnvironment.DevelopmentMode)
                                        _journal.Write(_account, exc.ToString());
                                    _enteringSymbolPositions.RemoveAll(x => x == alertSymbol);
                                 }
                              }
                              else
                              {
                                 // An empty halts result counts as no data: no entry is made and
                                 // the symbol is released.
                                 _journal.Write(_account, $"Get halts/resumes not found in data array");
                                 _enteringSymbolPositions.RemoveAll(x => x == alertSymbol);
                              }
                           }
                           catch (Exception ex)
                           {
                              // Handles failures of the halts request and anything else outside
                              // the inner try, and releases the symbol as well.
                              TILogger.Error(ex.Message, ex, "MoneyMachineClass.ProcessAlertRows", _account.Broker.Name(), strategy);
                              if (GuiEnvironment.DevelopmentMode)
                                    _journal.Write(_account, ex.ToString());
                              _enteringSymbolPositions.RemoveAll(x => x == alertSymbol);
                           }
                        });
                     }
                     else
                     {
                        _journal.Write(_account, $"Entering {alertSymbol} from Alert" + ((_armed.Count > 1) ? " for " + ArmName(strategy) : "") + ".");
                        CreateSymbolPosition(alertSymbol, 0, shares, (double)alertPrice, strategy.UseTradeWave, strategy);
                        CreateSymbolTopListDataFeed(alertSymbol, (double)alertPrice);
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               // Covers failures before the worker task starts, such as sizing or journaling;
               // exceptions inside the task are handled there.
               TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessAlertRows", _account.Broker.Name(), strategy);
               if (GuiEnvironment.DevelopmentMode)
                  _journal.Write(_account, ex.ToString());
            }

            #endregion
        }

        /// <summary>
        /// Scans every Race symbol and may enter several positions in one call, one per qualifying
        /// symbol. Each symbol passes through the k-th band rejection, the band direction test, the
        /// band, cap and valuation filters, sizing, the open-position check and an optional halt
        /// check. idx is passed on as idx + 1 when a position is created.
        /// </summary>
        public void ProcessRaceData(IEnumerable<BrokeragePlusV2.RaceSymbol> raceSymbols, MoneyMachineSettingsClass strategy, int idx)
        {
            #region ProcessRaceData

            try
            {
               // Computed once for the whole scan, since it depends only on settings.
               bool allowReEntryExceedingMax = _moneyMachineSettings.AllowReEntryPositionsExceedingMaximum && _moneyMachineSettings.ReEnterAfterProfitableEximTransition;
               foreach (var sym in raceSymbols)
               {
                  var symbol = sym.Symbol;
                  // Symbols without a name are skipped without a journal line.
                  if (string.IsNullOrEmpty(symbol))
                     continue;

                  // Build the rejection reason from the Race chip values
                  // (band/cap/valuation/sizing) so the journal line says
                  // what the chip read and what the rule demanded. Returns
                  // null when every chip value is within its filter.
                  string raceRejectReason()
                  {
                     // A local function, so it reads the current sym. It runs only when
                     // Log1050Rejections is on, so the chip checks add no work otherwise.
                     var reasons = new List<string>();
                     // A RaceMinBand of zero or less turns the band floor off.
                     if (_moneyMachineSettings.RaceMinBand > 0)
                     {
                        // Example: band 1 with RaceMinBand 2 adds "Band 1 (=) < min 2".
                        int b = TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND);
                        if (b < _moneyMachineSettings.RaceMinBand)
                        {
                           reasons.Add($"Band {b} (=) < min {_moneyMachineSettings.RaceMinBand}");
                        }
                     }
                     // Each cap bound applies only when it has a value, and each one adds its own
                     // reason.
                     if (_moneyMachineSettings.RaceCapMin.HasValue && sym.Cap < _moneyMachineSettings.RaceCapMin.Value)
                     {
                        reasons.Add($"Cap {sym.Cap} < min {_moneyMachineSettings.RaceCapMin.Value}");
                     }
                     if (_moneyMachineSettings.RaceCapMax.HasValue && sym.Cap > _moneyMachineSettings.RaceCapMax.Value)
                     {
                        reasons.Add($"Cap {sym.Cap} > max {_moneyMachineSettings.RaceCapMax.Value}");
                     }
                     // Only an explicit true passes; false and null both add a reason.
                     if (_moneyMachineSettings.RequireValuationAlign)
                     {
                        bool? vAlign = TiproExtensions.TIOnly_GetValuationAlign(sym.PriceAction,
                           BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND);
                        if (vAlign != true)
                        {
                           reasons.Add($"V = '{sym.Valuation}' (not true)");
                        }
                     }
                     // Sizing is tested the same way as valuation: only an explicit true passes.
                     if (_moneyMachineSettings.RequireSizingAlign)
                     {
                        bool? sAlign = TiproExtensions.TIOnly_GetSizingAlign(sym.PriceAction,
                           BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND);
                        if (sAlign != true)
                        {
                           // Sizing text is relabelled for display: "0" becomes "N", "05" becomes
                           // "N5", and any other value, including null, is shown as it is.
                           string sl = sym.Sizing == "0" ? "N"
                                     : (sym.Sizing != null && sym.Sizing.StartsWith("0"))
                                          ? ("N" + sym.Sizing.Substring(1))
                                          : sym.Sizing;
                           reasons.Add($"Si = '{sl}' (not true)");
                        }
                     }
                     // Reasons are joined with ", ", e.g. "Cap 5 < min 10, Si = 'N' (not true)".
                     // An empty list returns null, which tells callers that no filter failed.
                     return reasons.Count == 0 ? null : string.Join(", ", reasons);
                  }

                  // next lines only relevant for k-th nearest bands
                  if (_moneyMachineSettings.RejectKthBand(TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND)))
                  {
                     // A k-th band rejection is journaled only when some filter also fails; with
                     // all chip values inside their filters, the symbol is skipped with no journal
                     // line.
                     if (_moneyMachineSettings.Log1050Rejections)
                     {
                        string reason = raceRejectReason();
                        if (reason != null)
                        {
                           _journal.Write(_account,
                              "Race rejected " + symbol + ": " + reason + ".");
                        }
                     }
                     // Skips to the next Race symbol whatever the log setting.
                     continue;
                  }

                  // The put direction always includes band -1 and adds band -2 only when
                  // SellIncludesNegativeTwo is on.
                  bool isPutBand = ((_moneyMachineSettings.SellIncludesNegativeTwo && TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND) == -2)
                     || TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND) == -1);
                  // The other direction always includes band +1 and adds +2 only when
                  // BuyIncludesPositiveTwo is on. Band 0, or a band of 2 or -2 whose flag is off,
                  // matches neither and goes to the NO-BAND branch.
                  bool isShortBand = ((_moneyMachineSettings.BuyIncludesPositiveTwo && TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND) == 2)
                     || TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND) == +1);
                  // The two tests cover disjoint band values, so a symbol matches at most one;
                  // neither flag is read again in this method.
                  if (isPutBand || isShortBand)
                  {
                     try
                     {
                        // Verify additional criteria if entering from Race
                        #region Race Data Criteria

                        try
                        {
                           // These checks repeat the band, cap and valuation filters that
                           // raceRejectReason describes, but they run whether or not logging is
                           // on, and a failing symbol is skipped without a journal line.
                           bool validBand = true;
                           // User can set TopListsCriteriaBands to be > 0
                           if (_moneyMachineSettings.RaceMinBand > 0)
                           {
                              // Example: RaceMinBand 2 rejects band 1 and every negative band, so
                              // put-direction symbols pass this check only while RaceMinBand is
                              // zero or less.
                              if (_moneyMachineSettings.RaceMinBand > TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND))
                              {
                                 validBand = false;
                              }
                           }

                           if (!validBand)
                           {
                              // invalid Race Data criteria
                              continue;
                           }

                           bool validCap = true;
                           // With both bounds set, the cap must lie in [min, max] inclusive; for
                           // min 10 and max 50, a cap of 50 passes and 51 fails. With one bound
                           // set, only that side is tested.
                           if (_moneyMachineSettings.RaceCapMin.HasValue && _moneyMachineSettings.RaceCapMax.HasValue)
                           {
                              if (_moneyMachineSettings.RaceCapMin.Value > sym.Cap || sym.Cap > _moneyMachineSettings.RaceCapMax.Value)
                              {
                                 validCap = false;
                              }
                           }
                           else if (_moneyMachineSettings.RaceCapMin.HasValue)
                           {
                              if (_moneyMachineSettings.RaceCapMin.Value > sym.Cap)
                              {
                                 validCap = false;
                              }
                           }
                           else if (_moneyMachineSettings.RaceCapMax.HasValue)
                           {
                              if (sym.Cap > _moneyMachineSettings.RaceCapMax.Value)
                              {
                                 validCap = false;
                              }
                           }

                           if (!validCap)
                           {
                              // invalid Race Data criteria
                              continue;
                           }

                           // Valuation must read an explicit true; null counts as not aligned.
                           bool validValuation = true;

                           if (_moneyMachineSettings.RequireValuationAlign)
                           {
                              bool? vAlign = TiproExtensions.TIOnly_GetValuationAlign(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND);
                              if (vAlign != true)
                              {
                                 validValuation = false;
                              }
                           }

                           if (!validValuation)
                           {
                              // invalid Race Data criteria
                              continue;
                           }
                        }
                        catch (Exception ex)
                        {
                           // An exception in the filters skips the symbol, so it is not entered.
                           TILogger.Error($"Race data auto trade validation failed for {symbol}: {ex.Message}", ex, "MoneyMachineSessionClass.ProcessRaceData", _account.Broker.Name(), strategy);
                          if (GuiEnvironment.DevelopmentMode)
                                _journal.Write(_account, ex.ToString());
                           // invalid Race Data criteria
                           continue;
                        }
                        #endregion Race Data Criteria

                        // Declared nullable, but both branches below assign it, so the later
                        // .Value reads always find a value.
                        decimal? lastPrice;
                        // try to get locked price from Market Chameleon, else use current last price
                        if (sym.LockedPrice != 0m)
                        {
                           // A non-zero LockedPrice takes priority over Last. Both are rounded to
                           // cents with decimal's default midpoint-to-even rounding, e.g. 10.125
                           // becomes 10.12 and 10.135 becomes 10.14.
                           lastPrice = Decimal.Round(sym.LockedPrice, 2);
                        }
                        else
                        {
                           lastPrice = Decimal.Round(sym.Last, 2);
                        }

                        // get trade shares amount from position size or default shares
                        decimal shares = CalculateShares(_moneyMachineSettings, symbol, lastPrice.Value);
                        // Non-positive share counts skip the symbol with no journal line.
                        if (shares > 0)
                        {
                            // symbol position record
                            var openSymbolPosition = _symbolPositionRecords.FirstOrDefault(x => x != null && x.Symbol == symbol && x.Open);
                            // A symbol that already has an open record is not entered again, so
                            // repeated Race updates for a held symbol do nothing.
                            if (openSymbolPosition != null)
                            {
                                // Have we already entered the symbol?
                                continue;
                            }

                            // Unlike the alert path, the Race halt path does not require the
                            // symbol to be at the front of _enteringSymbolPositions.
                            if (_moneyMachineSettings.CheckForHalts)
                            {
                              // A symbol still waiting on its halt check is skipped, so a second
                              // request for it does not start another entry.
                              if (_enteringSymbolPositions.Contains(symbol))
                                 continue;
                              // Added before the task starts, so a later call sees the symbol as
                              // pending while its check runs.
                              _enteringSymbolPositions.Add(symbol);

                              Task.Run(async () =>
                              {
                                 try
                                 {
                                    // Each qualifying symbol in a scan starts its own task and
                                    // halts request.
                                    var halts = (await _account.MarketDataClient.GetHaltsResumesAsync(symbol)).ToList();
                                    if (halts.Count > 0)
                                    {
                                       try
                                       {
                                          // As on the alert path, only the first halts record
                                          // decides, and a halt is journaled once per symbol.
                                          if (halts.First().Type == "Halted")
                                          {
                                             if (!_haltedSymbols.Contains(symbol))
                                             {
                                                _journal.Write(_account, $"{halts.First().Symbol} {halts.First().Type}");
                                                _haltedSymbols.Add(symbol);
                                             }
                                             _enteringSymbolPositions.RemoveAll(x => x == symbol);
                                          }
                                          else
                                          {
                                             // No decline line is written here; when slots are
                                             // full and re-entry is off, the symbol is just
                                             // released.
                                             if ((CommittedPositionCount < SessionMaxPositions) || (allowReEntryExceedingMax))
                                             {
                                                _journal.Write(_account, $"Entering {symbol} from Race.");
                                                // idx is captured from the call, so every entry
                                                // started in one scan gets the same Race index, idx
                                                // + 1.
                                                int raceIdx = idx + 1;
                                                CreateSymbolPosition(symbol, raceIdx, shares, (double)lastPrice.Value, strategy.UseTradeWave, strategy);
                                                CreateSymbolTopListDataFeed(symbol, (double)lastPrice.Value);
                                             }
                                             // Released on every non-exception outcome, so the
                                             // symbol can be retried on the next Race update.
                                             _enteringSymbolPositions.RemoveAll(x => x == symbol);
                                          }
                                       }
                                       catch (Exception exc)
                                       {
                                          // The symbol is released even when entry fails, so it
                                          // does not stay blocked.
                                          TILogger.Error(exc.Message, exc, "MoneyMachineSessionClass.ProcessRaceData", _account.Broker.Name(), _moneyMachineSettings);
                                          if (GuiEnvironment.DevelopmentMode)
                                                _journal.Write(_account, exc.ToString());
                                          _enteringSymbolPositions.RemoveAll(x => x == symbol);
                                       }
                                    }
                                    else
                                    {
                                       // An empty halts result gives no entry, and the symbol is
                                       // released.
                                       _journal.Write(_account, $"Get halts/resumes not found in data array");
                                       _enteringSymbolPositions.RemoveAll(x => x == symbol);
                                    }
                                 }
                                 catch (Exception ex)
                                 {
                                    TILogger.Error(ex.Message, ex, "MoneyMachineClass.ProcessRaceData", _account.Broker.Name(), _moneyMachineSettings);
                                    if (GuiEnvironment.DevelopmentMode)
                                          _journal.Write(_account, ex.ToString());
                                    _enteringSymbolPositions.RemoveAll(x => x == symbol);
                                 }
                              });
                            }
                            else
                            {
                                // Without halt checks the entry happens at once and does not test
                                // the slot limit.
                                _journal.Write(_account, $"Entering {symbol} from Race.");
                                int raceIdx = idx + 1;
                                CreateSymbolPosition(symbol, raceIdx, shares, (double)lastPrice.Value, strategy.UseTradeWave, strategy);
                                
                                CreateSymbolTopListDataFeed(symbol, (double)lastPrice.Value);
                            }
                        }
                     }
                     catch (Exception ex)
                     {
                        // Errors after filtering, such as in sizing or the record lookup, are
                        // logged, and the scan moves on to the next symbol.
                        TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessRaceData", _account.Broker.Name(), _moneyMachineSettings);
                        if (GuiEnvironment.DevelopmentMode)
                            _journal.Write(_account, ex.ToString());
                     }
                  }
                  else if (_moneyMachineSettings.Log1050Rejections)
                  {
                     // NO-BAND rejection: the Race band gives no direction to trade.
                     string reason = raceRejectReason();
                     // Example: band 0 with a failing cap minimum writes "Race rejected ABC: Band
                     // 0 matches no PUT/CALL direction (need +2/+1/-2/-1); Cap 5 < min 10.".
                     _journal.Write(_account,
                        "Race rejected " + symbol + ": Band "
                        + TiproExtensions.TIOnly_GetBand(sym.PriceAction, BrokeragePlusV2.RaceBand.DEFAULT_NEUTRAL_LOW_BOUND)
                        + " matches no PUT/CALL direction (need +2/+1/-2/-1)"
                        + (reason != null ? "; " + reason : "") + ".");
                  }
               }
            }
            catch (Exception ex)
            {
               // Catches failures outside the per-symbol try, such as enumerating raceSymbols;
               // once this handler runs, no more symbols are processed.
               TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessRaceData", _account.Broker.Name(), _moneyMachineSettings);
               if (GuiEnvironment.DevelopmentMode)
                  _journal.Write(_account, ex.ToString());
            }

            #endregion
        }

        /// <summary>
        /// Thin entry point; all the work is in ProtectiveStopMethod.
        /// </summary>
        public void ProcessProtectiveStop(string symbol, double? lastPrice, string exitName)
        {
            ProtectiveStopMethod(symbol, lastPrice, exitName);
        }

        /// <summary>
        /// Helper method to process protective stops.
        /// </summary>
        public void ProtectiveStopMethod(string symbol, double? lastPrice, string exitName)
        {
            #region ProtectiveStopMethod

            try
            {
               // An empty symbol returns at once; the finally block still runs.
               if (String.IsNullOrEmpty(symbol))
                  return;

               // Pair-traded symbols skip the early can-send test and always go to the worker
               // task, where the can-send test is made after the halt check.
               bool pairSymbol = _moneyMachineSettings.PairTrade(symbol);

               // Position records
               var openSymbolPosition = _symbolPositionRecords.FirstOrDefault(x => x != null && x.Symbol == symbol && x.Open);

               // When a non-pair exit cannot be sent now, the exit is noted as waiting for the
               // open instead of being placed. A missing open record writes nothing, and a record
               // already flagged ProtectiveStopExit is not noted again.
               if (!pairSymbol && CanSendExitNow() == false)
               {
                  #region Post-Opening Protective Stop

                  if (openSymbolPosition != null && openSymbolPosition.ProtectiveStopExit == false)
                  {
                     NoteExitWaitsForOpen(openSymbolPosition, exitName);
                  }
                  #endregion Post-Opening Protective Stop
               }
               else
               {
                  // The task runs after this method returns, so the finally below runs once the
                  // task has started, usually before the exit is handled; the task clears
                  // _exitingPositions again when it finishes.
                  Task.Run(async () =>
                  {
                     try
                     {
                        // openSymbolPosition was looked up before the task started, and the task
                        // keeps working on that same record object.
                        var halts = (await _account.MarketDataClient.GetHaltsResumesAsync(symbol)).ToList();
                        if (halts.Count > 0)
                        {
                           try
                           {
                              // A halted symbol gets no exit order and no accounting, and its
                              // record stays open.
                              if (halts.First().Type == "Halted")
                              {
                                 if (!_haltedSymbols.Contains(symbol))
                                 {
                                    _journal.Write(_account, $"{halts.First().Symbol} {halts.First().Type}");
                                    _haltedSymbols.Add(symbol);
                                 }
                              }
                              else if (!CanSendExitNow())
                              {
                                 // Reached for pair symbols, whose can-send test was put off until
                                 // after the halt check.
                                 NoteExitWaitsForOpen(openSymbolPosition, exitName);
                              }
                              else
                              {
                              // Journal, prompt closing, order, accounting and reversal run in
                              // this order; an exception partway through leaves the later steps
                              // undone and is logged by the catch below.
                              _journal.Write(_account, $"{symbol} {(!openSymbolPosition.ShortPosition ? "Long" : "Short")} market position exited on {exitName} with {openSymbolPosition.Shares} share(s).");

                              // Closes exit labels in the queue, if requested by user
                              _host.CloseExitPrompts(symbol);

                              // Do Exit Order
                              PlaceOrder(symbol, openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares));

                              #region Accounting (Paired Exit)

                              // lastPrice is expected to have a value here, because
                              // ExitPrice.Value and lastPrice.Value are read below and throw on
                              // null.
                              openSymbolPosition.ExitPrice = lastPrice;
                              openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();

                              // Counts the stop, then adds the trade duration in seconds as
                              // MinutesBetweenDates times 60, so a 2.5-minute trade adds 150.
                              _protectiveStopsCount++;

                              // track total Trade duration
                              _totalTradeDurationSeconds += (GuiEnvironment.MinutesBetweenDates(openSymbolPosition.EntryTime, openSymbolPosition.ExitTime.Value) * 60.0);

                              // Profit is price move times shares, signed by side. Example: a
                              // short entered at 10.00 and stopped at 10.50 with Shares 100 adds
                              // (10.00 - 10.50) * 100 = -50.
                              if (openSymbolPosition.ShortPosition)
                              {
                                 //Cover-Short Sell - reverse the field order
                                 _protectiveStopsProfit += ((openSymbolPosition.EntryPrice - (double)openSymbolPosition.ExitPrice.Value) * (double)openSymbolPosition.Shares);
                              }
                              else
                              {
                                 // Long example: entry 10.00, exit 9.80, Shares 100 gives (9.80 -
                                 // 10.00) * 100 = -20.
                                 _protectiveStopsProfit += ((double)openSymbolPosition.ExitPrice.Value - openSymbolPosition.EntryPrice) * (double)openSymbolPosition.Shares;
                              }

                              #endregion Accounting (Paired Exit)

                              // Side and share count are captured before the record is handed to
                              // Commit, so the reversal journal line shows the values from the
                              // exit.
                              var longShortString = !openSymbolPosition.ShortPosition ? "Long" : "Short";
                              var posShares = openSymbolPosition.Shares;

                              // Market-open state is sampled here and passed to Commit, separately
                              // from the can-send test above.
                              var marketOpen = GuiEnvironment.IsMarketOpenNow();
                              // Commit returns true when the record is reused for a reversal and
                              // false when it should be closed. trailing: false marks a protective
                              // stop, and realized results from reused records accumulate in
                              // _realizedFromReusedRecords through the ref argument.
                              if (BrokeragePlusV2.ReversalReset.Commit(openSymbolPosition, (double)lastPrice.Value, trailing: false, marketOpen, ref _realizedFromReusedRecords))
                              {
                                 _journal.Write(_account, $"{symbol} {longShortString} market position reversed on Protective Stop with {posShares} share(s).");

                                 // A reversed record stays open and is marked to wait for the exit
                                 // fill before its new entry; resetting EntryTime makes the next
                                 // duration start at the reversal.
                                 openSymbolPosition.AwaitingExitFillBeforeEntry = true;
                                 openSymbolPosition.EntryTime = GuiEnvironment.GetNowInMarketTimeZone();

                                 openSymbolPosition.ReversalEntryPending = true;
                                 openSymbolPosition.ReversalEntryPendingSince = GuiEnvironment.GetNowInMarketTimeZone();

                                 // The reversal counter is picked by ShortPosition as it reads
                                 // after Commit.
                                 if (openSymbolPosition.ShortPosition)
                                 {
                                    _shortReversalsCount++;
                                 }
                                 else
                                 {
                                    _longReversalsCount++;
                                 }
                              }
                              // End Reversal Settings
                              else
                              {
                                 // Setting Open to false means lookups that require Open no longer
                                 // find this record for the symbol.
                                 openSymbolPosition.ProtectiveStopExit = true;
                                 openSymbolPosition.Open = false;
                              }
                              }

                              // Runs after any branch of the halt test, including the halted one;
                              // the empty-result and exception paths rely on the outer finally
                              // instead.
                              _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
                           }
                           catch (Exception exc)
                           {
                              TILogger.Error(exc.Message, exc, "MoneyMachineSessionClass.ProcessProtectiveStop", _account.Broker.Name(), _moneyMachineSettings);
                              if (GuiEnvironment.DevelopmentMode)
                                    _journal.Write(_account, exc.ToString());
                           }
                        }
                        else
                        {
                           // An empty halts result neither exits nor changes the record.
                           _journal.Write(_account, $"Get halts/resumes not found in data array");
                        }
                     }
                     catch (Exception ex)
                     {
                        TILogger.Error(ex.Message, ex, "MoneyMachineClass.ProcessProtectiveStop", _account.Broker.Name(), _moneyMachineSettings);
                        if (GuiEnvironment.DevelopmentMode)
                              _journal.Write(_account, ex.ToString());
                     }
                  });
               }
            }
            catch (Exception ex)
            {
               TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessProtectiveStop", _account.Broker.Name(), _moneyMachineSettings);
               if (GuiEnvironment.DevelopmentMode)
                  _journal.Write(_account, ex.ToString());
            }
            finally
            {
               // clear protective stop request from queue
               _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
            }

            #endregion
        }

        /// <summary>
        /// Thin entry point; the work is in FollowingStopMethod.
        /// </summary>
        public void ProcessTrailingStop(string symbol, double? lastPrice, string exitName)
        {
            FollowingStopMethod(symbol, lastPrice, exitName);
        }

        /// <summary>
        /// Helper method to process trailing stops.
        /// </summary>
        public void FollowingStopMethod(string symbol, double? lastPrice, string exitName)
        {
            #region FollowingStopMethod

            try
            {
               if (String.IsNullOrEmpty(symbol))
                  return;

               #region Post-Opening Protective and Following Stops

               // Position records
               var openSymbolPosition = _symbolPositionRecords.FirstOrDefault(x => x != null && x.Symbol == symbol && x.Open);
               // When exits cannot be sent now, the trailing request is only dropped from
               // _exitingPositions, not noted as waiting, which differs from the protective stop.
               if (openSymbolPosition != null && CanSendExitNow() == false)
               {
                  _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
               }
               else
               {
                  // As with protective stops, the finally runs once the task has started, and the
                  // task clears _exitingPositions again when it is done.
                  Task.Run(async () =>
                  {
                     try
                     {
                        var halts = (await _account.MarketDataClient.GetHaltsResumesAsync(symbol)).ToList();
                        if (halts.Count > 0)
                        {
                           try
                           {
                              // A halted symbol gets no exit, and its record stays open.
                              if (halts.First().Type == "Halted")
                              {
                                 if (!_haltedSymbols.Contains(symbol))
                                 {
                                    _journal.Write(_account, $"{halts.First().Symbol} {halts.First().Type}");
                                    _haltedSymbols.Add(symbol);
                                 }
                              }
                              else
                              {
                              // Unlike the protective stop, no second can-send test follows the
                              // halt check.
                              _journal.Write(_account, $"{symbol} {(!openSymbolPosition.ShortPosition ? "Long" : "Short")} market position exited on Trailing Stop with {openSymbolPosition.Shares} share(s).");

                              // Closes exit labels in the queue, if requested by user
                              _host.CloseExitPrompts(symbol);

                              // Do Exit Order
                              if (GuiEnvironment.IsMarketOpenNow())
                              {
                                 // The exit order goes out only while the market is open, but the
                                 // accounting and reversal steps below run either way.
                                 PlaceOrder(symbol, openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares));
                              }

                              #region Accounting

                              // ExitPrice takes lastPrice even when no order was sent.
                              openSymbolPosition.ExitPrice = lastPrice;
                              openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();

                              // Duration uses the same rule as the protective stop: minutes times
                              // 60.
                              _trailingStopsCount++;
                              // track total Trade duration
                              _totalTradeDurationSeconds += (GuiEnvironment.MinutesBetweenDates(openSymbolPosition.EntryTime, openSymbolPosition.ExitTime.Value) * 60.0);

                              // track final exit for trade wave positions
                              if (openSymbolPosition.ShortPosition)
                              {
                                 // A short counts as a success when it exited below its entry, and
                                 // a record already reversed by a trailing stop counts toward
                                 // reversal successes instead. Example: entry 10.00, exit 9.50,
                                 // TrailingStopReversedCount 1 increments
                                 // _shortReversalsSuccessCount.
                                 if (openSymbolPosition.EntryPrice > openSymbolPosition.ExitPrice && openSymbolPosition.ExitPrice.HasValue)
                                 {
                                    // reversed short trade
                                    if (openSymbolPosition.TrailingStopReversedCount > 0)
                                    {
                                       _shortReversalsSuccessCount++;
                                    }
                                    else
                                    {
                                       _shortTradesSuccessCount++;
                                    }
                                 }
                              }
                              else
                              {
                                 // A long succeeds when the exit is above the entry; an exit equal
                                 // to the entry counts as no success on either side.
                                 if (openSymbolPosition.EntryPrice < openSymbolPosition.ExitPrice && openSymbolPosition.ExitPrice.HasValue)
                                 {
                                    // reversed long trade
                                    if (openSymbolPosition.TrailingStopReversedCount > 0)
                                    {
                                       _longReversalsSuccessCount++;
                                    }
                                    else
                                    {
                                       _longTradesSuccessCount++;
                                    }
                                 }
                              }

                              // Same signed profit formula as the protective stop, added to
                              // _trailingStopsProfit instead.
                              if (openSymbolPosition.ShortPosition)
                              {
                                 _trailingStopsProfit += ((openSymbolPosition.EntryPrice - (double)openSymbolPosition.ExitPrice.Value) * (double)openSymbolPosition.Shares);
                              }
                              else
                              {
                                 _trailingStopsProfit += (((double)openSymbolPosition.ExitPrice.Value - openSymbolPosition.EntryPrice) * (double)openSymbolPosition.Shares);
                              }

                              #endregion Accounting

                              var longShortString = !openSymbolPosition.ShortPosition ? "Long" : "Short";
                              var posShares = openSymbolPosition.Shares;

                              var marketOpen = GuiEnvironment.IsMarketOpenNow();
                              // trailing: true marks a trailing exit. A true result keeps the
                              // record open for a reversal; false closes it with TrailingStopExit
                              // set.
                              if (BrokeragePlusV2.ReversalReset.Commit(openSymbolPosition, (double)lastPrice.Value, trailing: true, marketOpen, ref _realizedFromReusedRecords))
                              {
                                 _journal.Write(_account, $"{symbol} {longShortString} market position reversed on Trailing Stop with {posShares} share(s).");

                                 openSymbolPosition.AwaitingExitFillBeforeEntry = true;
                                 openSymbolPosition.EntryTime = GuiEnvironment.GetNowInMarketTimeZone();

                                 openSymbolPosition.ReversalEntryPending = true;
                                 openSymbolPosition.ReversalEntryPendingSince = GuiEnvironment.GetNowInMarketTimeZone();

                                 if (openSymbolPosition.ShortPosition)
                                 {
                                    _shortReversalsCount++;
                                 }
                                 else
                                 {
                                    _longReversalsCount++;
                                 }

                              }
                              // End Reversal Settings
                              else
                              {
                                 openSymbolPosition.TrailingStopExit = true;
                                 openSymbolPosition.Open = false;
                              }
                              }

                              // Runs after either branch of the halt test.
                              _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
                           }
                           catch (Exception exc)
                           {
                              TILogger.Error(exc.Message, exc, "MoneyMachineSessionClass.ProcessTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
                              if (GuiEnvironment.DevelopmentMode)
                                    _journal.Write(_account, exc.ToString());
                           }
                        }
                        else
                        {
                           _journal.Write(_account, $"Get halts/resumes not found in data array");
                        }
                     }
                     catch (Exception ex)
                     {
                        TILogger.Error(ex.Message, ex, "MoneyMachineClass.ProcessTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
                        if (GuiEnvironment.DevelopmentMode)
                              _journal.Write(_account, ex.ToString());
                     }
                  });
               }

               #endregion Post-Opening Protective and Following Stops
            }
            catch (Exception ex)
            {
               TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
               if (GuiEnvironment.DevelopmentMode)
                  _journal.Write(_account, ex.ToString());
            }
            finally
            {
               // clear trailing stop request from queue
               _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
            }

            #endregion
        }


        /// <summary>
        /// Thin entry point; the work is in WaterMarkTrailingStopMethod.
        /// </summary>
        public void ProcessWaterMarkTrailingStop(string symbol, double? lastPrice, BrokeragePlusV2.WatermarkExitReason reason)
        {
            WaterMarkTrailingStopMethod(symbol, lastPrice, reason);
        }

        /// <summary>
        /// Closes or reverses a trade-wave position the way the trailing stop does, but takes the
        /// exit order from WatermarkExitResolver and places it through WaterMarkPlaceExitSell.
        /// </summary>
        public void WaterMarkTrailingStopMethod(string symbol, double? lastPrice, BrokeragePlusV2.WatermarkExitReason reason)
        {
            try
            {
               if (String.IsNullOrEmpty(symbol))
                  return;

               // Only an open record with UseTradeWave set matches; an open record without it is
               // not found here.
               var openSymbolPosition = _symbolPositionRecords.FirstOrDefault(x => x != null && x.Symbol == symbol && x.Open && x.UseTradeWave);
               // When exits cannot be sent now, the request is dropped from _exitingPositions and
               // no order goes out.
               if (openSymbolPosition != null && CanSendExitNow() == false)
               {
                  _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
               }
               else
               {
                  // On this path _exitingPositions is cleared only by the finally below, which
                  // runs once the task has started.
                  Task.Run(async () =>
                  {
                     try
                     {
                        var halts = (await _account.MarketDataClient.GetHaltsResumesAsync(symbol)).ToList();
                        if (halts.Count > 0)
                        {
                           try
                           {
                              // A halted symbol gets no exit, and its record stays open.
                              if (halts.First().Type == "Halted")
                              {
                                 if (!_haltedSymbols.Contains(symbol))
                                 {
                                    _journal.Write(_account, $"{halts.First().Symbol} {halts.First().Type}");
                                    _haltedSymbols.Add(symbol);
                                 }
                              }
                              else
                              {
                                 // The journal line shows the record's Shares, while the order
                                 // uses the resolver's quantity; the two come from different
                                 // sources.
                                 _journal.Write(_account, $"{symbol} {(!openSymbolPosition.ShortPosition ? "Long" : "Short")} market position exited on Trailing Stop with {openSymbolPosition.Shares} share(s).");

                                 _host.CloseExitPrompts(symbol);

                                 BrokeragePlusV2.ExitResolution wmWhat;
                                 bool wmPlace;
                                 int wmServerQty;
                                 // ResolveForClose fills an ExitResolution, a place flag and a
                                 // server quantity. When wmPlace is false no order is sent, but
                                 // the accounting and reversal below still run.
                                 BrokeragePlusV2.WatermarkExitResolver.ResolveForClose(out wmWhat, out wmPlace, out wmServerQty);
                                 if (wmPlace)
                                 {
                                    WaterMarkPlaceExitSell(symbol, wmServerQty, wmWhat, openSymbolPosition.ShortPosition);
                                 }

                                 // LastExitPrice and ExitPrice both take lastPrice.
                                 openSymbolPosition.LastExitPrice = lastPrice;

                                 openSymbolPosition.ExitPrice = lastPrice;
                                 openSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();

                                 // Watermark exits share _trailingStopsCount and
                                 // _trailingStopsProfit with ordinary trailing stops.
                                 _trailingStopsCount++;

                                 _totalTradeDurationSeconds += (GuiEnvironment.MinutesBetweenDates(openSymbolPosition.EntryTime, openSymbolPosition.ExitTime.Value) * 60.0);

                                 // Success counting follows the trailing-stop rules: a short
                                 // succeeds below its entry, a long above it, and already-reversed
                                 // records count as reversal successes.
                                 if (openSymbolPosition.ShortPosition)
                                 {
                                    if (openSymbolPosition.EntryPrice > openSymbolPosition.ExitPrice && openSymbolPosition.ExitPrice.HasValue)
                                    {
                                       if (openSymbolPosition.TrailingStopReversedCount > 0)
                                       {
                                          _shortReversalsSuccessCount++;
                                       }
                                       else
                                       {
                                          _shortTradesSuccessCount++;
                                       }
                                    }

                                    // Profit is added in the same side branch as the success test.
                                    // Example: short entry 20.00, exit 19.00, Shares 50 adds 50.
                                    _trailingStopsProfit += ((openSymbolPosition.EntryPrice - (double)openSymbolPosition.ExitPrice.Value) * (double)openSymbolPosition.Shares);
                                 }
                                 else
                                 {
                                    if (openSymbolPosition.EntryPrice < openSymbolPosition.ExitPrice && openSymbolPosition.ExitPrice.HasValue)
                                    {
                                       if (openSymbolPosition.TrailingStopReversedCount > 0)
                                       {
                                          _longReversalsSuccessCount++;
                                       }
                                       else
                                       {
                                          _longTradesSuccessCount++;
                                       }
                                    }

                                    _trailingStopsProfit += (((double)openSymbolPosition.ExitPrice.Value - openSymbolPosition.EntryPrice) * (double)openSymbolPosition.Shares);
                                 }

                                 var longShortString = !openSymbolPosition.ShortPosition ? "Long" : "Short";
                                 var posShares = openSymbolPosition.Shares;

                                 var marketOpen = GuiEnvironment.IsMarketOpenNow();
                                 // Commit gets trailing: true, the same as a plain trailing stop.
                                 if (BrokeragePlusV2.ReversalReset.Commit(openSymbolPosition, (double)lastPrice.Value, trailing: true, marketOpen, ref _realizedFromReusedRecords))
                                 {
                                    _journal.Write(_account, $"{symbol} {longShortString} market position reversed on Trailing Stop with {posShares} share(s).");

                                    // Same reversal bookkeeping as the other stops: wait for the
                                    // exit fill, restart EntryTime, mark the reversal entry
                                    // pending.
                                    openSymbolPosition.AwaitingExitFillBeforeEntry = true;
                                    openSymbolPosition.EntryTime = GuiEnvironment.GetNowInMarketTimeZone();

                                    openSymbolPosition.ReversalEntryPending = true;
                                    openSymbolPosition.ReversalEntryPendingSince = GuiEnvironment.GetNowInMarketTimeZone();

                                    if (openSymbolPosition.ShortPosition)
                                    {
                                       _shortReversalsCount++;
                                    }
                                    else
                                    {
                                       _longReversalsCount++;
                                    }
                                 }
                                 else
                                 {
                                    openSymbolPosition.TrailingStopExit = true;
                                    openSymbolPosition.Open = false;
                                 }
                              }
                           }
                           catch (Exception exc)
                           {
                              TILogger.Error(exc.Message, exc, "MoneyMachineSessionClass.ProcessWaterMarkTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
                              if (GuiEnvironment.DevelopmentMode)
                                 _journal.Write(_account, exc.ToString());
                           }
                        }
                        else
                        {
                           _journal.Write(_account, $"Get halts/resumes not found in data array");
                        }
                     }
                     catch (Exception ex)
                     {
                        TILogger.Error(ex.Message, ex, "MoneyMachineClass.ProcessWaterMarkTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
                        if (GuiEnvironment.DevelopmentMode)
                           _journal.Write(_account, ex.ToString());
                     }
                  });
               }
            }
            catch (Exception ex)
            {
               TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessWaterMarkTrailingStop", _account.Broker.Name(), _moneyMachineSettings);
               if (GuiEnvironment.DevelopmentMode)
                  _journal.Write(_account, ex.ToString());
            }
            finally
            {
               // The only place this method clears the symbol from _exitingPositions.
               _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
            }
        }

    }
}
