namespace CyleNia.TIProData
{
    /// <summary>
    /// The OddsMakerDisposition of an OddsMaker changed.
    /// </summary>
    public delegate void OddsMakerStatusHandler(OddsMaker sender);
}
