namespace EvvoTia
{
    public partial class MoneyMachineSettingsForm
    {
        private void InitializeComponent()
        {
this.components = new System.ComponentModel.Container();
System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoneyMachineSettingsForm));
this.tabControlSettings = new System.Windows.Forms.TabControl();
this.tabPageRank = new System.Windows.Forms.TabPage();
this.numericUpDownForcedPriceDropMinimumDollars = new System.Windows.Forms.NumericUpDown();
this.numericUpDownPriceDropMinimumDollars = new System.Windows.Forms.NumericUpDown();
this.label33 = new System.Windows.Forms.Label();
this.label32 = new System.Windows.Forms.Label();
this.numericUpDownProtectiveStopReentryTimeoutMinutes = new System.Windows.Forms.NumericUpDown();
this.numericUpDownForcedPriceDropBufferPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownProtectiveStopReverseTimes = new System.Windows.Forms.NumericUpDown();
this.checkBoxReverseOnProtectiveStop = new System.Windows.Forms.CheckBox();
this.numericUpDownRankAdjustmentPositions = new System.Windows.Forms.NumericUpDown();
this.numericUpDownRankAdjustmentMinutes = new System.Windows.Forms.NumericUpDown();
this.numericUpDownPriceDropBufferPercent = new System.Windows.Forms.NumericUpDown();
this.label18 = new System.Windows.Forms.Label();
this.labelForcedPriceDropBufferPercent = new System.Windows.Forms.Label();
this.label16 = new System.Windows.Forms.Label();
this.label15 = new System.Windows.Forms.Label();
this.label14 = new System.Windows.Forms.Label();
this.labelPriceDropBufferPercent = new System.Windows.Forms.Label();
this.tabPageTrailingStop = new System.Windows.Forms.TabPage();
this.checkBoxReentryExceedsMaxPositions = new System.Windows.Forms.CheckBox();
this.numericUpDownReentryAboveExitPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownStopPullbackPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownStopSymbolPositions = new System.Windows.Forms.NumericUpDown();
this.numericUpDownTrailingStopReverseTimes = new System.Windows.Forms.NumericUpDown();
this.checkBoxReverseOnTrailingStop = new System.Windows.Forms.CheckBox();
this.numericUpDownMinimumStopPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownTightenStopPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownPriceIncreaseAdjustPercent = new System.Windows.Forms.NumericUpDown();
this.numericUpDownInitialStopPercent = new System.Windows.Forms.NumericUpDown();
this.label27 = new System.Windows.Forms.Label();
this.label26 = new System.Windows.Forms.Label();
this.label25 = new System.Windows.Forms.Label();
this.label24 = new System.Windows.Forms.Label();
this.label23 = new System.Windows.Forms.Label();
this.label22 = new System.Windows.Forms.Label();
this.labelPriceIncreaseAdjustPercent = new System.Windows.Forms.Label();
this.label20 = new System.Windows.Forms.Label();
this.numericUpDownPriceIncreaseActivationPercent = new System.Windows.Forms.NumericUpDown();
this.labelPriceIncreaseActivationPercent = new System.Windows.Forms.Label();
this.tabPageTimeDecay = new System.Windows.Forms.TabPage();
this.numericUpDownTimeDecayExitRequiredGainDollars = new System.Windows.Forms.NumericUpDown();
this.label38 = new System.Windows.Forms.Label();
this.numericUpDownTimeDecayExitPromptTimeoutSeconds = new System.Windows.Forms.NumericUpDown();
this.label37 = new System.Windows.Forms.Label();
this.numericUpDownTimeDecayExitReentryTimeoutMinutes = new System.Windows.Forms.NumericUpDown();
this.label36 = new System.Windows.Forms.Label();
this.numericUpDownTimeDecayExitRequiredGainPercent = new System.Windows.Forms.NumericUpDown();
this.label35 = new System.Windows.Forms.Label();
this.numericUpDownTimeDecayExitAfterMinutes = new System.Windows.Forms.NumericUpDown();
this.label34 = new System.Windows.Forms.Label();
this.textBoxConfig = new System.Windows.Forms.TextBox();
this.buttonCancel = new System.Windows.Forms.Button();
this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
this.checkBoxRaceDefault = new System.Windows.Forms.CheckBox();
this.checkBoxUseRaceForExits = new System.Windows.Forms.CheckBox();
this.checkBoxUseRaceForEntries = new System.Windows.Forms.CheckBox();
this.checkBoxUseAlertsForEntries = new System.Windows.Forms.CheckBox();
this.numericUpDownMinimumVolumeToday = new System.Windows.Forms.NumericUpDown();
this.numericUpDownMaximumSpread = new System.Windows.Forms.NumericUpDown();
this.checkBoxUsePriceAlertsForEntries = new System.Windows.Forms.CheckBox();
this.checkBoxAutoAddManualPositions = new System.Windows.Forms.CheckBox();
this.numericUpDownMaxSymbolPositions = new System.Windows.Forms.NumericUpDown();
this.numericUpDownEntrySymbolPositions = new System.Windows.Forms.NumericUpDown();
this.numericUpDownMinimumPrice = new System.Windows.Forms.NumericUpDown();
this.numericUpDownMaximumPrice = new System.Windows.Forms.NumericUpDown();
this.comboBoxPositionSizing = new System.Windows.Forms.ComboBox();
this.numericUpDownPositionSize = new System.Windows.Forms.NumericUpDown();
this.checkBoxExitPositionsOnStop = new System.Windows.Forms.CheckBox();
this.comboBoxTradeDirection = new System.Windows.Forms.ComboBox();
this.comboBoxTradeInitiation = new System.Windows.Forms.ComboBox();
this.checkBoxUseTradeWave = new System.Windows.Forms.CheckBox();
this.numericUpDownManualExitReentryTimeoutMinutes = new System.Windows.Forms.NumericUpDown();
this.numericUpDownTradeWaveReentryTimeoutMinutes = new System.Windows.Forms.NumericUpDown();
this.comboBoxTradeWaveTimeFrame = new System.Windows.Forms.ComboBox();
this.numericUpDownExcludeDistanceBetweenBands = new System.Windows.Forms.NumericUpDown();
this.numericUpDownExcludeDistanceAboveTopPercent = new System.Windows.Forms.NumericUpDown();
this.checkBoxTradeWaveCloseAboveTop = new System.Windows.Forms.CheckBox();
this.checkBoxTradeWaveCloseBelowBottom = new System.Windows.Forms.CheckBox();
this.checkBoxTradeWaveCloseAboveBottom = new System.Windows.Forms.CheckBox();
this.checkBoxTradeWaveCloseBelowTop = new System.Windows.Forms.CheckBox();
this.comboBoxFilterCode = new System.Windows.Forms.ComboBox();
this.comboBoxStrategy = new System.Windows.Forms.ComboBox();
this.comboBoxActiveAccount = new System.Windows.Forms.ComboBox();
this.checkBoxDefaultProfile = new System.Windows.Forms.CheckBox();
this.comboBoxProfile = new System.Windows.Forms.ComboBox();
this.buttonSaveProfile = new System.Windows.Forms.Button();
this.buttonSaveAsNewProfile = new System.Windows.Forms.Button();
this.contextMenuStripProfile = new System.Windows.Forms.ContextMenuStrip(this.components);
this.manageProfilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
this.contextMenuStripStrategy = new System.Windows.Forms.ContextMenuStrip(this.components);
this.configureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
this.pasteCollaborateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
this.copyCollaborateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
this.roundedPanelEntrySettings = new CyleNia.TIProGUI.RoundedPanel();
this.label29 = new System.Windows.Forms.Label();
this.label31 = new System.Windows.Forms.Label();
this.label5 = new System.Windows.Forms.Label();
this.label4 = new System.Windows.Forms.Label();
this.label7 = new System.Windows.Forms.Label();
this.label8 = new System.Windows.Forms.Label();
this.label10 = new System.Windows.Forms.Label();
this.label12 = new System.Windows.Forms.Label();
this.label9 = new System.Windows.Forms.Label();
this.label11 = new System.Windows.Forms.Label();
this.label6 = new System.Windows.Forms.Label();
this.roundedPanelTradeWaveSettings = new CyleNia.TIProGUI.RoundedPanel();
this.labelTradeWaveTimeFrame = new System.Windows.Forms.Label();
this.label19 = new System.Windows.Forms.Label();
this.label17 = new System.Windows.Forms.Label();
this.label13 = new System.Windows.Forms.Label();
this.labelExcludeDistanceAboveTopPercent = new System.Windows.Forms.Label();
this.label30 = new System.Windows.Forms.Label();
this.roundedPanel6 = new CyleNia.TIProGUI.RoundedPanel();
this.dateTimePickerEntryCutoffTime = new System.Windows.Forms.DateTimePicker();
this.label40 = new System.Windows.Forms.Label();
this.roundedPanel5 = new CyleNia.TIProGUI.RoundedPanel();
this.dateTimePickerStartTime = new System.Windows.Forms.DateTimePicker();
this.label39 = new System.Windows.Forms.Label();
this.roundedPanel4 = new CyleNia.TIProGUI.RoundedPanel();
this.label3 = new System.Windows.Forms.Label();
this.roundedPanel3 = new CyleNia.TIProGUI.RoundedPanel();
this.buttonShowStrategyMenu = new System.Windows.Forms.Button();
this.label2 = new System.Windows.Forms.Label();
this.roundedPanel2 = new CyleNia.TIProGUI.RoundedPanel();
this.label1 = new System.Windows.Forms.Label();
this.roundedPanel1 = new CyleNia.TIProGUI.RoundedPanel();
this.buttonShowCollaborateMenu = new System.Windows.Forms.Button();
this.label21 = new System.Windows.Forms.Label();
this.settingsControl1 = new CyleNia.TIProGUI.SettingsControl();
this.textBoxProfile = new System.Windows.Forms.TextBox();
this.textBoxStrategy = new System.Windows.Forms.TextBox();
this.tabControlSettings.SuspendLayout();
this.tabPageRank.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownForcedPriceDropMinimumDollars)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceDropMinimumDollars)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownProtectiveStopReentryTimeoutMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownForcedPriceDropBufferPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownProtectiveStopReverseTimes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRankAdjustmentPositions)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRankAdjustmentMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceDropBufferPercent)).BeginInit();
this.tabPageTrailingStop.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownReentryAboveExitPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopPullbackPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopSymbolPositions)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrailingStopReverseTimes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumStopPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTightenStopPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceIncreaseAdjustPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownInitialStopPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceIncreaseActivationPercent)).BeginInit();
this.tabPageTimeDecay.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitRequiredGainDollars)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitPromptTimeoutSeconds)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitReentryTimeoutMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitRequiredGainPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitAfterMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumVolumeToday)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumSpread)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxSymbolPositions)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownEntrySymbolPositions)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumPrice)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumPrice)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPositionSize)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownManualExitReentryTimeoutMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTradeWaveReentryTimeoutMinutes)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownExcludeDistanceBetweenBands)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownExcludeDistanceAboveTopPercent)).BeginInit();
this.contextMenuStripProfile.SuspendLayout();
this.contextMenuStripStrategy.SuspendLayout();
this.roundedPanelEntrySettings.SuspendLayout();
this.roundedPanelTradeWaveSettings.SuspendLayout();
this.roundedPanel6.SuspendLayout();
this.roundedPanel5.SuspendLayout();
this.roundedPanel4.SuspendLayout();
this.roundedPanel3.SuspendLayout();
this.roundedPanel2.SuspendLayout();
this.roundedPanel1.SuspendLayout();
this.SuspendLayout();
// 
// tabControlSettings
// 
this.tabControlSettings.Controls.Add(this.tabPageRank);
this.tabControlSettings.Controls.Add(this.tabPageTrailingStop);
this.tabControlSettings.Controls.Add(this.tabPageTimeDecay);
this.tabControlSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.tabControlSettings.Location = new System.Drawing.Point(22, 261);
this.tabControlSettings.Name = "tabControlSettings";
this.tabControlSettings.SelectedIndex = 0;
this.tabControlSettings.Size = new System.Drawing.Size(384, 305);
this.tabControlSettings.TabIndex = 16;
// 
// tabPageRank
// 
this.tabPageRank.Controls.Add(this.numericUpDownForcedPriceDropMinimumDollars);
this.tabPageRank.Controls.Add(this.numericUpDownPriceDropMinimumDollars);
this.tabPageRank.Controls.Add(this.label33);
this.tabPageRank.Controls.Add(this.label32);
this.tabPageRank.Controls.Add(this.numericUpDownProtectiveStopReentryTimeoutMinutes);
this.tabPageRank.Controls.Add(this.numericUpDownForcedPriceDropBufferPercent);
this.tabPageRank.Controls.Add(this.numericUpDownProtectiveStopReverseTimes);
this.tabPageRank.Controls.Add(this.checkBoxReverseOnProtectiveStop);
this.tabPageRank.Controls.Add(this.numericUpDownRankAdjustmentPositions);
this.tabPageRank.Controls.Add(this.numericUpDownRankAdjustmentMinutes);
this.tabPageRank.Controls.Add(this.numericUpDownPriceDropBufferPercent);
this.tabPageRank.Controls.Add(this.label18);
this.tabPageRank.Controls.Add(this.labelForcedPriceDropBufferPercent);
this.tabPageRank.Controls.Add(this.label16);
this.tabPageRank.Controls.Add(this.label15);
this.tabPageRank.Controls.Add(this.label14);
this.tabPageRank.Controls.Add(this.labelPriceDropBufferPercent);
this.tabPageRank.Location = new System.Drawing.Point(4, 22);
this.tabPageRank.Name = "tabPageRank";
this.tabPageRank.Padding = new System.Windows.Forms.Padding(3);
this.tabPageRank.Size = new System.Drawing.Size(376, 279);
this.tabPageRank.TabIndex = 0;
this.tabPageRank.Text = "Risk";
this.tabPageRank.UseVisualStyleBackColor = true;
// 
// numericUpDownForcedPriceDropMinimumDollars
// 
this.numericUpDownForcedPriceDropMinimumDollars.DecimalPlaces = 2;
this.numericUpDownForcedPriceDropMinimumDollars.Increment = new decimal(new int[] {
5,
0,
0,
131072});
this.numericUpDownForcedPriceDropMinimumDollars.Location = new System.Drawing.Point(212, 74);
this.numericUpDownForcedPriceDropMinimumDollars.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownForcedPriceDropMinimumDollars.Name = "numericUpDownForcedPriceDropMinimumDollars";
this.numericUpDownForcedPriceDropMinimumDollars.Size = new System.Drawing.Size(126, 20);
this.numericUpDownForcedPriceDropMinimumDollars.TabIndex = 25;
this.toolTip1.SetToolTip(this.numericUpDownForcedPriceDropMinimumDollars, "The minimum dollar amount used from the Forced Stop Price % calculation.");
// 
// numericUpDownPriceDropMinimumDollars
// 
this.numericUpDownPriceDropMinimumDollars.DecimalPlaces = 2;
this.numericUpDownPriceDropMinimumDollars.Increment = new decimal(new int[] {
5,
0,
0,
131072});
this.numericUpDownPriceDropMinimumDollars.Location = new System.Drawing.Point(15, 74);
this.numericUpDownPriceDropMinimumDollars.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownPriceDropMinimumDollars.Name = "numericUpDownPriceDropMinimumDollars";
this.numericUpDownPriceDropMinimumDollars.Size = new System.Drawing.Size(126, 20);
this.numericUpDownPriceDropMinimumDollars.TabIndex = 24;
this.toolTip1.SetToolTip(this.numericUpDownPriceDropMinimumDollars, "The minimum dollar amount used from the Stop Price % calculation.");
// 
// label33
// 
this.label33.AutoSize = true;
this.label33.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label33.ForeColor = System.Drawing.Color.RoyalBlue;
this.label33.Location = new System.Drawing.Point(209, 58);
this.label33.Name = "label33";
this.label33.Size = new System.Drawing.Size(139, 13);
this.label33.TabIndex = 23;
this.label33.Text = "Minimum Forced Stop $";
// 
// label32
// 
this.label32.AutoSize = true;
this.label32.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label32.ForeColor = System.Drawing.Color.RoyalBlue;
this.label32.Location = new System.Drawing.Point(12, 58);
this.label32.Name = "label32";
this.label32.Size = new System.Drawing.Size(96, 13);
this.label32.TabIndex = 22;
this.label32.Text = "Minimum Stop $";
// 
// numericUpDownProtectiveStopReentryTimeoutMinutes
// 
this.numericUpDownProtectiveStopReentryTimeoutMinutes.Location = new System.Drawing.Point(15, 222);
this.numericUpDownProtectiveStopReentryTimeoutMinutes.Name = "numericUpDownProtectiveStopReentryTimeoutMinutes";
this.numericUpDownProtectiveStopReentryTimeoutMinutes.Size = new System.Drawing.Size(125, 20);
this.numericUpDownProtectiveStopReentryTimeoutMinutes.TabIndex = 21;
this.toolTip1.SetToolTip(this.numericUpDownProtectiveStopReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position that exited on a f" +
        "orced stop.");
