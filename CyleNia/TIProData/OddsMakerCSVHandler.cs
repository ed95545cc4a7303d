namespace CyleNia.TIProData
{
    /// <summary>
    /// The trades of an OddsMaker test as CSV text, one row a trade (see OddsMaker).
    /// </summary>
    public delegate void OddsMakerCSVHandler(string csv, OddsMaker sender);
}
