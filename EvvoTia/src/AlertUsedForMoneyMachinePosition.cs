/*
 * Holds a symbol together with an optional time at which it was triggered.
 */
using System;

namespace EvvoTia
{
  public class AlertUsedForMoneyMachinePosition
  {
    public string Symbol { get; set; }
    public DateTime? Triggered { get; set; }
  }
}
