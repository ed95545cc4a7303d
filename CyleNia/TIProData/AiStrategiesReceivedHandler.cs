namespace CyleNia.TIProData
{
    /// <summary>
    /// The AI strategies of a segment, as the server's XML, asked for with IAiData.RequestStrategies.
    /// </summary>
    public delegate void AiStrategiesReceivedHandler(IAiData sender, string xml, string segment, string windowId);
}
