using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>
    /// The v2 toolbar of the main window. When it is offered, Tools gets a "Toolbar v2" switch;
    /// the user's choice is kept. While it is on, the main window's menu strip is the toolbar
    /// (View) and the window's moves are published to the form snapper. With saveBoundsOnClose
    /// the window's bounds at closing are written to the support log.
    /// </summary>
    public sealed class ToolbarV2Host
    {
        private readonly Form _form;
        private readonly UserToolbarChoice _choice;
        private readonly ToolStripMenuItem _switch;

        private ToolbarV2Host(Form form, MenuStrip menu, UserToolbarChoice choice, ToolbarStartup startup)
        {
            _form = form;
            _choice = choice;
            Startup = startup;
            View = new ToolbarV2View(menu);
            IsOn = startup.Enabled && (choice.Load() ?? startup.DefaultOn);
            _switch = new ToolStripMenuItem("Toolbar v2") { CheckOnClick = true, Checked = IsOn, Visible = startup.Enabled };
            _switch.CheckedChanged += (s, e) => SetOn(_switch.Checked);
        }

        public ToolbarStartup Startup { get; }

        /// <summary>The toolbar is in use.</summary>
        public bool IsOn { get; private set; }

        public ToolbarV2View View { get; }

        /// <summary>Tells the form snapper where the toolbar now is.</summary>
        public Action SnapBoundsPublisher { get; set; }

        /// <summary>Raised when the toolbar is switched on or off.</summary>
        public event Action<bool> Switched;

        /// <summary>Attaches the toolbar to the main window.</summary>
        public static ToolbarV2Host Attach(Form form, MenuStrip menu, ToolStripMenuItem toolsMenu,
            UserToolbarChoice choice, ToolbarStartup startup, bool saveBoundsOnClose)
        {
            ToolbarV2Host host = new ToolbarV2Host(form, menu, choice ?? new UserToolbarChoice(), startup ?? ToolbarStartup.From(null));
            toolsMenu?.DropDownItems.Add(host._switch);
            form.ResizeEnd += (s, e) =>
            {
                if (host.IsOn)
                {
                    host.SnapBoundsPublisher?.Invoke();
                }
            };
            if (saveBoundsOnClose)
            {
                form.FormClosing += (s, e) => SupportUploadLogger.Log("ToolbarV2Host - closing at " + form.Bounds + (host.IsOn ? " (toolbar v2 on)" : ""));
            }
            return host;
        }

        /// <summary>The main window's title for the product name.</summary>
        public static string TitleName(string productDisplayName, bool toolbarOn)
        {
            return toolbarOn ? productDisplayName + " Toolbar" : productDisplayName;
        }

        private void SetOn(bool on)
        {
            if (on == IsOn)
            {
                return;
            }
            IsOn = on;
            _choice.Save(on);
            if (on)
            {
                SnapBoundsPublisher?.Invoke();
            }
            Switched?.Invoke(on);
        }
    }
}
