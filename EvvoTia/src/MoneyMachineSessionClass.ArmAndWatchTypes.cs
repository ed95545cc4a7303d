/*
 * Nested helper types for the session: a copy-on-write list of armed strategies, a streaming
 * top-list subscription for each armed strategy, and plain holders of watch and entry state.
 * ArmList writes build a new array under a lock and swap it in, so reads scan one snapshot without
 * locking. TopListArm sends a streaming request built from the strategy's settings and picks a
 * sort column when metadata arrives. It stores each row batch and passes it on to the session's
 * custom-stop and auto-trade handling, then resends the request on disconnect. Callbacks are
 * checked against the current token by reference, so a cancelled request's callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia.BrokeragePlusV2;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        private sealed partial class ArmList : IReadOnlyList<EvvoTia.MoneyMachine.ArmedStrategy>
        {
            private readonly object _gate = new object();
            /// <summary>
            /// The array is never changed in place, only replaced whole, so a reader holding a
            /// reference sees fixed contents. It starts empty rather than null so lookups work
            /// before any Add.
            /// </summary>
            private volatile EvvoTia.MoneyMachine.ArmedStrategy[] _items = new EvvoTia.MoneyMachine.ArmedStrategy[0];

            public void Add(EvvoTia.MoneyMachine.ArmedStrategy item)
            {
                lock (_gate)
                {
                    // Copying rather than mutating leaves any scan of the old array undisturbed,
                    // at the price of an O(n) copy on every write.
                    var copy = _items.ToList();
                    copy.Add(item);
                    _items = copy.ToArray();
                }
            }

            public void Insert(int index, EvvoTia.MoneyMachine.ArmedStrategy item)
            {
                lock (_gate)
                {
                    var copy = _items.ToList();
                    // An out-of-range index throws from List.Insert before the assignment, so
                    // _items is left as it was.
                    copy.Insert(index, item);
                    _items = copy.ToArray();
                }
            }

            public bool Remove(EvvoTia.MoneyMachine.ArmedStrategy item)
            {
                lock (_gate)
                {
                    var copy = _items.ToList();
                    var removed = copy.Remove(item);
                    // List.Remove drops only the first equal entry; when nothing matched, the old
                    // array is kept and no copy is published.
                    if (removed) _items = copy.ToArray();
                    return removed;
                }
            }

            public void Clear()
            {
                lock (_gate)
                {
                    _items = new EvvoTia.MoneyMachine.ArmedStrategy[0];
                }
            }

            public bool Contains(EvvoTia.MoneyMachine.ArmedStrategy item)
            {
                // No lock is taken: the volatile field is read once and the search runs on that
                // snapshot.
                return Array.IndexOf(_items, item) >= 0;
            }

            public EvvoTia.MoneyMachine.ArmedStrategy Find(Predicate<EvvoTia.MoneyMachine.ArmedStrategy> match)
            {
                // Returns null when no entry matches.
                return Array.Find(_items, match);
            }

            public bool Exists(Predicate<EvvoTia.MoneyMachine.ArmedStrategy> match)
            {
                return Array.Exists(_items, match);
            }
        }

        private sealed class TopListArm : TopListRequest.Listener
        {
            private readonly MoneyMachineSessionClass _session;
            public readonly EvvoTia.MoneyMachine.ArmedStrategy Armed;
            public readonly string Config;
            public TopListRequest.Token Token;
            public ColumnInfo SortColumn;
            public List<RowData> Rows = new List<RowData>();

            public TopListArm(MoneyMachineSessionClass session,
                              EvvoTia.MoneyMachine.ArmedStrategy armed)
            {
                _session = session;
                Armed = armed;
                var s = armed.Settings;
                // Fills the placeholder in the settings' config with the filter code: config
                // "a[FILTER_CODE]b" with code "X" becomes "aXb". A null config gives an empty
                // string, and a null code simply removes the placeholder.
                Config = (s.Config ?? "").Replace("[FILTER_CODE]", s.FilterCode ?? "");
            }

            public void Start()
            {
                // Cancelling first means a repeated Start replaces the stream instead of leaving
                // two running.
                Stop();
                var settings = Armed.Settings;
                var request = new TopListRequest
                {
                    Collaborate = Config,
                    SaveToMru = false,
                    Streaming = true,
                    SkipMetaData = false,
                    OutsideMarketHours = true,
                    ResultCount = RECORD_COUNT
                };
                request.AddStandardRowDataColumns();
                // A blank filter code or custom stop code is skipped, so only the fixed columns
                // are requested.
                foreach (var code in new[] { "D_Symbol", "Price", settings.FilterCode, settings.CustomStopFilterCode })
                    if (!string.IsNullOrWhiteSpace(code)) request.AddExtraColumn(code);
                Token = request.Send(_session._sendManager, this, null);
            }

            public void Stop()
            {
                Token?.Cancel();
                Token = null;
            }

            void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
            {
                if (!ReferenceEquals(token, Token)) return;
                var code = Armed.Settings.FilterCode;
                var info = token.GetMetaData();
                // If no metadata arrives or no column matches, a numeric column is built from the
                // filter code. With a blank code and no match, SortColumn becomes null.
                var column = info?.Columns.FirstOrDefault(x => x.InternalCode == code);
                if (column == null && !string.IsNullOrWhiteSpace(code))
                    column = new ColumnInfo
                    {
                        InternalCode = code,
                        WireName = "c_" + code,
                        Description = code,
                        Format = "N"
                    };
                SortColumn = column;
                token.GetRequest().Collaborate = Config; // keep the collaborate slot in shape for the next send
            }

            void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                // A null batch is ignored, so the previous Rows stay in place.
                if (!ReferenceEquals(token, Token) || rows == null) return;
                try
                {
                    // Each batch replaces Rows whole; rows are not merged with earlier batches.
                    Rows = rows;
                    _session.NoteCustomStops(rows);
                    token.GetRequest().LastUpdate = DateTime.Now;
                    _session.ProcessDataForAutoTrades(null);
                }
                catch (Exception ex)
                {
                    CyleNia.Logging.TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.TopListArm.OnRowData");
                }
            }

            // Re-arm instead of going dark.
            void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
            {
                if (!ReferenceEquals(token, Token)) return;
                // The same request is resent and the new token replaces the old one, so later
                // callbacks on it pass the reference checks above.
                Token = token.GetRequest().Send(_session._sendManager, this, null);
            }
        }

        /// <summary>
        /// Holds the state of one price watch. The fields are set by the session and not used
        /// within this type.
        /// </summary>
        private sealed class CalrarelBargainWatch
        {
            public bool Short;
            public double Target;
            public decimal Shares;
            public MoneyMachineSettingsClass Strategy;
            /// <summary>
            /// Set to local time when the watch is created.
            /// </summary>
            public DateTime SetAt = DateTime.Now;
            public DateTime Until;
            public string SayAtHit;
            public string Rule;
            /// <summary>
            /// Volatile so that a flag set on one thread is seen by another without a lock.
            /// </summary>
            public volatile bool SendNow;
        }
        
        private sealed class CalrarelBarsHeld
        {
            public DateTime At;
            public List<TimoBar> Bars;
            public List<TimoBar> All;
        }

        private sealed class CalrarelLanePending
        {
            public TimoPullback.Read Read;
            public TimoPullback.Lane Lane;
            public DateTime At;
        }

        private sealed class CalrarelThirdsPlan
        {
            public decimal Shares;
            public decimal Dollars;
            public int Bought;
        }

        private sealed class CalrarelEntryFacts
        {
            public TimoTradeRecord Record;
            public string List;
            public bool Extended;
            public string Rule;
            public bool RecordOnly;
            /// <summary>
            /// The nullable values stay null when a fact is unknown, which keeps it apart from a
            /// real zero.
            /// </summary>
            public double? ChangePercent;
            public double? SpreadPercent;
            public double? Market15m;
            public double? MarketDay;
            public double? MinutesSinceOpen;
            public double? Last;
            public DateTime At;
        }

        private sealed class CalrarelRsWatch
        {
            public double Support;
            public double Resistance;
        }

        private sealed class CalrarelCoachWatch
        {
            public double? Limit;
            public bool Pullback;
            public string Coach;
            public DateTime Since;
        }
        
        private sealed class CalrarelFlipWatch
        {
            public double Entry;
            public double Exit;
            public double FlippedAt;
            public double Low;
            public DateTime ExitAt;
            public DateTime FlippedTime;
            public decimal Shares;
            /// <summary>
            /// The flags start false on a new watch until the session sets them.
            /// </summary>
            public bool Flipped;
            public bool Checked;
            public bool LongsOnlyNoted;
        }
    }
}
