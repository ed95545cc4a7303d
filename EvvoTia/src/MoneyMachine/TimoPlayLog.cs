using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// A written memory of everything Timo played, kept the same day on every user's machine.
    ///
    /// It matters because Timo's deals are random, and a hand that played something cannot play
    /// the same thing again - or even a near twin of it. With all Timo's hands on one day writing
    /// to one file they know what has been said, which gives variety instead of whatever happens
    /// to come first. It is just a file, so it needs no server and no network: every machine
    /// reads it, and the day starts again when the date does.
    /// </summary>
    internal static class TimoPlayLog
    {
        static readonly object Gate = new object();
        /// <summary>
        /// Read once, when the class is first touched, so every caller sees the same process start
        /// time.
        /// </summary>
        public static readonly DateTime ProcessStarted = SafeStart();

        /// <summary>Never throws. Opening the process start time can, when it is unreadable, and
        /// this sits in a static initializer where an exception is unrecoverable.</summary>
        private static DateTime SafeStart()
        {
            // Reading the start time can throw. The fallback then gives the time the class was
            // first touched rather than the real process start.
            try { return System.Diagnostics.Process.GetCurrentProcess().StartTime; }
            catch (Exception ex) { ex.ToString(); return DateTime.Now; }
        }

        /// <summary>
        /// One line of a day's plays file: when it was said, under which account, and the call
        /// text.
        /// </summary>
        public sealed class Play { public DateTime At; public string Account; public string Call; }

        /// <summary>
        /// Writes queue. Every Timo's own hands for a minute, and every player's here hands at
        /// once the first time the file is read each day, and every deal a screen position
        /// completes - all of it used to wait on the file, which is what was making Timo's
        /// clicking look sluggish and why the hands came back in such fast succession. There is one
        /// writer and it is single-threaded, so one edit's lines can stay together behind it.
        /// </summary>
        static readonly ConcurrentQueue<KeyValuePair<DateTime, KeyValuePair<string, string>>> Pending =
            new ConcurrentQueue<KeyValuePair<DateTime, KeyValuePair<string, string>>>();

        /// <summary>
        /// Kept in memory only, so the repeat check covers what this process has written since it
        /// started, not what other processes or machines wrote.
        /// </summary>
        static readonly TimoVariety.Guard Repeats = new TimoVariety.Guard();

        public static void Record(DateTime at, string account, string journalLine)
        {
            // An empty journal line is never queued, so it never wakes the writer.
            if (string.IsNullOrEmpty(journalLine)) return;
            // A null account is stored as "" so the day file and later account filters always see
            // a string.
            Pending.Enqueue(new KeyValuePair<DateTime, KeyValuePair<string, string>>(at, new KeyValuePair<string, string>(account ?? "", journalLine)));
            // Only the caller that moves the flag from 0 to 1 starts a writer. Every other caller
            // just leaves its line in the queue for the writer that is already running.
            if (Interlocked.CompareExchange(ref _writerRunning, 1, 0) == 0) Task.Run((Action)WriteQueued);
        }

        static int _writerRunning;

        /// <summary>
        /// One pass over the queue, and it keeps going until the queue is empty - so a burst that
        /// arrives while it is writing becomes one more pass rather than a second writer racing it.
        /// </summary>
        static void WriteQueued()
        {
            try
            {
                do
                {
                    // Lines are grouped by target file, so one pass makes one append per day file
                    // instead of one per line. A burst that spans midnight still splits correctly
                    // between the two days.
                    var byDay = new Dictionary<string, StringBuilder>();
                    KeyValuePair<DateTime, KeyValuePair<string, string>> next;
                    while (Pending.TryDequeue(out next))
                    {
                        string call = null;
                        try
                        {
                            // If TimoCalls.Call throws, call stays null and the line is dropped
                            // below instead of stopping the whole pass.
                            call = TimoCalls.Call(next.Value.Value, next.Key);
                        }
                        catch (Exception ex) { ex.ToString(); }
                        // A call that has already been said - the same card, the same filters, a
                        // couple of seconds later, because something refreshed that does not change
                        // his mind about deals - is not a detail but a loop, and a loop looks like
                        // puppet jerks. Only repeats are dropped, and only when the log is not the
                        // whole point, so the decision is what was really said.
                        if (call == null || !Repeats.Allow(next.Value.Key, next.Key, call, TimoCalls.IsEvent(next.Value.Value))) continue;
                        // The timestamp is written with the round-trip "o" format, which On parses
                        // back with RoundtripKind, so the DateTimeKind survives the file.
                        var line = new JObject
                        {
                            ["at"] = next.Key.ToString("o"),
                            ["account"] = next.Value.Key,
                            ["call"] = call
                        };
                        // The path comes from the play's own time, not the time of writing, so a
                        // line queued just before midnight still lands in that day's file.
                        string path = PathFor(next.Key);
                        StringBuilder lines;
                        if (!byDay.TryGetValue(path, out lines)) byDay[path] = lines = new StringBuilder();
                        // Each entry is one compact JSON object per line, which is the shape On
                        // expects when it reads lines back one at a time.
                        lines.Append(line.ToString(Formatting.None)).Append(Environment.NewLine);
                    }
                    foreach (var write in byDay)
                    {
                        try
                        {
                            // Gate is held around each append so reads and the other writers in
                            // this class never see a half-written block. A failed append loses
                            // only that file's block for this pass.
                            lock (Gate) File.AppendAllText(write.Key, write.Value.ToString());
                        }
                        catch (Exception ex) { ex.ToString(); }
                    }
                    // The flag is cleared before the queue is checked again. An item enqueued
                    // after the drain is then either picked up here, when this thread wins the
                    // flag back, or by a new writer that Record starts. Either way only one writer
                    // runs.
                    Interlocked.Exchange(ref _writerRunning, 0);
                } while (!Pending.IsEmpty && Interlocked.CompareExchange(ref _writerRunning, 1, 0) == 0);
            }
            catch (Exception ex)
            {
                ex.ToString();
                // If the pass fails outside the per-item catches, the flag is still cleared so the
                // next Record can start a writer again.
                Interlocked.Exchange(ref _writerRunning, 0);
            }
        }

        /// <summary>
        /// "Today" means this machine's local date.
        /// </summary>
        public static List<Play> Today(string account) { return On(DateTime.Now, account); }

        /// <summary>
        /// One day's lines, read back for one account, or for every account when none is given.
        /// A line that does not parse is skipped.
        /// </summary>
        public static List<Play> On(DateTime day, string account)
        {
            // Every failure, including a missing file, returns an empty or partial list. Callers
            // never see an exception.
            var result = new List<Play>();
            try
            {
                string path = PathFor(day);
                if (!File.Exists(path)) return result;
                string[] lines;
                // The file is read whole under Gate, then parsed outside it so the writer is not
                // held up.
                lock (Gate) lines = File.ReadAllLines(path);
                foreach (string raw in lines)
                {
                    try
                    {
                        var obj = JObject.Parse(raw);
                        // A line with no account reads as "", and it only matches when no account
                        // filter is given.
                        string who = (string)obj["account"] ?? "";
                        // A null or empty account means every account.
                        if (!string.IsNullOrEmpty(account) && who != account) continue;
                        result.Add(new Play
                        {
                            At = DateTime.Parse((string)obj["at"], null, System.Globalization.DateTimeStyles.RoundtripKind),
                            Account = who,
                            Call = (string)obj["call"]
                        });
                    }
                    catch (Exception ex) { ex.ToString(); }
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return result;
        }

        /// <summary>
        /// The most recent day that has Timo's hands on it, scanning back a week or so - because
        /// the app is sometimes not open in front of anyone over a weekend or a day off, and on
        /// those mornings today's file is empty. A leftover from days has to read as what it is.
        /// </summary>
        public static List<Play> LastDay(string account)
        {
            // Checks today and the ten days before it, eleven files in all, and stops at the first
            // day that has any matching line.
            for (int back = 0; back <= 10; back++)
            {
                var list = On(DateTime.Today.AddDays(-back), account);
                if (list.Count > 0) return list;
            }
            return new List<Play>();
        }

        /// <summary>
        /// The running tape, written beside the day's other files - so a restart inside a session,
        /// which would empty an in-memory list, does not empty the record it draws from.
        /// </summary>
        public static void RecordTape(string account, CalrarelTape.Sample s)
        {
            // A null sample is ignored. RecordTape writes directly, not through the queue, so it
            // holds Gate for the append.
            if (s == null) return;
            try
            {
                var line = new JObject
                {
                    ["at"] = s.At.ToString("o"),
                    ["account"] = account ?? "",
                    ["total"] = s.Total
                };
                // m5 is stored as given. m15 and day are rounded to one decimal, so 12.345 is
                // stored as 12.3.
                if (s.Market5m.HasValue) line["m5"] = s.Market5m.Value;
                if (s.Market15m.HasValue) line["m15"] = Math.Round(s.Market15m.Value, 1);
                if (s.MarketDay.HasValue) line["day"] = Math.Round(s.MarketDay.Value, 1);
                // The "by" object is written only when there is at least one symbol, and ReadTape
                // treats a missing "by" as an empty map.
                if (s.BySymbol != null && s.BySymbol.Count > 0)
                {
                    var by = new JObject();
                    // Per-symbol values are rounded to two decimals, so 3.14159 is stored as 3.14.
                    foreach (var kv in s.BySymbol) by[kv.Key] = Math.Round(kv.Value, 2);
                    line["by"] = by;
                }
                // The tape file is chosen by the sample's own date, not today's.
                lock (Gate) File.AppendAllText(TapePathFor(s.At), line.ToString(Formatting.None) + Environment.NewLine);
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>The most recent day that has a tape on it, scanning back from today on this
        /// machine's clock.</summary>
        public static List<CalrarelTape.Sample> LastTape(string account)
        {
            // Same eleven-day scan as LastDay, but the day counts when either the recorded tape or
            // the rebuilt tape has data.
            for (int back = 0; back <= 10; back++)
            {
                var list = TapeOn(DateTime.Today.AddDays(-back), account);
                if (list.Count > 0) return list;
            }
            return new List<CalrarelTape.Sample>();
        }

        static string TapePathFor(DateTime day, bool rebuilt = false)
        {
            // The tape sits in the same folder as the plays file. A recorded tape is
            // tape-yyyy-MM-dd.jsonl, and a rebuilt one is tape-yyyy-MM-dd-rebuilt.jsonl.
            return Path.Combine(Path.GetDirectoryName(PathFor(day)), "tape-" + day.ToString("yyyy-MM-dd") + (rebuilt ? "-rebuilt" : "") + ".jsonl");
        }

        /// <summary>
        /// The best tape available for a day.
        ///
        /// Each machine records its own, so the badger's closes only on the machines that ran all
        /// day with his badge up. A machine that opened late and closed again has left nothing
        /// to show, on what would otherwise be the busiest day he has been asked about. The
        /// rebuild is filled in afterwards from the account's own history, so it is only asked
        /// for when there is no recording at all - a partly recorded day is lower in the middle
        /// than it looks at the ends, which would bend the line with nobody's clicking behind it.
        /// </summary>
        public static List<CalrarelTape.Sample> TapeOn(DateTime day, string account)
        {
            var mine = RecordedTapeOn(day, account);
            // Two samples are the fewest that make a line. A recording with two or more always
            // wins over a rebuild, even when it covers only part of the day.
            if (mine.Count >= 2) return mine;
            var rebuilt = RebuiltTapeOn(day, account);
            // A single recorded sample is still returned when the rebuild has fewer than two, so a
            // caller can tell that a little was recorded.
            return rebuilt.Count >= 2 ? rebuilt : mine;
        }

        /// <summary>Only what this machine recorded itself, or nothing.</summary>
        public static List<CalrarelTape.Sample> RecordedTapeOn(DateTime day, string account)
        {
            return ReadTape(TapePathFor(day), account);
        }

        /// <summary>
        /// Only what was rebuilt from the account's own history by SavedTradesView's RebuildTape,
        /// and nothing from what any machine recorded about the day itself. The two are drawn
        /// together everywhere else, which is what shows a day that closed before this machine
        /// opened.
        /// </summary>
        public static List<CalrarelTape.Sample> RebuiltTapeOn(DateTime day, string account)
        {
            return ReadTape(TapePathFor(day, true), account);
        }

        /// <summary>
        /// Remembers only the last save in this process, so a restart writes the same extent once
        /// more.
        /// </summary>
        static string _lastRebuiltSaved;

        /// <summary>
        /// Stored the first time it is asked for, so the corner does not draw twice over a line
        /// that has already been answered for - and so Show Trades shows the same line Timo's
        /// corner drew from, rather than rebuilding its own out of keystrokes that miss earlier
        /// days.
        /// </summary>
        public static void SaveRebuiltTape(string account, List<CalrarelTape.Sample> tape)
        {
            // Fewer than two samples is not a line, and nothing is written. This also keeps
            // tape[0] and the last index safe below.
            if (tape == null || tape.Count < 2) return;
            // Same account, same extent - nothing new to write. The corner rebuilds from scratch
            // every time the page opens, and SavedTradesView builds its own the same afternoon,
            // so without this the two clobber each other's saved file over the same extent: the
            // corner redrawn on restart showed a different line than Show Trades had drawn,
            // with the same range in its header. A later, different extent is still written,
            // which is the point of having more than one machine to fill a day in.
            string key = account + "|" + tape.Count + "|" + tape[0].At.ToString("o") + "|" + tape[tape.Count - 1].At.ToString("o") + "|" + tape[tape.Count - 1].Total;
            // The key is set before the write. If the write fails, the same extent is not tried
            // again in this process.
            if (key == _lastRebuiltSaved) return;
            _lastRebuiltSaved = key;
            try
            {
                var lines = new StringBuilder();
                foreach (var s in tape)
                {
                    var line = new JObject
                    {
                        ["at"] = s.At.ToString("o"),
                        ["account"] = account ?? "",
                        ["total"] = s.Total
                    };
                    if (s.BySymbol != null && s.BySymbol.Count > 0)
                    {
                        var by = new JObject();
                        foreach (var kv in s.BySymbol) by[kv.Key] = Math.Round(kv.Value, 2);
                        line["by"] = by;
                    }
                    lines.Append(line.ToString(Formatting.None)).Append(Environment.NewLine);
                }
                // WriteAllText replaces the whole rebuilt file for that day. The day is taken from
                // the last sample, so a tape that crosses midnight is filed under its later day.
                lock (Gate) File.WriteAllText(TapePathFor(tape[tape.Count - 1].At, true), lines.ToString());
            }
            catch (Exception ex) { ex.ToString(); }
        }

        static string TradesPathFor(DateTime day)
        {
            return Path.Combine(Path.GetDirectoryName(PathFor(day)), "trades-" + day.ToString("yyyy-MM-dd") + ".jsonl");
        }

        /// <summary>
        /// What review reads back - today's within the loss-guard window, and every day after that
        /// on its own rather than as whatever happened to land today - so it is kept as it closed.
        /// The figures written to the play calls repeat in unspoken units and round prices off.
        /// </summary>
        public static void RecordTrade(string account, TimoReview.Trade trade)
        {
            if (trade == null) return;
            try
            {
                var line = trade.ToJson();
                line["account"] = account ?? "";
                // A trade with no exit time is filed under today's date.
                lock (Gate) File.AppendAllText(TradesPathFor(trade.ExitedAt ?? DateTime.Now), line.ToString(Formatting.None) + Environment.NewLine);
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Fills live in one file per account with no date in the name, so they pile up across
        /// days.
        /// </summary>
        static string CampaignPath(string account)
        {
            return Path.Combine(Folder(), "campaign-fills-" + account + ".jsonl");
        }

        /// <summary>
        /// Every fill recorded for the campaign, across days - the session is this minus the
        /// day before, so a crash or a reopen during a session of Timo's does not reset it.
        /// </summary>
        public static List<TimoCampaign.Fill> LoadCampaignFills(string account)
        {
            var list = new List<TimoCampaign.Fill>();
            try
            {
                string path = CampaignPath(account);
                lock (Gate)
                {
                    // The existence check and the read are both inside Gate, so an append cannot
                    // land between them.
                    if (!File.Exists(path)) return list;
                    foreach (var line in File.ReadAllLines(path))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        try
                        {
                            var o = JObject.Parse(line);
                            list.Add(new TimoCampaign.Fill
                            {
                                Symbol = (string)o["symbol"],
                                IsBuy = (bool)o["buy"],
                                Shares = (double)o["shares"],
                                Price = (double)o["price"],
                                M5 = (double?)o["m5"],
                                M15 = (double?)o["m15"],
                                MDay = (double?)o["mday"],
                                At = (DateTime)o["at"],
                                Kind = (string)o["kind"] ?? "fill"
                            });
                        }
                        catch (Exception ex) { ex.ToString(); }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return list;
        }

        public static void AppendCampaignFills(string account, IEnumerable<TimoCampaign.Fill> fills)
        {
            try
            {
                var sb = new StringBuilder();
                foreach (var f in fills)
                    sb.Append(new JObject
                    {
                        ["symbol"] = f.Symbol, ["buy"] = f.IsBuy, ["shares"] = f.Shares,
                        ["price"] = f.Price, ["at"] = f.At, ["kind"] = f.Kind,
                        ["m5"] = f.M5, ["m15"] = f.M15, ["mday"] = f.MDay
                    }.ToString(Formatting.None)).Append(Environment.NewLine);
                // An empty sequence writes nothing, so the file is not created just to stay empty.
                if (sb.Length > 0) lock (Gate) File.AppendAllText(CampaignPath(account), sb.ToString());
            }
            catch (Exception ex) { ex.ToString(); }
        }

        static string ExitWatchPath(string account)
        {
            // Exit watches are per day and per account, so yesterday's file is never read today.
            return Path.Combine(Folder(), "exit-watch-" + DateTime.Today.ToString("yyyy-MM-dd") + "-" + account + ".json");
        }
        public static Dictionary<string, TimoExitWatch.Row> LoadExitWatch(string account)
        {
            // Keys are case-insensitive, and a later row with the same KeyOf key replaces an
            // earlier one.
            var w = new Dictionary<string, TimoExitWatch.Row>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string path = ExitWatchPath(account);
                lock (Gate)
                {
                    if (!File.Exists(path)) return w;
                    // A file that deserializes to null gives an empty map. Rows with no symbol are
                    // dropped.
                    foreach (var r in JsonConvert.DeserializeObject<List<TimoExitWatch.Row>>(File.ReadAllText(path)) ?? new List<TimoExitWatch.Row>())
                        if (r != null && !string.IsNullOrEmpty(r.Symbol)) w[TimoExitWatch.KeyOf(r.Symbol, r.ExitAt)] = r;
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return w;
        }
        public static void SaveExitWatch(string account, IEnumerable<TimoExitWatch.Row> rows)
        {
            try
            {
                string json = JsonConvert.SerializeObject(new List<TimoExitWatch.Row>(rows), Formatting.Indented);
                // The whole list is rewritten each time, so the file always holds just the latest
                // set.
                lock (Gate) File.WriteAllText(ExitWatchPath(account), json);
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Today's closed trades for one account, read back out of today's trades file - what is
        /// in the file right now, nothing cached. Lines without an exit are skipped.
        /// </summary>
        public static List<MoneyMachineLossLimits.SavedTrade> LoadTradesToday(string account)
        {
            var list = new List<MoneyMachineLossLimits.SavedTrade>();
            try
            {
                // Always today's trades file on this machine's clock, read from disk on each call.
                string path = TradesPathFor(DateTime.Today);
                lock (Gate)
                {
                    if (!File.Exists(path)) return list;
                    foreach (var raw in File.ReadAllLines(path))
                    {
                        if (string.IsNullOrWhiteSpace(raw)) continue;
                        try
                        {
                            var o = JObject.Parse(raw);
                            // The account must match, ignoring case. A line with no account never
                            // matches a non-null account.
                            if (!string.Equals((string)o["account"], account, StringComparison.OrdinalIgnoreCase)) continue;
                            // Trades without an exit time are still open and are left out.
                            if (o["out"] == null) continue;
                            list.Add(new MoneyMachineLossLimits.SavedTrade
                            {
                                Symbol = (string)o["symbol"],
                                In = (DateTime)o["in"],
                                Out = (DateTime)o["out"],
                                Profit = (double)o["profit"],
                                Short = (bool?)o["short"] ?? false,
                                Exit = (double?)o["exit"] ?? 0,
                                Why = (string)o["why"]
                            });
                        }
                        catch (Exception ex) { ex.ToString(); }
                    }
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return list;
        }

        static string LossCheckPath(string account)
        {
            // One file per account per day. A missing file, or one that does not parse, reads as
            // 0.
            return Path.Combine(Folder(), "loss-check-" + account + "-" + DateTime.Today.ToString("yyyy-MM-dd") + ".txt");
        }
        public static decimal LoadLossCheck(string account)
        {
            try
            {
                string path = LossCheckPath(account);
                decimal v;
                // Parsed with the invariant culture because SaveLossCheck writes it that way. A
                // comma-decimal locale would misread "1.5" otherwise.
                if (File.Exists(path) && decimal.TryParse(File.ReadAllText(path).Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out v)) return v;
            }
            catch (Exception ex) { ex.ToString(); }
            return 0m;
        }
        public static void SaveLossCheck(string account, decimal raisedTo)
        {
            // The file holds a bare decimal, for example "250.75", written with the invariant
            // culture.
            try { File.WriteAllText(LossCheckPath(account), raisedTo.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// A closed trade that belongs to the person sitting at the computer rather than to Timo,
        /// written beside his own so Timo's clicking count stays about Timo - his count charts how
        /// busy he was, and the proof he had quiet half hours. The account's real profit, though, is
        /// everything that landed in it, and it was readable from nowhere: the account's own ledger
        /// keeps a rolling two hours, so a trade closed this morning was gone by the afternoon - and
        /// once pruned it could not even be shown, because a trade had to have an exit to enter the
        /// saved record.
        /// </summary>
        public static void RecordPersonTrade(string account, TimoReview.Trade trade)
        {
            if (trade == null) return;
            try
            {
                DateTime day = (trade.ExitedAt ?? DateTime.Now);
                string path = Path.Combine(Path.GetDirectoryName(PathFor(day)), "person-trades-" + day.ToString("yyyy-MM-dd") + ".jsonl");
                // The key is accurate to the second of entry. For example, AAPL entered at
                // 09:31:05 becomes "AAPL@<yyyyMMdd>093105", so two entries of one symbol in the
                // same second share a key.
                string key = trade.Symbol + "@" + trade.EnteredAt.ToString("yyyyMMddHHmmss");
                lock (Gate)
                {
                    // A restart handles the journal's entries again, so a trade already written
                    // under its key is not written a second time.
                    if (File.Exists(path) && File.ReadAllText(path).Contains("\"" + key + "\"")) return;
                    var line = trade.ToJson();
                    line["account"] = account ?? "";
                    line["person"] = true;
                    line["key"] = key;
                    File.AppendAllText(path, line.ToString(Newtonsoft.Json.Formatting.None) + Environment.NewLine);
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>A flush's own example order, kept as Timo's reminder of what the trouble looked
        /// like. One per kind and order per day keeps the file to a few lines however many rounds
        /// he ran; a reminder every round would bury the one line he marks.</summary>
        public static void RecordFlushExample(DateTime day, string id, string kind, Newtonsoft.Json.Linq.JObject line)
        {
            if (line == null || string.IsNullOrEmpty(id)) return;
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(PathFor(day)),
                    "flush-examples-" + day.ToString("yyyy-MM-dd") + ".jsonl");
                // The search text assumes the serialized line has "kind" directly before "id",
                // with no spaces. A line that is shaped differently never matches, and it is
                // appended each time.
                string key = "\"kind\":\"" + kind + "\",\"id\":\"" + id + "\"";
                lock (Gate)
                {
                    // At most one line per kind and id per day file, checked and appended under
                    // one Gate hold.
                    if (File.Exists(path) && File.ReadAllText(path).Contains(key)) return;
                    File.AppendAllText(path, line.ToString(Newtonsoft.Json.Formatting.None) + Environment.NewLine);
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>A day's closed trades back out of the file RecordTrade writes, with the legs of
        /// one trade folded together - so a report opened after the restart sees what was said
        /// before it, not only what came after.</summary>
        public static List<TimoReview.Trade> TradesOn(DateTime day, string account)
        {
            var list = new List<TimoReview.Trade>();
            try
            {
                string path = TradesPathFor(day);
                if (!File.Exists(path)) return list;
                string[] lines;
                lock (Gate) lines = File.ReadAllLines(path);
                var objects = new List<JObject>();
                foreach (string raw in lines)
                {
                    try
                    {
                        var obj = JObject.Parse(raw);
                        // With an empty account filter, every line is kept, including lines with
                        // no account.
                        if (!string.IsNullOrEmpty(account))
                        {
                            // A line with no account is from before the file belonged to one.
                            string who = (string)obj["account"] ?? "";
                            if (who != account) continue;
                        }
                        objects.Add(obj);
                    }
                    catch (Exception ex) { ex.ToString(); }
                }
                // The legs are folded together only after filtering, so only the chosen account's
                // lines are combined. Folded objects that do not parse are dropped.
                foreach (JObject folded in TimoReview.FoldLegs(objects))
                {
                    var t = TimoReview.Trade.Parse(folded);
                    if (t != null) list.Add(t);
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return list;
        }

        /// <summary>The most recent day that has Timo's trades on it, scanning back a week or so -
        /// because the app is not running every day, and an empty report beside a live one is worse
        /// than an older one named for what it is. Anything shown as older names its date.</summary>
        public static List<TimoReview.Trade> LastTrades(string account, out DateTime day)
        {
            // Eleven days back, as in LastDay. The out day names the date that was found.
            for (int back = 0; back <= 10; back++)
            {
                day = DateTime.Today.AddDays(-back);
                var list = TradesOn(day, account);
                if (list.Count > 0) return list;
            }
            // When nothing is found, day is set to today and an empty list is returned.
            day = DateTime.Today;
            return new List<TimoReview.Trade>();
        }

        static List<CalrarelTape.Sample> ReadTape(string path, string account)
        {
            var list = new List<CalrarelTape.Sample>();
            try
            {
                if (!File.Exists(path)) return list;
                string[] lines;
                lock (Gate) lines = File.ReadAllLines(path);
                foreach (string raw in lines)
                {
                    try
                    {
                        var obj = JObject.Parse(raw);
                        // A sample with no account only matches when no account filter is given.
                        if (!string.IsNullOrEmpty(account) && ((string)obj["account"] ?? "") != account) continue;
                        var s = new CalrarelTape.Sample
                        {
                            At = DateTime.Parse((string)obj["at"], null, System.Globalization.DateTimeStyles.RoundtripKind),
                            Total = (double)obj["total"],
                            Market5m = obj["m5"] == null ? (double?)null : (double?)obj["m5"],
                            Market15m = obj["m15"] == null ? (double?)null : (double?)obj["m15"],
                            MarketDay = obj["day"] == null ? (double?)null : (double?)obj["day"]
                        };
                        var by = obj["by"] as JObject;
                        if (by != null) foreach (var kv in by) s.BySymbol[kv.Key] = (double)kv.Value;
                        list.Add(s);
                    }
                    catch (Exception ex) { ex.ToString(); }
                }
            }
            catch (Exception ex) { ex.ToString(); }
            return list;
        }

        /// <summary>
        /// Removes every written line of someone's deals, and the exit states for it, without losing
        /// anyone else's - nothing is deleted outright, the lines are moved into an archive beside
        /// the logs. This exists because an account's written history is the single thing that made
        /// Timo's talk sound off: a prompt read the person's own activity as snap decisions, and the
        /// closed-trade text turned one conviction into a spree and then read it back as loss chasing.
        /// Wiping the account found at the other end of the same track changes nothing but the past -
        /// the live windows read the account's live journal and a fresh ledger, so the now is exactly
        /// what it was, and nothing that happens afterwards reads any of what was wiped.
        /// </summary>
        public static int ForgetAccount(string account)
        {
            // A blank account returns 0 without touching any file, so an empty name can never
            // match lines that have no account.
            if (string.IsNullOrWhiteSpace(account)) return 0;
            int moved = 0;
            try
            {
                string root = Path.GetDirectoryName(PathFor(DateTime.Now));
                // Each forget gets its own archive folder, stamped to the second. Two forgets
                // within one second share a folder, and AppendAllLines adds the lines to the same
                // files.
                string archive = Path.Combine(root, "archive", Safe(account) + "-reset-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                lock (Gate)
                {
                    // Every .jsonl file in the folder is scanned, of any day or kind, but not the
                    // campaign-fills file's peers in other folders.
                    foreach (string file in Directory.GetFiles(root, "*.jsonl"))
                    {
                        var keep = new List<string>();
                        var gone = new List<string>();
                        foreach (string raw in File.ReadAllLines(file))
                        {
                            string who = null;
                            try { who = (string)JObject.Parse(raw)["account"]; }
                            catch (Exception ex) { ex.ToString(); }
                            // A line that does not parse, or has no account, gives a null who and
                            // is always kept.
                            if (string.Equals(who, account, StringComparison.OrdinalIgnoreCase)) gone.Add(raw);
                            else keep.Add(raw);
                        }
                        // A file with no matching lines is left as it is, so no archive folder is
                        // created for nothing.
                        if (gone.Count == 0) continue;
                        Directory.CreateDirectory(archive);
                        // The archived lines are appended before the original is rewritten. A
                        // failure between the two steps leaves the lines in both places rather
                        // than in neither.
                        File.AppendAllLines(Path.Combine(archive, Path.GetFileName(file)), gone);
                        // A file left with no lines is deleted rather than kept empty.
                        if (keep.Count == 0) File.Delete(file); else File.WriteAllLines(file, keep);
                        moved += gone.Count;
                    }
                    // The exit-state files are the same belief arriving the other way: a record of
                    // something Timo thought is old by the time anyone reads it.
                    foreach (string file in Directory.GetFiles(root, "exits-*-" + Safe(account) + ".json"))
                    {
                        // The wildcard also matches longer names that end the same way. Only exact
                        // lengths are kept: for account "bob" that is 17 + 3 + 5 = 25 characters,
                        // so a file for "jim-bob" is skipped.
                        if (Path.GetFileName(file).Length != "exits-yyyy-MM-dd-".Length + Safe(account).Length + ".json".Length) continue;
                        Directory.CreateDirectory(archive);
                        File.Move(file, Path.Combine(archive, Path.GetFileName(file)));
                    }
                    // Exit states that are queued but not yet written are dropped too, so the
                    // delayed writer cannot put the file back after the move.
                    foreach (string key in new List<string>(PendingExitStates.Keys))
                        if (key.EndsWith("-" + Safe(account) + ".json", StringComparison.OrdinalIgnoreCase))
                        { string drop; PendingExitStates.TryRemove(key, out drop); }
                }
                // A handoff left for this account is a promise about money the next login would
                // inherit without sending - cleared with the rest of what is written under that name.
                var settings = BrokeragePlusV2Settings.Instance;
                // The handoff is matched as "|account|" anywhere in the setting. On a match, the
                // whole setting is cleared, not just this account's part.
                if (!string.IsNullOrEmpty(settings.TimoOvernight) && settings.TimoOvernight.IndexOf("|" + account + "|", StringComparison.OrdinalIgnoreCase) >= 0)
                { settings.TimoOvernight = ""; settings.Save(); }
                // Runs after the file work, and also after a failure in that work, because the
                // catch sits outside it.
                TimoSessionMark.Begin(true);
            }
            catch (Exception ex) { ex.ToString(); }
            return moved;
        }

        static string Safe(string name)
        {
            // Every character that is not allowed in a file name becomes '_', so the same account
            // always maps to the same file name.
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        public static string LastAccount()
        {
            var plays = LastDay("");
            // The account of the last line in the most recent day that has plays. Returns null
            // when none of the last eleven days have any.
            return plays.Count > 0 ? plays[plays.Count - 1].Account : null;
        }

        /// <summary>Both directions sat on screen at once, all day, with no side recorded to tell
        /// which one a given line's activity belonged to. This is the closest thing there is to
        /// knowing - which side's last exit's span runs over the quiet - with Long's underlying
        /// to Short's by nature, which is right about a hand Timo means to leave up and wrong
        /// about one that is about to become a trade.</summary>
        static string SidePath(string account, DateTime day)
        {
            return Path.Combine(Path.GetDirectoryName(PathFor(day)), "side-" + day.ToString("yyyy-MM-dd") + "-" + Safe(account ?? "") + ".txt");
        }

        public static void RecordSide(string account, bool isShort, DateTime at)
        {
            // The file is overwritten each time, so only the latest side of the day is kept. The
            // format is "short|<time>" or "long|<time>".
            try { File.WriteAllText(SidePath(account, at.Date), (isShort ? "short" : "long") + "|" + at.ToString("o")); }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Key true means short. Returns null when the file is missing, cannot be parsed, or was
        /// stamped on another date.
        /// </summary>
        public static KeyValuePair<bool, DateTime>? SideToday(string account)
        {
            try
            {
                string path = SidePath(account, DateTime.Today);
                if (!File.Exists(path)) return null;
                var parts = File.ReadAllText(path).Trim().Split('|');
                DateTime at;
                // The time is parsed with RoundtripKind to match the "o" format it was written in.
                if (2 != parts.Length || !DateTime.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out at)) return null;
                // A side recorded yesterday is not one recorded today.
                return at.Date == DateTime.Today ? new KeyValuePair<bool, DateTime>("short" == parts[0], at) : (KeyValuePair<bool, DateTime>?)null;
            }
            catch (Exception ex) { ex.ToString(); return null; }
        }

        static string ExitStatePath(string account, DateTime day)
        {
            return Path.Combine(Path.GetDirectoryName(PathFor(day)), "exits-" + day.ToString("yyyy-MM-dd") + "-" + Safe(account ?? "") + ".json");
        }

        /// <summary>
        /// Written on the same account's file as the day's trades rather than per machine, for the
        /// same reason RecordTrade is: a restart mid-day on ANY machine must see what the day's exits
        /// were and where Timo was quoting all morning - under the old scheme he missed the one he
        /// sent before his own restart, and wrote checked turning negative on another machine.
        ///
        /// Only the file IO is deferred, never the frame-pace caller: a hand can change several times
        /// in quick succession, and each overwrote the last one's pending string before the file got
        /// it - so what landed in the file was whatever the writer's wakeup got to after the LAST
        /// set, which was a state the round had already left. A queue written whole, newest set per
        /// path, lands every state the hand actually held without this call ever waiting on a file.
        /// </summary>
        public static void RecordExitStates(string account, IDictionary<string, TimoExitState.Record> records)
        {
            try
            {
                // Only the newest text per file path is kept. A second call before the write
                // replaces the first call's text.
                PendingExitStates[ExitStatePath(account, DateTime.Today)] = TimoExitState.Write(records);
                // The first call starts a delayed writer. Later calls inside the delay only update
                // the pending text.
                if (Interlocked.CompareExchange(ref _exitWriterRunning, 1, 0) == 0)
                    System.Threading.Tasks.Task.Delay(ExitStateDelayMs).ContinueWith(_ => WriteExitStates());
            }
            catch (Exception ex) { ex.ToString(); }
        }

        static int _exitWriterRunning;
        /// <summary>
        /// Calls that arrive within 750 ms share one write.
        /// </summary>
        const int ExitStateDelayMs = 750;

        static void WriteExitStates()
        {
            try
            {
                do
                {
                    foreach (var key in new List<string>(PendingExitStates.Keys))
                    {
                        string text;
                        // TryRemove takes the text out before writing. A new set that arrives
                        // during the write goes back into the map and is caught by the loop check.
                        if (!PendingExitStates.TryRemove(key, out text)) continue;
                        // Through a temp file and a replace, the shape the same-day files always
                        // used: the guard's health read opens this file, and a restart mid-day
                        // reads it - truncate-then-write would let either see it empty and take
                        // the day as sound, which is exactly the signal a bad round ends on.
                        try
                        {
                            string tmp = key + ".tmp";
                            File.WriteAllText(tmp, text);
                            // File.Replace needs an existing target, so a first write uses Move
                            // instead.
                            if (File.Exists(key)) File.Replace(tmp, key, null);
                            else File.Move(tmp, key);
                        }
                        catch (Exception ex) { ex.ToString(); }
                    }
                    // Cleared before the emptiness check, for the same reason as the plays
                    // writer's flag.
                    Interlocked.Exchange(ref _exitWriterRunning, 0);
                }
                while (!PendingExitStates.IsEmpty && Interlocked.CompareExchange(ref _exitWriterRunning, 1, 0) == 0);
            }
            catch (Exception ex) { ex.ToString(); Interlocked.Exchange(ref _exitWriterRunning, 0); }
        }

        /// <summary>
        /// Paths are compared ignoring case, matching the Windows file system.
        /// </summary>
        static readonly ConcurrentDictionary<string, string> PendingExitStates = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static Dictionary<string, TimoExitState.Record> ExitStatesToday(string account)
        {
            try
            {
                string path = ExitStatePath(account, DateTime.Today);
                string pending;
                // Text that is still pending is newer than the file, so it is read first.
                if (PendingExitStates.TryGetValue(path, out pending)) return TimoExitState.Read(pending);
                return File.Exists(path) ? TimoExitState.Read(File.ReadAllText(path)) : new Dictionary<string, TimoExitState.Record>(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex) { ex.ToString(); return new Dictionary<string, TimoExitState.Record>(StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>The day's files, for finding them through Windows Explorer.</summary>
        public static string Folder()
        {
            return Path.GetDirectoryName(PathFor(DateTime.Today));
        }

        static string PathFor(DateTime day)
        {
            // EldeLioGUI keeps its own data folder, and everything this extension writes sits in
            // it - so the file that is said to hold all of Timo's plays has to be NAMED one of
            // those, never reconstructed from wherever the extension happens to be loaded from.
            string root = string.IsNullOrEmpty(GuiEnvironment.DataDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                : GuiEnvironment.DataDirectory;
            string dir = Path.Combine(root, "TImo");
            // Creating the folder on every path lookup means no caller has to ensure the folder
            // exists before writing.
            Directory.CreateDirectory(dir);
            // One plays file per local day. The other day files are placed beside it by taking
            // this path's folder.
            return Path.Combine(dir, "plays-" + day.ToString("yyyy-MM-dd") + ".jsonl");
        }
    }
}
