/*
 * Pairs a symbol with its percent gain or loss as a decimal.
 */
namespace EvvoTia
{
  public class SymbolPostionProfitLoss
  {
    public string Symbol { get; set; }
    public decimal PercentGainLoss { get; set; }
  }
}
