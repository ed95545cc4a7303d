using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia;
using Tests.RobotTrading;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// The Money Machine as the Robot's positions grid holds it: the Robot opened as the Tools
    /// menu opens it, the paper broker connected, a Messages tab, the Positions widget in its own window, the
    /// server's global settings (the data-server stand-in's: its Money Machine accounts and rules), and the
    /// Money Machine's paid gate granted by the test's own call. Any message box is kept in
    /// Messages and closed.
    /// </summary>
    public sealed class MoneyMachineGrid : IDisposable
    {
        public readonly RobotSession Session = new RobotSession();
        public readonly PositionsGrid Grid;
        public readonly List<string> Messages = new List<string>();
        private readonly Timer _boxes = new Timer { Interval = 50 };

        public MoneyMachineGrid()
        {
            // The Money Machine's accounts and trading rules, as the data-server stand-in's global
            // settings give them to the program.
            XmlDocument settings = new XmlDocument();
            settings.Load(System.IO.Path.Combine(Session.DataFolder, "GlobalSettings.xml"));
            GlobalDataSettings.LoadGlobalSettings(settings.DocumentElement);
            GuiEnvironment.Authorizations["bplusholly"] = true;
            Session.OpenRobot();
            Session.ConnectPaper();
            // A Messages tab, as the window's menu adds it: the Money Machine opens its treemap
            // below the window's first pane.
            Session.Robot.StartWidget(BrokerManagerWidget.Messages, BrokerManagerWidgetStartType.Tab);
            Grid = Session.OpenWidget<PositionsGrid>(BrokerManagerWidget.Positions);
            RobotSession.WaitFor(() => GlobalDataSettings.MoneyMachineProfilesRoot != null, "the grid loaded no profiles");
            _boxes.Tick += AnswerMessageBoxes;
            _boxes.Start();
        }

        /// <summary>Keeps the text of each message box that shows and closes it with its first button.</summary>
        private void AnswerMessageBoxes(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
            {
                // Mono's message box draws its text, which it keeps in msgbox_text.
                Messages.Add(box.Text + ": " + RobotSession.Field<string>(box, "msgbox_text")
                    + " [" + string.Join("/", ControlTree.All(box).OfType<Button>().Select(b => b.Text)) + "]");
                ControlTree.All(box).OfType<Button>().First().PerformClick();
            }
        }

        /// <summary>A control of a form or of the grid, by its field name.</summary>
        public static T Control<T>(object owner, string name)
        {
            return RobotSession.Field<T>(owner, name);
        }

        /// <summary>
        /// Clicks the grid's settings button and runs work inside the settings dialog once its
        /// filters and the profiles have arrived; returns when the dialog has closed (Cancel
        /// closes it when work leaves it open).
        /// </summary>
        public void InSettingsForm(Action<MoneyMachineSettingsForm> work)
        {
            Exception failure = null;
            Session.WhenShown<MoneyMachineSettingsForm>(form =>
            {
                try
                {
                    RobotSession.WaitFor(() => Control<ComboBox>(form, "comboBoxFilterCode").Items.Count > 0, "no filters in the settings form");
                    work(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    if (!form.IsDisposed && form.Visible)
                        Control<Button>(form, "buttonCancel").PerformClick();
                }
            });
            Control<Button>(Grid, "buttonMoneyMachineSettings").PerformClick();
            if (failure != null)
                throw new Xunit.Sdk.XunitException("in the settings form: " + failure + "\n" + string.Join("\n", Messages));
        }

        public void Dispose()
        {
            _boxes.Dispose();
            GuiEnvironment.Authorizations.Remove("bplusholly");
            Session.Dispose();
            // The next test's program starts with no Money Machine settings.
            XmlDocument none = new XmlDocument();
            none.LoadXml("<GLOBAL_SETTINGS><MONEY_MACHINE PAPER_TRADING_ONLY=\"0\" ACCOUNT_CODES=\"\"><TRADING_RULES>[]</TRADING_RULES></MONEY_MACHINE></GLOBAL_SETTINGS>");
            GlobalDataSettings.LoadGlobalSettings(none.DocumentElement);
        }
    }
}
