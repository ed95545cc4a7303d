namespace CyleNia.TIProData
{
    /// <summary>
    /// Which end of a top list comes first, as a config string says it with "sort=Max..." or "sort=Min...".
    /// </summary>
    public enum TopListSortType
    {
        /// <summary>The highest value first ("sort=Max").</summary>
        Max,
        /// <summary>The lowest value first ("sort=Min").</summary>
        Min
    }
}
