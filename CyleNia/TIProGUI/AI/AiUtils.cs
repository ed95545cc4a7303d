using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.XML;
using LumenWorks.Framework.IO.Csv;

namespace CyleNia.TIProGUI.AI
{
    /// <summary>
    /// Shared work of the AI windows: reading the AI feed (strategy lists and the CSV trade
    /// records, one a trade, keyed by the header row), sizing the trades, the default layouts of
    /// the strategy trades windows and the profit charts.
    /// <para>A trade record has ID2 (the strategy's number in its segment's list, a dot and the
    /// trade's own number, e.g. "3.17"), SYMBOL, TIME or ENTRY_TIME and PRICE or ENTRY_PRICE (the
    /// entry), IS_LONG, STOP_PRICE, TIME_STOP, LAST, NEW, EXIT_TIME, EXIT_PRICE, EXIT_REASON, the
    /// per-share profits FULL_RISK_PROFIT, MAX_PROFIT, MIN_PROFIT (with their times),
    /// PROFIT_CHANGE_5/15 and PROFIT_HISTORY_FULLRISK (per-share full-risk profit minute by minute,
    /// separated by ';'), STRATEGY_NAME, SEGMENT and SEGMENT_NAME. Times are time_t.</para>
    /// </summary>
    public static class AiUtils
    {
        /// <summary>
        /// Which trades a strategy trades window opened from the AI strategy window shows.
        /// </summary>
        public enum Filter
        {
            SHOW_ALL,
            SHOW_OPEN,
            SHOW_CLOSED,
            ALL = SHOW_ALL
        }

        /// <summary>
        /// How an AI trade's profit is counted: to its exit signal (Normal, the conservative
        /// way), ignoring exit signals, or held to its stop or time stop (FullRisk, the aggressive
        /// way).
        /// </summary>
        public enum AiRiskMode
        {
            Normal,
            NoExitSignal,
            FullRisk,
            Conservative = Normal,
            Aggressive = FullRisk
        }

        /// <summary>
        /// The colour of plain text on the AI windows' dark panels.
        /// </summary>
        public static Color FontColor { get; } = Color.FromArgb(220, 220, 220);

        /// <summary>
        /// The latest record of every AI trade the feed has sent (by ID2), shared by the windows.
        /// </summary>
        private static readonly Dictionary<string, RowData> _aiTrades = new Dictionary<string, RowData>();

        /// <summary>
        /// The current CSV record as a row, keyed by the header names.
        /// </summary>
        public static RowData GetRowData(CsvReader csvReader)
        {
            RowData rowData = new RowData();
            foreach (string header in csvReader.GetFieldHeaders())
            {
                rowData.Data[header] = csvReader[header];
            }
            return rowData;
        }

        /// <summary>
        /// The strategy's number in its segment's list, from a trade's ID2 ("3.17" gives 3); null
        /// when the ID does not start with one.
        /// </summary>
        public static int? GetStrategyId(string tradeId)
        {
            if (string.IsNullOrEmpty(tradeId))
                return null;
            int dot = tradeId.IndexOf('.');
            int id;
            if (int.TryParse(dot < 0 ? tradeId : tradeId.Substring(0, dot), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id >= 0)
                return id;
            return null;
        }

        /// <summary>
        /// The strategies of a segment from the server's answer to RequestStrategies: one
        /// STRATEGY element each (NAME, IS_LONG, CONFIG, TRADING_ENABLED), in the server's order.
        /// </summary>
        public static List<AIStrategy> GetStrategiesFromResponse(string xml, string segment, List<AiSegment> segments)
        {
            List<AIStrategy> strategies = new List<AIStrategy>();
            if (string.IsNullOrEmpty(xml))
                return strategies;
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlElement node in document.DocumentElement.Enum().Where(n => n.Name == "STRATEGY"))
            {
                strategies.Add(new AIStrategy
                {
                    Strategy = node.Property("NAME", ""),
                    IsLong = node.Property("IS_LONG", 1) == 1,
                    Config = node.Property("CONFIG", ""),
                    TradingEnabled = node.Property("TRADING_ENABLED", 0) == 1,
                    SegmentCode = segment ?? ""
                });
            }
            return strategies;
        }

