using System;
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

namespace Tests.Brokers
{
    using Robot = EvvoTia.Robot;

    /// <summary>
    /// The Robot as the program opens it, signed in to the data-server stand-in: its constructor
    /// loads the broker parts from *BrokerInterface.DLL beside the tests and listens to each.
    /// Broker tests take their broker from the Robot's list and look at what the Robot made of
    /// its reports.
    /// </summary>
    public sealed class RobotBrokerFixture : IDisposable
    {
        public const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public RobotBrokerFixture()
        {
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            if (!WaitFor(() => _master.LoginManager.AccountStatus == AccountStatus.GoodAccount))
                throw new InvalidOperationException("the stand-in did not sign the user in");
            Robot = new Robot(_master);
            // The brokers report to the current host; a Robot takes that over unless another kind
            // of host (Brokerage Plus ver2) holds it.
            if (RobotUtils.Current != Robot)
                throw new InvalidOperationException("the Robot is not the trading host: " + RobotUtils.Describe(RobotUtils.Current));
        }

        public Robot Robot { get; }

        /// <summary>The last loaded broker of the type: the one this fixture's Robot listens to.</summary>
        public T Broker<T>(Func<T, bool> which = null) where T : IBroker
        {
            return Robot.BROKERS.OfType<T>().Last(b => which == null || which(b));
        }

        /// <summary>Waits, handling window messages, until the condition holds; false after the time (ms).</summary>
        public static bool WaitFor(Func<bool> condition, int waitMs = WAIT_MS)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > waitMs)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            foreach (IBroker broker in Robot.BROKERS.ToList().Where(b => b.IsConnected()))
                broker.Disconnect();
            // The Robot refreshes a symbol's chart orders 150 ms after its orders change, from
            // timers that outlive the window: let them run while it is still there.
            WaitFor(() => false, 500);
            // Requests still open (yesterday's closes) are answered with null when the connection
            // goes, and the Robot's answer handlers still write to the window.
            _master.ConnectionBase.Reset();
            WaitFor(() => false, 200);
            // The window was never shown, so closing it raises no FormClosed: raise it, for the
            // Robot's own leave-taking (the shared host, the layout hook), then let the code that
            // it registered for its authorizations go with it.
            typeof(Form).GetMethod("OnFormClosed", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Robot, new object[] { new FormClosedEventArgs(CloseReason.UserClosing) });
            foreach (string key in GuiEnvironment.AuthorizationsCode.Where(p => p.Value.Target == Robot).Select(p => p.Key).ToList())
                GuiEnvironment.AuthorizationsCode.Remove(key);
            Robot.Dispose();
            _server.Stop();
        }
    }
}
