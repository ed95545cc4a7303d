using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A column that a configuration window offers to show without being a filter of the
    /// strategy (one child of a COLUMNS node of the program's configuration: CODE and
    /// DESCRIPTION).
    /// </summary>
    public class DisplayOnlyField
    {
        public DisplayOnlyField(XmlNode column)
        {
            InternalCode = XmlHelper.Property(column, "CODE", "");
            Description = XmlHelper.Property(column, "DESCRIPTION", InternalCode);
        }

        /// <summary>
        /// The server's code of the column ("Price").
        /// </summary>
        public string InternalCode { get; }

        /// <summary>
        /// The name shown for it.
        /// </summary>
        public string Description { get; }

        public override string ToString()
        {
            return Description;
        }
    }
}