        /// <summary>
        /// A new trade of the strategy from the current record; RefreshStrategyTrade adds it to
        /// the strategy.
        /// </summary>
        public static StrategyTrade CreateStrategyTrade(CsvReader csvReader, AIStrategy strategy)
        {
            RowData rowData = GetRowData(csvReader);
            StrategyTrade trade = new StrategyTrade();
            trade.Strategy = strategy;
            trade.StrategyName = rowData.GetAsString("STRATEGY_NAME", "");
            if (trade.StrategyName == "" && null != strategy)
                trade.StrategyName = strategy.Strategy;
            trade.ID = rowData.GetAsString("ID2", "");
            trade.Symbol = CommonAlertFields.GetSymbol(rowData, "");
            DateTime? entryTime = CommonAlertFields.GetTime(rowData);
            if (!entryTime.HasValue && rowData.GetAsDouble("ENTRY_TIME", 0) != 0)
                entryTime = ServerFormats.FromTimeT((long)rowData.GetAsDouble("ENTRY_TIME", 0));
            trade.EntryTime = entryTime ?? ServerFormats.Now;
            trade.EntryPrice = CommonAlertFields.GetPrice(rowData, 0);
            if (trade.EntryPrice == 0)
                trade.EntryPrice = rowData.GetAsDouble("ENTRY_PRICE", 0);
            trade.IsLong = rowData.GetAsInt("IS_LONG", (strategy?.IsLong ?? true) ? 1 : 0) == 1;
            trade.StopPrice = rowData.GetAsDouble("STOP_PRICE", 0);
            trade.Shares = GetShares(trade.EntryPrice, trade.StopPrice);
            trade.SegmentCode = rowData.GetAsString("SEGMENT", strategy?.SegmentCode ?? "");
            trade.SegmentName = rowData.GetAsString("SEGMENT_NAME", "");
            return trade;
        }

        /// <summary>
        /// Copies the values of a trade that change while it runs from its latest record.
        /// </summary>
        internal static void ApplyLiveValues(StrategyTrade trade, RowData rowData, CsvReader csvReader)
        {
            trade.IsNew = rowData.GetAsDouble("NEW", 0) == 1;
            trade.IsNewReenter = rowData.GetAsDouble("NEW_REENTER", 0) == 1;
            trade.LastPrice = rowData.GetAsDouble("LAST", trade.LastPrice == 0 ? trade.EntryPrice : trade.LastPrice);
            double timeStop = rowData.GetAsDouble("TIME_STOP", 0);
            trade.TimeStop = timeStop != 0 ? ServerFormats.FromTimeT((long)timeStop) : (DateTime?)null;
            double exitTime = rowData.GetAsDouble("EXIT_TIME", 0);
            if (exitTime != 0)
                trade.ExitTime = ServerFormats.FromTimeT((long)exitTime);
            if (rowData.GetAsDouble("EXIT_PRICE", 0) != 0)
                trade.ExitPrice = rowData.GetAsDouble("EXIT_PRICE", 0);
            trade.ExitReason = rowData.GetAsString("EXIT_REASON", trade.ExitReason);
            if (rowData.GetAsDouble("FULL_RISK_PROFIT", 0) != 0)
                trade.FullRiskProfit = rowData.GetAsDouble("FULL_RISK_PROFIT", 0) * trade.Shares;
            if (rowData.GetAsDouble("PROFIT_CHANGE_15", 0) != 0)
                trade.ProfitChange15 = rowData.GetAsDouble("PROFIT_CHANGE_15", 0) * trade.Shares;
            if (rowData.GetAsDouble("PROFIT_CHANGE_5", 0) != 0)
                trade.ProfitChange5 = rowData.GetAsDouble("PROFIT_CHANGE_5", 0) * trade.Shares;
            if (rowData.GetAsDouble("SMART_STOP", 0) != 0)
                trade.SmartStop = rowData.GetAsDouble("SMART_STOP", 0);
            trade.MaxProfit = rowData.GetAsDouble("MAX_PROFIT", 0) * trade.Shares;
            trade.MinProfit = rowData.GetAsDouble("MIN_PROFIT", 0) * trade.Shares;
            double maxTime = rowData.GetAsDouble("MAX_PROFIT_TIME", 0);
            trade.MaxProfitTime = maxTime != 0 ? ServerFormats.FromTimeT((long)maxTime) : (DateTime?)null;
            double minTime = rowData.GetAsDouble("MIN_PROFIT_TIME", 0);
            trade.MinProfitTime = minTime != 0 ? ServerFormats.FromTimeT((long)minTime) : (DateTime?)null;
            string history = rowData.GetAsString("PROFIT_HISTORY_FULLRISK", "");
            if (history != "")
                trade.TodayPerformanceFullRisk = GetThermograph(history, trade.Shares);
        }

