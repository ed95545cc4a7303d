/*
 * Moves settings between the Options window's view model and the application's live settings. Read
 * copies values out of the user's ConfigSettings, GuiEnvironment statics and a few stores into a
 * fresh OptionsValues. Apply takes the values as read and as edited, collects the names of the
 * properties that differ, and writes only those back, to the live statics and usually to the
 * settings. It does this in a fixed sequence of named groups, each surviving the others' failures.
 * Trade sizes can also be pushed and restored directly, and the lookup lists the window shows are
 * built lazily and cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvvoTia;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.EndOfDayV2;
using CyleNia.TIProGUI.Messaging;
using CyleNia.TIProGUI.ModernConfig;
using CyleNia.TIProGUI.OptionsV2;
using CyleNia.TIProGUI.QuickButtonEditorV2;
using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// The effects half of the new Options window: reads the live settings into a view model,
    /// and applies an edited one back - the contract is IOptionsWorld's.
    /// 
    /// This class writes the same static fields and GuiEnvironment collections the rest of
    /// the application reads, and the matching entries of the user's settings.
    /// </summary>
    public sealed class OptionsV2World : IOptionsWorld
    {
        /// <summary>The point size the application has always used; a font saved at this size
        /// reads back as 8.</summary>
        private const float DefaultFontSize = 8.25f;

        /// <summary>
        /// Held for the life of this object; Read and Apply both read and write this same settings
        /// instance.
        /// </summary>
        private readonly ConfigSettings _userConfig;
        /// <summary>
        /// The three dependencies are factories that are invoked at each use rather than once here,
        /// so every read sees whatever instance they return at that moment.
        /// </summary>
        private readonly Func<IConnectionMaster> _connectionMaster;
        private readonly Func<ConnectionHelper> _connectionHelper;
        private readonly Func<UpgradeInfo> _upgradeInfo;

        /// <summary>The connection choices and the time zone list are worked out once when
        /// first asked for.</summary>
        private List<ConnectionChoice> _connections;
        private List<TimeZoneChoice> _timeZones;
        /// <summary>
        /// Filled on first use by FontFamilies and kept for the life of this object.
        /// </summary>
        private List<string> _fontFamilies;
        /// <summary>
        /// Refilled by every call to Read, and filled on first use of NotificationMonitors when
        /// Read has not run yet; either way the list is built around the monitor that is current at
        /// that moment.
        /// </summary>
        private List<MonitorChoice> _notificationMonitors;

        public OptionsV2World(ConfigSettings userConfig,
                              Func<IConnectionMaster> connectionMaster,
                              Func<ConnectionHelper> connectionHelper,
                              Func<UpgradeInfo> upgradeInfo)
        {
            _userConfig = userConfig;
            _connectionMaster = connectionMaster;
            _connectionHelper = connectionHelper;
            _upgradeInfo = upgradeInfo;
        }

        /// <summary>
        /// Builds a new OptionsValues on each call. The time zone reads as the saved id only when
        /// the TimeZones list holds it as a non-local entry; a saved id this machine does not know,
        /// or the local one, reads as TimeZoneInfo.Local.Id. The trade sizes come from the live
        /// GuiEnvironment fields, not from the settings object.
        /// </summary>
        public OptionsValues Read()
        {
            var u = _userConfig;
            var v = new OptionsValues();

            // Font - only a plain bold style reads as bold.
            Font font = u.Fonts;
            v.FontName = font.Name;
            // The cast truncates the point size, so the default 8.25 reads as 8; ApplyFont turns 8
            // back into 8.25 for Microsoft Sans Serif so that the round trip holds.
            v.FontSize = (int)font.Size;
            v.FontBold = font.Style == System.Drawing.FontStyle.Bold;

            // App settings
            v.AdvancedConfigWindow = !u.UseSmallConfigWindow;
            v.ShowGridLines = u.GridLines;
            v.HighlightRows = u.RowHighLight;
            v.SnapWindows = u.SnapToGrid;
            // This is read from a file under the data directory rather than from the user's
            // settings; the sharp display group in Apply writes it back the same way.
            v.SharpDisplay = StartupDpi.ChoiceIsOn(GuiEnvironment.DataDirectory);
            v.ShowCsvLogger = u.CSVLogger;
            v.SendSymbolOnSingleClick = u.IntegrationSupport;
            v.UseUpDownKeys = u.UseUpDownKeys;
            v.IdeaSurfing = u.SurfingEnabled;
            v.BeakerOpensOddsMakerClassic = GuiEnvironment.BeakerOpensOddsMakerClassic;
            v.EndOfDayCard = EodStore.Enabled;
            v.LiveQuotesInLists = u.LiveQuotesInLists;

            // Connection - the name of the current connection, found by identity
            v.ConnectionName = CurrentConnectionName();
            v.HttpTimeoutMs = u.HttpTimeout;
            // Any SocksVersion other than "5", null included, reads as false; ApplyConnection
            // writes back either "5" or "4".
            v.ProxySocks5 = u.SocksVersion == "5";
            v.ProxyHost = u.SocksHost;
            v.ProxyPort = u.SocksPort;
            v.ProxyUserName = u.SocksUserName;
            v.ProxyPassword = u.SocksPassword;

            // Layouts - the Layouts field encodes the saving mode (0/1/2); any other value
            // reads as the last choice.
            v.SaveLayout = u.Layouts == 0 ? LayoutSaving.Automatically
                           : u.Layouts == 1 ? LayoutSaving.Manually
                           : LayoutSaving.Ask;

            // Windows behavior
            v.OpenRelativeToMainWindow = u.OpenRelativeToMainWindow;
            v.OpenInDockWindow = u.OpenInDockWindow;
            v.ShowDockedWindowInstructions = u.ShowDockedWindowInstructions;
            v.AutosizeColumns = u.AutosizeColumns;
            v.IgnoreMinColumnSizes = u.IgnoreMinColumnSizes;
            v.WarnOnPrivateList = GuiEnvironment.WarnOnPrivateList;
            v.OpenClassicWindowsAsV2 = GuiEnvironment.OpenClassicWindowsAsV2;
            v.ShowLayoutConversionSummary = GuiEnvironment.ShowLayoutConversionSummary;

            // Time options
            v.TimeZoneId = TimeZones.Any(z => z.Id == u.TimeZone && !z.IsLocal)
                ? u.TimeZone
                : TimeZoneInfo.Local.Id;
            v.MilitaryTime = u.ShowMilitaryTime;

            // Twitter - the current set of hashtags, one per line: the user's own set, or
            // the built-in default when there is none.
            v.HashtagsText = string.Join("\r\n", u.UserHashTags != null && u.UserHashTags.Count > 0
                ? u.UserHashTags
                : GuiEnvironment.DefaultHashtags);

            // On-screen messages - where the notification window appears and on which screen.
            v.NotificationMonitor = NotificationSettings.Monitor;
            v.NotificationCorner = NotificationSettings.Corner;
            // Caches the monitor choices built around the monitor just read, so
            // NotificationMonitors returns this list instead of building its own.
            _notificationMonitors = NotificationPlacement.Choices(NotificationSettings.Monitors(), v.NotificationMonitor);

            // Advanced
            v.ShowBetaUpgrades = u.ShowBetaUpgrades;

            // Trade sizes - the current values of the live fields.
            v.AiSizing = GuiEnvironment.AiPositionSizingType;
            v.AiDollars = GuiEnvironment.AiDollarsPerTrade;
            v.AiShares = GuiEnvironment.AiSharesPerTrade;
            v.AiRisk = GuiEnvironment.AiRiskDollars;
            v.HollyDollars = GuiEnvironment.HollyDefaultDollars;
            v.MmSize = GuiEnvironment.MMPositionSize;
            v.MmMode = GuiEnvironment.MMPositionSizingMode;

            // AI Signals chart
            v.ChartFollowsAiSignal = u.ChartFollowsAiSignalTimeframe;

            // Brokerage+ connection
            v.AutoReconnectBrokers = u.AutoReconnectBrokers;
            v.UseLastTradePrice = u.UseLastForPlCalculation;

            // Brokerage+ orders
            v.ShowOrderConfirmation = u.OEPShowOrderConfirmationPopup;
            // The decimal order settings are widened to double for the view model; ApplyOrders
            // casts them back to decimal when they change.
            v.DefaultQuantity = (double)u.OEPDefaultOrderQuantity;
            v.QuantityUnits = u.OEPDefaultOrderQuantityUnits;
            v.MatchPositions = u.OEPOrderMatchPositions;
            v.IncrementDollars = (double)u.OEPOrderIncrementDollars;
            v.IncrementShares = u.OEPOrderIncrementShares;
            v.OrderSide = u.OEPDefaultOrderSide;
            v.OrderType = u.OEPDefaultOrderType;
            v.OrderPrice = u.OEPDefaultOrderPrice;
            v.LimitPriceOffset = (double)u.OEPDefaultLimitPriceOffset;
            v.TimeInForce = u.OEPDefaultTIFSetting;
            v.TimeInForceCustomValue = u.OEPDefaultTIFCustomValue;
            v.TimeInForceCustomUnit = u.OEPDefaultTIFCustomIncrement;
            v.FillAfterHours = u.OEPTIFFillAfterHours;
            v.TimeStopMinutes = u.OEPDefaultTimeStopMinutes;
            v.TimeStopSetting = u.OEPDefaultTimeStopSetting;
            v.TimeStopDays = u.OEPDefaultTimeStopDays;
            v.StopLoss = u.OEPStopLoss;
            v.StopLossValue = (double)u.OEPDefaultStopLossValue;
            v.StopLossType = u.OEPDefaultStopLossType;
            v.ProfitTarget = u.OEPProfitTarget;
            v.ProfitTargetValue = (double)u.OEPDefaultProfitTargetValue;
            v.ProfitTargetType = u.OEPDefaultProfitTargetType;
            v.MaxDollars = (double)u.OEPOrderMaximumDollars;
            v.MaxShares = u.OEPOrderMaximumShares;

            // Quick buttons - copies, so editing them is safe.
            v.ActiveButtons = QuickButtons.CloneAll(GuiEnvironment.BPlusActiveButtons);
            v.CustomButtons = QuickButtons.CloneAll(GuiEnvironment.BPlusCustomButtons);

            return v;
        }

        // "Which connection is active" is found by identity, because the settings only
        // keep a name.
        private string CurrentConnectionName()
        {
            var helper = _connectionHelper();
            var master = _connectionMaster();
            // When the master factory returns null, current stays null, so the loop can only match
            // an entry whose factory is itself null; otherwise the saved ConnectionName is
            // returned.
            IConnectionFactory current = master == null ? null : master.ConnectionBase.ConnectionFactory;
            foreach (KeyValuePair<string, IConnectionFactory> pair in helper.Connections)
            {
                // Reference comparison - IConnectionFactory does not promise value equality.
                if (pair.Value == current)
                    return pair.Key;
            }

            // Not found - the saved choice wins.
            return _userConfig.ConnectionName;
        }

        /// <summary>
        /// The before argument serves only to work out changed, the set of property names
        /// Differences reports. The groups below test these names as plain strings, so renaming an
        /// OptionsValues property means renaming its string here too. Groups run in the order
        /// written. Each one is wrapped by Group, so a failure is logged and listed in the report,
        /// and the later groups still run.
        /// </summary>
        public ApplyReport Apply(OptionsValues before, OptionsValues after)
        {
            var report = new ApplyReport();
            var changed = new HashSet<string>(before.Differences(after));
            // any is true when at least one given name is in changed. For example, any of
            // FontName, FontSize and FontBold is true when only FontBold differs.
            Func<string[], bool> any = names => names.Any(changed.Contains);
            var u = _userConfig;

            // Connection and network - first, so the reconnect is asked for before anything
            // else in this window is applied.
            Group(report, "connection", () => ApplyConnection(after, changed, report));

            Group(report, "layouts", () =>
            {
                // The enum is stored by its numeric value, and Read maps 0 and 1 back to
                // Automatically and Manually and anything else to Ask. The round trip therefore
                // holds when those two enum members are numbered 0 and 1.
                if (changed.Contains("SaveLayout"))
                    u.Layouts = (int)after.SaveLayout;

                if (changed.Contains("OpenRelativeToMainWindow"))
                {
                    GuiEnvironment.openRelativeToMainWindow = after.OpenRelativeToMainWindow;
                    // the negation that is maintained everywhere else
                    GuiEnvironment.ConfigWindowRemembersLocation = !after.OpenRelativeToMainWindow;
                    u.OpenRelativeToMainWindow = after.OpenRelativeToMainWindow;
                }
                if (changed.Contains("OpenInDockWindow"))
                {
                    GuiEnvironment.openInDockWindow = after.OpenInDockWindow;
                    u.OpenInDockWindow = after.OpenInDockWindow;
                }
                if (changed.Contains("ShowDockedWindowInstructions"))
                {
                    GuiEnvironment.showDockedWindowInstructions = after.ShowDockedWindowInstructions;
                    u.ShowDockedWindowInstructions = after.ShowDockedWindowInstructions;
                }
                if (changed.Contains("AutosizeColumns"))
                {
                    GuiEnvironment.autosizeColumns = after.AutosizeColumns;
                    u.AutosizeColumns = after.AutosizeColumns;
                }
                if (changed.Contains("IgnoreMinColumnSizes"))
                {
                    GuiEnvironment.ignoreMinColumnSizes = after.IgnoreMinColumnSizes;
                    u.IgnoreMinColumnSizes = after.IgnoreMinColumnSizes;
                }
                // WarnOnPrivateList is written only to the live static, which is also where Read
                // takes it from.
                if (changed.Contains("WarnOnPrivateList"))
                    GuiEnvironment.WarnOnPrivateList = after.WarnOnPrivateList;
                if (changed.Contains("OpenClassicWindowsAsV2"))
                {
                    GuiEnvironment.OpenClassicWindowsAsV2 = after.OpenClassicWindowsAsV2;
                    u.OpenClassicWindowsAsV2 = after.OpenClassicWindowsAsV2;
                }
                if (changed.Contains("ShowLayoutConversionSummary"))
                {
                    GuiEnvironment.ShowLayoutConversionSummary = after.ShowLayoutConversionSummary;
                    u.ShowLayoutConversionSummary = after.ShowLayoutConversionSummary;
                }
            });

            Group(report, "time options", () =>
            {
                if (changed.Contains("TimeZoneId"))
                    u.TimeZone = after.TimeZoneId;     // only ever a real zone from the list
                if (changed.Contains("MilitaryTime"))
                {
                    u.ShowMilitaryTime = after.MilitaryTime;
                    // The helper gets the value just stored, so the live display and the setting
                    // agree.
                    GuiEnvironment.ApplyShowMilitaryTime(u.ShowMilitaryTime);
                }
            });

            Group(report, "grid lines", () =>
            {
                if (!changed.Contains("ShowGridLines"))
                    return;
                GuiEnvironment.ShowGridLines = after.ShowGridLines;
                u.GridLines = after.ShowGridLines;
                // Each of the three grid groups stores its switch and then walks a snapshot of
                // open forms. It calls only the forms that implement the matching interface; all
                // other forms are left as they are.
                foreach (Form form in OpenForms())
                    (form as IGrid)?.setGridLines();
            });

            Group(report, "row highlight", () =>
            {
                if (!changed.Contains("HighlightRows"))
                    return;
                GuiEnvironment.HighlightGridRow = after.HighlightRows;
                u.RowHighLight = after.HighlightRows;
                foreach (Form form in OpenForms())
                    (form as IRowSelect)?.chooseRowSelect();
            });

            Group(report, "snap windows", () =>
            {
                if (!changed.Contains("SnapWindows"))
                    return;
                GuiEnvironment.SnapToGrid = after.SnapWindows;
                u.SnapToGrid = after.SnapWindows;
                foreach (Form form in OpenForms())
                    (form as ISnapToGrid)?.SetSnapToGrid(GuiEnvironment.SnapToGrid);
            });

            Group(report, "sharp display", () =>
            {
                if (!changed.Contains("SharpDisplay"))
                    return;
                // This is written only to the data-directory file; nothing is pushed to open
                // windows here.
                StartupDpi.SaveChoice(GuiEnvironment.DataDirectory, after.SharpDisplay);
            });

            Group(report, "configuration window", () =>
            {
                if (!changed.Contains("AdvancedConfigWindow"))
                    return;
                // The view model's switch is the inverse of the stored one: AdvancedConfigWindow
                // true stores UseSmallConfigWindow false and selects the traditional factory.
                bool small = !after.AdvancedConfigWindow;
                u.UseSmallConfigWindow = small;
                GuiEnvironment.SmallConfigWindow = small;
                // The change takes effect the next time a configuration window is opened.
                if (small)
                    ConfigWindowWrapper.DefaultFactory = SmallConfigWindowWrapper.Factory;
                else
                    ConfigWindowWrapper.DefaultFactory = CyleNia.TIProGUI.TraditionalConfigWindowWrapper.Factory;
            });

            Group(report, "integration", () =>
            {
                if (changed.Contains("SendSymbolOnSingleClick"))
                {
                    GuiEnvironment.IntegrationSupportSingleClick = after.SendSymbolOnSingleClick;
                    u.IntegrationSupport = after.SendSymbolOnSingleClick;
                }
                if (changed.Contains("UseUpDownKeys"))
                {
                    GuiEnvironment.IntegrationSupportUpDownKeys = after.UseUpDownKeys;
                    u.UseUpDownKeys = after.UseUpDownKeys;
                }
                // IdeaSurfing is written only to the settings; no live static is set for it here.
                if (changed.Contains("IdeaSurfing"))
                    u.SurfingEnabled = after.IdeaSurfing;
                if (changed.Contains("BeakerOpensOddsMakerClassic"))
                {
                    GuiEnvironment.BeakerOpensOddsMakerClassic = after.BeakerOpensOddsMakerClassic;
                    u.BeakerOpensOddsMakerClassic = after.BeakerOpensOddsMakerClassic;
                }
                // EodStore.Enabled is both where Read takes this switch from and the only place it
                // is written.
                if (changed.Contains("EndOfDayCard"))
                    EodStore.Enabled = after.EndOfDayCard;
                // The logger window reads this switch when it opens.
                if (changed.Contains("ShowCsvLogger"))
                {
                    GuiEnvironment.CSVLogger = after.ShowCsvLogger;
                    u.CSVLogger = after.ShowCsvLogger;
                }
            });

            Group(report, "font", () =>
            {
                // A difference in any one of the three font properties rebuilds the whole font
                // from all three values in after.
                if (!any(new[] { "FontName", "FontSize", "FontBold" }))
                    return;
                ApplyFont(after);
            });

            Group(report, "upgrades", () =>
            {
                if (changed.Contains("ShowBetaUpgrades"))
                    u.ShowBetaUpgrades = after.ShowBetaUpgrades;
            });

            Group(report, "notifications", () =>
            {
                // Both the monitor and the corner are saved together, even when only one of them
                // differs.
                if (!any(new[] { "NotificationMonitor", "NotificationCorner" }))
                    return;
                // Into the settings file - and onto the messages already shown.
                NotificationSettings.Save(after.NotificationMonitor, after.NotificationCorner);
                MessageCenter.PlacementChanged();
            });

            Group(report, "hashtags", () =>
            {
                if (!changed.Contains("HashtagsText"))
                    return;
                ApplyHashtags(after);
            });

            Group(report, "live prices in lists", () =>
            {
                if (!changed.Contains("LiveQuotesInLists"))
                    return;
                GuiEnvironment.LiveQuotesInLists = after.LiveQuotesInLists;
                u.LiveQuotesInLists = after.LiveQuotesInLists;
            });

            Group(report, "AI signal chart timeframe", () =>
            {
                if (!changed.Contains("ChartFollowsAiSignal"))
                    return;
                GuiEnvironment.ChartFollowsAiSignalTimeframe = after.ChartFollowsAiSignal;
                u.ChartFollowsAiSignalTimeframe = after.ChartFollowsAiSignal;
            });

            Group(report, "Brokerage+ connection", () =>
            {
                if (changed.Contains("AutoReconnectBrokers"))
                {
                    GuiEnvironment.AutoReconnectBrokers = after.AutoReconnectBrokers;
                    u.AutoReconnectBrokers = after.AutoReconnectBrokers;
                }
                if (changed.Contains("UseLastTradePrice"))
                {
                    GuiEnvironment.UseLastForPlCalculation = after.UseLastTradePrice;
                    u.UseLastForPlCalculation = after.UseLastTradePrice;
                }
            });

            // The closures capture ordersChanged and buttonsChanged, and the open windows group
            // reads them later. If ApplyOrders or ApplyButtons throws, its assignment never runs
            // and the flag stays false, so open controls are not refreshed for that part.
            bool ordersChanged = false;
            Group(report, "Brokerage+ orders", () => { ordersChanged = ApplyOrders(after, changed); });

            // Quick buttons - the working sets read by the order entry panel and the
            // positions grid.
            bool buttonsChanged = false;
            Group(report, "quick buttons", () => { buttonsChanged = ApplyButtons(after, changed); });

            Group(report, "trade sizes", () =>
            {
                // Trade sizes are compared against the live statics rather than against changed.
                // Values already pushed by ApplyAiTradeSize or ApplyMoneyMachineSize, and
                // unchanged since, are therefore not written again, and ReloadIfHistorical is not
                // repeated. These values go only to GuiEnvironment, not to the user's settings.
                if (AiSizeDiffers(after))
                    SetAiTradeSize(after);
                if (MoneyMachineSizeDiffers(after))
                    SetMoneyMachineSize(after);
            });

            Group(report, "open windows", () =>
            {
                // The controls already open hold their own copies of the order fields and
                // the custom buttons; windows opened later read the new sets themselves.
                if (ordersChanged)
                    UpdateOrderEntryControls();
                // The positions grid also shows the custom quick buttons, so it is refreshed on
                // either change, while order entry controls follow only the order fields.
                if (ordersChanged || buttonsChanged)
                    UpdatePositionsGridControls();

                // The suggested quantity - told to whoever listens.
                if (changed.Contains("DefaultQuantity") || changed.Contains("QuantityUnits"))
                    GuiEnvironment.OnDefaultTradeSizeUpdated?.Invoke(
                        GuiEnvironment.OEPDefaultOrderQuantity,
                        GuiEnvironment.OEPDefaultOrderQuantityUnits,
                        "Options");

                // AI positions are resent from the manager's last update, so a new sizing
                // rule shows without waiting for the next signal event.
                AiDataManager.Instance().ResendLastUpdates();

                // Charts keep a formatting snapshot in the browser, so they are told explicitly.
                if (any(new[] { "FontName", "FontSize", "FontBold", "ShowGridLines", "HighlightRows" }))
                    UpdateCharts();
            });

            return report;
        }

        /// <summary>
        /// Example: if ApplyFont throws with message M, the log gets "applying the font failed" and
        /// Problems gains "font (M)", and Apply moves on to the next group. Anything the part wrote
        /// before it threw stays written.
        /// </summary>
        private static void Group(ApplyReport report, string what, Action apply)
        {
            try
            {
                apply();
            }
            catch (Exception x)
            {
                // The window reports that something did not apply, and the rest of the
                // settings are applied all the same.
                SupportUploadLogger.LogError($"OptionsV2World - applying the {what} failed", x);
                report.Problems.Add(what + " (" + x.Message + ")");
            }
        }

        /// <summary>
        /// Forms already disposed when the snapshot is taken are left out, so callers only cast and
        /// call forms that were alive at that point.
        /// </summary>
        private static List<Form> OpenForms()
        {
            // A snapshot - applying a change can close or open windows.
            return System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList();
        }

        /// <summary>
        /// Each of three changes, connection name, HTTP timeout or proxy, sets reconnect. A single
        /// HardReset follows at the end however many of them changed, and report.Reconnected
        /// records that it happened.
        /// </summary>
        private void ApplyConnection(OptionsValues after, HashSet<string> changed, ApplyReport report)
        {
            var u = _userConfig;
            bool reconnect = false;

            if (changed.Contains("ConnectionName"))
            {
                var helper = _connectionHelper();
                // A name missing from the helper's dictionary is ignored: the factory, the saved
                // choice and the reconnect flag are all left as they were for that change.
                if (helper.Connections.TryGetValue(after.ConnectionName, out IConnectionFactory factory))
                {
                    _connectionMaster().ConnectionBase.ConnectionFactory = factory;
                    helper.SaveConnection(after.ConnectionName);
                    reconnect = true;
                }
            }

            if (changed.Contains("HttpTimeoutMs"))
            {
                HttpConnection.Timeout = after.HttpTimeoutMs;
                u.HttpTimeout = after.HttpTimeoutMs;
                reconnect = true;
            }

            if (changed.Contains("ProxyHost") || changed.Contains("ProxyPort")
             || changed.Contains("ProxyUserName") || changed.Contains("ProxyPassword")
             || changed.Contains("ProxySocks5"))
            {
                // All five proxy fields are written from after together, even when only one
                // differs. TcpIpConnection's statics are then set from the settings just stored,
                // so the two never disagree.
                u.SocksHost = after.ProxyHost;
                u.SocksPort = after.ProxyPort;
                u.SocksUserName = after.ProxyUserName;
                u.SocksPassword = after.ProxyPassword;
                u.SocksVersion = after.ProxySocks5 ? "5" : "4";
                TcpIpConnection.SocksUsername = u.SocksUserName;
                TcpIpConnection.SocksPassword = u.SocksPassword;
                TcpIpConnection.SocksAddress = u.SocksHost;
                TcpIpConnection.SocksPort = u.SocksPort;
                TcpIpConnection.SetSocksVersion(u.SocksVersion);
                reconnect = true;
            }

            if (reconnect)
            {
                _connectionMaster().LoginManager.HardReset();
                report.Reconnected = true;
            }
        }

        private void ApplyFont(OptionsValues after)
        {
            // The default font's size is 8.25 but is shown as 8 - one special case.
            float size = after.FontSize;
            // Example: Microsoft Sans Serif at 8 becomes 8.25, matching what Read showed as 8.
            // Arial at 8 stays 8, and Microsoft Sans Serif at 9 stays 9.
            if (after.FontName == "Microsoft Sans Serif" && size == 8f)
                size = DefaultFontSize;

            // Only Regular or Bold can come out of here, so any other style the saved font had,
            // such as italic, is not carried over.
            var font = new Font(after.FontName, size,
                                after.FontBold ? FontStyle.Bold : FontStyle.Regular,
                                GraphicsUnit.Point);
            _userConfig.Fonts = font;
            GuiEnvironment.FontSettings = font;   // every future window built reads this

            foreach (Form form in OpenForms())
            {
                // The main window keeps its size after selecting the font.
                Size keep = form.Size;
                // keep is taken before selectTheFont and put back only on the form named MainForm;
                // other forms are free to resize with the new font.
                if (form is IFont wrapper)
                {
                    wrapper.selectTheFont();
                    if (form.Name == "MainForm")
                        form.Size = keep;
                }
            }
        }

        private void ApplyHashtags(OptionsValues after)
        {
            // Lines that fail ValidateHashtag are dropped before the comparison with the default
            // set, so invalid entries are neither stored nor counted.
            var lines = after.Hashtags()
                .Where(line => TwitterHelper.ValidateHashtag(line))
                .ToList();

            // The same set as the default means the user keeps no set of their own.
            bool sameAsDefault = lines.Count == GuiEnvironment.DefaultHashtags.Count
                              && lines.All(tag => GuiEnvironment.DefaultHashtags.Contains(tag));
            // Example: with defaults #a and #b, entering "#b" and "#a" gives the same set, so the
            // user's list and TwitterHashtags are emptied. Entering only "#a" stores a one-item
            // list instead.
            if (sameAsDefault)
            {
                // UserHashTags may be null here, hence the conditional call. An empty user list
                // reads back in Read as the default set.
                _userConfig.UserHashTags?.Clear();
                GuiEnvironment.TwitterHashtags.Clear();
            }
            else
            {
                // Two separate copies are made, so the settings list and the live list never share
                // one List instance.
                _userConfig.UserHashTags = lines.ToList();
                GuiEnvironment.TwitterHashtags = _userConfig.UserHashTags.ToList();
            }
        }

        /// <summary>
        /// set runs a write only when its name is in changed, and records that something was
        /// written. Names come from nameof here, so they follow renames. Each string falls back
        /// through Or to a fixed default when empty; an empty OrderType, for example, stores
        /// "Market". Each double is cast to decimal once, and the settings copy is read from the
        /// static after the cast, so both hold the same decimal.
        /// </summary>
        private bool ApplyOrders(OptionsValues a, HashSet<string> changed)
        {
            var u = _userConfig;
            bool any = false;
            Action<string, Action> set = (name, write) => { if (changed.Contains(name)) { write(); any = true; } };

            // every switch writes both the live static and the settings entry
            set(nameof(OptionsValues.ShowOrderConfirmation), () => { GuiEnvironment.OEPShowOrderConfirmationPopup = a.ShowOrderConfirmation; u.OEPShowOrderConfirmationPopup = a.ShowOrderConfirmation; });
            set(nameof(OptionsValues.DefaultQuantity), () => { GuiEnvironment.OEPDefaultOrderQuantity = (decimal)a.DefaultQuantity; u.OEPDefaultOrderQuantity = GuiEnvironment.OEPDefaultOrderQuantity; });
            set(nameof(OptionsValues.QuantityUnits), () => { GuiEnvironment.OEPDefaultOrderQuantityUnits = Or(a.QuantityUnits, "Shares"); u.OEPDefaultOrderQuantityUnits = GuiEnvironment.OEPDefaultOrderQuantityUnits; });
            set(nameof(OptionsValues.MatchPositions), () => { GuiEnvironment.OEPOrderMatchPositions = a.MatchPositions; u.OEPOrderMatchPositions = a.MatchPositions; });
            set(nameof(OptionsValues.IncrementDollars), () => { GuiEnvironment.OEPOrderIncrementDollars = (decimal)a.IncrementDollars; u.OEPOrderIncrementDollars = GuiEnvironment.OEPOrderIncrementDollars; });
            set(nameof(OptionsValues.IncrementShares), () => { GuiEnvironment.OEPOrderIncrementShares = a.IncrementShares; u.OEPOrderIncrementShares = a.IncrementShares; });
            set(nameof(OptionsValues.OrderSide), () => { GuiEnvironment.OEPDefaultOrderSide = Or(a.OrderSide, "Neutral"); u.OEPDefaultOrderSide = GuiEnvironment.OEPDefaultOrderSide; });
            set(nameof(OptionsValues.OrderType), () => { GuiEnvironment.OEPDefaultOrderType = Or(a.OrderType, "Market"); u.OEPDefaultOrderType = GuiEnvironment.OEPDefaultOrderType; });
            set(nameof(OptionsValues.OrderPrice), () => { GuiEnvironment.OEPDefaultOrderPrice = Or(a.OrderPrice, "Last"); u.OEPDefaultOrderPrice = GuiEnvironment.OEPDefaultOrderPrice; });
            set(nameof(OptionsValues.LimitPriceOffset), () => { GuiEnvironment.OEPDefaultLimitPriceOffset = (decimal)a.LimitPriceOffset; u.OEPDefaultLimitPriceOffset = GuiEnvironment.OEPDefaultLimitPriceOffset; });
            set(nameof(OptionsValues.TimeInForce), () => { GuiEnvironment.OEPDefaultTIFSetting = Or(a.TimeInForce, "Day"); u.OEPDefaultTIFSetting = GuiEnvironment.OEPDefaultTIFSetting; });
            set(nameof(OptionsValues.TimeInForceCustomValue), () => { GuiEnvironment.OEPDefaultTIFCustomValue = a.TimeInForceCustomValue; u.OEPDefaultTIFCustomValue = a.TimeInForceCustomValue; });
            set(nameof(OptionsValues.TimeInForceCustomUnit), () => { GuiEnvironment.OEPDefaultTIFCustomIncrement = Or(a.TimeInForceCustomUnit, "Minutes"); u.OEPDefaultTIFCustomIncrement = GuiEnvironment.OEPDefaultTIFCustomIncrement; });
            set(nameof(OptionsValues.FillAfterHours), () => { GuiEnvironment.OEPTIFFillAfterHours = a.FillAfterHours; u.OEPTIFFillAfterHours = a.FillAfterHours; });
            set(nameof(OptionsValues.TimeStopMinutes), () => { GuiEnvironment.OEPDefaultTimeStopMinutes = a.TimeStopMinutes; u.OEPDefaultTimeStopMinutes = a.TimeStopMinutes; });
            set(nameof(OptionsValues.TimeStopSetting), () => { GuiEnvironment.OEPDefaultTimeStopSetting = Or(a.TimeStopSetting, "After Open"); u.OEPDefaultTimeStopSetting = GuiEnvironment.OEPDefaultTimeStopSetting; });
            set(nameof(OptionsValues.TimeStopDays), () => { GuiEnvironment.OEPDefaultTimeStopDays = a.TimeStopDays; u.OEPDefaultTimeStopDays = a.TimeStopDays; });
            set(nameof(OptionsValues.StopLoss), () => { GuiEnvironment.OEPStopLoss = a.StopLoss; u.OEPStopLoss = a.StopLoss; });
            set(nameof(OptionsValues.StopLossValue), () => { GuiEnvironment.OEPDefaultStopLossValue = (decimal)a.StopLossValue; u.OEPDefaultStopLossValue = GuiEnvironment.OEPDefaultStopLossValue; });
            set(nameof(OptionsValues.StopLossType), () => { GuiEnvironment.OEPDefaultStopLossType = Or(a.StopLossType, "$"); u.OEPDefaultStopLossType = GuiEnvironment.OEPDefaultStopLossType; });
            set(nameof(OptionsValues.ProfitTarget), () => { GuiEnvironment.OEPProfitTarget = a.ProfitTarget; u.OEPProfitTarget = a.ProfitTarget; });
            set(nameof(OptionsValues.ProfitTargetValue), () => { GuiEnvironment.OEPDefaultProfitTargetValue = (decimal)a.ProfitTargetValue; u.OEPDefaultProfitTargetValue = GuiEnvironment.OEPDefaultProfitTargetValue; });
            set(nameof(OptionsValues.ProfitTargetType), () => { GuiEnvironment.OEPDefaultProfitTargetType = Or(a.ProfitTargetType, "$"); u.OEPDefaultProfitTargetType = GuiEnvironment.OEPDefaultProfitTargetType; });
            set(nameof(OptionsValues.MaxDollars), () => { GuiEnvironment.OEPOrderMaximumDollars = (decimal)a.MaxDollars; u.OEPOrderMaximumDollars = GuiEnvironment.OEPOrderMaximumDollars; });
            set(nameof(OptionsValues.MaxShares), () => { GuiEnvironment.OEPOrderMaximumShares = a.MaxShares; u.OEPOrderMaximumShares = a.MaxShares; });

            return any;
        }

        /// <summary>
        /// Null and the empty string both count as missing; a string of spaces is kept as it is.
        /// </summary>
        private static string Or(string value, string fallback)
        {
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Each list is serialized after Replace, so the settings hold JSON of exactly the copies
        /// the application now uses.
        /// </summary>
        private bool ApplyButtons(OptionsValues a, HashSet<string> changed)
        {
            var u = _userConfig;
            bool any = false;
            if (changed.Contains(nameof(OptionsValues.ActiveButtons)))
            {
                Replace(GuiEnvironment.BPlusActiveButtons, a.ActiveButtons);
                u.BPlusActiveButtons = JsonConvert.SerializeObject(GuiEnvironment.BPlusActiveButtons);
                any = true;
            }
            if (changed.Contains(nameof(OptionsValues.CustomButtons)))
            {
                Replace(GuiEnvironment.BPlusCustomButtons, a.CustomButtons);
                u.BPlusCustomButtons = JsonConvert.SerializeObject(GuiEnvironment.BPlusCustomButtons);
                any = true;
            }
            return any;
        }

        /// <summary>Into a list the rest of the application is already holding a reference to - a
        /// fresh copy of the chosen rows, clear-and-add into the same list.</summary>
        private static void Replace(List<QuickButtonSetup> target, List<QuickButtonSetup> source)
        {
            // Cloning first keeps later edits to the window's lists away from the live ones.
            // Clearing and refilling target keeps its identity, so every holder of that list sees
            // the new rows.
            var copy = QuickButtons.CloneAll(source);
            target.Clear();
            target.AddRange(copy);
        }

        /// <summary>
        /// HollyDollars is compared before SetAiTradeSize applies its fallback. With 1500 stored,
        /// an edited 0 compares unequal and is written, and it becomes 1500 again.
        /// </summary>
        private static bool AiSizeDiffers(OptionsValues v)
            => GuiEnvironment.AiPositionSizingType != v.AiSizing
            || GuiEnvironment.AiDollarsPerTrade != v.AiDollars
            || GuiEnvironment.AiSharesPerTrade != v.AiShares
            || GuiEnvironment.AiRiskDollars != v.AiRisk
            || GuiEnvironment.HollyDefaultDollars != v.HollyDollars;

        private static bool MoneyMachineSizeDiffers(OptionsValues v)
            => GuiEnvironment.MMPositionSizingMode != v.MmMode
            || GuiEnvironment.MMPositionSize != v.MmSize;

        /// <summary>
        /// Only the live statics are written. A HollyDollars of zero or less is replaced by 1500,
        /// so -5 stores 1500. ReloadIfHistorical is then called on the shared AiDataManager.
        /// </summary>
        private static void SetAiTradeSize(OptionsValues v)
        {
            GuiEnvironment.AiPositionSizingType = v.AiSizing;
            GuiEnvironment.AiDollarsPerTrade = v.AiDollars;
            GuiEnvironment.AiSharesPerTrade = v.AiShares;
            GuiEnvironment.AiRiskDollars = v.AiRisk;
            GuiEnvironment.HollyDefaultDollars = v.HollyDollars > 0.0d ? v.HollyDollars : 1500;
            AiDataManager.Instance().ReloadIfHistorical();
        }

        private static void SetMoneyMachineSize(OptionsValues v)
        {
            GuiEnvironment.MMPositionSizingMode = v.MmMode;
            GuiEnvironment.MMPositionSize = v.MmSize;
        }

        /// <summary>
        /// When the view model is not edited again after this call, Apply's comparison finds these
        /// values equal to the live ones and skips them.
        /// </summary>
        public void ApplyAiTradeSize(OptionsValues values)
        {
            SetAiTradeSize(values);
        }

        public void ApplyMoneyMachineSize(OptionsValues values)
        {
            SetMoneyMachineSize(values);
        }

        /// <summary>
        /// Uses the same setters as Apply, and does nothing with both flags false. Passing the
        /// values Read returned undoes earlier ApplyAiTradeSize or ApplyMoneyMachineSize calls,
        /// except that a HollyDollars of zero or less still becomes 1500.
        /// </summary>
        public void RestoreTradeSizes(OptionsValues original, bool ai, bool moneyMachine)
        {
            // Back to exactly what was read when this window opened.
            if (ai)
                SetAiTradeSize(original);
            if (moneyMachine)
                SetMoneyMachineSize(original);
        }

        /// <summary>The open Robot, if any.</summary>
        private static Robot FindRobot()
        {
            // Returns the first Robot in open-form order; the update helpers never visit any later
            // Robot form.
            foreach (Form form in OpenForms())
                if (form is Robot robot)
                    return robot;
            return null;
        }

        private static void UpdateOrderEntryControls()
        {
            var robot = FindRobot();
            if (robot == null)
                return;
            // Controls that are not an OrderEntryControl are skipped; each match re-reads the
            // quantity increment and resets its bracket fields to the current defaults.
            foreach (System.Windows.Forms.UserControl control in robot.GetOrderEntryUserControls())
            {
                if (control is OrderEntryControl entry)
                {
                    entry.SetQuantityIncrement();
                    entry.SetBracketOrderFieldsToDefault();
                }
            }
        }

        private static void UpdatePositionsGridControls()
        {
            var robot = FindRobot();
            if (robot == null)
                return;
            foreach (System.Windows.Forms.UserControl control in robot.GetPositionsGridUserControls())
            {
                if (control is PositionsGrid grid)
                    grid.LoadCustomQuickButtons();
            }
        }

        private static void UpdateCharts()
        {
            // A chart that throws is logged and skipped so the rest still update; such failures
            // never reach the group's own catch or the report.
            foreach (var chart in OpenForms().OfType<Charts>().Where(x => !x.IsDisposed).ToList())
            {
                try { chart.UpdateBrowserChartStyles(); }
                catch (Exception x) { SupportUploadLogger.LogError("OptionsV2World - a chart could not take the new options", x); }
            }
        }

        // Data for the window
        public IReadOnlyList<ConnectionChoice> Connections
        {
            get
            {
                // Built from the helper's dictionary on first access. Connections added to or
                // removed from the helper afterwards are not reflected in this cached list.
                return _connections ?? (_connections = _connectionHelper().Connections
                    .Select(pair => new ConnectionChoice(pair.Key,
                                                        pair.Value.UsesHTTP(),
                                                        pair.Value.UsesSocks()))
                    .ToList());
            }
        }

        /// <summary>
        /// The order is: the configured zone, when it is known and not local; then Local Time,
        /// marked IsLocal; then every other system zone, without duplicates. Example: configured
        /// Eastern and local Pacific give Eastern, Local Time, then all zones but those two.
        /// </summary>
        public IReadOnlyList<TimeZoneChoice> TimeZones
        {
            get
            {
                if (_timeZones == null)
                {
                    var result = new List<TimeZoneChoice>();
                    TimeZoneInfo local = TimeZoneInfo.Local;

                    // The configured time zone comes first, unless it is the local one or
                    // this machine does not know it.
                    try
                    {
                        // singlePropertyName is the fallback handed to PropertyForCulture for the
                        // TIME node. Any exception in the lookup or in FindSystemTimeZoneById
                        // falls into the empty catch and leaves the configured entry out.
                        const string singlePropertyName = "***";
                        var nodes = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "OPTIONS"), "TIMEZONES");
                        TimeZoneInfo configured = TimeZoneInfo.FindSystemTimeZoneById(
                            XmlHelper.PropertyForCulture(XmlHelper.Node(nodes, "TIME"), "TEXT", singlePropertyName));
                        // Comparing ids keeps the local zone from appearing twice, once as itself
                        // and once as Local Time.
                        if (configured.Id != local.Id)
                            result.Add(new TimeZoneChoice(configured.Id, configured.ToString(), false));
                    }
                    catch (Exception)
                    {
                    }

                    result.Add(new TimeZoneChoice(local.Id, Phrase("LOCAL_TIME", "Local Time"), true));

                    // The zones Windows knows about.
                    foreach (TimeZoneInfo info in TimeZoneInfo.GetSystemTimeZones())
                        if (info.Id != local.Id && !result.Any(z => z.Id == info.Id))
                            result.Add(new TimeZoneChoice(info.Id, info.ToString(), false));

                    _timeZones = result;
                }
                return _timeZones;
            }
        }

        public IReadOnlyList<string> FontFamilies
        {
            get
            {
                if (_fontFamilies == null)
                {
                    var names = new List<string>();
                    // Only families that offer a Regular style and are not forbidden by
                    // FontManager are listed, in the order FontFamily.Families returns them.
                    foreach (FontFamily family in FontFamily.Families)
                        if (family.IsStyleAvailable(System.Drawing.FontStyle.Regular)
                            && !FontManager.isFontForbidden(family.Name))
                            names.Add(family.Name);
                    _fontFamilies = names;
                }
                return _fontFamilies;
            }
        }

        public IReadOnlyList<string> DefaultHashtags => GuiEnvironment.DefaultHashtags;

        /// <summary>
        /// Builds the choices itself only when Read has not already filled the cache; once set by
        /// either, the same list is returned.
        /// </summary>
        public IReadOnlyList<MonitorChoice> NotificationMonitors
            => _notificationMonitors ?? (_notificationMonitors = NotificationPlacement.Choices(
                    NotificationSettings.Monitors(), NotificationSettings.Monitor));

        public IReadOnlyList<QuickButtonSetup> DefaultButtons => GuiEnvironment.BPlusDefaultButtons;

        /// <summary>
        /// UpgradeInfo is fetched on every get. A null info reports both channels as Unknown and
        /// leaves CanUpgrade at its default. CanUpgrade is true only when an upgrade URL is
        /// present, which is the same test OpenUpgradePage makes.
        /// </summary>
        public UpgradeStatus Upgrade
        {
            get
            {
                // A fresh read each time.
                UpgradeInfo info = _upgradeInfo();
                if (info == null)
                    return new UpgradeStatus { Production = UpgradeInfo.ToString(UpgradeInfo.State.Unknown), Beta = UpgradeInfo.ToString(UpgradeInfo.State.Unknown) };
                return new UpgradeStatus
                {
                    Production = UpgradeInfo.ToString(info.ProductionState),
                    Beta = UpgradeInfo.ToString(info.BetaState),
                    CanUpgrade = info.UpgradeUrl != null,
                };
            }
        }

        public int MoneyMachineDefaultSize => GuiEnvironment.MMDefaultPositionSize;
        /// <summary>
        /// The X setup is offered only when the external composer is turned off.
        /// </summary>
        public bool ShowXSetup => !GuiEnvironment.TwitterUseExternalComposer;

        /// <summary>
        /// Looks up OPTIONS/PHRASES/key in the application XML and returns its TEXT for the current
        /// culture.
        /// </summary>
        public string Phrase(string key, string fallback)
        {
            // A document with no phrase under a key simply shows the fallback.
            try
            {
                return XmlHelper.PropertyForCulture(
                    XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "OPTIONS"), "PHRASES"), key),
                    "TEXT", fallback);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        public QuickButtonSetup EditQuickButton(string mode, QuickButtonSetup button)
        {
            // Returns the editor window's result directly; nothing is stored in the live lists
            // until the values pass through Apply.
            return QuickButtonEditorWindow.Edit(mode, button, null);
        }

        public void OpenUpgradePage()
        {
            UpgradeInfo info = _upgradeInfo();
            string url = info == null ? null : info.UpgradeUrl;
            // With no info or no URL nothing opens; otherwise the URL goes to the shell through
            // Process.Start.
            if (url != null)
                System.Diagnostics.Process.Start(url);
        }

        public void ConfigureX()
        {
            // Starts from a SocialSettings whose two token fields are empty strings and shows
            // TwitterForm modally over the owner that ModernConfigWindowWrapper picks. An error
            // box appears only when the result is Abort and the requester recorded an exception.
            // Its text comes from ProcessError with another fresh SocialSettings.
            var requester = new oAuthTwitter();
            var settings = new SocialSettings();
            settings.oAuthTokenTwitter = "";
            settings.oAuthTokenSecretTwitter = "";
            var twitterForm = new TwitterForm(requester, settings);

            System.Windows.Forms.IWin32Window oauthOwner = ModernConfigWindowWrapper.OwnerFor(null);
            if (twitterForm.ShowDialog(oauthOwner) == DialogResult.Abort && requester.LastException != null)
            {
                string message = TwitterRequest.ProcessError(requester.LastException, new SocialSettings());
                MessageBox.Show(oauthOwner, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        public void Log(string message)
        {
            // Forwards to SupportUploadLogger, the same logger Group and UpdateCharts write their
            // failures to.
            SupportUploadLogger.Log(message);
        }
    }
}
