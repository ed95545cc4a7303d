namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Marks a window that takes every linked symbol, whatever the channel.
    /// </summary>
    public interface IFollowEverySymbolLink
    {
    }
}
