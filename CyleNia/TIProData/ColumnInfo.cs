using System;
using System.Drawing;
using System.Xml;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One column of a grid: the server's code for it, the key its values have in a row, and how it is shown.
    /// Top lists and alert windows describe their columns with these (from the server's metadata or from a
    /// COLUMNS node), and RowDataHelper builds them from the ColumnInfo attributes of a class.
    /// </summary>
    public class ColumnInfo
    {
        /// <summary>
        /// An empty column, to be filled in by an object initializer.
        /// </summary>
        public ColumnInfo()
        {
        }

        /// <summary>
        /// A column read from one child of a COLUMNS node: &lt;x CODE="Price" DESCRIPTION="Price" FORMAT="p"
        /// UNITS="$" GRAPHICS="..." TEXT_FIELD="1" TEXT_HEADER="1" /&gt;. Its values are found in a row under
        /// WIRE_NAME, or under CODE when the node has no WIRE_NAME (a top list's metadata names "c_" + CODE).
        /// A format stored in the global settings for this form type and column replaces the node's own.
        /// </summary>
        public ColumnInfo(XmlNode node, string formType)
        {
            InternalCode = Attribute(node, "CODE", "");
            WireName = Attribute(node, "WIRE_NAME", InternalCode);
            Description = Attribute(node, "DESCRIPTION", InternalCode);
            Format = Attribute(node, "FORMAT", "");
            Units = Attribute(node, "UNITS", "");
            Graphics = Attribute(node, "GRAPHICS", "");
            TextField = Attribute(node, "TEXT_FIELD", "0") == "1";
            TextHeader = Attribute(node, "TEXT_HEADER", "0") == "1";
            SizeHint = Attribute(node, "SIZE_HINT", Description);
            string globalFormat = GlobalDataSettings.GetDataGridColumnSetting(formType, InternalCode).Format;
            if (!string.IsNullOrEmpty(globalFormat))
                Format = globalFormat;
        }

        private static string Attribute(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node?.Attributes?[name];
            return null == attribute ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// The server's code for the column, e.g. "Price" or "FCP".
        /// </summary>
        public string InternalCode { get; set; } = "";

        /// <summary>
        /// The key of the column's value in a RowData, e.g. "c_Price".
        /// </summary>
        public string WireName { get; set; } = "";

        /// <summary>
        /// The column's name as shown to the user.
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// How the value is shown: a number of decimals ("0", "2"), "p" for a price, or a named format
        /// ("symbolplus", "profit", "tod" ...).
        /// </summary>
        public string Format { get; set; } = "";

        /// <summary>
        /// The unit of the value ("$", "%", "Shares" ...).
        /// </summary>
        public string Units { get; set; } = "";

        /// <summary>
        /// The name of a graphic drawn for the value, if any.
        /// </summary>
        public string Graphics { get; set; } = "";

        /// <summary>
        /// True when the value is text rather than a number.
        /// </summary>
        public bool TextField { get; set; }

        /// <summary>
        /// True when the header shows the description as text.
        /// </summary>
        public bool TextHeader { get; set; }

        /// <summary>
        /// A sample text as wide as the column should be.
        /// </summary>
        public string SizeHint { get; set; } = "";

        /// <summary>
        /// The width in pixels the column asks for.
        /// </summary>
        public int PreferredWidth { get; set; }

        /// <summary>
        /// False for columns that are hidden until the user shows them.
        /// </summary>
        public bool DefaultVisible { get; set; } = true;

        /// <summary>
        /// True when an empty cell gets the grid's empty-cell colour.
        /// </summary>
        public bool UseEmptyColor { get; set; } = true;

        /// <summary>
        /// Gives the background colour of a cell from its text, when set; it replaces the computed one.
        /// </summary>
        public Func<string, Color> CustomBackgroundColor { get; set; }

        /// <summary>
        /// The colours a cell's background takes from its value, when set; null for the grid's own colours.
        /// </summary>
        public CyleNia.TIProGUI.GradientInfo GradientInfo { get; set; }

        /// <summary>
        /// True when the cell is redrawn as new values stream in.
        /// </summary>
        public bool RealTimeUpdates { get; set; }

        /// <summary>
        /// True when a "profit" column shows whole dollars only; the positions grid sets it from the
        /// user's "Hide Profit Decimals" choice.
        /// </summary>
        public bool HideProfitDigits { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
