namespace CyleNia.TIProData
{
    /// <summary>
    /// A notice without data from the AI feed: the server asks for a reload (IAiData.AiRefreshReceived),
    /// or the settings changed so windows showing history reload it (IAiData.AiUpdateIfHistoric).
    /// </summary>
    public delegate void AiNoticeHandler();
}
