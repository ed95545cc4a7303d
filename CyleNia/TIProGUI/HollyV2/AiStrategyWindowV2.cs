/*
 * Lists the AI strategies in the grid, one row per strategy built by its ToRowData from the base
 * window's combined strategy list. A double-click on a data row passes that strategy's name to
 * HollyWindows.OpenTrades. RegisterLayout lets a saved layout recreate the window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AI;

namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// The v2 AI strategy window: the AI strategies with today's results; double-clicking one
    /// opens its trades (HollyWindows.OpenTrades).
    /// </summary>
    public class AiStrategyWindowV2 : HollyWindowV2
    {
        public const string FORM_TYPE = "AI_STRATEGY_V2";

        public AiStrategyWindowV2(IConnectionMaster connectionMaster)
            : base(connectionMaster, typeof(AIStrategy), FORM_TYPE)
        {
            SetOwnName("AI Strategies");
            Grid.CellDoubleClick += (sender, e) =>
            {
                // Header cells report RowIndex -1, so clicks on them give null. A row whose
                // "object" entry is not an AIStrategy is ignored, and nothing opens while
                // OpenTrades is unset.
                AIStrategy strategy = e.RowIndex >= 0 ? (Grid.Rows[e.RowIndex].DataBoundItem as RowData)?.GetAsObject("object") as AIStrategy : null;
                if (null != strategy)
                    HollyWindows.OpenTrades?.Invoke(strategy.Strategy);
            };
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override List<RowData> ShowRows(List<AIStrategy> strategies)
        {
            return strategies.Select(strategy => strategy.ToRowData()).ToList();
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new AiStrategyWindowV2(connectionMaster));
        }
    }
}
