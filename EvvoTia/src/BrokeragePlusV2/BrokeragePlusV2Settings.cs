/*
 * Holds the Brokerage+ v2 user-scoped settings as one shared ApplicationSettingsBase instance,
 * which is created and upgraded when the type is first used. It also turns named groups of those
 * settings into small XML snapshots and reads them back. Open builds the instance: in the
 * first-run sandbox it starts from defaults and skips the upgrade step; otherwise it copies values
 * from an earlier stored version and clears UpgradeRequired. Each Save call goes through the
 * override, which writes nothing in the sandbox and defers to a per-thread batch while a
 * BatchSaves scope is open. CaptureWindow and CaptureArrangement write their key lists as S
 * elements. ApplyWindow and ApplyArrangement accept only keys from the same list, convert each
 * value to its property type and then call Save once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Xml;
using CyleNia.TIProGUI.FirstRunV2;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Brokerage+ v2 user settings, kept in their own settings class.
    /// </summary>
    sealed internal class BrokeragePlusV2Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Because the field is thread-static, each thread has its own batch. A scope opened on one
        /// thread never holds back Save calls made on another, and it has to be disposed on the
        /// thread that opened it. The field stays null until a thread first calls BatchSaves, so on
        /// any thread that never batched, Save writes straight away.
        /// </summary>
        [ThreadStatic]
        static SaveBatch _batch;
        /// <summary>
        /// Built by Open in the type initializer, which runs before any static member, BatchSaves
        /// included, can execute. Open's own Save calls therefore always find _batch null on the
        /// initializing thread. Being static readonly, the upgrade check runs once per process.
        /// </summary>
        private static readonly BrokeragePlusV2Settings _instance = Open();

        /// <summary>
        /// The arrangement keys: DockTree (bar/hero/tickets arrangement),
        /// HeroVisible/HeroScale, RapidZone, TicketMode, TicketRestoreMode,
        /// PositionsStatusMode, EquityCurveAccount, PositionsClosedSplitRatio,
        /// PositionsSortProperty/Direction, PositionsColumnWidths,
        /// AccountsColumnWidths, AccountRailOrder.
        /// </summary>
        internal static readonly string[] ArrangementKeys = new[]
        {
            "DockTree", "HeroVisible", "HeroScale", "RapidZone", "TicketMode", "TicketRestoreMode",
            "PositionsStatusMode", "EquityCurveAccount", "PositionsClosedSplitRatio",
            "PositionsSortProperty", "PositionsSortDirection",
            "PositionsColumnWidths", "AccountsColumnWidths", "AccountRailOrder"
        };

        /// <summary>
        /// Left out of the shareable exchange format (personal=false):
        /// the user's account pick, labels, charts and alert accounts.
        /// </summary>
        internal static readonly string[] PersonalWindowKeys = new[]
        {
            "EquityCurveAccount", "SummaryAccount", "AccountRailOrder", "HeroHiddenAccounts",
            "PrivateAccounts", "PrivateAccountNames", "PrivateAccountCharts", "EquityAlertAccounts"
        };

        /// <summary>The full shareable WINDOW — the settings that should travel with an arrangement.</summary>
        internal static readonly string[] WindowKeys = new[]
        {
            "DockTree", "PoppedPanes", "HeroVisible", "HeroScale", "RapidZone", "TicketMode",
            "TicketRestoreMode", "PositionsStatusMode", "PositionsClosedSplitRatio",
            "Theme", "AccentColor", "Density", "ColumnSizingFill", "RowShadingStriped", "ShowCents", "FlashPriceChanges",
            "PositionsColumnVisibility", "PositionsColumnOrder", "PositionsColumnWidths",
            "PositionsClosedColumnVisibility", "PositionsClosedColumnOrder", "PositionsSymbolLayout",
            "AccountsColumnWidths", "StrategiesColumnWidths", "PositionsSortProperty", "PositionsSortDirection",
            "EquityCurveShowTotal", "EquityCurveShowPremarket", "PnlDetailShowPremarket",
            "AfterHoursPricing", "SummarySide", "TickerMode", "TickerMaxBacklogSeconds", "TickerRepeatSeconds", "FocusChartShowPremarket", "FocusChartShowPostmarket",
            "FocusChartCandle", "FocusChartZoom", "LinkChannel",
            "ExecutionActions", "OrdersView",
            "EquityCurveAccount", "SummaryAccount", "AccountRailOrder", "HeroHiddenAccounts",
            "PrivateAccounts", "PrivateAccountNames", "PrivateAccountCharts", "EquityAlertAccounts"
        };

        /// <summary>
        /// The instance that every caller shares. A value set anywhere is visible everywhere in
        /// memory at once, even before it is saved.
        /// </summary>
        public static BrokeragePlusV2Settings Instance => _instance;

        /// <summary>
        /// Creates the settings object, marks it for synchronized access and decides whether stored
        /// values must be migrated. It returns the object in every case, including when the upgrade
        /// fails or the store cannot be written.
        /// </summary>
        private static BrokeragePlusV2Settings Open()
        {
            // The cast back to this class gives Instance its typed properties. The empty object
            // initializer sets nothing, so every property starts from the provider's stored or
            // default values.
            var a = (BrokeragePlusV2Settings)Synchronized(new BrokeragePlusV2Settings { });
            // The sandbox branch returns before the upgrade check. UpgradeRequired keeps whatever
            // value StartFromDefaults leaves, and this method saves nothing on that path.
            if (FirstRunSandbox.Active)
            {
                // StartFromDefaults works on the same object that Instance will expose. While the
                // sandbox is active the Save override returns at once, so whatever it changes
                // lives only in memory.
                FirstRunSandbox.StartFromDefaults(a);
                return a;
            }
            try
            {
                // UpgradeRequired defaults to True, so it reads True whenever the current store
                // has no value for it yet, as on a first run or with a fresh file for a new build.
                // Upgrade copies the earlier stored values in. The flag is then set False and
                // saved, so later starts skip this block.
                if (a.UpgradeRequired)
                {
                    a.Upgrade();
                    a.UpgradeRequired = false;
                    // This Save goes through the override below. No batch exists yet on this
                    // thread, so the write happens at once unless the sandbox is active.
                    a.Save();
                }
            }
            catch (Exception)
            {
                // If the upgrade throws, the flag is still cleared and saved so later starts do
                // not try again. Values already changed in memory by the failed Upgrade stay as
                // they are. A second failure is swallowed as well.
                try
                {
                    a.UpgradeRequired = false;
                    a.Save();
                }
                catch (Exception) { }
            }
            // When both saves fail, the settings still work from memory and reach the store only
            // when a later Save succeeds.
            return a;
        }

        /// <summary>
        /// The order of checks matters. The sandbox check comes first, so nothing reaches the store
        /// during a first run, even when a batch flushes. The batch check comes next, and only then
        /// the real write.
        /// </summary>
        public override void Save()
        {
            if (FirstRunSandbox.Active) return;
            // Hold is asked only when this thread has created a batch. A true answer leaves the
            // write to the batch. The batch flushes through Instance.Save, so the final write
            // passes both checks again.
            if (_batch?.Hold() == true) return;
            base.Save();
        }

        /// <summary>
        /// Coalesces a burst of Save() calls into one write that lands when the
        /// returned scope disposes. Must be entered and disposed on the same
        /// thread.
        /// </summary>
        public static IDisposable BatchSaves() => (_batch ?? (_batch = new SaveBatch(() => Instance.Save()))).Begin();

        #region Standard settings Block

        /// <summary>
        /// Each getter and setter indexes by a string that must equal the property's own name,
        /// because ApplicationSettingsBase registers settings under property names. A mismatch
        /// throws on first access. The cast must match the declared type, since the indexer returns
        /// the boxed value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return ((bool)(this["UpgradeRequired"])); }
            set { this["UpgradeRequired"] = value; }
        }

        /// <summary>
        /// Theme, AccentColor, Density, ColumnSizingFill, RowShadingStriped, ShowCents and
        /// FlashPriceChanges are all in WindowKeys, so they travel with a window snapshot.
        /// ColorsLocked and BuySellFollowsPill are in no key list.
        /// </summary>
        [UserScopedSetting(), DefaultSettingValue("Dark")]
        public string Theme
        {
            get { return ((string)(this["Theme"])); }
            set { this["Theme"] = value; }
        }

        [UserScopedSetting(), DefaultSettingValue("False")]
        public bool ColorsLocked
        {
            get { return ((bool)(this["ColorsLocked"])); }
            set { this["ColorsLocked"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool BuySellFollowsPill
        {
            get => (bool)this["BuySellFollowsPill"];
            set { this["BuySellFollowsPill"] = value; }
        }

        /// <summary>
        /// AccentColor is kept as text, not as a number, so a window snapshot copies it back
        /// unchanged without any parsing. Its default is passed on exactly as written.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("4283353520")]
        public string AccentColor { get => (string)this["AccentColor"]; set { this["AccentColor"] = value; } }
        [UserScopedSetting, DefaultSettingValue("normal")]
        public string Density { get => (string)this["Density"]; set { this["Density"] = value; } }

        // Default on: the worklist columns size themselves to the room they
        // have.
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ColumnSizingFill { get => (bool)this["ColumnSizingFill"]; set { this["ColumnSizingFill"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RowShadingStriped { get => (bool)this["RowShadingStriped"]; set { this["RowShadingStriped"] = value; } }

        /// <summary>
        /// HeroVisible is in both ArrangementKeys and WindowKeys. CompactArrangementFromCurrent
        /// switches it off for the length of one capture and then restores it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool HeroVisible
        {
            get => (bool)this["HeroVisible"];
            set => this["HeroVisible"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Bottom")]
        public string RapidZone
        {
            get => (string)this["RapidZone"];
            set => this["RapidZone"] = value;
        }

        /// <summary>
        /// CompactArrangementFromCurrent treats only the exact text Docked as docked. C# string
        /// equality is ordinal and case-sensitive, so any other spelling is captured unchanged.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Docked")]
        public string TicketMode
        {
            get => (string)this["TicketMode"];
            set => this["TicketMode"] = value;
        }

        /// <summary>
        /// LayoutMode is in none of the key lists, so snapshots neither write it nor restore it.
        /// The same holds for TicketAutoSend, TicketTapeOpen and TicketStyle below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Wide")]
        public string LayoutMode
        {
            get => (string)this["LayoutMode"];
            set => this["LayoutMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TicketAutoSend
        {
            get => (bool)this["TicketAutoSend"];
            set => this["TicketAutoSend"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TicketTapeOpen
        {
            get => (bool)this["TicketTapeOpen"];
            set => this["TicketTapeOpen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("New")]
        public string TicketStyle
        {
            get => (string)this["TicketStyle"];
            set => this["TicketStyle"] = value;
        }

        /// <summary>
        /// During a compact capture this value is forced to Sliding whatever it holds. TicketMode,
        /// by contrast, changes only when it is Docked.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Docked")]
        public string TicketRestoreMode
        {
            get => (string)this["TicketRestoreMode"];
            set => this["TicketRestoreMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PositionsTickerListIds
        {
            get => (string)this["PositionsTickerListIds"];
            set => this["PositionsTickerListIds"] = value;
        }

        /// <summary>
        /// Comma-separated visibility flags of the open grid's reorderable
        /// columns, in column order.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True,True,True,True,True,True,True,False,False,False,False,False,False,False,False,False,False,False,False,False,False,True,True,False,False,False,False,False,False,False,False,False,False,False,False,False,False,False,False,False,False")]
        public string PositionsColumnVisibility
        {
            // A snapshot carries this list as one string and applies it as raw text. A list of a
            // different length is restored as it stands; this class does not check the count.
            get => (string)this["PositionsColumnVisibility"];
            set => this["PositionsColumnVisibility"] = value;
        }

        /// <summary>
        /// How the symbol content column fills the room it gets.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("SymbolLogo")]
        public string PositionsSymbolLayout
        {
            get => (string)this["PositionsSymbolLayout"];
            set => this["PositionsSymbolLayout"] = value;
        }

        /// <summary>
        /// Orders block view; "List" by default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("List")]
        public string OrdersView
        {
            get => (string)this["OrdersView"];
            set => this["OrdersView"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string EquityAlertStrategies
        {
            get => (string)this["EquityAlertStrategies"];
            set => this["EquityAlertStrategies"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PositionLabels
        {
            get => (string)this["PositionLabels"];
            set => this["PositionLabels"] = value;
        }

        /// <summary>
        /// Open or Closed, saved across sessions so the panel reopens where
        /// you left it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Open")]
        public string PositionsStatusMode
        {
            // Listed in both ArrangementKeys and WindowKeys, so both snapshot kinds restore the
            // open/closed choice.
            get => (string)this["PositionsStatusMode"];
            set => this["PositionsStatusMode"] = value;
        }

        /// <summary>
        /// EquityCurveAccount is in ArrangementKeys, WindowKeys and PersonalWindowKeys. A capture
        /// with personal=false therefore leaves it out of both snapshot kinds, and applying such a
        /// snapshot keeps the current account.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string EquityCurveAccount
        {
            get => (string)this["EquityCurveAccount"];
            set => this["EquityCurveAccount"] = value;
        }

        /// <summary>
        /// The default contains spaces. XML attribute values keep plain spaces, so it survives a
        /// window snapshot unchanged.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Link to All")]
        public string LinkChannel
        {
            get => (string)this["LinkChannel"];
            set => this["LinkChannel"] = value;
        }

        /// <summary>
        /// Stored as text, so ApplyArrangement and ApplyWindow copy the snapshot value without
        /// parsing it, and any number format is kept as written. Parsing it as a number is left to
        /// whoever reads it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public string PositionsClosedSplitRatio
        {
            get => (string)this["PositionsClosedSplitRatio"];
            set => this["PositionsClosedSplitRatio"] = value;
        }

        /// <summary>
        /// The chosen open-grid sort COLUMN, "TodayProfit" (DAY P&amp;L) by
        /// default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("TodayProfit")]
        public string PositionsSortProperty
        {
            // PositionsSortProperty and PositionsSortDirection are both in ArrangementKeys and
            // WindowKeys, so the sort travels with either snapshot as two separate strings.
            get => (string)this["PositionsSortProperty"];
            set => this["PositionsSortProperty"] = value;
        }

        // The sort direction, "Descending" by default.
        [UserScopedSetting, DefaultSettingValue("Descending")]
        public string PositionsSortDirection
        {
            get => (string)this["PositionsSortDirection"];
            set => this["PositionsSortDirection"] = value;
        }

        /// <summary>
        /// Comma-separated visibility flags of the closed grid's columns.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True,True,True,True,True,True,True,False,True,False,False,False,False,False,False,False,False,False,False,False,False,False,False,False")]
        public string PositionsClosedColumnVisibility
        {
            get => (string)this["PositionsClosedColumnVisibility"];
            set => this["PositionsClosedColumnVisibility"] = value;
        }

        /// <summary>
        /// DockTree is the first key of both ArrangementKeys and WindowKeys. Snapshots store it as
        /// an XML attribute value, so XmlDocument escapes its markup on capture and unescapes it on
        /// apply.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DockTree
        {
            get => (string)this["DockTree"];
            set => this["DockTree"] = value;
        }

        /// <summary>
        /// The panel window's size and place (Width/Height/Left/Top) and
        /// whether it was maximized. Left/Top of -1 mean "unset".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1280")]
        public int WindowWidth
        {
            // None of the five window-bounds settings (width, height, left, top, maximized) is in
            // a key list. Importing a snapshot never moves or resizes the panel window.
            get => (int)this["WindowWidth"];
            set => this["WindowWidth"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("820")]
        public int WindowHeight
        {
            get => (int)this["WindowHeight"];
            set => this["WindowHeight"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public int WindowLeft
        {
            get => (int)this["WindowLeft"];
            set => this["WindowLeft"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public int WindowTop
        {
            get => (int)this["WindowTop"];
            set => this["WindowTop"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WindowMaximized
        {
            get => (bool)this["WindowMaximized"];
            set => this["WindowMaximized"] = value;
        }

        /// <summary>
        /// Shared by ArrangementKeys and WindowKeys. Applying either kind of snapshot replaces the
        /// stored widths text as a whole.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PositionsColumnWidths
        {
            get => (string)this["PositionsColumnWidths"];
            set => this["PositionsColumnWidths"] = value;
        }

        /// <summary>
        /// The open grid's reorderable column order. Empty = the default
        /// layout.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PositionsColumnOrder
        {
            get => (string)this["PositionsColumnOrder"];
            set => this["PositionsColumnOrder"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PositionsClosedColumnOrder
        {
            get => (string)this["PositionsClosedColumnOrder"];
            set => this["PositionsClosedColumnOrder"] = value;
        }

        /// <summary>
        /// AccountsColumnWidths travels with both snapshot kinds. StrategiesColumnWidths is only in
        /// WindowKeys.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string AccountsColumnWidths
        {
            get => (string)this["AccountsColumnWidths"];
            set => this["AccountsColumnWidths"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AccountRailOrder
        {
            // AccountRailOrder is in ArrangementKeys and is also personal. It is dropped from
            // every capture made with personal=false.
            get => (string)this["AccountRailOrder"];
            set => this["AccountRailOrder"] = value;
        }

        /// <summary>
        /// The user's default execution buttons configuration.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ExecutionActions
        {
            // In WindowKeys only, so a window snapshot carries the execution buttons setup but an
            // arrangement snapshot does not.
            get => (string)this["ExecutionActions"];
            set => this["ExecutionActions"] = value;
        }

        /// <summary>
        /// Resets every property without deleting the stored file. Each fresh SettingsPropertyValue
        /// turns the property's DefaultSettingValue text into the declared type when PropertyValue
        /// is read. For example, "1280" becomes the int 1280 for WindowWidth and "0.06" the decimal
        /// 0.06. The arrangement copies and DefaultWindow are reset as well.
        /// </summary>
        public void ResetToDefaults()
        {
            // Defaults are set in memory only; the provider is not asked to reset the stored file.
            foreach (SettingsProperty property in Properties)
                this[property.Name] = new SettingsPropertyValue(property).PropertyValue;
            // One Save after the loop. It is deferred inside a BatchSaves scope and skipped in the
            // sandbox, while the defaults are already live in memory.
            Save();
        }

        #endregion

        #region User-visible settings

        /// <summary>
        /// EquityCurveShowTotal, EquityCurveShowPremarket and PnlDetailShowPremarket are in
        /// WindowKeys. The equity-alert settings further down mostly are not.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EquityCurveShowTotal
        {
            get => (bool)this["EquityCurveShowTotal"];
            set => this["EquityCurveShowTotal"] = value;
        }

        // Whether the equity curve includes the premarket.
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EquityCurveShowPremarket
        {
            get => (bool)this["EquityCurveShowPremarket"];
            set => this["EquityCurveShowPremarket"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FlashPriceChanges
        {
            get => (bool)this["FlashPriceChanges"];
            set => this["FlashPriceChanges"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Live")]
        public string AfterHoursPricing
        {
            get => (string)this["AfterHoursPricing"];
            set => this["AfterHoursPricing"] = value;
        }

        // Chart overlays, off by default.
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FocusChartShowRegression
        {
            // The focus-chart overlay and value-area flags here are in no key list. Among the
            // focus-chart settings, only the premarket and postmarket legs, the candle and the
            // zoom travel with a window snapshot.
            get => (bool)this["FocusChartShowRegression"];
            set => this["FocusChartShowRegression"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FocusChartShowVwap
        {
            get => (bool)this["FocusChartShowVwap"];
            set => this["FocusChartShowVwap"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FocusChartShowValueArea
        {
            get => (bool)this["FocusChartShowValueArea"];
            set => this["FocusChartShowValueArea"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FocusChartValueAreaSession
        {
            get => (bool)this["FocusChartValueAreaSession"];
            set => this["FocusChartValueAreaSession"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FocusChartValueAreaByTime
        {
            get => (bool)this["FocusChartValueAreaByTime"];
            set => this["FocusChartValueAreaByTime"] = value;
        }

        // Default ON for both legs.
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FocusChartShowPremarket
        {
            get => (bool)this["FocusChartShowPremarket"];
            set => this["FocusChartShowPremarket"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FocusChartShowPostmarket
        {
            get => (bool)this["FocusChartShowPostmarket"];
            set => this["FocusChartShowPostmarket"] = value;
        }

        // The Focus-chart candle length, and the Totals-popup chart zoom (%).
        // Whole minutes as text.
        [UserScopedSetting, DefaultSettingValue("15")]
        public string FocusChartCandle
        {
            // Holds whole minutes but is stored as text, so a window snapshot restores it without
            // conversion. Parsing it is left to whoever reads it.
            get => (string)this["FocusChartCandle"];
            set => this["FocusChartCandle"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("60")]
        public int FocusChartZoom
        {
            // Being an int, a snapshot value for this setting goes through Convert.ChangeType.
            // "60" applies, while "60.5" or an empty string throws there, and the current zoom is
            // kept.
            get => (int)this["FocusChartZoom"];
            set => this["FocusChartZoom"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowCents
        {
            get => (bool)this["ShowCents"];
            set => this["ShowCents"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowMarketMomentum
        {
            get => (bool)this["ShowMarketMomentum"];
            set => this["ShowMarketMomentum"] = value;
        }

        /// <summary>
        /// None of the Mm settings from here on appears in a snapshot key list. They are kept only
        /// through Save, and snapshot import leaves them untouched.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string MmOpenSection
        {
            get => (string)this["MmOpenSection"];
            set => this["MmOpenSection"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Smart")]
        public string MmEntryOrderType
        {
            get => (string)this["MmEntryOrderType"];
            set => this["MmEntryOrderType"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmLiveConfirmedAccounts
        {
            get => (string)this["MmLiveConfirmedAccounts"];
            set => this["MmLiveConfirmedAccounts"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0.06")]
        public decimal MmEntryMaxSpreadDollars
        {
            // The default text 0.06 is converted to decimal by the settings machinery. Decimal
            // holds it exactly, not as a binary fraction.
            get => (decimal)this["MmEntryMaxSpreadDollars"];
            set => this["MmEntryMaxSpreadDollars"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0.5")]
        public decimal MmEntryMaxSpreadPercent
        {
            get => (decimal)this["MmEntryMaxSpreadPercent"];
            set => this["MmEntryMaxSpreadPercent"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int MmEntryFollowMinutes
        {
            get => (int)this["MmEntryFollowMinutes"];
            set => this["MmEntryFollowMinutes"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("2")]
        public decimal MmEntryMaxChasePercent
        {
            get => (decimal)this["MmEntryMaxChasePercent"];
            set => this["MmEntryMaxChasePercent"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmEntryFollowDown
        {
            get => (bool)this["MmEntryFollowDown"];
            set => this["MmEntryFollowDown"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public decimal MmEntryLimitOffset
        {
            // A decimal default of "0" reads back as 0m. Only MmEntryLimitOffsetIsPercent sits
            // beside it in storage; this class does not combine the two.
            get => (decimal)this["MmEntryLimitOffset"];
            set => this["MmEntryLimitOffset"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0.10")]
        public decimal LimitOutOffset
        {
            get => (decimal)this["LimitOutOffset"];
            set => this["LimitOutOffset"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmEntryLimitOffsetIsPercent
        {
            get => (bool)this["MmEntryLimitOffsetIsPercent"];
            set => this["MmEntryLimitOffsetIsPercent"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("10")]
        public decimal MmMaxStopPercent
        {
            get => (decimal)this["MmMaxStopPercent"];
            set => this["MmMaxStopPercent"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("120")]
        public int MmEntryLimitActiveSeconds
        {
            get => (int)this["MmEntryLimitActiveSeconds"];
            set => this["MmEntryLimitActiveSeconds"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmTimoPacing
        {
            get => (bool)this["MmTimoPacing"];
            set => this["MmTimoPacing"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmFillPrePostMarket
        {
            get => (bool)this["MmFillPrePostMarket"];
            set => this["MmFillPrePostMarket"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmSettingsJson
        {
            get => (string)this["MmSettingsJson"];
            set => this["MmSettingsJson"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmSectionsOpen
        {
            get => (bool)this["MmSectionsOpen"];
            set => this["MmSectionsOpen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Visual")]
        public string MmSettingsView
        {
            get => (string)this["MmSettingsView"];
            set => this["MmSettingsView"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoDrivingAccount
        {
            // None of the Timo settings from here on is in a snapshot key list, so snapshot export
            // and import never carry them.
            get => (string)this["TimoDrivingAccount"];
            set => this["TimoDrivingAccount"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TimoDrivingSize
        {
            get => (int)this["TimoDrivingSize"];
            set => this["TimoDrivingSize"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoListening
        {
            get => (bool)this["TimoListening"];
            set => this["TimoListening"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoSurf
        {
            get => (bool)this["TimoSurf"];
            set => this["TimoSurf"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoSurfAsked
        {
            get => (bool)this["TimoSurfAsked"];
            set => this["TimoSurfAsked"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double TimoWindowWidth
        {
            // The Timo window size and place are doubles with their own defaults, separate from
            // the int WindowWidth/WindowHeight/WindowLeft/WindowTop used for the panel window.
            get => (double)this["TimoWindowWidth"];
            set => this["TimoWindowWidth"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double TimoWindowHeight
        {
            get => (double)this["TimoWindowHeight"];
            set => this["TimoWindowHeight"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("-100000")]
        public double TimoWindowLeft
        {
            get => (double)this["TimoWindowLeft"];
            set => this["TimoWindowLeft"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("-100000")]
        public double TimoWindowTop
        {
            get => (double)this["TimoWindowTop"];
            set => this["TimoWindowTop"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoSessionStart
        {
            get => (string)this["TimoSessionStart"];
            set => this["TimoSessionStart"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoFeedsJson
        {
            get => (string)this["TimoFeedsJson"];
            set => this["TimoFeedsJson"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoBackupListConfig
        {
            get => (string)this["TimoBackupListConfig"];
            set => this["TimoBackupListConfig"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("FiveMinute")]
        public string TimoChartRange
        {
            get => (string)this["TimoChartRange"];
            set => this["TimoChartRange"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double TimoChartSlots
        {
            get => (double)this["TimoChartSlots"];
            set => this["TimoChartSlots"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoStartAtBell
        {
            get => (bool)this["TimoStartAtBell"];
            set => this["TimoStartAtBell"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TimoMaxAtOnce
        {
            get => (int)this["TimoMaxAtOnce"];
            set => this["TimoMaxAtOnce"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoStartChosen
        {
            get => (bool)this["TimoStartChosen"];
            set => this["TimoStartChosen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoStartAccount
        {
            get => (string)this["TimoStartAccount"];
            set => this["TimoStartAccount"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoStartBroker
        {
            get => (string)this["TimoStartBroker"];
            set => this["TimoStartBroker"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TimoStartSize
        {
            get => (int)this["TimoStartSize"];
            set => this["TimoStartSize"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoStartMode
        {
            get => (string)this["TimoStartMode"];
            set => this["TimoStartMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool TimoBothSides
        {
            get => (bool)this["TimoBothSides"];
            set => this["TimoBothSides"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoSwing
        {
            get => (bool)this["TimoSwing"];
            set => this["TimoSwing"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoStyleChosen
        {
            get => (bool)this["TimoStyleChosen"];
            set => this["TimoStyleChosen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoStyleRulesToSay
        {
            get => (bool)this["TimoStyleRulesToSay"];
            set => this["TimoStyleRulesToSay"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoEdgeOn
        {
            get => (bool)this["TimoEdgeOn"];
            set => this["TimoEdgeOn"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoOvernight
        {
            get => (string)this["TimoOvernight"];
            set => this["TimoOvernight"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoLastLiveAccount
        {
            get => (string)this["TimoLastLiveAccount"];
            set => this["TimoLastLiveAccount"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Protect")]
        public string TimoWhenIStop
        {
            get => (string)this["TimoWhenIStop"];
            set => this["TimoWhenIStop"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoFullStory
        {
            get => (bool)this["TimoFullStory"];
            set => this["TimoFullStory"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoCloudVoiceUrl
        {
            get => (string)this["TimoCloudVoiceUrl"];
            set => this["TimoCloudVoiceUrl"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoCloudVoiceKey
        {
            get => (string)this["TimoCloudVoiceKey"];
            set => this["TimoCloudVoiceKey"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TimoCloudVoiceRegion
        {
            get => (string)this["TimoCloudVoiceRegion"];
            set => this["TimoCloudVoiceRegion"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Announcer")]
        public string TimoVoicePersona
        {
            get => (string)this["TimoVoicePersona"];
            set => this["TimoVoicePersona"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Black")]
        public string TimoDrivingMode
        {
            get => (string)this["TimoDrivingMode"];
            set => this["TimoDrivingMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimoAutoTradeHeroSeen
        {
            get => (bool)this["TimoAutoTradeHeroSeen"];
            set => this["TimoAutoTradeHeroSeen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MmHeroSeen
        {
            get => (bool)this["MmHeroSeen"];
            set => this["MmHeroSeen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmEntryMode
        {
            get => (string)this["MmEntryMode"];
            set => this["MmEntryMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmStrategyBeforeOneStock
        {
            get => (string)this["MmStrategyBeforeOneStock"];
            set => this["MmStrategyBeforeOneStock"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmExampleSymbol
        {
            get => (string)this["MmExampleSymbol"];
            set => this["MmExampleSymbol"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmFieldSource
        {
            get => (string)this["MmFieldSource"];
            set => this["MmFieldSource"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmExitsKept
        {
            get => (string)this["MmExitsKept"];
            set => this["MmExitsKept"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmArmedJson
        {
            get => (string)this["MmArmedJson"];
            set => this["MmArmedJson"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MmSettingsName
        {
            get => (string)this["MmSettingsName"];
            set => this["MmSettingsName"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("25")]
        public int TickerMaxBacklogSeconds
        {
            // TickerMaxBacklogSeconds and TickerRepeatSeconds are in WindowKeys. A snapshot value
            // is parsed as an int with the invariant culture, so "25" applies and "25s" throws and
            // is skipped.
            get => (int)this["TickerMaxBacklogSeconds"];
            set => this["TickerMaxBacklogSeconds"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("60")]
        public int TickerRepeatSeconds
        {
            get => (int)this["TickerRepeatSeconds"];
            set => this["TickerRepeatSeconds"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EquityAlertSet
        {
            get => (bool)this["EquityAlertSet"];
            set => this["EquityAlertSet"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double MmSettingsHeight
        {
            get => (double)this["MmSettingsHeight"];
            set => this["MmSettingsHeight"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double EquityAlertLevel
        {
            get => (double)this["EquityAlertLevel"];
            set => this["EquityAlertLevel"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EquityAlertAbove
        {
            get => (bool)this["EquityAlertAbove"];
            set => this["EquityAlertAbove"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Today")]
        public string EquityAlertMeasure
        {
            get => (string)this["EquityAlertMeasure"];
            set => this["EquityAlertMeasure"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string EquityAlertAccounts
        {
            // The only equity-alert setting in WindowKeys, and it is personal, so a shareable
            // capture drops it. EquityAlertLevel, EquityAlertAbove and the other alert settings
            // are in no snapshot.
            get => (string)this["EquityAlertAccounts"];
            set => this["EquityAlertAccounts"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EquityAlertFired
        {
            get => (bool)this["EquityAlertFired"];
            set => this["EquityAlertFired"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string EquityAlertArmedFor
        {
            get => (string)this["EquityAlertArmedFor"];
            set => this["EquityAlertArmedFor"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string HeroHiddenAccounts
        {
            // HeroHiddenAccounts is personal: it travels in a full window capture but not in a
            // personal=false one.
            get => (string)this["HeroHiddenAccounts"];
            set => this["HeroHiddenAccounts"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Top")]
        public string AccountBarEdge
        {
            get => (string)this["AccountBarEdge"];
            set => this["AccountBarEdge"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public string HeroScale
        {
            // Stored as text and carried raw by both snapshot kinds, so "1" stays "1". Any numeric
            // use parses it outside this class.
            get => (string)this["HeroScale"];
            set => this["HeroScale"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SummaryAccount
        {
            // SummaryAccount is personal, while SummarySide is an ordinary window key, so a
            // shareable snapshot keeps the side but not the account.
            get => (string)this["SummaryAccount"];
            set => this["SummaryAccount"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("All")]
        public string SummarySide
        {
            get => (string)this["SummarySide"];
            set => this["SummarySide"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TickerCustomLink
        {
            get => (string)this["TickerCustomLink"];
            set => this["TickerCustomLink"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TickerCustomConfigs
        {
            get => (string)this["TickerCustomConfigs"];
            set => this["TickerCustomConfigs"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Minimal")]
        public string TickerMode
        {
            get => (string)this["TickerMode"];
            set => this["TickerMode"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PnlDetailShowPremarket
        {
            get => (bool)this["PnlDetailShowPremarket"];
            set => this["PnlDetailShowPremarket"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PoppedPanes
        {
            // PoppedPanes is in WindowKeys but not ArrangementKeys. PoppedWindowBounds,
            // TicketFloatSpot and PoppedDockedPanes are in neither list.
            get => (string)this["PoppedPanes"];
            set => this["PoppedPanes"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PoppedWindowBounds
        {
            get => (string)this["PoppedWindowBounds"];
            set => this["PoppedWindowBounds"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TicketFloatSpot
        {
            get => (string)this["TicketFloatSpot"];
            set => this["TicketFloatSpot"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PoppedDockedPanes
        {
            get => (string)this["PoppedDockedPanes"];
            set => this["PoppedDockedPanes"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string StrategiesColumnWidths
        {
            get => (string)this["StrategiesColumnWidths"];
            set => this["StrategiesColumnWidths"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrivateAccounts
        {
            // PrivateAccounts, PrivateAccountNames and PrivateAccountCharts are all personal. They
            // leave a snapshot only when captured with personal=true, the default.
            get => (string)this["PrivateAccounts"];
            set => this["PrivateAccounts"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrivateAccountNames
        {
            get => (string)this["PrivateAccountNames"];
            set => this["PrivateAccountNames"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrivateAccountCharts
        {
            get => (string)this["PrivateAccountCharts"];
            set => this["PrivateAccountCharts"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string FloatingArrangement
        {
            // ApplyWindow writes FloatingArrangement and DockedArrangement from the same
            // CaptureArrangement text. Neither is in a key list, so one snapshot never nests
            // another. ActiveArrangementDocked is left alone by every apply method.
            get => (string)this["FloatingArrangement"];
            set => this["FloatingArrangement"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DockedArrangement
        {
            get => (string)this["DockedArrangement"];
            set => this["DockedArrangement"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ActiveArrangementDocked
        {
            get => (bool)this["ActiveArrangementDocked"];
            set => this["ActiveArrangementDocked"] = value;
        }

        /// <summary>
        /// The base window snapshot, as captured by <see cref="CaptureWindow"/>.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultWindow
        {
            // Not in WindowKeys, so a window snapshot never contains or overwrites the stored base
            // snapshot.
            get => (string)this["DefaultWindow"];
            set => this["DefaultWindow"] = value;
        }

        #endregion

        #region Whole-window snapshot format (default, export/import)

        /// <summary>
        /// The window settings as one self-describing XML document
        /// (&lt;BPLUSWINDOW v="1"&gt;&lt;S n=".." v=".."/&gt;…).
        /// personal=false drops PersonalWindowKeys — the shareable exchange
        /// format.
        /// </summary>
        internal string CaptureWindow(bool personal = true)
        {
            // XmlDocument escapes names and values. The result is OuterXml of a document with no
            // declaration node, so it begins directly with the BPLUSWINDOW element.
            var doc = new XmlDocument();
            var root = doc.CreateElement("BPLUSWINDOW");
            // Marks the format version. ApplyWindow checks only the root name and never reads this
            // attribute.
            root.SetAttribute("v", "1");
            doc.AppendChild(root);
            // Walks WindowKeys in order, so the S elements come out in that order. Every key must
            // name a property declared here, because the indexer read below throws for an unknown
            // name.
            foreach (var key in WindowKeys)
            {
                // Array.IndexOf is a linear, case-sensitive search. With personal=false, all 8
                // PersonalWindowKeys are skipped, leaving 41 of the 49 WindowKeys.
                if (!personal && Array.IndexOf(PersonalWindowKeys, key) >= 0) continue;
                var node = doc.CreateElement("S");
                node.SetAttribute("n", key);
                // The invariant culture writes bools as True/False and decimals with a dot, for
                // example 0.06, which is the form ApplyWindow parses back. The ?? guard writes an
                // empty attribute if the conversion yields null.
                node.SetAttribute("v", Convert.ToString(this[key], CultureInfo.InvariantCulture) ?? "");
                root.AppendChild(node);
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Applies a snapshot from <see cref="CaptureWindow"/>.
        /// </summary>
        internal bool ApplyWindow(string window)
        {
            // Returns false without changing any setting when the text is null, blank or not
            // well-formed, or has a different root element. Once past these checks it returns
            // true, even if no S element matched.
            if (string.IsNullOrWhiteSpace(window)) return false;
            var doc = new XmlDocument();
            // A null XmlResolver keeps LoadXml from fetching external DTDs or entities that the
            // text refers to.
            doc.XmlResolver = null;
            try { doc.LoadXml(window); }
            catch (XmlException) { return false; }
            // An ARRANGEMENT document is refused here. The v attribute is not checked, so a
            // document with the right root is read whatever version it claims.
            if (doc.DocumentElement?.Name != "BPLUSWINDOW") return false;
            // Settings with no element in the snapshot keep their current values. Applying a
            // shareable capture therefore leaves the personal keys as they are.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // Comments, text and other non-element children give a null key and are skipped,
                // as are elements without n. The element's own name is not checked, so any child
                // element carrying n is read.
                var key = (node as XmlElement)?.GetAttribute("n");
                // Only WindowKeys are applied, so a snapshot cannot set DefaultWindow, the
                // arrangement copies or any other setting. A key that occurs twice is applied
                // twice, and the later value wins.
                if (string.IsNullOrEmpty(key) || Array.IndexOf(WindowKeys, key) < 0) continue;
                var raw = ((XmlElement)node).GetAttribute("v");
                try
                {
                    // String settings take the attribute text as it is. Other types are parsed
                    // with the invariant culture, for example "True" to bool, "820" to int and
                    // "0.5" to decimal. A value that fails, such as "abc" for an int, throws; the
                    // catch keeps that setting's current value and the loop goes on.
                    var type = Properties[key].PropertyType;
                    this[key] = type == typeof(string)
                        ? raw
                        : Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                }
                catch (Exception) { /* unknown type / bad value — keep this setting */ }
            }
            // A whole-window restore becomes the current arrangement for both
            // the docked and the floating copies.
            var arrangement = CaptureArrangement();
            // Captured after the loop, so it reflects the values just applied. It is the personal
            // form, including EquityCurveAccount and AccountRailOrder.
            DockedArrangement = arrangement;
            FloatingArrangement = arrangement;
            // One Save for the whole import. It is deferred inside a BatchSaves scope and skipped
            // in the sandbox, while the new values are already live in memory.
            Save();
            return true;
        }

        #endregion

        #region Layout snapshot (manual export/import)

        /// <summary>
        /// Shorthand for the personal form, which ApplyWindow and CompactArrangementFromCurrent
        /// both use.
        /// </summary>
        internal string CaptureArrangement() => CaptureArrangement(true);

        /// <summary>
        /// The layout snapshot. personal=false drops PersonalWindowKeys
        /// (accounts, names, charts, the alert set) — the exchange format.
        /// </summary>
        internal string CaptureArrangement(bool personal)
        {
            // Same layout as CaptureWindow, but with root ARRANGEMENT, no v attribute and only the
            // 14 ArrangementKeys. With personal=false, EquityCurveAccount and AccountRailOrder are
            // dropped, leaving 12.
            var doc = new XmlDocument();
            var root = doc.CreateElement("ARRANGEMENT");
            doc.AppendChild(root);
            foreach (var key in ArrangementKeys)
            {
                if (!personal && Array.IndexOf(PersonalWindowKeys, key) >= 0) continue;
                var node = doc.CreateElement("S");
                node.SetAttribute("n", key);
                node.SetAttribute("v", Convert.ToString(this[key], CultureInfo.InvariantCulture) ?? "");
                root.AppendChild(node);
            }
            return doc.OuterXml;
        }

        internal bool ApplyArrangement(string arrangement)
        {
            // Mirrors ApplyWindow, with ARRANGEMENT as the expected root and ArrangementKeys as
            // the allowed list. A BPLUSWINDOW document is refused, and window-only keys such as
            // Theme inside an arrangement document are ignored.
            if (string.IsNullOrWhiteSpace(arrangement)) return false;
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            try { doc.LoadXml(arrangement); }
            catch (XmlException) { return false; }
            if (doc.DocumentElement?.Name != "ARRANGEMENT") return false;
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                var key = (node as XmlElement)?.GetAttribute("n");
                // Keys outside ArrangementKeys are skipped. Unlike ApplyWindow, this method does
                // not refresh DockedArrangement or FloatingArrangement.
                if (string.IsNullOrEmpty(key) || Array.IndexOf(ArrangementKeys, key) < 0) continue;
                var raw = ((XmlElement)node).GetAttribute("v");
                try
                {
                    // Conversion failures keep the current value, as in ApplyWindow. For example,
                    // HeroVisible with v="yes" fails bool parsing, and HeroVisible is left as it
                    // was.
                    var type = Properties[key].PropertyType;
                    this[key] = type == typeof(string)
                        ? raw
                        : Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                }
                catch (Exception) { /* unknown type / bad value — keep this setting */ }
            }
            // Saves once, under the same sandbox and batch rules as any other Save call.
            Save();
            return true;
        }

        /// <summary>
        /// An arrangement snapshot taken with the hero hidden and the ticket
        /// sliding instead of docked; the current values are put back
        /// afterwards.
        /// </summary>
        internal string CompactArrangementFromCurrent()
        {
            // The hero flag is kept as its text, True or False, and parsed back after the capture;
            // ticketMode and restore keep the two ticket strings. Nothing here calls Save, so this
            // method never writes the temporary values to the store.
            var showTicket = Convert.ToString(HeroVisible);
            var ticketMode = TicketMode;
            var restore = TicketRestoreMode;
            HeroVisible = false;
            // Only Docked is switched. Worked example: True, Docked, Docked is captured as False,
            // Sliding, Sliding, then set back to True, Docked, Docked. A TicketMode of Sliding
            // would be captured as Sliding and left unchanged.
            if (TicketMode == "Docked") TicketMode = "Sliding";
            TicketRestoreMode = "Sliding";
            // The personal form is captured, so the compact text includes EquityCurveAccount and
            // AccountRailOrder with their current values.
            var block = CaptureArrangement();
            // The values are restored through the setters in the same order they were changed. The
            // caller gets the compact text while the live settings are back to what they were
            // before the call.
            HeroVisible = bool.Parse(showTicket);
            TicketMode = ticketMode;
            TicketRestoreMode = restore;
            return block;
        }

        #endregion
    }
}
