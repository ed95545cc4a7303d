/*
 * Keeps the account's own fills in an in-memory list mirrored by a CSV file in a local folder,
 * with a key set that turns away repeats. The constructor loads the file once, skipping the header
 * and any malformed line and dropping fills older than KeepDays; it rewrites the file only when
 * some were dropped. Add appends one line per accepted fill, and Forget rewrites the whole file
 * without one account's fills. Disk errors are logged, never thrown, so memory can hold fills the
 * file lacks; For reads only from memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyleNia.TIProGUI.FirstRunV2;

namespace EvvoTia.BrokeragePlusV2
{
    // The fills we ourselves bought and sold, kept on disk.  A reconnect can re-deliver
    // our own fills: the exec id is what stops them counting twice.
    internal class FillHistory
    {
        /// <summary>
        /// Field order must match both Line and the indexes Load reads; Load skips the first line
        /// without checking it.
        /// </summary>
        private const string Header = "filled,account,symbol,buy,shares,price,exec_id";
        private const int KeepDays = 400;

        internal sealed class Fill
        {
            public DateTime Filled;
            public string Account;
            public string Symbol;
            public string ExecId;
            public bool Buy;
            public decimal Shares;
            public double Price;
        }

        private readonly List<Fill> _fills = new List<Fill>();
        /// <summary>
        /// Holds Key(fill) for every fill in _fills; Load, Add and Forget keep the two in step.
        /// </summary>
        private readonly HashSet<string> _keys = new HashSet<string>();
        private readonly Action<string> _log;

        private static string StoreDir
        {
            get { return FirstRunSandbox.LocalFolder("BPlusV2"); }
        }

        private static string FillsFile
        {
            get { return Path.Combine(StoreDir, "fills.csv"); }
        }

        public FillHistory(Action<string> log)
        {
            // A null log becomes a no-op, so the _log calls need no null check.
            _log = log ?? delegate { };
            Load();
        }

        private void Load()
        {
            try
            {
                // No file yet simply means an empty history.
                if (!File.Exists(FillsFile)) return;
                bool tidy = false;
                DateTime oldest = DateTime.Now.AddDays(-KeepDays);
                // Lines are split on every comma, which is why Add passes text fields through
                // Clean.
                foreach (string line in File.ReadAllLines(FillsFile).Skip(1))
                {
                    string[] f = line.Split(',');
                    DateTime when;
                    // A line with fewer than seven fields or an unreadable time is skipped, and
                    // disappears at the next rewrite.
                    if (f.Length < 7 || !DateTime.TryParse(f[0], CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out when))
                        continue;
                    // A stale fill isn't kept but marks the file for tidying.
                    if (when < oldest)
                    {
                        tidy = true;
                        continue;
                    }
                    Fill fill = new Fill
                    {
                        Filled = when, Account = f[1], Symbol = f[2], Buy = f[3] == "1",
                        Shares = Number(f[4]), Price = (double)Number(f[5]), ExecId = f[6],
                    };
                    // If two lines share a key, only the first is kept.
                    if (_keys.Add(Key(fill))) _fills.Add(fill);
                }
                // Only stale fills trigger a rewrite; bad or repeated lines alone leave the file
                // as it is.
                if (tidy) Rewrite();
            }
            catch (Exception ex)
            {
                // A failure partway leaves whatever was loaded before it.
                _log("Chart: couldn't read the fill history - " + ex.Message);
            }
        }

        private void Rewrite()
        {
            try
            {
                Directory.CreateDirectory(StoreDir);
                File.WriteAllLines(FillsFile, new[] { Header }.Concat(_fills.Select(Line)));
            }
            catch (Exception ex)
            {
                _log("Chart: couldn't tidy the fill history - " + ex.Message);
            }
        }

        private static decimal Number(string text)
        {
            decimal value;
            // Unreadable text gives 0 rather than skipping the line, e.g. "abc" shares loads as 0.
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                ? value
                : 0;
        }

        private static string Clean(string text)
        {
            // Null becomes empty, and commas become spaces so a field can't split the line, e.g.
            // "Acct,1" is stored as "Acct 1".
            return (text ?? "").Replace(",", " ");
        }

        private static string Key(Fill fill)
        {
            // The exec id is the key when present; otherwise it is time to the second, account,
            // symbol, shares and price joined by "|". The buy flag is in neither.
            return string.IsNullOrEmpty(fill.ExecId)
                ? string.Join("|", fill.Filled.ToString("s"), fill.Account, fill.Symbol,
                    fill.Shares.ToString(CultureInfo.InvariantCulture),
                    fill.Price.ToString(CultureInfo.InvariantCulture))
                : fill.ExecId;
        }

        private static string Line(Fill fill)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            // The time is written to the second in invariant culture, the form Load's TryParse
            // reads back.
            return string.Join(",",
                fill.Filled.ToString("yyyy-MM-dd HH:mm:ss", inv),
                fill.Account,
                fill.Symbol,
                fill.Buy ? "1" : "0",
                fill.Shares.ToString(inv),
                fill.Price.ToString(inv),
                fill.ExecId ?? "");
        }

        public void Add(TradeExecution execution)
        {
            // An execution with no price or an unset fill time is ignored.
            if (execution == null || execution.Price <= 0 || execution.FillTime == default(DateTime)) return;
            string account = Clean(execution.AccountName);
            string symbol = Clean(execution.Symbol);
            // A symbol is required; an empty account is accepted.
            if (string.IsNullOrEmpty(symbol)) return;

            Fill fill = new Fill
            {
                Filled = execution.FillTime,
                Account = account,
                Symbol = symbol,
                Buy = execution.IsBuy,
                Shares = Math.Abs(execution.Shares),
                Price = execution.Price,
                ExecId = Clean(execution.ExecId),
            };
            // A repeated key stores and writes nothing.
            if (!_keys.Add(Key(fill))) return;
            _fills.Add(fill);

            try
            {
                Directory.CreateDirectory(StoreDir);
                // The header goes in only when this append creates the file.
                bool fresh = !File.Exists(FillsFile);
                File.AppendAllText(FillsFile,
                    (fresh ? Header + Environment.NewLine : "") + Line(fill) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                _log("Chart: couldn't save a fill to the history - " + ex.Message);
            }
        }

        // A removed account's fills are dropped, so a new holder of the seat doesn't
        // inherit them.
        public int Forget(string account)
        {
            // Cleaned like stored names, so "A,B" matches a fill saved as "A B".
            string wanted = Clean(account);
            if (string.IsNullOrEmpty(wanted)) return 0;
            List<Fill> dropped = _fills.Where(f => f.Account == wanted).ToList();
            if (dropped.Count == 0) return 0;
            // Keys are released so the same fills could be added again later.
            foreach (Fill fill in dropped) _keys.Remove(Key(fill));
            _fills.RemoveAll(f => f.Account == wanted);
            try
            {
                Directory.CreateDirectory(StoreDir);
                File.WriteAllLines(FillsFile, new[] { Header }.Concat(_fills.Select(Line)));
            }
            catch (Exception ex)
            {
                _log("Chart: couldn't rewrite the fill history - " + ex.Message);
            }
            // Returns 0 without touching the file when no fill matched.
            return dropped.Count;
        }

        // account = null is every account's fills of that symbol.
        public List<Fill> For(string symbol, string account, DateTime from)
        {
            if (string.IsNullOrEmpty(symbol)) return new List<Fill>();
            string wanted = Clean(account);
            // The symbol match is exact and case-sensitive after Clean; from is inclusive. An
            // empty account matches only fills with an empty account, unlike null.
            return _fills.Where(f => f.Symbol == Clean(symbol) && f.Filled >= from &&
                (account == null || f.Account == wanted)).ToList();
        }
    }
}
