using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Journal body (Brokerage+/Ver2): the shared in-memory log, with anything
  /// that is not routine also noted on the engine.
  /// </summary>
  internal sealed class Ver2Journal : IMoneyMachineJournal
  {
    private readonly BrokeragePlusV2Engine _engine;

    public Ver2Journal( BrokeragePlusV2Engine engine )
    {
      _engine = engine;
    }

    public void Write( Account account, string message )
    {
      // Every message is logged, routine or not.
      MoneyMachineJournalLog.Add( account, message );
      //Only what someone would want to read interrupts the monitor.
      if (!MoneyMachineJournalLog.IsRoutine( message ))
        _engine?.Note( account == null ? message : account.Name + ": " + message );
    }
  }
}
