using System;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The view's named sizes, labels and limits. Several sizes serve more than one purpose
    /// in the pieces (a font size that is also an icon edge or a margin), so each keeps the one
    /// value all its uses share.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        // Type and spacing: the compact and comfortable font sizes, the small rows and captions.
        private const double NumberNeeds = 11;
        private const double TightTitleRow = 12;
        private const double CaptionRow = 13;
        private const double TitleRow = 16;
        private const double PercentSlotWidth = 28;
        private const double BarFloor = 14;
        private const double BarHeight = 90;
        private const double TicketBarMaxHeight = 36;
        private const double RowCaptionWidth = 130;
        private const double RowFieldWidth = 200;
        private const double RapidFixedTail = 120;

        // Panes and the hero bar.
        private const double PaneMinWidth = 120;
        private const double PaneMinHeight = 60;
        private const string PaneDragFormat = "BrokeragePlusV2Pane";
        private const double HeroCardWidth = 200;
        private const double HeroCardHeight = 60;
        private const double HeroMinScale = 0.6;
        private const double HeroMaxScale = 1.6;
        private const double OrdersCardsAt = 560;
        private const double OrdersTableAt = 720;

        /// <summary>Minutes after 9:00 at which the market opens; also the momentum drain's width.</summary>
        private const double DrainWidth = 30;

        /// <summary>A tenth of a second's worth of animation, and the settings list's smallest height.</summary>
        private const double EmptyStatusSectionHeight = 120;

        // Labels that double as keys in the filters and settings.
        private const string AllAccountsLabel = "All accounts";
        private const string FollowPositionsLabel = "Same as Positions";
        private const string AllStrategiesLabel = "All strategies";
        private const string SummaryLinked = "linked";
        private const string MmViewClassic = "Classic";
        private const string MmViewVisual = "Visual";
        private const string MmRobotName = "Money Machine";
        private const string OffsetDollars = "Dollars";
        private const string OffsetPercent = "Percent";
        private const string MmStopPercent = "Stop %";
        private const string MmStopSmart = "Smart Stop";
        private const string MmStopSmartCode = SmartStopLookup.Code;
        private const string MmStopMore = "More…";
        private const string UnusedSuffix = " (unused)";
        private const string LiveOffStatus = "liveoff";
        private const string MatrixQuoteSource = "bplus-matrix";
        private const string CardTitle = "Market Momentum";
        private const string FieldTag = "MmField";
        private const string TradeButtonToolTip = "Open a ticket for this symbol";

        // Limits and timings.
        private const int DefaultPaperBalance = 100000;
        private const int MessagesShown = 500;
        private const int MomentumNotesHeldCap = 50;
        private const int MaxStraysReported = 40;
        private const int FocusFetchCount = 500;
        private const int SlowSelectionMs = 250;
        private const int StrategiesCompactSideBelow = 500;
        private const double MomentumLeavesBelow = 0.85;
        private const double HeatOnDark = 0.7;
        private static readonly TimeSpan GoesStale = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan CancelAllSaidFor = TimeSpan.FromSeconds(8);
        private static readonly TimeSpan ShrinkDelay = TimeSpan.FromSeconds(2);

        // Choices offered.
        private static readonly string[] FocusCandleSizes = { "1", "5", "15", "30", "60", "D" };
        private static readonly int[] FocusZoomSteps = { 20, 30, 45, 60, 90, 120, 180 };
        private static readonly int[] MmHeroSizes = { 500, 1000, 2500, 5000 };
        private static readonly PaneKind[] AllPaneKinds = (PaneKind[])Enum.GetValues(typeof(PaneKind));
        private static readonly string[] AccountsHeaderLabels =
            { "Account", "Value", "Buying Power", "Available Funds", "Unrealized", "Realized", "Status" };
        private static readonly ValueTuple<string, Color>[] AccentPresets =
        {
            ("Blue", Color.FromRgb(0x3B, 0x82, 0xF6)),
            ("Teal", Color.FromRgb(0x14, 0xB8, 0xA6)),
            ("Violet", Color.FromRgb(0x8B, 0x5C, 0xF6)),
            ("Amber", Color.FromRgb(0xF5, 0x9E, 0x0B)),
            ("Rose", Color.FromRgb(0xF4, 0x3F, 0x5E)),
        };

        /// <summary>True while the momentum card is drawn in its tight (small) form.</summary>
        private bool TightTitle { get; set; }

        /// <summary>The momentum bars carry their captions unless the card is in its tight form.</summary>
        private bool ShowsCaptions { get { return !TightTitle; } }
    }
}
