/*
 * Sends the jobs that store or compute data on the server through the managers of a signed-in
 * ConnectionMaster: money machine profiles, config definitions, a symbol list, the market snapshot
 * feed, icons, alerts, alert history and OddsMaker backtests. Each test gets its own copy of the
 * server data folder in a uniquely named temp directory, and its own Server on a free port over
 * that copy. The constructor blocks until the login reports GoodAccount, so each test starts
 * signed in. Answers come back through callbacks, so the tests gather them in BlockingCollections
 * and take them with Next. Dispose resets the connection, stops the server and deletes the folder,
 * so profiles, lists and grants made in one test never reach another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using DataServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// The jobs that keep data on the server or compute it there, sent through the managers of a
    /// ConnectionMaster signed in as the program does, to the data-server stand-in working on a copy
    /// of its data folder: money machine profiles, the filter and alert definitions of a config, and
    /// an OddsMaker backtest.
    /// </summary>
    public class ServerDataJobsTests : IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds for each Next: 15 seconds.
        /// </summary>
        private const int WAIT_MS = 15000;

        /// <summary>
        /// The Guid's "N" format is 32 hex digits with no hyphens, so every instance gets a folder
        /// of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataServerData-" + Guid.NewGuid().ToString("N"));
        private readonly ServerData _data;
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public ServerDataJobsTests()
        {
            // The folder is copied before ServerData opens it, so the tests change only the copy.
            ServerFolder.CopyTo(_folder);
            _data = new ServerData(_folder);
            _server = new Server(_data, 0);
            _server.Start();
            BlockingCollection<AccountStatus> statuses = new BlockingCollection<AccountStatus>();
            // The status handler is attached before the credentials are set, so no status is
            // missed.
            _master.LoginManager.AccountStatusUpdate += (source2, args) => statuses.Add(args.accountStatus);
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // The first status must be GoodAccount, or the constructor fails before any test runs.
            Assert.Equal(AccountStatus.GoodAccount, Next(statuses));
        }

        public void Dispose()
        {
            // The connection is reset before the server stops, and the folder is deleted only once
            // the server no longer uses it.
            _master.ConnectionBase.Reset();
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// TryTake returns false when nothing comes in 15 seconds; the assertion then fails with
        /// "nothing arrived" rather than returning a default value.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> collection)
        {
            T item;
            Assert.True(collection.TryTake(out item, WAIT_MS), "nothing arrived");
            return item;
        }

        [Fact]
        public void MoneyMachineProfilesAreSavedUpdatedAndDeletedOnTheServer()
        {
            MoneyMachineManager manager = new MoneyMachineManager(_master.SendManager);
            BlockingCollection<string> answers = new BlockingCollection<string>();

            // Each answer is JSON that parses into a MoneyMachineProfileRoot, and the server
            // chooses the profile's Id.
            manager.AddProfile("PAP", "7", "Morning", "Morning-Gap", true, "{\"RuleName\":\"Gap\",\"MaxSymbolPositions\":3}", answers.Add);
            MoneyMachineProfile first = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(Next(answers)).Profile;
            manager.AddProfile("PAP", "7", "Evening", "Evening-Fade", true, "{\"RuleName\":\"Fade\"}", answers.Add);
            MoneyMachineProfile second = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(Next(answers)).Profile;
            Assert.NotEqual(first.Id, second.Id);
            // Keeps broker, account and description but renames the profile, passes false for the
            // default flag and raises MaxSymbolPositions from 3 to 5.
            manager.UpdateProfile(first.Id.ToString(), first.Broker, first.UserAccountId, "Morning run", first.Description, false,
                "{\"RuleName\":\"Gap\",\"MaxSymbolPositions\":5}", answers.Add);
            Assert.Equal("Morning run", Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(Next(answers)).Profile.Name);

            // Read back as the settings form does, into GlobalDataSettings.
            manager.GetAllProfiles(answers.Add);
            // Loaded into the shared GlobalDataSettings; Profiles comes back in creation order,
            // with the first profile holding its new name.
            GlobalDataSettings.LoadMoneyMachineProfiles(Next(answers));
            List<MoneyMachineProfile> profiles = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles;
            Assert.Equal(new[] { "Morning run", "Evening" }, profiles.Select(p => p.Name));
            // Settings is kept as JSON, so the value is read as an int from the updated document.
            Assert.Equal(5, profiles[0].Settings["MaxSymbolPositions"].Value<int>());
            Assert.Equal(1001, profiles[0].UserId);
            Assert.Equal("7", profiles[0].UserAccountId);
            // The second profile was made the default after the first, so only it is.
            Assert.Equal(new[] { false, true }, profiles.Select(p => p.IsDefault));

            // The delete's answer is taken and ignored, so that the next Next gets the list and
            // not this answer, since both share one collection.
            manager.DeleteProfile(second.Id.ToString(), answers.Add);
            Next(answers);
            manager.GetAllProfiles(answers.Add);
            GlobalDataSettings.LoadMoneyMachineProfiles(Next(answers));
            // Only the first profile's Id is left after the delete.
            Assert.Equal(new[] { first.Id }, GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Select(p => p.Id));
        }

        [Fact]
        public void ConfigurationWindowManagerReadsAConfigAgainstTheServersDefinitions()
        {
            BlockingCollection<ConfigurationWindowManager> loaded = new BlockingCollection<ConfigurationWindowManager>();
            // The config has one alert name and one filter name that the assertions below expect
            // the server not to know: Sh_XYZ and MinNoSuchFilter.
            new ConfigurationWindowManager().LoadFromServer(_master, ConfigurationType.Scan, loaded.Add,
                "form=0&Sh_NHP=on&QNHP=2&Sh_XYZ=on&MinPrice=5&MaxFCP=3.5&MinNoSuchFilter=1&WN=Highs");
            // LoadFromServer answers through the callback, so the manager is taken from the
            // collection once it has loaded.
            ConfigurationWindowManager manager = Next(loaded);

            Assert.True(manager.Loaded);
            Assert.Equal(ConfigurationType.Scan, manager.ConfigurationType);
            Assert.Contains(manager.FiltersInOrder, f => f.InternalCode == "FCP" && f.Units == "%" && f.LongDescription == "Change from the Close (%)");
            Assert.DoesNotContain(manager.FiltersInOrder, f => f.InternalCode == "D_Name");
            // FindFilter maps MinPrice to the filter whose internal code is Price.
            Assert.Equal("Price", manager.FindFilter("MinPrice").InternalCode);

            AlertStrategy strategy = new AlertStrategy(manager.CurrentSettings);
            // The unknown alert is kept, with its code as its description, and comes after New
            // high in config order.
            Assert.Equal(new[] { "New high", "XYZ" }, strategy.Alerts.Select(a => a.Description));
            // QNHP=2 becomes the quality of the first alert.
            Assert.Equal("2", strategy.AlertQuality[strategy.Alerts[0]]);
            Assert.Equal("5", strategy.MinFilters.Single(f => f.Key.InternalCode == "Price").Value);
            Assert.Equal("3.5", strategy.MaxFilters.Single().Value);
            // MinNoSuchFilter is dropped, so Price is the only min filter left.
            Assert.Single(strategy.MinFilters);
        }

        [Fact]
        public void SymbolListIsKeptOnTheServerAsTheRobotFillsIt()
        {
            // As Robot.SetHoldingsSymbolList does it: name, empty, then one symbol a position.
            ListManager.List list = new ListManager(_master.SendManager).Find(-2);
            list.Name = "Holdings";
            // Setting OLD and then an empty set must leave nothing of OLD on the server.
            list.SetAllSymbols(new HashSet<string> { "OLD" });
            list.SetAllSymbols(new HashSet<string>());
            // The test expects "aapl" and "AAPL" to end up as one uppercase entry, with MSFT kept
            // after it in insertion order.
            list.AddSymbol("aapl");
            list.AddSymbol("MSFT");
            list.AddSymbol("AAPL");

            BlockingCollection<byte[]> answers = new BlockingCollection<byte[]>();
            // A raw get_lists command; the answer body is UTF-8 XML with one LIST element for each
            // list, keyed by its ID attribute.
            _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "symbol_list", "subcommand", "get_lists"),
                (body, clientId) => answers.Add(body));
            XmlDocument stored = new XmlDocument();
            stored.LoadXml(System.Text.Encoding.UTF8.GetString(Next(answers)));
            XmlElement saved = (XmlElement)stored.DocumentElement.SelectSingleNode("LIST[@ID='-2']");
            Assert.Equal("Holdings", saved.GetAttribute("NAME"));
            // Symbols are stored in one text node, separated by spaces.
            Assert.Equal("AAPL MSFT", saved.InnerText);
            Assert.Equal(new[] { "AAPL", "MSFT" }, list.Symbols);
        }

        [Fact]
        public void MarketSnapshotFeedPushesTheMarketsBreadth()
        {
            BlockingCollection<MarketSnapshotPayload> pushes = new BlockingCollection<MarketSnapshotPayload>();
            // The feed is disposed when the block ends, and the handler is attached before
            // Subscribe so that the first push is not missed.
            using (MarketSnapshotFeedManager feed = new MarketSnapshotFeedManager(_master))
            {
                feed.SnapshotReceived += pushes.Add;
                feed.Subscribe();
                MarketSnapshotPayload payload = Next(pushes);

                Assert.True(payload.HasData);
                // Six of the ten symbols are up from the close, four down; NVDA and PLUG sit at the top
                // of their range, TSLA at the bottom.
                Assert.Equal(60, payload.Data.Session.BullishPercent);
                Assert.Equal(40, payload.Data.Session.BearishPercent);
                Assert.Equal(2, payload.Data.Session.NewHighs);
                Assert.Equal(1, payload.Data.Session.NewLows);
                Assert.Equal(50, payload.Data.Last15m.BullishPercent);
                // The feed leaves Last5m null rather than sending an empty window.
                Assert.Null(payload.Data.Last5m);
                // Math.Abs accepts a snapshot up to 5 minutes before or after now.
                Assert.True(Math.Abs((DateTime.UtcNow - payload.AsOf).TotalMinutes) < 5);
            }
        }

        [Fact]
        public void ImageCacheAsksOnceAndSaysWhenTheIconHasArrived()
        {
            ImageCacheManager cache = new ImageCacheManager(_master.SendManager);
            BlockingCollection<string> arrived = new BlockingCollection<string>();
            cache.CachedImageAvailable += () => arrived.Add("image");

            // The first ask gives null and sends the request; the second ask, before the icon has
            // come in, gives null too.
            Assert.Null(cache.GetFilter("MinPrice"));
            cache.GetFilter("MinPrice");
            Next(arrived);
            System.Drawing.Image icon = cache.GetFilter("MinPrice");
            // After the event the icon is held, and each later call gives back the very same
            // Image.
            Assert.Equal(new System.Drawing.Size(40, 20), icon.Size);
            Assert.Same(icon, cache.GetFilter("MinPrice"));
            // Waiting a second for no more events shows that the two early calls made only one
            // request.
            Assert.False(arrived.TryTake(out string again, 1000), "the icon was asked for twice");
            // Alert icons are looked up apart from filter icons, so the same name gives no alert
            // icon.
            Assert.Null(cache.GetAlert("MinPrice"));
        }

        [Fact]
        public void TraditionalAlertsReachEveryHandlerOfTheCategoryAndParseAsRows()
        {
            // The stand-in's categories name its market file's alert types; NHP is a new high.
            _data.Grant("trader", "rbi_gbi");
            TraditionalAlertsManager manager = new TraditionalAlertsManager(_master.SendManager);
            BlockingCollection<string> first = new BlockingCollection<string>();
            BlockingCollection<string> second = new BlockingCollection<string>();
            // Kept in a variable because Unsubscribe needs this same delegate to remove it.
            TraditionalAlertHandler firstHandler = (category, message) => first.Add(category + " " + message);
            manager.Subscribe("tipro-NHP", firstHandler);
            manager.Subscribe("tipro-NHP", (category, message) => second.Add(message));

            // A count of 2 splits only at the first space, so the message keeps its own spaces.
            string[] alert = Next(first).Split(new[] { ' ' }, 2);
            Assert.Equal("tipro-NHP", alert[0]);
            RowData row = TraditionalAlertsManager.ParseOneRow(alert[1]);
            Assert.Equal("NVDA", CommonAlertFields.GetSymbol(row));
            Assert.InRange(row.GetAsDouble("price", 0), 120.55, 122.25);
            // The second handler gets the same message text as the first.
            Assert.Equal(alert[1], Next(second));
            manager.Unsubscribe("tipro-NHP", firstHandler);
            // After the first handler is removed, the second still gets the next alert, PLUG.
            Assert.Equal("PLUG", CommonAlertFields.GetSymbol(TraditionalAlertsManager.ParseOneRow(Next(second))));
        }

        [Fact]
        public void AlertHistoryBringsThePastAlertsAndCompletes()
        {
            // Asks for at most 10 alerts that match the config, up to now.
            History history = new HistoryManager(_master.SendManager).GetHistory(new HistoryRequest
            {
                Config = "form=0&Sh_NHP=on&MinPrice=5",
                EndTime = DateTime.Now,
                MaxCount = 10
            });
            BlockingCollection<string> events = new BlockingCollection<string>();
            // Each data batch is joined into one comma-separated string of symbols, so the single
            // "NVDA" below means the batch held one alert.
            history.HistoryData += (alerts, sender) => events.Add(string.Join(",", alerts.Select(a => CommonAlertFields.GetSymbol(a))));
            history.HistoryStatus += sender => events.Add(sender.HistoryDisposition.ToString());
            // Both handlers are attached before Start, so the Active status is not missed.
            history.Start();

            Assert.Equal("Active", Next(events));
            Assert.Equal("NVDA", Next(events));
            Assert.Equal("Completed", Next(events));
        }

        /// <summary>
        /// Shared by both OddsMaker tests: a long entry on new highs above 5 dollars with a 1
        /// dollar target, a 10 dollar stop and a 30 minute timeout, asking for XML progress and a
        /// CSV file.
        /// </summary>
        private static OddsMakerRequest LongNewHighs()
        {
            return new OddsMakerRequest
            {
                EntryCondition = "form=0&Sh_NHP=on&MinPrice=5",
                SuccessDirectionUp = true,
                DaysOfTest = 1,
                ProfitTarget = 1.0,
                StopLoss = 10.0,
                TimeoutType = TimeoutType.MinutesAfterSignal,
                TimeoutMinutes = 30,
                XmlMode = true,
                RequestCsvFile = true
            };
        }

        [Fact]
        public void OddsMakerBacktestSendsProgressTradesAndCompletes()
        {
            // The OddsMaker service is granted first; the last test shows the run is refused
            // without it.
            _data.Grant("trader", "oddsmaker");
            OddsMaker oddsMaker = new OddsMakerManager(_master.SendManager).GetOddsMaker(LongNewHighs());
            BlockingCollection<string> events = new BlockingCollection<string>();
            string csv = null;
            // Reads PERCENT_COMPLETE from the progress XML; a missing attribute would throw inside
            // the handler.
            oddsMaker.OddsMakerProgressXml += (progress, sender) => events.Add("progress " + progress.Attributes["PERCENT_COMPLETE"].Value);
            oddsMaker.OddsMakerCSV += (text, sender) => { csv = text; events.Add("csv"); };
            oddsMaker.OddsMakerStatus += sender => events.Add(sender.OddsMakerDisposition.ToString());

            // CanStart is true before Start and false once the run is under way.
            Assert.True(oddsMaker.CanStart());
            oddsMaker.Start();
            Assert.False(oddsMaker.CanStart());
            List<string> seen = new List<string>();
            // Takes events until the run reaches Completed or Stopped, so a stopped run ends the
            // loop and fails the sequence check instead of timing out.
            do
                seen.Add(Next(events));
            while (seen.Last() != "Completed" && seen.Last() != "Stopped");
            Assert.Equal(new[] { "Active", "progress 0", "progress 100", "csv", "Completed" }, seen);

            // NVDA is the only symbol at a new high above 5 dollars; it opened at 121.40 / 1.039 and rose
            // past the 1 dollar target.
            string[] rows = csv.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // A header line and exactly one trade.
            Assert.Equal(2, rows.Length);
            string[] trade = rows[1].Split(',');
            Assert.Equal("NVDA", trade[0]);
            // The exit at 117.84 is 1.00 above the entry at 116.84, which is the 1.0 profit
            // target, and the reason column says target.
            Assert.Equal("116.84", trade[2]);
            Assert.Equal("117.84", trade[4]);
            Assert.Equal("target", trade[5]);
            // The exit time is 30 minutes after the entry time.
            Assert.Equal(30, (DateTime.Parse(trade[3]) - DateTime.Parse(trade[1])).TotalMinutes);
        }

        [Fact]
        public void OddsMakerIsRefusedWithoutThePaidService()
        {
            // No grant is made, so the server refuses the run.
            OddsMaker oddsMaker = new OddsMakerManager(_master.SendManager).GetOddsMaker(LongNewHighs());
            BlockingCollection<OddsMakerDisposition> statuses = new BlockingCollection<OddsMakerDisposition>();
            bool gotCsv = false;
            oddsMaker.OddsMakerCSV += (text, sender) => gotCsv = true;
            oddsMaker.OddsMakerStatus += sender => statuses.Add(sender.OddsMakerDisposition);
            oddsMaker.Start();

            // Start still reports Active first, then Stopped follows, with no CSV.
            Assert.Equal(OddsMakerDisposition.Active, Next(statuses));
            Assert.Equal(OddsMakerDisposition.Stopped, Next(statuses));
            Assert.False(gotCsv);
        }
    }
}
