using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia.MoneyMachine.Adapters;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using Guard = EvvoTia.BrokeragePlusV2.CalrarelExitRules.Guard;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Money Machine window calls wired to the Brokerage+ engine.
  /// </summary>
  internal sealed class Ver2MoneyMachineWindow : IMoneyMachineWindow, IMoneyMachineGuardStops
  {
    //The strategies own BrokerManager.SubmitOrder's side effects, so route through them.
    private readonly BrokeragePlusV2Engine _engine;
    /// <summary>
    /// One strategy per side, reused for every entry on that side; Submit overwrites its account,
    /// symbol and order settings each time.
    /// </summary>
    private readonly TradingStrategy _long;
    private readonly TradingStrategy _short;
    //The orders we park are not entries, so they take their own strategy.
    private TradingStrategy _guard;
    public Ver2MoneyMachineWindow( BrokeragePlusV2Engine engine )
    {
      _engine = engine;
      _long = NewStrategy( true );
      _short = NewStrategy( false );
    }

    /// <summary>
    /// Id is "1" for long and "-1" for short; the guard strategy takes "-2", so the three stay
    /// apart.
    /// </summary>
    private TradingStrategy NewStrategy( bool isLong )
    {
      TradingStrategy strategy = new TradingStrategy( _engine.ConnectionMaster );
      strategy.Long = isLong;
      strategy.Name = isLong ? "Money Machine Long" : "Money Machine Short";
      strategy.Id   = isLong ? "1" : "-1";
      return strategy;
    }

    /// <summary>
    /// True means not ready: no engine, or no account whose broker reports itself connected.
    /// </summary>
    public bool BrokerInitializing()
    {
      if (_engine == null) return true;
      bool any = _engine.AccountsList.Any( a => a.Broker != null && a.Broker.IsConnected() );
      return !any;
    }

    public void Submit( string symbol, Account account, TradeType tradeType, bool buy, decimal shares, MoneyMachineEntryOptions entry )
    {
      // Nothing is sent or noted on a missing account or broker, zero shares or an empty symbol.
      if (account == null || account.Broker == null || shares == 0 || string.IsNullOrEmpty( symbol )) return;
      //Refused before the strategy is touched.
      String refuse = _engine?.WhyCannotSend( account.Broker );
      if (refuse != null)
      {
        _engine.Note( "[Money Machine] " + (buy ? "Buy " : "Sell ") + shares.ToString( "N0" ) + " " + symbol + " on " + account.Name + " NOT sent: " + refuse + "." );
        return;
      }
      IBroker manager = account.Broker;
      decimal? limit       = null;
      DateTime? activeTill = null;

      TradingStrategy strategy = buy ? _long : _short;
      strategy.Account    = account;
      strategy.LastSymbol = symbol;
      strategy.StopLossType = TradeStopLossType.None;
      strategy.TargetType   = TradeStopLossType.None;

      if (entry != null && entry.Limit)
      {
        //GetInstrument is the live quote source.
        Instrument deal = _engine.GetInstrument( symbol, "STK" );
        // Price fallback order: last, then the touch on the order's own side, then the far side,
        // then the scanner's price.
        decimal usable = deal?.Last ?? 0;
        if (usable <= 0) usable = buy ? deal?.Ask ?? 0 : deal?.Bid ?? 0;
        if (usable <= 0) usable = buy ? deal?.Bid ?? 0 : deal?.Ask ?? 0;
        //The scanner's own last price is better than no price at all.
        if (usable <= 0) usable = entry.LastPrice;
        if (entry.Smart)
        {
          // ReachPercent above zero wins over Passive, and Passive wins over the spread-capped
          // Price.
          SmartEntryPricing.Quote quote = entry.ReachPercent > 0
            ? SmartEntryPricing.Reach( buy, deal?.Bid, deal?.Ask, usable <= 0 ? null : (decimal?)usable, (decimal)(deal?.MinMove ?? 0.01), entry.ReachPercent )
            : entry.Passive
              ? SmartEntryPricing.Passive(buy, deal?.Bid, deal?.Ask, usable <= 0 ? null : (decimal?)usable, (decimal)(deal?.MinMove ?? 0.01))
              : SmartEntryPricing.Price(buy, deal?.Bid, deal?.Ask, usable <= 0 ? null : (decimal?)usable, entry.MaxSpreadDollars, entry.MaxSpreadPercent, (decimal)(deal?.MinMove ?? 0.01));
          // A quote with no positive price leaves limit null, which for a Smart entry stops the
          // send below.
          if (quote != null && quote.Price > 0)
          {
            limit        = quote.Price;
            tradeType    = TradeType.Limit;
          }
        }
        else if (usable > 0)
        {
          //The amount is plus or minus depending on the side; the bid and ask are only
          //handed over when the entry is held to the touch.
          decimal offset = entry.OffsetIsPercent ? entry.Offset / 100m * usable : entry.Offset;
          // A percent offset scales with the price: 0.5 percent on a 40.00 price is 0.20.
          limit = SmartEntryPricing.OffsetLimit( buy, entry.HeldToTheTouch ? deal?.Bid : null, entry.HeldToTheTouch ? deal?.Ask : null, usable, offset, (decimal)(deal?.MinMove ?? 0.01) );
          if (limit != null)
          {
            //Round back onto the tick.
            limit     = BrokerManager.RoundToNearest( limit.Value, deal?.MinMove ?? 0.01 );
            tradeType = TradeType.Limit;
          }
        }
        // A Smart entry is never downgraded to market; only the plain offset entry is.
        if (limit == null && entry.Smart)
        {
          _engine.Note( "[Money Machine] No quote for " + symbol + " - Smart entry not sent." );
          return;
        }
        //No price found: the entry goes out as a market order.
        if (limit == null)
        {
          tradeType = TradeType.Market;
          _engine.Note( "[Money Machine] No price for " + symbol + " - sending a market entry instead of a limit." );
        }
      }

      // Follows the computed limit, not the caller's tradeType, so a limit request with no price
      // goes out as market.
      strategy.TradeEntryType = limit == null ? TradeEntryType.Market : TradeEntryType.Limit;
      strategy.OutsideRth = entry != null && entry.OutsideRth;
      //GTD, expiring with the order's own active time plus half a minute.
      if (entry != null && entry.ActiveSeconds > 0 && limit != null)
        activeTill = ServerFormats.Now.AddSeconds( entry.ActiveSeconds + 30);
      strategy.TimeInForce = activeTill != null ? "GTD" : "DAY";

      manager.SubmitOrder( account, symbol, buy, tradeType, shares, limit, null,
                           strategy, null, null, null, activeTill, null,
                           TradeOrderSource.DirectFromProgram, "STK", strategy.TimeInForce );

      String what = buy ? "Buy " : "Sell ";
      _engine.Note( "[Money Machine] " + what + shares.ToString( "N0" ) + " " + symbol
                  + (limit != null ? " limit " + limit : " market")
                  + (strategy.OutsideRth ? ", pre/post" : "")
                  + " on " + account.Name + "." );
    }

    public void Cancel( string symbol, Account account, TradeType tradeType, bool buy, decimal shares )
    {
      // Matches on symbol, account, side and exact shares; the first unfinished one is cancelled,
      // and after a partial fill its shares differ, so it no longer matches.
      TradeOrder match = _engine?.OrdersList.ToList().FirstOrDefault( o =>
        o.Symbol == symbol && o.Account == account && o.Buy == buy
        && o.Shares == shares && o.Status != TradeOrderStatus.Filled && o.Status != TradeOrderStatus.Canceled );
      match?.Broker?.CancelOrder( match, TradeOrderSource.DirectFromWindow );
    }

    //The orders the machine parked, for TIGmo's guard-stop mode to pick out.
    public List<Guard> GuardStops( Account account )
    {
      // An empty list, not null, on no engine or account.
      if (_engine == null || account == null) return new List<Guard>();
      return _engine.OpenOrders()
        .Where( o =>
          o.Account == account
          && o.TradeType == TradeType.Stop
          && o.StopPrice.HasValue
          //Only ours. Without this, restarting the machine on an account that still has
          //another program's stop live took that stop over.
          && o.OrderReference == "TIGmo Guard" )
        .Select( o => new Guard
        {
          Id     = o.OrderId,
          Symbol = o.Instrument?.Symbol ?? o.Symbol,
          Buy    = o.Buy,
          Shares = o.Shares,
          Stop   = o.StopPrice.Value,
          Tif    = o.TimeInForce
        } )
        .ToList();
    }

    //A guard stop, parked on the broker.
    public void PlaceGuard( Account account, string symbol, bool buy, decimal shares, decimal stopPrice, string timeInForce )
    {
      // Nothing is sent on a missing broker, non-positive shares or stop, or an empty symbol.
      if (account == null || account.Broker == null || shares <= 0 || stopPrice <= 0 || string.IsNullOrEmpty( symbol )) return;

      // Built once on first use and reused, its fields reset below on every call.
      if (_guard == null)
      {
        //Our own strategy, still carrying the connection master the other two are built with.
        _guard = new TradingStrategy( _engine.ConnectionMaster ) { Name = "TIGmo Guard", Id = "-2", OutsideRth = false };
      }

      _guard.Account        = account;
      _guard.LastSymbol     = symbol;
      // The guard is the exit, so a buy stop covers a short position.
      _guard.Long           = !buy;
      _guard.StopLossType   = TradeStopLossType.None;
      _guard.TargetType     = TradeStopLossType.None;
      _guard.TradeEntryType = TradeEntryType.Market;
      _guard.TimeInForce    = timeInForce;

      //No limit and no active till. A stop with "lmt" and "stp" prices is a stop LIMIT, and a
      //stop limit that never fills is a position left open.
      account.Broker.SubmitOrder( account, symbol, buy, TradeType.Stop, shares, null, stopPrice,
                                  _guard, null, null, null, null, null,
                                  TradeOrderSource.DirectFromProgram, "STK", timeInForce );
      _engine.Note( "[TIGmo] Stop at the broker: " + (buy ? "Buy " : "Sell ") + shares.ToString( "N0" ) + " " + symbol
                  + " stop " + stopPrice + " " + timeInForce + " on " + account.Name + "." );
    }

    //One cancel/replace, for the trailing stop: the order is changed in place, not
    //cancelled and sent again, which would leave the position uncovered in between.
    public void MoveGuard( Account account, string orderId, decimal stopPrice, decimal shares )
    {
      // Only an open order on the same account is moved; an unknown id, or a non-positive price or
      // size, does nothing.
      TradeOrder order = _engine?.OpenOrders().FirstOrDefault( o => o.OrderId == orderId && o.Account == account );
      if (order == null || order.Broker == null || stopPrice <= 0 || shares <= 0) return;

      // A copy carries the change, leaving the listed order as it stands until the broker reports
      // back.
      TradeOrder change = new TradeOrder( order ) { StopPrice = stopPrice, Shares = shares };
      order.Broker.ModifyOrder( change );
      _engine.Note( "[TIGmo] Stop at the broker moved: " + order.Symbol + " stop " + stopPrice + ", " + shares.ToString( "N0" ) + " shares." );
    }

    public void CancelGuard( Account account, string orderId )
    {
      // An id not open on this account is ignored.
      TradeOrder order = _engine?.OpenOrders().FirstOrDefault( o => o.OrderId == orderId && o.Account == account );
      if (order == null) return;
      _engine.SendCancel( order, TradeOrderSource.DirectFromProgram );
    }

    public bool TryGetQuote( string symbol, out decimal bid, out decimal ask, out decimal last, out decimal tick )
    {
      return Quotes.Read( _engine?.GetInstrument( symbol, "STK" ), out bid, out ask, out last, out tick );
    }

    public MoneyMachineTreemapControl GetTreemap( string accountName ) => null;

    public void ShowTreemap( string accountName )
    {
    }

    public void ShowMessages()
    {
    }
  }
}
