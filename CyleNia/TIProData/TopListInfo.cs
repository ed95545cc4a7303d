using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The metadata of a top list: the columns the server sends for its config, in order, and the name the
    /// config gives the window.
    /// </summary>
    public class TopListInfo
    {
        /// <summary>
        /// The columns of the list.
        /// </summary>
        public List<ColumnInfo> Columns { get; } = new List<ColumnInfo>();

        /// <summary>
        /// The window name from the config ("WN=..."), or "".
        /// </summary>
        public string WindowName { get; set; } = "";

        /// <summary>
        /// Reads a METADATA element: WINDOW_NAME and a COLUMNS list (one child a column, see ColumnInfo).
        /// </summary>
        public static TopListInfo FromXml(XmlNode metaData)
        {
            TopListInfo info = new TopListInfo { WindowName = XmlHelper.Property(metaData, "WINDOW_NAME", "") };
            XmlNode columns = metaData.SelectSingleNode("COLUMNS");
            if (null != columns)
                foreach (XmlElement column in columns.ChildNodes.OfType<XmlElement>())
                    info.Columns.Add(new ColumnInfo(column, "TOP_LIST"));
            return info;
        }
    }
}
