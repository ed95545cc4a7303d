// BrokeragePlusV2View.17.cs and .18.cs are kept out of the build: they hold compiler closure classes
// (*Scope, *Context, ahk) that repeat, in closure form, logic the other pieces hold as lambdas, and
// nothing creates them. These are the nested types of .18 that the other pieces use, copied here
// unchanged.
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