        /// <summary>
        /// A thermograph of per-share values separated by ';', each times shares.
        /// </summary>
        private static Thermograph GetThermograph(string values, double shares)
        {
            Thermograph thermograph = new Thermograph();
            foreach (string value in values.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double parsed;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    thermograph.Values.Add(parsed * shares);
            }
            if (thermograph.Values.Count > 0)
            {
                thermograph.Max = Math.Max(thermograph.Values.Max(), 1);
                thermograph.Min = Math.Min(thermograph.Values.Min(), -1);
            }
            thermograph.LastValueApplied = ServerFormats.Now;
            return thermograph;
        }

        /// <summary>
        /// How many shares an AI trade takes under the user's AI position sizing: a fixed count,
        /// a dollar amount at the entry price, or a dollar risk down to the stop. At least 1.
        /// </summary>
        public static int GetShares(double entryPrice, double stopPrice)
        {
            double shares;
            switch (GuiEnvironment.AiPositionSizingType)
            {
                case GuiEnvironment.AiPositionSizing.Dollars:
                    shares = entryPrice > 0 ? GuiEnvironment.AiDollarsPerTrade / entryPrice : 0;
                    break;
                case GuiEnvironment.AiPositionSizing.Risk:
                    double risk = Math.Abs(entryPrice - stopPrice);
                    shares = risk > 0 && stopPrice > 0 ? GuiEnvironment.AiRiskDollars / risk : 0;
                    break;
                default:
                    shares = GuiEnvironment.AiSharesPerTrade;
                    break;
            }
            return Math.Max(1, (int)Math.Floor(shares));
        }

        /// <summary>
        /// Keeps the latest record of each trade in the rows (by ID2) for the other windows.
        /// </summary>
        public static void MergeAiTrades(List<RowData> rowDatas)
        {
            lock (_aiTrades)
            {
                foreach (RowData rowData in rowDatas)
                {
                    string id = rowData.GetAsString("ID", "");
                    if (id != "")
                        _aiTrades[id] = rowData;
                }
            }
        }

        /// <summary>
        /// Forgets the trades MergeAiTrades kept.
        /// </summary>
        public static void ClearAiTrades()
        {
            lock (_aiTrades)
                _aiTrades.Clear();
        }

        /// <summary>
        /// The label of a risk mode in menus.
        /// </summary>
        public static string GetAiRiskModeLabel(AiRiskMode riskMode)
        {
            switch (riskMode)
            {
                case AiRiskMode.FullRisk:
                    return "Aggressive";
                case AiRiskMode.NoExitSignal:
                    return "No Exit Signal";
                default:
                    return "Conservative";
            }
        }

        /// <summary>
        /// An AI trade row (IS_AI_TRADE) as a trade to place: its side, entry and stop, the stop
        /// being the trade's own (conservative) or its smart stop when that lies further away
        /// (aggressive). With closing, the side is the one that closes the trade.
        /// </summary>
        public static RowData GetAiTradeData(RowData rowData, bool aggressive, bool closing)
        {
            RowData result = new RowData();
            bool? isLong = rowData.GetAsBool("IsLong");
            if (!isLong.HasValue && rowData.GetAsDouble("IS_LONG").HasValue)
                isLong = rowData.GetAsDouble("IS_LONG", 1) == 1;
            if (isLong.HasValue)
                result.Data["IsLong"] = closing ? !isLong.Value : isLong.Value;
            result.Data["Symbol"] = rowData.GetSymbol("");
            double entry = rowData.GetAsDouble("EntryPrice", rowData.GetPrice(0));
            double stop = rowData.GetAsDouble("StopPrice", rowData.GetAsDouble("STOP_PRICE", 0));
            double smartStop = rowData.GetAsDouble("SmartStop", rowData.GetAsDouble("SMART_STOP", 0));
            if (aggressive && smartStop > 0 && Math.Abs(entry - smartStop) > Math.Abs(entry - stop))
                stop = smartStop;
            result.Data["EntryPrice"] = entry;
            result.Data["StopPrice"] = stop;
            result.Data["RiskMode"] = GetAiRiskModeLabel(aggressive ? AiRiskMode.Aggressive : AiRiskMode.Conservative);
            return result;
        }

