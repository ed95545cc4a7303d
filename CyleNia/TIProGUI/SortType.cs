namespace CyleNia.TIProGUI
{
    /// <summary>
    /// How the rows of a grid are sorted on its sort column (RowDataHelper.DoSorting). None
    /// leaves the rows in the order they came. The other names of each order are the names that
    /// the windows use for it: the order a header click starts with, and its reverse.
    /// </summary>
    public enum SortType
    {
        None = 0,
        /// <summary>Largest (or Z) first.</summary>
        Descending = 1,
        /// <summary>Smallest (or A) first.</summary>
        Ascending = 2,
        DescendingOrder = Descending,
        DESCENDING = Descending,
        Z_TO_A = Descending,
        ClickChange = Descending,
        A_TO_Z = Ascending,
        ClickChangeReverse = Ascending
    }
}