this.numericUpDownProtectiveStopReentryTimeoutMinutes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownForcedPriceDropBufferPercent
// 
this.numericUpDownForcedPriceDropBufferPercent.DecimalPlaces = 1;
this.numericUpDownForcedPriceDropBufferPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownForcedPriceDropBufferPercent.Location = new System.Drawing.Point(212, 29);
this.numericUpDownForcedPriceDropBufferPercent.Name = "numericUpDownForcedPriceDropBufferPercent";
this.numericUpDownForcedPriceDropBufferPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownForcedPriceDropBufferPercent.TabIndex = 20;
this.toolTip1.SetToolTip(this.numericUpDownForcedPriceDropBufferPercent, "When the price drops (long position) or increases (short position) by this percen" +
        "tage of the entry price, the position will be exited with a protective stop.");
this.numericUpDownForcedPriceDropBufferPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownProtectiveStopReverseTimes
// 
this.numericUpDownProtectiveStopReverseTimes.Location = new System.Drawing.Point(212, 173);
this.numericUpDownProtectiveStopReverseTimes.Name = "numericUpDownProtectiveStopReverseTimes";
this.numericUpDownProtectiveStopReverseTimes.Size = new System.Drawing.Size(126, 20);
this.numericUpDownProtectiveStopReverseTimes.TabIndex = 19;
this.toolTip1.SetToolTip(this.numericUpDownProtectiveStopReverseTimes, "Number of times to reverse the position on protective stops.");
this.numericUpDownProtectiveStopReverseTimes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// checkBoxReverseOnProtectiveStop
// 
this.checkBoxReverseOnProtectiveStop.AutoSize = true;
this.checkBoxReverseOnProtectiveStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxReverseOnProtectiveStop.Location = new System.Drawing.Point(15, 174);
this.checkBoxReverseOnProtectiveStop.Name = "checkBoxReverseOnProtectiveStop";
this.checkBoxReverseOnProtectiveStop.Size = new System.Drawing.Size(183, 17);
this.checkBoxReverseOnProtectiveStop.TabIndex = 18;
this.checkBoxReverseOnProtectiveStop.Text = "Reverse on Protective Stop";
this.toolTip1.SetToolTip(this.checkBoxReverseOnProtectiveStop, "Reverse the position on protective stops.");
this.checkBoxReverseOnProtectiveStop.UseVisualStyleBackColor = true;
// 
// numericUpDownRankAdjustmentPositions
// 
this.numericUpDownRankAdjustmentPositions.Location = new System.Drawing.Point(212, 120);
this.numericUpDownRankAdjustmentPositions.Name = "numericUpDownRankAdjustmentPositions";
this.numericUpDownRankAdjustmentPositions.Size = new System.Drawing.Size(126, 20);
this.numericUpDownRankAdjustmentPositions.TabIndex = 17;
this.toolTip1.SetToolTip(this.numericUpDownRankAdjustmentPositions, "If the position stays in the Entry Symbol Positions ranking for Rank Adjustment M" +
        "inutes, then it\'s ranking must also fall out of this ranking for the position to" +
        " exit.");
this.numericUpDownRankAdjustmentPositions.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownRankAdjustmentMinutes
// 
this.numericUpDownRankAdjustmentMinutes.Location = new System.Drawing.Point(15, 120);
this.numericUpDownRankAdjustmentMinutes.Name = "numericUpDownRankAdjustmentMinutes";
this.numericUpDownRankAdjustmentMinutes.Size = new System.Drawing.Size(126, 20);
this.numericUpDownRankAdjustmentMinutes.TabIndex = 16;
this.toolTip1.SetToolTip(this.numericUpDownRankAdjustmentMinutes, "If the position stays in the Entry Symbol Positions ranking for this many minutes" +
        ", then it\'s ranking must also fall out of the Adjustment Positions for the posit" +
        "ion to exit.");
this.numericUpDownRankAdjustmentMinutes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownPriceDropBufferPercent
// 
this.numericUpDownPriceDropBufferPercent.DecimalPlaces = 1;
this.numericUpDownPriceDropBufferPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownPriceDropBufferPercent.Location = new System.Drawing.Point(15, 29);
this.numericUpDownPriceDropBufferPercent.Name = "numericUpDownPriceDropBufferPercent";
this.numericUpDownPriceDropBufferPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownPriceDropBufferPercent.TabIndex = 15;
this.toolTip1.SetToolTip(this.numericUpDownPriceDropBufferPercent, resources.GetString("numericUpDownPriceDropBufferPercent.ToolTip"));
this.numericUpDownPriceDropBufferPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// label18
// 
this.label18.AutoSize = true;
this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label18.ForeColor = System.Drawing.Color.RoyalBlue;
this.label18.Location = new System.Drawing.Point(12, 206);
this.label18.Name = "label18";
this.label18.Size = new System.Drawing.Size(153, 13);
this.label18.TabIndex = 5;
this.label18.Text = "Re-Entry Timeout Minutes";
// 
// labelForcedPriceDropBufferPercent
// 
this.labelForcedPriceDropBufferPercent.AutoSize = true;
this.labelForcedPriceDropBufferPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelForcedPriceDropBufferPercent.ForeColor = System.Drawing.Color.RoyalBlue;
this.labelForcedPriceDropBufferPercent.Location = new System.Drawing.Point(209, 13);
this.labelForcedPriceDropBufferPercent.Name = "labelForcedPriceDropBufferPercent";
this.labelForcedPriceDropBufferPercent.Size = new System.Drawing.Size(122, 13);
this.labelForcedPriceDropBufferPercent.TabIndex = 4;
this.labelForcedPriceDropBufferPercent.Text = "Forced Stop Price %";
// 
// label16
// 
this.label16.AutoSize = true;
this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label16.ForeColor = System.Drawing.Color.RoyalBlue;
this.label16.Location = new System.Drawing.Point(209, 157);
this.label16.Name = "label16";
this.label16.Size = new System.Drawing.Size(91, 13);
this.label16.TabIndex = 3;
this.label16.Text = "Reverse Times";
// 
// label15
// 
this.label15.AutoSize = true;
this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label15.ForeColor = System.Drawing.Color.RoyalBlue;
this.label15.Location = new System.Drawing.Point(209, 103);
this.label15.Name = "label15";
this.label15.Size = new System.Drawing.Size(130, 13);
this.label15.TabIndex = 2;
this.label15.Text = "Adjust Entry Positions";
// 
// label14
// 
this.label14.AutoSize = true;
this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label14.ForeColor = System.Drawing.Color.RoyalBlue;
this.label14.Location = new System.Drawing.Point(12, 103);
this.label14.Name = "label14";
this.label14.Size = new System.Drawing.Size(151, 13);
this.label14.TabIndex = 1;
this.label14.Text = "Rank Adjustment Minutes";
// 
// labelPriceDropBufferPercent
// 
this.labelPriceDropBufferPercent.AutoSize = true;
this.labelPriceDropBufferPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelPriceDropBufferPercent.ForeColor = System.Drawing.Color.RoyalBlue;
this.labelPriceDropBufferPercent.Location = new System.Drawing.Point(12, 13);
this.labelPriceDropBufferPercent.Name = "labelPriceDropBufferPercent";
this.labelPriceDropBufferPercent.Size = new System.Drawing.Size(79, 13);
this.labelPriceDropBufferPercent.TabIndex = 0;
this.labelPriceDropBufferPercent.Text = "Stop Price %";
// 
// tabPageTrailingStop
// 
this.tabPageTrailingStop.Controls.Add(this.checkBoxReentryExceedsMaxPositions);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownReentryAboveExitPercent);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownStopPullbackPercent);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownStopSymbolPositions);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownTrailingStopReverseTimes);
this.tabPageTrailingStop.Controls.Add(this.checkBoxReverseOnTrailingStop);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownMinimumStopPercent);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownTightenStopPercent);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownPriceIncreaseAdjustPercent);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownInitialStopPercent);
this.tabPageTrailingStop.Controls.Add(this.label27);
this.tabPageTrailingStop.Controls.Add(this.label26);
this.tabPageTrailingStop.Controls.Add(this.label25);
this.tabPageTrailingStop.Controls.Add(this.label24);
this.tabPageTrailingStop.Controls.Add(this.label23);
this.tabPageTrailingStop.Controls.Add(this.label22);
this.tabPageTrailingStop.Controls.Add(this.labelPriceIncreaseAdjustPercent);
this.tabPageTrailingStop.Controls.Add(this.label20);
this.tabPageTrailingStop.Controls.Add(this.numericUpDownPriceIncreaseActivationPercent);
this.tabPageTrailingStop.Controls.Add(this.labelPriceIncreaseActivationPercent);
this.tabPageTrailingStop.Location = new System.Drawing.Point(4, 22);
this.tabPageTrailingStop.Name = "tabPageTrailingStop";
this.tabPageTrailingStop.Size = new System.Drawing.Size(376, 279);
this.tabPageTrailingStop.TabIndex = 2;
this.tabPageTrailingStop.Text = "Trailing Stop";
this.tabPageTrailingStop.UseVisualStyleBackColor = true;
// 
// checkBoxReentryExceedsMaxPositions
// 
this.checkBoxReentryExceedsMaxPositions.AutoSize = true;
this.checkBoxReentryExceedsMaxPositions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxReentryExceedsMaxPositions.Location = new System.Drawing.Point(167, 249);
this.checkBoxReentryExceedsMaxPositions.Name = "checkBoxReentryExceedsMaxPositions";
this.checkBoxReentryExceedsMaxPositions.Size = new System.Drawing.Size(209, 17);
this.checkBoxReentryExceedsMaxPositions.TabIndex = 35;
this.checkBoxReentryExceedsMaxPositions.Text = "Re-Entry Exceeds Max Positions";
this.toolTip1.SetToolTip(this.checkBoxReentryExceedsMaxPositions, "Allow trailing stop exit re-entries to exceed the Max Symbol Positions.");
this.checkBoxReentryExceedsMaxPositions.UseVisualStyleBackColor = true;
// 
// numericUpDownReentryAboveExitPercent
// 
this.numericUpDownReentryAboveExitPercent.DecimalPlaces = 1;
this.numericUpDownReentryAboveExitPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownReentryAboveExitPercent.Location = new System.Drawing.Point(15, 248);
this.numericUpDownReentryAboveExitPercent.Name = "numericUpDownReentryAboveExitPercent";
this.numericUpDownReentryAboveExitPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownReentryAboveExitPercent.TabIndex = 34;
this.toolTip1.SetToolTip(this.numericUpDownReentryAboveExitPercent, resources.GetString("numericUpDownReentryAboveExitPercent.ToolTip"));
this.numericUpDownReentryAboveExitPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownStopPullbackPercent
// 
this.numericUpDownStopPullbackPercent.DecimalPlaces = 1;
this.numericUpDownStopPullbackPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownStopPullbackPercent.Location = new System.Drawing.Point(212, 203);
this.numericUpDownStopPullbackPercent.Name = "numericUpDownStopPullbackPercent";
this.numericUpDownStopPullbackPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownStopPullbackPercent.TabIndex = 33;
this.toolTip1.SetToolTip(this.numericUpDownStopPullbackPercent, "Once the trailing stop HAS been activated: if the position rank is at or below St" +
        "op Symbol Positions and the price pulls back from its last price by this percent" +
        ", exit the position.  Zero is not \'off\' - a pullback of zero is any tick that is" +
        " not up.");
this.numericUpDownStopPullbackPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownStopSymbolPositions
// 
this.numericUpDownStopSymbolPositions.Location = new System.Drawing.Point(15, 203);
this.numericUpDownStopSymbolPositions.Name = "numericUpDownStopSymbolPositions";
this.numericUpDownStopSymbolPositions.Size = new System.Drawing.Size(126, 20);
this.numericUpDownStopSymbolPositions.TabIndex = 32;
this.toolTip1.SetToolTip(this.numericUpDownStopSymbolPositions, "Once the trailing stop HAS been activated: a position ranked at or below this set" +
        "ting also exits when it pulls back by the Stop Pullback %.  Zero is not \'off\' - " +
        "every ranked position is at or below zero.");
this.numericUpDownStopSymbolPositions.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownTrailingStopReverseTimes
// 
this.numericUpDownTrailingStopReverseTimes.Location = new System.Drawing.Point(212, 160);
this.numericUpDownTrailingStopReverseTimes.Name = "numericUpDownTrailingStopReverseTimes";
this.numericUpDownTrailingStopReverseTimes.Size = new System.Drawing.Size(126, 20);
this.numericUpDownTrailingStopReverseTimes.TabIndex = 31;
this.toolTip1.SetToolTip(this.numericUpDownTrailingStopReverseTimes, "Number of times to reverse the position on trailing stops.");
this.numericUpDownTrailingStopReverseTimes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// checkBoxReverseOnTrailingStop
// 
this.checkBoxReverseOnTrailingStop.AutoSize = true;
this.checkBoxReverseOnTrailingStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxReverseOnTrailingStop.Location = new System.Drawing.Point(15, 161);
this.checkBoxReverseOnTrailingStop.Name = "checkBoxReverseOnTrailingStop";
this.checkBoxReverseOnTrailingStop.Size = new System.Drawing.Size(167, 17);
this.checkBoxReverseOnTrailingStop.TabIndex = 30;
this.checkBoxReverseOnTrailingStop.Text = "Reverse on Trailing Stop";
this.toolTip1.SetToolTip(this.checkBoxReverseOnTrailingStop, "Reverse the position on trailing stops.");
this.checkBoxReverseOnTrailingStop.UseVisualStyleBackColor = true;
// 
// numericUpDownMinimumStopPercent
// 
this.numericUpDownMinimumStopPercent.DecimalPlaces = 1;
this.numericUpDownMinimumStopPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownMinimumStopPercent.Location = new System.Drawing.Point(15, 118);
this.numericUpDownMinimumStopPercent.Name = "numericUpDownMinimumStopPercent";
this.numericUpDownMinimumStopPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMinimumStopPercent.TabIndex = 29;
this.toolTip1.SetToolTip(this.numericUpDownMinimumStopPercent, "The minimum trailing stop percent to use after adjustments.");
this.numericUpDownMinimumStopPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownTightenStopPercent
// 
this.numericUpDownTightenStopPercent.DecimalPlaces = 1;
this.numericUpDownTightenStopPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownTightenStopPercent.Location = new System.Drawing.Point(212, 73);
this.numericUpDownTightenStopPercent.Name = "numericUpDownTightenStopPercent";
this.numericUpDownTightenStopPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownTightenStopPercent.TabIndex = 28;
this.toolTip1.SetToolTip(this.numericUpDownTightenStopPercent, "Adjust the trailing stop amount by this percent if the price continues to increas" +
        "e (long position) or decrease (short position) by the Price Increase Adjust %.");
this.numericUpDownTightenStopPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownPriceIncreaseAdjustPercent
// 
this.numericUpDownPriceIncreaseAdjustPercent.DecimalPlaces = 1;
this.numericUpDownPriceIncreaseAdjustPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownPriceIncreaseAdjustPercent.Location = new System.Drawing.Point(15, 73);
this.numericUpDownPriceIncreaseAdjustPercent.Name = "numericUpDownPriceIncreaseAdjustPercent";
this.numericUpDownPriceIncreaseAdjustPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownPriceIncreaseAdjustPercent.TabIndex = 27;
this.toolTip1.SetToolTip(this.numericUpDownPriceIncreaseAdjustPercent, "If the price continues to increase (long position) or decrease (short position) " +
        "this percent, then the trailing stop will be decreased by the Tighten Stop %.");
this.numericUpDownPriceIncreaseAdjustPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownInitialStopPercent
// 
this.numericUpDownInitialStopPercent.DecimalPlaces = 1;
this.numericUpDownInitialStopPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownInitialStopPercent.Location = new System.Drawing.Point(212, 29);
this.numericUpDownInitialStopPercent.Name = "numericUpDownInitialStopPercent";
this.numericUpDownInitialStopPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownInitialStopPercent.TabIndex = 26;
this.toolTip1.SetToolTip(this.numericUpDownInitialStopPercent, resources.GetString("numericUpDownInitialStopPercent.ToolTip"));
this.numericUpDownInitialStopPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// label27
// 
this.label27.AutoSize = true;
this.label27.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label27.ForeColor = System.Drawing.Color.RoyalBlue;
this.label27.Location = new System.Drawing.Point(209, 144);
this.label27.Name = "label27";
this.label27.Size = new System.Drawing.Size(91, 13);
this.label27.TabIndex = 25;
this.label27.Text = "Reverse Times";
// 
// label26
// 
this.label26.AutoSize = true;
this.label26.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label26.ForeColor = System.Drawing.Color.RoyalBlue;
this.label26.Location = new System.Drawing.Point(12, 232);
this.label26.Name = "label26";
this.label26.Size = new System.Drawing.Size(134, 13);
this.label26.TabIndex = 24;
this.label26.Text = "Re-Entry Above Exit %";
// 
// label25
// 
this.label25.AutoSize = true;
this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label25.ForeColor = System.Drawing.Color.RoyalBlue;
this.label25.Location = new System.Drawing.Point(209, 187);
this.label25.Name = "label25";
this.label25.Size = new System.Drawing.Size(99, 13);
this.label25.TabIndex = 23;
this.label25.Text = "Stop Pullback %";
// 
// label24
// 
this.label24.AutoSize = true;
this.label24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label24.ForeColor = System.Drawing.Color.RoyalBlue;
this.label24.Location = new System.Drawing.Point(12, 187);
this.label24.Name = "label24";
this.label24.Size = new System.Drawing.Size(132, 13);
this.label24.TabIndex = 22;
this.label24.Text = "Stop Symbol Positions";
// 
// label23
// 
this.label23.AutoSize = true;
this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label23.ForeColor = System.Drawing.Color.RoyalBlue;
this.label23.Location = new System.Drawing.Point(12, 102);
this.label23.Name = "label23";
this.label23.Size = new System.Drawing.Size(98, 13);
this.label23.TabIndex = 21;
this.label23.Text = "Minimum Stop %";
// 
// label22
// 
this.label22.AutoSize = true;
this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label22.ForeColor = System.Drawing.Color.RoyalBlue;
this.label22.Location = new System.Drawing.Point(209, 57);
this.label22.Name = "label22";
this.label22.Size = new System.Drawing.Size(93, 13);
this.label22.TabIndex = 20;
this.label22.Text = "Tighten Stop %";
// 
// labelPriceIncreaseAdjustPercent
// 
this.labelPriceIncreaseAdjustPercent.AutoSize = true;
this.labelPriceIncreaseAdjustPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelPriceIncreaseAdjustPercent.ForeColor = System.Drawing.Color.RoyalBlue;
this.labelPriceIncreaseAdjustPercent.Location = new System.Drawing.Point(12, 57);
this.labelPriceIncreaseAdjustPercent.Name = "labelPriceIncreaseAdjustPercent";
this.labelPriceIncreaseAdjustPercent.Size = new System.Drawing.Size(141, 13);
this.labelPriceIncreaseAdjustPercent.TabIndex = 19;
this.labelPriceIncreaseAdjustPercent.Text = "Price Increase Adjust %";
// 
// label20
// 
this.label20.AutoSize = true;
this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label20.ForeColor = System.Drawing.Color.RoyalBlue;
this.label20.Location = new System.Drawing.Point(209, 13);
this.label20.Name = "label20";
this.label20.Size = new System.Drawing.Size(81, 13);
this.label20.TabIndex = 18;
this.label20.Text = "Initial Stop %";
// 
// numericUpDownPriceIncreaseActivationPercent
// 
this.numericUpDownPriceIncreaseActivationPercent.DecimalPlaces = 1;
this.numericUpDownPriceIncreaseActivationPercent.Increment = new decimal(new int[] {
1,
0,
0,
65536});
this.numericUpDownPriceIncreaseActivationPercent.Location = new System.Drawing.Point(15, 29);
this.numericUpDownPriceIncreaseActivationPercent.Name = "numericUpDownPriceIncreaseActivationPercent";
this.numericUpDownPriceIncreaseActivationPercent.Size = new System.Drawing.Size(126, 20);
this.numericUpDownPriceIncreaseActivationPercent.TabIndex = 17;
this.toolTip1.SetToolTip(this.numericUpDownPriceIncreaseActivationPercent, "Trailing stop will be activated when price increases (long position) or decrease" +
        "s (short position) this percent from the entry price.");
this.numericUpDownPriceIncreaseActivationPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// labelPriceIncreaseActivationPercent
// 
this.labelPriceIncreaseActivationPercent.AutoSize = true;
this.labelPriceIncreaseActivationPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelPriceIncreaseActivationPercent.ForeColor = System.Drawing.Color.RoyalBlue;
this.labelPriceIncreaseActivationPercent.Location = new System.Drawing.Point(12, 13);
this.labelPriceIncreaseActivationPercent.Name = "labelPriceIncreaseActivationPercent";
this.labelPriceIncreaseActivationPercent.Size = new System.Drawing.Size(163, 13);
this.labelPriceIncreaseActivationPercent.TabIndex = 16;
this.labelPriceIncreaseActivationPercent.Text = "Price Increase Activation %";
// 
// tabPageTimeDecay
// 
this.tabPageTimeDecay.Controls.Add(this.numericUpDownTimeDecayExitRequiredGainDollars);
this.tabPageTimeDecay.Controls.Add(this.label38);
this.tabPageTimeDecay.Controls.Add(this.numericUpDownTimeDecayExitPromptTimeoutSeconds);
this.tabPageTimeDecay.Controls.Add(this.label37);
this.tabPageTimeDecay.Controls.Add(this.numericUpDownTimeDecayExitReentryTimeoutMinutes);
this.tabPageTimeDecay.Controls.Add(this.label36);
this.tabPageTimeDecay.Controls.Add(this.numericUpDownTimeDecayExitRequiredGainPercent);
this.tabPageTimeDecay.Controls.Add(this.label35);
this.tabPageTimeDecay.Controls.Add(this.numericUpDownTimeDecayExitAfterMinutes);
this.tabPageTimeDecay.Controls.Add(this.label34);
this.tabPageTimeDecay.Location = new System.Drawing.Point(4, 22);
this.tabPageTimeDecay.Name = "tabPageTimeDecay";
this.tabPageTimeDecay.Size = new System.Drawing.Size(376, 279);
this.tabPageTimeDecay.TabIndex = 3;
this.tabPageTimeDecay.Text = "Evaluation Time";
this.tabPageTimeDecay.UseVisualStyleBackColor = true;
// 
// numericUpDownTimeDecayExitRequiredGainDollars
// 
this.numericUpDownTimeDecayExitRequiredGainDollars.DecimalPlaces = 2;
this.numericUpDownTimeDecayExitRequiredGainDollars.Location = new System.Drawing.Point(211, 81);
this.numericUpDownTimeDecayExitRequiredGainDollars.Maximum = new decimal(new int[] {
100000,
0,
0,
0});
this.numericUpDownTimeDecayExitRequiredGainDollars.Name = "numericUpDownTimeDecayExitRequiredGainDollars";
this.numericUpDownTimeDecayExitRequiredGainDollars.Size = new System.Drawing.Size(125, 20);
this.numericUpDownTimeDecayExitRequiredGainDollars.TabIndex = 31;
this.toolTip1.SetToolTip(this.numericUpDownTimeDecayExitRequiredGainDollars, "Dollars a position must gain to not exit after configured minutes.");
// 
// label38
// 
this.label38.AutoSize = true;
this.label38.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label38.ForeColor = System.Drawing.Color.RoyalBlue;
this.label38.Location = new System.Drawing.Point(208, 62);
this.label38.Name = "label38";
this.label38.Size = new System.Drawing.Size(96, 13);
this.label38.TabIndex = 30;
this.label38.Text = "Minimum Gain $";
// 
// numericUpDownTimeDecayExitPromptTimeoutSeconds
// 
this.numericUpDownTimeDecayExitPromptTimeoutSeconds.Location = new System.Drawing.Point(17, 171);
this.numericUpDownTimeDecayExitPromptTimeoutSeconds.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownTimeDecayExitPromptTimeoutSeconds.Name = "numericUpDownTimeDecayExitPromptTimeoutSeconds";
this.numericUpDownTimeDecayExitPromptTimeoutSeconds.Size = new System.Drawing.Size(125, 20);
this.numericUpDownTimeDecayExitPromptTimeoutSeconds.TabIndex = 29;
this.toolTip1.SetToolTip(this.numericUpDownTimeDecayExitPromptTimeoutSeconds, "Number of seconds to display exit prompt before exiting automatically.");
// 
// label37
// 
this.label37.AutoSize = true;
this.label37.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label37.ForeColor = System.Drawing.Color.RoyalBlue;
this.label37.Location = new System.Drawing.Point(14, 155);
this.label37.Name = "label37";
this.label37.Size = new System.Drawing.Size(173, 13);
this.label37.TabIndex = 28;
this.label37.Text = "Exit Prompt Timeout Seconds";
// 
// numericUpDownTimeDecayExitReentryTimeoutMinutes
// 
this.numericUpDownTimeDecayExitReentryTimeoutMinutes.Location = new System.Drawing.Point(17, 125);
this.numericUpDownTimeDecayExitReentryTimeoutMinutes.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownTimeDecayExitReentryTimeoutMinutes.Name = "numericUpDownTimeDecayExitReentryTimeoutMinutes";
this.numericUpDownTimeDecayExitReentryTimeoutMinutes.Size = new System.Drawing.Size(125, 20);
this.numericUpDownTimeDecayExitReentryTimeoutMinutes.TabIndex = 27;
this.toolTip1.SetToolTip(this.numericUpDownTimeDecayExitReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position that exited on tim" +
        "e decay.");
// 
// label36
// 
this.label36.AutoSize = true;
this.label36.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label36.ForeColor = System.Drawing.Color.RoyalBlue;
this.label36.Location = new System.Drawing.Point(14, 109);
this.label36.Name = "label36";
this.label36.Size = new System.Drawing.Size(153, 13);
this.label36.TabIndex = 26;
this.label36.Text = "Re-Entry Timeout Minutes";
// 
// numericUpDownTimeDecayExitRequiredGainPercent
// 
this.numericUpDownTimeDecayExitRequiredGainPercent.DecimalPlaces = 1;
this.numericUpDownTimeDecayExitRequiredGainPercent.Location = new System.Drawing.Point(17, 80);
this.numericUpDownTimeDecayExitRequiredGainPercent.Name = "numericUpDownTimeDecayExitRequiredGainPercent";
this.numericUpDownTimeDecayExitRequiredGainPercent.Size = new System.Drawing.Size(125, 20);
this.numericUpDownTimeDecayExitRequiredGainPercent.TabIndex = 25;
this.toolTip1.SetToolTip(this.numericUpDownTimeDecayExitRequiredGainPercent, "Percent a position must gain to not exit after configured minutes.");
// 
// label35
// 
this.label35.AutoSize = true;
this.label35.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label35.ForeColor = System.Drawing.Color.RoyalBlue;
this.label35.Location = new System.Drawing.Point(14, 61);
this.label35.Name = "label35";
this.label35.Size = new System.Drawing.Size(98, 13);
this.label35.TabIndex = 24;
this.label35.Text = "Minimum Gain %";
// 
// numericUpDownTimeDecayExitAfterMinutes
// 
this.numericUpDownTimeDecayExitAfterMinutes.Location = new System.Drawing.Point(17, 31);
this.numericUpDownTimeDecayExitAfterMinutes.Maximum = new decimal(new int[] {
1000,
0,
0,
0});
this.numericUpDownTimeDecayExitAfterMinutes.Name = "numericUpDownTimeDecayExitAfterMinutes";
this.numericUpDownTimeDecayExitAfterMinutes.Size = new System.Drawing.Size(125, 20);
this.numericUpDownTimeDecayExitAfterMinutes.TabIndex = 23;
this.toolTip1.SetToolTip(this.numericUpDownTimeDecayExitAfterMinutes, "Number of minutes to wait before exiting a position that hasn\'t gained the config" +
        "ured percent.");
// 
// label34
// 
this.label34.AutoSize = true;
this.label34.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label34.ForeColor = System.Drawing.Color.RoyalBlue;
this.label34.Location = new System.Drawing.Point(14, 15);
this.label34.Name = "label34";
this.label34.Size = new System.Drawing.Size(156, 13);
this.label34.TabIndex = 22;
this.label34.Text = "Exit Position After Minutes";
// 
// textBoxConfig
// 
this.textBoxConfig.Location = new System.Drawing.Point(14, 583);
this.textBoxConfig.Multiline = true;
this.textBoxConfig.Name = "textBoxConfig";
this.textBoxConfig.ReadOnly = true;
this.textBoxConfig.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
this.textBoxConfig.Size = new System.Drawing.Size(402, 65);
this.textBoxConfig.TabIndex = 26;
this.textBoxConfig.Visible = false;
// 
// buttonCancel
// 
this.buttonCancel.Location = new System.Drawing.Point(273, 589);
this.buttonCancel.Name = "buttonCancel";
this.buttonCancel.Size = new System.Drawing.Size(75, 23);
this.buttonCancel.TabIndex = 28;
this.buttonCancel.Text = "Cancel";
this.buttonCancel.UseVisualStyleBackColor = true;
this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
// 
// checkBoxRaceDefault
// 
this.checkBoxRaceDefault.AutoSize = true;
this.checkBoxRaceDefault.Enabled = false;
this.checkBoxRaceDefault.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxRaceDefault.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxRaceDefault.Location = new System.Drawing.Point(15, 272);
this.checkBoxRaceDefault.Name = "checkBoxRaceDefault";
this.checkBoxRaceDefault.Size = new System.Drawing.Size(101, 17);
this.checkBoxRaceDefault.TabIndex = 39;
this.checkBoxRaceDefault.Text = "Race Default";
this.toolTip1.SetToolTip(this.checkBoxRaceDefault, "Race Default.");
this.checkBoxRaceDefault.UseVisualStyleBackColor = true;
// 
// checkBoxUseRaceForExits
// 
this.checkBoxUseRaceForExits.AutoSize = true;
this.checkBoxUseRaceForExits.Enabled = false;
this.checkBoxUseRaceForExits.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxUseRaceForExits.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxUseRaceForExits.Location = new System.Drawing.Point(197, 256);
this.checkBoxUseRaceForExits.Name = "checkBoxUseRaceForExits";
this.checkBoxUseRaceForExits.Size = new System.Drawing.Size(132, 17);
this.checkBoxUseRaceForExits.TabIndex = 38;
this.checkBoxUseRaceForExits.Text = "Use Race for Exits";
this.toolTip1.SetToolTip(this.checkBoxUseRaceForExits, "Use Race for Position Exits.");
this.checkBoxUseRaceForExits.UseVisualStyleBackColor = true;
// 
// checkBoxUseRaceForEntries
// 
this.checkBoxUseRaceForEntries.AutoSize = true;
this.checkBoxUseRaceForEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxUseRaceForEntries.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxUseRaceForEntries.Location = new System.Drawing.Point(15, 256);
this.checkBoxUseRaceForEntries.Name = "checkBoxUseRaceForEntries";
this.checkBoxUseRaceForEntries.Size = new System.Drawing.Size(144, 17);
this.checkBoxUseRaceForEntries.TabIndex = 37;
this.checkBoxUseRaceForEntries.Text = "Use Race for Entries";
this.toolTip1.SetToolTip(this.checkBoxUseRaceForEntries, "Use Race for Position Entry.");
this.checkBoxUseRaceForEntries.UseVisualStyleBackColor = true;
this.checkBoxUseRaceForEntries.CheckedChanged += new System.EventHandler(this.checkBoxUseRaceForEntries_CheckedChanged);
// 
// checkBoxUseAlertsForEntries
// 
this.checkBoxUseAlertsForEntries.AutoSize = true;
this.checkBoxUseAlertsForEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxUseAlertsForEntries.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxUseAlertsForEntries.Location = new System.Drawing.Point(197, 240);
this.checkBoxUseAlertsForEntries.Name = "checkBoxUseAlertsForEntries";
this.checkBoxUseAlertsForEntries.Size = new System.Drawing.Size(146, 17);
this.checkBoxUseAlertsForEntries.TabIndex = 36;
this.checkBoxUseAlertsForEntries.Text = "Use Alerts for Entries";
this.toolTip1.SetToolTip(this.checkBoxUseAlertsForEntries, "Automatically Add Manual Positions to the Money Machine session.");
this.checkBoxUseAlertsForEntries.UseVisualStyleBackColor = true;
this.checkBoxUseAlertsForEntries.CheckedChanged += new System.EventHandler(this.checkBoxUseAlertsForEntries_CheckedChanged);
// 
// numericUpDownMinimumVolumeToday
// 
this.numericUpDownMinimumVolumeToday.Location = new System.Drawing.Point(15, 98);
this.numericUpDownMinimumVolumeToday.Maximum = new decimal(new int[] {
999999999,
0,
0,
0});
this.numericUpDownMinimumVolumeToday.Name = "numericUpDownMinimumVolumeToday";
this.numericUpDownMinimumVolumeToday.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMinimumVolumeToday.TabIndex = 34;
this.toolTip1.SetToolTip(this.numericUpDownMinimumVolumeToday, "Minimum price for strategy. Leave zero to ignore.");
this.numericUpDownMinimumVolumeToday.ValueChanged += new System.EventHandler(this.numericUpDownMinimumVolumeToday_ValueChanged);
this.numericUpDownMinimumVolumeToday.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownMaximumSpread
// 
this.numericUpDownMaximumSpread.Location = new System.Drawing.Point(197, 98);
this.numericUpDownMaximumSpread.Maximum = new decimal(new int[] {
100000,
0,
0,
0});
this.numericUpDownMaximumSpread.Name = "numericUpDownMaximumSpread";
this.numericUpDownMaximumSpread.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMaximumSpread.TabIndex = 35;
this.toolTip1.SetToolTip(this.numericUpDownMaximumSpread, "Maximum price for strategy. Leave zero to ignore.");
this.numericUpDownMaximumSpread.ValueChanged += new System.EventHandler(this.numericUpDownMaximumSpread_ValueChanged);
this.numericUpDownMaximumSpread.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// checkBoxUsePriceAlertsForEntries
// 
this.checkBoxUsePriceAlertsForEntries.AutoSize = true;
this.checkBoxUsePriceAlertsForEntries.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxUsePriceAlertsForEntries.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxUsePriceAlertsForEntries.Location = new System.Drawing.Point(15, 240);
this.checkBoxUsePriceAlertsForEntries.Name = "checkBoxUsePriceAlertsForEntries";
this.checkBoxUsePriceAlertsForEntries.Size = new System.Drawing.Size(179, 17);
this.checkBoxUsePriceAlertsForEntries.TabIndex = 31;
this.checkBoxUsePriceAlertsForEntries.Text = "Use Price Alerts for Entries";
this.toolTip1.SetToolTip(this.checkBoxUsePriceAlertsForEntries, "Automatically Add Manual Positions to the Money Machine session.");
this.checkBoxUsePriceAlertsForEntries.UseVisualStyleBackColor = true;
this.checkBoxUsePriceAlertsForEntries.CheckedChanged += new System.EventHandler(this.checkBoxUsePriceAlertsForEntries_CheckedChanged);
// 
// checkBoxAutoAddManualPositions
// 
this.checkBoxAutoAddManualPositions.AutoSize = true;
this.checkBoxAutoAddManualPositions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxAutoAddManualPositions.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxAutoAddManualPositions.Location = new System.Drawing.Point(197, 288);
this.checkBoxAutoAddManualPositions.Name = "checkBoxAutoAddManualPositions";
this.checkBoxAutoAddManualPositions.Size = new System.Drawing.Size(178, 17);
this.checkBoxAutoAddManualPositions.TabIndex = 30;
this.checkBoxAutoAddManualPositions.Text = "Auto Add Manual Positions";
this.toolTip1.SetToolTip(this.checkBoxAutoAddManualPositions, "Automatically Add Manual Positions to the Money Machine session.");
this.checkBoxAutoAddManualPositions.UseVisualStyleBackColor = true;
// 
// numericUpDownMaxSymbolPositions
// 
this.numericUpDownMaxSymbolPositions.Location = new System.Drawing.Point(15, 20);
this.numericUpDownMaxSymbolPositions.Name = "numericUpDownMaxSymbolPositions";
this.numericUpDownMaxSymbolPositions.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMaxSymbolPositions.TabIndex = 9;
this.toolTip1.SetToolTip(this.numericUpDownMaxSymbolPositions, "Maximum number of symbol positions to create.");
this.numericUpDownMaxSymbolPositions.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownEntrySymbolPositions
// 
this.numericUpDownEntrySymbolPositions.Location = new System.Drawing.Point(197, 20);
this.numericUpDownEntrySymbolPositions.Name = "numericUpDownEntrySymbolPositions";
this.numericUpDownEntrySymbolPositions.Size = new System.Drawing.Size(126, 20);
this.numericUpDownEntrySymbolPositions.TabIndex = 8;
this.toolTip1.SetToolTip(this.numericUpDownEntrySymbolPositions, "Number of symbols to create positions for when not in TI Wave mode. These are in" +
        "itially the first symbols returned using the selected strategy.");
