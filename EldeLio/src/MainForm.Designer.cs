using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProGUI;

namespace EldeLio
{


    /// <summary>
    /// The main form for the application.
    /// </summary>
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {

        /// <summary>
        /// Designer-built layout; Controls are added fill-first, so the menu strip docks first and
        /// tickPanel fills below it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            loadFromCloudToolStripMenuItem = new ToolStripMenuItem();
            saveToCloudToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            loadWindowToolStripMenuItem = new ToolStripMenuItem();
            loadLayoutToolStripMenuItem = new ToolStripMenuItem();
            saveLayoutToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            exitToolStripMenuItem = new ToolStripMenuItem();
            newToolStripMenuItem = new ToolStripMenuItem();
            upgradeNowToolStripMenuItem = new ToolStripMenuItem();
            upgradeNowSeperatorToolStripMenuItem = new ToolStripSeparator();
            newAlertWindowToolStripMenuItem = new ToolStripMenuItem();
            newTopListWindowMenuItem = new ToolStripMenuItem();
            newMultiStrategyWindowToolStripMenuItem = new ToolStripMenuItem();
            newSingleStockToolStripMenuItem = new ToolStripMenuItem();
            newCompareCountWindowToolStripMenuItem = new ToolStripMenuItem();
            newChartWindowtoolStripMenuItem = new ToolStripMenuItem();
            newLimitAlertsToolStripMenuItem = new ToolStripMenuItem();
            welcomeScreenToolStripMenuItem = new ToolStripMenuItem();
            channelBarToolStripMenuItem = new ToolStripMenuItem();
            newDockedChannelBarToolStripMenuItem = new ToolStripMenuItem();
            newDockWindowToolStripMenuItem = new ToolStripMenuItem();
            newRealTimeStockRaceToolStripMenuItem = new ToolStripMenuItem();
            newNextGenStockRaceToolStripMenuItem = new ToolStripMenuItem();
            newChartV2ToolStripMenuItem = new ToolStripMenuItem();
            seperatorForExtensions = new ToolStripSeparator();
            toolsToolStripMenuItem = new ToolStripMenuItem();
            optionsToolStripMenuItem = new ToolStripMenuItem();
            externalLinkingToolStripMenuItem = new ToolStripMenuItem();
            symbolListsToolStripMenuItem = new ToolStripMenuItem();
            formulaEditorToolStripMenuItem = new ToolStripMenuItem();
            symbolLinkingChannelsToolStripMenuItem = new ToolStripMenuItem();
            speechManagerToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator4 = new ToolStripSeparator();
            languageToolStripMenuItem = new ToolStripMenuItem();
            languageToolStripSeparator = new ToolStripSeparator();
            fontToolStripMenuItem1 = new ToolStripMenuItem();
            windowsToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator5 = new ToolStripSeparator();
            sendFilesToSupportToolStripMenuItem = new ToolStripMenuItem();
            accountMenuItem = new ToolStripMenuItem();
            accountStatusToolStripMenuItem = new ToolStripMenuItem();
            accountExpirationToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator7 = new ToolStripSeparator();
            loginToolStripMenuItem1 = new ToolStripMenuItem();
            resetConnectionToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            exchangeAgreementToolStripMenuItem = new ToolStripMenuItem();
            createAccountToolStripMenuItem = new ToolStripMenuItem();
            activateAccountToolStripMenuItem = new ToolStripMenuItem();
            forgotMyPasswordToolStripMenuItem = new ToolStripMenuItem();
            userNotificationsToolStripMenuItem = new ToolStripMenuItem();
            muteSoundMenuItem = new ToolStripMenuItem();
            surfingMenuItem = new ToolStripMenuItem();
            alertsAiMenuItem = new ToolStripMenuItem();
            newGPTHelpToolStripMenuItem = new ToolStripMenuItem();
            newGPTHelpStripMenuItem = new ToolStripMenuItem();
            timer1 = new Timer(components);
            timerLightspeed = new Timer(components);
            tableLayoutPanel1 = new TableLayoutPanel();
            tickPanel = new TickPanel();
            formSnapper1 = new Informacija.FormSnapper(components);
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, newToolStripMenuItem, toolsToolStripMenuItem, windowsToolStripMenuItem, helpToolStripMenuItem, accountMenuItem, muteSoundMenuItem, surfingMenuItem, alertsAiMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Padding = new Padding(8, 2, 0, 2);
            menuStrip1.ShowItemToolTips = true;
            menuStrip1.Size = new Size(1186, 24);
            menuStrip1.TabIndex = 1;
            menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { loadFromCloudToolStripMenuItem, saveToCloudToolStripMenuItem, toolStripSeparator3, loadWindowToolStripMenuItem, loadLayoutToolStripMenuItem, saveLayoutToolStripMenuItem, toolStripSeparator1, exitToolStripMenuItem });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            fileToolStripMenuItem.Size = new Size(37, 20);
            fileToolStripMenuItem.Text = "File";
            // 
            // loadFromCloudToolStripMenuItem
            // 
            loadFromCloudToolStripMenuItem.Name = "loadFromCloudToolStripMenuItem";
            loadFromCloudToolStripMenuItem.Size = new Size(170, 22);
            loadFromCloudToolStripMenuItem.Text = "Load from Cloud..";
            loadFromCloudToolStripMenuItem.Click += loadFromCloudToolStripMenuItem_Click;
            // 
            // saveToCloudToolStripMenuItem
            // 
            saveToCloudToolStripMenuItem.Name = "saveToCloudToolStripMenuItem";
            saveToCloudToolStripMenuItem.Size = new Size(170, 22);
            saveToCloudToolStripMenuItem.Text = "Save to Cloud...";
            saveToCloudToolStripMenuItem.Click += saveToCloudToolStripMenuItem_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(167, 6);
            // 
            // loadWindowToolStripMenuItem
            // 
            loadWindowToolStripMenuItem.Name = "loadWindowToolStripMenuItem";
            loadWindowToolStripMenuItem.Size = new Size(170, 22);
            loadWindowToolStripMenuItem.Text = "Load Window...";
            loadWindowToolStripMenuItem.Click += loadWindowToolStripMenuItem_Click;
            // 
            // loadLayoutToolStripMenuItem
            // 
            loadLayoutToolStripMenuItem.Name = "loadLayoutToolStripMenuItem";
            loadLayoutToolStripMenuItem.Size = new Size(170, 22);
            loadLayoutToolStripMenuItem.Text = "Load Layout...";
            loadLayoutToolStripMenuItem.Click += loadLayoutToolStripMenuItem_Click;
            // 
            // saveLayoutToolStripMenuItem
            // 
            saveLayoutToolStripMenuItem.Name = "saveLayoutToolStripMenuItem";
            saveLayoutToolStripMenuItem.Size = new Size(170, 22);
            saveLayoutToolStripMenuItem.Text = "Save Layout...";
            saveLayoutToolStripMenuItem.Click += saveLayoutToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(167, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new Size(170, 22);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            // 
            // newToolStripMenuItem
            // 
            newToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { upgradeNowToolStripMenuItem, upgradeNowSeperatorToolStripMenuItem, newAlertWindowToolStripMenuItem, newTopListWindowMenuItem, newMultiStrategyWindowToolStripMenuItem, newSingleStockToolStripMenuItem, newCompareCountWindowToolStripMenuItem, newChartWindowtoolStripMenuItem, newChartV2ToolStripMenuItem, newLimitAlertsToolStripMenuItem, welcomeScreenToolStripMenuItem, channelBarToolStripMenuItem, newDockedChannelBarToolStripMenuItem, newDockWindowToolStripMenuItem, newRealTimeStockRaceToolStripMenuItem, newNextGenStockRaceToolStripMenuItem, seperatorForExtensions });
            newToolStripMenuItem.Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            newToolStripMenuItem.Name = "newToolStripMenuItem";
            newToolStripMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            newToolStripMenuItem.Size = new Size(46, 20);
            newToolStripMenuItem.Text = "New";
            // 
            // upgradeNowToolStripMenuItem
            // 
            upgradeNowToolStripMenuItem.Name = "upgradeNowToolStripMenuItem";
            upgradeNowToolStripMenuItem.Size = new Size(248, 22);
            upgradeNowToolStripMenuItem.Text = "Upgrade Now";
            upgradeNowToolStripMenuItem.Visible = false;
            upgradeNowToolStripMenuItem.Click += upgradeNowToolStripMenuItem_Click;
            // 
            // upgradeNowSeperatorToolStripMenuItem
            // 
            upgradeNowSeperatorToolStripMenuItem.Name = "upgradeNowSeperatorToolStripMenuItem";
            upgradeNowSeperatorToolStripMenuItem.Size = new Size(245, 6);
            upgradeNowSeperatorToolStripMenuItem.Visible = false;
            // 
            // newAlertWindowToolStripMenuItem
            // 
            newAlertWindowToolStripMenuItem.Name = "newAlertWindowToolStripMenuItem";
            newAlertWindowToolStripMenuItem.Size = new Size(248, 22);
            newAlertWindowToolStripMenuItem.Text = "New Alert Window";
            newAlertWindowToolStripMenuItem.Click += newAlertWindowToolStripMenuItem_Click;
            // 
            // newTopListWindowMenuItem
            // 
            newTopListWindowMenuItem.Name = "newTopListWindowMenuItem";
            newTopListWindowMenuItem.Size = new Size(248, 22);
            newTopListWindowMenuItem.Text = "New Top List Window";
            newTopListWindowMenuItem.Click += newTopListWindowMenuItem_Click;
            // 
            // newMultiStrategyWindowToolStripMenuItem
            // 
            newMultiStrategyWindowToolStripMenuItem.Name = "newMultiStrategyWindowToolStripMenuItem";
            newMultiStrategyWindowToolStripMenuItem.Size = new Size(248, 22);
            newMultiStrategyWindowToolStripMenuItem.Text = "New Multi-Strategy Window";
            newMultiStrategyWindowToolStripMenuItem.Click += newMultiStrategyWindowToolStripMenuItem_Click;
            // 
            // newSingleStockToolStripMenuItem
            // 
            newSingleStockToolStripMenuItem.Name = "newSingleStockToolStripMenuItem";
            newSingleStockToolStripMenuItem.Size = new Size(248, 22);
            newSingleStockToolStripMenuItem.Text = "New Single Stock Window";
            newSingleStockToolStripMenuItem.Click += newSingleStockToolStripMenuItem_Click;
            // 
            // newCompareCountWindowToolStripMenuItem
            // 
            newCompareCountWindowToolStripMenuItem.Name = "newCompareCountWindowToolStripMenuItem";
            newCompareCountWindowToolStripMenuItem.Size = new Size(248, 22);
            newCompareCountWindowToolStripMenuItem.Text = "New Compare Count Window";
            newCompareCountWindowToolStripMenuItem.Click += newCompareCountWindowToolStripMenuItem_Click;
            // 
            // newChartWindowtoolStripMenuItem
            // 
            newChartWindowtoolStripMenuItem.Name = "newChartWindowtoolStripMenuItem";
            newChartWindowtoolStripMenuItem.Size = new Size(248, 22);
            newChartWindowtoolStripMenuItem.Text = "New Chart Window";
            newChartWindowtoolStripMenuItem.Click += newChartWindowtoolStripMenuItem_Click;
            // 
            // newLimitAlertsToolStripMenuItem
            // 
            newLimitAlertsToolStripMenuItem.Name = "newLimitAlertsToolStripMenuItem";
            newLimitAlertsToolStripMenuItem.Size = new Size(248, 22);
            newLimitAlertsToolStripMenuItem.Text = "New Price Alerts";
            newLimitAlertsToolStripMenuItem.Click += newLimitAlertsToolStripMenuItem_Click;
            // 
            // welcomeScreenToolStripMenuItem
            // 
            welcomeScreenToolStripMenuItem.Name = "welcomeScreenToolStripMenuItem";
            welcomeScreenToolStripMenuItem.Size = new Size(248, 22);
            welcomeScreenToolStripMenuItem.Text = "Welcome Screen";
            welcomeScreenToolStripMenuItem.Click += welcomeScreenToolStripMenuItem_Click;
            // 
            // channelBarToolStripMenuItem
            // 
            channelBarToolStripMenuItem.Name = "channelBarToolStripMenuItem";
            channelBarToolStripMenuItem.Size = new Size(248, 22);
            channelBarToolStripMenuItem.Text = "Channel Bar";
            channelBarToolStripMenuItem.Click += channelBarToolStripMenuItem_Click;
            // 
            // newDockedChannelBarToolStripMenuItem
            // 
            newDockedChannelBarToolStripMenuItem.Name = "newDockedChannelBarToolStripMenuItem";
            newDockedChannelBarToolStripMenuItem.Size = new Size(248, 22);
            newDockedChannelBarToolStripMenuItem.Text = "New Docked Channel Bar";
            newDockedChannelBarToolStripMenuItem.Click += newDockedChannelBarToolStripMenuItem_Click;
            // 
            // newDockWindowToolStripMenuItem
            // 
            newDockWindowToolStripMenuItem.Name = "newDockWindowToolStripMenuItem";
            newDockWindowToolStripMenuItem.Size = new Size(248, 22);
            newDockWindowToolStripMenuItem.Text = "New Dock Window";
            newDockWindowToolStripMenuItem.Click += newDockWindowToolStripMenuItem_Click;
            // 
            // newRealTimeStockRaceToolStripMenuItem
            // 
            newRealTimeStockRaceToolStripMenuItem.Name = "newRealTimeStockRaceToolStripMenuItem";
            newRealTimeStockRaceToolStripMenuItem.Size = new Size(248, 22);
            newRealTimeStockRaceToolStripMenuItem.Text = "New Real-Time Stock Race";
            newRealTimeStockRaceToolStripMenuItem.Click += newRealTimeStockRaceToolStripMenuItem_Click;
            // 
            // newNextGenStockRaceToolStripMenuItem
            // 
            newNextGenStockRaceToolStripMenuItem.Name = "newNextGenStockRaceToolStripMenuItem";
            newNextGenStockRaceToolStripMenuItem.Size = new Size(248, 22);
            newNextGenStockRaceToolStripMenuItem.Text = "New Stock Race (Next-Gen)";
            newNextGenStockRaceToolStripMenuItem.Click += newNextGenStockRaceToolStripMenuItem_Click;
            // 
            // newChartV2ToolStripMenuItem
            // 
            newChartV2ToolStripMenuItem.Name = "newChartV2ToolStripMenuItem";
            newChartV2ToolStripMenuItem.Size = new Size(248, 22);
            newChartV2ToolStripMenuItem.Text = "New Chart v2";
            newChartV2ToolStripMenuItem.Click += newChartV2ToolStripMenuItem_Click;
            // 
            // seperatorForExtensions
            // 
            seperatorForExtensions.Name = "seperatorForExtensions";
            seperatorForExtensions.Size = new Size(245, 6);
            seperatorForExtensions.Visible = false;
            // 
            // toolsToolStripMenuItem
            // 
            toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { optionsToolStripMenuItem, externalLinkingToolStripMenuItem, symbolListsToolStripMenuItem, formulaEditorToolStripMenuItem, symbolLinkingChannelsToolStripMenuItem, speechManagerToolStripMenuItem, toolStripSeparator4, languageToolStripMenuItem, languageToolStripSeparator, fontToolStripMenuItem1 });
            toolsToolStripMenuItem.Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            toolsToolStripMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            toolsToolStripMenuItem.Size = new Size(54, 20);
            toolsToolStripMenuItem.Text = "Tools";
            // 
            // optionsToolStripMenuItem
            // 
            optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            optionsToolStripMenuItem.Size = new Size(212, 22);
            optionsToolStripMenuItem.Text = "Options";
            optionsToolStripMenuItem.Click += optionsToolStripMenuItem_Click;
            // 
            // externalLinkingToolStripMenuItem
            // 
            externalLinkingToolStripMenuItem.Name = "externalLinkingToolStripMenuItem";
            externalLinkingToolStripMenuItem.Size = new Size(212, 22);
            externalLinkingToolStripMenuItem.Text = "External Linking";
            externalLinkingToolStripMenuItem.Click += externalLinkingToolStripMenuItem_Click;
            // 
            // symbolListsToolStripMenuItem
            // 
            symbolListsToolStripMenuItem.Name = "symbolListsToolStripMenuItem";
            symbolListsToolStripMenuItem.Size = new Size(212, 22);
            symbolListsToolStripMenuItem.Text = "Symbol Lists";
            symbolListsToolStripMenuItem.Click += symbolListsToolStripMenuItem_Click;
            // 
            // formulaEditorToolStripMenuItem
            // 
            formulaEditorToolStripMenuItem.Name = "formulaEditorToolStripMenuItem";
            formulaEditorToolStripMenuItem.Size = new Size(212, 22);
            formulaEditorToolStripMenuItem.Text = "Formula Editor";
            formulaEditorToolStripMenuItem.Click += formulaEditorToolStripMenuItem_Click;
            // 
            // symbolLinkingChannelsToolStripMenuItem
            // 
            symbolLinkingChannelsToolStripMenuItem.Name = "symbolLinkingChannelsToolStripMenuItem";
            symbolLinkingChannelsToolStripMenuItem.Size = new Size(212, 22);
            symbolLinkingChannelsToolStripMenuItem.Text = "Symbol Linking Groups";
            symbolLinkingChannelsToolStripMenuItem.Click += symbolLinkingChannelsToolStripMenuItem_Click;
            // 
            // speechManagerToolStripMenuItem
            // 
            speechManagerToolStripMenuItem.Name = "speechManagerToolStripMenuItem";
            speechManagerToolStripMenuItem.Size = new Size(212, 22);
            speechManagerToolStripMenuItem.Text = "Speech Manager";
            speechManagerToolStripMenuItem.Visible = false;
            speechManagerToolStripMenuItem.Click += speechManagerToolStripMenuItem_Click;
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(209, 6);
            // 
            // languageToolStripMenuItem
            // 
            languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            languageToolStripMenuItem.Size = new Size(212, 22);
            languageToolStripMenuItem.Text = "Language";
            // 
            // languageToolStripSeparator
            // 
            languageToolStripSeparator.Name = "languageToolStripSeparator";
            languageToolStripSeparator.Size = new Size(209, 6);
            // 
            // fontToolStripMenuItem1
            // 
            fontToolStripMenuItem1.Name = "fontToolStripMenuItem1";
            fontToolStripMenuItem1.Size = new Size(212, 22);
            fontToolStripMenuItem1.Text = "Reset Font";
            fontToolStripMenuItem1.Click += fontToolStripMenuItem1_Click;
            // 
            // windowsToolStripMenuItem
            // 
            windowsToolStripMenuItem.Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            windowsToolStripMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            windowsToolStripMenuItem.Size = new Size(74, 20);
            windowsToolStripMenuItem.Text = "Windows";
            windowsToolStripMenuItem.DropDownOpening += windowsToolStripMenuItem_DropDownOpening;
            windowsToolStripMenuItem.DropDownOpened += windowsToolStripMenuItem_DropDownOpened;
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { aboutToolStripMenuItem, toolStripSeparator5, sendFilesToSupportToolStripMenuItem });
            helpToolStripMenuItem.Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            helpToolStripMenuItem.Size = new Size(48, 20);
            helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(202, 22);
            aboutToolStripMenuItem.Text = "About...";
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new Size(199, 6);
            // 
            // sendFilesToSupportToolStripMenuItem
            // 
            sendFilesToSupportToolStripMenuItem.Name = "sendFilesToSupportToolStripMenuItem";
            sendFilesToSupportToolStripMenuItem.Size = new Size(202, 22);
            sendFilesToSupportToolStripMenuItem.Text = "Send Files to Support";
            sendFilesToSupportToolStripMenuItem.Click += sendFilesToSupportToolStripMenuItem_Click;
            // 
            // accountMenuItem
            // 
            accountMenuItem.DropDownItems.AddRange(new ToolStripItem[] { accountStatusToolStripMenuItem, accountExpirationToolStripMenuItem, toolStripSeparator7, loginToolStripMenuItem1, resetConnectionToolStripMenuItem, toolStripSeparator2, exchangeAgreementToolStripMenuItem, createAccountToolStripMenuItem, activateAccountToolStripMenuItem, forgotMyPasswordToolStripMenuItem, userNotificationsToolStripMenuItem });
            accountMenuItem.Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            accountMenuItem.Name = "accountMenuItem";
            accountMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            accountMenuItem.Size = new Size(107, 20);
            accountMenuItem.Text = "Account Status";
            // 
            // accountStatusToolStripMenuItem
            // 
            accountStatusToolStripMenuItem.Name = "accountStatusToolStripMenuItem";
            accountStatusToolStripMenuItem.Size = new Size(203, 22);
            accountStatusToolStripMenuItem.Text = "Account Status";
            // 
            // accountExpirationToolStripMenuItem
            // 
            accountExpirationToolStripMenuItem.Name = "accountExpirationToolStripMenuItem";
            accountExpirationToolStripMenuItem.Size = new Size(203, 22);
            accountExpirationToolStripMenuItem.Text = "Account Expiration";
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new Size(200, 6);
            // 
            // loginToolStripMenuItem1
            // 
            loginToolStripMenuItem1.Name = "loginToolStripMenuItem1";
            loginToolStripMenuItem1.Size = new Size(203, 22);
            loginToolStripMenuItem1.Text = "Login...";
            loginToolStripMenuItem1.Click += loginToolStripMenuItem1_Click;
            // 
            // resetConnectionToolStripMenuItem
            // 
            resetConnectionToolStripMenuItem.Name = "resetConnectionToolStripMenuItem";
            resetConnectionToolStripMenuItem.Size = new Size(203, 22);
            resetConnectionToolStripMenuItem.Text = "Reset Connection";
            resetConnectionToolStripMenuItem.Click += resetConnectionToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(200, 6);
            // 
            // exchangeAgreementToolStripMenuItem
            // 
            exchangeAgreementToolStripMenuItem.Name = "exchangeAgreementToolStripMenuItem";
            exchangeAgreementToolStripMenuItem.Size = new Size(203, 22);
            exchangeAgreementToolStripMenuItem.Text = "Exchange Agreement";
            exchangeAgreementToolStripMenuItem.Click += exchangeAgreementToolStripMenuItem_Click;
            // 
            // createAccountToolStripMenuItem
            // 
            createAccountToolStripMenuItem.Name = "createAccountToolStripMenuItem";
            createAccountToolStripMenuItem.Size = new Size(203, 22);
            createAccountToolStripMenuItem.Text = "Create Account";
            // 
            // activateAccountToolStripMenuItem
            // 
            activateAccountToolStripMenuItem.Name = "activateAccountToolStripMenuItem";
            activateAccountToolStripMenuItem.Size = new Size(203, 22);
            activateAccountToolStripMenuItem.Text = "Activate Account";
            // 
            // forgotMyPasswordToolStripMenuItem
            // 
            forgotMyPasswordToolStripMenuItem.Name = "forgotMyPasswordToolStripMenuItem";
            forgotMyPasswordToolStripMenuItem.Size = new Size(203, 22);
            forgotMyPasswordToolStripMenuItem.Text = "Forgot My Password";
            // 
            // userNotificationsToolStripMenuItem
            // 
            userNotificationsToolStripMenuItem.Name = "userNotificationsToolStripMenuItem";
            userNotificationsToolStripMenuItem.Size = new Size(203, 22);
            userNotificationsToolStripMenuItem.Text = "User Notifications";
            userNotificationsToolStripMenuItem.Click += userNotificationsToolStripMenuItem_Click;
            // 
            // muteSoundMenuItem
            // 
            muteSoundMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            muteSoundMenuItem.DoubleClickEnabled = true;
            muteSoundMenuItem.Name = "muteSoundMenuItem";
            muteSoundMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            muteSoundMenuItem.Size = new Size(12, 20);
            muteSoundMenuItem.Text = "MuteSoundMenuItem";
            muteSoundMenuItem.ToolTipText = "Toggle sound on/off";
            muteSoundMenuItem.Click += muteSoundMenuItem_Click;
            // 
            // surfingMenuItem
            // 
            surfingMenuItem.Name = "surfingMenuItem";
            surfingMenuItem.Overflow = ToolStripItemOverflow.AsNeeded;
            surfingMenuItem.Size = new Size(84, 20);
            surfingMenuItem.Text = "Start Surfing";
            surfingMenuItem.Click += surfingMenuItem_Click;
            // 
            // alertsAiMenuItem
            // 
            alertsAiMenuItem.BackColor = SystemColors.Control;
            alertsAiMenuItem.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            alertsAiMenuItem.ForeColor = Color.FromArgb(0, 0, 64);
            alertsAiMenuItem.Name = "alertsAiMenuItem";
            alertsAiMenuItem.Size = new Size(83, 20);
            alertsAiMenuItem.Text = "AI Assistant";
            alertsAiMenuItem.ToolTipText = "AI-Powered Alerts and Top Lists Configuration Assistant";
            alertsAiMenuItem.Click += alertsAiMenuItem_Click;
            // 
            // newGPTHelpToolStripMenuItem
            // 
            newGPTHelpToolStripMenuItem.Name = "newGPTHelpToolStripMenuItem";
            newGPTHelpToolStripMenuItem.Size = new Size(248, 22);
            newGPTHelpToolStripMenuItem.Text = "GPT Help";
            newGPTHelpToolStripMenuItem.Click += newGPTHelpToolStripMenuItem_Click;
            // 
            // newGPTHelpStripMenuItem
            // 
            newGPTHelpStripMenuItem.Name = "newGPTHelpStripMenuItem";
            newGPTHelpStripMenuItem.Size = new Size(248, 22);
            newGPTHelpStripMenuItem.Text = "GPT Help";
            newGPTHelpStripMenuItem.Click += newGPTHelpToolStripMenuItem_Click;
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Interval = 3600000;
            timer1.Tick += timer1_Tick;
            // 
            // timerLightspeed
            // 
            timerLightspeed.Enabled = true;
            timerLightspeed.Interval = 43200000;
            timerLightspeed.Tick += timerLightspeed_Tick;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 24);
            tableLayoutPanel1.Margin = new Padding(0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(1186, 129);
            tableLayoutPanel1.TabIndex = 5;
            // 
            // tickPanel
            // 
            tickPanel.BackColor = Color.Black;
            tickPanel.BottomColor = Color.White;
            tickPanel.CustomPingStringColor = null;
            tickPanel.Dock = DockStyle.Fill;
            tickPanel.Location = new Point(0, 24);
            tickPanel.Margin = new Padding(276, 2, 276, 2);
            tickPanel.Name = "tickPanel";
            tickPanel.Size = new Size(1186, 129);
            tickPanel.TabIndex = 4;
            tickPanel.UseGradient = false;
            // 
            // formSnapper1
            // 
            formSnapper1.ContainerControl = this;
            formSnapper1.Enabled = false;
            formSnapper1.FamilyName = "";
            formSnapper1.SnapDistance = 10;
            formSnapper1.Win10HeightAdjustment = 0;
            formSnapper1.Win10WidthAdjustment = 0;
            // 
            // MainForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1186, 153);
            Controls.Add(tableLayoutPanel1);
            Controls.Add(tickPanel);
            Controls.Add(menuStrip1);
            Font = new Font("Microsoft Sans Serif", DEFAULT_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = ((Icon)resources.GetObject("$this.Icon"));
            MainMenuStrip = menuStrip1;
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            Name = "MainForm";
            Text = "CyleNia Pro";
            FormClosing += MainForm_FormClosing;
            Shown += MainForm_Shown;
            LocationChanged += MainForm_LocationChanged;
            VisibleChanged += MainForm_VisibleChanged;
            Resize += MainForm_Resize;

            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
