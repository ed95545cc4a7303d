namespace CyleNia.TIProData
{
    /// <summary>
    /// The long-term AI trades as CSV text with a header row, from an IAiLongTermData subscription.
    /// </summary>
    public delegate void AiLongTermUpdateReceivedHandler(IAiLongTermData sender, string csv, string windowId);
}
