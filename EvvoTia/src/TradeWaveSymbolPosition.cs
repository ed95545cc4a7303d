/*
 * Records a symbol, its integer rank and whether it was entered.
 */
namespace EvvoTia
{
  public class TradeWaveSymbolPosition
  {
    public string Symbol { get; set; }

    public int Rank { get; set; }

    public bool Entered { get; set; }
  }
}
