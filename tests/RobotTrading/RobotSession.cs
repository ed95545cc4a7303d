using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// What the Robot trading tests share: the data-server stand-in, a signed-in connection, the
    /// Robot window opened the way the program opens it, the paper broker connected through the
    /// window's broker menu, and a way to answer the modal dialogs the Robot opens.
    /// </summary>
    public sealed class RobotSession : IDisposable
    {
        public const int WAIT_MS = 20000;

        public readonly Server Server;
        public readonly ConnectionMaster Master = new ConnectionMaster();
        public Robot Robot;
        private readonly RecordingHost _host;
        private readonly List<Timer> _timers = new List<Timer>();

        /// <summary>
        /// The stand-in's data, a copy of its own for each session, so that a test may change
        /// the market.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "robottrading-" + Guid.NewGuid().ToString("N"));

        public RobotSession()
        {
            _host = new RecordingHost(Master);
            ServerFolder.CopyTo(DataFolder);
            Server = new Server(new ServerData(DataFolder), 0);
            Server.Start();
            Master.LoginManager.VendorId = "CyleNia";
            Master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", Server.Port);
            Master.LoginManager.Username = "trader";
            Master.LoginManager.Password = "trader";
            GuiEnvironment.Add("", Master);
            WaitFor(() => Master.LoginManager.AccountStatus == AccountStatus.GoodAccount, "no login");
            // The paid gate stays: this test's own call grants it.
            GuiEnvironment.Authorizations["robot"] = true;
        }

        /// <summary>
        /// Opens the classic Brokerage Plus window as the Tools menu item does: the extension's
        /// factory, then the new Robot that its menu callback builds.
        /// </summary>
        public Robot OpenRobot()
        {
            IMainInit init = (IMainInit)RobotInit.GetExtensions(_host).Single();
            try
            {
                init.MainInit();
            }
            catch (MissingMemberException)
            {
                // MainInit sets WPF-typed hooks (TimoChart's Icon is a WPF ImageSource) before it
                // adds its menu items, and Mono cannot load those types; the window is then
                // built as the menu item's callback builds it (FindOrCreateRobotInstance).
            }
            if (_host.ToolsMenu.ContainsKey("&Brokerage Plus"))
            {
                _host.ToolsMenu["&Brokerage Plus"]();
                Robot = Application.OpenForms.OfType<Robot>().Single(f => !f.IsDisposed);
            }
            else
            {
                Robot = new Robot(Master);
                Robot.Show();
            }
            Pump(200);
            return Robot;
        }

        /// <summary>
        /// Clicks Connect under the paper broker in the window's Brokers menu and waits for its
        /// default account.
        /// </summary>
        public IBroker ConnectPaper()
        {
            MenuStrip menu = ControlTree.All(Robot).OfType<MenuStrip>().First();
            ToolStripMenuItem brokers = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith("Brokers"));
            ToolStripMenuItem paper = brokers.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.Contains("Paper"));
            ToolStripMenuItem connect = paper.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Connect");
            connect.PerformClick();
            IBroker broker = Robot.BROKERS.Last(b => b.InternalCode() == "PAP");
            // Connected once its account, positions and executions are in.
            WaitFor(() => broker.IsConnected() && Robot.GetSimulatedAccount != null && !Robot.BrokerInitializing(), "paper broker did not connect");
            return broker;
        }

        /// <summary>
        /// Opens the Order Entry ticket as the window's New menu item does and returns it.
        /// </summary>
        public OrderEntryControl OpenOrderEntry()
        {
            Field<ToolStripMenuItem>(Robot, "orderEntryNewToolStripMenuItem").PerformClick();
            OrderEntryForm window = Application.OpenForms.OfType<OrderEntryForm>().Single();
            return window.ShowNewOrderEntryControl ? window.OrderEntryControl : window.OrderEntry;
        }

        /// <summary>
        /// Changes one value of a symbol in the stand-in's market (it reads the file again).
        /// </summary>
        public void SetMarketValue(string symbol, string code, string value)
        {
            string path = Path.Combine(DataFolder, "MarketData.xml");
            System.Xml.XmlDocument market = new System.Xml.XmlDocument();
            market.Load(path);
            ((System.Xml.XmlElement)market.SelectSingleNode("//SYMBOL[@D_Symbol='" + symbol + "']")).SetAttribute(code, value);
            // Written beside it and swapped in, so that the stand-in never reads half a file.
            string next = path + ".next";
            market.Save(next);
            File.SetLastWriteTimeUtc(next, DateTime.UtcNow.AddSeconds(1));
            File.Replace(next, path, null);
        }

        /// <summary>
        /// Opens a Robot widget in its own window, as the window's menu does, and returns its control.
        /// </summary>
        public T OpenWidget<T>(BrokerManagerWidget widget) where T : Control
        {
            List<FormWithSingleControl> before = Application.OpenForms.OfType<FormWithSingleControl>().ToList();
            Robot.StartWidget(widget, BrokerManagerWidgetStartType.Window);
            FormWithSingleControl window = Application.OpenForms.OfType<FormWithSingleControl>().Except(before).Single();
            Pump(100);
            return (T)window.TheControl;
        }

        /// <summary>
        /// Runs answer on the next form of type T that shows, from inside its modal loop.
        /// </summary>
        public void WhenShown<T>(Action<T> answer) where T : Form
        {
            List<T> before = Application.OpenForms.OfType<T>().ToList();
            Timer timer = new Timer { Interval = 50 };
            _timers.Add(timer);
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().Except(before).FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Clicks the button of that text on the next form of type T that shows.
        /// </summary>
        public void Answer<T>(string button) where T : Form
        {
            WhenShown<T>(form => ControlTree.All(form).OfType<Button>().First(b => b.Text == button).PerformClick());
        }

        /// <summary>
        /// Clicks the button of that text on the next MessageBox that shows, and keeps its text.
        /// </summary>
        public void AnswerMessageBox(string button, Action<string> text)
        {
            Timer timer = new Timer { Interval = 50 };
            _timers.Add(timer);
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                timer.Stop();
                text(box.Text);
                ControlTree.All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            };
            timer.Start();
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            return (T)field.GetValue(owner);
        }

        /// <summary>
        /// Raises a control's protected event method (OnCellMouseEnter ...), as the mouse would.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            MethodInfo info = null;
            for (Type type = control.GetType(); info == null && type != null; type = type.BaseType)
                info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null);
            info.Invoke(control, new object[] { args });
        }

        public static void Pump(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < ms);
        }

        public static void WaitFor(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(done(), what);
        }

        public void Dispose()
        {
            foreach (Timer timer in _timers)
                timer.Dispose();
            foreach (IBroker broker in Robot.BROKERS.Where(b => b.IsConnected()).ToList())
                broker.Disconnect();
            // The window's own close cleanup (its FormClosing runs it; the tests dispose instead of
            // closing, see Dispose below) cancels the pending yesterday-close request, whose failed
            // answer would otherwise send it again and reach the disposed window from the reading
            // thread, which ends the process under Mono.
            typeof(Robot).GetMethod("PreCloseCleanup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Robot, null);
            // The connection goes first, and its last answers (null bodies) are handled while the
            // windows they report to are still there: under Mono a control that is gone cannot
            // be invoked on from another thread.
            Master.ConnectionBase.Reset();
            Pump(500);
            foreach (Form form in Application.OpenForms.Cast<Form>()
                .Where(f => f.GetType().Assembly == typeof(Robot).Assembly).ToList())
                form.Dispose();
            GuiEnvironment.Authorizations.Remove("robot");
            GuiEnvironment.Authorizations.Remove("oddsmaker");
            Server.Stop();
            Directory.Delete(DataFolder, true);
        }
    }
}
