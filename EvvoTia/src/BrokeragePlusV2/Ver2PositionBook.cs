/*
 * Answers position queries for an account by copying the engine's position list and filtering the
 * copy; with no engine, every query sees an empty list. Find gives the first match on symbol and
 * account, or the default.
 */
using System.Collections.Generic;
using System.Linq;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Position lookups (Brokerage+/Ver2), over a snapshot of the engine's position list.
  /// </summary>
  internal sealed class Ver2PositionBook : IPositionBook
  {
    private readonly BrokeragePlusV2Engine _engine;

    public Ver2PositionBook( BrokeragePlusV2Engine engine )
    {
      _engine = engine;
    }

    /// <summary>
    /// Each call copies the list, so callers filter and keep a copy rather than the engine's own
    /// list.
    /// </summary>
    private List<Position> Snapshot()
    {
      return _engine == null ? new List<Position>() : _engine.PositionsList.ToList();
    }

    public Position Find( string symbol, AccountKey account )
    {
      return Snapshot().FirstOrDefault( p => p.Symbol == symbol && account.Matches( p.Account ) );
    }

    public List<Position> Open( AccountKey account )
    {
      // Any nonzero share count is open. Flat takes exactly zero, so together they cover each
      // matching position once.
      return Snapshot().Where( p => p.Shares != 0 && account.Matches( p.Account ) ).ToList();
    }

    public List<Position> Flat( AccountKey account )
    {
      return Snapshot().Where( p => p.Shares == 0 && account.Matches( p.Account ) ).ToList();
    }

    public List<Position> All()
    {
      return Snapshot();
    }
  }
}
