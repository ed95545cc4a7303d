/*
 * Keeps a per-strategy log of closed round trips in memory and in an append-only CSV under BP2's
 * local folder. The constructor loads the file once. Add appends to both the list and the file,
 * and For totals the in-memory list by strategy id. Read and write failures go to the supplied log
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyleNia.TIProGUI.FirstRunV2;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What each automated strategy has actually done.  Every round trip is kept as one line in
    /// strategy-trades.csv in BP2's local folder, with the strategy's own id, so a rename never loses a
    /// trade.  Times are written as yyyy-MM-dd HH:mm:ss, numbers in the invariant culture.
    /// </summary>
    internal class StrategyHistory
    {
        /// <summary>
        /// Column order here must match both the fields joined in Add and the indexes read in Load.
        /// </summary>
        private const string Header = "closed,strategy_id,strategy,account,symbol,shares,entry,exit,profit";

        private static string StoreDir => FirstRunSandbox.LocalFolder("BPlusV2");
        private static string TradesFile => Path.Combine(StoreDir, "strategy-trades.csv");

        /// <summary>
        /// Holds every loaded and added trade; For reads only this list, never the file.
        /// </summary>
        private readonly List<Trade> _trades = new List<Trade>();
        private readonly Action<string> _log;

        public StrategyHistory(Action<string> log)
        {
            // A null logger becomes a no-op so later calls need no null check.
            _log = log ?? delegate { };
            Load();
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(TradesFile)) return;
                // Skip(1) drops the header row that Add writes when it creates the file.
                foreach (var line in File.ReadAllLines(TradesFile).Skip(1))
                {
                    var f = line.Split(',');
                    // Short lines are skipped; extra fields beyond the ninth are ignored.
                    if (f.Length < 9) continue;
                    // Rows whose time does not parse are skipped whole; the invariant culture
                    // reads the yyyy-MM-dd HH:mm:ss form Add writes.
                    if (!DateTime.TryParse(f[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out var closed)) continue;

                    _trades.Add(new Trade
                    {
                        Closed = closed,
                        StrategyId = f[1],
                        StrategyName = f[2],
                        Account = f[3],
                        Symbol = f[4],
                        Shares = Number(f[5]),
                        Entry = Number(f[6]),
                        Exit = Number(f[7]),
                        Profit = Number(f[8]),
                    });
                }
            }
            catch (Exception e) { _log("Strategies: couldn't read the trade history - " + e.Message); }
        }

        /// <summary>
        /// Unparsable text counts as 0 rather than dropping the row.
        /// </summary>
        private static decimal Number(string text) =>
            decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0m;

        /// <summary>
        /// Null becomes empty and commas become spaces, so "A,B" is stored as "A B" and the nine
        /// columns stay in place.
        /// </summary>
        private static string Clean(string text) => (text ?? "").Replace(",", " ");

        public void Add(TradingStrategy strategy, string account, string symbol, decimal shares, decimal entry, decimal exit, decimal profit)
        {
            // A null strategy records nothing.
            if (strategy == null) return;

            var trade = new Trade
            {
                Closed = DateTime.Now,
                StrategyId = strategy.Id,
                StrategyName = Clean(strategy.Name),
                Account = Clean(account),
                Symbol = Clean(symbol),
                Shares = Math.Abs(shares),
                Entry = entry,
                Exit = exit,
                Profit = profit,
            };
            // Added before the write, so a trade whose save fails still counts for this session
            // but is gone after a restart.
            _trades.Add(trade);

            try
            {
                Directory.CreateDirectory(StoreDir);
                // Checked before appending, so the header is written only when the file is new.
                var fresh = !File.Exists(TradesFile);
                var line = string.Join(",",
                    new[]
                    {
                        trade.Closed.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        trade.StrategyId, trade.StrategyName, trade.Account, trade.Symbol,
                        trade.Shares.ToString(CultureInfo.InvariantCulture),
                        trade.Entry.ToString(CultureInfo.InvariantCulture),
                        trade.Exit.ToString(CultureInfo.InvariantCulture),
                        trade.Profit.ToString(CultureInfo.InvariantCulture),
                    });
                File.AppendAllText(TradesFile, (fresh ? Header + Environment.NewLine : "") + line + Environment.NewLine);
            }
            catch (Exception e) { _log("Strategies: couldn't save a trade to the history - " + e.Message); }
        }

        public Record For(TradingStrategy strategy)
        {
            var record = new Record();
            // A strategy without an id gets an all-zero record.
            if (strategy == null || string.IsNullOrEmpty(strategy.Id)) return record;

            foreach (var trade in _trades.Where(t => t.StrategyId == strategy.Id))
            {
                record.Trades++;
                record.Profit += trade.Profit;

                // Trades with zero profit count toward Trades and Profit but are neither wins nor
                // losses.
                if (trade.Profit > 0)
                {
                    record.Wins++;
                    record.WinTotal += trade.Profit;
                }
                else if (trade.Profit < 0)
                {
                    record.Losses++;
                    record.LossTotal += trade.Profit;
                }

                // The default check lets the first trade seen set FirstTrade; LastTrade needs no
                // such check since any real time exceeds the default.
                if (record.FirstTrade == default(DateTime) || trade.Closed < record.FirstTrade) record.FirstTrade = trade.Closed;
                if (trade.Closed > record.LastTrade) record.LastTrade = trade.Closed;
            }

            return record;
        }

        internal sealed class Trade
        {
            public DateTime Closed;
            public string StrategyId, StrategyName, Account, Symbol;
            public decimal Shares, Entry, Exit, Profit;
        }

        /// <summary>What a strategy's round trips add up to - the win rate is winners over winners and
        /// losers.</summary>
        internal sealed class Record
        {
            public int Trades, Wins, Losses;
            public decimal Profit, WinTotal, LossTotal;
            public DateTime FirstTrade, LastTrade;

            /// <summary>
            /// Breakeven trades are left out: 3 wins, 1 loss and 2 breakevens give 3 / 4 = 0.75.
            /// </summary>
            public double WinRate => Wins + Losses == 0 ? 0 : (double)Wins / (Wins + Losses);
            public decimal AverageWin => Wins == 0 ? 0 : WinTotal / Wins;
            /// <summary>
            /// LossTotal adds negative profits, so losses of -50 and -30 give an AverageLoss of
            /// -40.
            /// </summary>
            public decimal AverageLoss => Losses == 0 ? 0 : LossTotal / Losses;
        }
    }
}
