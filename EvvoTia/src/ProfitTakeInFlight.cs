/*
 * Holds when a request was sent and the amount it expects.
 */
using System;

namespace EvvoTia
{
  public class ProfitTakeInFlight
  {
    public DateTime Sent { get; set; }
    public decimal Expected { get; set; }
  }
}
