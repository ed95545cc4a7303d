/*
 * Unit tests for decision rules behind the shell that need no open window: login outcomes, whether
 * the program quits, option differences and copies, hashtag parsing, the one-time layout default,
 * the day streak and which messages a user sees. Each test calls static or value methods directly
 * and checks the results case by case. The day-streak test alone touches shared state, pointing
 * GuiEnvironment.DataDirectory at a temporary folder and restoring it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ExitDialogV2;
using CyleNia.TIProGUI.LayoutConversion;
using CyleNia.TIProGUI.LoginV2;
using CyleNia.TIProGUI.Messaging;
using CyleNia.TIProGUI.OptionsV2;
using Xunit;

namespace Tests.Shell
{
    public class ShellRulesTests
    {
        [Fact]
        public void GivingUpOnRefusedCredentialsForgetsTheLoginAndStopsAsking()
        {
            // With both flags true, the outcome forgets the login, stops asking, marks the
            // credentials bad and keeps the message.
            LoginAftermath gaveUp = LoginAftermath.Of(true, true, "Bad password");
            Assert.True(gaveUp.ForgetLogin);
            Assert.True(gaveUp.StopAsking);
            Assert.True(gaveUp.BadCredentials);
            Assert.Equal("Bad password", gaveUp.ErrorMessage);

            // New credentials typed in: the error goes, nothing is forgotten.
            LoginAftermath retried = LoginAftermath.Of(true, false, "Bad password");
            Assert.False(retried.ForgetLogin);
            Assert.False(retried.StopAsking);
            Assert.False(retried.BadCredentials);
            // After a retry the error becomes the empty string, not null.
            Assert.Equal("", retried.ErrorMessage);

            // A first login window closed without refused credentials forgets nothing.
            LoginAftermath closed = LoginAftermath.Of(false, false, null);
            Assert.False(closed.ForgetLogin);
            Assert.False(closed.StopAsking);
        }

        [Fact]
        public void OnlyALaunchWithoutALoginQuits()
        {
            // Of the three flag pairs tried, only (true, false) quits.
            Assert.True(LoginAftermath.QuitsTheProgram(true, false));
            Assert.False(LoginAftermath.QuitsTheProgram(true, true));
            Assert.False(LoginAftermath.QuitsTheProgram(false, false));
        }

        [Fact]
        public void OnlyTheChangedOptionsAreNamed()
        {
            // HashtagsText is left alone in the copy, so it must not appear among the differences.
            OptionsValues before = new OptionsValues { ShowGridLines = true, ProxyHost = "a", HashtagsText = "#one" };
            before.ActiveButtons.Add(new QuickButtonSetup { ButtonName = "Buy 100" });
            // Clone has to copy the button list deeply; the last assertion checks this.
            OptionsValues after = before.Clone();
            Assert.Empty(before.Differences(after));

            after.ShowGridLines = false;
            after.ProxyHost = "b";
            // Changing a field inside a button names the whole ActiveButtons list, not the field.
            after.ActiveButtons[0].OrderQuantity = 200;
            // Both sides are sorted because Differences gives no set order.
            Assert.Equal(new[] { "ProxyHost", "ShowGridLines", "ActiveButtons" }.OrderBy(n => n), before.Differences(after).OrderBy(n => n));
            // The copy's buttons are its own: editing them left the original alone.
            Assert.Equal(1, before.ActiveButtons[0].OrderQuantity);
        }

        [Fact]
        public void HashtagsAreTheNonEmptyTrimmedLines()
        {
            // Both "\r\n" and "\n" split lines, each line is trimmed, and blank or whitespace-only
            // lines are dropped.
            OptionsValues values = new OptionsValues { HashtagsText = " #one \r\n\r\n#two\n  \n#three" };
            Assert.Equal(new[] { "#one", "#two", "#three" }, values.Hashtags());
        }

        [Fact]
        public void TheV2DefaultIsAppliedOnceAndThenTheUsersChoiceStands()
        {
            bool applied = false;
            // The first false start returns true and sets applied; a later false start returns
            // false, and true is always honored.
            Assert.True(LayoutV2Option.StartUpSetting(false, ref applied));
            Assert.True(applied);
            Assert.False(LayoutV2Option.StartUpSetting(false, ref applied));
            Assert.True(LayoutV2Option.StartUpSetting(true, ref applied));
        }

        [Fact]
        public void TheDayStreakGrowsOnConsecutiveDaysAndStartsAgainAfterAGap()
        {
            // DayStreak keeps its record under DataDirectory, so a unique temporary folder keeps
            // runs apart, and the finally block restores the old directory.
            string folder = Path.Combine(Path.GetTempPath(), "streak" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string before = GuiEnvironment.DataDirectory;
            try
            {
                GuiEnvironment.DataDirectory = folder;
                DateTime monday = new DateTime(2026, 12, 7);
                // The same day twice stays at 1, the next two days give 2 and 3, and jumping from
                // day +2 to day +4 resets to 1, which Days then reports.
                Assert.Equal(1, DayStreak.RecordOn(monday));
                Assert.Equal(1, DayStreak.RecordOn(monday));
                Assert.Equal(2, DayStreak.RecordOn(monday.AddDays(1)));
                Assert.Equal(3, DayStreak.RecordOn(monday.AddDays(2)));
                Assert.Equal(1, DayStreak.RecordOn(monday.AddDays(4)));
                Assert.Equal(1, DayStreak.Days);
            }
            finally
            {
                GuiEnvironment.DataDirectory = before;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PromotionsGoToAccountsWithoutHollyAndNothingBeforeTheAccountIsKnown()
        {
            string[] args = { "EldeLio.exe" };
            // With the first flag false, no promotions are shown.
            Assert.False(MessagePlans.Current(false, new Dictionary<string, bool>(), args, false).ShowsPromotions);

            MessagePlan free = MessagePlans.Current(true, new Dictionary<string, bool>(), args, false);
            Assert.True(free.ShowsPromotions);
            Assert.False(free.ShowsHolly);

            // The "holly" entry turns promotions off and the other message kind on.
            MessagePlan holly = MessagePlans.Current(true, new Dictionary<string, bool> { { "holly", true } }, args, false);
            Assert.False(holly.ShowsPromotions);
            Assert.True(holly.ShowsHolly);

            // A first-run sandbox sees what a new user sees, but only in development mode.
            string[] sandbox = { "EldeLio.exe", "FIRST_RUN" };
            // A null dictionary is accepted; FIRST_RUN shows promotions only when the last flag is
            // true.
            Assert.True(MessagePlans.Current(false, null, sandbox, true).ShowsPromotions);
            Assert.False(MessagePlans.Current(false, null, sandbox, false).ShowsPromotions);
        }
    }
}
