using System.Linq;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Account lookup using a snapshot of the engine's account list.
  /// </summary>
  internal sealed class Ver2AccountBook : IAccountBook
  {
    private readonly BrokeragePlusV2Engine _engine;

    public Ver2AccountBook( BrokeragePlusV2Engine engine )
    {
      _engine = engine;
    }

    /// <summary>
    /// Null when there is no engine or no account matches; the first match wins.
    /// </summary>
    public Account Find( AccountKey account )
    {
      return _engine == null
        ? null
        : _engine.AccountsList.ToList().FirstOrDefault( a => account.Matches( a ) );
    }
  }
}
