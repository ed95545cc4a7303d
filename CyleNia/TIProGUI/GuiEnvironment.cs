using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The settings and state that every window of the program shares: the configuration read
    /// at start-up, the options the user chose, the global settings sent by the server, and
    /// the hooks through which one part calls another. The main program fills it in; the
    /// windows and extensions read it.
    ///
    /// This file holds the members that several parts use. Members that only one part uses
    /// are in GuiEnvironment.LimitedModeAndMenus.cs (004), GuiEnvironment.MainProgramOptions.cs
    /// (007) and GuiEnvironment.ExtraMenusAndHelpers.cs (010).
    /// </summary>
    public static partial class GuiEnvironment
    {
        #region Configuration and server settings

        /// <summary>
        /// The whole product configuration: the root of Common.xml, then of the product XML,
        /// then of the user's own settings file. XmlHelper reads a later file's value over an
        /// earlier one's.
        /// </summary>
        public static List<XmlNode> AppConfig { get; set; } = new List<XmlNode>();

        /// <summary>
        /// The GUI_LIB nodes of the product configuration.
        /// </summary>
        public static List<XmlNode> XmlConfig { get; set; } = new List<XmlNode>();

        /// <summary>
        /// The settings documents the server sent after login (get_tipro_settings), newest last. Empty
        /// until ReceivedGlobalSettings.
        /// </summary>
        public static List<XmlNode> GlobalSettings { get; set; } = new List<XmlNode>();

        /// <summary>
        /// True once GlobalSettings holds the server's answer.
        /// </summary>
        public static bool ReceivedGlobalSettings { get; set; }

        /// <summary>
        /// Development mode: set from the command line; shows extra menu items and tools.
        /// </summary>
        public static bool DevelopmentMode { get; set; }

        /// <summary>
        /// The folder of the user's layouts, settings and logs.
        /// </summary>
        public static string DataDirectory { get; set; }

        /// <summary>
        /// The internal name of the product (APP_NAME INTERNAL), which also names the folder of
        /// the shared default layouts.
        /// </summary>
        public static string AppNameInternal { get; set; }

        /// <summary>
        /// The user id of the logged-in account, 0 before login.
        /// </summary>
        public static int UserId { get; set; }

        /// <summary>
        /// The services the server says this account may use, by service name ("oddsmaker",
        /// "robot", "ai" ...). A service missing from the map is not authorized.
        /// </summary>
        public static readonly Dictionary<string, bool> Authorizations = new Dictionary<string, bool>();

        /// <summary>
        /// Code to run when the authorization of a service (the key) changes.
        /// </summary>
        public static readonly Dictionary<string, Action> AuthorizationsCode = new Dictionary<string, Action>();

        /// <summary>
        /// The number of OddsMaker trials (LayoutManager.OddsMakerTrials) that stands for a
        /// subscription: OddsMaker may be used without counting trials.
        /// </summary>
        public const int SUBSCRIBED_ODDSMAKER_TRIALS = -1;

        /// <summary>
        /// White-label builds, set from the permissions answer or the build.
        /// </summary>
        public static bool OPTIMA { get; set; }
        public static bool SPC { get; set; }
        public static bool MIBEVIO { get; set; }
        public static bool QUADARO { get; set; }

        /// <summary>
        /// Marketing pages; UserMarketingData ("?username=...&amp;") is appended before the
        /// product parameter.
        /// </summary>
        public static string MarketingLink { get; set; } = "";
        public static string BrokeragePlusMarketingLink { get; set; } = "";
        public static string UserMarketingData { get; set; } = "?";

        /// <summary>
        /// The templates of the alert texts, by kind of window, from the global settings.
        /// </summary>
        public static string DefaultAlertTemplate { get; set; } = "";
        public static string StrategyTradeWindowAlertTemplate { get; set; } = "";
        public static string RBI_GBIWindowAlertTemplate { get; set; } = "";

        #endregion

        #region Connections

        private static readonly Dictionary<string, IConnectionMaster> _connectionMasters = new Dictionary<string, IConnectionMaster>();

        /// <summary>
        /// Registers a connection under a name ("" is the main program's own connection).
        /// </summary>
        public static void Add(string name, IConnectionMaster connectionMaster)
        {
            lock (_connectionMasters)
            {
                _connectionMasters[name ?? ""] = connectionMaster;
            }
        }

        /// <summary>
        /// The connection registered under name, or null. Layouts store the name of the
        /// connection a window used (its CONNECTION property) and look it up here.
        /// </summary>
        public static IConnectionMaster FindConnectionMaster(string name = "")
        {
            lock (_connectionMasters)
            {
                IConnectionMaster result;
                _connectionMasters.TryGetValue(name ?? "", out result);
                return result;
            }
        }

        #endregion

        #region Windows, fonts and grids

        /// <summary>
        /// The main window; windows without a parent of their own open next to it.
        /// </summary>
        public static Form MAIN_FORM_OBJECT { get; set; }

        /// <summary>
        /// The icon of the program, set by the main window (WindowIconCache.SetIcon).
        /// </summary>
        public static Icon Icon { get; set; }

        /// <summary>
        /// The icon of the main window.
        /// </summary>
        public static readonly WindowIconCache DefaultIcon = new WindowIconCache("MAIN_FORM");

        /// <summary>
        /// The language of the texts.
        /// </summary>
        public static readonly CultureManager CultureManager = new CultureManager();

        public const string DEFAULT_FONT = "Microsoft Sans Serif";
        public const float DEFAULT_FONTSIZE = 8.25F;

        /// <summary>
        /// The font the user chose for every window (Options); IFont windows read it.
        /// </summary>
        public static Font FontSettings { get; set; } = new Font(DEFAULT_FONT, DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);

        /// <summary>
        /// How much bigger than the default font a font is, to scale sizes that were laid out
        /// for the default font.
        /// </summary>
        public static double GetFontAdjustFactor(Font font)
        {
            if (font == null)
            {
                return 1.0;
            }
            return font.SizeInPoints / DEFAULT_FONTSIZE;
        }

        /// <summary>
        /// Options that every window follows.
        /// </summary>
        public static bool SnapToGrid { get; set; }
        public static bool openInDockWindow { get; set; }
        public static bool openRelativeToMainWindow { get; set; }
        public static bool HighlightGridRow { get; set; }
        public static bool ShowGridLines { get; set; } = true;
        public static bool autosizeColumns { get; set; }
        public static bool IntegrationSupportSingleClick { get; set; }
        public static bool IntegrationSupportUpDownKeys { get; set; }

        /// <summary>
        /// Set just before a window is restored from a menu click, so that its restore knows it
        /// was opened by the user rather than by a layout; the window clears it.
        /// </summary>
        public static bool CLICKED_MAIN_FORM_MENU { get; set; }

        /// <summary>
        /// Windows 10 draws an invisible border around windows. Sizes saved in a layout leave
        /// it out, and restoring adds it back, so that a layout keeps its look on every system.
        /// The main program sets it at start (on Windows 10 and later, unless the configuration
        /// turns the fix off), with the border's size from the configuration.
        /// </summary>
        public static bool RunningWin10 { get; set; }

        public static int WIDTH_INCREASE { get; set; } = 14;
        public static int HEIGHT_INCREASE { get; set; } = 7;

        /// <summary>
        /// How far each newly opened window is moved from its parent.
        /// </summary>
        private const int OPENING_OFFSET = 30;

        /// <summary>
        /// Places a new window next to its parent (the main window when parent is null), moved
        /// down and right so it does not hide the parent's title, and kept on the parent's
        /// screen.
        /// </summary>
        public static void SetWindowOpeningPosition(Form form, Form parent = null)
        {
            if (form == null)
            {
                return;
            }
            Point? location = OpeningLocation(form.Size, parent);
            if (location.HasValue)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = location.Value;
            }
        }

        /// <summary>
        /// Writes the opening position of SetWindowOpeningPosition into the WINDOW node of a
        /// window layout, before the layout is restored.
        /// </summary>
        public static void SetWindowOpeningPositionXML(XmlNode layout, Form parent = null)
        {
            XmlElement window = layout == null ? null : (layout.Name == "WINDOW" ? layout : layout["WINDOW"]) as XmlElement;
            if (window == null)
            {
                return;
            }
            int width;
            int height;
            int.TryParse(window.GetAttribute("Width"), out width);
            int.TryParse(window.GetAttribute("Height"), out height);
            Point? location = OpeningLocation(new Size(width, height), parent);
            if (location.HasValue)
            {
                window.SetAttribute("Top", location.Value.Y.ToString());
                window.SetAttribute("Left", location.Value.X.ToString());
            }
        }

        private static Point? OpeningLocation(Size size, Form parent)
        {
            Form anchor = parent != null && !parent.IsDisposed ? parent : MAIN_FORM_OBJECT;
            if (anchor == null || anchor.IsDisposed)
            {
                return null;
            }
            Rectangle bounds = anchor.WindowState == FormWindowState.Normal ? anchor.Bounds : anchor.RestoreBounds;
            Rectangle workingArea = Screen.FromRectangle(bounds).WorkingArea;
            int left = bounds.Left + OPENING_OFFSET;
            int top = bounds.Top + OPENING_OFFSET;
            // Pulled back so the whole window is on the parent's screen where it fits.
            left = Math.Max(workingArea.Left, Math.Min(left, workingArea.Right - size.Width));
            top = Math.Max(workingArea.Top, Math.Min(top, workingArea.Bottom - size.Height));
            return new Point(left, top);
        }

        /// <summary>
        /// The open windows, copied, so that the caller may close some of them: the top-level
        /// ones and those inside dock windows.
        /// </summary>
        internal static List<Form> OpenForms()
        {
            List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
            return forms.Concat(forms.OfType<MainDockForm>().SelectMany(dock => dock.ChildForms)).Distinct().ToList();
        }

        #endregion

        #region Use cases and general info

        /// <summary>
        /// Tells the server that the user did something ("Main.File.Exit",
        /// "Robot.Main.StrategyGrid.NewStrategy" ...), so that the product's use can be counted.
        /// Fire and forget: no answer is awaited, and nothing is sent without a connection.
        /// </summary>
        public static void RecordUseCase(string useCase, ISendManager sendManager)
        {
            if (sendManager == null || string.IsNullOrEmpty(useCase))
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "record_use_case", "use_case", useCase));
        }

        private static readonly Dictionary<ISendManager, GeneralInfo> _generalInfo = new Dictionary<ISendManager, GeneralInfo>();

        /// <summary>
        /// The general information the server holds for every user of a connection (the number
        /// of OddsMaker days ...). The first call for a connection asks the server for it; later
        /// calls return the same object, which the caller refreshes with RequestNow.
        /// </summary>
        public static GeneralInfo GetGeneralInfo(ISendManager sendManager)
        {
            GeneralInfo result;
            bool created = false;
            lock (_generalInfo)
            {
                if (!_generalInfo.TryGetValue(sendManager, out result))
                {
                    result = new GeneralInfo();
                    _generalInfo[sendManager] = result;
                    created = true;
                }
            }
            if (created)
            {
                result.RequestNow(sendManager);
            }
            return result;
        }

        #endregion
    }
}
