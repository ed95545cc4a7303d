using System.Collections.Generic;
using System.Linq;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Order lookups (Brokerage+/Ver2), over a snapshot of the engine's order list.
  /// </summary>
  internal sealed class Ver2OrderBook : IOrderBook
  {
    private readonly BrokeragePlusV2Engine _engine;

    public Ver2OrderBook( BrokeragePlusV2Engine engine )
    {
      _engine = engine;
    }

    public bool HasOpenOrder( string symbol, AccountKey account, decimal shares, TradeType tradeType )
    {
      // Exact shares and type, working, and ours or carrying no source.
      return Snapshot().Any( o => Matches( o, symbol, account, shares, tradeType ) );
    }

    //The same test, on one side only.
    public bool HasOpenOrder( string symbol, AccountKey account, bool buy, decimal shares, TradeType tradeType )
    {
      return Snapshot().Any( o => o.Buy == buy && Matches( o, symbol, account, shares, tradeType ) );
    }

    //Any working order of ours on the symbol at all - no side, no shares, no type.
    public bool HasAnyOpenOrder( string symbol, AccountKey account )
    {
      return Snapshot().Any( o =>
        o.Symbol == symbol && account.Matches( o.Account ) && MoneyMachineOrders.IsWorking( o.Status )
        && (MoneyMachineOrders.IsMoneyMachineOrder( o ) || MoneyMachineOrders.SaidNothing( o )) );
    }

    //Anything on the symbol and account still working: one leg at a time.
    public bool HasAnyWorkingOrder( string symbol, AccountKey account )
    {
      // Unlike HasAnyOpenOrder, counts orders from any source.
      return Snapshot().Any( o => o.Symbol == symbol && account.Matches( o.Account ) && MoneyMachineOrders.IsWorking( o.Status ) );
    }

    //An unfinished entry we sent and left on the wire: the side that must not gain a second
    //part. Tested on status, not shares, because after a partial fill 'shares' is the
    //REMAINDER.
    public bool HasPartFilledOrder( string symbol, AccountKey account, bool buy )
    {
      return Snapshot().Any( o => o.Buy == buy && o.Symbol == symbol && account.Matches( o.Account )
        && MoneyMachineOrders.IsWorking( o.Status ) && (TradeOrderStatus.PartiallyFilled == o.Status || o.FilledShares > 0)
        && (MoneyMachineOrders.IsMoneyMachineOrder( o ) || MoneyMachineOrders.SaidNothing( o )) );
    }

    //All orders for the symbol, working or gone. Whether an exit managed to stop is a
    //fact about what already happened, so it has to be read in full, not from the orders
    //that are still open. Empty on no broker, the way the others are.
    public List<TradeOrder> OrdersFor( string symbol, AccountKey account )
    {
      return Snapshot().Where( o => o != null && o.Symbol == symbol && account.Matches( o.Account ) ).ToList();
    }

    /// <summary>
    /// A copy of the engine's list; empty when there is no engine.
    /// </summary>
    private List<TradeOrder> Snapshot()
    {
      return _engine == null ? new List<TradeOrder>() : _engine.OrdersList.ToList();
    }

    /// <summary>
    /// Shares must be equal, so a partly filled order with its remainder does not match the
    /// original size.
    /// </summary>
    private static bool Matches( TradeOrder order, string symbol, AccountKey account, decimal shares, TradeType tradeType )
    {
      return order.Symbol == symbol
        && account.Matches( order.Account )
        && order.Shares == shares
        && order.TradeType == tradeType
        && MoneyMachineOrders.IsWorking( order.Status )
        && (MoneyMachineOrders.IsMoneyMachineOrder( order ) || MoneyMachineOrders.SaidNothing( order ));
    }
  }
}
