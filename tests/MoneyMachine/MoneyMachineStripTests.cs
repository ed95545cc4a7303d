using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using EvvoTia;
using Xunit;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// The Money Machine strip on an alert window: the Robot's "Money Machine strip" item in the
    /// window's menu puts it on, the window's layout keeps it, and its Arm button arms the window's
    /// strategy on the account's running session, fed by the window's own alerts. (With no session
    /// running, Arm first asks in MmStartDialog, a WPF card that does not open under Mono.)
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineStripTests : IDisposable
    {
        /// <summary>New highs of the desk's symbol, the only one priced between 49 and 51.</summary>
        private const string CONFIG = "O=1&MinPrice=49&MaxPrice=51&Sh_NHP=on&WN=Strip+test";
        private readonly Tests.DalneVia.DalneViaStandIn _dalneVia;
        private readonly string _file = Path.Combine(Path.GetTempPath(), "mm-strip-" + Guid.NewGuid().ToString("N") + ".xml");
        private MoneyMachineDesk _desk;

        public MoneyMachineStripTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            _dalneVia = dalneVia;
        }

        public void Dispose()
        {
            if (_desk != null)
                _desk.Dispose();
            foreach (Form form in Application.OpenForms.OfType<AlertWindowV2>().ToList())
                form.Close();
            File.Delete(_file);
        }

        /// <summary>The program's start: the Robot's MainInit, and the alert window's layout rule.</summary>
        private static void StartProgram(IConnectionMaster master)
        {
            ((IMainInit)RobotInit.GetExtensions(new RecordingHost(master)).Single()).MainInit();
            AlertWindowV2.RegisterLayout();
        }

        private static Control Strip(Form window)
        {
            return window.Controls.Cast<Control>().SingleOrDefault(c => c.GetType().Name == "MmStrip");
        }

        /// <summary>
        /// Clicks "Money Machine strip" in the menu of the window's grid, opened as the menu key
        /// opens it (WM_CONTEXTMENU).
        /// </summary>
        private static Control ToggleStrip(Form window)
        {
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            Message menuKey = Message.Create(grid.Handle, 0x7B, grid.Handle, new IntPtr(-1));
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { menuKey });
            ContextMenuStrip menu = grid.ContextMenuStrip;
            menu.Items.OfType<TIToolStripMenuItem>().First(i => i.Text == "Money Machine strip").PerformClick();
            menu.Close();
            return Strip(window);
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Saves the window to a window file, closes it and opens the file, as the program does.</summary>
        private AlertWindowV2 SaveCloseAndOpen(AlertWindowV2 window)
        {
            LayoutManager.Instance().SaveOne(window, _file);
            window.Close();
            LayoutManager.Instance().Restore(_file, false, false, "", "", 0, false, true, false);
            return Application.OpenForms.OfType<AlertWindowV2>().Single(f => !f.IsDisposed && f != window);
        }

        [Fact]
        public void TheStripComesBackWithTheWindowsLayout()
        {
            _desk = new MoneyMachineDesk(_dalneVia, 50.0);
            StartProgram(_desk.Master);
            AlertWindowV2 window = new AlertWindowV2(_desk.Master, CONFIG);
            window.Show();
            Control strip = ToggleStrip(window);
            Assert.Equal(_desk.Account.Name, Field<ComboBox>(strip, "_account").SelectedItem);
            Field<NumericUpDown>(strip, "_size").Value = 250;
            Field<ComboBox>(strip, "_sizeUnit").SelectedItem = "shares";
            Field<ComboBox>(strip, "_side").SelectedItem = "Short";
            Field<NumericUpDown>(strip, "_stop").Value = 3.5m;

            Control back = Strip(SaveCloseAndOpen(window));

            Assert.NotNull(back);
            Assert.Equal(_desk.Account.Name, Field<ComboBox>(back, "_account").SelectedItem);
            Assert.Equal(250, Field<NumericUpDown>(back, "_size").Value);
            Assert.Equal("shares", Field<ComboBox>(back, "_sizeUnit").SelectedItem);
            Assert.Equal("Short", Field<ComboBox>(back, "_side").SelectedItem);
            Assert.Equal(3.5m, Field<NumericUpDown>(back, "_stop").Value);
        }

        /// <summary>
        /// A layout restored before the broker has connected its accounts (at the program's start)
        /// keeps the strip's account, to be chosen once it is there.
        /// </summary>
        [Fact]
        public void AStripOpenedBeforeItsAccountIsThereKeepsItInTheLayout()
        {
            StartProgram(new ConnectionMaster());
            XmlDocument layout = new XmlDocument();
            layout.LoadXml("<LAYOUT><WINDOW FORM_TYPE=\"" + AlertWindowV2.FORM_TYPE + "\" CONFIG=\"O=1\">"
                + "<MONEY_MACHINE_STRIP ACCOUNT=\"SIM-7\" SIZE=\"100\" SHARES=\"1\" SIDE=\"Long\" STOP=\"2\" /></WINDOW></LAYOUT>");
            layout.Save(_file);
            LayoutManager.Instance().Restore(_file, false, false, "", "", 0, false, true, false);
            AlertWindowV2 window = Application.OpenForms.OfType<AlertWindowV2>().Single(f => !f.IsDisposed);
            Assert.Empty(Field<ComboBox>(Strip(window), "_account").Items);

            LayoutManager.Instance().SaveOne(window, _file);

            XmlDocument saved = new XmlDocument();
            saved.Load(_file);
            Assert.Equal("SIM-7", ((XmlElement)saved.SelectSingleNode("//MONEY_MACHINE_STRIP")).GetAttribute("ACCOUNT"));
        }

        [Fact]
        public void ArmOnARunningSessionEntersOnTheWindowsAlerts()
        {
            _desk = new MoneyMachineDesk(_dalneVia, 50.0);
            MoneyMachineSessionClass session = _desk.Start(_desk.Settings());
            StartProgram(_desk.Master);
            AlertWindowV2 window = new AlertWindowV2(_desk.Master, CONFIG);
            window.Show();
            Control strip = ToggleStrip(window);
            Field<NumericUpDown>(strip, "_size").Value = 100;
            Field<ComboBox>(strip, "_sizeUnit").SelectedItem = "shares";

            Field<Button>(strip, "_arm").PerformClick();

            Assert.Equal("Armed on " + _desk.Account.Name + ".", Field<Label>(strip, "_status").Text);
            Assert.Equal("Disarm", Field<Button>(strip, "_arm").Text);
            Assert.True(_desk.JournalHas(" from " + window.Text + "."), string.Join("\n", _desk.Journal));
            // A new high of the symbol in the window's alerts.
            _desk.SetValue("RD", "100");
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 20000), "no fill: " + string.Join("\n", _desk.Journal));
            Assert.Equal(2, Field<System.Collections.IEnumerable>(session, "_armed").Cast<object>().Count());
        }

        [Fact]
        public void DisarmTakesTheWindowsStrategyOffTheSession()
        {
            _desk = new MoneyMachineDesk(_dalneVia, 50.0);
            MoneyMachineSessionClass session = _desk.Start(_desk.Settings());
            StartProgram(_desk.Master);
            AlertWindowV2 window = new AlertWindowV2(_desk.Master, CONFIG);
            window.Show();
            Control strip = ToggleStrip(window);
            Button arm = Field<Button>(strip, "_arm");
            arm.PerformClick();
            Assert.Equal(2, Field<System.Collections.IEnumerable>(session, "_armed").Cast<object>().Count());

            arm.PerformClick();

            Assert.Equal("Disarmed.", Field<Label>(strip, "_status").Text);
            Assert.Equal("Arm", arm.Text);
            Assert.Equal(1, Field<System.Collections.IEnumerable>(session, "_armed").Cast<object>().Count());
            _desk.SetValue("RD", "100");
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 0, 4000), string.Join("\n", _desk.Journal));
        }
    }
}
