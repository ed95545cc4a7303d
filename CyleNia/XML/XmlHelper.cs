using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace CyleNia.XML
{
    /// <summary>
    /// Reading and writing the XML that holds the configuration files, the saved layouts and the
    /// server's replies. Every reader is null-safe: a missing node gives null (or an empty list),
    /// and a missing or unparsable attribute gives the caller's default, so that chains such as
    /// Property(Node(Node(config, "A"), "B"), "VALUE", 0) never throw.
    /// </summary>
    /// <remarks>
    /// A List&lt;XmlNode&gt; is the program's configuration: Common.xml, then the command-line or
    /// product file, then the user's Custom4.xml. Node on a list collects the named children of
    /// every file, Enum walks them all, and Property, PropertyForCulture and Select take the last
    /// file that has the value, so a later file overrides an earlier one.
    /// Numbers, dates and flags are written and read in the invariant culture.
    /// </remarks>
    public static class XmlHelper
    {
        /// <summary>
        /// Parses a reply body (or any UTF-8 XML bytes). Null when the body is null, empty or not
        /// well-formed XML.
        /// </summary>
        public static XmlDocument Get(byte[] body)
        {
            if (body == null || body.Length == 0)
                return null;
            try
            {
                XmlDocument document = new XmlDocument();
                using (MemoryStream stream = new MemoryStream(body))
                {
                    document.Load(stream);
                }
                return document;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first child element, or null.
        /// </summary>
        public static XmlElement Node(this XmlNode parent)
        {
            return Node(parent, 0);
        }

        /// <summary>
        /// The child element at <paramref name="index"/>, counting elements only (the XML
        /// declaration, comments and white space are skipped). Null when there is no such element.
        /// </summary>
        public static XmlElement Node(this XmlNode parent, int index)
        {
            if (index < 0)
                return null;
            return Enum(parent).Skip(index).FirstOrDefault();
        }

        /// <summary>
        /// The first child element with this name, or null.
        /// </summary>
        public static XmlElement Node(this XmlNode parent, string name)
        {
            return Enum(parent).FirstOrDefault(element => element.Name == name);
        }

        /// <summary>
        /// Every child element with this name, from every node of the list, in list order. Empty
        /// (never null) when there are none.
        /// </summary>
        public static List<XmlNode> Node(this List<XmlNode> parents, string name)
        {
            List<XmlNode> result = new List<XmlNode>();
            if (parents != null)
            {
                foreach (XmlNode parent in parents)
                {
                    result.AddRange(Enum(parent).Where(element => element.Name == name));
                }
            }
            return result;
        }

        /// <summary>
        /// The one node of a list that is used: the last, since later configuration files override
        /// earlier ones. Null for an empty or null list.
        /// </summary>
        public static XmlNode Select(this List<XmlNode> nodes)
        {
            if (nodes == null || nodes.Count == 0)
                return null;
            return nodes[nodes.Count - 1];
        }

        /// <summary>
        /// The child elements of a node, in document order. Empty for null.
        /// </summary>
        public static IEnumerable<XmlElement> Enum(this XmlNode parent)
        {
            if (parent == null)
                return Enumerable.Empty<XmlElement>();
            return parent.ChildNodes.OfType<XmlElement>().ToList();
        }

        /// <summary>
        /// The child elements of every node of the list, in list order.
        /// </summary>
        public static IEnumerable<XmlElement> Enum(this List<XmlNode> parents)
        {
            if (parents == null)
                return Enumerable.Empty<XmlElement>();
            return parents.SelectMany(parent => Enum(parent)).ToList();
        }

        /// <summary>
        /// The text inside a node, or "" for null.
        /// </summary>
        public static string Text(this XmlNode node)
        {
            return Text(node, "");
        }

        /// <summary>
        /// The text inside a node, or <paramref name="defaultValue"/> for null.
        /// </summary>
        public static string Text(this XmlNode node, string defaultValue)
        {
            if (node == null)
                return defaultValue;
            return node.InnerText;
        }

        /// <summary>
        /// The text inside the last node of the list, or <paramref name="defaultValue"/> for an
        /// empty list.
        /// </summary>
        public static string Text(this List<XmlNode> nodes, string defaultValue)
        {
            return Text(Select(nodes), defaultValue);
        }

        /// <summary>
        /// An attribute as text, or "" when it is missing.
        /// </summary>
        public static string Property(this XmlNode node, string name)
        {
            return Property(node, name, "");
        }

        /// <summary>
        /// An attribute as text, or <paramref name="defaultValue"/> when the node or the
        /// attribute is missing.
        /// </summary>
        public static string Property(this XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = Attribute(node, name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// An attribute converted to the type of <paramref name="defaultValue"/> (number, flag,
        /// enum name, date ...). The default is returned when the node or the attribute is missing
        /// or the text does not convert.
        /// </summary>
        public static T Property<T>(this XmlNode node, string name, T defaultValue)
        {
            XmlAttribute attribute = Attribute(node, name);
            if (attribute == null)
                return defaultValue;
            return Parse(attribute.Value, defaultValue);
        }

        /// <summary>
        /// An attribute from the last node of the list that has it, or the default.
        /// </summary>
        public static string Property(this List<XmlNode> nodes, string name, string defaultValue)
        {
            return Property(LastWith(nodes, name), name, defaultValue);
        }

        /// <summary>
        /// An attribute from the last node of the list that has it, converted like the single-node
        /// form, or the default.
        /// </summary>
        public static T Property<T>(this List<XmlNode> nodes, string name, T defaultValue)
        {
            return Property(LastWith(nodes, name), name, defaultValue);
        }

        /// <summary>
        /// An enum attribute, read by its name (letter case ignored), or the default.
        /// </summary>
        public static T PropertyEnum<T>(this XmlNode node, string name, T defaultValue) where T : struct
        {
            return Property(node, name, defaultValue);
        }

        /// <summary>
        /// A text attribute in the language of the user interface: NAME_es-MX, then NAME_es, then
        /// NAME itself, or "" when none is there.
        /// </summary>
        public static string PropertyForCulture(this XmlNode node, string name)
        {
            return PropertyForCulture(node, name, "");
        }

        /// <summary>
        /// A text attribute in the language of the user interface: NAME_es-MX, then NAME_es, then
        /// NAME itself, then <paramref name="defaultValue"/>.
        /// </summary>
        public static string PropertyForCulture(this XmlNode node, string name, string defaultValue)
        {
            foreach (string candidate in CultureNames(name))
            {
                XmlAttribute attribute = Attribute(node, candidate);
                if (attribute != null)
                    return attribute.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The culture form of Property on a configuration list: the last node that has any form of
        /// the attribute gives it.
        /// </summary>
        public static string PropertyForCulture(this List<XmlNode> nodes, string name)
        {
            return PropertyForCulture(nodes, name, "");
        }

        /// <summary>
        /// The culture form of Property on a configuration list: the last node that has any form of
        /// the attribute gives it, or the default.
        /// </summary>
        public static string PropertyForCulture(this List<XmlNode> nodes, string name, string defaultValue)
        {
            if (nodes != null)
            {
                List<string> names = CultureNames(name);
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    if (names.Any(candidate => Attribute(nodes[i], candidate) != null))
                        return PropertyForCulture(nodes[i], name, defaultValue);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes an attribute, replacing any earlier value. Numbers and dates are written in the
        /// invariant culture (doubles so that they read back exactly), enums by name, null as "".
        /// </summary>
        public static void SetProperty(this XmlNode node, string name, object value)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
                throw new ArgumentException("Attributes can only be set on an element.", nameof(node));
            element.SetAttribute(name, Format(value));
        }

        /// <summary>
        /// Appends a new empty element to <paramref name="parent"/> (an element or a document)
        /// and returns it.
        /// </summary>
        public static XmlElement NewNode(this XmlNode parent, string name)
        {
            XmlDocument document = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = document.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        private static XmlAttribute Attribute(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null)
                return null;
            return node.Attributes[name];
        }

        private static XmlNode LastWith(List<XmlNode> nodes, string name)
        {
            if (nodes == null)
                return null;
            return nodes.LastOrDefault(node => Attribute(node, name) != null);
        }

        private static List<string> CultureNames(string name)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(culture.Name))
                names.Add(name + "_" + culture.Name);
            if (!string.IsNullOrEmpty(culture.TwoLetterISOLanguageName) && culture.TwoLetterISOLanguageName != culture.Name)
                names.Add(name + "_" + culture.TwoLetterISOLanguageName);
            names.Add(name);
            return names;
        }

        private static T Parse<T>(string text, T defaultValue)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object value;
                if (type == typeof(string) || type == typeof(object))
                    value = text;
                else if (type.IsEnum)
                    value = System.Enum.Parse(type, text.Trim(), true);
                else if (type == typeof(bool))
                    value = bool.Parse(text.Trim());
                else if (type == typeof(DateTime))
                    value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                else
                    value = Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                return (T)value;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException
                || ex is ArgumentException || ex is InvalidCastException)
            {
                return defaultValue;
            }
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dateTime:
                    return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
