using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using EvvoTia;
using Newtonsoft.Json;
using Xunit;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// Money Machine settings saved as a profile the way the settings form saves them (their JSON
    /// through MoneyMachineManager) come back through the data-server stand-in's profile handler to
    /// the profiles form and read as the same settings.
    /// </summary>
    public class MoneyMachineProfilesTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder, so every run starts from the same copied files and
        /// its folder is deleted afterwards.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mm-profiles-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private MoneyMachineProfilesForm _form;

        public MoneyMachineProfilesTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData")))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            // The connection goes to the port the started server reports, so this must come after
            // Start.
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // Polls up to 15 seconds for the login to be accepted before the test sends requests.
            MoneyMachineDesk.Wait(() => _master.LoginManager.AccountStatus == AccountStatus.GoodAccount, 15000);
        }

        public void Dispose()
        {
            _form?.Dispose();
            _master.ConnectionBase.Reset();
            _server.Stop();
            // A folder that cannot be removed is left in the temp path rather than failing the
            // test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void SavedSettingsComeBackThroughTheProfilesForm()
        {
            MoneyMachineSettingsClass settings = new MoneyMachineSettingsClass
            {
                UserAccountId = 7,
                BrokerInternalCode = "PAP",
                RuleName = "Gap",
                FilterCode = "FCP",
                Config = "O=4&Sh_NHP=on",
                MaxSymbolPositions = 3,
                PositionSize = 2500,
                PositionSizingMode = GuiEnvironment.MMPositionSizing.Dollars,
                TradeDirection = "Short",
                ForcedPriceDropBufferPercent = 2.5m,
                TrailingStopInitialPercent = 1.25m,
                ProfitTakeGainPercent1 = 3,
                ProfitTakeSizePercent1 = 50,
                TimeDecayExitAfterMinutes = 20,
                TimeDecayExitRequiredGainPercent = 0.5m,
                UseAlertsForEntry = true,
                EntryCutoffTime = new DateTime(2026, 12, 11, 11, 30, 0)
            };
            // The save's answer arrives through the callback, and the collection lets the test
            // block on it for up to 15 seconds.
            BlockingCollection<string> answers = new BlockingCollection<string>();
            _master.MoneyMachineManager.AddProfile(settings.BrokerInternalCode, settings.UserAccountId.ToString(), "Morning",
                "Morning-" + settings.RuleName, false, JsonConvert.SerializeObject(settings), answers.Add);
            string answer;
            Assert.True(answers.TryTake(out answer, 15000), "no answer to the save");
            int id = JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(answer).Profile.Id;

            _form = new MoneyMachineProfilesForm(_master);
            _form.Show();
            // The list is a private field of the form, so it is read by reflection.
            ListView list = (ListView)typeof(MoneyMachineProfilesForm).GetField("listViewProfiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
            // The list fills only after the form's profiles arrive, so the test polls for it.
            Assert.True(MoneyMachineDesk.Wait(() => list.Items.Count > 0, 15000), "the profiles form listed nothing");

            // Each row's Tag holds its profile id, and Single fails if the saved profile is
            // missing or listed twice.
            ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => (int)i.Tag == id);
            Assert.Equal("Morning", item.Text);
            MoneyMachineProfile profile = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Single(p => p.Id == id);
            MoneyMachineSettingsClass back = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
            // Comparing the JSON of both checks every serialized property at once, such as the 2.5
            // buffer and the 11:30 cutoff.
            Assert.Equal(JsonConvert.SerializeObject(settings), JsonConvert.SerializeObject(back));
        }
    }
}
