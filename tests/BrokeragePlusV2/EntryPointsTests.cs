/*
 * Runs the Robot extension's MainInit against a recording host and checks what it adds: menu
 * entries, the order of the Brokerage Panel submenu, the ver2 launch hook and the ticket's backend
 * before ver2 runs. The second test opens an alert window and a race window and checks that their
 * grid menus gain the Money Machine strip item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.TradeTicket;
using EvvoTia;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// How the program reaches Brokerage Plus ver2, its panels, Market Momentum v2 and the trade
    /// ticket: what the Robot's MainInit hands the main program. The windows themselves are WPF
    /// and do not open under Mono.
    /// </summary>
    public class EntryPointsTests
    {
        [Fact]
        public void TheRobotAddsTheVer2PanelsMomentumTigmoAndTheTicketsBackend()
        {
            // RecordingHost keeps each menu item it is given under its text, so the checks can
            // look entries up by name.
            var host = new RecordingHost(new ConnectionMaster());
            ((IMainInit)RobotInit.GetExtensions(host).Single()).MainInit();

            Assert.Contains("New Market Momentum Window v2", host.MenuItems.Keys);
            Assert.Contains("TIGmo Full Auto", host.MenuItems.Keys);
            // The submenu must hold exactly these six items in this order.
            Assert.Equal(new[] { "Positions", "Orders", "Focus Chart", "Equity Curve", "Money Machine", "Journal" },
                host.MenuItems["Brokerage Panel"].DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());

            // The launch hook is set, yet ver2 is not reported as running.
            Assert.NotNull(GuiEnvironment.ShowBrokeragePlusV2);
            Assert.False(GuiEnvironment.BrokeragePlusV2Running());
            // Until ver2 runs, the ticket's backend has no accounts and sends nothing.
            ITradingBackend backend = TradingBackend.Current;
            Assert.IsType<EvvoTia.BrokeragePlusV2.EngineTradingBackend>(backend);
            Assert.Empty(backend.Accounts);
            // Sending through this backend returns a message instead of an order.
            Assert.Equal("No broker connected", backend.Send(new TicketOrderRequest()).Message);
        }

        [Fact]
        public void TheMoneyMachineStripItemIsInTheMenusOfAlertAndRaceWindows()
        {
            var host = new RecordingHost(new ConnectionMaster());
            ((IMainInit)RobotInit.GetExtensions(host).Single()).MainInit();

            using (var alerts = new CyleNia.TIProGUI.AlertV2.AlertWindowV2(host.ConnectionMaster, ""))
            using (var race = new CyleNia.TIProGUI.RealTimeStockRace.RealTimeStockRaceForm(host.ConnectionMaster, "", "Race", "", null, TopListSortType.Max, "c_D_Change", ""))
            {
                foreach (Form window in new Form[] { alerts, race })
                {
                    // Each window is expected to hold exactly one grid, and the menu is read from
                    // it.
                    ContextMenuStrip menu = window.Controls.OfType<DataGridView>().Single().ContextMenuStrip;
                    // OnOpening is protected, so reflection raises it as if the menu were opening,
                    // and the items are read afterwards.
                    typeof(ToolStripDropDown).GetMethod("OnOpening", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
                    Assert.Contains("Money Machine strip", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                }
            }
        }
    }
}
