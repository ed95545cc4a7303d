namespace CyleNia.TIProData
{
    /// <summary>
    /// The market an OddsMaker test runs on, or where its entries are priced.
    /// </summary>
    public enum SelectedLocation
    {
        /// <summary>The US and Canadian markets.</summary>
        USAO,
        /// <summary>The first prints after the entry.</summary>
        AfterEntry
    }
}
