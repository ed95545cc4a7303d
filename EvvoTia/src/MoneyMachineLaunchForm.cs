/*
 * Builds a small fixed tool window that shows the account and profile of one positions grid and
 * passes Start/Stop and Settings clicks to that grid. The constructor attaches the robot's first
 * PositionsGrid, fills both labels and sets the buttons. AttachPositionsGrid can swap the grid
 * later, but it refreshes only the account label, leaving the profile label and buttons to
 * GetMoneyMachineProfiles and UpdateStartStopButton. RegisterLayout adds a rule that rebuilds the
 * window from a saved layout and hands it to the robot, and SaveLayout writes the pinned flag that
 * rule reads back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// The Money Machine launcher: for the positions grid it is attached to (the Robot's first one
    /// unless a grid attaches itself), it shows the account and profile and starts, stops and sets
    /// up the Money Machine through that grid.
    /// </summary>
    public class MoneyMachineLaunchForm : Form, ISaveLayout
    {
        private const string FORM_TYPE = "MONEY_MACHINE_LAUNCH_FORM";

        /// <summary>
        /// "Save as Default" of the launcher; RobotInit opens the launcher from it when present.
        /// </summary>
        public const string DEFAULT_FILENAME = "DEFAULT_MONEY_MACHINE_LAUNCHER.WTI";

        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly Robot _robot;
        private readonly Label _accountLabel = new Label { AutoSize = true };
        private readonly Label _profileLabel = new Label { AutoSize = true };
        private readonly Button _startStopButton = new Button { Width = 120, Height = 36 };
        private readonly Button _settingsButton = new Button { Text = "Settings...", Width = 120, Height = 36 };

        public static void RegisterLayout()
        {
            // Runs when a saved layout holds a launcher; with no robot window open nothing is
            // rebuilt, because the launcher needs a robot to find its grid.
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID) =>
            {
                Robot robot = RobotUtils.FindExistingRobotForm();
                if (robot == null)
                {
                    return;
                }
                // A manual start position lets the form keep the location it is given instead of
                // one chosen by Windows Forms.
                MoneyMachineLaunchForm form = new MoneyMachineLaunchForm(robot) { StartPosition = FormStartPosition.Manual };
                LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                // PINNED is the flag SaveLayout writes; a layout without it restores as unpinned.
                form.Pinned = XmlHelper.Property(description, "PINNED", false);
                robot.MoneyMachineLaunchForm = form;
            });
        }

        public MoneyMachineLaunchForm(Robot robot)
        {
            _robot = robot;
            Text = "Money Machine";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(1, 53, 79);
            ForeColor = Color.White;

            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = "Account", AutoSize = true }, 0, 0);
            layout.Controls.Add(_accountLabel, 1, 0);
            layout.Controls.Add(new Label { Text = "Profile", AutoSize = true }, 0, 1);
            layout.Controls.Add(_profileLabel, 1, 1);
            _startStopButton.ForeColor = Color.Black;
            _settingsButton.ForeColor = Color.Black;
            layout.Controls.Add(_startStopButton, 0, 2);
            layout.Controls.Add(_settingsButton, 1, 2);
            Controls.Add(layout);

            _startStopButton.Click += StartStopButton_Click;
            _settingsButton.Click += SettingsButton_Click;
            WindowIconCache.SetIcon(this, false);

            // Takes the first PositionsGrid among the robot's grid controls; with no robot or no
            // such grid the value is null, so the labels read "(none)" and "(default)" and both
            // buttons are disabled.
            AttachPositionsGrid(_robot?.GetPositionsGridUserControls().OfType<PositionsGrid>().FirstOrDefault());
            GetMoneyMachineProfiles();
            UpdateStartStopButton();
        }

        /// <summary>
        /// The grid whose account the Money Machine runs on.
        /// </summary>
        public PositionsGrid PositionsGrid { get; private set; }

        public bool Pinned { get; set; }

        WindowIconCache ISaveLayout.WindowIconCache => WindowIconCache;

        public void AttachPositionsGrid(PositionsGrid positionsGrid)
        {
            PositionsGrid = positionsGrid;
            DisplayAccountName();
        }

        /// <summary>
        /// Shows the account of the attached grid's Money Machine settings.
        /// </summary>
        public void DisplayAccountName()
        {
            string name = "";
            MoneyMachineSettingsClass settings = PositionsGrid?.MoneyMachineSettings;
            if (settings != null && _robot != null)
            {
                // The broker is found by matching its internal code to the one stored in the
                // settings; a missing broker, account or display name all end as an empty name,
                // shown as "(none)".
                IBroker broker = Robot.BROKERS.FirstOrDefault(x => x.InternalCode() == settings.BrokerInternalCode);
                Account account = broker == null ? null : _robot.GetAccount(broker, settings.UserAccountId);
                name = account?.DisplayName ?? "";
            }
            _accountLabel.Text = name == "" ? "(none)" : name;
        }

        /// <summary>
        /// Shows the name of the attached grid's Money Machine profile.
        /// </summary>
        public void GetMoneyMachineProfiles()
        {
            string name = "";
            // Without a grid the id falls back to 0 and is still looked up, so a profile with Id 0
            // would be shown; no match, or no profile list, leaves "(default)".
            int profileId = PositionsGrid?.MoneyMachineProfileId ?? 0;
            var profiles = GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles;
            if (profiles != null)
            {
                name = profiles.FirstOrDefault(x => x.Id == profileId)?.Name ?? "";
            }
            _profileLabel.Text = name == "" ? "(default)" : name;
        }

        public void UpdateStartStopButton()
        {
            bool running = PositionsGrid != null && PositionsGrid.MoneyMachineRunning;
            _startStopButton.Text = running ? "Stop" : "Start";
            // Both buttons act through the grid, so they stay disabled until one is attached.
            _startStopButton.Enabled = PositionsGrid != null;
            _settingsButton.Enabled = PositionsGrid != null;
        }

        private void StartStopButton_Click(object sender, EventArgs e)
        {
            if (PositionsGrid == null)
            {
                return;
            }
            // A running machine is stopped through StartStopMoneyMachine directly, while starting
            // goes through the grid's own button-click handler.
            if (PositionsGrid.MoneyMachineRunning)
            {
                PositionsGrid.StartStopMoneyMachine();
            }
            else
            {
                PositionsGrid.StartStopMoneyMachineButtonClick();
            }
            // Re-reads MoneyMachineRunning so the caption follows the state the grid ended in,
            // e.g. still "Start" if the start did not take effect.
            UpdateStartStopButton();
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            PositionsGrid?.ShowMoneyMachineSettings();
            // Both labels are refreshed after the settings call returns, because they read the
            // account and profile from the grid's current settings.
            GetMoneyMachineProfiles();
            DisplayAccountName();
        }

        public void SaveLayout(XmlNode parent)
        {
            // SaveBase writes the common window description under FORM_TYPE, the key
            // RegisterLayout's restore rule is registered for.
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }
    }
}
