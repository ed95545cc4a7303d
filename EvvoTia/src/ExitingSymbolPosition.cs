/*
 * Plain record of a symbol, a time and two independent yes/no flags.
 */
using System;

namespace EvvoTia
{
  public class ExitingSymbolPosition
  {
    public string Symbol { get; set; }
    public DateTime Time { get; set; }
    public bool TradeWave { get; set; }
    public bool TestedExit { get; set; }
  }
}
