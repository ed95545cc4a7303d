namespace EldeLio
{
    partial class Options
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
            components = new System.ComponentModel.Container ();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (Options));
            System.Windows.Forms.TreeNode PageTreeView_closedNodeGeneral = new System.Windows.Forms.TreeNode ("General", 21, 22);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeConnection = new System.Windows.Forms.TreeNode ("Connection", 7, 8);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeLayout = new System.Windows.Forms.TreeNode ("Layouts", 9, 10);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeTimeZone = new System.Windows.Forms.TreeNode ("Time Zone", 13, 14);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeSocial = new System.Windows.Forms.TreeNode ("Social Networks", 11, 12);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeUpgrade = new System.Windows.Forms.TreeNode ("Upgrade", 15, 16);
            System.Windows.Forms.TreeNode PageTreeView_closedNodeBrokeragePlus = new System.Windows.Forms.TreeNode ("Brokerage+", 19, 20);
            System.Windows.Forms.TreeNode AITradeSizeClosedNode = new System.Windows.Forms.TreeNode ("AI Trade Size", 17, 18);
            this.IconList = new System.Windows.Forms.ImageList (this.components);
            this.SmallIconList = new System.Windows.Forms.ImageList (this.components);
            this.PageTreeView = new System.Windows.Forms.TreeView ();
            this.btnSave = new System.Windows.Forms.Button ();
            this.btnCancel = new System.Windows.Forms.Button ();
            this.LayoutsTabSheet = new System.Windows.Forms.TabPage ();
            this.tableLayoutPanelDoubleBuffered1 = new EvvoTia.DBLayoutPanel(this.components);
            this.label53 = new System.Windows.Forms.Label ();
            this.chkIgnoreMinColumnSizes = new System.Windows.Forms.CheckBox ();
            this.chkAutosizeColumns = new System.Windows.Forms.CheckBox ();
            this.label37 = new System.Windows.Forms.Label ();
            this.label36 = new System.Windows.Forms.Label ();
            this.label35 = new System.Windows.Forms.Label ();
            this.label34 = new System.Windows.Forms.Label ();
            this.label3 = new System.Windows.Forms.Label ();
            this.chkOpenRelativeToMainWindow = new System.Windows.Forms.CheckBox ();
            this.label15 = new System.Windows.Forms.Label ();
            this.label4 = new System.Windows.Forms.Label ();
            this.rdoAlways = new System.Windows.Forms.RadioButton ();
            this.rdoAsk = new System.Windows.Forms.RadioButton ();
            this.rdoNever = new System.Windows.Forms.RadioButton ();
            this.chkShowDockedWindowInstructions = new System.Windows.Forms.CheckBox ();
            this.chkOpenInDockWindow = new System.Windows.Forms.CheckBox ();
            this.panel4 = new System.Windows.Forms.Panel ();
            this.chkWarnOnPrivateList = new System.Windows.Forms.CheckBox ();
            this.OptionsTabs = new System.Windows.Forms.TabControl ();
            this.GeneralTabSheet = new System.Windows.Forms.TabPage ();
            this.label39 = new System.Windows.Forms.Label ();
            this.checkBoxCSVLogger = new System.Windows.Forms.CheckBox ();
            this.label40 = new System.Windows.Forms.Label ();
            this.checkBoxSurfing = new System.Windows.Forms.CheckBox ();
            this.checkBoxBold = new System.Windows.Forms.CheckBox ();
            this.chkUpDownLinking = new System.Windows.Forms.CheckBox ();
            this.checkBoxUseSmallConfig = new System.Windows.Forms.CheckBox ();
            this.checkBoxSnapToGrid = new System.Windows.Forms.CheckBox ();
            this.chkHighlightRows = new System.Windows.Forms.CheckBox ();
            this.grpSample = new System.Windows.Forms.GroupBox ();
            this.lblSample = new System.Windows.Forms.Label ();
            this.label19 = new System.Windows.Forms.Label ();
            this.label18 = new System.Windows.Forms.Label ();
            this.cboFontSize = new System.Windows.Forms.ComboBox ();
            this.cboFont = new System.Windows.Forms.ComboBox ();
            this.label17 = new System.Windows.Forms.Label ();
            this.label16 = new System.Windows.Forms.Label ();
            this.label7 = new System.Windows.Forms.Label ();
            this.chkShowGridLines = new System.Windows.Forms.CheckBox ();
            this.lblBevel1 = new System.Windows.Forms.Label ();
            this.rdoDoubleClick = new System.Windows.Forms.RadioButton ();
            this.rdoClick = new System.Windows.Forms.RadioButton ();
            this.label2 = new System.Windows.Forms.Label ();
            this.label1 = new System.Windows.Forms.Label ();
            this.ConnectionTabSheet = new System.Windows.Forms.TabPage ();
            this.doubleBufferTableLayoutPanel7 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.doubleBufferTableLayoutPanel3 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.label8 = new System.Windows.Forms.Label ();
            this.label10 = new System.Windows.Forms.Label ();
            this.cboConnection = new System.Windows.Forms.ComboBox ();
            this.doubleBufferTableLayoutPanel6 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.label21 = new System.Windows.Forms.Label ();
            this.label26 = new System.Windows.Forms.Label ();
            this.cboProxyType = new System.Windows.Forms.ComboBox ();
            this.txtPassword = new System.Windows.Forms.TextBox ();
            this.label25 = new System.Windows.Forms.Label ();
            this.label22 = new System.Windows.Forms.Label ();
            this.label23 = new System.Windows.Forms.Label ();
            this.txtUserName = new System.Windows.Forms.TextBox ();
            this.label24 = new System.Windows.Forms.Label ();
            this.txtHost = new System.Windows.Forms.TextBox ();
            this.txtPort = new System.Windows.Forms.TextBox ();
            this.doubleBufferTableLayoutPanel4 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.doubleBufferTableLayoutPanel5 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.label29 = new System.Windows.Forms.Label ();
            this.label13 = new System.Windows.Forms.Label ();
            this.label28 = new System.Windows.Forms.Label ();
            this.label9 = new System.Windows.Forms.Label ();
            this.label11 = new System.Windows.Forms.Label ();
            this.trackTimeout = new System.Windows.Forms.TrackBar ();
            this.label12 = new System.Windows.Forms.Label ();
            this.label20 = new System.Windows.Forms.Label ();
            this.label27 = new System.Windows.Forms.Label ();
            this.TimeZoneTabSheet = new System.Windows.Forms.TabPage ();
            this.doubleBufferTableLayoutPanel8 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.lstTimeZone = new System.Windows.Forms.ListBox ();
            this.label14 = new System.Windows.Forms.Label ();
            this.panel1 = new System.Windows.Forms.Panel ();
            this.label6 = new System.Windows.Forms.Label ();
            this.panel2 = new System.Windows.Forms.Panel ();
            this.chkShowMilitaryTime = new System.Windows.Forms.CheckBox ();
            this.label5 = new System.Windows.Forms.Label ();
            this.SocialNetworkTabSheet = new System.Windows.Forms.TabPage ();
            this.panelHastagConfig = new System.Windows.Forms.Panel ();
            this.pnDefaultHashtags = new System.Windows.Forms.Panel ();
            this.btnResetToDefault = new System.Windows.Forms.Button ();
            this.tbDefaultHashtags = new System.Windows.Forms.TextBox ();
            this.label71 = new System.Windows.Forms.Label ();
            this.pnActiveHashtags = new System.Windows.Forms.Panel ();
            this.label70 = new System.Windows.Forms.Label ();
            this.btnModify = new System.Windows.Forms.Button ();
            this.tbHashtags = new System.Windows.Forms.TextBox ();
            this.picTooltip4 = new System.Windows.Forms.PictureBox ();
            this.label69 = new System.Windows.Forms.Label ();
            this.label68 = new System.Windows.Forms.Label ();
            this.chkLinkeIn = new System.Windows.Forms.CheckBox ();
            this.chkFaceBook = new System.Windows.Forms.CheckBox ();
            this.chkTwitter = new System.Windows.Forms.CheckBox ();
            this.pictureBox1 = new System.Windows.Forms.PictureBox ();
            this.textBox2 = new System.Windows.Forms.TextBox ();
            this.btnLinkedInConfig = new System.Windows.Forms.Button ();
            this.SocialImageList = new System.Windows.Forms.ImageList (this.components);
            this.textBox1 = new System.Windows.Forms.TextBox ();
            this.lblConfigure = new System.Windows.Forms.Label ();
            this.btnTwitterConfig = new System.Windows.Forms.Button ();
            this.UpgradeTabSheet = new System.Windows.Forms.TabPage ();
            this.doubleBufferTableLayoutPanel1 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.upgradeNowButton = new System.Windows.Forms.Button ();
            this.label30 = new System.Windows.Forms.Label ();
            this.betaStatusLabel = new System.Windows.Forms.Label ();
            this.productionStatusLabel = new System.Windows.Forms.Label ();
            this.label31 = new System.Windows.Forms.Label ();
            this.groupBox1 = new System.Windows.Forms.GroupBox ();
            this.doubleBufferTableLayoutPanel2 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.upgradeProductionRadioButton = new System.Windows.Forms.RadioButton ();
            this.upgradeAllRadioButton = new System.Windows.Forms.RadioButton ();
            this.AITradeSizeTabSheet = new System.Windows.Forms.TabPage ();
            this.doubleBufferTableLayoutPanel12 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.buttonApplyMMPositionSizing = new System.Windows.Forms.Button ();
            this.label73 = new System.Windows.Forms.Label ();
            this.radioButtonMMPositionSizeModeDollars = new System.Windows.Forms.RadioButton ();
            this.radioButtonMMPositionSizeModeShares = new System.Windows.Forms.RadioButton ();
            this.buttonRestoreMMDefault = new System.Windows.Forms.Button ();
            this.numericMMPositionSize = new System.Windows.Forms.NumericUpDown ();
            this.label72 = new System.Windows.Forms.Label ();
            this.doubleBufferTableLayoutPanel9 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.dbLayoutPanel1 = new EvvoTia.DBLayoutPanel(this.components);
            this.labelRiskHelp = new System.Windows.Forms.Label ();
            this.label33 = new System.Windows.Forms.Label ();
            this.label32 = new System.Windows.Forms.Label ();
            this.radioButtonSharesPerTrade = new System.Windows.Forms.RadioButton ();
            this.buttonRestoreAiDefaults = new System.Windows.Forms.Button ();
            this.buttonApplyAITradeSize = new System.Windows.Forms.Button ();
            this.radioButtonRiskBased = new System.Windows.Forms.RadioButton ();
            this.textBoxRiskBased = new System.Windows.Forms.TextBox ();
            this.textBoxSharesPerTrade = new System.Windows.Forms.TextBox ();
            this.textBoxDollarsPerTrade = new System.Windows.Forms.TextBox ();
            this.labelRiskBased = new System.Windows.Forms.Label ();
            this.labelDollarsPerTrade = new System.Windows.Forms.Label ();
            this.labelSharesPerTrade = new System.Windows.Forms.Label ();
            this.radioButtonDollarsPerTrade = new System.Windows.Forms.RadioButton ();
            this.labelAiTradeSizeHeading = new System.Windows.Forms.Label ();
            this.BrokeragePlusConnectTabSheet = new System.Windows.Forms.TabPage ();
            this.doubleBufferTableLayoutPanel10 = new CyleNia.TIProGUI.DoubleBufferTableLayoutPanel ();
            this.chkAutoReconnectBrokers = new System.Windows.Forms.CheckBox ();
            this.label38 = new System.Windows.Forms.Label ();
            this.BrokeragePlusOrdersTabSheet = new System.Windows.Forms.TabPage ();
            this.picToolTip2 = new System.Windows.Forms.PictureBox ();
            this.picToolTip3 = new System.Windows.Forms.PictureBox ();
            this.picToolTip1 = new System.Windows.Forms.PictureBox ();
            this.txtOEPDefaultLimitPriceOffset = new System.Windows.Forms.TextBox ();
            this.lblLimitPrice = new System.Windows.Forms.Label ();
            this.label67 = new System.Windows.Forms.Label ();
            this.label66 = new System.Windows.Forms.Label ();
            this.label65 = new System.Windows.Forms.Label ();
            this.label64 = new System.Windows.Forms.Label ();
            this.cboOEPDefaultProfitTargetType = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultStopLossType = new System.Windows.Forms.ComboBox ();
            this.txtOEPDefaultProfitTargetValue = new System.Windows.Forms.TextBox ();
            this.txtOEPDefaultStopLossValue = new System.Windows.Forms.TextBox ();
            this.chkOEPProfitTarget = new System.Windows.Forms.CheckBox ();
            this.chkOEPStopLoss = new System.Windows.Forms.CheckBox ();
            this.txtOEPDefaultTimeStopDays = new System.Windows.Forms.TextBox ();
            this.txtOEPDefaultTimeStopMinutes = new System.Windows.Forms.TextBox ();
            this.chkOEPTIFFillAfterHours = new System.Windows.Forms.CheckBox ();
            this.txtOEPDefaultTIFCustomValue = new System.Windows.Forms.TextBox ();
            this.cboOEPDefaultTimeStopSetting = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultTIFCustomIncrement = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultTIFSetting = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultOrderPrice = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultOrderType = new System.Windows.Forms.ComboBox ();
            this.cboOEPDefaultOrderSide = new System.Windows.Forms.ComboBox ();
            this.txtOEPOrderMaximumShares = new System.Windows.Forms.TextBox ();
            this.txtOEPOrderMaximumDollars = new System.Windows.Forms.TextBox ();
            this.txtOEPOrderIncrementShares = new System.Windows.Forms.TextBox ();
            this.txtOEPOrderIncrementDollars = new System.Windows.Forms.TextBox ();
            this.chkOEPOrderMatchPositions = new System.Windows.Forms.CheckBox ();
            this.cboOEPDefaultOrderQuantityUnits = new System.Windows.Forms.ComboBox ();
            this.txtOEPDefaultOrderQuantity = new System.Windows.Forms.TextBox ();
            this.label61 = new System.Windows.Forms.Label ();
            this.label62 = new System.Windows.Forms.Label ();
            this.lblOEPDefaultProfitTargetType = new System.Windows.Forms.Label ();
            this.lblOEPDefaultStopLossType = new System.Windows.Forms.Label ();
            this.label58 = new System.Windows.Forms.Label ();
            this.label57 = new System.Windows.Forms.Label ();
            this.label56 = new System.Windows.Forms.Label ();
            this.label55 = new System.Windows.Forms.Label ();
            this.label54 = new System.Windows.Forms.Label ();
            this.lblDefaultPrice = new System.Windows.Forms.Label ();
            this.label52 = new System.Windows.Forms.Label ();
            this.label51 = new System.Windows.Forms.Label ();
            this.label50 = new System.Windows.Forms.Label ();
            this.label49 = new System.Windows.Forms.Label ();
            this.label48 = new System.Windows.Forms.Label ();
            this.label47 = new System.Windows.Forms.Label ();
            this.label46 = new System.Windows.Forms.Label ();
            this.label45 = new System.Windows.Forms.Label ();
            this.label44 = new System.Windows.Forms.Label ();
            this.label43 = new System.Windows.Forms.Label ();
            this.label42 = new System.Windows.Forms.Label ();
            this.chkOEPShowOrderConfirmationPopup = new System.Windows.Forms.CheckBox ();
            this.label41 = new System.Windows.Forms.Label ();
            this.BrokeragePlusQuickButtonsTabSheet = new System.Windows.Forms.TabPage ();
            this.butRestoreDefaultQuickButtons = new System.Windows.Forms.Button ();
            this.panel3 = new System.Windows.Forms.Panel ();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer ();
            this.butCreateNewQuickButton = new System.Windows.Forms.Button ();
            this.label63 = new System.Windows.Forms.Label ();
            this.label60 = new System.Windows.Forms.Label ();
            this.label59 = new System.Windows.Forms.Label ();
            this.BrokeragePlusCalculations = new System.Windows.Forms.TabPage ();
            this.label75 = new System.Windows.Forms.Label ();
            this.rtbUnrealizedPlDescription = new System.Windows.Forms.RichTextBox ();
            this.rbUseBidAsk = new System.Windows.Forms.RadioButton ();
            this.label74 = new System.Windows.Forms.Label ();
            this.rbUseLastTradePrice = new System.Windows.Forms.RadioButton ();
            this.labelChartsOptionsHeading = new System.Windows.Forms.Label ();
            this.btnFontTest = new System.Windows.Forms.Button ();
            this.toolTip1 = new System.Windows.Forms.ToolTip (this.components);
            this.toolTip2 = new System.Windows.Forms.ToolTip (this.components);
            this.toolTip3 = new System.Windows.Forms.ToolTip (this.components);
            this.LayoutsTabSheet.SuspendLayout ();
            this.tableLayoutPanelDoubleBuffered1.SuspendLayout ();
            this.panel4.SuspendLayout ();
            this.OptionsTabs.SuspendLayout ();
            this.GeneralTabSheet.SuspendLayout ();
            this.grpSample.SuspendLayout ();
            this.ConnectionTabSheet.SuspendLayout ();
            this.doubleBufferTableLayoutPanel7.SuspendLayout ();
            this.doubleBufferTableLayoutPanel3.SuspendLayout ();
            this.doubleBufferTableLayoutPanel6.SuspendLayout ();
            this.doubleBufferTableLayoutPanel4.SuspendLayout ();
            this.doubleBufferTableLayoutPanel5.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.trackTimeout)).BeginInit ();
            this.TimeZoneTabSheet.SuspendLayout ();
            this.doubleBufferTableLayoutPanel8.SuspendLayout ();
            this.panel1.SuspendLayout ();
            this.panel2.SuspendLayout ();
            this.SocialNetworkTabSheet.SuspendLayout ();
            this.panelHastagConfig.SuspendLayout ();
            this.pnDefaultHashtags.SuspendLayout ();
            this.pnActiveHashtags.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.picTooltip4)).BeginInit ();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit ();
            this.UpgradeTabSheet.SuspendLayout ();
            this.doubleBufferTableLayoutPanel1.SuspendLayout ();
            this.groupBox1.SuspendLayout ();
            this.doubleBufferTableLayoutPanel2.SuspendLayout ();
            this.AITradeSizeTabSheet.SuspendLayout ();
            this.doubleBufferTableLayoutPanel12.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.numericMMPositionSize)).BeginInit ();
            this.doubleBufferTableLayoutPanel9.SuspendLayout ();
            this.dbLayoutPanel1.SuspendLayout ();
            this.BrokeragePlusConnectTabSheet.SuspendLayout ();
            this.doubleBufferTableLayoutPanel10.SuspendLayout ();
            this.BrokeragePlusOrdersTabSheet.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip2)).BeginInit ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip3)).BeginInit ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip1)).BeginInit ();
            this.BrokeragePlusQuickButtonsTabSheet.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit ();
            this.splitContainer1.SuspendLayout ();
            this.BrokeragePlusCalculations.SuspendLayout ();
            this.SuspendLayout ();
            // 
            // IconList
            // 
            this.IconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("IconList.ImageStream")));
            this.IconList.TransparentColor = System.Drawing.Color.Transparent;
            this.IconList.Images.SetKeyName (0, "gear.png");
            this.IconList.Images.SetKeyName (1, "connections.png");
            this.IconList.Images.SetKeyName (2, "windows.png");
            this.IconList.Images.SetKeyName (3, "globe.png");
            this.IconList.Images.SetKeyName (4, "explorer_261.ico");
            this.IconList.Images.SetKeyName (5, "Download-icon.png");
            this.IconList.Images.SetKeyName (6, "holly_large.png");
            this.IconList.Images.SetKeyName (7, "Connection_Dark.png");
            this.IconList.Images.SetKeyName (8, "Connection_Light.png");
            this.IconList.Images.SetKeyName (9, "Layout_Dark.png");
            this.IconList.Images.SetKeyName (10, "Layout_Light.png");
            this.IconList.Images.SetKeyName (11, "Social_Dark.png");
            this.IconList.Images.SetKeyName (12, "Social_Light.png");
            this.IconList.Images.SetKeyName (13, "Time_Dark.png");
            this.IconList.Images.SetKeyName (14, "Time_Light.png");
            this.IconList.Images.SetKeyName (15, "Upgrade_Dark.png");
            this.IconList.Images.SetKeyName (16, "Upgrade_Light.png");
            this.IconList.Images.SetKeyName (17, "AI_Dark.png");
            this.IconList.Images.SetKeyName (18, "AI_Light.png");
            this.IconList.Images.SetKeyName (19, "B+_Dark.png");
            this.IconList.Images.SetKeyName (20, "B+_Light.png");
            this.IconList.Images.SetKeyName (21, "General_Dark.png");
            this.IconList.Images.SetKeyName (22, "General_Light.png");
            // 
            // SmallIconList
            // 
            this.SmallIconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("SmallIconList.ImageStream")));
            this.SmallIconList.TransparentColor = System.Drawing.Color.Transparent;
            this.SmallIconList.Images.SetKeyName (0, "gear_small.png");
            this.SmallIconList.Images.SetKeyName (1, "connections_small.png");
            this.SmallIconList.Images.SetKeyName (2, "windows_small.png");
            this.SmallIconList.Images.SetKeyName (3, "globe_small.png");
            this.SmallIconList.Images.SetKeyName (4, "social_png_20.png");
            this.SmallIconList.Images.SetKeyName (5, "Download-icon.png");
            this.SmallIconList.Images.SetKeyName (6, "holly_small.png");
            // 
            // PageTreeView
            // 
            this.PageTreeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.PageTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.PageTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.PageTreeView.ForeColor = System.Drawing.Color.FromArgb (((int)(((byte)(1)))), ((int)(((byte)(53)))), ((int)(((byte)(79)))));
            this.PageTreeView.FullRowSelect = true;
            this.PageTreeView.HideSelection = false;
            this.PageTreeView.ImageIndex = 0;
            this.PageTreeView.ImageList = this.IconList;
            this.PageTreeView.Indent = 43;
            this.PageTreeView.Location = new System.Drawing.Point (8, 8);
            this.PageTreeView.Margin = new System.Windows.Forms.Padding (2);
            this.PageTreeView.Name = "PageTreeView";
            PageTreeView_closedNodeGeneral.ImageIndex = 21;
            PageTreeView_closedNodeGeneral.Name = "GeneralNode";
            PageTreeView_closedNodeGeneral.SelectedImageIndex = 22;
            PageTreeView_closedNodeGeneral.Text = "General";
            PageTreeView_closedNodeConnection.ImageIndex = 7;
            PageTreeView_closedNodeConnection.Name = "ConnectionNode";
            PageTreeView_closedNodeConnection.SelectedImageIndex = 8;
            PageTreeView_closedNodeConnection.Text = "Connection";
            PageTreeView_closedNodeLayout.ImageIndex = 9;
            PageTreeView_closedNodeLayout.Name = "LayoutNode";
            PageTreeView_closedNodeLayout.SelectedImageIndex = 10;
            PageTreeView_closedNodeLayout.Text = "Layouts";
            PageTreeView_closedNodeTimeZone.ImageIndex = 13;
            PageTreeView_closedNodeTimeZone.Name = "TimeZoneNode";
            PageTreeView_closedNodeTimeZone.SelectedImageIndex = 14;
            PageTreeView_closedNodeTimeZone.Text = "Time Zone";
            PageTreeView_closedNodeSocial.ImageIndex = 11;
            PageTreeView_closedNodeSocial.Name = "SocialNetworkNode";
            PageTreeView_closedNodeSocial.SelectedImageIndex = 12;
            PageTreeView_closedNodeSocial.Text = "Social Networks";
            PageTreeView_closedNodeUpgrade.ImageIndex = 15;
            PageTreeView_closedNodeUpgrade.Name = "UpgradeNode";
            PageTreeView_closedNodeUpgrade.SelectedImageIndex = 16;
            PageTreeView_closedNodeUpgrade.Text = "Upgrade";
            PageTreeView_closedNodeBrokeragePlus.ImageIndex = 19;
            PageTreeView_closedNodeBrokeragePlus.Name = "BrokeragePlusNode";
            PageTreeView_closedNodeBrokeragePlus.SelectedImageIndex = 20;
            PageTreeView_closedNodeBrokeragePlus.Text = "Brokerage+";
            AITradeSizeClosedNode.ImageIndex = 17;
            AITradeSizeClosedNode.Name = "AiTradeSize";
            AITradeSizeClosedNode.SelectedImageIndex = 18;
            AITradeSizeClosedNode.Text = "AI Trade Size";
            this.PageTreeView.Nodes.AddRange (new System.Windows.Forms.TreeNode[] {
            PageTreeView_closedNodeGeneral,
            PageTreeView_closedNodeConnection,
            PageTreeView_closedNodeLayout,
            PageTreeView_closedNodeTimeZone,
            PageTreeView_closedNodeSocial,
            PageTreeView_closedNodeUpgrade,
            PageTreeView_closedNodeBrokeragePlus,
            AITradeSizeClosedNode});
            this.PageTreeView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.PageTreeView.SelectedImageIndex = 0;
            this.PageTreeView.ShowLines = false;
            this.PageTreeView.ShowNodeToolTips = true;
            this.PageTreeView.ShowRootLines = false;
            this.PageTreeView.Size = new System.Drawing.Size (145, 594);
            this.PageTreeView.TabIndex = 0;
            this.PageTreeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler (this.PageTreeView_DrawNode);
            this.PageTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler (this.PageTreeView_NodeMouseClick);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnSave.Location = new System.Drawing.Point (449, 576);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size (75, 23);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler (this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point (533, 576);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size (75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler (this.btnCancel_Click);
            // 
            // LayoutsTabSheet
            // 
            this.LayoutsTabSheet.AutoScroll = true;
            this.LayoutsTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.LayoutsTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LayoutsTabSheet.Controls.Add (this.tableLayoutPanelDoubleBuffered1);
            this.LayoutsTabSheet.Location = new System.Drawing.Point (4, 27);
            this.LayoutsTabSheet.Margin = new System.Windows.Forms.Padding (2);
            this.LayoutsTabSheet.Name = "LayoutsTabSheet";
            this.LayoutsTabSheet.Padding = new System.Windows.Forms.Padding (2);
            this.LayoutsTabSheet.Size = new System.Drawing.Size (445, 531);
            this.LayoutsTabSheet.TabIndex = 3;
            this.LayoutsTabSheet.Text = "Layouts";
            // 
            // tableLayoutPanelDoubleBuffered1
            // 
            this.tableLayoutPanelDoubleBuffered1.AutoSize = true;
            this.tableLayoutPanelDoubleBuffered1.ColumnCount = 1;
            this.tableLayoutPanelDoubleBuffered1.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label53, 0, 18);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.chkIgnoreMinColumnSizes, 0, 16);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.chkAutosizeColumns, 0, 16);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label37, 0, 15);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label36, 0, 14);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label35, 0, 8);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label34, 0, 7);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label3, 0, 4);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.chkOpenRelativeToMainWindow, 0, 6);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label15, 0, 0);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.label4, 0, 5);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.rdoAlways, 0, 1);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.rdoAsk, 0, 3);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.rdoNever, 0, 2);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.chkShowDockedWindowInstructions, 0, 10);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.chkOpenInDockWindow, 0, 9);
            this.tableLayoutPanelDoubleBuffered1.Controls.Add (this.panel4, 0, 19);
            this.tableLayoutPanelDoubleBuffered1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDoubleBuffered1.Location = new System.Drawing.Point (2, 2);
            this.tableLayoutPanelDoubleBuffered1.Margin = new System.Windows.Forms.Padding (2);
            this.tableLayoutPanelDoubleBuffered1.MinimumSize = new System.Drawing.Size (437, 493);
            this.tableLayoutPanelDoubleBuffered1.Name = "tableLayoutPanelDoubleBuffered1";
            this.tableLayoutPanelDoubleBuffered1.RowCount = 20;
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanelDoubleBuffered1.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelDoubleBuffered1.Size = new System.Drawing.Size (437, 523);
            this.tableLayoutPanelDoubleBuffered1.TabIndex = 9;
            // 
            // label53
            // 
            this.label53.AutoSize = true;
            this.label53.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label53.Location = new System.Drawing.Point (5, 336);
            this.label53.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size (112, 13);
            this.label53.TabIndex = 17;
            this.label53.Text = "Collaborate strings";
            // 
            // chkIgnoreMinColumnSizes
            // 
            this.chkIgnoreMinColumnSizes.AutoSize = true;
            this.chkIgnoreMinColumnSizes.Location = new System.Drawing.Point (30, 306);
            this.chkIgnoreMinColumnSizes.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkIgnoreMinColumnSizes.Name = "chkIgnoreMinColumnSizes";
            this.chkIgnoreMinColumnSizes.Size = new System.Drawing.Size (165, 17);
            this.chkIgnoreMinColumnSizes.TabIndex = 16;
            this.chkIgnoreMinColumnSizes.Text = "Ignore minimum column sizes.";
            this.chkIgnoreMinColumnSizes.UseVisualStyleBackColor = true;
            // 
            // chkAutosizeColumns
            // 
            this.chkAutosizeColumns.AutoSize = true;
            this.chkAutosizeColumns.Location = new System.Drawing.Point (30, 283);
            this.chkAutosizeColumns.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkAutosizeColumns.Name = "chkAutosizeColumns";
            this.chkAutosizeColumns.Size = new System.Drawing.Size (114, 17);
            this.chkAutosizeColumns.TabIndex = 14;
            this.chkAutosizeColumns.Text = "Auto-size columns.";
            this.chkAutosizeColumns.UseVisualStyleBackColor = true;
            // 
            // label37
            // 
            this.label37.AutoSize = true;
            this.label37.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label37.Location = new System.Drawing.Point (5, 257);
            this.label37.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size (65, 13);
            this.label37.TabIndex = 13;
            this.label37.Text = "Data grids";
            // 
            // label36
            // 
            this.label36.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label36.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label36.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label36.Location = new System.Drawing.Point (2, 246);
            this.label36.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size (433, 1);
            this.label36.TabIndex = 12;
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label35.Location = new System.Drawing.Point (5, 177);
            this.label35.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size (106, 13);
            this.label35.TabIndex = 10;
            this.label35.Text = "Opening windows";
            // 
            // label34
            // 
            this.label34.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label34.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label34.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label34.Location = new System.Drawing.Point (2, 166);
            this.label34.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size (433, 1);
            this.label34.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point (2, 109);
            this.label3.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size (433, 1);
            this.label3.TabIndex = 6;
            // 
            // chkOpenRelativeToMainWindow
            // 
            this.chkOpenRelativeToMainWindow.AutoSize = true;
            this.chkOpenRelativeToMainWindow.Location = new System.Drawing.Point (30, 146);
            this.chkOpenRelativeToMainWindow.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkOpenRelativeToMainWindow.Name = "chkOpenRelativeToMainWindow";
            this.chkOpenRelativeToMainWindow.Size = new System.Drawing.Size (168, 17);
            this.chkOpenRelativeToMainWindow.TabIndex = 8;
            this.chkOpenRelativeToMainWindow.Text = "Open relative to main window.";
            this.chkOpenRelativeToMainWindow.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point (5, 10);
            this.label15.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size (116, 13);
            this.label15.TabIndex = 1;
            this.label15.Text = "Save layout on exit";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point (5, 120);
            this.label4.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size (96, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Loading layouts";
            // 
            // rdoAlways
            // 
            this.rdoAlways.AutoSize = true;
            this.rdoAlways.Checked = true;
            this.rdoAlways.Location = new System.Drawing.Point (30, 36);
            this.rdoAlways.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.rdoAlways.Name = "rdoAlways";
            this.rdoAlways.Size = new System.Drawing.Size (115, 17);
            this.rdoAlways.TabIndex = 3;
            this.rdoAlways.TabStop = true;
            this.rdoAlways.Text = "Always save layout";
            this.rdoAlways.UseVisualStyleBackColor = true;
            this.rdoAlways.CheckedChanged += new System.EventHandler (this.rdoAlways_CheckedChanged);
            // 
            // rdoAsk
            // 
            this.rdoAsk.AutoSize = true;
            this.rdoAsk.Location = new System.Drawing.Point (30, 82);
            this.rdoAsk.Margin = new System.Windows.Forms.Padding (30, 3, 3, 10);
            this.rdoAsk.Name = "rdoAsk";
            this.rdoAsk.Size = new System.Drawing.Size (112, 17);
            this.rdoAsk.TabIndex = 5;
            this.rdoAsk.Text = "Ask to save layout";
            this.rdoAsk.UseVisualStyleBackColor = true;
            this.rdoAsk.CheckedChanged += new System.EventHandler (this.rdoAsk_CheckedChanged);
            // 
            // rdoNever
            // 
            this.rdoNever.AutoSize = true;
            this.rdoNever.Location = new System.Drawing.Point (30, 59);
            this.rdoNever.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.rdoNever.Name = "rdoNever";
            this.rdoNever.Size = new System.Drawing.Size (111, 17);
            this.rdoNever.TabIndex = 4;
            this.rdoNever.Text = "Never save layout";
            this.rdoNever.UseVisualStyleBackColor = true;
            this.rdoNever.CheckedChanged += new System.EventHandler (this.rdoNever_CheckedChanged);
            // 
            // chkShowDockedWindowInstructions
            // 
            this.chkShowDockedWindowInstructions.AutoSize = true;
            this.chkShowDockedWindowInstructions.Location = new System.Drawing.Point (30, 226);
            this.chkShowDockedWindowInstructions.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkShowDockedWindowInstructions.Name = "chkShowDockedWindowInstructions";
            this.chkShowDockedWindowInstructions.Size = new System.Drawing.Size (190, 17);
            this.chkShowDockedWindowInstructions.TabIndex = 15;
            this.chkShowDockedWindowInstructions.Text = "Show docked window instructions ";
            this.chkShowDockedWindowInstructions.UseVisualStyleBackColor = true;
            // 
            // chkOpenInDockWindow
            // 
            this.chkOpenInDockWindow.AutoSize = true;
            this.chkOpenInDockWindow.Location = new System.Drawing.Point (30, 203);
            this.chkOpenInDockWindow.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkOpenInDockWindow.Name = "chkOpenInDockWindow";
            this.chkOpenInDockWindow.Size = new System.Drawing.Size (132, 17);
            this.chkOpenInDockWindow.TabIndex = 11;
            this.chkOpenInDockWindow.Text = "Open in dock window.";
            this.chkOpenInDockWindow.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add (this.chkWarnOnPrivateList);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point (3, 369);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size (431, 151);
            this.panel4.TabIndex = 18;
            // 
            // chkWarnOnPrivateList
            // 
            this.chkWarnOnPrivateList.AutoSize = true;
            this.chkWarnOnPrivateList.Location = new System.Drawing.Point (27, 10);
            this.chkWarnOnPrivateList.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkWarnOnPrivateList.Name = "chkWarnOnPrivateList";
            this.chkWarnOnPrivateList.Size = new System.Drawing.Size (131, 17);
            this.chkWarnOnPrivateList.TabIndex = 15;
            this.chkWarnOnPrivateList.Text = "Warning on private list";
            this.chkWarnOnPrivateList.UseVisualStyleBackColor = true;
            // 
            // OptionsTabs
            // 
            this.OptionsTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.OptionsTabs.Controls.Add (this.GeneralTabSheet);
            this.OptionsTabs.Controls.Add (this.ConnectionTabSheet);
            this.OptionsTabs.Controls.Add (this.LayoutsTabSheet);
            this.OptionsTabs.Controls.Add (this.TimeZoneTabSheet);
            this.OptionsTabs.Controls.Add (this.SocialNetworkTabSheet);
            this.OptionsTabs.Controls.Add (this.UpgradeTabSheet);
            this.OptionsTabs.Controls.Add (this.AITradeSizeTabSheet);
            this.OptionsTabs.Controls.Add (this.BrokeragePlusConnectTabSheet);
            this.OptionsTabs.Controls.Add (this.BrokeragePlusOrdersTabSheet);
            this.OptionsTabs.Controls.Add (this.BrokeragePlusQuickButtonsTabSheet);
            this.OptionsTabs.Controls.Add (this.BrokeragePlusCalculations);
            this.OptionsTabs.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.OptionsTabs.ImageList = this.SmallIconList;
            this.OptionsTabs.Location = new System.Drawing.Point (157, 8);
            this.OptionsTabs.Margin = new System.Windows.Forms.Padding (2);
            this.OptionsTabs.Name = "OptionsTabs";
            this.OptionsTabs.SelectedIndex = 0;
            this.OptionsTabs.Size = new System.Drawing.Size (453, 562);
            this.OptionsTabs.TabIndex = 1;
            this.OptionsTabs.DrawItem += new System.Windows.Forms.DrawItemEventHandler (this.OptionsTabs_DrawItem);
            this.OptionsTabs.SelectedIndexChanged += new System.EventHandler (this.OptionsTabs_SelectedIndexChanged);
            // 
            // GeneralTabSheet
            // 
            this.GeneralTabSheet.AutoScroll = true;
            this.GeneralTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.GeneralTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.GeneralTabSheet.Controls.Add (this.label39);
            this.GeneralTabSheet.Controls.Add (this.checkBoxCSVLogger);
            this.GeneralTabSheet.Controls.Add (this.label40);
            this.GeneralTabSheet.Controls.Add (this.checkBoxSurfing);
            this.GeneralTabSheet.Controls.Add (this.checkBoxBold);
            this.GeneralTabSheet.Controls.Add (this.chkUpDownLinking);
            this.GeneralTabSheet.Controls.Add (this.checkBoxUseSmallConfig);
            this.GeneralTabSheet.Controls.Add (this.checkBoxSnapToGrid);
            this.GeneralTabSheet.Controls.Add (this.chkHighlightRows);
            this.GeneralTabSheet.Controls.Add (this.grpSample);
            this.GeneralTabSheet.Controls.Add (this.label19);
            this.GeneralTabSheet.Controls.Add (this.label18);
            this.GeneralTabSheet.Controls.Add (this.cboFontSize);
            this.GeneralTabSheet.Controls.Add (this.cboFont);
            this.GeneralTabSheet.Controls.Add (this.label17);
            this.GeneralTabSheet.Controls.Add (this.label16);
            this.GeneralTabSheet.Controls.Add (this.label7);
            this.GeneralTabSheet.Controls.Add (this.chkShowGridLines);
            this.GeneralTabSheet.Controls.Add (this.lblBevel1);
            this.GeneralTabSheet.Controls.Add (this.rdoDoubleClick);
            this.GeneralTabSheet.Controls.Add (this.rdoClick);
            this.GeneralTabSheet.Controls.Add (this.label2);
            this.GeneralTabSheet.Controls.Add (this.label1);
            this.GeneralTabSheet.ImageKey = "(none)";
            this.GeneralTabSheet.Location = new System.Drawing.Point (4, 27);
            this.GeneralTabSheet.Name = "GeneralTabSheet";
            this.GeneralTabSheet.Padding = new System.Windows.Forms.Padding (3);
            this.GeneralTabSheet.Size = new System.Drawing.Size (445, 531);
            this.GeneralTabSheet.TabIndex = 0;
            this.GeneralTabSheet.Text = "General";
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label39.Location = new System.Drawing.Point (16, 300);
            this.label39.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size (172, 13);
            this.label39.TabIndex = 31;
            this.label39.Text = "Integrate the CSVLogger tool";
            // 
            // checkBoxCSVLogger
            // 
            this.checkBoxCSVLogger.AutoSize = true;
            this.checkBoxCSVLogger.Checked = true;
            this.checkBoxCSVLogger.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCSVLogger.Location = new System.Drawing.Point (45, 327);
            this.checkBoxCSVLogger.Margin = new System.Windows.Forms.Padding (2);
            this.checkBoxCSVLogger.Name = "checkBoxCSVLogger";
            this.checkBoxCSVLogger.Size = new System.Drawing.Size (155, 17);
            this.checkBoxCSVLogger.TabIndex = 30;
            this.checkBoxCSVLogger.Text = "Display the CSVLogger tool";
            this.checkBoxCSVLogger.UseVisualStyleBackColor = true;
            // 
            // label40
            // 
            this.label40.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label40.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label40.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label40.Location = new System.Drawing.Point (5, 286);
            this.label40.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size (430, 1);
            this.label40.TabIndex = 29;
            // 
            // checkBoxSurfing
            // 
            this.checkBoxSurfing.AutoSize = true;
            this.checkBoxSurfing.Checked = true;
            this.checkBoxSurfing.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSurfing.Location = new System.Drawing.Point (64, 126);
            this.checkBoxSurfing.Margin = new System.Windows.Forms.Padding (2);
            this.checkBoxSurfing.Name = "checkBoxSurfing";
            this.checkBoxSurfing.Size = new System.Drawing.Size (128, 17);
            this.checkBoxSurfing.TabIndex = 28;
            this.checkBoxSurfing.Text = "Enable Idea Surfing™";
            this.checkBoxSurfing.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.checkBoxSurfing.UseVisualStyleBackColor = true;
            // 
            // checkBoxBold
            // 
            this.checkBoxBold.AutoSize = true;
            this.checkBoxBold.Location = new System.Drawing.Point (303, 408);
            this.checkBoxBold.Margin = new System.Windows.Forms.Padding (2);
            this.checkBoxBold.Name = "checkBoxBold";
            this.checkBoxBold.Size = new System.Drawing.Size (47, 17);
            this.checkBoxBold.TabIndex = 27;
            this.checkBoxBold.Text = "Bold";
            this.checkBoxBold.UseVisualStyleBackColor = true;
            this.checkBoxBold.CheckedChanged += new System.EventHandler (this.checkBoxBold_CheckedChanged);
            // 
            // chkUpDownLinking
            // 
            this.chkUpDownLinking.AutoSize = true;
            this.chkUpDownLinking.Checked = true;
            this.chkUpDownLinking.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUpDownLinking.Location = new System.Drawing.Point (64, 103);
            this.chkUpDownLinking.Margin = new System.Windows.Forms.Padding (2);
            this.chkUpDownLinking.Name = "chkUpDownLinking";
            this.chkUpDownLinking.Size = new System.Drawing.Size (159, 17);
            this.chkUpDownLinking.TabIndex = 26;
            this.chkUpDownLinking.Text = "Use the up and down keys .";
            this.chkUpDownLinking.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseSmallConfig
            // 
            this.checkBoxUseSmallConfig.AutoSize = true;
            this.checkBoxUseSmallConfig.Checked = true;
            this.checkBoxUseSmallConfig.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUseSmallConfig.Location = new System.Drawing.Point (45, 259);
            this.checkBoxUseSmallConfig.Margin = new System.Windows.Forms.Padding (2);
            this.checkBoxUseSmallConfig.Name = "checkBoxUseSmallConfig";
            this.checkBoxUseSmallConfig.Size = new System.Drawing.Size (167, 17);
            this.checkBoxUseSmallConfig.TabIndex = 25;
            this.checkBoxUseSmallConfig.Text = "Use advanced config window";
            this.checkBoxUseSmallConfig.UseVisualStyleBackColor = true;
            // 
            // checkBoxSnapToGrid
            // 
            this.checkBoxSnapToGrid.AutoSize = true;
            this.checkBoxSnapToGrid.Checked = true;
            this.checkBoxSnapToGrid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSnapToGrid.Location = new System.Drawing.Point (45, 238);
            this.checkBoxSnapToGrid.Margin = new System.Windows.Forms.Padding (2);
            this.checkBoxSnapToGrid.Name = "checkBoxSnapToGrid";
            this.checkBoxSnapToGrid.Size = new System.Drawing.Size (129, 17);
            this.checkBoxSnapToGrid.TabIndex = 24;
            this.checkBoxSnapToGrid.Text = "Enable snap windows";
            this.checkBoxSnapToGrid.UseVisualStyleBackColor = true;
            // 
            // chkHighlightRows
            // 
            this.chkHighlightRows.AutoSize = true;
            this.chkHighlightRows.Checked = true;
            this.chkHighlightRows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkHighlightRows.Location = new System.Drawing.Point (45, 215);
            this.chkHighlightRows.Margin = new System.Windows.Forms.Padding (2);
            this.chkHighlightRows.Name = "chkHighlightRows";
            this.chkHighlightRows.Size = new System.Drawing.Size (182, 17);
            this.chkHighlightRows.TabIndex = 21;
            this.chkHighlightRows.Text = "Highlight grid row upon selection ";
            this.chkHighlightRows.UseVisualStyleBackColor = true;
            // 
            // grpSample
            // 
            this.grpSample.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpSample.Controls.Add (this.lblSample);
            this.grpSample.Location = new System.Drawing.Point (45, 432);
            this.grpSample.Margin = new System.Windows.Forms.Padding (2);
            this.grpSample.Name = "grpSample";
            this.grpSample.Padding = new System.Windows.Forms.Padding (2);
            this.grpSample.Size = new System.Drawing.Size (383, 82);
            this.grpSample.TabIndex = 20;
            this.grpSample.TabStop = false;
            this.grpSample.Text = "Sample";
            this.grpSample.Layout += new System.Windows.Forms.LayoutEventHandler (this.grpSample_Layout);
            // 
            // lblSample
            // 
            this.lblSample.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblSample.AutoSize = true;
            this.lblSample.Location = new System.Drawing.Point (133, 43);
            this.lblSample.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.lblSample.Name = "lblSample";
            this.lblSample.Size = new System.Drawing.Size (75, 13);
            this.lblSample.TabIndex = 0;
            this.lblSample.Text = "AaBbYyZz123";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point (224, 385);
            this.label19.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size (30, 13);
            this.label19.TabIndex = 19;
            this.label19.Text = "Size:";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point (43, 385);
            this.label18.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size (31, 13);
            this.label18.TabIndex = 18;
            this.label18.Text = "Font:";
            // 
            // cboFontSize
            // 
            this.cboFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFontSize.FormattingEnabled = true;
            this.cboFontSize.Items.AddRange (new object[] {
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "14",
            "16",
            "18",
            "20",
            "22",
            "24",
            "26",
            "28",
            "36",
            "48",
            "72",
            "80",
            "88",
            "96"});
            this.cboFontSize.Location = new System.Drawing.Point (227, 404);
            this.cboFontSize.Margin = new System.Windows.Forms.Padding (2);
            this.cboFontSize.Name = "cboFontSize";
            this.cboFontSize.Size = new System.Drawing.Size (42, 21);
            this.cboFontSize.TabIndex = 16;
            this.cboFontSize.SelectedIndexChanged += new System.EventHandler (this.cboFontSize_SelectedIndexChanged);
            // 
            // cboFont
            // 
            this.cboFont.DropDownHeight = 90;
            this.cboFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFont.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboFont.FormattingEnabled = true;
            this.cboFont.IntegralHeight = false;
            this.cboFont.ItemHeight = 13;
            this.cboFont.Location = new System.Drawing.Point (46, 404);
            this.cboFont.Margin = new System.Windows.Forms.Padding (2);
            this.cboFont.Name = "cboFont";
            this.cboFont.Size = new System.Drawing.Size (144, 21);
            this.cboFont.TabIndex = 15;
            this.cboFont.SelectedIndexChanged += new System.EventHandler (this.cboFont_SelectedIndexChanged);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point (16, 366);
            this.label17.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size (38, 13);
            this.label17.TabIndex = 14;
            this.label17.Text = "Fonts";
            // 
            // label16
            // 
            this.label16.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label16.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label16.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point (10, 355);
            this.label16.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size (430, 1);
            this.label16.TabIndex = 13;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point (16, 165);
            this.label7.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size (67, 13);
            this.label7.TabIndex = 12;
            this.label7.Text = "Gridl Lines";
            // 
            // chkShowGridLines
            // 
            this.chkShowGridLines.AutoSize = true;
            this.chkShowGridLines.Checked = true;
            this.chkShowGridLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowGridLines.Location = new System.Drawing.Point (45, 192);
            this.chkShowGridLines.Margin = new System.Windows.Forms.Padding (2);
            this.chkShowGridLines.Name = "chkShowGridLines";
            this.chkShowGridLines.Size = new System.Drawing.Size (170, 17);
            this.chkShowGridLines.TabIndex = 11;
            this.chkShowGridLines.Text = "Show grid lines in alert window";
            this.chkShowGridLines.UseVisualStyleBackColor = true;
            // 
            // lblBevel1
            // 
            this.lblBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBevel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblBevel1.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBevel1.Location = new System.Drawing.Point (10, 153);
            this.lblBevel1.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.lblBevel1.Name = "lblBevel1";
            this.lblBevel1.Size = new System.Drawing.Size (430, 1);
            this.lblBevel1.TabIndex = 4;
            // 
            // rdoDoubleClick
            // 
            this.rdoDoubleClick.AutoSize = true;
            this.rdoDoubleClick.Checked = true;
            this.rdoDoubleClick.Location = new System.Drawing.Point (64, 78);
            this.rdoDoubleClick.Margin = new System.Windows.Forms.Padding (2);
            this.rdoDoubleClick.Name = "rdoDoubleClick";
            this.rdoDoubleClick.Size = new System.Drawing.Size (148, 17);
            this.rdoDoubleClick.TabIndex = 3;
            this.rdoDoubleClick.TabStop = true;
            this.rdoDoubleClick.Text = "Double-click on a grid row";
            this.rdoDoubleClick.UseVisualStyleBackColor = true;
            this.rdoDoubleClick.CheckedChanged += new System.EventHandler (this.rdoDoubleClick_CheckedChanged);
            // 
            // rdoClick
            // 
            this.rdoClick.AutoSize = true;
            this.rdoClick.Location = new System.Drawing.Point (64, 55);
            this.rdoClick.Margin = new System.Windows.Forms.Padding (2);
            this.rdoClick.Name = "rdoClick";
            this.rdoClick.Size = new System.Drawing.Size (112, 17);
            this.rdoClick.TabIndex = 2;
            this.rdoClick.Text = "Click on a grid row";
            this.rdoClick.UseVisualStyleBackColor = true;
            this.rdoClick.CheckedChanged += new System.EventHandler (this.rdoClick_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point (42, 30);
            this.label2.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size (111, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Send symbol when I...";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point (16, 8);
            this.label1.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size (114, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Integration support";
            // 
            // ConnectionTabSheet
            // 
            this.ConnectionTabSheet.AutoScroll = true;
            this.ConnectionTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.ConnectionTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ConnectionTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel7);
            this.ConnectionTabSheet.Location = new System.Drawing.Point (4, 27);
            this.ConnectionTabSheet.Margin = new System.Windows.Forms.Padding (2);
            this.ConnectionTabSheet.Name = "ConnectionTabSheet";
            this.ConnectionTabSheet.Padding = new System.Windows.Forms.Padding (2);
            this.ConnectionTabSheet.Size = new System.Drawing.Size (445, 531);
            this.ConnectionTabSheet.TabIndex = 1;
            this.ConnectionTabSheet.Text = "Connection";
            // 
            // doubleBufferTableLayoutPanel7
            // 
            this.doubleBufferTableLayoutPanel7.AutoSize = true;
            this.doubleBufferTableLayoutPanel7.ColumnCount = 1;
            this.doubleBufferTableLayoutPanel7.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
            this.doubleBufferTableLayoutPanel7.Controls.Add (this.doubleBufferTableLayoutPanel3, 0, 0);
            this.doubleBufferTableLayoutPanel7.Controls.Add (this.doubleBufferTableLayoutPanel6, 0, 4);
            this.doubleBufferTableLayoutPanel7.Controls.Add (this.doubleBufferTableLayoutPanel4, 0, 2);
            this.doubleBufferTableLayoutPanel7.Controls.Add (this.label20, 0, 3);
            this.doubleBufferTableLayoutPanel7.Controls.Add (this.label27, 0, 1);
            this.doubleBufferTableLayoutPanel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel7.Location = new System.Drawing.Point (2, 2);
            this.doubleBufferTableLayoutPanel7.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel7.Name = "doubleBufferTableLayoutPanel7";
            this.doubleBufferTableLayoutPanel7.RowCount = 5;
            this.doubleBufferTableLayoutPanel7.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 20F));
            this.doubleBufferTableLayoutPanel7.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 5F));
            this.doubleBufferTableLayoutPanel7.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 25F));
            this.doubleBufferTableLayoutPanel7.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 5F));
            this.doubleBufferTableLayoutPanel7.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 45F));
            this.doubleBufferTableLayoutPanel7.Size = new System.Drawing.Size (437, 523);
            this.doubleBufferTableLayoutPanel7.TabIndex = 28;
            // 
            // doubleBufferTableLayoutPanel3
            // 
            this.doubleBufferTableLayoutPanel3.AutoSize = true;
            this.doubleBufferTableLayoutPanel3.ColumnCount = 2;
            this.doubleBufferTableLayoutPanel3.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel3.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel3.Controls.Add (this.label8, 0, 0);
            this.doubleBufferTableLayoutPanel3.Controls.Add (this.label10, 0, 1);
            this.doubleBufferTableLayoutPanel3.Controls.Add (this.cboConnection, 1, 1);
            this.doubleBufferTableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel3.Location = new System.Drawing.Point (2, 2);
            this.doubleBufferTableLayoutPanel3.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel3.Name = "doubleBufferTableLayoutPanel3";
            this.doubleBufferTableLayoutPanel3.RowCount = 2;
            this.doubleBufferTableLayoutPanel3.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel3.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel3.Size = new System.Drawing.Size (433, 100);
            this.doubleBufferTableLayoutPanel3.TabIndex = 25;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point (2, 0);
            this.label8.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size (103, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Connection Type";
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point (44, 19);
            this.label10.Margin = new System.Windows.Forms.Padding (2, 6, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size (61, 13);
            this.label10.TabIndex = 8;
            this.label10.Text = "Connection";
            // 
            // cboConnection
            // 
            this.cboConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConnection.FormattingEnabled = true;
            this.cboConnection.Location = new System.Drawing.Point (109, 19);
            this.cboConnection.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.cboConnection.Name = "cboConnection";
            this.cboConnection.Size = new System.Drawing.Size (100, 21);
            this.cboConnection.TabIndex = 9;
            this.cboConnection.SelectedIndexChanged += new System.EventHandler (this.cboConnection_SelectedIndexChanged);
            // 
            // doubleBufferTableLayoutPanel6
            // 
            this.doubleBufferTableLayoutPanel6.AutoSize = true;
            this.doubleBufferTableLayoutPanel6.ColumnCount = 4;
            this.doubleBufferTableLayoutPanel6.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel6.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel6.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel6.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label21, 0, 0);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label26, 0, 1);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.cboProxyType, 1, 1);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.txtPassword, 3, 3);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label25, 2, 3);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label22, 0, 2);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label23, 0, 3);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.txtUserName, 1, 3);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.label24, 2, 2);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.txtHost, 1, 2);
            this.doubleBufferTableLayoutPanel6.Controls.Add (this.txtPort, 3, 2);
            this.doubleBufferTableLayoutPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel6.Location = new System.Drawing.Point (2, 288);
            this.doubleBufferTableLayoutPanel6.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel6.Name = "doubleBufferTableLayoutPanel6";
            this.doubleBufferTableLayoutPanel6.RowCount = 4;
            this.doubleBufferTableLayoutPanel6.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel6.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel6.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel6.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel6.Size = new System.Drawing.Size (433, 233);
            this.doubleBufferTableLayoutPanel6.TabIndex = 27;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point (2, 0);
            this.label21.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size (77, 13);
            this.label21.TabIndex = 11;
            this.label21.Text = "Socks Proxy";
            // 
            // label26
            // 
            this.label26.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point (16, 21);
            this.label26.Margin = new System.Windows.Forms.Padding (2, 8, 2, 0);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size (63, 13);
            this.label26.TabIndex = 21;
            this.label26.Text = "Proxy Type:";
            // 
            // cboProxyType
            // 
            this.cboProxyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProxyType.FormattingEnabled = true;
            this.cboProxyType.Items.AddRange (new object[] {
            "Socks 4",
            "Socks 5"});
            this.cboProxyType.Location = new System.Drawing.Point (83, 19);
            this.cboProxyType.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.cboProxyType.Name = "cboProxyType";
            this.cboProxyType.Size = new System.Drawing.Size (121, 21);
            this.cboProxyType.TabIndex = 20;
            this.cboProxyType.SelectedIndexChanged += new System.EventHandler (this.cboProxyType_SelectedIndexChanged);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point (268, 76);
            this.txtPassword.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size (100, 20);
            this.txtPassword.TabIndex = 15;
            // 
            // label25
            // 
            this.label25.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point (208, 78);
            this.label25.Margin = new System.Windows.Forms.Padding (2, 8, 2, 0);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size (56, 13);
            this.label25.TabIndex = 19;
            this.label25.Text = "Password:";
            // 
            // label22
            // 
            this.label22.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point (47, 50);
            this.label22.Margin = new System.Windows.Forms.Padding (2, 8, 2, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size (32, 13);
            this.label22.TabIndex = 16;
            this.label22.Text = "Host:";
            // 
            // label23
            // 
            this.label23.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point (21, 78);
            this.label23.Margin = new System.Windows.Forms.Padding (2, 8, 2, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size (58, 13);
            this.label23.TabIndex = 17;
            this.label23.Text = "Username:";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point (83, 76);
            this.txtUserName.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size (100, 20);
            this.txtUserName.TabIndex = 14;
            // 
            // label24
            // 
            this.label24.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point (235, 50);
            this.label24.Margin = new System.Windows.Forms.Padding (2, 8, 2, 0);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size (29, 13);
            this.label24.TabIndex = 18;
            this.label24.Text = "Port:";
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point (83, 48);
            this.txtHost.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size (121, 20);
            this.txtHost.TabIndex = 12;
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point (268, 48);
            this.txtPort.Margin = new System.Windows.Forms.Padding (2, 6, 2, 2);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size (100, 20);
            this.txtPort.TabIndex = 13;
            // 
            // doubleBufferTableLayoutPanel4
            // 
            this.doubleBufferTableLayoutPanel4.AutoSize = true;
            this.doubleBufferTableLayoutPanel4.ColumnCount = 4;
            this.doubleBufferTableLayoutPanel4.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel4.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel4.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel4.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.doubleBufferTableLayoutPanel5, 2, 2);
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.label28, 0, 0);
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.label9, 0, 1);
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.label11, 1, 1);
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.trackTimeout, 2, 1);
            this.doubleBufferTableLayoutPanel4.Controls.Add (this.label12, 3, 1);
            this.doubleBufferTableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel4.Location = new System.Drawing.Point (2, 132);
            this.doubleBufferTableLayoutPanel4.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel4.Name = "doubleBufferTableLayoutPanel4";
            this.doubleBufferTableLayoutPanel4.RowCount = 3;
            this.doubleBufferTableLayoutPanel4.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel4.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel4.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel4.Size = new System.Drawing.Size (433, 126);
            this.doubleBufferTableLayoutPanel4.TabIndex = 26;
            // 
            // doubleBufferTableLayoutPanel5
            // 
            this.doubleBufferTableLayoutPanel5.AutoSize = true;
            this.doubleBufferTableLayoutPanel5.ColumnCount = 2;
            this.doubleBufferTableLayoutPanel5.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel5.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel5.Controls.Add (this.label29, 0, 0);
            this.doubleBufferTableLayoutPanel5.Controls.Add (this.label13, 1, 0);
            this.doubleBufferTableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel5.Location = new System.Drawing.Point (135, 75);
            this.doubleBufferTableLayoutPanel5.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel5.Name = "doubleBufferTableLayoutPanel5";
            this.doubleBufferTableLayoutPanel5.RowCount = 1;
            this.doubleBufferTableLayoutPanel5.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel5.Size = new System.Drawing.Size (150, 49);
            this.doubleBufferTableLayoutPanel5.TabIndex = 26;
            // 
            // label29
            // 
            this.label29.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point (56, 0);
            this.label29.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size (17, 13);
            this.label29.TabIndex = 24;
            this.label29.Text = "xx";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point (77, 0);
            this.label13.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size (47, 13);
            this.label13.TabIndex = 7;
            this.label13.Text = "seconds";
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label28.Location = new System.Drawing.Point (2, 0);
            this.label28.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size (87, 13);
            this.label28.TabIndex = 23;
            this.label28.Text = "HTTP Options";
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point (15, 29);
            this.label9.Margin = new System.Windows.Forms.Padding (15, 16, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size (80, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "HTTP Timeout:";
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point (99, 29);
            this.label11.Margin = new System.Windows.Forms.Padding (2, 16, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size (32, 13);
            this.label11.TabIndex = 5;
            this.label11.Text = "Short";
            // 
            // trackTimeout
            // 
            this.trackTimeout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackTimeout.Enabled = false;
            this.trackTimeout.Location = new System.Drawing.Point (135, 26);
            this.trackTimeout.Margin = new System.Windows.Forms.Padding (2, 13, 2, 2);
            this.trackTimeout.Maximum = 10000;
            this.trackTimeout.Minimum = TIMEOUT_STEP;
            this.trackTimeout.Name = "trackTimeout";
            this.trackTimeout.Size = new System.Drawing.Size (150, 45);
            this.trackTimeout.TabIndex = 4;
            this.trackTimeout.TickFrequency = TIMEOUT_STEP;
            this.trackTimeout.Value = TIMEOUT_STEP;
            this.trackTimeout.Scroll += new System.EventHandler (this.trackTimeout_Scroll);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point (289, 29);
            this.label12.Margin = new System.Windows.Forms.Padding (2, 16, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size (31, 13);
            this.label12.TabIndex = 6;
            this.label12.Text = "Long";
            // 
            // label20
            // 
            this.label20.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label20.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label20.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point (2, 260);
            this.label20.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size (433, 1);
            this.label20.TabIndex = 10;
            // 
            // label27
            // 
            this.label27.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label27.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label27.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label27.Location = new System.Drawing.Point (2, 104);
            this.label27.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size (433, 1);
            this.label27.TabIndex = 22;
            // 
            // TimeZoneTabSheet
            // 
            this.TimeZoneTabSheet.AutoScroll = true;
            this.TimeZoneTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.TimeZoneTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TimeZoneTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel8);
            this.TimeZoneTabSheet.Location = new System.Drawing.Point (4, 27);
            this.TimeZoneTabSheet.Margin = new System.Windows.Forms.Padding (2);
            this.TimeZoneTabSheet.Name = "TimeZoneTabSheet";
            this.TimeZoneTabSheet.Padding = new System.Windows.Forms.Padding (2);
            this.TimeZoneTabSheet.Size = new System.Drawing.Size (445, 531);
            this.TimeZoneTabSheet.TabIndex = 4;
            // 
            // doubleBufferTableLayoutPanel8
            // 
            this.doubleBufferTableLayoutPanel8.AutoSize = true;
            this.doubleBufferTableLayoutPanel8.ColumnCount = 1;
            this.doubleBufferTableLayoutPanel8.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
            this.doubleBufferTableLayoutPanel8.Controls.Add (this.lstTimeZone, 0, 1);
            this.doubleBufferTableLayoutPanel8.Controls.Add (this.label14, 0, 0);
            this.doubleBufferTableLayoutPanel8.Controls.Add (this.panel1, 0, 3);
            this.doubleBufferTableLayoutPanel8.Controls.Add (this.panel2, 0, 2);
            this.doubleBufferTableLayoutPanel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel8.Location = new System.Drawing.Point (2, 2);
            this.doubleBufferTableLayoutPanel8.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel8.Name = "doubleBufferTableLayoutPanel8";
            this.doubleBufferTableLayoutPanel8.RowCount = 4;
            this.doubleBufferTableLayoutPanel8.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel8.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 70F));
            this.doubleBufferTableLayoutPanel8.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 20F));
            this.doubleBufferTableLayoutPanel8.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 10F));
            this.doubleBufferTableLayoutPanel8.Size = new System.Drawing.Size (437, 523);
            this.doubleBufferTableLayoutPanel8.TabIndex = 14;
            // 
            // lstTimeZone
            // 
            this.lstTimeZone.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstTimeZone.BackColor = System.Drawing.SystemColors.Control;
            this.lstTimeZone.FormattingEnabled = true;
            this.lstTimeZone.Location = new System.Drawing.Point (10, 28);
            this.lstTimeZone.Margin = new System.Windows.Forms.Padding (10, 3, 3, 3);
            this.lstTimeZone.Name = "lstTimeZone";
            this.lstTimeZone.Size = new System.Drawing.Size (424, 342);
            this.lstTimeZone.TabIndex = 0;
            this.lstTimeZone.SelectedIndexChanged += new System.EventHandler (this.lstTimeZone_SelectedIndexChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point (10, 5);
            this.label14.Margin = new System.Windows.Forms.Padding (10, 5, 3, 7);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size (67, 13);
            this.label14.TabIndex = 13;
            this.label14.Text = "Time Zone";
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add (this.label6);
            this.panel1.Location = new System.Drawing.Point (2, 474);
            this.panel1.Margin = new System.Windows.Forms.Padding (2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size (392, 17);
            this.panel1.TabIndex = 14;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point (6, 4);
            this.label6.Margin = new System.Windows.Forms.Padding (6, 5, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size (384, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Please note: You *must* restart TIPro for any time option changes to take effect." +
    "";
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.Controls.Add (this.chkShowMilitaryTime);
            this.panel2.Controls.Add (this.label5);
            this.panel2.Location = new System.Drawing.Point (3, 376);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size (246, 51);
            this.panel2.TabIndex = 17;
            // 
            // chkShowMilitaryTime
            // 
            this.chkShowMilitaryTime.AutoSize = true;
            this.chkShowMilitaryTime.Location = new System.Drawing.Point (40, 31);
            this.chkShowMilitaryTime.Name = "chkShowMilitaryTime";
            this.chkShowMilitaryTime.Size = new System.Drawing.Size (203, 17);
            this.chkShowMilitaryTime.TabIndex = 17;
            this.chkShowMilitaryTime.Text = "Select to display Military Time in grids.";
            this.chkShowMilitaryTime.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point (10, 7);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size (123, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Display Military Time";
            // 
            // SocialNetworkTabSheet
            // 
            this.SocialNetworkTabSheet.AutoScroll = true;
            this.SocialNetworkTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.SocialNetworkTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.SocialNetworkTabSheet.Controls.Add (this.panelHastagConfig);
            this.SocialNetworkTabSheet.Controls.Add (this.chkLinkeIn);
            this.SocialNetworkTabSheet.Controls.Add (this.chkFaceBook);
            this.SocialNetworkTabSheet.Controls.Add (this.chkTwitter);
            this.SocialNetworkTabSheet.Controls.Add (this.pictureBox1);
            this.SocialNetworkTabSheet.Controls.Add (this.textBox2);
            this.SocialNetworkTabSheet.Controls.Add (this.btnLinkedInConfig);
            this.SocialNetworkTabSheet.Controls.Add (this.textBox1);
            this.SocialNetworkTabSheet.Controls.Add (this.lblConfigure);
            this.SocialNetworkTabSheet.Controls.Add (this.btnTwitterConfig);
            this.SocialNetworkTabSheet.Location = new System.Drawing.Point (4, 27);
            this.SocialNetworkTabSheet.Margin = new System.Windows.Forms.Padding (2);
            this.SocialNetworkTabSheet.Name = "SocialNetworkTabSheet";
            this.SocialNetworkTabSheet.Padding = new System.Windows.Forms.Padding (2);
            this.SocialNetworkTabSheet.Size = new System.Drawing.Size (445, 531);
            this.SocialNetworkTabSheet.TabIndex = 5;
            this.SocialNetworkTabSheet.Text = "Social Networks";
            // 
            // panelHastagConfig
            // 
            this.panelHastagConfig.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panelHastagConfig.AutoScroll = true;
            this.panelHastagConfig.Controls.Add (this.pnDefaultHashtags);
            this.panelHastagConfig.Controls.Add (this.pnActiveHashtags);
            this.panelHastagConfig.Controls.Add (this.picTooltip4);
            this.panelHastagConfig.Controls.Add (this.label69);
            this.panelHastagConfig.Controls.Add (this.label68);
            this.panelHastagConfig.Location = new System.Drawing.Point (10, 313);
            this.panelHastagConfig.Name = "panelHastagConfig";
            this.panelHastagConfig.Size = new System.Drawing.Size (425, 214);
            this.panelHastagConfig.TabIndex = 9;
            this.panelHastagConfig.VisibleChanged += new System.EventHandler (this.panelHastagConfig_VisibleChanged);
            // 
            // pnDefaultHashtags
            // 
            this.pnDefaultHashtags.Controls.Add (this.btnResetToDefault);
            this.pnDefaultHashtags.Controls.Add (this.tbDefaultHashtags);
            this.pnDefaultHashtags.Controls.Add (this.label71);
            this.pnDefaultHashtags.Location = new System.Drawing.Point (239, 33);
            this.pnDefaultHashtags.Name = "pnDefaultHashtags";
            this.pnDefaultHashtags.Size = new System.Drawing.Size (178, 150);
            this.pnDefaultHashtags.TabIndex = 72;
            // 
            // btnResetToDefault
            // 
            this.btnResetToDefault.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnResetToDefault.AutoSize = true;
            this.btnResetToDefault.Location = new System.Drawing.Point (75, 118);
            this.btnResetToDefault.Name = "btnResetToDefault";
            this.btnResetToDefault.Size = new System.Drawing.Size (94, 23);
            this.btnResetToDefault.TabIndex = 73;
            this.btnResetToDefault.Text = "Reset to Default";
            this.btnResetToDefault.UseVisualStyleBackColor = true;
            this.btnResetToDefault.Click += new System.EventHandler (this.btnResetToDefault_Click);
            // 
            // tbDefaultHashtags
            // 
            this.tbDefaultHashtags.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbDefaultHashtags.Location = new System.Drawing.Point (0, 22);
            this.tbDefaultHashtags.Multiline = true;
            this.tbDefaultHashtags.Name = "tbDefaultHashtags";
            this.tbDefaultHashtags.ReadOnly = true;
            this.tbDefaultHashtags.Size = new System.Drawing.Size (175, 92);
            this.tbDefaultHashtags.TabIndex = 72;
            // 
            // label71
            // 
            this.label71.AutoSize = true;
            this.label71.Location = new System.Drawing.Point (3, 4);
            this.label71.Name = "label71";
            this.label71.Size = new System.Drawing.Size (92, 13);
            this.label71.TabIndex = 71;
            this.label71.Text = "Default Hashtags:";
            // 
            // pnActiveHashtags
            // 
            this.pnActiveHashtags.Controls.Add (this.label70);
            this.pnActiveHashtags.Controls.Add (this.btnModify);
            this.pnActiveHashtags.Controls.Add (this.tbHashtags);
            this.pnActiveHashtags.Location = new System.Drawing.Point (48, 33);
            this.pnActiveHashtags.Name = "pnActiveHashtags";
            this.pnActiveHashtags.Size = new System.Drawing.Size (178, 150);
            this.pnActiveHashtags.TabIndex = 70;
            // 
            // label70
            // 
            this.label70.AutoSize = true;
            this.label70.Location = new System.Drawing.Point (3, 4);
            this.label70.Name = "label70";
            this.label70.Size = new System.Drawing.Size (88, 13);
            this.label70.TabIndex = 71;
            this.label70.Text = "Active Hashtags:";
            // 
            // btnModify
            // 
            this.btnModify.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnModify.AutoSize = true;
            this.btnModify.Location = new System.Drawing.Point (75, 118);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size (94, 23);
            this.btnModify.TabIndex = 70;
            this.btnModify.Text = "Modify";
            this.btnModify.UseVisualStyleBackColor = true;
            this.btnModify.Click += new System.EventHandler (this.btnModify_Click);
            // 
            // tbHashtags
            // 
            this.tbHashtags.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tbHashtags.Location = new System.Drawing.Point (0, 22);
            this.tbHashtags.Multiline = true;
            this.tbHashtags.Name = "tbHashtags";
            this.tbHashtags.ReadOnly = true;
            this.tbHashtags.Size = new System.Drawing.Size (175, 92);
            this.tbHashtags.TabIndex = 69;
            // 
            // picTooltip4
            // 
            this.picTooltip4.Image = global::EldeLio.Properties.Resources.Info_Icon;
            this.picTooltip4.Location = new System.Drawing.Point (150, 12);
            this.picTooltip4.Name = "picTooltip4";
            this.picTooltip4.Size = new System.Drawing.Size (15, 15);
            this.picTooltip4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picTooltip4.TabIndex = 64;
            this.picTooltip4.TabStop = false;
            this.toolTip3.SetToolTip (this.picTooltip4, "Active hashtags will automatically be added \r\nto social posts when sharing tools " +
        "from TI Pro. \r\nAdd only one hashtag per line.\r\n");
            this.picTooltip4.Click += new System.EventHandler (this.pictooltip4_Click);
            // 
            // label69
            // 
            this.label69.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label69.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label69.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label69.Location = new System.Drawing.Point (-2, 2);
            this.label69.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label69.Name = "label69";
            this.label69.Size = new System.Drawing.Size (450, 1);
            this.label69.TabIndex = 3;
            // 
            // label68
            // 
            this.label68.AutoSize = true;
            this.label68.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label68.Location = new System.Drawing.Point (36, 14);
            this.label68.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label68.Name = "label68";
            this.label68.Size = new System.Drawing.Size (109, 13);
            this.label68.TabIndex = 2;
            this.label68.Text = "Default Hashtags:";
            // 
            // chkLinkeIn
            // 
            this.chkLinkeIn.AutoSize = true;
            this.chkLinkeIn.Location = new System.Drawing.Point (134, 289);
            this.chkLinkeIn.Name = "chkLinkeIn";
            this.chkLinkeIn.Size = new System.Drawing.Size (80, 17);
            this.chkLinkeIn.TabIndex = 8;
            this.chkLinkeIn.Text = "checkBox3";
            this.chkLinkeIn.UseVisualStyleBackColor = true;
            this.chkLinkeIn.Visible = false;
            // 
            // chkFaceBook
            // 
            this.chkFaceBook.AutoSize = true;
            this.chkFaceBook.Location = new System.Drawing.Point (134, 266);
            this.chkFaceBook.Name = "chkFaceBook";
            this.chkFaceBook.Size = new System.Drawing.Size (80, 17);
            this.chkFaceBook.TabIndex = 7;
            this.chkFaceBook.Text = "checkBox2";
            this.chkFaceBook.UseVisualStyleBackColor = true;
            this.chkFaceBook.Visible = false;
            // 
            // chkTwitter
            // 
            this.chkTwitter.AutoSize = true;
            this.chkTwitter.Location = new System.Drawing.Point (134, 244);
            this.chkTwitter.Name = "chkTwitter";
            this.chkTwitter.Size = new System.Drawing.Size (80, 17);
            this.chkTwitter.TabIndex = 6;
            this.chkTwitter.Text = "checkBox1";
            this.chkTwitter.UseVisualStyleBackColor = true;
            this.chkTwitter.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject ("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point (50, 243);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size (65, 65);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // textBox2
            // 
            this.textBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox2.BackColor = System.Drawing.SystemColors.Control;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Location = new System.Drawing.Point (134, 149);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox2.Size = new System.Drawing.Size (135, 62);
            this.textBox2.TabIndex = 4;
            this.textBox2.Visible = false;
            // 
            // btnLinkedInConfig
            // 
            this.btnLinkedInConfig.ImageIndex = 1;
            this.btnLinkedInConfig.ImageList = this.SocialImageList;
            this.btnLinkedInConfig.Location = new System.Drawing.Point (50, 149);
            this.btnLinkedInConfig.Name = "btnLinkedInConfig";
            this.btnLinkedInConfig.Size = new System.Drawing.Size (65, 65);
            this.btnLinkedInConfig.TabIndex = 3;
            this.btnLinkedInConfig.UseVisualStyleBackColor = true;
            this.btnLinkedInConfig.Visible = false;
            this.btnLinkedInConfig.Click += new System.EventHandler (this.btnLinkedInConfig_Click);
            // 
            // SocialImageList
            // 
            this.SocialImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("SocialImageList.ImageStream")));
            this.SocialImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.SocialImageList.Images.SetKeyName (0, "twitter-x-seeklogo.com.png");
            this.SocialImageList.Images.SetKeyName (1, "twitter-H-120.png");
            this.SocialImageList.Images.SetKeyName (2, "LI-final.png");
            this.SocialImageList.Images.SetKeyName (3, "");
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point (134, 60);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size (135, 62);
            this.textBox1.TabIndex = 2;
            this.textBox1.Text = resources.GetString ("textBox1.Text");
            // 
            // lblConfigure
            // 
            this.lblConfigure.AutoSize = true;
            this.lblConfigure.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigure.Location = new System.Drawing.Point (38, 17);
            this.lblConfigure.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.lblConfigure.Name = "lblConfigure";
            this.lblConfigure.Size = new System.Drawing.Size (200, 13);
            this.lblConfigure.TabIndex = 1;
            this.lblConfigure.Text = "Configure  your social networking:";
            // 
            // btnTwitterConfig
            // 
            this.btnTwitterConfig.ImageIndex = 0;
            this.btnTwitterConfig.ImageList = this.SocialImageList;
            this.btnTwitterConfig.Location = new System.Drawing.Point (50, 57);
            this.btnTwitterConfig.Name = "btnTwitterConfig";
            this.btnTwitterConfig.Size = new System.Drawing.Size (65, 65);
            this.btnTwitterConfig.TabIndex = 0;
            this.btnTwitterConfig.UseVisualStyleBackColor = true;
            this.btnTwitterConfig.Click += new System.EventHandler (this.btnTwitterConfig_Click);
            // 
            // UpgradeTabSheet
            // 
            this.UpgradeTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.UpgradeTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.UpgradeTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel1);
            this.UpgradeTabSheet.Location = new System.Drawing.Point (4, 27);
            this.UpgradeTabSheet.Margin = new System.Windows.Forms.Padding (2);
            this.UpgradeTabSheet.Name = "UpgradeTabSheet";
            this.UpgradeTabSheet.Padding = new System.Windows.Forms.Padding (2);
            this.UpgradeTabSheet.Size = new System.Drawing.Size (445, 531);
            this.UpgradeTabSheet.TabIndex = 6;
            this.UpgradeTabSheet.Text = "Upgrade";
            // 
            // doubleBufferTableLayoutPanel1
            // 
            this.doubleBufferTableLayoutPanel1.AutoSize = true;
            this.doubleBufferTableLayoutPanel1.ColumnCount = 1;
            this.doubleBufferTableLayoutPanel1.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.upgradeNowButton, 0, 5);
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.label30, 0, 1);
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.betaStatusLabel, 0, 4);
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.productionStatusLabel, 0, 2);
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.label31, 0, 3);
            this.doubleBufferTableLayoutPanel1.Controls.Add (this.groupBox1, 0, 0);
            this.doubleBufferTableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel1.Location = new System.Drawing.Point (2, 2);
            this.doubleBufferTableLayoutPanel1.MinimumSize = new System.Drawing.Size (437, 493);
            this.doubleBufferTableLayoutPanel1.Name = "doubleBufferTableLayoutPanel1";
            this.doubleBufferTableLayoutPanel1.RowCount = 6;
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.doubleBufferTableLayoutPanel1.Size = new System.Drawing.Size (437, 523);
            this.doubleBufferTableLayoutPanel1.TabIndex = 6;
            // 
            // upgradeNowButton
            // 
            this.upgradeNowButton.AutoSize = true;
            this.upgradeNowButton.Location = new System.Drawing.Point (2, 203);
            this.upgradeNowButton.Margin = new System.Windows.Forms.Padding (2, 26, 2, 2);
            this.upgradeNowButton.Name = "upgradeNowButton";
            this.upgradeNowButton.Size = new System.Drawing.Size (99, 23);
            this.upgradeNowButton.TabIndex = 5;
            this.upgradeNowButton.Text = "Upgrade Now";
            this.upgradeNowButton.UseVisualStyleBackColor = true;
            this.upgradeNowButton.Click += new System.EventHandler (this.upgradeNowButton_Click);
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point (3, 85);
            this.label30.Margin = new System.Windows.Forms.Padding (3, 15, 3, 0);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size (131, 13);
            this.label30.TabIndex = 1;
            this.label30.Text = "Current Production Status:";
            // 
            // betaStatusLabel
            // 
            this.betaStatusLabel.AutoSize = true;
            this.betaStatusLabel.Location = new System.Drawing.Point (50, 164);
            this.betaStatusLabel.Margin = new System.Windows.Forms.Padding (50, 10, 3, 0);
            this.betaStatusLabel.Name = "betaStatusLabel";
            this.betaStatusLabel.Size = new System.Drawing.Size (94, 13);
            this.betaStatusLabel.TabIndex = 4;
            this.betaStatusLabel.Text = "Upgrade Available";
            // 
            // productionStatusLabel
            // 
            this.productionStatusLabel.AutoSize = true;
            this.productionStatusLabel.Location = new System.Drawing.Point (50, 108);
            this.productionStatusLabel.Margin = new System.Windows.Forms.Padding (50, 10, 3, 0);
            this.productionStatusLabel.Name = "productionStatusLabel";
            this.productionStatusLabel.Size = new System.Drawing.Size (63, 13);
            this.productionStatusLabel.TabIndex = 3;
            this.productionStatusLabel.Text = "Up To Date";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point (3, 141);
            this.label31.Margin = new System.Windows.Forms.Padding (3, 20, 3, 0);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size (102, 13);
            this.label31.TabIndex = 2;
            this.label31.Text = "Current Beta Status:";
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.Controls.Add (this.doubleBufferTableLayoutPanel2);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point (2, 3);
            this.groupBox1.Margin = new System.Windows.Forms.Padding (2, 3, 2, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size (433, 65);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Show me";
            // 
            // doubleBufferTableLayoutPanel2
            // 
            this.doubleBufferTableLayoutPanel2.AutoSize = true;
            this.doubleBufferTableLayoutPanel2.ColumnCount = 1;
            this.doubleBufferTableLayoutPanel2.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel2.Controls.Add (this.upgradeProductionRadioButton, 0, 0);
            this.doubleBufferTableLayoutPanel2.Controls.Add (this.upgradeAllRadioButton, 0, 1);
            this.doubleBufferTableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel2.Location = new System.Drawing.Point (3, 16);
            this.doubleBufferTableLayoutPanel2.Margin = new System.Windows.Forms.Padding (2);
            this.doubleBufferTableLayoutPanel2.Name = "doubleBufferTableLayoutPanel2";
            this.doubleBufferTableLayoutPanel2.RowCount = 2;
            this.doubleBufferTableLayoutPanel2.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel2.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel2.Size = new System.Drawing.Size (427, 46);
            this.doubleBufferTableLayoutPanel2.TabIndex = 7;
            // 
            // upgradeProductionRadioButton
            // 
            this.upgradeProductionRadioButton.AutoSize = true;
            this.upgradeProductionRadioButton.Location = new System.Drawing.Point (3, 3);
            this.upgradeProductionRadioButton.Name = "upgradeProductionRadioButton";
            this.upgradeProductionRadioButton.Size = new System.Drawing.Size (147, 17);
            this.upgradeProductionRadioButton.TabIndex = 0;
            this.upgradeProductionRadioButton.TabStop = true;
            this.upgradeProductionRadioButton.Text = "Production Releases Only";
            this.upgradeProductionRadioButton.UseVisualStyleBackColor = true;
            // 
            // upgradeAllRadioButton
            // 
            this.upgradeAllRadioButton.AutoSize = true;
            this.upgradeAllRadioButton.Location = new System.Drawing.Point (3, 26);
            this.upgradeAllRadioButton.Name = "upgradeAllRadioButton";
            this.upgradeAllRadioButton.Size = new System.Drawing.Size (83, 17);
            this.upgradeAllRadioButton.TabIndex = 1;
            this.upgradeAllRadioButton.TabStop = true;
            this.upgradeAllRadioButton.Text = "All Releases";
            this.upgradeAllRadioButton.UseVisualStyleBackColor = true;
            // 
            // AITradeSizeTabSheet
            // 
            this.AITradeSizeTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.AITradeSizeTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.AITradeSizeTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel12);
            this.AITradeSizeTabSheet.Controls.Add (this.label72);
            this.AITradeSizeTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel9);
            this.AITradeSizeTabSheet.Controls.Add (this.labelAiTradeSizeHeading);
            this.AITradeSizeTabSheet.ImageKey = "(none)";
            this.AITradeSizeTabSheet.Location = new System.Drawing.Point (4, 27);
            this.AITradeSizeTabSheet.Name = "AITradeSizeTabSheet";
            this.AITradeSizeTabSheet.Padding = new System.Windows.Forms.Padding (3);
            this.AITradeSizeTabSheet.Size = new System.Drawing.Size (445, 531);
            this.AITradeSizeTabSheet.TabIndex = 7;
            this.AITradeSizeTabSheet.Text = "AI Trade Size";
            this.AITradeSizeTabSheet.Click += new System.EventHandler (this.AITradeSizeTabSheet_Click);
            // 
            // doubleBufferTableLayoutPanel12
            // 
            this.doubleBufferTableLayoutPanel12.ColumnCount = 2;
            this.doubleBufferTableLayoutPanel12.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel12.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.buttonApplyMMPositionSizing, 0, 2);
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.label73, 0, 0);
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.radioButtonMMPositionSizeModeDollars, 1, 0);
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.radioButtonMMPositionSizeModeShares, 1, 1);
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.buttonRestoreMMDefault, 0, 2);
            this.doubleBufferTableLayoutPanel12.Controls.Add (this.numericMMPositionSize, 0, 1);
            this.doubleBufferTableLayoutPanel12.Location = new System.Drawing.Point (30, 255);
            this.doubleBufferTableLayoutPanel12.Name = "doubleBufferTableLayoutPanel12";
            this.doubleBufferTableLayoutPanel12.RowCount = 3;
            this.doubleBufferTableLayoutPanel12.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel12.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel12.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 40F));
            this.doubleBufferTableLayoutPanel12.Size = new System.Drawing.Size (387, 92);
            this.doubleBufferTableLayoutPanel12.TabIndex = 23;
            // 
            // buttonApplyMMPositionSizing
            // 
            this.buttonApplyMMPositionSizing.Location = new System.Drawing.Point (3, 55);
            this.buttonApplyMMPositionSizing.Name = "buttonApplyMMPositionSizing";
            this.buttonApplyMMPositionSizing.Size = new System.Drawing.Size (97, 34);
            this.buttonApplyMMPositionSizing.TabIndex = 13;
            this.buttonApplyMMPositionSizing.Text = "Apply";
            this.buttonApplyMMPositionSizing.UseVisualStyleBackColor = true;
            this.buttonApplyMMPositionSizing.Click += new System.EventHandler (this.buttonApplyMMPositionSizing_Click);
            // 
            // label73
            // 
            this.label73.AutoSize = true;
            this.label73.Location = new System.Drawing.Point (2, 2);
            this.label73.Margin = new System.Windows.Forms.Padding (2);
            this.label73.Name = "label73";
            this.label73.Size = new System.Drawing.Size (75, 13);
            this.label73.TabIndex = 8;
            this.label73.Text = "Position Sizing";
            // 
            // radioButtonMMPositionSizeModeDollars
            // 
            this.radioButtonMMPositionSizeModeDollars.AutoSize = true;
            this.radioButtonMMPositionSizeModeDollars.Checked = true;
            this.radioButtonMMPositionSizeModeDollars.Location = new System.Drawing.Point (195, 2);
            this.radioButtonMMPositionSizeModeDollars.Margin = new System.Windows.Forms.Padding (2);
            this.radioButtonMMPositionSizeModeDollars.Name = "radioButtonMMPositionSizeModeDollars";
            this.radioButtonMMPositionSizeModeDollars.Size = new System.Drawing.Size (57, 17);
            this.radioButtonMMPositionSizeModeDollars.TabIndex = 10;
            this.radioButtonMMPositionSizeModeDollars.TabStop = true;
            this.radioButtonMMPositionSizeModeDollars.Text = "Dollars";
            this.radioButtonMMPositionSizeModeDollars.UseVisualStyleBackColor = true;
            // 
            // radioButtonMMPositionSizeModeShares
            // 
            this.radioButtonMMPositionSizeModeShares.AutoSize = true;
            this.radioButtonMMPositionSizeModeShares.Location = new System.Drawing.Point (195, 28);
            this.radioButtonMMPositionSizeModeShares.Margin = new System.Windows.Forms.Padding (2);
            this.radioButtonMMPositionSizeModeShares.Name = "radioButtonMMPositionSizeModeShares";
            this.radioButtonMMPositionSizeModeShares.Size = new System.Drawing.Size (58, 17);
            this.radioButtonMMPositionSizeModeShares.TabIndex = 11;
            this.radioButtonMMPositionSizeModeShares.Text = "Shares";
            this.radioButtonMMPositionSizeModeShares.UseVisualStyleBackColor = true;
            // 
            // buttonRestoreMMDefault
            // 
            this.buttonRestoreMMDefault.Location = new System.Drawing.Point (196, 55);
            this.buttonRestoreMMDefault.Name = "buttonRestoreMMDefault";
            this.buttonRestoreMMDefault.Size = new System.Drawing.Size (134, 34);
            this.buttonRestoreMMDefault.TabIndex = 12;
            this.buttonRestoreMMDefault.Text = "Restore Default";
            this.buttonRestoreMMDefault.UseVisualStyleBackColor = true;
            this.buttonRestoreMMDefault.Click += new System.EventHandler (this.buttonRestoreMMDefault_Click);
            // 
            // numericMMPositionSize
            // 
            this.numericMMPositionSize.Location = new System.Drawing.Point (3, 29);
            this.numericMMPositionSize.Maximum = new decimal (new int[] {
            10000000,
            0,
            0,
            0});
            this.numericMMPositionSize.Minimum = new decimal (new int[] {
            1,
            0,
            0,
            0});
            this.numericMMPositionSize.Name = "numericMMPositionSize";
            this.numericMMPositionSize.Size = new System.Drawing.Size (120, 20);
            this.numericMMPositionSize.TabIndex = 14;
            this.numericMMPositionSize.Value = new decimal (new int[] {
            1,
            0,
            0,
            0});
            // 
            // label72
            // 
            this.label72.AutoSize = true;
            this.label72.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label72.Location = new System.Drawing.Point (27, 224);
            this.label72.Name = "label72";
            this.label72.Size = new System.Drawing.Size (144, 13);
            this.label72.TabIndex = 22;
            this.label72.Text = "Money Machine settings";
            // 
            // doubleBufferTableLayoutPanel9
            // 
            this.doubleBufferTableLayoutPanel9.AutoSize = true;
            this.doubleBufferTableLayoutPanel9.ColumnCount = 4;
            this.doubleBufferTableLayoutPanel9.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel9.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel9.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel9.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.dbLayoutPanel1, 3, 2);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.radioButtonSharesPerTrade, 0, 1);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.buttonRestoreAiDefaults, 1, 3);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.buttonApplyAITradeSize, 2, 3);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.radioButtonRiskBased, 0, 2);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.textBoxRiskBased, 1, 2);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.textBoxSharesPerTrade, 1, 1);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.textBoxDollarsPerTrade, 1, 0);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.labelRiskBased, 2, 2);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.labelDollarsPerTrade, 2, 0);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.labelSharesPerTrade, 2, 1);
            this.doubleBufferTableLayoutPanel9.Controls.Add (this.radioButtonDollarsPerTrade, 0, 0);
            this.doubleBufferTableLayoutPanel9.Location = new System.Drawing.Point (30, 55);
            this.doubleBufferTableLayoutPanel9.MinimumSize = new System.Drawing.Size (388, 151);
            this.doubleBufferTableLayoutPanel9.Name = "doubleBufferTableLayoutPanel9";
            this.doubleBufferTableLayoutPanel9.RowCount = 4;
            this.doubleBufferTableLayoutPanel9.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 33F));
            this.doubleBufferTableLayoutPanel9.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 33F));
            this.doubleBufferTableLayoutPanel9.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 34F));
            this.doubleBufferTableLayoutPanel9.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 40F));
            this.doubleBufferTableLayoutPanel9.Size = new System.Drawing.Size (388, 151);
            this.doubleBufferTableLayoutPanel9.TabIndex = 17;
            // 
            // dbLayoutPanel1
            // 
            this.dbLayoutPanel1.ColumnCount = 3;
            this.dbLayoutPanel1.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 33F));
            this.dbLayoutPanel1.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 33F));
            this.dbLayoutPanel1.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 34F));
            this.dbLayoutPanel1.Controls.Add (this.labelRiskHelp, 1, 0);
            this.dbLayoutPanel1.Controls.Add (this.label33, 2, 0);
            this.dbLayoutPanel1.Controls.Add (this.label32, 0, 0);
            this.dbLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.dbLayoutPanel1.Location = new System.Drawing.Point (290, 72);
            this.dbLayoutPanel1.Margin = new System.Windows.Forms.Padding (2, 0, 2, 2);
            this.dbLayoutPanel1.Name = "dbLayoutPanel1";
            this.dbLayoutPanel1.RowCount = 1;
            this.dbLayoutPanel1.RowStyles.Add (new System.Windows.Forms.RowStyle ());
            this.dbLayoutPanel1.Size = new System.Drawing.Size (47, 35);
            this.dbLayoutPanel1.TabIndex = 19;
            // 
            // labelRiskHelp
            // 
            this.labelRiskHelp.AutoSize = true;
            this.labelRiskHelp.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRiskHelp.ForeColor = System.Drawing.Color.RoyalBlue;
            this.labelRiskHelp.Location = new System.Drawing.Point (15, 0);
            this.labelRiskHelp.Margin = new System.Windows.Forms.Padding (0);
            this.labelRiskHelp.Name = "labelRiskHelp";
            this.labelRiskHelp.Size = new System.Drawing.Size (14, 13);
            this.labelRiskHelp.TabIndex = 12;
            this.labelRiskHelp.Text = "?";
            this.labelRiskHelp.Click += new System.EventHandler (this.labelRiskHelp_Click);
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Location = new System.Drawing.Point (32, 0);
            this.label33.Margin = new System.Windows.Forms.Padding (2, 0, 2, 0);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size (10, 13);
            this.label33.TabIndex = 16;
            this.label33.Text = ")";
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point (2, 0);
            this.label32.Margin = new System.Windows.Forms.Padding (2, 0, 0, 0);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size (10, 13);
            this.label32.TabIndex = 15;
            this.label32.Text = "(";
            // 
            // radioButtonSharesPerTrade
            // 
            this.radioButtonSharesPerTrade.AutoSize = true;
            this.radioButtonSharesPerTrade.Location = new System.Drawing.Point (2, 38);
            this.radioButtonSharesPerTrade.Margin = new System.Windows.Forms.Padding (2);
            this.radioButtonSharesPerTrade.Name = "radioButtonSharesPerTrade";
            this.radioButtonSharesPerTrade.Size = new System.Drawing.Size (14, 13);
            this.radioButtonSharesPerTrade.TabIndex = 2;
            this.radioButtonSharesPerTrade.UseVisualStyleBackColor = true;
            this.radioButtonSharesPerTrade.CheckedChanged += new System.EventHandler (this.radioButtonSharesPerTrade_CheckedChanged);
            // 
            // buttonRestoreAiDefaults
            // 
            this.buttonRestoreAiDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRestoreAiDefaults.Location = new System.Drawing.Point (21, 112);
            this.buttonRestoreAiDefaults.Name = "buttonRestoreAiDefaults";
            this.buttonRestoreAiDefaults.Size = new System.Drawing.Size (134, 36);
            this.buttonRestoreAiDefaults.TabIndex = 10;
            this.buttonRestoreAiDefaults.Text = "Restore Default";
            this.buttonRestoreAiDefaults.UseVisualStyleBackColor = true;
            this.buttonRestoreAiDefaults.Click += new System.EventHandler (this.buttonRestoreAiDefaults_Click);
            // 
            // buttonApplyAITradeSize
            // 
            this.buttonApplyAITradeSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyAITradeSize.Location = new System.Drawing.Point (188, 112);
            this.buttonApplyAITradeSize.Name = "buttonApplyAITradeSize";
            this.buttonApplyAITradeSize.Size = new System.Drawing.Size (97, 36);
            this.buttonApplyAITradeSize.TabIndex = 11;
            this.buttonApplyAITradeSize.Text = "Apply";
            this.buttonApplyAITradeSize.UseVisualStyleBackColor = true;
            this.buttonApplyAITradeSize.Click += new System.EventHandler (this.buttonApplyAITradeSize_Click);
            // 
            // radioButtonRiskBased
            // 
            this.radioButtonRiskBased.AutoSize = true;
            this.radioButtonRiskBased.Location = new System.Drawing.Point (2, 74);
            this.radioButtonRiskBased.Margin = new System.Windows.Forms.Padding (2);
            this.radioButtonRiskBased.Name = "radioButtonRiskBased";
            this.radioButtonRiskBased.Size = new System.Drawing.Size (14, 13);
            this.radioButtonRiskBased.TabIndex = 3;
            this.radioButtonRiskBased.TabStop = true;
            this.radioButtonRiskBased.UseVisualStyleBackColor = true;
            this.radioButtonRiskBased.CheckedChanged += new System.EventHandler (this.radioButtonRiskBased_CheckedChanged);
            // 
            // textBoxRiskBased
            // 
            this.textBoxRiskBased.Location = new System.Drawing.Point (21, 72);
            this.textBoxRiskBased.Margin = new System.Windows.Forms.Padding (3, 0, 3, 3);
            this.textBoxRiskBased.Name = "textBoxRiskBased";
            this.textBoxRiskBased.Size = new System.Drawing.Size (129, 20);
            this.textBoxRiskBased.TabIndex = 5;
            // 
            // textBoxSharesPerTrade
            // 
            this.textBoxSharesPerTrade.Location = new System.Drawing.Point (21, 36);
            this.textBoxSharesPerTrade.Margin = new System.Windows.Forms.Padding (3, 0, 3, 3);
            this.textBoxSharesPerTrade.Name = "textBoxSharesPerTrade";
            this.textBoxSharesPerTrade.Size = new System.Drawing.Size (129, 20);
            this.textBoxSharesPerTrade.TabIndex = 6;
            // 
            // textBoxDollarsPerTrade
            // 
            this.textBoxDollarsPerTrade.Location = new System.Drawing.Point (21, 0);
            this.textBoxDollarsPerTrade.Margin = new System.Windows.Forms.Padding (3, 0, 3, 3);
            this.textBoxDollarsPerTrade.Name = "textBoxDollarsPerTrade";
            this.textBoxDollarsPerTrade.Size = new System.Drawing.Size (129, 20);
            this.textBoxDollarsPerTrade.TabIndex = 4;
            // 
            // labelRiskBased
            // 
            this.labelRiskBased.AutoSize = true;
            this.labelRiskBased.Location = new System.Drawing.Point (160, 74);
            this.labelRiskBased.Margin = new System.Windows.Forms.Padding (2);
            this.labelRiskBased.Name = "labelRiskBased";
            this.labelRiskBased.Size = new System.Drawing.Size (126, 13);
            this.labelRiskBased.TabIndex = 9;
            this.labelRiskBased.Text = "Risk Based on Stop Loss";
            // 
            // labelDollarsPerTrade
            // 
            this.labelDollarsPerTrade.AutoSize = true;
            this.labelDollarsPerTrade.Location = new System.Drawing.Point (160, 2);
            this.labelDollarsPerTrade.Margin = new System.Windows.Forms.Padding (2);
            this.labelDollarsPerTrade.Name = "labelDollarsPerTrade";
            this.labelDollarsPerTrade.Size = new System.Drawing.Size (88, 13);
            this.labelDollarsPerTrade.TabIndex = 7;
            this.labelDollarsPerTrade.Text = "Dollars per Trade";
            // 
            // labelSharesPerTrade
            // 
            this.labelSharesPerTrade.AutoSize = true;
            this.labelSharesPerTrade.Location = new System.Drawing.Point (160, 38);
            this.labelSharesPerTrade.Margin = new System.Windows.Forms.Padding (2);
            this.labelSharesPerTrade.Name = "labelSharesPerTrade";
            this.labelSharesPerTrade.Size = new System.Drawing.Size (89, 13);
            this.labelSharesPerTrade.TabIndex = 8;
            this.labelSharesPerTrade.Text = "Shares per Trade";
            // 
            // radioButtonDollarsPerTrade
            // 
            this.radioButtonDollarsPerTrade.AutoSize = true;
            this.radioButtonDollarsPerTrade.Checked = true;
            this.radioButtonDollarsPerTrade.Location = new System.Drawing.Point (2, 2);
            this.radioButtonDollarsPerTrade.Margin = new System.Windows.Forms.Padding (2);
            this.radioButtonDollarsPerTrade.Name = "radioButtonDollarsPerTrade";
            this.radioButtonDollarsPerTrade.Size = new System.Drawing.Size (14, 13);
            this.radioButtonDollarsPerTrade.TabIndex = 1;
            this.radioButtonDollarsPerTrade.TabStop = true;
            this.radioButtonDollarsPerTrade.UseVisualStyleBackColor = true;
            this.radioButtonDollarsPerTrade.CheckedChanged += new System.EventHandler (this.radioButtonDollarsPerTrade_CheckedChanged);
            // 
            // labelAiTradeSizeHeading
            // 
            this.labelAiTradeSizeHeading.AutoSize = true;
            this.labelAiTradeSizeHeading.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAiTradeSizeHeading.Location = new System.Drawing.Point (27, 22);
            this.labelAiTradeSizeHeading.Name = "labelAiTradeSizeHeading";
            this.labelAiTradeSizeHeading.Size = new System.Drawing.Size (84, 13);
            this.labelAiTradeSizeHeading.TabIndex = 0;
            this.labelAiTradeSizeHeading.Text = "AI Trade Size";
            // 
            // BrokeragePlusConnectTabSheet
            // 
            this.BrokeragePlusConnectTabSheet.BackColor = System.Drawing.SystemColors.Control;
            this.BrokeragePlusConnectTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.BrokeragePlusConnectTabSheet.Controls.Add (this.doubleBufferTableLayoutPanel10);
            this.BrokeragePlusConnectTabSheet.ImageKey = "(none)";
            this.BrokeragePlusConnectTabSheet.Location = new System.Drawing.Point (4, 27);
            this.BrokeragePlusConnectTabSheet.Name = "BrokeragePlusConnectTabSheet";
            this.BrokeragePlusConnectTabSheet.Padding = new System.Windows.Forms.Padding (3);
            this.BrokeragePlusConnectTabSheet.Size = new System.Drawing.Size (445, 531);
            this.BrokeragePlusConnectTabSheet.TabIndex = 8;
            this.BrokeragePlusConnectTabSheet.Text = "Connect";
            // 
            // doubleBufferTableLayoutPanel10
            // 
            this.doubleBufferTableLayoutPanel10.ColumnCount = 1;
            this.doubleBufferTableLayoutPanel10.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel10.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
            this.doubleBufferTableLayoutPanel10.Controls.Add (this.chkAutoReconnectBrokers, 0, 1);
            this.doubleBufferTableLayoutPanel10.Controls.Add (this.label38, 0, 0);
            this.doubleBufferTableLayoutPanel10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.doubleBufferTableLayoutPanel10.Location = new System.Drawing.Point (3, 3);
            this.doubleBufferTableLayoutPanel10.Name = "doubleBufferTableLayoutPanel10";
            this.doubleBufferTableLayoutPanel10.RowCount = 2;
            this.doubleBufferTableLayoutPanel10.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 6.720978F));
            this.doubleBufferTableLayoutPanel10.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 93.27902F));
            this.doubleBufferTableLayoutPanel10.Size = new System.Drawing.Size (435, 521);
            this.doubleBufferTableLayoutPanel10.TabIndex = 0;
            // 
            // chkAutoReconnectBrokers
            // 
            this.chkAutoReconnectBrokers.AutoSize = true;
            this.chkAutoReconnectBrokers.Location = new System.Drawing.Point (30, 38);
            this.chkAutoReconnectBrokers.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkAutoReconnectBrokers.Name = "chkAutoReconnectBrokers";
            this.chkAutoReconnectBrokers.Size = new System.Drawing.Size (192, 17);
            this.chkAutoReconnectBrokers.TabIndex = 9;
            this.chkAutoReconnectBrokers.Text = "Automatically reconnect to brokers.";
            this.chkAutoReconnectBrokers.UseVisualStyleBackColor = true;
            // 
            // label38
            // 
            this.label38.AutoSize = true;
            this.label38.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label38.Location = new System.Drawing.Point (5, 10);
            this.label38.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size (117, 13);
            this.label38.TabIndex = 2;
            this.label38.Text = "Broker connections";
            // 
            // BrokeragePlusOrdersTabSheet
            // 
            this.BrokeragePlusOrdersTabSheet.AutoScroll = true;
            this.BrokeragePlusOrdersTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.picToolTip2);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.picToolTip3);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.picToolTip1);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultLimitPriceOffset);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.lblLimitPrice);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label67);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label66);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label65);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label64);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultProfitTargetType);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultStopLossType);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultProfitTargetValue);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultStopLossValue);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.chkOEPProfitTarget);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.chkOEPStopLoss);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultTimeStopDays);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultTimeStopMinutes);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.chkOEPTIFFillAfterHours);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultTIFCustomValue);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultTimeStopSetting);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultTIFCustomIncrement);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultTIFSetting);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultOrderPrice);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultOrderType);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultOrderSide);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPOrderMaximumShares);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPOrderMaximumDollars);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPOrderIncrementShares);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPOrderIncrementDollars);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.chkOEPOrderMatchPositions);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.cboOEPDefaultOrderQuantityUnits);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.txtOEPDefaultOrderQuantity);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label61);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label62);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.lblOEPDefaultProfitTargetType);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.lblOEPDefaultStopLossType);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label58);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label57);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label56);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label55);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label54);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.lblDefaultPrice);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label52);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label51);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label50);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label49);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label48);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label47);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label46);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label45);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label44);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label43);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label42);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.chkOEPShowOrderConfirmationPopup);
            this.BrokeragePlusOrdersTabSheet.Controls.Add (this.label41);
            this.BrokeragePlusOrdersTabSheet.Location = new System.Drawing.Point (4, 27);
            this.BrokeragePlusOrdersTabSheet.Name = "BrokeragePlusOrdersTabSheet";
            this.BrokeragePlusOrdersTabSheet.Size = new System.Drawing.Size (445, 531);
            this.BrokeragePlusOrdersTabSheet.TabIndex = 9;
            this.BrokeragePlusOrdersTabSheet.Text = "Orders";
            this.BrokeragePlusOrdersTabSheet.Click += new System.EventHandler (this.BrokeragePlusOrdersTabSheet_Click);
            // 
            // picToolTip2
            // 
            this.picToolTip2.Image = global::EldeLio.Properties.Resources.Info_Icon;
            this.picToolTip2.Location = new System.Drawing.Point (92, 140);
            this.picToolTip2.Name = "picToolTip2";
            this.picToolTip2.Size = new System.Drawing.Size (15, 15);
            this.picToolTip2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picToolTip2.TabIndex = 65;
            this.picToolTip2.TabStop = false;
            this.toolTip2.SetToolTip (this.picToolTip2, "The amount that is added or \r\nsubtracted from the quantity field \r\nwhen using the" +
        " increment and \r\ndecrement buttons.");
            this.picToolTip2.Click += new System.EventHandler (this.picToolTip2_Click);
            // 
            // picToolTip3
            // 
            this.picToolTip3.Image = global::EldeLio.Properties.Resources.Info_Icon;
            this.picToolTip3.Location = new System.Drawing.Point (116, 468);
            this.picToolTip3.Name = "picToolTip3";
            this.picToolTip3.Size = new System.Drawing.Size (15, 15);
            this.picToolTip3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picToolTip3.TabIndex = 64;
            this.picToolTip3.TabStop = false;
            this.toolTip2.SetToolTip (this.picToolTip3, "These are amounts that limit new \r\nopening order size as a fail safe for \r\nuser err" +
        "ors. By leaving both fields \r\nblank, you assume no order \r\nmaximum.");
            this.picToolTip3.Click += new System.EventHandler (this.picToolTip3_Click);
            // 
            // picToolTip1
            // 
            this.picToolTip1.Image = global::EldeLio.Properties.Resources.Info_Icon;
            this.picToolTip1.Location = new System.Drawing.Point (206, 115);
            this.picToolTip1.Name = "picToolTip1";
            this.picToolTip1.Size = new System.Drawing.Size (15, 15);
            this.picToolTip1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picToolTip1.TabIndex = 63;
            this.picToolTip1.TabStop = false;
            this.toolTip2.SetToolTip (this.picToolTip1, "If checked, the quantity field will be \r\nfilled out with current position sizes \r\n" +
        "instead of the amount above.");
            this.picToolTip1.Click += new System.EventHandler (this.picToolTip1_Click);
            // 
            // txtOEPDefaultLimitPriceOffset
            // 
            this.txtOEPDefaultLimitPriceOffset.Location = new System.Drawing.Point (339, 218);
            this.txtOEPDefaultLimitPriceOffset.Name = "txtOEPDefaultLimitPriceOffset";
            this.txtOEPDefaultLimitPriceOffset.Size = new System.Drawing.Size (90, 20);
            this.txtOEPDefaultLimitPriceOffset.TabIndex = 10;
            this.txtOEPDefaultLimitPriceOffset.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            // 
            // lblLimitPrice
            // 
            this.lblLimitPrice.AutoSize = true;
            this.lblLimitPrice.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLimitPrice.Location = new System.Drawing.Point (238, 221);
            this.lblLimitPrice.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.lblLimitPrice.Name = "lblLimitPrice";
            this.lblLimitPrice.Size = new System.Drawing.Size (86, 13);
            this.lblLimitPrice.TabIndex = 60;
            this.lblLimitPrice.Text = "Limit Price Offset";
            // 
            // label67
            // 
            this.label67.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label67.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label67.Location = new System.Drawing.Point (11, 459);
            this.label67.Name = "label67";
            this.label67.Size = new System.Drawing.Size (418, 2);
            this.label67.TabIndex = 59;
            // 
            // label66
            // 
            this.label66.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label66.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label66.Location = new System.Drawing.Point (11, 362);
            this.label66.Name = "label66";
            this.label66.Size = new System.Drawing.Size (418, 2);
            this.label66.TabIndex = 58;
            // 
            // label65
            // 
            this.label65.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label65.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label65.Location = new System.Drawing.Point (11, 254);
            this.label65.Name = "label65";
            this.label65.Size = new System.Drawing.Size (418, 2);
            this.label65.TabIndex = 57;
            // 
            // label64
            // 
            this.label64.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label64.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label64.Location = new System.Drawing.Point (11, 65);
            this.label64.Name = "label64";
            this.label64.Size = new System.Drawing.Size (418, 2);
            this.label64.TabIndex = 56;
            // 
            // cboOEPDefaultProfitTargetType
            // 
            this.cboOEPDefaultProfitTargetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultProfitTargetType.FormattingEnabled = true;
            this.cboOEPDefaultProfitTargetType.Items.AddRange (new object[] {
            "$",
            "%"});
            this.cboOEPDefaultProfitTargetType.Location = new System.Drawing.Point (173, 424);
            this.cboOEPDefaultProfitTargetType.Name = "cboOEPDefaultProfitTargetType";
            this.cboOEPDefaultProfitTargetType.Size = new System.Drawing.Size (34, 21);
            this.cboOEPDefaultProfitTargetType.TabIndex = 23;
            // 
            // cboOEPDefaultStopLossType
            // 
            this.cboOEPDefaultStopLossType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultStopLossType.FormattingEnabled = true;
            this.cboOEPDefaultStopLossType.Items.AddRange (new object[] {
            "$",
            "%"});
            this.cboOEPDefaultStopLossType.Location = new System.Drawing.Point (173, 398);
            this.cboOEPDefaultStopLossType.Name = "cboOEPDefaultStopLossType";
            this.cboOEPDefaultStopLossType.Size = new System.Drawing.Size (34, 21);
            this.cboOEPDefaultStopLossType.TabIndex = 20;
            // 
            // txtOEPDefaultProfitTargetValue
            // 
            this.txtOEPDefaultProfitTargetValue.Location = new System.Drawing.Point (123, 424);
            this.txtOEPDefaultProfitTargetValue.Name = "txtOEPDefaultProfitTargetValue";
            this.txtOEPDefaultProfitTargetValue.Size = new System.Drawing.Size (44, 20);
            this.txtOEPDefaultProfitTargetValue.TabIndex = 22;
            this.txtOEPDefaultProfitTargetValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            // 
            // txtOEPDefaultStopLossValue
            // 
            this.txtOEPDefaultStopLossValue.Location = new System.Drawing.Point (123, 398);
            this.txtOEPDefaultStopLossValue.Name = "txtOEPDefaultStopLossValue";
            this.txtOEPDefaultStopLossValue.Size = new System.Drawing.Size (44, 20);
            this.txtOEPDefaultStopLossValue.TabIndex = 19;
            this.txtOEPDefaultStopLossValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            // 
            // chkOEPProfitTarget
            // 
            this.chkOEPProfitTarget.AutoSize = true;
            this.chkOEPProfitTarget.Location = new System.Drawing.Point (41, 426);
            this.chkOEPProfitTarget.Name = "chkOEPProfitTarget";
            this.chkOEPProfitTarget.Size = new System.Drawing.Size (84, 17);
            this.chkOEPProfitTarget.TabIndex = 21;
            this.chkOEPProfitTarget.Text = "Profit Target";
            this.chkOEPProfitTarget.UseVisualStyleBackColor = true;
            // 
            // chkOEPStopLoss
            // 
            this.chkOEPStopLoss.AutoSize = true;
            this.chkOEPStopLoss.Location = new System.Drawing.Point (41, 400);
            this.chkOEPStopLoss.Name = "chkOEPStopLoss";
            this.chkOEPStopLoss.Size = new System.Drawing.Size (73, 17);
            this.chkOEPStopLoss.TabIndex = 18;
            this.chkOEPStopLoss.Text = "Stop Loss";
            this.chkOEPStopLoss.UseVisualStyleBackColor = true;
            // 
            // txtOEPDefaultTimeStopDays
            // 
            this.txtOEPDefaultTimeStopDays.Location = new System.Drawing.Point (360, 328);
            this.txtOEPDefaultTimeStopDays.Name = "txtOEPDefaultTimeStopDays";
            this.txtOEPDefaultTimeStopDays.Size = new System.Drawing.Size (37, 20);
            this.txtOEPDefaultTimeStopDays.TabIndex = 17;
            this.txtOEPDefaultTimeStopDays.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountNoDecimal_KeyPress);
            // 
            // txtOEPDefaultTimeStopMinutes
            // 
            this.txtOEPDefaultTimeStopMinutes.Location = new System.Drawing.Point (116, 328);
            this.txtOEPDefaultTimeStopMinutes.Name = "txtOEPDefaultTimeStopMinutes";
            this.txtOEPDefaultTimeStopMinutes.Size = new System.Drawing.Size (44, 20);
            this.txtOEPDefaultTimeStopMinutes.TabIndex = 15;
            this.txtOEPDefaultTimeStopMinutes.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountNoDecimal_KeyPress);
            // 
            // chkOEPTIFFillAfterHours
            // 
            this.chkOEPTIFFillAfterHours.AutoSize = true;
            this.chkOEPTIFFillAfterHours.Font = new System.Drawing.Font ("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkOEPTIFFillAfterHours.Location = new System.Drawing.Point (116, 308);
            this.chkOEPTIFFillAfterHours.Name = "chkOEPTIFFillAfterHours";
            this.chkOEPTIFFillAfterHours.Size = new System.Drawing.Size (111, 16);
            this.chkOEPTIFFillAfterHours.TabIndex = 14;
            this.chkOEPTIFFillAfterHours.Text = "Fill During Ext. Hours";
            this.chkOEPTIFFillAfterHours.UseVisualStyleBackColor = true;
            // 
            // txtOEPDefaultTIFCustomValue
            // 
            this.txtOEPDefaultTIFCustomValue.Location = new System.Drawing.Point (241, 287);
            this.txtOEPDefaultTIFCustomValue.Name = "txtOEPDefaultTIFCustomValue";
            this.txtOEPDefaultTIFCustomValue.Size = new System.Drawing.Size (89, 20);
            this.txtOEPDefaultTIFCustomValue.TabIndex = 12;
            this.txtOEPDefaultTIFCustomValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountNoDecimal_KeyPress);
            // 
            // cboOEPDefaultTimeStopSetting
            // 
            this.cboOEPDefaultTimeStopSetting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultTimeStopSetting.FormattingEnabled = true;
            this.cboOEPDefaultTimeStopSetting.Items.AddRange (new object[] {
            "After Open",
            "Before Close"});
            this.cboOEPDefaultTimeStopSetting.Location = new System.Drawing.Point (241, 328);
            this.cboOEPDefaultTimeStopSetting.Name = "cboOEPDefaultTimeStopSetting";
            this.cboOEPDefaultTimeStopSetting.Size = new System.Drawing.Size (89, 21);
            this.cboOEPDefaultTimeStopSetting.TabIndex = 16;
            this.cboOEPDefaultTimeStopSetting.SelectedIndexChanged += new System.EventHandler (this.cboOEPDefaultTimeStopSetting_SelectedIndexChanged);
            // 
            // cboOEPDefaultTIFCustomIncrement
            // 
            this.cboOEPDefaultTIFCustomIncrement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultTIFCustomIncrement.FormattingEnabled = true;
            this.cboOEPDefaultTIFCustomIncrement.Items.AddRange (new object[] {
            "Seconds",
            "Minutes",
            "Hours",
            "Days"});
            this.cboOEPDefaultTIFCustomIncrement.Location = new System.Drawing.Point (339, 287);
            this.cboOEPDefaultTIFCustomIncrement.Name = "cboOEPDefaultTIFCustomIncrement";
            this.cboOEPDefaultTIFCustomIncrement.Size = new System.Drawing.Size (89, 21);
            this.cboOEPDefaultTIFCustomIncrement.TabIndex = 13;
            // 
            // cboOEPDefaultTIFSetting
            // 
            this.cboOEPDefaultTIFSetting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultTIFSetting.FormattingEnabled = true;
            this.cboOEPDefaultTIFSetting.Items.AddRange (new object[] {
            "Day",
            "GTC",
            "Custom"});
            this.cboOEPDefaultTIFSetting.Location = new System.Drawing.Point (116, 287);
            this.cboOEPDefaultTIFSetting.Name = "cboOEPDefaultTIFSetting";
            this.cboOEPDefaultTIFSetting.Size = new System.Drawing.Size (100, 21);
            this.cboOEPDefaultTIFSetting.TabIndex = 11;
            this.cboOEPDefaultTIFSetting.SelectedIndexChanged += new System.EventHandler (this.cboOEPDefaultTIFSetting_SelectedIndexChanged);
            // 
            // cboOEPDefaultOrderPrice
            // 
            this.cboOEPDefaultOrderPrice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultOrderPrice.FormattingEnabled = true;
            this.cboOEPDefaultOrderPrice.Items.AddRange (new object[] {
            "Last",
            "Bid",
            "Ask",
            "None"});
            this.cboOEPDefaultOrderPrice.Location = new System.Drawing.Point (340, 191);
            this.cboOEPDefaultOrderPrice.Name = "cboOEPDefaultOrderPrice";
            this.cboOEPDefaultOrderPrice.Size = new System.Drawing.Size (89, 21);
            this.cboOEPDefaultOrderPrice.TabIndex = 9;
            this.cboOEPDefaultOrderPrice.SelectedIndexChanged += new System.EventHandler (this.cboOEPDefaultOrderPrice_SelectedIndexChanged);
            // 
            // cboOEPDefaultOrderType
            // 
            this.cboOEPDefaultOrderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultOrderType.FormattingEnabled = true;
            this.cboOEPDefaultOrderType.Items.AddRange (new object[] {
            "Market",
            "Limit",
            "Stop",
            "Stop Limit"});
            this.cboOEPDefaultOrderType.Location = new System.Drawing.Point (116, 191);
            this.cboOEPDefaultOrderType.Name = "cboOEPDefaultOrderType";
            this.cboOEPDefaultOrderType.Size = new System.Drawing.Size (100, 21);
            this.cboOEPDefaultOrderType.TabIndex = 8;
            this.cboOEPDefaultOrderType.SelectedIndexChanged += new System.EventHandler (this.cboOEPDefaultOrderType_SelectedIndexChanged);
            // 
            // cboOEPDefaultOrderSide
            // 
            this.cboOEPDefaultOrderSide.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultOrderSide.FormattingEnabled = true;
            this.cboOEPDefaultOrderSide.Items.AddRange (new object[] {
            "Neutral",
            "Buy",
            "Sell"});
            this.cboOEPDefaultOrderSide.Location = new System.Drawing.Point (116, 163);
            this.cboOEPDefaultOrderSide.Name = "cboOEPDefaultOrderSide";
            this.cboOEPDefaultOrderSide.Size = new System.Drawing.Size (100, 21);
            this.cboOEPDefaultOrderSide.TabIndex = 7;
            // 
            // txtOEPOrderMaximumShares
            // 
            this.txtOEPOrderMaximumShares.Location = new System.Drawing.Point (166, 486);
            this.txtOEPOrderMaximumShares.Name = "txtOEPOrderMaximumShares";
            this.txtOEPOrderMaximumShares.Size = new System.Drawing.Size (61, 20);
            this.txtOEPOrderMaximumShares.TabIndex = 25;
            this.txtOEPOrderMaximumShares.Enter += new System.EventHandler (this.txtOEPOrderMaximumShares_Enter);
            this.txtOEPOrderMaximumShares.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountNoDecimal_KeyPress);
            this.txtOEPOrderMaximumShares.Leave += new System.EventHandler (this.txtOEPOrderMaximumShares_Leave);
            // 
            // txtOEPOrderMaximumDollars
            // 
            this.txtOEPOrderMaximumDollars.Location = new System.Drawing.Point (41, 486);
            this.txtOEPOrderMaximumDollars.Name = "txtOEPOrderMaximumDollars";
            this.txtOEPOrderMaximumDollars.Size = new System.Drawing.Size (61, 20);
            this.txtOEPOrderMaximumDollars.TabIndex = 24;
            this.txtOEPOrderMaximumDollars.Enter += new System.EventHandler (this.txtOEPOrderMaximumDollars_Enter);
            this.txtOEPOrderMaximumDollars.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            this.txtOEPOrderMaximumDollars.Leave += new System.EventHandler (this.txtOEPOrderMaximumDollars_Leave);
            // 
            // txtOEPOrderIncrementShares
            // 
            this.txtOEPOrderIncrementShares.Location = new System.Drawing.Point (241, 137);
            this.txtOEPOrderIncrementShares.Name = "txtOEPOrderIncrementShares";
            this.txtOEPOrderIncrementShares.Size = new System.Drawing.Size (61, 20);
            this.txtOEPOrderIncrementShares.TabIndex = 6;
            this.txtOEPOrderIncrementShares.TextChanged += new System.EventHandler (this.txtOEPOrderIncrementShares_TextChanged);
            this.txtOEPOrderIncrementShares.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountNoDecimal_KeyPress);
            // 
            // txtOEPOrderIncrementDollars
            // 
            this.txtOEPOrderIncrementDollars.Location = new System.Drawing.Point (116, 137);
            this.txtOEPOrderIncrementDollars.Name = "txtOEPOrderIncrementDollars";
            this.txtOEPOrderIncrementDollars.Size = new System.Drawing.Size (61, 20);
            this.txtOEPOrderIncrementDollars.TabIndex = 5;
            this.txtOEPOrderIncrementDollars.TextChanged += new System.EventHandler (this.txtOEPOrderIncrementDollars_TextChanged);
            this.txtOEPOrderIncrementDollars.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            // 
            // chkOEPOrderMatchPositions
            // 
            this.chkOEPOrderMatchPositions.AutoSize = true;
            this.chkOEPOrderMatchPositions.Font = new System.Drawing.Font ("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkOEPOrderMatchPositions.Location = new System.Drawing.Point (116, 114);
            this.chkOEPOrderMatchPositions.Name = "chkOEPOrderMatchPositions";
            this.chkOEPOrderMatchPositions.Size = new System.Drawing.Size (91, 16);
            this.chkOEPOrderMatchPositions.TabIndex = 4;
            this.chkOEPOrderMatchPositions.Text = "Match Positions";
            this.chkOEPOrderMatchPositions.UseVisualStyleBackColor = true;
            // 
            // cboOEPDefaultOrderQuantityUnits
            // 
            this.cboOEPDefaultOrderQuantityUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOEPDefaultOrderQuantityUnits.FormattingEnabled = true;
            this.cboOEPDefaultOrderQuantityUnits.Items.AddRange (new object[] {
            "Shares",
            "Dollars"});
            this.cboOEPDefaultOrderQuantityUnits.Location = new System.Drawing.Point (339, 93);
            this.cboOEPDefaultOrderQuantityUnits.Name = "cboOEPDefaultOrderQuantityUnits";
            this.cboOEPDefaultOrderQuantityUnits.Size = new System.Drawing.Size (89, 21);
            this.cboOEPDefaultOrderQuantityUnits.TabIndex = 3;
            // 
            // txtOEPDefaultOrderQuantity
            // 
            this.txtOEPDefaultOrderQuantity.Location = new System.Drawing.Point (116, 94);
            this.txtOEPDefaultOrderQuantity.Name = "txtOEPDefaultOrderQuantity";
            this.txtOEPDefaultOrderQuantity.Size = new System.Drawing.Size (100, 20);
            this.txtOEPDefaultOrderQuantity.TabIndex = 2;
            this.txtOEPDefaultOrderQuantity.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.textBox_AmountDecimal_KeyPress);
            // 
            // label61
            // 
            this.label61.AutoSize = true;
            this.label61.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label61.Location = new System.Drawing.Point (235, 489);
            this.label61.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label61.Name = "label61";
            this.label61.Size = new System.Drawing.Size (38, 13);
            this.label61.TabIndex = 31;
            this.label61.Text = "shares";
            // 
            // label62
            // 
            this.label62.AutoSize = true;
            this.label62.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label62.Location = new System.Drawing.Point (110, 489);
            this.label62.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label62.Name = "label62";
            this.label62.Size = new System.Drawing.Size (37, 13);
            this.label62.TabIndex = 30;
            this.label62.Text = "dollars";
            // 
            // lblOEPDefaultProfitTargetType
            // 
            this.lblOEPDefaultProfitTargetType.AutoSize = true;
            this.lblOEPDefaultProfitTargetType.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOEPDefaultProfitTargetType.Location = new System.Drawing.Point (215, 427);
            this.lblOEPDefaultProfitTargetType.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.lblOEPDefaultProfitTargetType.Name = "lblOEPDefaultProfitTargetType";
            this.lblOEPDefaultProfitTargetType.Size = new System.Drawing.Size (33, 13);
            this.lblOEPDefaultProfitTargetType.TabIndex = 29;
            this.lblOEPDefaultProfitTargetType.Text = "offset";
            // 
            // lblOEPDefaultStopLossType
            // 
            this.lblOEPDefaultStopLossType.AutoSize = true;
            this.lblOEPDefaultStopLossType.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOEPDefaultStopLossType.Location = new System.Drawing.Point (215, 401);
            this.lblOEPDefaultStopLossType.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.lblOEPDefaultStopLossType.Name = "lblOEPDefaultStopLossType";
            this.lblOEPDefaultStopLossType.Size = new System.Drawing.Size (33, 13);
            this.lblOEPDefaultStopLossType.TabIndex = 28;
            this.lblOEPDefaultStopLossType.Text = "offset";
            // 
            // label58
            // 
            this.label58.AutoSize = true;
            this.label58.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label58.Location = new System.Drawing.Point (400, 331);
            this.label58.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label58.Name = "label58";
            this.label58.Size = new System.Drawing.Size (29, 13);
            this.label58.TabIndex = 27;
            this.label58.Text = "days";
            // 
            // label57
            // 
            this.label57.AutoSize = true;
            this.label57.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label57.Location = new System.Drawing.Point (343, 331);
            this.label57.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size (15, 13);
            this.label57.TabIndex = 26;
            this.label57.Text = "in";
            // 
            // label56
            // 
            this.label56.AutoSize = true;
            this.label56.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label56.Location = new System.Drawing.Point (162, 331);
            this.label56.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size (43, 13);
            this.label56.TabIndex = 25;
            this.label56.Text = "minutes";
            // 
            // label55
            // 
            this.label55.AutoSize = true;
            this.label55.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label55.Location = new System.Drawing.Point (38, 331);
            this.label55.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size (55, 13);
            this.label55.TabIndex = 24;
            this.label55.Text = "Time Stop";
            // 
            // label54
            // 
            this.label54.AutoSize = true;
            this.label54.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label54.Location = new System.Drawing.Point (38, 290);
            this.label54.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size (72, 13);
            this.label54.TabIndex = 23;
            this.label54.Text = "Time In Force";
            // 
            // lblDefaultPrice
            // 
            this.lblDefaultPrice.AutoSize = true;
            this.lblDefaultPrice.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDefaultPrice.Location = new System.Drawing.Point (238, 194);
            this.lblDefaultPrice.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.lblDefaultPrice.Name = "lblDefaultPrice";
            this.lblDefaultPrice.Size = new System.Drawing.Size (68, 13);
            this.lblDefaultPrice.TabIndex = 22;
            this.lblDefaultPrice.Text = "Default Price";
            // 
            // label52
            // 
            this.label52.AutoSize = true;
            this.label52.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label52.Location = new System.Drawing.Point (38, 194);
            this.label52.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size (60, 13);
            this.label52.TabIndex = 21;
            this.label52.Text = "Order Type";
            // 
            // label51
            // 
            this.label51.AutoSize = true;
            this.label51.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label51.Location = new System.Drawing.Point (38, 166);
            this.label51.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size (57, 13);
            this.label51.TabIndex = 20;
            this.label51.Text = "Order Side";
            // 
            // label50
            // 
            this.label50.AutoSize = true;
            this.label50.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label50.Location = new System.Drawing.Point (303, 140);
            this.label50.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size (38, 13);
            this.label50.TabIndex = 19;
            this.label50.Text = "shares";
            // 
            // label49
            // 
            this.label49.AutoSize = true;
            this.label49.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label49.Location = new System.Drawing.Point (179, 140);
            this.label49.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label49.Name = "label49";
            this.label49.Size = new System.Drawing.Size (37, 13);
            this.label49.TabIndex = 18;
            this.label49.Text = "dollars";
            // 
            // label48
            // 
            this.label48.AutoSize = true;
            this.label48.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label48.Location = new System.Drawing.Point (38, 140);
            this.label48.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size (54, 13);
            this.label48.TabIndex = 17;
            this.label48.Text = "Increment";
            // 
            // label47
            // 
            this.label47.AutoSize = true;
            this.label47.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label47.Location = new System.Drawing.Point (238, 97);
            this.label47.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size (73, 13);
            this.label47.TabIndex = 16;
            this.label47.Text = "Quantity Units";
            // 
            // label46
            // 
            this.label46.AutoSize = true;
            this.label46.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label46.Location = new System.Drawing.Point (38, 97);
            this.label46.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size (46, 13);
            this.label46.TabIndex = 15;
            this.label46.Text = "Quantity";
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label45.Location = new System.Drawing.Point (15, 468);
            this.label45.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size (99, 13);
            this.label45.TabIndex = 14;
            this.label45.Text = "Order Maximums";
            // 
            // label44
            // 
            this.label44.AutoSize = true;
            this.label44.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label44.Location = new System.Drawing.Point (15, 374);
            this.label44.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size (108, 13);
            this.label44.TabIndex = 13;
            this.label44.Text = "Risk Management";
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label43.Location = new System.Drawing.Point (15, 267);
            this.label43.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size (34, 13);
            this.label43.TabIndex = 12;
            this.label43.Text = "Time";
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label42.Location = new System.Drawing.Point (15, 74);
            this.label42.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size (84, 13);
            this.label42.TabIndex = 11;
            this.label42.Text = "Order Presets";
            // 
            // chkOEPShowOrderConfirmationPopup
            // 
            this.chkOEPShowOrderConfirmationPopup.AutoSize = true;
            this.chkOEPShowOrderConfirmationPopup.Location = new System.Drawing.Point (41, 36);
            this.chkOEPShowOrderConfirmationPopup.Margin = new System.Windows.Forms.Padding (30, 3, 3, 3);
            this.chkOEPShowOrderConfirmationPopup.Name = "chkOEPShowOrderConfirmationPopup";
            this.chkOEPShowOrderConfirmationPopup.Size = new System.Drawing.Size (177, 17);
            this.chkOEPShowOrderConfirmationPopup.TabIndex = 1;
            this.chkOEPShowOrderConfirmationPopup.Text = "Show Order Confirmation Popup";
            this.chkOEPShowOrderConfirmationPopup.UseVisualStyleBackColor = true;
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label41.Location = new System.Drawing.Point (15, 10);
            this.label41.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size (107, 13);
            this.label41.TabIndex = 3;
            this.label41.Text = "Order Entry Panel";
            // 
            // BrokeragePlusQuickButtonsTabSheet
            // 
            this.BrokeragePlusQuickButtonsTabSheet.AutoScroll = true;
            this.BrokeragePlusQuickButtonsTabSheet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.butRestoreDefaultQuickButtons);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.panel3);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.splitContainer1);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.butCreateNewQuickButton);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.label63);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.label60);
            this.BrokeragePlusQuickButtonsTabSheet.Controls.Add (this.label59);
            this.BrokeragePlusQuickButtonsTabSheet.Location = new System.Drawing.Point (4, 27);
            this.BrokeragePlusQuickButtonsTabSheet.Name = "BrokeragePlusQuickButtonsTabSheet";
            this.BrokeragePlusQuickButtonsTabSheet.Size = new System.Drawing.Size (445, 531);
            this.BrokeragePlusQuickButtonsTabSheet.TabIndex = 10;
            this.BrokeragePlusQuickButtonsTabSheet.Text = "Quick Buttons";
            // 
            // butRestoreDefaultQuickButtons
            // 
            this.butRestoreDefaultQuickButtons.Location = new System.Drawing.Point (217, 388);
            this.butRestoreDefaultQuickButtons.Name = "butRestoreDefaultQuickButtons";
            this.butRestoreDefaultQuickButtons.Size = new System.Drawing.Size (103, 23);
            this.butRestoreDefaultQuickButtons.TabIndex = 10;
            this.butRestoreDefaultQuickButtons.Text = "Restore Defaults";
            this.butRestoreDefaultQuickButtons.UseVisualStyleBackColor = true;
            this.butRestoreDefaultQuickButtons.Click += new System.EventHandler (this.butRestoreDefaultQuickButtons_Click);
            // 
            // panel3
            // 
            this.panel3.Location = new System.Drawing.Point (16, 319);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size (195, 189);
            this.panel3.TabIndex = 9;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point (16, 52);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Size = new System.Drawing.Size (411, 203);
            this.splitContainer1.SplitterDistance = 170;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 8;
            // 
            // butCreateNewQuickButton
            // 
            this.butCreateNewQuickButton.Location = new System.Drawing.Point (339, 21);
            this.butCreateNewQuickButton.Name = "butCreateNewQuickButton";
            this.butCreateNewQuickButton.Size = new System.Drawing.Size (88, 23);
            this.butCreateNewQuickButton.TabIndex = 7;
            this.butCreateNewQuickButton.Text = "Create New";
            this.butCreateNewQuickButton.UseVisualStyleBackColor = true;
            this.butCreateNewQuickButton.Click += new System.EventHandler (this.butCreateNewQuickButton_Click);
            // 
            // label63
            // 
            this.label63.AutoSize = true;
            this.label63.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label63.Location = new System.Drawing.Point (25, 293);
            this.label63.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label63.Name = "label63";
            this.label63.Size = new System.Drawing.Size (95, 13);
            this.label63.TabIndex = 6;
            this.label63.Text = "Default Buttons";
            // 
            // label60
            // 
            this.label60.AutoSize = true;
            this.label60.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label60.Location = new System.Drawing.Point (198, 26);
            this.label60.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label60.Name = "label60";
            this.label60.Size = new System.Drawing.Size (95, 13);
            this.label60.TabIndex = 5;
            this.label60.Text = "Custom Buttons";
            // 
            // label59
            // 
            this.label59.AutoSize = true;
            this.label59.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label59.Location = new System.Drawing.Point (25, 26);
            this.label59.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label59.Name = "label59";
            this.label59.Size = new System.Drawing.Size (90, 13);
            this.label59.TabIndex = 4;
            this.label59.Text = "Active Buttons";
            // 
            // BrokeragePlusCalculations
            // 
            this.BrokeragePlusCalculations.BackColor = System.Drawing.SystemColors.Control;
            this.BrokeragePlusCalculations.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.BrokeragePlusCalculations.Controls.Add (this.label75);
            this.BrokeragePlusCalculations.Controls.Add (this.rtbUnrealizedPlDescription);
            this.BrokeragePlusCalculations.Controls.Add (this.rbUseBidAsk);
            this.BrokeragePlusCalculations.Controls.Add (this.label74);
            this.BrokeragePlusCalculations.Controls.Add (this.rbUseLastTradePrice);
            this.BrokeragePlusCalculations.Location = new System.Drawing.Point (4, 27);
            this.BrokeragePlusCalculations.Name = "BrokeragePlusCalculations";
            this.BrokeragePlusCalculations.Size = new System.Drawing.Size (445, 531);
            this.BrokeragePlusCalculations.TabIndex = 11;
            this.BrokeragePlusCalculations.Text = "Calculations";
            // 
            // label75
            // 
            this.label75.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label75.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label75.Location = new System.Drawing.Point (9, 126);
            this.label75.Name = "label75";
            this.label75.Size = new System.Drawing.Size (414, 2);
            this.label75.TabIndex = 57;
            // 
            // rtbUnrealizedPlDescription
            // 
            this.rtbUnrealizedPlDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbUnrealizedPlDescription.BackColor = System.Drawing.SystemColors.Control;
            this.rtbUnrealizedPlDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbUnrealizedPlDescription.Location = new System.Drawing.Point (9, 142);
            this.rtbUnrealizedPlDescription.Name = "rtbUnrealizedPlDescription";
            this.rtbUnrealizedPlDescription.Size = new System.Drawing.Size (436, 386);
            this.rtbUnrealizedPlDescription.TabIndex = 5;
            this.rtbUnrealizedPlDescription.Text = resources.GetString ("rtbUnrealizedPlDescription.Text");
            this.rtbUnrealizedPlDescription.TextChanged += new System.EventHandler (this.richTextBox1_TextChanged);
            // 
            // rbUseBidAsk
            // 
            this.rbUseBidAsk.AutoSize = true;
            this.rbUseBidAsk.Location = new System.Drawing.Point (26, 84);
            this.rbUseBidAsk.Name = "rbUseBidAsk";
            this.rbUseBidAsk.Size = new System.Drawing.Size (85, 17);
            this.rbUseBidAsk.TabIndex = 1;
            this.rbUseBidAsk.Text = "Use Bid/Ask";
            this.rbUseBidAsk.UseVisualStyleBackColor = true;
            // 
            // label74
            // 
            this.label74.AutoSize = true;
            this.label74.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label74.Location = new System.Drawing.Point (5, 10);
            this.label74.Margin = new System.Windows.Forms.Padding (5, 10, 3, 10);
            this.label74.Name = "label74";
            this.label74.Size = new System.Drawing.Size (250, 13);
            this.label74.TabIndex = 2;
            this.label74.Text = "Unrealized Profit/Loss Calculation Settings";
            this.label74.Click += new System.EventHandler (this.label74_Click);
            // 
            // rbUseLastTradePrice
            // 
            this.rbUseLastTradePrice.AutoSize = true;
            this.rbUseLastTradePrice.Checked = true;
            this.rbUseLastTradePrice.Location = new System.Drawing.Point (26, 46);
            this.rbUseLastTradePrice.Name = "rbUseLastTradePrice";
            this.rbUseLastTradePrice.Size = new System.Drawing.Size (125, 17);
            this.rbUseLastTradePrice.TabIndex = 0;
            this.rbUseLastTradePrice.TabStop = true;
            this.rbUseLastTradePrice.Text = "Use Last Trade Price";
            this.rbUseLastTradePrice.UseVisualStyleBackColor = true;
            // 
            // labelChartsOptionsHeading
            // 
            this.labelChartsOptionsHeading.Location = new System.Drawing.Point (0, 0);
            this.labelChartsOptionsHeading.Name = "labelChartsOptionsHeading";
            this.labelChartsOptionsHeading.Size = new System.Drawing.Size (100, 23);
            this.labelChartsOptionsHeading.TabIndex = 0;
            // 
            // btnFontTest
            // 
            this.btnFontTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFontTest.BackColor = System.Drawing.Color.Lime;
            this.btnFontTest.Font = new System.Drawing.Font ("Comic Sans MS", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFontTest.Location = new System.Drawing.Point (170, 576);
            this.btnFontTest.Name = "btnFontTest";
            this.btnFontTest.Size = new System.Drawing.Size (98, 25);
            this.btnFontTest.TabIndex = 4;
            this.btnFontTest.Text = "Start Font Test";
            this.btnFontTest.UseVisualStyleBackColor = false;
            this.btnFontTest.Click += new System.EventHandler (this.btnFontTest_Click);
            // 
            // Options
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size (620, 614);
            this.Controls.Add (this.btnFontTest);
            this.Controls.Add (this.btnCancel);
            this.Controls.Add (this.btnSave);
            this.Controls.Add (this.OptionsTabs);
            this.Controls.Add (this.PageTreeView);
            this.Font = new System.Drawing.Font ("Microsoft Sans Serif", DEFAULT_FONT_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding (2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.Text = "Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler (this.Options_FormClosing);
            this.VisibleChanged += new System.EventHandler (this.Options_VisibleChanged);
            this.Move += new System.EventHandler (this.Options_Move);
            this.Resize += new System.EventHandler (this.Options_Resize);
            this.LayoutsTabSheet.ResumeLayout (false);
            this.LayoutsTabSheet.PerformLayout ();
            this.tableLayoutPanelDoubleBuffered1.ResumeLayout (false);
            this.tableLayoutPanelDoubleBuffered1.PerformLayout ();
            this.panel4.ResumeLayout (false);
            this.panel4.PerformLayout ();
            this.OptionsTabs.ResumeLayout (false);
            this.GeneralTabSheet.ResumeLayout (false);
            this.GeneralTabSheet.PerformLayout ();
            this.grpSample.ResumeLayout (false);
            this.grpSample.PerformLayout ();
            this.ConnectionTabSheet.ResumeLayout (false);
            this.ConnectionTabSheet.PerformLayout ();
            this.doubleBufferTableLayoutPanel7.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel7.PerformLayout ();
            this.doubleBufferTableLayoutPanel3.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel3.PerformLayout ();
            this.doubleBufferTableLayoutPanel6.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel6.PerformLayout ();
            this.doubleBufferTableLayoutPanel4.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel4.PerformLayout ();
            this.doubleBufferTableLayoutPanel5.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel5.PerformLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.trackTimeout)).EndInit ();
            this.TimeZoneTabSheet.ResumeLayout (false);
            this.TimeZoneTabSheet.PerformLayout ();
            this.doubleBufferTableLayoutPanel8.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel8.PerformLayout ();
            this.panel1.ResumeLayout (false);
            this.panel1.PerformLayout ();
            this.panel2.ResumeLayout (false);
            this.panel2.PerformLayout ();
            this.SocialNetworkTabSheet.ResumeLayout (false);
            this.SocialNetworkTabSheet.PerformLayout ();
            this.panelHastagConfig.ResumeLayout (false);
            this.panelHastagConfig.PerformLayout ();
            this.pnDefaultHashtags.ResumeLayout (false);
            this.pnDefaultHashtags.PerformLayout ();
            this.pnActiveHashtags.ResumeLayout (false);
            this.pnActiveHashtags.PerformLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.picTooltip4)).EndInit ();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit ();
            this.UpgradeTabSheet.ResumeLayout (false);
            this.UpgradeTabSheet.PerformLayout ();
            this.doubleBufferTableLayoutPanel1.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel1.PerformLayout ();
            this.groupBox1.ResumeLayout (false);
            this.groupBox1.PerformLayout ();
            this.doubleBufferTableLayoutPanel2.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel2.PerformLayout ();
            this.AITradeSizeTabSheet.ResumeLayout (false);
            this.AITradeSizeTabSheet.PerformLayout ();
            this.doubleBufferTableLayoutPanel12.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel12.PerformLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.numericMMPositionSize)).EndInit ();
            this.doubleBufferTableLayoutPanel9.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel9.PerformLayout ();
            this.dbLayoutPanel1.ResumeLayout (false);
            this.dbLayoutPanel1.PerformLayout ();
            this.BrokeragePlusConnectTabSheet.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel10.ResumeLayout (false);
            this.doubleBufferTableLayoutPanel10.PerformLayout ();
            this.BrokeragePlusOrdersTabSheet.ResumeLayout (false);
            this.BrokeragePlusOrdersTabSheet.PerformLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip2)).EndInit ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip3)).EndInit ();
            ((System.ComponentModel.ISupportInitialize)(this.picToolTip1)).EndInit ();
            this.BrokeragePlusQuickButtonsTabSheet.ResumeLayout (false);
            this.BrokeragePlusQuickButtonsTabSheet.PerformLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit ();
            this.splitContainer1.ResumeLayout (false);
            this.BrokeragePlusCalculations.ResumeLayout (false);
            this.BrokeragePlusCalculations.PerformLayout ();
            this.ResumeLayout (false);

        }


    }
}
