using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Marks a property as a grid column: <c>[ColumnInfo(DisplayName = "Side", Format = "longshort", SizeHint = "XXXXX")]</c>.
    /// RowDataHelper.GetColumnInfoFromClass turns the marked properties of a class into ColumnInfo objects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ColumnInfoAttribute : Attribute
    {
        /// <summary>
        /// The column's name as shown to the user; the property's name when not set.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// How the value is shown (see ColumnInfo.Format).
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// A sample text as wide as the column should be.
        /// </summary>
        public string SizeHint { get; set; }

        /// <summary>
        /// False for columns that are hidden until the user shows them.
        /// </summary>
        public bool DefaultVisible { get; set; } = true;

        /// <summary>
        /// The unit of the value.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// The value shown in the full "low" colour of a gradient.
        /// </summary>
        public double MinForColor { get; set; }

        /// <summary>
        /// The value shown in the neutral colour of a gradient.
        /// </summary>
        public double MidForColor { get; set; }

        /// <summary>
        /// The value shown in the full "high" colour of a gradient.
        /// </summary>
        public double MaxForColor { get; set; }
    }
}
