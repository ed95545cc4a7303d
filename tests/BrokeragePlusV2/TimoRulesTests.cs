using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo's rules: the market's side, the short refusals and sizes under the tuning, the
    /// review's suggestions, the stops held at the broker, the scale-out, and the Money Machine's
    /// arming rules.
    /// </summary>
    public class TimoRulesTests
    {
        [Fact]
        public void TheSideFlipsOnTheMetersOnlyOutsideTheCalmPeriod()
        {
            DateTime now = new DateTime(2026, 3, 2, 11, 0, 0);
            DateTime longAgo = now.AddHours(-1);
            Assert.Null(TimoTide.Decide(false, 30, null, now, longAgo));
            // The last flip was five minutes ago, which is inside the calm period, so these
            // readings decide no side.
            Assert.Null(TimoTide.Decide(false, 30, 20, now, now.AddMinutes(-5)));
            Assert.True(TimoTide.Decide(false, 45, 35, now, longAgo));
            // Without a day reading only the hard turn starts shorts.
            Assert.Null(TimoTide.Decide(false, null, 35, now, longAgo));
            Assert.True(TimoTide.Decide(false, 70, 29, now, longAgo, 34));
            // From the true side, with no day reading, 60 turns the side back while 50 leaves it
            // unchanged.
            Assert.False(TimoTide.Decide(true, null, 60, now, longAgo));
            Assert.Null(TimoTide.Decide(true, null, 50, now, longAgo));
        }

        [Fact]
        public void ShortsAndSizesFollowTheTuningInForce()
        {
            // TimoTuning.Current is shared static state. It is restored in finally so the tuned
            // values never reach other tests.
            TimoTuning saved = TimoTuning.Current;
            try
            {
                // With no tuning set the built-in values apply, and the checks below pin them.
                TimoTuning.Current = null;
                Assert.Equal(TimoMatrix.WhyNot.ShortTooCheap, TimoTide.ShortRefusal(4, -1, false));
                Assert.Equal(TimoMatrix.WhyNot.ShortHaltedToday, TimoTide.ShortRefusal(10, -1, true));
                Assert.Equal(TimoMatrix.WhyNot.ShortNotFalling, TimoTide.ShortRefusal(10, null, false));
                Assert.Null(TimoTide.ShortRefusal(10, -1, false, 3));
                Assert.Equal(1M, TimoTide.ReviewSizeFactor(2, false, 10));
                Assert.True(TimoTide.Extended(-30));
                Assert.False(TimoTide.LockNow(100, 101, false, false));
                Assert.True(TimoTide.LockNow(100, 98.5, true, false));
                // A volatile name needs the lock level times its scale.
                Assert.False(TimoTide.LockNow(100, 104, false, false, TimoTide.VolScale(30)));

                TimoTuning tuned = TimoTuning.Defaults();
                tuned.EarlyShortMinPrice = 12;
                tuned.EarlyShortMinutes = 15;
                tuned.HalfSizeUnderPrice = 3;
                tuned.HalfSizeAgainstTide = 1;
                tuned.ExtendedPercent = 20;
                TimoTuning.Current = tuned;
                // Price 10 is under EarlyShortMinPrice 12 and 3 is under EarlyShortMinutes 15, so
                // the short is too early; at 20 it is allowed.
                Assert.Equal(TimoMatrix.WhyNot.ShortTooEarly, TimoTide.ShortRefusal(10, -1, false, 3));
                Assert.Null(TimoTide.ShortRefusal(10, -1, false, 20));
                // Price 2 is under HalfSizeUnderPrice 3, so the size halves.
                Assert.Equal(0.5M, TimoTide.ReviewSizeFactor(2, false, 70));
                Assert.Equal(0.5M, TimoTide.ReviewSizeFactor(10, true, 65));
                Assert.Equal(1M, TimoTide.ReviewSizeFactor(10, true, 50));
                // A move of -20 meets an ExtendedPercent of 20, so the limit is inclusive and
                // counts falls.
                Assert.True(TimoTide.Extended(-20));
            }
            finally
            {
                TimoTuning.Current = saved;
            }
        }

        /// <summary>
        /// Every trade is 100 shares closed for the same reason, "stop", which the suggestion's Why
        /// is checked against.
        /// </summary>
        private static TimoReview.Trade Trade(string symbol, bool isShort, double entry, double profit)
        {
            return new TimoReview.Trade { Symbol = symbol, Short = isShort, Entry = entry, Shares = 100, Profit = profit, Why = "stop" };
        }

        [Fact]
        public void TheReviewSuggestsTheFloorThatWouldHaveSavedTheMost()
        {
            var trades = new List<TimoReview.Trade>
            {
                Trade("AAA", true, 6.5, -30),
                Trade("BBB", true, 7.2, -20),
                Trade("CCC", true, 12, 50),
                Trade("DDD", false, 30, 0.5),
            };
            TimoReview.Result result = TimoReview.Review(trades);
            Assert.Equal(4, result.Count);
            // There are four trades, but only CCC wins and only AAA and BBB lose; DDD's 0.5 profit
            // counts as neither.
            Assert.Single(result.Winners);
            Assert.Equal(2, result.Losers.Count);
            // Raising the short floor from 5 to 8 would have skipped AAA at 6.5 and BBB at 7.2,
            // saving their 30 + 20 = 50 dollars, while CCC at 12 still trades.
            TimoReview.Suggestion floor = Assert.Single(result.Suggestions);
            Assert.Equal("ShortMinPrice", floor.Key);
            Assert.Equal(5, floor.From);
            Assert.Equal(8, floor.To);
            Assert.Equal(50, floor.Dollars);
            Assert.Contains(floor.Why, result.Lost);

            // One loser is a one-off, not a pattern; an empty day has nothing to suggest.
            Assert.Empty(TimoReview.Review(trades.Skip(1)).Suggestions);
            // A null list gives a result with no suggestions rather than an error.
            Assert.Empty(TimoReview.Review(null).Suggestions);
        }

        [Fact]
        public void StopsAtTheBrokerArePlacedMovedAndCanceledToMatchWhatIsHeld()
        {
            var held = new List<CalrarelExitRules.Held>
            {
                new CalrarelExitRules.Held { Symbol = "AAPL", Shares = 100, Stop = 50, Last = 55 },
                new CalrarelExitRules.Held { Symbol = "MSFT", Short = true, Shares = 50, Stop = 20, Last = 19, Overnight = true },
                new CalrarelExitRules.Held { Symbol = "TSLA", Shares = 10, Stop = 30, Last = 29 },
                new CalrarelExitRules.Held { Symbol = "NVDA", Shares = 10, Stop = 90, Last = 100 },
            };
            // Guard 1 matches AAPL despite its case, guard 2 repeats it, and guard 3 covers a
            // symbol that is not held.
            var guards = new List<CalrarelExitRules.Guard>
            {
                new CalrarelExitRules.Guard { Id = "1", Symbol = "aapl", Shares = 100, Stop = 49.90m, Tif = "DAY" },
                new CalrarelExitRules.Guard { Id = "2", Symbol = "AAPL", Shares = 100, Stop = 49.90m, Tif = "DAY" },
                new CalrarelExitRules.Guard { Id = "3", Symbol = "XYZ", Shares = 5, Stop = 9m, Tif = "DAY" },
            };
            // The broker's counts decide the size: AAPL holds 80 there, not the 100 on record, and
            // MSFT's -50 is the short.
            var broker = new Dictionary<string, decimal> { { "AAPL", 80 }, { "MSFT", -50 }, { "TSLA", 10 }, { "NVDA", 10 } };

            List<CalrarelExitRules.Step> steps = CalrarelExitRules.Plan(CalrarelExitRules.WhenIStop.Protect, held, guards, broker, true, new[] { "NVDA" });
            // The duplicate AAPL guard is cancelled, and so is the guard for XYZ, which nothing
            // holds.
            Assert.Equal(new[] { "2", "3" }, steps.Where(s => s.Kind == CalrarelExitRules.StepKind.Cancel).Select(s => s.Id).ToArray());
            CalrarelExitRules.Step moved = Assert.Single(steps, s => s.Kind == CalrarelExitRules.StepKind.Move);
            Assert.Equal("1", moved.Id);
            // The kept AAPL guard is resized to the broker's 80 shares.
            Assert.Equal(80m, moved.Shares);
            // Only MSFT gets a new stop. TSLA's last is already under its stop, and NVDA is named
            // in the last argument.
            CalrarelExitRules.Step placed = Assert.Single(steps, s => s.Kind == CalrarelExitRules.StepKind.Place);
            Assert.Equal("MSFT", placed.Symbol);
            Assert.True(placed.Buy);
            // A short's stop of 20 goes out as a buy stop at 20.04, and MSFT, held overnight, goes
            // out GTC.
            Assert.Equal(20.04m, placed.Stop);
            Assert.Equal("GTC", placed.Tif);

            // "Keep holding" takes the held stop away and places nothing; a closed market only cleans up.
            steps = CalrarelExitRules.Plan(CalrarelExitRules.WhenIStop.Keep, held, guards, broker, true);
            Assert.Equal(new[] { "1", "2", "3" }, steps.Select(s => s.Id).ToArray());
            Assert.All(steps, s => Assert.Equal(CalrarelExitRules.StepKind.Cancel, s.Kind));
            // With the market closed, only the two cancels remain.
            Assert.Equal(2, CalrarelExitRules.Plan(CalrarelExitRules.WhenIStop.Protect, held, guards, broker, false).Count);

            Assert.Equal(CalrarelExitRules.WhenIStop.Protect, CalrarelExitRules.Parse("7"));
            Assert.Equal(CalrarelExitRules.WhenIStop.Close, CalrarelExitRules.Parse("close"));
            Assert.Equal(0m, CalrarelExitRules.GuardPrice(false, 0.005));
            Assert.False(CalrarelExitRules.FlattenOnAppClose(CalrarelExitRules.WhenIStop.Close));
            Assert.True(CalrarelExitRules.FlattenWhenStopped(CalrarelExitRules.WhenIStop.Close));
        }

        [Fact]
        public void ASavedExitPlanIsPickedUpOnlyForTheSameSharesOnTheSameSide()
        {
            var records = new Dictionary<string, TimoExitState.Record>
            {
                { "AAPL", new TimoExitState.Record { Symbol = "AAPL", Shares = -100, EntryPrice = 50, ForcedStopPrice = 52, TrailingStopActivated = true } },
            };
            // After a round trip through Write and Read, the key lookup ignores case.
            Dictionary<string, TimoExitState.Record> read = TimoExitState.Read(TimoExitState.Write(records));
            TimoExitState.Record record = read["aapl"];
            // A match needs the same signed share count, so the saved short of -100 does not match
            // a long of 100.
            Assert.True(TimoExitState.Matches(record, "aapl", -100));
            Assert.False(TimoExitState.Matches(record, "AAPL", 100));
            // With no saved width, it is derived from the entry: a stop at 52 on 50 is (52 - 50) /
            // 50 = 4 percent. A saved StopWidthPercent takes over.
            Assert.Equal(4m, TimoExitState.StopWidth(record, 50));
            record.StopWidthPercent = 2.5m;
            Assert.Equal(2.5m, TimoExitState.StopWidth(record, 50));
            Assert.Equal("I picked AAPL back up where I left it with its stop at $52.00, 1 leg already sold, trailing.", TimoExitState.PickUpLine(record, 1));
            // Blank text reads as no records.
            Assert.Empty(TimoExitState.Read(" "));
        }

        [Fact]
        public void TheDaysDrivenCountTheStreakOverWeekendsAndUnlockTheRuns()
        {
            DateTime monday = new DateTime(2026, 3, 9);
            var progress = new TimoProgress();
            // With nothing recorded, the day is 0, the opening bell run stays locked, and the
            // welcome is a first one.
            Assert.Equal(0, progress.DayNumber(monday));
            Assert.False(progress.OpeningBellUnlocked(monday));
            Assert.Equal("Welcome to TIGmo", progress.WelcomeBack(monday, true).Headline);

            progress.AddMinutes(new DateTime(2026, 3, 3), 5);
            progress.AddMinutes(new DateTime(2026, 3, 5), 10);
            progress.AddMinutes(new DateTime(2026, 3, 6), 30);
            progress.AddMinutes(new DateTime(2026, 3, 4), -5);
            progress.AddMinutes(monday, 20);
            progress.SetResult(new DateTime(2026, 3, 6), -42.4);
            // Minutes on Tuesday, Thursday and Friday count, but Wednesday's negative minutes do
            // not, and Monday's own are not among the days before it, giving 3. The streak is
            // Thursday and Friday: the weekend does not break it, but Wednesday does.
            Assert.Equal(3, progress.DayNumber(monday));
            Assert.Equal(2, progress.LiveStreak(monday));
            Assert.True(progress.MomentumUnlocked(monday));
            TimoProgress.Welcome welcome = progress.WelcomeBack(monday, false);
            Assert.Equal("Welcome back to TIGmo", welcome.Headline);
            // The tile shows today as day 4 and shows Friday's -42.4 rounded to -$42.
            Assert.Equal(new[] { "4 day", "2 in a row", "-$42 last day" }, welcome.Tiles.Select(t => t.Key + " " + t.Value).ToArray());
            Assert.Null(welcome.Goal);

            Assert.Equal("a great day", TimoProgress.Verdict(25, 1000));
            Assert.Equal("about even", TimoProgress.Verdict(0, 0));
            Assert.Equal("a rough day", TimoProgress.Verdict(-30, 1000));
        }

        [Fact]
        public void AScaleOutCutsInPiecesAndKeepsAShare()
        {
            Assert.True(CalrarelScaleOut.Applies(10, 9.5, false));
            Assert.False(CalrarelScaleOut.Applies(10, 9.6, false));
            Assert.False(CalrarelScaleOut.Applies(10, 9.5, true));
            Assert.Equal(3m, CalrarelScaleOut.Cut(10, 0));
            // A short's size counts by magnitude, so with index 1, -7 cuts 4.
            Assert.Equal(4m, CalrarelScaleOut.Cut(-7, 1));
            Assert.Equal(1m, CalrarelScaleOut.Cut(2, 1));
            // From 2 shares the first cut is skipped and the next takes 1, keeping a share. Index
            // 2 cuts nothing, even from 50.
            Assert.Null(CalrarelScaleOut.Cut(2, 0));
            Assert.Null(CalrarelScaleOut.Cut(50, 2));
            Assert.Equal(9.25, CalrarelScaleOut.NextStop(10, 9.5, false, 1), 6);
            Assert.Equal(11.0, CalrarelScaleOut.NextStop(10, 10.5, true, 2), 6);
            Assert.True(CalrarelScaleOut.StretchedMaxLossReached(10, 9, 100, false, 100m, -50));
            Assert.False(CalrarelScaleOut.StretchedMaxLossReached(10, 9, 100, false, 100m, 50));
        }

        [Fact]
        public void AfterMiddayOnlyTheBigPullbacksAreBought()
        {
            var half = new TimoPullback.Read { Level = TimoPullback.Level.Retrace, Retrace = 0.6 };
            // A 0.6 retrace passes at midday but not in the afternoon, where a VWAP-level pullback
            // still does.
            Assert.True(TimoPlay.ClockAllows(TimoPlay.Clock.Midday, half, TimoPullback.Lane.Pullback));
            Assert.False(TimoPlay.ClockAllows(TimoPlay.Clock.Afternoon, half, TimoPullback.Lane.Pullback));
            Assert.True(TimoPlay.ClockAllows(TimoPlay.Clock.Afternoon, new TimoPullback.Read { Level = TimoPullback.Level.Vwap }, TimoPullback.Lane.Pullback));
        }

        private static List<TimoBar> Base(params double[] lastLows)
        {
            // A run to 10, a pullback to 8, then a base whose last three lows are given.
            var lows = new List<double> { 9, 9.1, 9.2, 9.3, 9.4, 9.5, 9.6, 9.7, 9.8, 9.9, 9.9, 9.5, 9, 8.6, 8.3, 8, 8.3, 8.4, 8.5 };
            lows.AddRange(lastLows);
            return lows.Select((l, i) => new TimoBar(i * 60, l + 0.05, 10 == i ? 10 : l + 0.1, l, l + 0.05, 1000)).ToList();
        }

        [Fact]
        public void ABaseOfFallingLowsIsNotBought()
        {
            // The same three lows appear rising, then falling; only their order turns Go into
            // None.
            Assert.Equal(TimoPullback.State.Go, TimoPullback.BaseTurnRead("ABC", Base(8.35, 8.4, 8.45), 8.7, 10, 100000).State);
            Assert.Equal(TimoPullback.State.None, TimoPullback.BaseTurnRead("ABC", Base(8.45, 8.4, 8.35), 8.7, 10, 100000).State);
        }

        /// <summary>
        /// Every strategy here follows alerts and trades account 7 unless told otherwise.
        /// </summary>
        private static MoneyMachineSettingsClass Strategy(string direction, string config, int account = 7)
        {
            return new MoneyMachineSettingsClass { TradeDirection = direction, Config = config, UserAccountId = account, UseAlertsForEntry = true };
        }

        [Fact]
        public void AStrategyIsArmedOnASessionOnlyOnItsAccountAndSide()
        {
            MoneyMachineSettingsClass session = Strategy("Long", "form=1");
            // A strategy with the same account and side but a different config arms.
            Assert.Null(ArmRules.Refusal(Strategy("Long", "form=2"), session, false, "sort=Short"));
            Assert.Equal("there is no strategy to arm", ArmRules.Refusal(null, session, false, "sort=Short"));
            Assert.Equal("it trades another account", ArmRules.Refusal(Strategy("Long", "form=2", 8), session, false, "sort=Short"));
            Assert.Equal("it has no alert or top list to follow", ArmRules.Refusal(Strategy("Long", " "), session, false, "sort=Short"));
            // With TradeDirection "Strategy" the side comes from the config, whose sort=Short
            // makes it short against the long session.
            Assert.Equal("it trades short and this session trades long", ArmRules.Refusal(Strategy("Strategy", "form=2&sort=Short"), session, false, "sort=Short"));
            MoneyMachineSettingsClass race = Strategy("Long", "form=2");
            race.UseRaceForEntry = true;
            Assert.Equal("a race or price-alert strategy runs on its own session", ArmRules.Refusal(race, session, false, "sort=Short"));
            Assert.False(ArmRules.TakesArms(race));
            // Settings with no alert entry count as a top list; the session, which follows alerts,
            // does not.
            Assert.True(ArmRules.IsTopList(new MoneyMachineSettingsClass()));
            Assert.False(ArmRules.IsTopList(session));

            // Put away, the saved arms neither start nor show; the row still shows what is live.
            var saved = new List<MoneyMachineSettingsClass> { Strategy("Long", "form=3") };
            // Put away, no saved arm starts. Otherwise the very list passed in is returned, not a
            // copy.
            Assert.Empty(ArmRules.SavedArmsThatStart(true, saved));
            Assert.Same(saved, ArmRules.SavedArmsThatStart(false, saved));
            Assert.False(ArmRules.AlsoArmedRowShows(true, 0, 0));
            Assert.True(ArmRules.AlsoArmedRowShows(true, 1, 0));
            Assert.True(ArmRules.AlsoArmedRowShows(false, 0, 0));
        }

        [Fact]
        public void AWatchNotesShareCountIsNotTakenForItsPrice()
        {
            TimoCoach.Parsed pullback = TimoCoach.Parse("Watch AAPL, buy 100 shares on a pullback");
            Assert.Equal(TimoCoach.Kind.Watch, pullback.Kind);
            // 100 is a share count, so no limit is read, while "at 12.50" gives one.
            Assert.Null(pullback.Limit);
            Assert.Equal(12.5, TimoCoach.Parse("Watch AAPL, buy 100 shares at 12.50").Limit);
        }

        [Fact]
        public void AStartOnALiveAccountIsRefusedOutsideDevelopmentAndWithoutAStop()
        {
            // DevelopmentMode is static and shared, so it is restored in finally.
            bool development = CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode;
            try
            {
                CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode = false;
                var paper = new MoneyMachineSettingsClass { BrokerInternalCode = "PAP" };
                Assert.Null(LiveStartGuard.Refuse(paper, null));
                // Without MaxLossPerTradeDollars a warning is given; with 100 there is none.
                Assert.NotEqual("", LiveStartGuard.NoStopWarning(paper));
                var live = new MoneyMachineSettingsClass { BrokerInternalCode = "IBR", MaxLossPerTradeDollars = 100m };
                Assert.Equal(MoneyMachineLiveAccess.Refusal, LiveStartGuard.Refuse(live, null));
                Assert.Equal("", LiveStartGuard.NoStopWarning(live));
                // Missing settings are refused even when an account is given.
                Assert.Equal("there are no settings to start", LiveStartGuard.Refuse(null, new Account()));
            }
            finally
            {
                CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode = development;
            }
        }
    }
}
