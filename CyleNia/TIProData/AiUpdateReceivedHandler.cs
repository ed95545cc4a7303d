namespace CyleNia.TIProData
{
    /// <summary>
    /// The AI trades of a segment as CSV text with a header row; epoch grows when the server restarts its
    /// strategy set.
    /// </summary>
    public delegate void AiUpdateReceivedHandler(IAiData sender, string csv, int epoch, string segment, string windowId);
}
