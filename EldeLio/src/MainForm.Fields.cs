using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace EldeLio
{
    /// <summary>
    /// MainForm's constants and the state that its pieces share.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>The point size of the main window's menus before the user picks a font.</summary>
        private const float DEFAULT_FONT_SIZE = 8.25F;

        /// <summary>The layout file's name for the main window's own entry.</summary>
        public const string FORM_TYPE = "MAIN_FORM";

        /// <summary>Minutes between layout backups unless BACKUP_INTERVAL_MINUTES says otherwise.</summary>
        private const int BACKUP_INTERVAL_MINUTES = 30;

        /// <summary>Layout backups kept unless MAX_NUMBER_BACKUPS says otherwise.</summary>
        private const int MAX_NUMBER_BACKUPS = 10;

        /// <summary>The message Windows sends when the session is ending.</summary>
        private const int WM_QUERYENDSESSION = 0x0011;

        /// <summary>Shown when a private symbol list is used, unless the global settings give another text.</summary>
        private const string DEFAULT_PRIVATE_LIST_WARNING_MESSAGE =
            "This symbol list is private. Windows that use it will not work for anyone you share the layout with.";

        /// <summary>The widest the toolbar is made for the included layout, in pixels at 96 dpi.</summary>
        private const int IncludedLayoutMaxWidth = 1186;

        /// <summary>The tallest a docked channel is made for the included layout, in pixels at 96 dpi.</summary>
        private const int IncludedLayoutMaxHeight = 600;

        /// <summary>The toolbar width the coach tour's route is laid out over, in pixels at 96 dpi.</summary>
        private const int ToolbarWidthForTheCoach = 1186;

        /// <summary>The marker file, in the data directory, that says the coach tour ran once.</summary>
        private const string CoachShownFileName = "COACH_SHOWN_V2.txt";

        /// <summary>How long a dock window opened for the coach is held back while its panes settle.</summary>
        private const int DockSettleMilliseconds = 500;

        /// <summary>The product file read when no XML file is named on the command line.</summary>
        private readonly string _applicationXmlFile = "NorthAmerica.xml";

        // Default window files: the V2 alert window's, and the classic ones that the V2 windows
        // borrow from.
        private readonly string _alertV2FileName = "DEFAULT_ALERT_V2.WTI";
        private readonly string _compareCountFileName = "DEFAULT_CompareCount.WTI";
        private readonly string _limitAlertsFileName = "DEFAULT_LIMITALERTS.WTI";
        private readonly string _multiFileName = "DEFAULT_MULTI.WTI";

        /// <summary>Common.xml, then the command-line files, then the product file, then Custom4.xml.</summary>
        private readonly List<XmlNode> _appConfig = new List<XmlNode>();
        private XmlNode _customSettings;
        private List<XmlNode> _phrases;
        private string _vendorId;
        private string _appNameInternal;
        private ConfigSettings _userConfigSettings;
        private Options _optionsDialog;
        private UpgradeInfo _upgradeInfo;
        private FontManager _fontManager;

        // Build choices: this is neither the Optima build nor one without dock windows.
        private readonly bool _optimaBuild = false;
        private readonly bool _dockPanelMode = true;
        private readonly bool _showUserNotificationsControl = true;

        // The server connection.
        private ConnectionMaster _connectionMaster;
        private ConnectionHelper _connectionHelper;
        private ISendManager _sendManager;

        // Login and account state.
        private Logins loginWithStatus;
        private bool _autoLoginFailed;
        private bool _badCredentials;
        private string _errorMessage = "";
        private bool _accountWasGoodOnce;
        private bool _useLoginXButton;
        private AccountStatusArgs? _savedAccountStatusArgs;

        // Lightspeed sign-in (off unless LIGHTSPEED ENABLED="true").
        private bool _lightSpeedEnabled;
        private readonly oAuthLightSpeed _oAuth = new oAuthLightSpeed();
        private string _lsOAuthRequestToken;
        private string _lsUsername;
        private string _lsPassword;
        private string _lightSpeedAccessToken;
        private string _lightSpeedAccessTokenSecret;
        private bool _exchangePageFiredOnce;
        private string EXCHANGES = "";
        private string CREDENTIALS = "";

        // Global settings and authorizations from the server.
        private Dictionary<string, byte[]> _globalSettingsMessage;
        private TalkWithServer.CancelToken _globalSettingsRequestCancelToken;
        private DateTime _globalSettingsSentUtc;
        private bool _receivedGlobalSettings;
        private System.Windows.Forms.Timer _globalSettingsTimer;
        private int _maxGlobalSettingsTimerSeconds = 60;
        private bool _loadedDefaultLayoutAfterReceivingGlobalSettings;
        private Dictionary<string, byte[]> _authorizationRequestMessage;
        private TalkWithServer.CancelToken _authorizationCancelToken;
        private bool _stillNeedsRobotAuthorization;
        private System.Windows.Forms.Timer _robotAuthorizationTimer;
        private bool _generalInfoRequestedAtLeastOnce;
        private bool _getLayoutFromServerFailed;

        // Layouts.
        private readonly LayoutManager _layoutManager = LayoutManager.Instance();
        private string _defaultFileName = "DEFAULT_LAYOUT.LTI";
        private string _defaultLayout;
        private XmlNode _snapShot;
        private string _layoutSnapshot = "";
        private string _annotationSnapshot = "";
        private int _idCount;
        private string _fileNameSaved;
        private string _fileNameAlert;
        private bool firstTimeLoadingLayout = true;
        private bool _closeWithoutSaving;
        private bool formClosingNow;
        private bool _exceptionCaught;
        private System.Windows.Forms.Timer _backupTimer;
        private bool _raceCloudLinkLoadAborted;
        private bool _offerFirstRunAfterLayout;
        private bool _offerCoachOnceAfterLayout;
        private bool _sizeIncludedLayoutAfterLayout;
        private string _firstRunDataDirectory;
        private MainDockForm _firstRunChannelDock;
        private string _mainDockPanelName = "MainDockPanel";
        private string _mainDockPanelTitle = "Dock Window";

        // The main window's own state.
        private string _mainName;
        private FormWindowState _lastWindowState;
        private bool _mainFormMinimized;
        private readonly List<WindowStateList> _handleWindowStateList = new List<WindowStateList>();
        private string _extensionBeingInitialized;
        private Action _deleteDynamicItems;

        // Language.
        private readonly Dictionary<ToolStripMenuItem, string> _languageMenuItems = new Dictionary<ToolStripMenuItem, string>();
        private bool _useFixedLanguageAssigned;
        private bool _userLanguageChanged;
        private System.Globalization.CultureInfo _savedUserCulture;

        // Helpers, timers and panels.
        private CefSharp.WinForms.ChromiumWebBrowser _webBrowser;
        private System.Windows.Forms.Timer _webBrowserTimer;
        private System.Windows.Forms.Timer _holidayTimer;
        private SymbolListsCacheManager _symbolListsCacheManager;
        private IndexManager _iManager;
        private CyleNia.TIProGUI.EndOfDayV2.EndOfDay _endOfDay;
        private CyleNia.TIProGUI.UserNotifications.UserNotificationsControl _userNotificationsControl;
        private CyleNia.TIProGUI.ToolbarV2.ToolbarV2Host _toolbarV2;
        /// <summary>Speaks alerts; muted together with the sounds (the mute button).</summary>
        private readonly SpeechManager _speechManager = new SpeechManager();

        // The coach tour and the V2 menu items it points at.
        private CyleNia.TIProGUI.FirstRunV2.CoachTour _coachTour;
        private ToolStripMenuItem _coachTourMenuItem;
        private bool _coachRowRevealed;
        private string _tourLayoutFile;
        private ToolStripMenuItem _alertWindowMenuItem;
        private ToolStripMenuItem _assistantV2MenuItem;
        private ToolStripMenuItem _dockedChannelBarMenuItem;
        private ToolStripMenuItem _hollyTradesMenuItem;
        private ToolStripMenuItem _welcomeV2MenuItem;
    }
}
