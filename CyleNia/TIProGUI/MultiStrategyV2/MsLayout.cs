using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.MultiStrategyV2
{
    /// <summary>
    /// The strategies of the classic multi-strategy windows of a layout.
    /// </summary>
    public static class MsLayout
    {
        /// <summary>
        /// The strategies of the layout's classic multi-strategy windows (of that title, or all
        /// when the title is empty).
        /// </summary>
        public static IList<MsCandidate> Find(XmlNode layout, string title)
        {
            XmlNode root = layout is XmlDocument ? ((XmlDocument)layout).DocumentElement : layout;
            List<MsCandidate> found = new List<MsCandidate>();
            if (null == root)
                return found;
            foreach (XmlElement window in root.ChildNodes.OfType<XmlElement>()
                .Where(node => node.Property("FORM_TYPE", "") == MultiStrategy.FORM_TYPE && (title == "" || node.Property("TITLE", "") == title)))
            {
                foreach (XmlElement strategy in window.Node("STRATEGIES").Enum())
                {
                    string config = strategy.Property("CONFIG", "");
                    if (config != "")
                        found.Add(new MsCandidate(GuiEnvironment.GetWindowName(config), config));
                }
            }
            return found;
        }
    }
}