this.numericUpDownEntrySymbolPositions.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownMinimumPrice
// 
this.numericUpDownMinimumPrice.DecimalPlaces = 2;
this.numericUpDownMinimumPrice.Location = new System.Drawing.Point(15, 59);
this.numericUpDownMinimumPrice.Maximum = new decimal(new int[] {
100000,
0,
0,
0});
this.numericUpDownMinimumPrice.Name = "numericUpDownMinimumPrice";
this.numericUpDownMinimumPrice.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMinimumPrice.TabIndex = 14;
this.toolTip1.SetToolTip(this.numericUpDownMinimumPrice, "Minimum price for strategy. Leave zero to ignore.");
this.numericUpDownMinimumPrice.ValueChanged += new System.EventHandler(this.numericUpDownMinimumPrice_ValueChanged);
this.numericUpDownMinimumPrice.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownMaximumPrice
// 
this.numericUpDownMaximumPrice.DecimalPlaces = 2;
this.numericUpDownMaximumPrice.Location = new System.Drawing.Point(197, 59);
this.numericUpDownMaximumPrice.Maximum = new decimal(new int[] {
100000,
0,
0,
0});
this.numericUpDownMaximumPrice.Name = "numericUpDownMaximumPrice";
this.numericUpDownMaximumPrice.Size = new System.Drawing.Size(126, 20);
this.numericUpDownMaximumPrice.TabIndex = 15;
this.toolTip1.SetToolTip(this.numericUpDownMaximumPrice, "Maximum price for strategy. Leave zero to ignore.");
this.numericUpDownMaximumPrice.ValueChanged += new System.EventHandler(this.numericUpDownMaximumPrice_ValueChanged);
this.numericUpDownMaximumPrice.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// comboBoxPositionSizing
// 
this.comboBoxPositionSizing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxPositionSizing.FormattingEnabled = true;
this.comboBoxPositionSizing.Items.AddRange(new object[] {
"Dollars",
"Shares"});
this.comboBoxPositionSizing.Location = new System.Drawing.Point(197, 136);
this.comboBoxPositionSizing.Name = "comboBoxPositionSizing";
this.comboBoxPositionSizing.Size = new System.Drawing.Size(126, 21);
this.comboBoxPositionSizing.TabIndex = 21;
this.toolTip1.SetToolTip(this.comboBoxPositionSizing, "Create symbol postions based on total dollar amount of all shares or number of sh" +
        "ares.");
// 
// numericUpDownPositionSize
// 
this.numericUpDownPositionSize.Location = new System.Drawing.Point(15, 137);
this.numericUpDownPositionSize.Maximum = new decimal(new int[] {
10000000,
0,
0,
0});
this.numericUpDownPositionSize.Name = "numericUpDownPositionSize";
this.numericUpDownPositionSize.Size = new System.Drawing.Size(126, 20);
this.numericUpDownPositionSize.TabIndex = 22;
this.toolTip1.SetToolTip(this.numericUpDownPositionSize, "Position size in dollars/shares.");
this.numericUpDownPositionSize.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// checkBoxExitPositionsOnStop
// 
this.checkBoxExitPositionsOnStop.AutoSize = true;
this.checkBoxExitPositionsOnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxExitPositionsOnStop.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxExitPositionsOnStop.Location = new System.Drawing.Point(197, 217);
this.checkBoxExitPositionsOnStop.Name = "checkBoxExitPositionsOnStop";
this.checkBoxExitPositionsOnStop.Size = new System.Drawing.Size(150, 17);
this.checkBoxExitPositionsOnStop.TabIndex = 29;
this.checkBoxExitPositionsOnStop.Text = "Exit Positions on Stop";
this.toolTip1.SetToolTip(this.checkBoxExitPositionsOnStop, "Exit Money Machine positions on stop.");
this.checkBoxExitPositionsOnStop.UseVisualStyleBackColor = true;
// 
// comboBoxTradeDirection
// 
this.comboBoxTradeDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxTradeDirection.FormattingEnabled = true;
this.comboBoxTradeDirection.Items.AddRange(new object[] {
"Long",
"Short"});
this.comboBoxTradeDirection.Location = new System.Drawing.Point(15, 175);
this.comboBoxTradeDirection.Name = "comboBoxTradeDirection";
this.comboBoxTradeDirection.Size = new System.Drawing.Size(126, 21);
this.comboBoxTradeDirection.TabIndex = 23;
this.toolTip1.SetToolTip(this.comboBoxTradeDirection, "Set trade direction based on Strategy, Long, or Short trades.");
this.comboBoxTradeDirection.SelectedIndexChanged += new System.EventHandler(this.comboBoxTradeDirection_SelectedIndexChanged);
// 
// comboBoxTradeInitiation
// 
this.comboBoxTradeInitiation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxTradeInitiation.FormattingEnabled = true;
this.comboBoxTradeInitiation.Items.AddRange(new object[] {
"Market"});
this.comboBoxTradeInitiation.Location = new System.Drawing.Point(197, 175);
this.comboBoxTradeInitiation.Name = "comboBoxTradeInitiation";
this.comboBoxTradeInitiation.Size = new System.Drawing.Size(126, 21);
this.comboBoxTradeInitiation.TabIndex = 24;
this.toolTip1.SetToolTip(this.comboBoxTradeInitiation, "Create market orders.");
// 
// checkBoxUseTradeWave
// 
this.checkBoxUseTradeWave.AutoSize = true;
this.checkBoxUseTradeWave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxUseTradeWave.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxUseTradeWave.Location = new System.Drawing.Point(15, 288);
this.checkBoxUseTradeWave.Name = "checkBoxUseTradeWave";
this.checkBoxUseTradeWave.Size = new System.Drawing.Size(101, 17);
this.checkBoxUseTradeWave.TabIndex = 25;
this.checkBoxUseTradeWave.Text = "Use TI Wave";
this.toolTip1.SetToolTip(this.checkBoxUseTradeWave, "Use the TI Wave service for trade entries and exits.");
this.checkBoxUseTradeWave.UseVisualStyleBackColor = true;
this.checkBoxUseTradeWave.CheckedChanged += new System.EventHandler(this.checkBoxUseTradeWave_CheckedChanged);
// 
// numericUpDownManualExitReentryTimeoutMinutes
// 
this.numericUpDownManualExitReentryTimeoutMinutes.Location = new System.Drawing.Point(16, 215);
this.numericUpDownManualExitReentryTimeoutMinutes.Name = "numericUpDownManualExitReentryTimeoutMinutes";
this.numericUpDownManualExitReentryTimeoutMinutes.Size = new System.Drawing.Size(125, 20);
this.numericUpDownManualExitReentryTimeoutMinutes.TabIndex = 11;
this.toolTip1.SetToolTip(this.numericUpDownManualExitReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position that was manually" +
        " exited.");
this.numericUpDownManualExitReentryTimeoutMinutes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownTradeWaveReentryTimeoutMinutes
// 
this.numericUpDownTradeWaveReentryTimeoutMinutes.Location = new System.Drawing.Point(326, 209);
this.numericUpDownTradeWaveReentryTimeoutMinutes.Name = "numericUpDownTradeWaveReentryTimeoutMinutes";
this.numericUpDownTradeWaveReentryTimeoutMinutes.Size = new System.Drawing.Size(52, 20);
this.numericUpDownTradeWaveReentryTimeoutMinutes.TabIndex = 35;
this.toolTip1.SetToolTip(this.numericUpDownTradeWaveReentryTimeoutMinutes, "Number of minutes to wait before re-entering a symbol position.");
this.numericUpDownTradeWaveReentryTimeoutMinutes.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// comboBoxTradeWaveTimeFrame
// 
this.comboBoxTradeWaveTimeFrame.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxTradeWaveTimeFrame.FormattingEnabled = true;
this.comboBoxTradeWaveTimeFrame.Items.AddRange(new object[] {
"1m",
"2m",
"3m",
"5m",
"10m",
"15m",
"30m",
"60m",
"Day",
"Week",
"Month"});
this.comboBoxTradeWaveTimeFrame.Location = new System.Drawing.Point(8, 30);
this.comboBoxTradeWaveTimeFrame.Name = "comboBoxTradeWaveTimeFrame";
this.comboBoxTradeWaveTimeFrame.Size = new System.Drawing.Size(126, 21);
this.comboBoxTradeWaveTimeFrame.TabIndex = 25;
this.toolTip1.SetToolTip(this.comboBoxTradeWaveTimeFrame, "Time frame based on candles.");
// 
// numericUpDownExcludeDistanceBetweenBands
// 
this.numericUpDownExcludeDistanceBetweenBands.DecimalPlaces = 3;
this.numericUpDownExcludeDistanceBetweenBands.Increment = new decimal(new int[] {
5,
0,
0,
196608});
this.numericUpDownExcludeDistanceBetweenBands.Location = new System.Drawing.Point(326, 132);
this.numericUpDownExcludeDistanceBetweenBands.Name = "numericUpDownExcludeDistanceBetweenBands";
this.numericUpDownExcludeDistanceBetweenBands.Size = new System.Drawing.Size(52, 20);
this.numericUpDownExcludeDistanceBetweenBands.TabIndex = 31;
this.toolTip1.SetToolTip(this.numericUpDownExcludeDistanceBetweenBands, "Exclude when distance between wave bands is less than this amount. Leave zero to" +
        " disable.");
