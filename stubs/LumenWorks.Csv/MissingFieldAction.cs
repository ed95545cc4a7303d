// Stand-in for the LumenWorks CSV reader (not served by NuGet): written from the callers in 004 and 010.

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// What a <see cref="CsvReader"/> does with a record that has fewer fields than the first
    /// record (or the header) has.
    /// </summary>
    public enum MissingFieldAction
    {
        /// <summary>The short record is an error: reading it throws.</summary>
        ParseError,

        /// <summary>The missing fields read as empty strings.</summary>
        ReplaceByEmpty,

        /// <summary>The missing fields read as null.</summary>
        ReplaceByNull,
    }
}
