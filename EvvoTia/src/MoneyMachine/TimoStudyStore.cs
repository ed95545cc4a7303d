/*
 * Builds, stores and reloads a per-day study of the bot's trading for one account. Gather
 * assembles inputs from the play-log trades file, the play-log records file, in-memory session
 * trades, a caller's price source, the robot journal files or the in-memory journal, and the
 * play-log tape. Run passes those inputs to TimoStudy.Study, adds a coach finding and hands the
 * result to Save. Save writes a per-account file and, when TimoStudy.KeepsTheDay agrees, the
 * shared day file, which Load then reconciles through TimoStudy.Pick. Exceptions are caught
 * throughout and become null or empty results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine
{
    // Timo's own study, built after each run from what the bot kept 
    // anyway. The engine is BrokeragePlusV2.TimoStudy. What is 
    // gathered here is plumbing: the day's trades, the Play Log, the 
    // session's in-memory roundtrips.
    internal static class TimoStudyStore
    {
        /// <summary>
        /// Save's write, read and second write run under this lock, and so does every study read
        /// through Locked, so a reader never sees Save's files partway through.
        /// </summary>
        private static readonly object Gate = new object();

        public static TimoStudy.Result Run(DateTime day, string account, List<CalrarelTrade> sessionTrades, Func<string, double?> lastPrice, DateTime end, bool live = false)
        {
            try
            {
                // Live is set before Save so that the saved JSON carries it, and MorningDay later
                // reads it back.
                var result = TimoStudy.Study(Gather(day, account, sessionTrades, lastPrice, end));
                if (result != null) result.Live = live;
                // The coach step has its own try, so a coach failure still lets the study be saved
                // and returned.
                try
                {
                    // A coach row with no account matches any account, and a call with no account
                    // matches every row; otherwise the match ignores case, so "A" matches "a".
                    var finding = TimoCoach.Finding(TimoCoachStore.Day(day).Where(r => string.IsNullOrEmpty(r.account) || string.IsNullOrEmpty(account) || string.Equals(r.account, account, StringComparison.OrdinalIgnoreCase)));
                    if (result != null && finding != null) result.Findings.Add(finding);
                }
                catch (Exception exception) { exception.ToString(); }
                Save(result);
                return result;
            }
            catch (Exception exception) { exception.ToString(); return null; }
        }

        public static TimoMorning.Day MorningDay(DateTime today, string lastLive)
        {
            // The search starts at yesterday and walks back at most five calendar days, and the
            // first day with study trades or a runner entry wins.
            for (var back = 1; back <= 5; back++)
            {
                var day = today.Date.AddDays(-back);
                // Backfilling comes before loading, so a day whose trades file holds more trades
                // than its saved study is studied again first.
                if (!string.IsNullOrEmpty(lastLive)) StudyIfMissing(day, lastLive, true);
                var result = Load(day, lastLive);
                var dayKey = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                var book = TimoRunnerStore.Book().Runners;
                // The runner is the book entry for this day. Its index gives RunnerNumber = at +
                // 1, so the first entry is number 1; with no runner at is -1 and RunnerNumber is
                // 0.
                var at = book.FindIndex(r => r != null && r.Day == dayKey);
                var runner = at >= 0 ? book[at] : null;
                // A day with no traded study and no runner, such as a weekend, is skipped.
                if ((result == null || result.TradeCount <= 0) && runner == null) continue;
                // The lesson is the first titled finding whose kind is not runner, coach or day.
                var lesson = result?.Findings?.FirstOrDefault(f => f != null && !string.IsNullOrWhiteSpace(f.Title) && "runner" != f.Kind && "coach" != f.Kind && "day" != f.Kind);
                return new TimoMorning.Day
                {
                    On = day,
                    Account = result == null ? null : result.Live ? "your live account" : TimoTradeRecord.LabelFor(result.Account, "your account"),
                    Trades = result?.TradeCount ?? 0,
                    Net = result?.Net ?? 0,
                    Lesson = lesson?.Title,
                    Runner = runner?.Symbol,
                    RunnerUpFromOpen = runner?.UpFromOpen,
                    RunnerNumber = at + 1,
                    RunnerLiked = runner?.Liked ?? false
                };
            }
            return null;
        }

        // Backfill the study from the trades Timo actually took that 
        // day. If the saved study already covers them, leave it alone.
        public static TimoStudy.Result StudyIfMissing(DateTime day, string account, bool live)
        {
            try
            {
                if (string.IsNullOrEmpty(account)) return null;
                // The per-account file is read directly here, not the merged result that Load
                // returns.
                var have = Locked(PathFor(day, account));
                var records = TradesFile(day, account).Count;
                // For example, three trades in the file and a saved TradeCount of 3 returns the
                // saved study, while a saved count of 2 triggers a new study. With no trades in
                // the file, whatever is saved (possibly null) is returned.
                if (records == 0 || (have != null && have.TradeCount >= records)) return have;
                // No session trades and no price source are passed, so backfilled trades carry no
                // Last price, and End is the current time.
                return Run(day, account, null, null, DateTime.Now, live);
            }
            catch (Exception exception)
            {
                exception.ToString();
                return null;
            }
        }

        // Everything the day held. The files are the truth. Memory covers a gap (for example 
        // a write failure) so a trade in the P&L is not missed in the study.
        public static TimoStudy.Inputs Gather(DateTime day, string account, List<CalrarelTrade> sessionTrades, Func<string, double?> lastPrice, DateTime end)
        {
            var input = new TimoStudy.Inputs { Day = day.Date, Account = account ?? "", End = end };
            // The file trades go in first, so the session-trade dedup below measures against them.
            input.Trades.AddRange(TradesFile(day, account));
            try
            {
                var file = Path.Combine(TimoPlayLog.Folder(), "records-" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".jsonl");
                if (File.Exists(file)) foreach (var line in ReadShared(file))
                {
                    try
                    {
                        var record = JObject.Parse(line);
                        // Only entry-phase records that carry a non-null stock.rd value are used.
                        if (!string.Equals("in", (string)record["phase"]) || record["stock"]?["rd"] == null || record["stock"]["rd"].Type == JTokenType.Null) continue;
                        var at = Time((string)record["in"]);
                        // Every trade of the same symbol entered within one minute of the record's
                        // in time gets this RangePlace; when several records match one trade, the
                        // last one read wins.
                        foreach (var t in input.Trades.Where(x => string.Equals(x.Symbol, (string)record["symbol"], StringComparison.OrdinalIgnoreCase) && Math.Abs((x.In - at).TotalMinutes) < 1)) t.RangePlace = (double)record["stock"]["rd"];
                    }
                    catch (Exception exception) { exception.ToString(); }
                }
            }
            catch (Exception exception) { exception.ToString(); }
            foreach (var t in sessionTrades ?? new List<CalrarelTrade>())
            {
                // A session trade counts only when it is closed, has an exit price and an exit
                // time, and that exit falls on the studied day.
                if (t == null || t.Open || !t.Exit.HasValue || !t.ExitedAt.HasValue || t.ExitedAt.Value.Date != day.Date) continue;
                // A session trade already in the file is skipped: same symbol, entry price within
                // 0.0001 and entry time within five minutes. For example, a file trade at 10.25
                // entered 9:31 hides a session trade at 10.25 entered 9:34.
                if (input.Trades.Any(x => string.Equals(x.Symbol, t.Symbol, StringComparison.OrdinalIgnoreCase) && Math.Abs(x.Entry - t.Entry) < 0.0001 && Math.Abs((x.In - t.EnteredAt).TotalMinutes) < 5)) continue;
                input.Trades.Add(new TimoStudy.Trade { Symbol = t.Symbol, Short = t.Short, Shares = t.Shares, Entry = t.Entry, Exit = t.Exit, In = t.EnteredAt, Out = t.ExitedAt, Profit = t.Profit, Why = t.Why });
            }
            foreach (var t in input.Trades)
            {
                double? last = null;
                // A failing price lookup only leaves that symbol without a Last price, and a price
                // that is zero or below is not stored either.
                try { last = lastPrice == null ? null : lastPrice(t.Symbol); } catch (Exception exception) { exception.ToString(); }
                if (last.HasValue && last.Value > 0) t.Last = last;
            }
            input.Journal = JournalFile(day, account);
            // When no journal file lines exist, the in-memory journal is used instead: non-routine
            // lines from the same date whose account matches, with a null account compared as "".
            if (input.Journal.Count == 0) input.Journal = MoneyMachineJournalLog.Since(0).Where(l => !l.Routine && l.At.Date == day.Date && string.Equals(l.Account, account ?? "", StringComparison.OrdinalIgnoreCase)).Select(l => new TimoStudy.Line { At = l.At, Text = l.Text }).ToList();
            // The tape keeps only each sample's time and total.
            input.Tape = TimoPlayLog.TapeOn(day, account ?? "").Select(s => new KeyValuePair<DateTime, double>(s.At, s.Total)).ToList();
            return input;
        }

        // Stocks already in this account and day, for one-time-each at the door.
        public static HashSet<string> TradedSymbols(DateTime day, string account)
        {
            // The set ignores case, so "aapl" and "AAPL" count as one symbol.
            var symbols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var file = Path.Combine(TimoPlayLog.Folder(), "trades-" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".jsonl");
                if (!File.Exists(file)) return symbols;
                foreach (var line in ReadShared(file))
                {
                    try
                    {
                        var row = JObject.Parse(line);
                        // With an account given, a row with no account field is compared as "" and
                        // skipped; with no account, every row counts.
                        if (!string.IsNullOrEmpty(account) && !string.Equals((string)row["account"] ?? "", account, StringComparison.OrdinalIgnoreCase)) continue;
                        var symbol = (string)row["symbol"];
                        if (!string.IsNullOrEmpty(symbol)) symbols.Add(symbol);
                    }
                    catch (Exception exception) { exception.ToString(); }
                }
            }
            catch (Exception exception) { exception.ToString(); }
            return symbols;
        }

        // The day's closed trades in this account, legs folded, each trade once.
        private static List<TimoStudy.Trade> TradesFile(DateTime day, string account)
        {
            var list = new List<TimoStudy.Trade>();
            try
            {
                var file = Path.Combine(TimoPlayLog.Folder(), "trades-" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".jsonl");
                if (!File.Exists(file)) return list;
                var rows = new List<JObject>();
                foreach (var line in ReadShared(file))
                {
                    try
                    {
                        var row = JObject.Parse(line);
                        // This uses the same account filter as TradedSymbols.
                        if (!string.IsNullOrEmpty(account) && !string.Equals((string)row["account"] ?? "", account, StringComparison.OrdinalIgnoreCase)) continue;
                        rows.Add(row);
                    }
                    catch (Exception exception) { exception.ToString(); }
                }
                // Legs are folded before the closed check, so only the folded row needs an exit
                // and an out time.
                foreach (var row in TimoReview.FoldLegs(rows))
                    try
                    {
                        // Rows without both exit and out are treated as still open and left out.
                        if (row["exit"] == null || row["out"] == null) continue;
                        list.Add(new TimoStudy.Trade
                        {
                            Symbol = (string)row["symbol"],
                            Short = (bool?)row["short"] ?? false,
                            Shares = (double?)row["shares"] ?? 0,
                            Entry = (double?)row["entry"] ?? 0,
                            Exit = (double?)row["exit"],
                            In = Time((string)row["in"]),
                            Out = Time((string)row["out"]),
                            Profit = (double?)row["profit"] ?? 0,
                            Why = (string)row["why"],
                            Extended = (bool?)row["extended"]
                        });
                    }
                    catch (Exception exception) { exception.ToString(); }
            }
            catch (Exception exception) { exception.ToString(); }
            // The selectors given to OnceEach are symbol, entry time, exit time (falling back to
            // entry time), side and reason.
            return MoneyMachineLossLimits.OnceEach(list, t => t.Symbol, t => t.In, t => t.Out ?? t.In, t => t.Short, t => t.Why);
        }

        private static List<TimoStudy.Line> JournalFile(DateTime day, string account)
        {
            var list = new List<TimoStudy.Line>();
            // With no account the list stays empty, which sends Gather to the in-memory journal.
            if (string.IsNullOrEmpty(account)) return list;
            try
            {
                // The robotlogs folder sits under GuiEnvironment.DataDirectory, or under the
                // Personal folder plus the product's data folder when that directory is empty.
                var main = Path.Combine(string.IsNullOrEmpty(GuiEnvironment.DataDirectory) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductIdentity.Current.DataFolderOrClassic) : GuiEnvironment.DataDirectory, "robotlogs");
                if (!Directory.Exists(main)) return list;
                // Every journal file whose name starts with this day's date is read, so one day
                // can span several files.
                foreach (var file in Directory.GetFiles(main, "BPlusV2Journal_" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "*.log"))
                    list.AddRange(TimoStudy.ReadJournal(ReadShared(file), day, account));
            }
            catch (Exception exception) { exception.ToString(); }
            // Lines from several files are concatenated, so they are ordered by time here.
            return list.OrderBy(l => l.At).ToList();
        }

        private static IEnumerable<string> ReadShared(string path)
        {
            var lines = new List<string>();
            // Sharing ReadWrite and Delete lets the file be read while another process keeps it
            // open for writing. Open failures throw to the caller's catch.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null) lines.Add(line);
            }
            // All lines are buffered before returning, so the stream is closed by the time the
            // caller iterates.
            return lines;
        }

        /// <summary>
        /// RoundtripKind keeps the kind that the string states, so a trailing Z yields a UTC value.
        /// A null or malformed string throws, and callers catch that.
        /// </summary>
        private static DateTime Time(string s) { return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }

        /// <summary>
        /// This is the shared day file, with no account in its name.
        /// </summary>
        public static string PathFor(DateTime day) { return Path.Combine(TimoPlayLog.Folder(), "study-" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".json"); }

        // Per account: the two modes do not erase each other's study.
        public static string PathFor(DateTime day, string account)
        {
            // Each account gets its own file beside the shared one, for example
            // study-<day>-U1_2.json for account "U1/2".
            return string.IsNullOrEmpty(account)
                ? PathFor(day)
                : Path.Combine(TimoPlayLog.Folder(), "study-" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-" + Safe(account) + ".json");
        }

        private static string Safe(string name)
        {
            // Each character that is not valid in a file name becomes an underscore.
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        public static void Save(TimoStudy.Result result)
        {
            if (result == null) return;
            try
            {
                // Result.Day must be exactly yyyy-MM-dd; otherwise the exception is caught and
                // nothing is written.
                var day = DateTime.ParseExact(result.Day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var json = JsonConvert.SerializeObject(result, Formatting.Indented);
                lock (Gate)
                {
                    // The account file is overwritten unconditionally whenever the result names an
                    // account.
                    if (!string.IsNullOrEmpty(result.Account)) File.WriteAllText(PathFor(day, result.Account), json);
                    // The shared file is read inside the same lock, so no other Save can change it
                    // between this read and the write below.
                    var kept = Read(PathFor(day));
                    // TimoStudy.KeepsTheDay decides whether this result replaces the shared day
                    // file.
                    if (TimoStudy.KeepsTheDay(kept, result))
                    {
                        var runner = kept?.Findings?.FirstOrDefault(x => x != null && "runner" == x.Kind);
                        // A runner finding in the old shared file is carried into the result when
                        // the result lacks one. This changes the caller's result object, and the
                        // account file written above does not contain it.
                        if (runner != null && !result.Findings.Any(x => x != null && "runner" == x.Kind)) { result.Findings.Add(runner); json = JsonConvert.SerializeObject(result, Formatting.Indented); }
                        File.WriteAllText(PathFor(day), json);
                    }
                }
            }
            catch (Exception exception) { exception.ToString(); }
        }

        // The account Timo asked for and the day's study; Pick chooses between them.
        public static TimoStudy.Result Load(DateTime day, string account = null)
        {
            try
            {
                // Without an account only the shared file is read, and own is null.
                var own = string.IsNullOrEmpty(account) ? null : Locked(PathFor(day, account));
                var day1 = Locked(PathFor(day));
                // TimoStudy.Pick reconciles the account study with the shared day study.
                return TimoStudy.Pick(own, day1);
            }
            catch (Exception exception) { exception.ToString(); return null; }
        }

        private static TimoStudy.Result Locked(string path) { lock (Gate) return Read(path); }

        private static TimoStudy.Result Read(string path)
        {
            if (!File.Exists(path)) return null;
            // A missing or unreadable file yields null rather than an exception.
            try { return JsonConvert.DeserializeObject<TimoStudy.Result>(File.ReadAllText(path)); }
            catch (Exception exception) { exception.ToString(); return null; }
        }
    }
}
