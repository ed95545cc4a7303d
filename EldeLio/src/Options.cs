/*
 * Builds a settings dialog whose constructor loads the OPTIONS/TIMEZONES and OPTIONS/PHRASES nodes
 * from the shared GUI XML config and then runs the designer setup. It then prepares tab pages,
 * time zones, social buttons and the connection picker, loads the user's saved configuration and
 * shows the upgrade state. The AI and money-management position-sizing values in GuiEnvironment
 * are copied into the matching controls and into "original" fields, so they can be put back later.
 * The calls have to run in this order: designer controls first, then the culture refresh and the
 * text measurements, then the loaded values, and finally the AI trade-size page refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EldeLio.Properties;
using CyleNia.TIProGUI;

namespace EldeLio {
    public partial class Options : Form, ICultureListener, IMessageFilter {
        /// <summary>
        /// Holds every tab page that exists right after InitializeComponent, in designer order, so
        /// each page stays reachable even if the TabControl's collection changes later.
        /// </summary>
        private List<TabPage> _temp = new List<TabPage>();
        private int _layoutSelection = -1;
        private CyleNia.TIProGUI.FontManager _fontManager;
        private const float DEFAULT_FONT_SIZE = 8.25f;
        private ConfigSettings _userConfig;
        private CyleNia.TIProData.Interfaces.IConnectionMaster _connectionMaster;
        private ConnectionHelper _connectionHelper;
        /// <summary>
        /// Read once, when the form is built, so later changes to the machine's zone do not affect
        /// this dialog instance.
        /// </summary>
        private readonly TimeZoneInfo _local = TimeZoneInfo.Local;
        /// <summary>
        /// One measured text width per connection name, added in the same order as the
        /// cboConnection items; its maximum sets the combo box width.
        /// </summary>
        private readonly List<float> _number = new List<float>();
        /// <summary>
        /// Filled in the constructor by looking up OPTIONS and then TIMEZONES in
        /// GuiEnvironment.XmlConfig.
        /// </summary>
        private List<XmlNode> _timeZone;
        /// <summary>
        /// Filled the same way as _timeZone, but under OPTIONS then PHRASES.
        /// </summary>
        private List<XmlNode> _phrases;
        private string _tzID;
        private bool _integSupport;
        private const int ALWAYS_SAVE = 0;
        private const int NEVER_SAVE = 1;
        private const int ASK_SAVE = 2;
        private const int MAX_BPLUS_QUICK_BUTTONS = 5;
        private const int TIMEOUT_STEP = 500;
        private string _upgradeUrl;
        private Size? _saveSize;
        private ImageList IconList;
        private ImageList SmallIconList;
        private TreeView PageTreeView;
        private Button btnSave;
        private Button btnCancel;
        private TabPage LayoutsTabSheet;
        private TabControl OptionsTabs;
        private TabPage GeneralTabSheet;
        private CheckBox chkShowGridLines;
        private Label lblBevel1;
        private RadioButton rdoDoubleClick;
        private RadioButton rdoClick;
        private Label label2;
        private Label label1;
        private TabPage TimeZoneTabSheet;
        private TabPage ConnectionTabSheet;
        private Label label13;
        private Label label12;
        private Label label11;
        private TrackBar trackTimeout;
        private Label label9;
        private Label label8;
        private Label label10;
        private ComboBox cboConnection;
        private ListBox lstTimeZone;
        private Label label7;
        private Label label14;
        private Label label17;
        private Label label16;
        private ComboBox cboFont;
        private ComboBox cboFontSize;
        private Label label19;
        private Label label18;
        private GroupBox grpSample;
        private Label lblSample;
        private CheckBox chkHighlightRows;
        private Label label20;
        private Label label21;
        private TextBox txtPassword;
        private TextBox txtUserName;
        private TextBox txtPort;
        private TextBox txtHost;
        private Label label22;
        private Label label23;
        private Label label24;
        private Label label25;
        private Label label26;
        private ComboBox cboProxyType;
        private Label label27;
        private Label label28;
        private Label label29;
        private TabPage SocialNetworkTabSheet;
        private Button btnTwitterConfig;
        private Label lblConfigure;
        private TextBox textBox1;
        private ImageList SocialImageList;
        private Button btnLinkedInConfig;
        private TextBox textBox2;
        private PictureBox pictureBox1;
        private CheckBox chkLinkeIn;
        private CheckBox chkFaceBook;
        private CheckBox chkTwitter;
        private TabPage UpgradeTabSheet;
        private Button upgradeNowButton;
        private Label betaStatusLabel;
        private Label productionStatusLabel;
        private Label label31;
        private Label label30;
        private GroupBox groupBox1;
        private RadioButton upgradeAllRadioButton;
        private RadioButton upgradeProductionRadioButton;
        private CheckBox checkBoxSnapToGrid;
        private CheckBox checkBoxUseSmallConfig;
        private CheckBox chkUpDownLinking;
        private CheckBox checkBoxBold;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel1;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel2;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel7;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel3;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel6;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel4;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel5;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel8;
        private Panel panel1;
        private Label label6;
        private Panel panel2;
        private CheckBox chkShowMilitaryTime;
        private Label label5;
        private CheckBox checkBoxSurfing;
        private Button btnFontTest;
        private TabPage AITradeSizeTabSheet;
        private Label labelRiskBased;
        private Label labelSharesPerTrade;
        private Label labelDollarsPerTrade;
        private TextBox textBoxSharesPerTrade;
        private TextBox textBoxRiskBased;
        private TextBox textBoxDollarsPerTrade;
        private RadioButton radioButtonRiskBased;
        private RadioButton radioButtonSharesPerTrade;
        private RadioButton radioButtonDollarsPerTrade;
        private Label labelAiTradeSizeHeading;
        private Label labelChartsOptionsHeading;
        private Button buttonRestoreAiDefaults;
        private Button buttonApplyAITradeSize;
        private Label labelRiskHelp;
        private ToolTip toolTip1;
        private Label label33;
        private Label label32;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel9;
        private EvvoTia.DBLayoutPanel dbLayoutPanel1;
        private TabPage BrokeragePlusConnectTabSheet;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel10;
        private Label label38;
        private CheckBox chkAutoReconnectBrokers;
        private Label label39;
        private CheckBox checkBoxCSVLogger;
        private Label label40;
        private TabPage BrokeragePlusOrdersTabSheet;
        private TabPage BrokeragePlusQuickButtonsTabSheet;
        private CheckBox chkOEPShowOrderConfirmationPopup;
        private Label label41;
        private Label label45;
        private Label label44;
        private Label label43;
        private Label label42;
        private Label lblDefaultPrice;
        private Label label52;
        private Label label51;
        private Label label50;
        private Label label49;
        private Label label48;
        private Label label47;
        private Label label46;
        private Label label58;
        private Label label57;
        private Label label56;
        private Label label55;
        private Label label54;
        private Label lblOEPDefaultProfitTargetType;
        private Label lblOEPDefaultStopLossType;
        private Label label61;
        private Label label62;
        private TextBox txtOEPDefaultOrderQuantity;
        private ComboBox cboOEPDefaultOrderQuantityUnits;
        private CheckBox chkOEPOrderMatchPositions;
        private TextBox txtOEPOrderIncrementDollars;
        private TextBox txtOEPOrderIncrementShares;
        private TextBox txtOEPOrderMaximumShares;
        private TextBox txtOEPOrderMaximumDollars;
        private ComboBox cboOEPDefaultOrderPrice;
        private ComboBox cboOEPDefaultOrderType;
        private ComboBox cboOEPDefaultOrderSide;
        private ComboBox cboOEPDefaultTimeStopSetting;
        private ComboBox cboOEPDefaultTIFCustomIncrement;
        private ComboBox cboOEPDefaultTIFSetting;
        private TextBox txtOEPDefaultTIFCustomValue;
        private CheckBox chkOEPTIFFillAfterHours;
        private TextBox txtOEPDefaultTimeStopDays;
        private TextBox txtOEPDefaultTimeStopMinutes;
        private CheckBox chkOEPProfitTarget;
        private CheckBox chkOEPStopLoss;
        private TextBox txtOEPDefaultProfitTargetValue;
        private TextBox txtOEPDefaultStopLossValue;
        private ComboBox cboOEPDefaultProfitTargetType;
        private ComboBox cboOEPDefaultStopLossType;
        private Label label63;
        private Label label60;
        private Label label59;
        private Button butCreateNewQuickButton;
        private SplitContainer splitContainer1;
        private Panel panel3;
        private Button butRestoreDefaultQuickButtons;
        private Label label64;
        private Label label67;
        private Label label66;
        private Label label65;
        private Label lblLimitPrice;
        private TextBox txtOEPDefaultLimitPriceOffset;
        private PictureBox picToolTip1;
        private PictureBox picToolTip2;
        private PictureBox picToolTip3;
        private ToolTip toolTip2;
        private EvvoTia.DBLayoutPanel tableLayoutPanelDoubleBuffered1;
        private Label label53;
        private CheckBox chkIgnoreMinColumnSizes;
        private CheckBox chkAutosizeColumns;
        private Label label37;
        private Label label36;
        private Label label35;
        private Label label34;
        private Label label3;
        private CheckBox chkOpenRelativeToMainWindow;
        private Label label15;
        private Label label4;
        private RadioButton rdoAlways;
        private RadioButton rdoAsk;
        private RadioButton rdoNever;
        private CheckBox chkShowDockedWindowInstructions;
        private CheckBox chkOpenInDockWindow;
        private Panel panel4;
        private CheckBox chkWarnOnPrivateList;
        private Panel panelHastagConfig;
        private Label label69;
        private Label label68;
        private PictureBox picTooltip4;
        private ToolTip toolTip3;
        private Panel pnActiveHashtags;
        private Button btnModify;
        private TextBox tbHashtags;
        private Label label70;
        private Panel pnDefaultHashtags;
        private Button btnResetToDefault;
        private TextBox tbDefaultHashtags;
        private Label label71;
        private DoubleBufferTableLayoutPanel doubleBufferTableLayoutPanel12;
        private Button buttonApplyMMPositionSizing;
        private Label label73;
        private RadioButton radioButtonMMPositionSizeModeDollars;
        private RadioButton radioButtonMMPositionSizeModeShares;
        private Button buttonRestoreMMDefault;
        private NumericUpDown numericMMPositionSize;
        private Label label72;
        private TabPage BrokeragePlusCalculations;
        private Label label74;
        private RadioButton rbUseLastTradePrice;
        private RadioButton rbUseBidAsk;
        private Label label75;
        private RichTextBox rtbUnrealizedPlDescription;
        private string textBoxLength = "0000000000000";
        private SocialSettings _socialSettings = new SocialSettings();
        private List<BPlusOptionsControlLocationSize> _brokeragePlusOrdersTabSheetControls = new List<BPlusOptionsControlLocationSize>();
        private List<BPlusOptionsControlLocationSize> _brokeragePlusQuickButtonsTabSheetControls = new List<BPlusOptionsControlLocationSize>();
        /// <summary>
        /// Unlike the three numeric defaults below, this default is not a fixed constant: it takes
        /// whatever sizing type GuiEnvironment holds when the form is built.
        /// </summary>
        private GuiEnvironment.AiPositionSizing defaultAiPositionSizingType = GuiEnvironment.AiPositionSizingType;
        /// <summary>
        /// Fixed fallback numbers: 1000 dollars per trade, 100 shares per trade and 100 risk
        /// dollars.
        /// </summary>
        private double defaultAiDollarsPerTrade = 1000;
        private int defaultAiSharesPerTrade = 100;
        private double defaultAiRiskDollars = 100;
        /// <summary>
        /// These initializers capture GuiEnvironment at construction, and the constructor then
        /// overwrites them through SetAiTradeSettingsFromCurrent and SetMMTradeSettingsFromCurrent.
        /// </summary>
        private GuiEnvironment.AiPositionSizing originalAiPositionSizingType = GuiEnvironment.AiPositionSizingType;
        private double originalAiDollarsPerTrade = GuiEnvironment.AiDollarsPerTrade;
        private int originalAiSharesPerTrade = GuiEnvironment.AiSharesPerTrade;
        private double originalAiRiskDollars = GuiEnvironment.AiRiskDollars;
        private int originalMMPositionSize = GuiEnvironment.MMPositionSize;
        private GuiEnvironment.MMPositionSizing originalMMPositionSizingMode = GuiEnvironment.MMPositionSizingMode;
        private System.Windows.Forms.Timer _fontTestTimer = new System.Windows.Forms.Timer();
        private readonly List<string> _badFontList = new List<string> { "Amiri", "Amiri Quran", "Cambria Math", "DejaVu Math TeX Gyre" };
        private int _index = 1;
        private string riskHelpText = "Share size is determined based on the amount you are willing to lose should the stop get hit.";

        /// <summary>
        /// Wires the dialog to the live connection objects and user config; upgradeInfo is
        /// dereferenced directly, so it must not be null.
        /// </summary>
        public Options(CyleNia.TIProData.Interfaces.IConnectionMaster connectionMaster, ConnectionHelper connectionHelper,
            ConfigSettings userConfig, UpgradeInfo upgradeInfo) {
            _userConfig = userConfig;
            _connectionMaster = connectionMaster;
            _connectionHelper = connectionHelper;
            // The nested Node calls walk two levels, first the OPTIONS element and then TIMEZONES
            // inside it.
            _timeZone = CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Node(CyleNia.TIProGUI.GuiEnvironment.XmlConfig, "OPTIONS"), "TIMEZONES");
            _phrases = CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Node(CyleNia.TIProGUI.GuiEnvironment.XmlConfig, "OPTIONS"), "PHRASES");

            // The stopwatch is never reset, so the second log entry reports the total time since
            // construction began, not the time since the first entry.
            Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            InitializeComponent();
            SupportUploadLogger.Log("Options — InitializeComponent " + sw.ElapsedMilliseconds + " ms");

            // The two added images get keys at once, and SetKeyName then sets the same keys on
            // indexes 23 and 24; those indexes are the new images only if the designer list held
            // exactly 23 images before.
            this.IconList.Images.Add("chart_area_drk.png", Resources.chart_area_drk);
            IconList.Images.Add("chart_area.png", Resources.chart_area);
            IconList.Images.SetKeyName(23, "chart_area_drk.png");
            IconList.Images.SetKeyName(24, "chart_area.png");

            // The snapshot is taken before setUpStartingTabPage runs, so it reflects the
            // designer's full set of pages.
            foreach (TabPage tab in this.OptionsTabs.TabPages) {
                this._temp.Add(tab);
            }

            this.Icon = CyleNia.TIProGUI.GuiEnvironment.Icon;

            // The font test button is shown only in development mode.
            btnFontTest.Visible = CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode;

            setUpStartingTabPage();
            loadTimeZoneTab();
            SupportUploadLogger.Log("Options — tabs and time zones at " + sw.ElapsedMilliseconds + " ms");

            // Image 0 of SocialImageList is scaled to the Twitter button and image 1 to the
            // LinkedIn button, so the list must hold at least two images.
            Image resized = CyleNia.TIProGUI.CollaborateForm.resizeImage(SocialImageList.Images[0], btnTwitterConfig.Size);
            btnTwitterConfig.Image = resized;

            resized = CyleNia.TIProGUI.CollaborateForm.resizeImage(SocialImageList.Images[1], btnLinkedInConfig.Size);
            btnLinkedInConfig.Image = resized;

            // Runs before the measurements below, which read label10's text as it stands at that
            // point.
            CultureChanged();

            // Each connection name is measured and wrapped in the combo box; the item whose
            // factory is the one the live connection uses becomes selected, and if several match,
            // the last one wins; if none match, the selection is left as it was.
            foreach (KeyValuePair<string, CyleNia.ServerConnection.IConnectionFactory> entry in connectionHelper.Connections) {
                this._number.Add(measureStringItems(entry.Key));
                this.cboConnection.Items.Add(new ConnectionFactoryWrapper(entry.Key, entry.Value));
                if (entry.Value == connectionMaster.ConnectionBase.ConnectionFactory) {
                    this.cboConnection.SelectedIndex = this.cboConnection.Items.Count - 1;
                }
            }

            try {
                // Width is the widest name plus a fifth of the current width; for example, a
                // widest name of 120 and a width of 150 give 120 + 30 = 150. With no connections,
                // Max throws on the empty list and the catch keeps the designer width.
                this.cboConnection.Width = (int)(this._number.Max() + (cboConnection.Width / 5d));
            } catch { }

            // Places the combo after label10 with a gap of one sixth of the label's text width;
            // for example, X = 10 and a width of 60 give 10 + 60 + 10 = 80.
            this.cboConnection.Left = (int)(label10.Location.X + (double)measureStringItems(label10.Text) + measureStringItems(label10.Text) / 6d);

            // The default quick-button setups are created before the saved user config is loaded.
            CreateBPlusDefaultQuickButtonSetups();

            LoadUserConfigSettings(false);

            if (upgradeInfo.UpgradeUrl == null) {
                upgradeNowButton.Enabled = false;
            }

            _upgradeUrl = upgradeInfo.UpgradeUrl;

            this.upgradeNowButton.Enabled = upgradeInfo.UpgradeUrl != null;
            // The production and beta states are turned into display text by the static
            // UpgradeInfo.ToString helper.
            this.productionStatusLabel.Text = UpgradeInfo.ToString(upgradeInfo.ProductionState);
            this.betaStatusLabel.Text = UpgradeInfo.ToString(upgradeInfo.BetaState);

            chkWarnOnPrivateList.Checked = CyleNia.TIProGUI.GuiEnvironment.WarnOnPrivateList;

            // Both snapshots run after LoadUserConfigSettings, so the originals and controls hold
            // the values in effect once the config is applied.
            SetAiTradeSettingsFromCurrent();
            SetMMTradeSettingsFromCurrent();

            // Switches toolTip1 to balloon-style tips.
            toolTip1.IsBalloon = true;

            // Runs last, so the page is refreshed from the radio buttons and text boxes just
            // filled by SetAiTradeSettingsFromCurrent.
            UpdateAiTradeSizePage();
        }

        /// <summary>
        /// Shows or hides the Twitter configure label, button and text box together; the LinkedIn
        /// controls are not touched here.
        /// </summary>
        public void UpdateSocialNetworkConextionsVisibility() {
            // Only show configuration area if provider uses built-in composer form.
            bool show = !CyleNia.TIProGUI.GuiEnvironment.TwitterUseExternalComposer;
            lblConfigure.Visible = show;
            btnTwitterConfig.Visible = show;
            textBox1.Visible = show;
        }

        /// <summary>
        /// Keeps the cancel snapshot and the visible controls in step by reading each
        /// GuiEnvironment value twice, once into the original fields and once into the controls.
        /// </summary>
        private void SetAiTradeSettingsFromCurrent() {
            //save the original values so we can restore if cancel
            originalAiPositionSizingType = CyleNia.TIProGUI.GuiEnvironment.AiPositionSizingType;
            originalAiDollarsPerTrade = CyleNia.TIProGUI.GuiEnvironment.AiDollarsPerTrade;
            originalAiSharesPerTrade = CyleNia.TIProGUI.GuiEnvironment.AiSharesPerTrade;
            originalAiRiskDollars = CyleNia.TIProGUI.GuiEnvironment.AiRiskDollars;

            //set the values to the original settings
            radioButtonDollarsPerTrade.Checked = (CyleNia.TIProGUI.GuiEnvironment.AiPositionSizingType
                == CyleNia.TIProGUI.GuiEnvironment.AiPositionSizing.Dollars);
            radioButtonSharesPerTrade.Checked = (CyleNia.TIProGUI.GuiEnvironment.AiPositionSizingType
                == CyleNia.TIProGUI.GuiEnvironment.AiPositionSizing.Shares);
            radioButtonRiskBased.Checked = (CyleNia.TIProGUI.GuiEnvironment.AiPositionSizingType
                == CyleNia.TIProGUI.GuiEnvironment.AiPositionSizing.RiskBased);

            // ToString uses the current culture, so a value such as 1000.5 may show as "1000.5" or
            // "1000,5", and any parsing of these boxes must use the same culture.
            textBoxDollarsPerTrade.Text = CyleNia.TIProGUI.GuiEnvironment.AiDollarsPerTrade.ToString();
            textBoxSharesPerTrade.Text = CyleNia.TIProGUI.GuiEnvironment.AiSharesPerTrade.ToString();
            textBoxRiskBased.Text = CyleNia.TIProGUI.GuiEnvironment.AiRiskDollars.ToString();
        }

        /// <summary>
        /// Saves the money-management size and mode for cancel, then mirrors them into the numeric
        /// box and the two mode radio buttons.
        /// </summary>
        private void SetMMTradeSettingsFromCurrent() {
            //save the original values so we can restore if cancel
            originalMMPositionSize = CyleNia.TIProGUI.GuiEnvironment.MMPositionSize;
            originalMMPositionSizingMode = CyleNia.TIProGUI.GuiEnvironment.MMPositionSizingMode;
            // NumericUpDown.Value throws ArgumentOutOfRangeException when the stored size falls
            // outside the control's Minimum to Maximum range, so that range must cover every size
            // GuiEnvironment can hold.
            numericMMPositionSize.Value = Convert.ToDecimal(CyleNia.TIProGUI.GuiEnvironment.MMPositionSize);
            // Only Dollars and Shares have radio buttons; any other mode leaves both unchecked.
            radioButtonMMPositionSizeModeDollars.Checked = (CyleNia.TIProGUI.GuiEnvironment.MMPositionSizingMode
                == CyleNia.TIProGUI.GuiEnvironment.MMPositionSizing.Dollars);
            radioButtonMMPositionSizeModeShares.Checked = (CyleNia.TIProGUI.GuiEnvironment.MMPositionSizingMode
                == CyleNia.TIProGUI.GuiEnvironment.MMPositionSizing.Shares);
        }
    }
}
