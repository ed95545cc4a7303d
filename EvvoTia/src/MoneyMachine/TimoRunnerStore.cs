/*
 * Keeps a book of runners in runners.json beside the play log, with one record per mover per day
 * holding the values true while it moved, cached in memory behind one lock. Listen hooks OnFound
 * to the mover finder; each mover with a fingerprint is added to a copy of the book, written out,
 * and the copy becomes the cache. Only the first record for a day and symbol goes on to be liked,
 * written into that day's study and spoken. LikeAll catches up on runners whose like had failed.
 * While the file is unreadable, writers stop and readers see an empty book.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI.EndOfDayV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Every day Timo learns what a runner looks like.
    ///
    /// At the moment a mover is recorded he takes its fingerprint — the values that were true
    /// while it was moving — and stores it, one small record per runner per day.
    /// </summary>
    internal static class TimoRunnerStore
    {
        private static readonly object Gate = new object();
        private static TimoRunnerBook _book;

        public static string PathFor()
        {
            return Path.Combine(TimoPlayLog.Folder(), "runners.json");
        }

        public static TimoRunnerBook Book()
        {
            // Readers get an empty book, not cached, while runners.json cannot be read.
            try { return Stored(); }
            catch (Exception ex) { ex.ToString(); return new TimoRunnerBook(); }
        }

        /// <summary>
        /// The book as stored; throws while runners.json is there but cannot be read, so nothing
        /// is written over it.
        /// </summary>
        private static TimoRunnerBook Stored()
        {
            lock (Gate)
            {
                if (_book != null) return _book;
                try
                {
                    string path = PathFor();
                    if (File.Exists(path))
                    {
                        _book = JsonConvert.DeserializeObject<TimoRunnerBook>(File.ReadAllText(path));
                        // A file that deserializes to null counts as unreadable, so it is neither
                        // cached nor written over.
                        if (_book == null) throw new InvalidDataException("runners.json could not be read.");
                    }
                }
                catch (Exception ex) { ex.ToString(); _book = null; throw; }
                // A missing file yields an empty book rather than null; an unreadable one throws and
                // is not cached, so the next call reads it again.
                return _book ?? (_book = new TimoRunnerBook());
            }
        }

        /// <summary>
        /// Likes every runner in the book that is not liked yet.
        /// </summary>
        public static void LikeAll()
        {
            try
            {
                lock (Gate)
                {
                    TimoRunnerBook book = Stored();
                    bool changed = false;
                    // The list is copied first because the loop changes the runners it walks.
                    foreach (TimoRunnerBook.Runner runner in book.Runners.Where(x => x != null && !x.Liked).ToList())
                    {
                        // A runner whose like fails stays unliked, so the next LikeAll tries it
                        // again.
                        if (!TimoHeart.Like(runner.Symbol)) continue;
                        runner.Liked = true;
                        changed = true;
                    }
                    // The file is rewritten only when at least one like succeeded.
                    if (changed) File.WriteAllText(PathFor(), JsonConvert.SerializeObject(book, Formatting.Indented));
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        public static void Listen()
        {
            // Removing before adding keeps repeated calls to Listen from delivering each mover
            // twice.
            EodMoverFinder.Found -= OnFound;
            EodMoverFinder.Found += OnFound;
        }

        private static void OnFound(EodMover mover)
        {
            try
            {
                // A mover with no fingerprint has nothing to learn from and is skipped.
                if (mover == null || mover.Fingerprint == null || mover.Fingerprint.Count == 0) return;

                TimoRunnerBook.Runner runner = new TimoRunnerBook.Runner
                {
                    Day = mover.SessionDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    Symbol = mover.Symbol,
                    UpFromOpen = mover.UpFromOpen,
                    StartAt = mover.Start == null ? (DateTime?)null : mover.Start.At,
                    StartPrice = mover.Start == null ? (double?)null : mover.Start.Price,
                    Fingerprint = new Dictionary<string, double>(mover.Fingerprint, StringComparer.OrdinalIgnoreCase)
                };

                bool already;
                int total;
                string line;
                lock (Gate)
                {
                    // The list is copied so that a failed write leaves the cached book unchanged;
                    // the cache is swapped only after the file is written.
                    TimoRunnerBook book = new TimoRunnerBook { Runners = new List<TimoRunnerBook.Runner>(Stored().Runners) };
                    // This is checked before Add, so a repeat of the same day and symbol still
                    // goes through Add and the write but is not liked, studied or spoken again.
                    already = book.Runners.Any(x => x != null
                                                    && x.Day == runner.Day
                                                    && string.Equals(x.Symbol, runner.Symbol, StringComparison.OrdinalIgnoreCase));
                    // When Add declines the runner, nothing is written and nothing is said.
                    if (!book.Add(runner)) return;
                    total = book.Runners.Count;

                    File.WriteAllText(PathFor(), JsonConvert.SerializeObject(book, Formatting.Indented));
                    _book = book;
                }

                if (already) return;

                if (TimoHeart.Like(runner.Symbol))
                {
                    lock (Gate)
                    {
                        // Book returns an empty book if the file cannot be read, in which case no
                        // record is found and nothing is written.
                        TimoRunnerBook book = Book();
                        TimoRunnerBook.Runner kept = book.Runners.FirstOrDefault(x => x != null
                                                                                      && x.Day == runner.Day
                                                                                      && string.Equals(x.Symbol, runner.Symbol, StringComparison.OrdinalIgnoreCase));
                        if (kept != null)
                        {
                            kept.Liked = true;
                            File.WriteAllText(PathFor(), JsonConvert.SerializeObject(book, Formatting.Indented));
                        }
                    }
                }

                line = TimoRunnerBook.LearnedLine(runner, total);
                // The line spoken and the line kept in the study are the same text.
                Study(mover.SessionDay, runner.Symbol, line);

                // TimoSession may return null, and then nothing is spoken.
                try { BrokeragePlusV2View.TimoSession()?.TimoSay(line); }
                catch (Exception ex) { ex.ToString(); }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        private static void Study(DateTime day, string symbol, string line)
        {
            TimoStudy.Result prior = TimoStudyStore.Load(day, null);
            // With no study saved for that day, the runner is not added to one.
            if (prior == null) return;

            // Any earlier runner finding is removed first, so a day's study holds only the latest
            // runner.
            prior.Findings.RemoveAll(f => f != null && "runner" == f.Kind);
            prior.Findings.Add(new TimoStudy.Finding { Kind = "runner", Title = "Today's runner: " + symbol, Text = line, Spoken = line });
            TimoStudyStore.Save(prior);
        }
    }
}
