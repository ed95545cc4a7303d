using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.RealTimeStockRace;
using EvvoTia;
using Newtonsoft.Json;
using Tests.MoneyMachine;
using Xunit;

namespace Tests.MoneyMachineOpenMarket
{
    /// <summary>
    /// The race window's own Money Machine button (RobotInit's LaunchMoneyMachineFromRace): the
    /// Robot's positions grid takes the race-default profile and starts a session on the running
    /// race, which enters the race's leader on the paper broker. The grid starts sessions only in
    /// market hours, so these run with the clock in them.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineRaceLaunchTests : IDisposable
    {
        private const string RACE = "O=1&MinPrice=49&MaxPrice=51&WN=Race+test";
        private readonly MoneyMachineDesk _desk;
        private readonly List<string> _messages = new List<string>();
        private readonly Timer _answer = new Timer { Interval = 50 };

        public MoneyMachineRaceLaunchTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            _desk = new MoneyMachineDesk(dalneVia, 50.0);
            // The message boxes the launch shows are answered, and their words kept.
            _answer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                // Mono's message box paints its words from this field.
                _messages.Add(box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(box) as string ?? box.Text);
                box.Close();
            };
            _answer.Start();
        }

        public void Dispose()
        {
            _answer.Dispose();
            GuiEnvironment.Authorizations.Remove("ai");
            // The Positions tab goes before the Robot closes: closing the Robot with it still there
            // ends Mono with a segmentation fault here.
            MoneyMachineEngineClass.Existing?.StopMoneyMachineSessions(null, true);
            MoneyMachineDesk.Wait(() => false, 500);
            foreach (Control grid in _desk.Robot.GetPositionsGridUserControls())
                grid.Dispose();
            _desk.Dispose();
        }

        /// <summary>The Robot's MainInit, then a race of the desk's symbol (the one priced between 49 and 51), running.</summary>
        private RealTimeStockRaceForm OpenRace()
        {
            ((IMainInit)RobotInit.GetExtensions(new RecordingHost(_desk.Master)).Single()).MainInit();
            RealTimeStockRaceForm race = new RealTimeStockRaceForm(_desk.Master, RACE, "Race test", "", null, TopListSortType.Max, "Price", "");
            race.Show();
            race.StartStopRaceClick();
            Assert.True(MoneyMachineDesk.Wait(() => race.GetSortedRaceData().Count > 0, 10000), "the race has no racers");
            return race;
        }

        private static void ClickMoneyMachine(RealTimeStockRaceForm race)
        {
            ((Button)race.Controls.Find("btnLaunchMoneyMachine", true).Single()).PerformClick();
        }

        [Fact]
        public void TheRacesMoneyMachineEntersItsLeaderOnThePaperBroker()
        {
            GuiEnvironment.Authorizations["ai"] = true;
            // The profile the user saved with "Race default" on, for the paper account.
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.RuleName = "Race test";
            settings.UseAlertsForEntry = false;
            settings.UseRaceForEntry = true;
            settings.RaceDefault = true;
            bool saved = false;
            _desk.Master.MoneyMachineManager.AddProfile("PAP", _desk.Account.UserAccountId.ToString(), "Race Default", "Race Default-Race test",
                false, JsonConvert.SerializeObject(settings), answer => saved = true);
            Assert.True(MoneyMachineDesk.Wait(() => saved, 10000), "the profile was not saved");
            // The Robot's Positions tab, which reads the profiles.
            _desk.Robot.StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Tab);
            Assert.True(MoneyMachineDesk.Wait(() => GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles.Any(p => p.Name == "Race Default") == true, 10000));
            RealTimeStockRaceForm race = OpenRace();

            ClickMoneyMachine(race);

            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 30000),
                "no fill: " + string.Join("\n", _messages.Concat(_desk.Journal)));
            Assert.True(_desk.JournalHas("Attached to " + race.Text + " Race form."), string.Join("\n", _desk.Journal));
            Assert.True(race.AttachedToMoneyMachine);
        }

        [Fact]
        public void WithoutPremiumTheRaceStartsNoMoneyMachine()
        {
            RealTimeStockRaceForm race = OpenRace();

            ClickMoneyMachine(race);

            Assert.True(MoneyMachineDesk.Wait(() => _messages.Count > 0, 5000));
            Assert.Contains("The Money Machine is for Premium Users Only", _messages[0]);
            Assert.False(race.AttachedToMoneyMachine);
            Assert.False(MoneyMachineEngineClass.Existing?.AnyRunning ?? false);
        }
    }
}