        /// <summary>
        /// The default layout of a strategy trades window (DEFAULT_STRATEGY_TRADES.WTI in the
        /// layout folder, else in the shared defaults), set to show the open or closed trades
        /// only when asked; null when there is no such file.
        /// </summary>
        public static XmlNode GetStrategyTradesFormDefaultLayout(Filter filter)
        {
            XmlNode layout = GetDefaultLayout("DEFAULT_STRATEGY_TRADES.WTI");
            XmlNode window = layout?.FirstChild;
            if (null != window && filter != Filter.SHOW_ALL)
            {
                XmlNode old = window.Node("FILTERS");
                if (null != old)
                    window.RemoveChild(old);
                XmlNode filters = window.NewNode("FILTERS");
                // The indexes of the open and closed filters in the window's filter list.
                filters.NewNode("FILTER").SetProperty("INDEX", filter == Filter.SHOW_OPEN ? 0 : 1);
            }
            return layout;
        }

        /// <summary>
        /// The default layout of a long-term strategy trades window, or null.
        /// </summary>
        public static XmlNode GetLongTermStrategyTradesFormDefaultLayout()
        {
            return GetDefaultLayout("DEFAULT_LONG_TERM_STRATEGY_TRADES.WTI");
        }

        private static XmlNode GetDefaultLayout(string fileName)
        {
            string[] paths =
            {
                Path.Combine(LayoutManager.Instance().Directory ?? "", fileName),
                Path.Combine(ProductIdentity.Current?.SharedDefaultsRoot ?? "", GuiEnvironment.AppNameInternal ?? "", fileName)
            };
            foreach (string path in paths)
            {
                if (File.Exists(path))
                    return LayoutManager.Instance().GetXmlFromFile(path);
            }
            return null;
        }

        /// <summary>
        /// The look of a profit chart: black, with faint grid lines, and Y axis labels only when
        /// showYAxisLabels.
        /// </summary>
        public static void SetupProfitChart(Chart chart, bool showYAxisLabels)
        {
            if (chart.ChartAreas.Count == 0)
                chart.ChartAreas.Add(new ChartArea());
            if (chart.Series.Count == 0)
                chart.Series.Add(new Series());
            ChartArea area = chart.ChartAreas[0];
            chart.BackColor = Color.Black;
            area.BackColor = Color.Black;
            area.BorderColor = Color.FromArgb(55, 55, 55);
            area.AxisX.LabelStyle.Enabled = false;
            area.AxisX.MajorGrid.Enabled = false;
            area.AxisY.LabelStyle.Enabled = showYAxisLabels;
            area.AxisY.LabelStyle.ForeColor = FontColor;
            area.AxisY.MajorGrid.LineColor = Color.FromArgb(55, 55, 55);
            chart.Series[0].ChartType = SeriesChartType.Column;
        }

        /// <summary>
        /// Draws the profits as bars, green above zero and red below, leaving out values so that
        /// each bar gets at least minPixelsPerBar pixels.
        /// </summary>
        public static void DrawProfitChart(Chart chart, List<double> profits, double minPixelsPerBar)
        {
            ClearProfitChart(chart);
            if (chart.Series.Count == 0 || null == profits || profits.Count == 0)
                return;
            int maxBars = Math.Max(1, (int)(chart.Width / Math.Max(1, minPixelsPerBar)));
            int step = (int)Math.Ceiling(profits.Count / (double)maxBars);
            for (int i = 0; i < profits.Count; i += Math.Max(1, step))
            {
                int point = chart.Series[0].Points.AddY(profits[i]);
                chart.Series[0].Points[point].Color = profits[i] >= 0 ? Color.Green : Color.Red;
            }
        }

        /// <summary>
        /// Removes the chart's bars.
        /// </summary>
        public static void ClearProfitChart(Chart chart)
        {
            foreach (Series series in chart.Series)
                series.Points.Clear();
        }
    }
}
