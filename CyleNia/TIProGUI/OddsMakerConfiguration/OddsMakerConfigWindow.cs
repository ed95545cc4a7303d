using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.OddsMakerConfiguration
{
    /// <summary>
    /// The OddsMaker settings of an alert strategy: the strategy's config and name, its alert window
    /// and the saved settings (side, entry window, exits). OK confirms them for a run or for showing
    /// results. Built in code in its plainest form.
    /// </summary>
    public class OddsMakerConfigWindow : Form
    {
        public OddsMakerConfigWindow(string config, IConnectionMaster connectionMaster, string strategyName, AlertForm alertForm, OddsMakerConfigMemento settings)
        {
            Config = config ?? "";
            ConnectionMaster = connectionMaster;
            StrategyName = strategyName ?? "";
            AlertForm = alertForm;
            Settings = settings ?? new OddsMakerConfigMemento();

            Text = "OddsMaker - " + StrategyName;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 180);
            var summary = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = StrategyName + "\r\n" + (Settings.Long ? "Long" : "Short") +
                    ", entries from " + Settings.EntryMinutesStart + " minutes after the open to " +
                    Settings.EntryMinutesEnd + " minutes before the close" +
                    (Settings.UseProfitTarget ? ", profit target " + Settings.ProfitTarget : "")
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 80 };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(summary);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The strategy's alert config.</summary>
        public string Config { get; }

        public IConnectionMaster ConnectionMaster { get; }

        public string StrategyName { get; }

        /// <summary>The strategy's alert window.</summary>
        public AlertForm AlertForm { get; }

        /// <summary>The OddsMaker settings shown.</summary>
        public OddsMakerConfigMemento Settings { get; }
    }
}
