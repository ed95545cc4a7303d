namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that sends and receives symbols on one of the SymbolLinkChannels.
    /// </summary>
    public interface ISymbolLinkingChannel
    {
        string GetLinkChannel();

        void SetLinkChannel(string linkChannel);
    }
}