this.numericUpDownExcludeDistanceBetweenBands.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// numericUpDownExcludeDistanceAboveTopPercent
// 
this.numericUpDownExcludeDistanceAboveTopPercent.DecimalPlaces = 1;
this.numericUpDownExcludeDistanceAboveTopPercent.Location = new System.Drawing.Point(326, 105);
this.numericUpDownExcludeDistanceAboveTopPercent.Name = "numericUpDownExcludeDistanceAboveTopPercent";
this.numericUpDownExcludeDistanceAboveTopPercent.Size = new System.Drawing.Size(52, 20);
this.numericUpDownExcludeDistanceAboveTopPercent.TabIndex = 30;
this.toolTip1.SetToolTip(this.numericUpDownExcludeDistanceAboveTopPercent, "Exclude when candle distance is greater than this percent from the wave. Leave z" +
        "ero to disable.");
this.numericUpDownExcludeDistanceAboveTopPercent.Validating += new System.ComponentModel.CancelEventHandler(this.NumericUpDown_Validating);
// 
// checkBoxTradeWaveCloseAboveTop
// 
this.checkBoxTradeWaveCloseAboveTop.AutoSize = true;
this.checkBoxTradeWaveCloseAboveTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxTradeWaveCloseAboveTop.Location = new System.Drawing.Point(12, 85);
this.checkBoxTradeWaveCloseAboveTop.Name = "checkBoxTradeWaveCloseAboveTop";
this.checkBoxTradeWaveCloseAboveTop.Size = new System.Drawing.Size(123, 17);
this.checkBoxTradeWaveCloseAboveTop.TabIndex = 26;
this.checkBoxTradeWaveCloseAboveTop.Text = "Close Above Top";
this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseAboveTop, "Candle closes above the top of the wave for entries.");
this.checkBoxTradeWaveCloseAboveTop.UseVisualStyleBackColor = true;
this.checkBoxTradeWaveCloseAboveTop.CheckedChanged += new System.EventHandler(this.checkBoxTradeWaveCloseAboveTop_CheckedChanged);
// 
// checkBoxTradeWaveCloseBelowBottom
// 
this.checkBoxTradeWaveCloseBelowBottom.AutoSize = true;
this.checkBoxTradeWaveCloseBelowBottom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxTradeWaveCloseBelowBottom.Location = new System.Drawing.Point(160, 187);
this.checkBoxTradeWaveCloseBelowBottom.Name = "checkBoxTradeWaveCloseBelowBottom";
this.checkBoxTradeWaveCloseBelowBottom.Size = new System.Drawing.Size(138, 17);
this.checkBoxTradeWaveCloseBelowBottom.TabIndex = 29;
this.checkBoxTradeWaveCloseBelowBottom.Text = "Close Below Bottom";
this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseBelowBottom, "Candle closes below the bottom of the wave for exits.");
this.checkBoxTradeWaveCloseBelowBottom.UseVisualStyleBackColor = true;
this.checkBoxTradeWaveCloseBelowBottom.CheckedChanged += new System.EventHandler(this.checkBoxTradeWaveCloseBelowBottom_CheckedChanged);
// 
// checkBoxTradeWaveCloseAboveBottom
// 
this.checkBoxTradeWaveCloseAboveBottom.AutoSize = true;
this.checkBoxTradeWaveCloseAboveBottom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxTradeWaveCloseAboveBottom.Location = new System.Drawing.Point(160, 84);
this.checkBoxTradeWaveCloseAboveBottom.Name = "checkBoxTradeWaveCloseAboveBottom";
this.checkBoxTradeWaveCloseAboveBottom.Size = new System.Drawing.Size(140, 17);
this.checkBoxTradeWaveCloseAboveBottom.TabIndex = 27;
this.checkBoxTradeWaveCloseAboveBottom.Text = "Close Above Bottom";
this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseAboveBottom, "Candle closes above the bottom of the wave for entries.");
this.checkBoxTradeWaveCloseAboveBottom.UseVisualStyleBackColor = true;
this.checkBoxTradeWaveCloseAboveBottom.CheckedChanged += new System.EventHandler(this.checkBoxTradeWaveCloseAboveBottom_CheckedChanged);
// 
// checkBoxTradeWaveCloseBelowTop
// 
this.checkBoxTradeWaveCloseBelowTop.AutoSize = true;
this.checkBoxTradeWaveCloseBelowTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxTradeWaveCloseBelowTop.Location = new System.Drawing.Point(11, 188);
this.checkBoxTradeWaveCloseBelowTop.Name = "checkBoxTradeWaveCloseBelowTop";
this.checkBoxTradeWaveCloseBelowTop.Size = new System.Drawing.Size(121, 17);
this.checkBoxTradeWaveCloseBelowTop.TabIndex = 28;
this.checkBoxTradeWaveCloseBelowTop.Text = "Close Below Top";
this.toolTip1.SetToolTip(this.checkBoxTradeWaveCloseBelowTop, "Candle closes below the top of the wave for exits.");
this.checkBoxTradeWaveCloseBelowTop.UseVisualStyleBackColor = true;
this.checkBoxTradeWaveCloseBelowTop.CheckedChanged += new System.EventHandler(this.checkBoxTradeWaveCloseBelowTop_CheckedChanged);
// 
// comboBoxFilterCode
// 
this.comboBoxFilterCode.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.comboBoxFilterCode.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.comboBoxFilterCode.FormattingEnabled = true;
this.comboBoxFilterCode.Location = new System.Drawing.Point(8, 23);
this.comboBoxFilterCode.Name = "comboBoxFilterCode";
this.comboBoxFilterCode.Size = new System.Drawing.Size(182, 21);
this.comboBoxFilterCode.TabIndex = 5;
this.toolTip1.SetToolTip(this.comboBoxFilterCode, "Filter code to use in strategy for symbol sorting.");
// 
// comboBoxStrategy
// 
this.comboBoxStrategy.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.comboBoxStrategy.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.comboBoxStrategy.FormattingEnabled = true;
this.comboBoxStrategy.Location = new System.Drawing.Point(8, 23);
this.comboBoxStrategy.Name = "comboBoxStrategy";
this.comboBoxStrategy.Size = new System.Drawing.Size(182, 21);
this.comboBoxStrategy.TabIndex = 3;
this.toolTip1.SetToolTip(this.comboBoxStrategy, "Toplist strategy for symbols to consider as positions.");
this.comboBoxStrategy.SelectedIndexChanged += new System.EventHandler(this.comboBoxStrategy_SelectedIndexChanged);
// 
// comboBoxActiveAccount
// 
this.comboBoxActiveAccount.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.comboBoxActiveAccount.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.comboBoxActiveAccount.FormattingEnabled = true;
this.comboBoxActiveAccount.Location = new System.Drawing.Point(8, 23);
this.comboBoxActiveAccount.Name = "comboBoxActiveAccount";
this.comboBoxActiveAccount.Size = new System.Drawing.Size(182, 21);
this.comboBoxActiveAccount.TabIndex = 1;
this.toolTip1.SetToolTip(this.comboBoxActiveAccount, "The paper trading account to use for creating positions.");
// 
// checkBoxDefaultProfile
// 
this.checkBoxDefaultProfile.AutoSize = true;
this.checkBoxDefaultProfile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.checkBoxDefaultProfile.ForeColor = System.Drawing.SystemColors.ControlText;
this.checkBoxDefaultProfile.Location = new System.Drawing.Point(94, 6);
this.checkBoxDefaultProfile.Name = "checkBoxDefaultProfile";
this.checkBoxDefaultProfile.Size = new System.Drawing.Size(67, 17);
this.checkBoxDefaultProfile.TabIndex = 30;
this.checkBoxDefaultProfile.Text = "Default";
this.toolTip1.SetToolTip(this.checkBoxDefaultProfile, "Make this the default profile when saving.");
this.checkBoxDefaultProfile.UseVisualStyleBackColor = true;
// 
// comboBoxProfile
// 
this.comboBoxProfile.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.comboBoxProfile.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.comboBoxProfile.FormattingEnabled = true;
this.comboBoxProfile.Location = new System.Drawing.Point(8, 23);
this.comboBoxProfile.Name = "comboBoxProfile";
this.comboBoxProfile.Size = new System.Drawing.Size(182, 21);
this.comboBoxProfile.TabIndex = 34;
this.toolTip1.SetToolTip(this.comboBoxProfile, "The saved profile.");
this.comboBoxProfile.SelectedIndexChanged += new System.EventHandler(this.comboBoxProfile_SelectedIndexChanged);
// 
// buttonSaveProfile
// 
this.buttonSaveProfile.Location = new System.Drawing.Point(72, 589);
this.buttonSaveProfile.Name = "buttonSaveProfile";
this.buttonSaveProfile.Size = new System.Drawing.Size(75, 23);
this.buttonSaveProfile.TabIndex = 35;
this.buttonSaveProfile.Text = "Save Profile";
this.buttonSaveProfile.UseVisualStyleBackColor = true;
this.buttonSaveProfile.Click += new System.EventHandler(this.buttonSaveProfile_Click);
// 
// buttonSaveAsNewProfile
// 
this.buttonSaveAsNewProfile.Location = new System.Drawing.Point(153, 589);
this.buttonSaveAsNewProfile.Name = "buttonSaveAsNewProfile";
this.buttonSaveAsNewProfile.Size = new System.Drawing.Size(114, 23);
this.buttonSaveAsNewProfile.TabIndex = 36;
this.buttonSaveAsNewProfile.Text = "Save as New Profile";
this.buttonSaveAsNewProfile.UseVisualStyleBackColor = true;
this.buttonSaveAsNewProfile.Click += new System.EventHandler(this.buttonSaveAsNewProfile_Click);
// 
// contextMenuStripProfile
// 
this.contextMenuStripProfile.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
this.manageProfilesToolStripMenuItem});
this.contextMenuStripProfile.Name = "contextMenuStripProfile";
this.contextMenuStripProfile.ShowImageMargin = false;
this.contextMenuStripProfile.Size = new System.Drawing.Size(135, 26);
// 
// manageProfilesToolStripMenuItem
// 
this.manageProfilesToolStripMenuItem.Name = "manageProfilesToolStripMenuItem";
this.manageProfilesToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
this.manageProfilesToolStripMenuItem.Text = "Manage Profiles";
this.manageProfilesToolStripMenuItem.Click += new System.EventHandler(this.manageProfilesToolStripMenuItem_Click);
// 
// contextMenuStripStrategy
// 
this.contextMenuStripStrategy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
this.configureToolStripMenuItem,
this.pasteCollaborateToolStripMenuItem,
this.copyCollaborateToolStripMenuItem});
this.contextMenuStripStrategy.Name = "contextMenuStripStrategy";
this.contextMenuStripStrategy.ShowImageMargin = false;
this.contextMenuStripStrategy.Size = new System.Drawing.Size(142, 70);
// 
// configureToolStripMenuItem
// 
this.configureToolStripMenuItem.Name = "configureToolStripMenuItem";
this.configureToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
this.configureToolStripMenuItem.Text = "Configure";
this.configureToolStripMenuItem.Click += new System.EventHandler(this.configureToolStripMenuItem_Click);
// 
// pasteCollaborateToolStripMenuItem
// 
this.pasteCollaborateToolStripMenuItem.Name = "pasteCollaborateToolStripMenuItem";
this.pasteCollaborateToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
this.pasteCollaborateToolStripMenuItem.Text = "Paste Collaborate";
this.pasteCollaborateToolStripMenuItem.Click += new System.EventHandler(this.pasteCollaborateToolStripMenuItem_Click);
// 
// copyCollaborateToolStripMenuItem
// 
this.copyCollaborateToolStripMenuItem.Name = "copyCollaborateToolStripMenuItem";
this.copyCollaborateToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
this.copyCollaborateToolStripMenuItem.Text = "Copy Collaborate";
this.copyCollaborateToolStripMenuItem.Click += new System.EventHandler(this.copyCollaborateToolStripMenuItem_Click);
// 
// roundedPanelEntrySettings
// 
this.roundedPanelEntrySettings.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanelEntrySettings.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanelEntrySettings.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanelEntrySettings.BorderRadius = 5;
this.roundedPanelEntrySettings.BorderSize = 1;
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxRaceDefault);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxUseRaceForExits);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxUseRaceForEntries);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxUseAlertsForEntries);
this.roundedPanelEntrySettings.Controls.Add(this.label29);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownMinimumVolumeToday);
this.roundedPanelEntrySettings.Controls.Add(this.label31);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownMaximumSpread);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxUsePriceAlertsForEntries);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxAutoAddManualPositions);
this.roundedPanelEntrySettings.Controls.Add(this.label5);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownMaxSymbolPositions);
this.roundedPanelEntrySettings.Controls.Add(this.label4);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownEntrySymbolPositions);
this.roundedPanelEntrySettings.Controls.Add(this.label7);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownMinimumPrice);
this.roundedPanelEntrySettings.Controls.Add(this.label8);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownMaximumPrice);
this.roundedPanelEntrySettings.Controls.Add(this.label10);
this.roundedPanelEntrySettings.Controls.Add(this.comboBoxPositionSizing);
this.roundedPanelEntrySettings.Controls.Add(this.label12);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownPositionSize);
this.roundedPanelEntrySettings.Controls.Add(this.label9);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxExitPositionsOnStop);
this.roundedPanelEntrySettings.Controls.Add(this.comboBoxTradeDirection);
this.roundedPanelEntrySettings.Controls.Add(this.label11);
this.roundedPanelEntrySettings.Controls.Add(this.comboBoxTradeInitiation);
this.roundedPanelEntrySettings.Controls.Add(this.checkBoxUseTradeWave);
this.roundedPanelEntrySettings.Controls.Add(this.label6);
this.roundedPanelEntrySettings.Controls.Add(this.numericUpDownManualExitReentryTimeoutMinutes);
this.roundedPanelEntrySettings.Location = new System.Drawing.Point(22, 227);
this.roundedPanelEntrySettings.Name = "roundedPanelEntrySettings";
this.roundedPanelEntrySettings.Size = new System.Drawing.Size(384, 308);
this.roundedPanelEntrySettings.TabIndex = 43;
this.roundedPanelEntrySettings.UnderlinedStyle = false;
// 
// label29
// 
this.label29.AutoSize = true;
this.label29.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label29.ForeColor = System.Drawing.Color.RoyalBlue;
this.label29.Location = new System.Drawing.Point(12, 83);
this.label29.Name = "label29";
this.label29.Size = new System.Drawing.Size(139, 13);
this.label29.TabIndex = 32;
this.label29.Text = "Minimum Volume Today";
// 
// label31
// 
this.label31.AutoSize = true;
this.label31.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label31.ForeColor = System.Drawing.Color.RoyalBlue;
this.label31.Location = new System.Drawing.Point(194, 83);
this.label31.Name = "label31";
this.label31.Size = new System.Drawing.Size(146, 13);
this.label31.TabIndex = 33;
this.label31.Text = "Maximum Spread (Cents)";
// 
// label5
// 
this.label5.AutoSize = true;
this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label5.ForeColor = System.Drawing.Color.RoyalBlue;
this.label5.Location = new System.Drawing.Point(12, 5);
this.label5.Name = "label5";
this.label5.Size = new System.Drawing.Size(113, 13);
this.label5.TabIndex = 7;
this.label5.Text = "Maximum Positions";
// 
// label4
// 
this.label4.AutoSize = true;
this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label4.ForeColor = System.Drawing.Color.RoyalBlue;
this.label4.Location = new System.Drawing.Point(194, 5);
this.label4.Name = "label4";
this.label4.Size = new System.Drawing.Size(103, 13);
this.label4.TabIndex = 6;
this.label4.Text = "Entry Candidates";
// 
// label7
// 
this.label7.AutoSize = true;
this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label7.ForeColor = System.Drawing.Color.RoyalBlue;
this.label7.Location = new System.Drawing.Point(12, 44);
this.label7.Name = "label7";
this.label7.Size = new System.Drawing.Size(88, 13);
this.label7.TabIndex = 12;
this.label7.Text = "Minimum Price";
// 
// label8
// 
this.label8.AutoSize = true;
this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label8.ForeColor = System.Drawing.Color.RoyalBlue;
this.label8.Location = new System.Drawing.Point(194, 44);
this.label8.Name = "label8";
this.label8.Size = new System.Drawing.Size(91, 13);
this.label8.TabIndex = 13;
this.label8.Text = "Maximum Price";
// 
// label10
// 
this.label10.AutoSize = true;
this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label10.ForeColor = System.Drawing.Color.RoyalBlue;
this.label10.Location = new System.Drawing.Point(194, 122);
this.label10.Name = "label10";
this.label10.Size = new System.Drawing.Size(36, 13);
this.label10.TabIndex = 18;
this.label10.Text = "Units";
// 
// label12
// 
this.label12.AutoSize = true;
this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label12.ForeColor = System.Drawing.Color.RoyalBlue;
this.label12.Location = new System.Drawing.Point(12, 122);
this.label12.Name = "label12";
this.label12.Size = new System.Drawing.Size(80, 13);
this.label12.TabIndex = 20;
this.label12.Text = "Position Size";
// 
// label9
// 
this.label9.AutoSize = true;
this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label9.ForeColor = System.Drawing.Color.RoyalBlue;
this.label9.Location = new System.Drawing.Point(13, 161);
this.label9.Name = "label9";
this.label9.Size = new System.Drawing.Size(95, 13);
this.label9.TabIndex = 17;
this.label9.Text = "Trade Direction";
// 
// label11
// 
this.label11.AutoSize = true;
this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label11.ForeColor = System.Drawing.Color.RoyalBlue;
this.label11.Location = new System.Drawing.Point(194, 161);
this.label11.Name = "label11";
this.label11.Size = new System.Drawing.Size(70, 13);
this.label11.TabIndex = 19;
this.label11.Text = "Order Type";
// 
// label6
// 
this.label6.AutoSize = true;
this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label6.ForeColor = System.Drawing.Color.RoyalBlue;
this.label6.Location = new System.Drawing.Point(13, 200);
this.label6.Name = "label6";
this.label6.Size = new System.Drawing.Size(223, 13);
this.label6.TabIndex = 10;
this.label6.Text = "Manual Exit Re-Entry Timeout Minutes";
// 
// roundedPanelTradeWaveSettings
// 
this.roundedPanelTradeWaveSettings.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanelTradeWaveSettings.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanelTradeWaveSettings.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanelTradeWaveSettings.BorderRadius = 5;
this.roundedPanelTradeWaveSettings.BorderSize = 1;
this.roundedPanelTradeWaveSettings.Controls.Add(this.numericUpDownTradeWaveReentryTimeoutMinutes);
this.roundedPanelTradeWaveSettings.Controls.Add(this.labelTradeWaveTimeFrame);
this.roundedPanelTradeWaveSettings.Controls.Add(this.label19);
this.roundedPanelTradeWaveSettings.Controls.Add(this.comboBoxTradeWaveTimeFrame);
this.roundedPanelTradeWaveSettings.Controls.Add(this.label17);
this.roundedPanelTradeWaveSettings.Controls.Add(this.label13);
this.roundedPanelTradeWaveSettings.Controls.Add(this.labelExcludeDistanceAboveTopPercent);
this.roundedPanelTradeWaveSettings.Controls.Add(this.numericUpDownExcludeDistanceBetweenBands);
this.roundedPanelTradeWaveSettings.Controls.Add(this.label30);
this.roundedPanelTradeWaveSettings.Controls.Add(this.numericUpDownExcludeDistanceAboveTopPercent);
this.roundedPanelTradeWaveSettings.Controls.Add(this.checkBoxTradeWaveCloseAboveTop);
this.roundedPanelTradeWaveSettings.Controls.Add(this.checkBoxTradeWaveCloseBelowBottom);
this.roundedPanelTradeWaveSettings.Controls.Add(this.checkBoxTradeWaveCloseAboveBottom);
this.roundedPanelTradeWaveSettings.Controls.Add(this.checkBoxTradeWaveCloseBelowTop);
this.roundedPanelTradeWaveSettings.Location = new System.Drawing.Point(22, 261);
this.roundedPanelTradeWaveSettings.Name = "roundedPanelTradeWaveSettings";
this.roundedPanelTradeWaveSettings.Size = new System.Drawing.Size(384, 258);
this.roundedPanelTradeWaveSettings.TabIndex = 44;
this.roundedPanelTradeWaveSettings.UnderlinedStyle = false;
// 
// labelTradeWaveTimeFrame
// 
this.labelTradeWaveTimeFrame.AutoSize = true;
this.labelTradeWaveTimeFrame.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelTradeWaveTimeFrame.ForeColor = System.Drawing.Color.RoyalBlue;
this.labelTradeWaveTimeFrame.Location = new System.Drawing.Point(5, 12);
this.labelTradeWaveTimeFrame.Name = "labelTradeWaveTimeFrame";
this.labelTradeWaveTimeFrame.Size = new System.Drawing.Size(125, 13);
this.labelTradeWaveTimeFrame.TabIndex = 17;
this.labelTradeWaveTimeFrame.Text = "TI Wave Time Frame";
// 
// label19
// 
this.label19.AutoSize = true;
this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label19.Location = new System.Drawing.Point(9, 211);
this.label19.Name = "label19";
this.label19.Size = new System.Drawing.Size(153, 13);
this.label19.TabIndex = 34;
this.label19.Text = "Re-Entry Timeout Minutes";
// 
// label17
// 
this.label17.AutoSize = true;
this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label17.ForeColor = System.Drawing.Color.RoyalBlue;
this.label17.Location = new System.Drawing.Point(9, 166);
this.label17.Name = "label17";
this.label17.Size = new System.Drawing.Size(28, 13);
this.label17.TabIndex = 33;
this.label17.Text = "Exit";
// 
// label13
// 
this.label13.AutoSize = true;
this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label13.ForeColor = System.Drawing.Color.RoyalBlue;
this.label13.Location = new System.Drawing.Point(9, 62);
this.label13.Name = "label13";
this.label13.Size = new System.Drawing.Size(36, 13);
this.label13.TabIndex = 32;
this.label13.Text = "Entry";
// 
// labelExcludeDistanceAboveTopPercent
// 
this.labelExcludeDistanceAboveTopPercent.AutoSize = true;
this.labelExcludeDistanceAboveTopPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.labelExcludeDistanceAboveTopPercent.Location = new System.Drawing.Point(8, 107);
this.labelExcludeDistanceAboveTopPercent.Name = "labelExcludeDistanceAboveTopPercent";
this.labelExcludeDistanceAboveTopPercent.Size = new System.Drawing.Size(303, 13);
this.labelExcludeDistanceAboveTopPercent.TabIndex = 18;
this.labelExcludeDistanceAboveTopPercent.Text = "Exclude when distance Above Top is greater than %";
// 
// label30
// 
this.label30.AutoSize = true;
this.label30.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label30.Location = new System.Drawing.Point(8, 133);
this.label30.Name = "label30";
this.label30.Size = new System.Drawing.Size(307, 13);
this.label30.TabIndex = 19;
this.label30.Text = "Exclude when distance between bands is less than $";
// 
// roundedPanel6
// 
this.roundedPanel6.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel6.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel6.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel6.BorderRadius = 5;
this.roundedPanel6.BorderSize = 1;
this.roundedPanel6.Controls.Add(this.dateTimePickerEntryCutoffTime);
this.roundedPanel6.Controls.Add(this.label40);
this.roundedPanel6.Location = new System.Drawing.Point(216, 124);
this.roundedPanel6.Name = "roundedPanel6";
this.roundedPanel6.Size = new System.Drawing.Size(200, 50);
this.roundedPanel6.TabIndex = 46;
this.roundedPanel6.UnderlinedStyle = false;
// 
// dateTimePickerEntryCutoffTime
// 
this.dateTimePickerEntryCutoffTime.CustomFormat = "hh:mm tt";
this.dateTimePickerEntryCutoffTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
this.dateTimePickerEntryCutoffTime.Location = new System.Drawing.Point(8, 22);
this.dateTimePickerEntryCutoffTime.Margin = new System.Windows.Forms.Padding(2);
this.dateTimePickerEntryCutoffTime.Name = "dateTimePickerEntryCutoffTime";
this.dateTimePickerEntryCutoffTime.ShowUpDown = true;
this.dateTimePickerEntryCutoffTime.Size = new System.Drawing.Size(78, 20);
this.dateTimePickerEntryCutoffTime.TabIndex = 34;
// 
// label40
// 
this.label40.AutoSize = true;
this.label40.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label40.ForeColor = System.Drawing.Color.RoyalBlue;
this.label40.Location = new System.Drawing.Point(5, 7);
this.label40.Name = "label40";
this.label40.Size = new System.Drawing.Size(109, 13);
this.label40.TabIndex = 33;
this.label40.Text = "Entry Cut-off Time";
// 
// roundedPanel5
// 
this.roundedPanel5.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel5.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel5.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel5.BorderRadius = 5;
this.roundedPanel5.BorderSize = 1;
this.roundedPanel5.Controls.Add(this.dateTimePickerStartTime);
this.roundedPanel5.Controls.Add(this.label39);
this.roundedPanel5.Location = new System.Drawing.Point(10, 124);
this.roundedPanel5.Name = "roundedPanel5";
this.roundedPanel5.Size = new System.Drawing.Size(200, 50);
this.roundedPanel5.TabIndex = 45;
this.roundedPanel5.UnderlinedStyle = false;
// 
// dateTimePickerStartTime
// 
this.dateTimePickerStartTime.CustomFormat = "hh:mm tt";
this.dateTimePickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
this.dateTimePickerStartTime.Location = new System.Drawing.Point(8, 22);
this.dateTimePickerStartTime.Margin = new System.Windows.Forms.Padding(2);
this.dateTimePickerStartTime.Name = "dateTimePickerStartTime";
this.dateTimePickerStartTime.ShowUpDown = true;
this.dateTimePickerStartTime.Size = new System.Drawing.Size(78, 20);
this.dateTimePickerStartTime.TabIndex = 34;
// 
// label39
// 
this.label39.AutoSize = true;
this.label39.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label39.ForeColor = System.Drawing.Color.RoyalBlue;
this.label39.Location = new System.Drawing.Point(5, 7);
this.label39.Name = "label39";
this.label39.Size = new System.Drawing.Size(65, 13);
this.label39.TabIndex = 33;
this.label39.Text = "Start Time";
// 
// roundedPanel4
// 
this.roundedPanel4.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel4.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel4.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel4.BorderRadius = 5;
this.roundedPanel4.BorderSize = 1;
this.roundedPanel4.Controls.Add(this.comboBoxFilterCode);
this.roundedPanel4.Controls.Add(this.label3);
this.roundedPanel4.Location = new System.Drawing.Point(216, 68);
this.roundedPanel4.Name = "roundedPanel4";
this.roundedPanel4.Size = new System.Drawing.Size(200, 50);
this.roundedPanel4.TabIndex = 42;
this.roundedPanel4.UnderlinedStyle = false;
// 
// label3
// 
this.label3.AutoSize = true;
this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label3.ForeColor = System.Drawing.Color.RoyalBlue;
this.label3.Location = new System.Drawing.Point(5, 7);
this.label3.Name = "label3";
this.label3.Size = new System.Drawing.Size(62, 13);
this.label3.TabIndex = 4;
this.label3.Text = "Filter Sort";
// 
// roundedPanel3
// 
this.roundedPanel3.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel3.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel3.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel3.BorderRadius = 5;
this.roundedPanel3.BorderSize = 1;
this.roundedPanel3.Controls.Add(this.textBoxStrategy);
this.roundedPanel3.Controls.Add(this.buttonShowStrategyMenu);
this.roundedPanel3.Controls.Add(this.label2);
this.roundedPanel3.Controls.Add(this.comboBoxStrategy);
this.roundedPanel3.Location = new System.Drawing.Point(10, 68);
this.roundedPanel3.Name = "roundedPanel3";
this.roundedPanel3.Size = new System.Drawing.Size(200, 50);
this.roundedPanel3.TabIndex = 41;
this.roundedPanel3.UnderlinedStyle = false;
// 
// buttonShowStrategyMenu
// 
this.buttonShowStrategyMenu.FlatAppearance.BorderSize = 0;
this.buttonShowStrategyMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
this.buttonShowStrategyMenu.Location = new System.Drawing.Point(167, 2);
this.buttonShowStrategyMenu.Name = "buttonShowStrategyMenu";
this.buttonShowStrategyMenu.Size = new System.Drawing.Size(29, 21);
this.buttonShowStrategyMenu.TabIndex = 39;
this.buttonShowStrategyMenu.Text = "...";
this.buttonShowStrategyMenu.UseVisualStyleBackColor = true;
this.buttonShowStrategyMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonShowStrategyMenu_MouseDown);
// 
// label2
// 
this.label2.AutoSize = true;
this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label2.ForeColor = System.Drawing.Color.RoyalBlue;
this.label2.Location = new System.Drawing.Point(5, 7);
this.label2.Name = "label2";
this.label2.Size = new System.Drawing.Size(54, 13);
this.label2.TabIndex = 2;
this.label2.Text = "Strategy";
// 
// roundedPanel2
// 
this.roundedPanel2.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel2.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel2.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel2.BorderRadius = 5;
this.roundedPanel2.BorderSize = 1;
this.roundedPanel2.Controls.Add(this.label1);
this.roundedPanel2.Controls.Add(this.comboBoxActiveAccount);
this.roundedPanel2.Location = new System.Drawing.Point(216, 12);
this.roundedPanel2.Name = "roundedPanel2";
this.roundedPanel2.Size = new System.Drawing.Size(200, 50);
this.roundedPanel2.TabIndex = 40;
this.roundedPanel2.UnderlinedStyle = false;
// 
// label1
// 
this.label1.AutoSize = true;
this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label1.ForeColor = System.Drawing.Color.RoyalBlue;
this.label1.Location = new System.Drawing.Point(5, 7);
this.label1.Name = "label1";
this.label1.Size = new System.Drawing.Size(94, 13);
this.label1.TabIndex = 0;
this.label1.Text = "Active Account";
// 
// roundedPanel1
// 
this.roundedPanel1.BackColor = System.Drawing.SystemColors.Window;
this.roundedPanel1.BorderColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel1.BorderFocusColor = System.Drawing.SystemColors.ActiveBorder;
this.roundedPanel1.BorderRadius = 5;
this.roundedPanel1.BorderSize = 1;
this.roundedPanel1.Controls.Add(this.textBoxProfile);
this.roundedPanel1.Controls.Add(this.checkBoxDefaultProfile);
this.roundedPanel1.Controls.Add(this.buttonShowCollaborateMenu);
this.roundedPanel1.Controls.Add(this.label21);
this.roundedPanel1.Controls.Add(this.comboBoxProfile);
this.roundedPanel1.Location = new System.Drawing.Point(10, 12);
this.roundedPanel1.Name = "roundedPanel1";
this.roundedPanel1.Size = new System.Drawing.Size(200, 50);
this.roundedPanel1.TabIndex = 38;
this.roundedPanel1.UnderlinedStyle = false;
// 
// buttonShowCollaborateMenu
// 
this.buttonShowCollaborateMenu.FlatAppearance.BorderSize = 0;
this.buttonShowCollaborateMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
this.buttonShowCollaborateMenu.Location = new System.Drawing.Point(167, 2);
this.buttonShowCollaborateMenu.Name = "buttonShowCollaborateMenu";
this.buttonShowCollaborateMenu.Size = new System.Drawing.Size(29, 21);
this.buttonShowCollaborateMenu.TabIndex = 38;
this.buttonShowCollaborateMenu.Text = "...";
this.buttonShowCollaborateMenu.UseVisualStyleBackColor = true;
this.buttonShowCollaborateMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonShowCollaborateMenu_MouseDown);
// 
// label21
// 
this.label21.AutoSize = true;
this.label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
this.label21.ForeColor = System.Drawing.Color.RoyalBlue;
this.label21.Location = new System.Drawing.Point(5, 7);
this.label21.Name = "label21";
this.label21.Size = new System.Drawing.Size(43, 13);
this.label21.TabIndex = 33;
this.label21.Text = "Profile";
// 
// settingsControl1
// 
this.settingsControl1.BottomPanelLabel = "Stops & Exit Settings";
this.settingsControl1.Location = new System.Drawing.Point(10, 179);
this.settingsControl1.Name = "settingsControl1";
this.settingsControl1.Size = new System.Drawing.Size(406, 398);
this.settingsControl1.TabIndex = 39;
this.settingsControl1.TopPanelLabel = "Order Entry Settings";
// 
// textBoxProfile
// 
this.textBoxProfile.Location = new System.Drawing.Point(8, 24);
this.textBoxProfile.Name = "textBoxProfile";
this.textBoxProfile.ReadOnly = true;
this.textBoxProfile.Size = new System.Drawing.Size(182, 20);
this.textBoxProfile.TabIndex = 39;
this.textBoxProfile.Visible = false;
// 
// textBoxStrategy
// 
this.textBoxStrategy.Location = new System.Drawing.Point(8, 24);
this.textBoxStrategy.Name = "textBoxStrategy";
this.textBoxStrategy.ReadOnly = true;
this.textBoxStrategy.Size = new System.Drawing.Size(182, 20);
this.textBoxStrategy.TabIndex = 40;
this.textBoxStrategy.Visible = false;
// 
// MoneyMachineSettingsForm
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(425, 617);
this.Controls.Add(this.roundedPanelEntrySettings);
this.Controls.Add(this.roundedPanelTradeWaveSettings);
this.Controls.Add(this.roundedPanel6);
this.Controls.Add(this.roundedPanel5);
this.Controls.Add(this.tabControlSettings);
this.Controls.Add(this.roundedPanel4);
this.Controls.Add(this.roundedPanel3);
this.Controls.Add(this.roundedPanel2);
this.Controls.Add(this.roundedPanel1);
this.Controls.Add(this.buttonSaveAsNewProfile);
this.Controls.Add(this.buttonSaveProfile);
this.Controls.Add(this.buttonCancel);
this.Controls.Add(this.textBoxConfig);
this.Controls.Add(this.settingsControl1);
this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
this.MaximizeBox = false;
this.MinimizeBox = false;
this.Name = "MoneyMachineSettingsForm";
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
this.Text = "Money Machine Settings";
this.Shown += new System.EventHandler(this.MoneyMachineSettingsForm_Shown);
this.tabControlSettings.ResumeLayout(false);
this.tabPageRank.ResumeLayout(false);
this.tabPageRank.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownForcedPriceDropMinimumDollars)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceDropMinimumDollars)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownProtectiveStopReentryTimeoutMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownForcedPriceDropBufferPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownProtectiveStopReverseTimes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRankAdjustmentPositions)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownRankAdjustmentMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceDropBufferPercent)).EndInit();
this.tabPageTrailingStop.ResumeLayout(false);
this.tabPageTrailingStop.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownReentryAboveExitPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopPullbackPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopSymbolPositions)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrailingStopReverseTimes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumStopPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTightenStopPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceIncreaseAdjustPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownInitialStopPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPriceIncreaseActivationPercent)).EndInit();
this.tabPageTimeDecay.ResumeLayout(false);
this.tabPageTimeDecay.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitRequiredGainDollars)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitPromptTimeoutSeconds)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitReentryTimeoutMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitRequiredGainPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeDecayExitAfterMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumVolumeToday)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumSpread)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxSymbolPositions)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownEntrySymbolPositions)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumPrice)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumPrice)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownPositionSize)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownManualExitReentryTimeoutMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownTradeWaveReentryTimeoutMinutes)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownExcludeDistanceBetweenBands)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.numericUpDownExcludeDistanceAboveTopPercent)).EndInit();
this.contextMenuStripProfile.ResumeLayout(false);
this.contextMenuStripStrategy.ResumeLayout(false);
this.roundedPanelEntrySettings.ResumeLayout(false);
this.roundedPanelEntrySettings.PerformLayout();
this.roundedPanelTradeWaveSettings.ResumeLayout(false);
this.roundedPanelTradeWaveSettings.PerformLayout();
this.roundedPanel6.ResumeLayout(false);
this.roundedPanel6.PerformLayout();
this.roundedPanel5.ResumeLayout(false);
this.roundedPanel5.PerformLayout();
this.roundedPanel4.ResumeLayout(false);
this.roundedPanel4.PerformLayout();
this.roundedPanel3.ResumeLayout(false);
this.roundedPanel3.PerformLayout();
this.roundedPanel2.ResumeLayout(false);
this.roundedPanel2.PerformLayout();
this.roundedPanel1.ResumeLayout(false);
this.roundedPanel1.PerformLayout();
this.ResumeLayout(false);
this.PerformLayout();
        }
    }
}
