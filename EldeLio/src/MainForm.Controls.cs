using System.ComponentModel;
using System.Windows.Forms;
using CyleNia.TIProGUI;

namespace EldeLio
{
    /// <summary>
    /// The controls that InitializeComponent (MainForm.Designer.cs) builds.
    /// </summary>
    public partial class MainForm
    {
        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem loadFromCloudToolStripMenuItem;
        private ToolStripMenuItem saveToCloudToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem loadWindowToolStripMenuItem;
        private ToolStripMenuItem loadLayoutToolStripMenuItem;
        private ToolStripMenuItem saveLayoutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem upgradeNowToolStripMenuItem;
        private ToolStripSeparator upgradeNowSeperatorToolStripMenuItem;
        private ToolStripMenuItem newAlertWindowToolStripMenuItem;
        private ToolStripMenuItem newTopListWindowMenuItem;
        private ToolStripMenuItem newMultiStrategyWindowToolStripMenuItem;
        private ToolStripMenuItem newSingleStockToolStripMenuItem;
        private ToolStripMenuItem newCompareCountWindowToolStripMenuItem;
        private ToolStripMenuItem newChartWindowtoolStripMenuItem;
        private ToolStripMenuItem newLimitAlertsToolStripMenuItem;
        private ToolStripMenuItem welcomeScreenToolStripMenuItem;
        private ToolStripMenuItem channelBarToolStripMenuItem;
        private ToolStripMenuItem newDockedChannelBarToolStripMenuItem;
        private ToolStripMenuItem newDockWindowToolStripMenuItem;
        private ToolStripMenuItem newRealTimeStockRaceToolStripMenuItem;
        private ToolStripMenuItem newNextGenStockRaceToolStripMenuItem;
        private ToolStripMenuItem newChartV2ToolStripMenuItem;
        private ToolStripSeparator seperatorForExtensions;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem externalLinkingToolStripMenuItem;
        private ToolStripMenuItem symbolListsToolStripMenuItem;
        private ToolStripMenuItem formulaEditorToolStripMenuItem;
        private ToolStripMenuItem symbolLinkingChannelsToolStripMenuItem;
        private ToolStripMenuItem speechManagerToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem languageToolStripMenuItem;
        private ToolStripSeparator languageToolStripSeparator;
        private ToolStripMenuItem fontToolStripMenuItem1;
        private ToolStripMenuItem windowsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem sendFilesToSupportToolStripMenuItem;
        private ToolStripMenuItem accountMenuItem;
        private ToolStripMenuItem accountStatusToolStripMenuItem;
        private ToolStripMenuItem accountExpirationToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem loginToolStripMenuItem1;
        private ToolStripMenuItem resetConnectionToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem exchangeAgreementToolStripMenuItem;
        private ToolStripMenuItem createAccountToolStripMenuItem;
        private ToolStripMenuItem activateAccountToolStripMenuItem;
        private ToolStripMenuItem forgotMyPasswordToolStripMenuItem;
        private ToolStripMenuItem userNotificationsToolStripMenuItem;
        private ToolStripMenuItem muteSoundMenuItem;
        private ToolStripMenuItem surfingMenuItem;
        private ToolStripMenuItem alertsAiMenuItem;
        private ToolStripMenuItem newGPTHelpToolStripMenuItem;
        private ToolStripMenuItem newGPTHelpStripMenuItem;
        private Timer timer1;
        private Timer timerLightspeed;
        private TableLayoutPanel tableLayoutPanel1;
        private TickPanel tickPanel;
        private Informacija.FormSnapper formSnapper1;
    }
}
