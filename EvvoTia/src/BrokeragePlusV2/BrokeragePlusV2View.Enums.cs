// BrokeragePlusV2View.ClosureScopes.cs and .ClosureContexts.cs are kept out of the build: they hold compiler closure classes
// (*Scope, *Context, ahk) that nothing creates, of an earlier form of elements the built pieces
// make with lambdas and local functions. Where each one's logic runs:
//   RapidBarScope, LimitOutScope: .ExtraBarAndFilters BuildExtraRapidBar, with .RapidBar's RapidBtn, ExtraRapidVerbs,
//     AskExtraFlatten, AskExtraStop, SelectExtraByType and ReconcileOverflowToggle.
//   MoneyMachineStopMenuScope, StopItemScope: .ExtraBarAndFilters ShowStopChoiceFor (.StrategyRows StopSelectedSessions).
//   PositionTypeMenuScope, TypeChipScope, TypeSegmentContext: .ExtraBarAndFilters AppendExtraTypeFilter (TypeCheck),
//     .RapidBar TypeFilterChanged.
//   StatusPillScope, StatusPillModeScope, StatusSegmentContext: .Extra AppendExtraStatusPill
//     (.ClosedSection BuildStatusPill).
//   PositionsHeaderContext: the same two, and .Extra UpdateExtraStrategyVisibility for the fit.
//   ClosedColumnsScope: .ClosedColumns BuildExtraClosedColumns; its reorder handler calls
//     SavePositionsClosedColumnOrder. Its AmountWithPercentColumn is MakeRatioColumn there (Cost and
//     Value, the percent in the tooltip), so .ExtraPositionsAndDockDrag AmountWithPercentCell is not called.
//   ExtraPositionsColumnsContext: .OpenColumns BuildExtraPositionsColumns; no built column uses its
//     change-heat converters (ChangeHeatBrushConverter, ChangeHeatForegroundConverter).
//   PrivacyGridScope, PrivacyAccountScope: .SummaryAndPrivacy PrivacyPopup_Opened (AddAt, RefreshNames, the
//     toggles through .Small SetNameHidden, SetHidden, SetChartHidden).
//   HeroMenuScope, HeroAccountScope, HeroScaleScope, AccountBarEdgeScope: .Left HeroMenu_Click; its
//     "Market momentum" check does ShowMomentumCard's work itself (setting, save, RebuildHeroBar), and
//     "Hide account bar" goes through .Small SetAccountBarShown to HeroSwitch_Click.
//   AmountEntryScope: .LiveStart MmAmountBox and MmAmountValue.
//   MoneyMachineSettingsScope, NumberRowScope, CheckRowScope: .FineTune MmVisFineTune.
//   FocusChartScope, ahk, CandleSizeChoiceContext, OverlayToggleContext: View2 BuildFocusChartPane.
//   FocusMenuContext, FocusMenuRowContext, FocusMenuToggleContext: .PaneMenuActions AppendFocusChartActions.
//   StrategiesMenuContext, StrategiesMenuRowContext: .Strategies AppendStrategiesActions.
//   StrategyMenuContext, StrategyMenuRowContext, StrategyActionsContext: .Strategies ShowStrategyMenu.
//   MoneyMachineRowMenuContext, MoneyMachineRowMenuItemContext: .MoneyMachine ShowStopChoice.
//   MoneyMachineMenuContext, MoneyMachineMenuItemContext: .MoneyMachine ShowMoneyMachineMenu.
//   AccountMenuContext, AccountMenuRowContext: .FiltersAndAssignStrategy OrdersAccountChip_Click (.Menus AddAccountMenuItem).
//   ActionMenuContext, ActionMenuRowContext: the pane menus' rows (.AccountsAndPaneMenus BuildGroupActionsButton's menu,
//     .PoppedPanes ShowPoppedMenu's ActionRow).
//   PanelWindowMenuContext, PanelWindowMenuRowContext, PanelWindowDockTargetContext: .PoppedPanes ShowPoppedMenu.
// Below are the nested types of .ClosureContexts that the other pieces use, copied here; DockZone gains the None
// that .ExtraBarAndFilters and .RapidBar use.
namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        private enum DockZone { Center, Left, Right, Top, Bottom, None }
        private interface IEquityAlertNotifier
        {
            void Notify(string heading, string body, bool good);
        }
        private enum MomentumState { Live, Sample, NoBarsYet, Resuming, Stale }
        private enum OrdersGroupFilter { All, Working, Completed }
        private enum PaneKind
        {
            Positions,
            Orders,
            Executions,
            Messages,
            Accounts,
            Summary,
            EquityCurve,
            PnlDetail,
            FocusChart,
            Strategies,
            MoneyMachine,
            Journal
        }
        private enum PositionsStatusMode { Open, Closed, Both }
        private enum PositionsView { Table, Cards, Bars, Tiles }
        private enum TicketMode { Hidden, Docked, Sliding, Floating }
    }
}
