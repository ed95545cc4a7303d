/*
 * Adds a three-state setting enum nested inside the session class.
 */
using CyleNia.TIProData;

#nullable disable
namespace EvvoTia
{
  public partial class MoneyMachineSessionClass : TopListRequest.Listener
  {
    internal enum TimoHand { Full, StopOnly, Off }
  }
}
