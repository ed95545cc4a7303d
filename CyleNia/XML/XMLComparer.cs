using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CyleNia.XML
{
    /// <summary>
    /// Compares two layouts (or any two XML trees) for the same content, so that an unchanged
    /// layout is not saved or backed up again.
    /// </summary>
    public static class XMLComparer
    {
        /// <summary>
        /// True when both nodes have the same name, the same attributes with the same values, the
        /// same text and, recursively, the same child elements. The order of attributes and of
        /// child elements does not matter; comments, white space and the XML declaration are
        /// ignored. Two nulls are equal; a null and a node are not.
        /// </summary>
        public static bool NodesAreEqualNoOrder(XmlNode first, XmlNode second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            if (first.Name != second.Name)
                return false;
            if (!AttributesAreEqual(first, second))
                return false;
            if (OwnText(first) != OwnText(second))
                return false;

            List<XmlElement> firstChildren = first.ChildNodes.OfType<XmlElement>().ToList();
            List<XmlElement> unmatched = second.ChildNodes.OfType<XmlElement>().ToList();
            if (firstChildren.Count != unmatched.Count)
                return false;
            // Each child of the first node must pair off with a different, equal child of the
            // second.
            foreach (XmlElement child in firstChildren)
            {
                int match = unmatched.FindIndex(candidate => NodesAreEqualNoOrder(child, candidate));
                if (match < 0)
                    return false;
                unmatched.RemoveAt(match);
            }
            return true;
        }

        private static bool AttributesAreEqual(XmlNode first, XmlNode second)
        {
            int firstCount = first.Attributes == null ? 0 : first.Attributes.Count;
            int secondCount = second.Attributes == null ? 0 : second.Attributes.Count;
            if (firstCount != secondCount)
                return false;
            if (firstCount == 0)
                return true;
            foreach (XmlAttribute attribute in first.Attributes)
            {
                XmlAttribute other = second.Attributes[attribute.Name];
                if (other == null || other.Value != attribute.Value)
                    return false;
            }
            return true;
        }

        private static string OwnText(XmlNode node)
        {
            return string.Concat(node.ChildNodes.Cast<XmlNode>()
                .Where(child => child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                .Select(child => child.Value)).Trim();
        }
    }
}
