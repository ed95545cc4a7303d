/*
 * Lists today's trades of the AI strategies with the newest entry first, narrowed to one strategy
 * when View names one. ShowStrategy updates the caption note and rebuilds the rows. The chosen
 * strategy is saved in the layout under STRATEGY and passed back through ShowStrategy on restore,
 * where an empty value means every strategy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;

namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// The v2 AI trades window: today's trades of the AI strategies, newest first, or of one
    /// strategy (View.ShowStrategy).
    /// </summary>
    public class AiTradesWindowV2 : HollyWindowV2
    {
        public const string FORM_TYPE = "AI_TRADES_V2";

        public AiTradesWindowV2(IConnectionMaster connectionMaster)
            : base(connectionMaster, typeof(StrategyTrade), FORM_TYPE)
        {
            View = new AiTradesView(() =>
            {
                SetCaptionNote(View.Strategy ?? "");
                RefreshRows();
            });
            SetOwnName("AI Trades");
        }

        /// <summary>
        /// Which trades the window shows.
        /// </summary>
        public AiTradesView View { get; private set; }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override List<RowData> ShowRows(List<AIStrategy> strategies)
        {
            // A null View (rows refreshed before the constructor assigns it) or a null Strategy
            // keeps every strategy. The trades of the kept strategies are merged and then sorted
            // together by EntryTime, not per strategy.
            return strategies.Where(strategy => View == null || View.Strategy == null || strategy.Strategy == View.Strategy)
                .SelectMany(strategy => strategy.StrategyTrades.ToList())
                .OrderByDescending(trade => trade.EntryTime)
                .Select(trade => trade.ToRowData()).ToList();
        }

        protected override void SaveSettings(XmlNode description)
        {
            // A null strategy is written as "", which ShowStrategy turns back into null when the
            // layout is restored.
            description.SetProperty("STRATEGY", View.Strategy ?? "");
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                AiTradesWindowV2 window = new AiTradesWindowV2(connectionMaster);
                window.View.ShowStrategy(description.Property("STRATEGY", ""));
                return window;
            });
        }
    }
}
