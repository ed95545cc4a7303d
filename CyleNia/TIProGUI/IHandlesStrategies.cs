namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Marks a window that runs trading strategies (see HandlesStrategyUtils).
    /// </summary>
    public interface IHandlesStrategies
    {
    }
}
