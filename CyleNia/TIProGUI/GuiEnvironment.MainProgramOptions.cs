using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The members that the main program (007) alone uses: its options, the texts and links of
    /// its configuration and global settings, and the hooks through which its windows reach
    /// the main window.
    /// </summary>
    public static partial class GuiEnvironment
    {
        #region Connection and identity

        /// <summary>
        /// The data server used when the configuration names none (the stand-in on this
        /// machine).
        /// </summary>
        public const string DEFAULT_CONECCTION_HOST = "127.0.0.1";
        public const int DEFAULT_CONECCTION_PORT = 7500;

        /// <summary>
        /// The title of the hidden window that tells a second copy of the program that one is
        /// running; window lists skip it.
        /// </summary>
        public const string ELDELIO_IS_RUNNING = "EldeLio is running";

        #endregion

        #region Options of the main program

        public static bool MuteSounds { get; set; }
        public static bool LimitAlertAfterHours { get; set; }
        public static bool WarnOnPrivateList { get; set; } = true;

        /// <summary>The text of the warning before a private symbol list is shared.</summary>
        public static string WarnOnPrivateListMessage { get; set; } = "";

        public static bool BeakerOpensOddsMakerClassic { get; set; }

        /// <summary>
        /// The name of the OddsMaker window that the Strategy Lab menu and the beaker open.
        /// </summary>
        public static string ChosenOddsMakerName
        {
            get { return BeakerOpensOddsMakerClassic ? "OddsMaker Classic" : "OddsMaker"; }
        }

        public static bool LiveQuotesInLists { get; set; }
        public static bool ChartFollowsAiSignalTimeframe { get; set; }
        public static double HollyDefaultDollars { get; set; } = 1500;
        public static bool ShowLayoutConversionSummary { get; set; } = true;

        /// <summary>Classic windows of a layout open as their version 2 windows.</summary>
        public static bool OpenClassicWindowsAsV2 { get; set; }
        public static bool ignoreMinColumnSizes { get; set; }
        public static bool ConfigWindowRemembersLocation { get; set; }
        public static bool showDockedWindowInstructions { get; set; } = true;
        public static bool SmallConfigWindow { get; set; }
        public static bool CSVLogger { get; set; }
        public static bool SimpleFormatting { get; set; }

        /// <summary>True while the language is being switched.</summary>
        public static bool LanguageChanged { get; set; }

        /// <summary>The limits of the account: alerts and charts open at once.</summary>
        public static int MaxLimitAlerts { get; set; } = 500;
        public static int MaxLimitCharts { get; set; } = 10;

        /// <summary>How the OddsMaker columns are chosen (a ConfigurationType name).</summary>
        public static string OddsMakerColumnConfigType { get; set; } = "";

        /// <summary>Symbol surfing: windows surfed at once and milliseconds between surfs.</summary>
        public static int surfingItemsPerWindow { get; set; } = 3;
        public static int timeBetweenSurfs { get; set; } = 9000;

        /// <summary>
        /// Shows the surfing state in the main window (enabled, fraction of the time until the
        /// next surf).
        /// </summary>
        public static Action<bool, double> UpdateSurfingStatus;

        /// <summary>The symbol lists named last, newest first (codes separated by commas).</summary>
        public static string RecentSymbolLists { get; set; } = "";
        public static string CommonSymbolListCodes { get; set; } = "";

        /// <summary>The news sources the user does not want to see.</summary>
        public static List<string> ExcludedNewsSources { get; set; } = new List<string>();

        /// <summary>The OddsMaker's trade costs and account.</summary>
        public static double Commission { get; set; }
        public static double CommissionMinimum { get; set; }
        public static double Slippage { get; set; }
        public static double SlippageMinimum { get; set; }
        public static double StartingEquity { get; set; }
        public static double ShareSize { get; set; }
        public static string PositionSizing { get; set; } = "";

        #endregion

        #region Chart drawings

        /// <summary>
        /// The annotations drawn on charts (saved in ANNOTATION_CACHE.xml of the data folder).
        /// </summary>
        public static readonly ChartDrawingCache ChartAnnotationCache = new ChartDrawingCache("ANNOTATIONS");

        /// <summary>
        /// The drawing tools of the browser charts (saved in
        /// BROWSER_CHARTS_DRAWING_TOOLS_CACHE.xml of the data folder).
        /// </summary>
        public static readonly ChartDrawingCache BrowserChartDrawingToolsCache = new ChartDrawingCache("DRAWING_TOOLS");

        #endregion

        #region External linking

        /// <summary>
        /// The External Linking window of the main program (one for the program, shown and
        /// hidden); it sends the linked symbols on to the user's outside programs.
        /// </summary>
        public static ExternalLinking externalLinking;

        #endregion

        #region Symbol lists

        /// <summary>
        /// The symbol list window of the main program (one for the program, shown and hidden).
        /// </summary>
        public static SymbolListForm symbolListForm { get; set; }

        private static readonly Dictionary<IConnectionMaster, SymbolListsCacheManager> _symbolListsCacheManagers = new Dictionary<IConnectionMaster, SymbolListsCacheManager>();

        /// <summary>
        /// The symbol lists of a connection; the first call asks the server for them. Null for
        /// no connection.
        /// </summary>
        public static SymbolListsCacheManager GetSymbolListsCacheManager(IConnectionMaster connectionMaster)
        {
            if (connectionMaster == null)
            {
                return null;
            }
            SymbolListsCacheManager manager;
            lock (_symbolListsCacheManagers)
            {
                if (_symbolListsCacheManagers.TryGetValue(connectionMaster, out manager) && !manager.IsDisposed)
                {
                    return manager;
                }
                manager = new SymbolListsCacheManager(connectionMaster);
                _symbolListsCacheManagers[connectionMaster] = manager;
            }
            manager.RefreshFromServer();
            return manager;
        }

        /// <summary>
        /// Forgets the symbol lists of every connection (the connection changed).
        /// </summary>
        public static void ClearSymbolListsCacheManager()
        {
            List<SymbolListsCacheManager> managers;
            lock (_symbolListsCacheManagers)
            {
                managers = _symbolListsCacheManagers.Values.ToList();
                _symbolListsCacheManagers.Clear();
            }
            foreach (SymbolListsCacheManager manager in managers)
            {
                manager.Dispose();
            }
        }

        #endregion

        #region Layouts

        /// <summary>The layout restored at start and saved on exit.</summary>
        public static string DefaultLayoutFile { get; set; }

        /// <summary>True when the default layout was restored at start.</summary>
        public static bool DefaultLayoutOn { get; set; }

        /// <summary>The cloud code of the default layout served to a new user.</summary>
        public static string DefaultLayoutCode { get; set; }

        /// <summary>
        /// Closes a window of a layout that is being replaced, in place of Close.
        /// </summary>
        public static Action<Form> FormLayoutClosedCode;

        /// <summary>
        /// Where the main window was and is to be put (a layout moves it).
        /// </summary>
        public static int currentMainWindowLeft { get; set; }
        public static int currentMainWindowTop { get; set; }
        public static int newMainWindowLeft { get; set; }
        public static int newMainWindowTop { get; set; }

        /// <summary>The screen the main window is on.</summary>
        public static Screen CurrentScreen { get; set; }

        #endregion

        #region Texts, links and services from the configuration

        public static string ChannelDescriptionsLink { get; set; } = "";

        /// <summary>The user's web links (WebLink), as kept in the user's settings.</summary>
        public static string WebLinkSettings { get; set; } = "";
        public static string MarketExploreLink { get; set; } = "";
        public static string AlertWindowAlertTemplate { get; set; } = "";
        public static string PriceAlertAlertTemplate { get; set; } = "";
        public static string MultiStrategyWindowAlertTemplate { get; set; } = "";
        public static string ExecutionsGridAlertTemplate { get; set; } = "";
        public static bool AlignSymbolPlusIconLeft { get; set; } = true;

        public static string CefSharpFeatureNotAvailableMessage { get; set; } = "";
        public static string CefSharpInitializedFailedErrorMessage { get; set; } = "";
        public static bool CefSharpVerboseLoggingEnabled { get; set; }

        public static string TwitterAPIKey { get; set; } = "";
        public static string TwitterAPISecret { get; set; } = "";
        public static bool TwitterUseExternalComposer { get; set; } = true;

        /// <summary>The hashtags offered for a post: the user's and the default ones.</summary>
        public static List<string> TwitterHashtags { get; set; } = new List<string>();
        public static List<string> DefaultHashtags { get; set; } = new List<string>();

        /// <summary>The StockTwits connections (all off: sharing is not offered).</summary>
        public static bool stTwitter { get; set; }
        public static bool stFacebook { get; set; }
        public static bool stLinkedIn { get; set; }

        #endregion

        #region Windows of the main program

        /// <summary>
        /// Opens the options at a tab (parent, tab name, sub-tab name).
        /// </summary>
        public static Action<Form, string, string> ShowOptionsForm;

        /// <summary>
        /// Opens the real-time stock race (ignoreClipboard, showConfigWindow, showRaceSetup,
        /// config, initial sort, sort column, based-on column, parent).
        /// </summary>
        public static Action<bool, bool, bool, string, TopListSortType?, string, string, Form> OpenRealTimeStockRace;

        /// <summary>
        /// Opens the next-generation stock race on a strategy (config, based-on wire name,
        /// based-on name, parent).
        /// </summary>
        public static Action<string, string, string, Form> OpenNextGenStockRace;

        /// <summary>
        /// Opens the next-generation stock race on a list of symbols (symbols, name, parent).
        /// </summary>
        public static Action<IEnumerable<string>, string, Form> OpenNextGenStockRaceOn;

        /// <summary>
        /// Shows a window (SW_ codes: 9 restores a minimized one).
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// An image sent as bytes (a user file), null when the bytes are no image.
        /// </summary>
        public static Bitmap GetImageFromByteArray(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static bool _showMilitaryTime;

        /// <summary>
        /// The 24-hour clock option; setting it sets the time formats of the windows.
        /// </summary>
        public static bool ShowMilitaryTime
        {
            get { return _showMilitaryTime; }
            set
            {
                _showMilitaryTime = value;
                AlertTimeShortFormat = value ? "HH:mm:ss" : "h:mm:ss tt";
                AlertDateTimeShortFormat = value ? "MM/dd/yyyy HH:mm:ss" : "MM/dd/yyyy h:mm:ss tt";
            }
        }

        /// <summary>
        /// Applies the 24-hour clock option to the time formats of the windows.
        /// </summary>
        public static void ApplyShowMilitaryTime(bool showMilitaryTime)
        {
            ShowMilitaryTime = showMilitaryTime;
        }

        /// <summary>
        /// True once the images of the user's channels have all been asked for and answered.
        /// </summary>
        public static bool UserChannelListUpdateComplete { get; set; }

        /// <summary>
        /// The user's own channels, in the order of custom_channels.xml.
        /// </summary>
        public static List<UserChannel> UserChannelList { get; private set; } = new List<UserChannel>();

        /// <summary>
        /// Takes the channels of the user's custom_channels.xml (its root node): one channel a
        /// child element. The images come later, by index.
        /// </summary>
        public static void LoadUserChannelList(XmlNode channels)
        {
            UserChannelListUpdateComplete = false;
            UserChannelList = channels == null
                ? new List<UserChannel>()
                : channels.ChildNodes.OfType<XmlElement>().Select(node => new UserChannel(node)).ToList();
        }

        /// <summary>The formats of the times in alert windows (ApplyShowMilitaryTime).</summary>
        public static string AlertTimeShortFormat { get; set; } = "h:mm:ss tt";
        public static string AlertDateTimeShortFormat { get; set; } = "MM/dd/yyyy h:mm:ss tt";

        /// <summary>Set when the user opened a chart from the menu.</summary>
        public static bool CLICKED_CHARTS { get; set; }

        #endregion
    }
}
