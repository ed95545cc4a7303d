namespace CyleNia.MiscSupport
{
    /// <summary>
    /// An object that a grid can show as a row.
    /// </summary>
    public interface IRowDataCapable
    {
        /// <summary>
        /// The object's values as a row; the object itself is under "object".
        /// </summary>
        RowData ToRowData();
    }
}
