using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Logging;
using CyleNia.TIProGUI.AlertV2;

namespace CyleNia.TIProGUI.ChannelBarV2
{
    /// <summary>
    /// The v2 channel bar: the channel list page (PageAddress), shown as its link, which opens it
    /// in the browser. One is kept per dock window; FindOpen finds a floating one.
    /// </summary>
    public class ChannelBarWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "CHANNEL_BAR_V2";
        // Left at the top of the window's padding: Mono's LinkLabel draws its text clipped away when
        // aligned or padded itself.
        private readonly LinkLabel _link = new LinkLabel { Dock = DockStyle.Fill };

        public ChannelBarWindowV2()
        {
            ClientSize = new System.Drawing.Size(600, 60);
            Padding = new Padding(12);
            Controls.Add(_link);
            _link.LinkClicked += (sender, e) =>
            {
                if (_link.Text == "")
                    return;
                // As the menus' links: a page that cannot be opened (no browser) is logged, and
                // does not end the program.
                try
                {
                    Process.Start(new ProcessStartInfo(_link.Text) { UseShellExecute = true })?.Dispose();
                }
                catch (Exception ex)
                {
                    TILogger.Warning("The page " + _link.Text + " could not be opened: " + ex.Message);
                }
            };
            SetOwnName("Channel Bar");
            VisibleChanged += (sender, e) => _link.Text = PageAddress?.Invoke(null != CurrentDock) ?? "";
        }

        /// <summary>
        /// The address of the channel page, docked or not; the main window sets it.
        /// </summary>
        public static Func<bool, string> PageAddress { get; set; }

        /// <summary>
        /// The address of the page of a channel list: the list's own address, when it is one.
        /// </summary>
        public static string ListAddress(string list)
        {
            Uri address;
            return Uri.TryCreate((list ?? "").Trim(), UriKind.Absolute, out address) ? address.ToString() : "";
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        /// <summary>
        /// The open channel bar, or null.
        /// </summary>
        public static ChannelBarWindowV2 FindOpen()
        {
            return FindOpenWindow<ChannelBarWindowV2>();
        }

        /// <summary>
        /// Shows the open channel bar, or opens one (docked when the user docks new windows).
        /// </summary>
        public static void Open()
        {
            ChannelBarWindowV2 open = FindOpen();
            if (null != open)
            {
                open.ShowForUse();
                return;
            }
            ChannelBarWindowV2 bar = new ChannelBarWindowV2();
            if (GuiEnvironment.openInDockWindow)
                bar.DockOnOpening("MainDockForm", "Dock Window");
            else
            {
                GuiEnvironment.SetWindowOpeningPosition(bar);
                bar.Show();
            }
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new ChannelBarWindowV2());
        }
    }
}
