/*
 * Builds one scrolling column of buttons from four sources: the window names registered in
 * WelcomeWindows, the strategy cards of the configuration, the commands the main program provides
 * and accepts, and an optional link to the welcome page. The main program supplies the behavior
 * through the static delegates, and the constructor reads them to decide which buttons appear.
 * Each button runs its action through a wrapper that logs failures. Restoring a layout reuses an
 * open window instead of adding a second one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.WelcomeV2
{
    /// <summary>
    /// The Welcome screen v2: one button a window the main program registered
    /// (WelcomeWindows), the ready strategies of the configuration (GUI_LIB WELCOME_V2, one
    /// CARD each with TEXT, KIND = TopList or Alerts, and CONFIG), which open through the
    /// configuration window (ConfigureAndOpen), the main program's commands, and the welcome
    /// page. One at a time; saved in layouts.
    /// </summary>
    public class WelcomeWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "WELCOME_WINDOW_V2";

        private static readonly WindowIconCache WelcomeIcon = new WindowIconCache(FORM_TYPE);

        /// <summary>The commands of the main program the screen offers, with their button text.</summary>
        private static readonly string[][] Commands =
        {
            new[] { "load-cloud", "Load a layout from the cloud" },
            new[] { "contact-support", "Contact support" },
            new[] { "about", "About" },
            new[] { "check-for-updates", "Check for updates" }
        };

        private readonly IConnectionMaster _connectionMaster;

        /// <summary>The address of the welcome page ("" for none).</summary>
        public static Func<string> WelcomePageAddress { get; set; } = () => "";

        /// <summary>Opens the configuration window on a strategy, then the window it configures.</summary>
        public static Action<ConfigurationType, string> ConfigureAndOpen { get; set; }

        /// <summary>Carries out a command of the main program.</summary>
        public static Action<string> HostCommand { get; set; }

        /// <summary>True when the main program offers the command.</summary>
        public static Func<string, bool> HostCommandAvailable { get; set; } = command => true;

        public WelcomeWindowV2(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            Name = "WelcomeWindowV2";
            // The 360 by 420 default from DefaultClientSize goes through
            // OptionsV2.WindowSizing.Pixels before it becomes the client size.
            ClientSize = OptionsV2.WindowSizing.Pixels(DefaultClientSize);
            Font = GuiEnvironment.FontSettings ?? Font;
            SetOwnName("Welcome");
            WelcomeIcon.SetIcon(this);

            // The panel is top-down with no wrapping and with AutoScroll, so a long list of
            // buttons scrolls rather than forming new columns.
            FlowLayoutPanel page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(12) };
            page.Controls.Add(new Label { Text = "What would you like to open?", AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(0, 0, 0, 8) });
            // ToList copies the registered names first, so the dictionary is not enumerated while
            // buttons are built; the name "toplist" gets the button "New Toplist".
            foreach (string name in WelcomeWindows.Names.ToList())
            {
                string window = name;
                page.Controls.Add(Button(TitleOf(window), () => WelcomeWindows.Open(window)));
            }
            foreach (XmlElement card in XmlHelper.Enum(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "WELCOME_V2"), "CARDS")))
            {
                string config = XmlHelper.Property(card, "CONFIG", "");
                // A card without CONFIG, or a host that set no ConfigureAndOpen, gets no button.
                if (config == "" || ConfigureAndOpen == null)
                {
                    continue;
                }
                // Only the exact KIND value TopList gives a top list; any other KIND, or none,
                // opens the strategy as Alerts.
                ConfigurationType kind = XmlHelper.Property(card, "KIND", "") == "TopList" ? ConfigurationType.TopList : ConfigurationType.Alerts;
                // The button text is the card's TEXT for the current culture, falling back to the
                // CONFIG value.
                page.Controls.Add(Button(XmlHelper.PropertyForCulture(card, "TEXT", config), () => ConfigureAndOpen(kind, config)));
            }
            foreach (string[] command in Commands)
            {
                string name = command[0];
                // A command needs HostCommand to be set; a null HostCommandAvailable counts as
                // allowing it.
                if (HostCommand != null && (HostCommandAvailable?.Invoke(name) ?? true))
                {
                    page.Controls.Add(Button(command[1], () => HostCommand(name)));
                }
            }
            // A null WelcomePageAddress or an empty address leaves the link out; on click,
            // Process.Start hands the address to the shell.
            string address = WelcomePageAddress?.Invoke() ?? "";
            if (address != "")
            {
                LinkLabel link = new LinkLabel { Text = "Open the welcome page", AutoSize = true, Margin = new Padding(0, 12, 0, 0) };
                link.LinkClicked += (s, e) => Process.Start(address);
                page.Controls.Add(link);
            }
            Controls.Add(page);
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(360, 420); }
        }

        public override WindowIconCache WindowIconCache
        {
            get { return WelcomeIcon; }
        }

        public IConnectionMaster ConnectionMaster
        {
            get { return _connectionMaster; }
        }

        /// <summary>The open Welcome screen, or null.</summary>
        public static WelcomeWindowV2 FindOpen()
        {
            // Disposed forms still listed in OpenForms are skipped; if several are open, the first
            // is returned.
            return Application.OpenForms.OfType<WelcomeWindowV2>().FirstOrDefault(w => !w.IsDisposed);
        }

        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, dockName, dockTitle, dockPanelID) =>
            {
                // Reusing an open window means that a layout with this entry twice, or one
                // restored while the screen is open, leaves a single window. Otherwise a new
                // window is built on the connection that FindConnectionMaster returns for an empty
                // name.
                WelcomeWindowV2 window = FindOpen() ?? new WelcomeWindowV2(GuiEnvironment.FindConnectionMaster(""));
                window.Pinned = XmlHelper.Property(description, "PINNED", false);
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, dockName, dockTitle, dockPanelID);
            });
        }

        public override void SaveLayout(XmlNode parent)
        {
            // ActualSize goes into the base description, and PINNED is the only property added to
            // it.
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        private static string TitleOf(string window)
        {
            // Expects a non-empty name, because window[0] throws on an empty string.
            return "New " + char.ToUpperInvariant(window[0]) + window.Substring(1);
        }

        private static Button Button(string text, Action act)
        {
            Button button = new Button { Text = text, AutoSize = true, MinimumSize = new Size(260, 0), TextAlign = ContentAlignment.MiddleLeft };
            button.Click += (s, e) =>
            {
                try
                {
                    act();
                }
                catch (Exception exception)
                {
                    // A failing action is logged with the button text and swallowed, so one bad
                    // handler leaves the screen usable.
                    SupportUploadLogger.LogError("WelcomeWindowV2 - " + text + " failed", exception);
                }
            };
            return button;
        }
    }
}
