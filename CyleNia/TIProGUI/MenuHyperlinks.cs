using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Logging;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Menu items that open a web page named in the configuration (HYPERLINK elements: TEXT in
    /// the user's language, URL).
    /// </summary>
    public static class MenuHyperlinks
    {
        private const string HYPERLINK = "HYPERLINK";

        /// <summary>
        /// Makes the item open the node's URL, with the node's TEXT. False, and the item left as
        /// it was, when the node is not a HYPERLINK element (HYPERLINK, HYPERLINK1 ...). An empty
        /// URL leaves the item without a page to open.
        /// </summary>
        public static bool MakeHyperlink(this ToolStripMenuItem item, XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (item == null || element == null || !element.Name.StartsWith(HYPERLINK, StringComparison.Ordinal))
            {
                return false;
            }
            item.Text = XmlHelper.PropertyForCulture(element, "TEXT", item.Text);
            string url = XmlHelper.Property(element, "URL", "");
            // A second call replaces the page of the first.
            if (item.Tag is EventHandler earlier)
            {
                item.Click -= earlier;
            }
            EventHandler open = (sender, e) => Open(url);
            item.Tag = open;
            item.Click += open;
            return true;
        }

        /// <summary>
        /// The same for a node looked up in the list of configuration files: the one that is used.
        /// </summary>
        public static bool MakeHyperlink(this ToolStripMenuItem item, List<XmlNode> nodes)
        {
            return MakeHyperlink(item, XmlHelper.Select(nodes));
        }

        private static void Open(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception ex)
            {
                TILogger.Warning("The page " + url + " could not be opened: " + ex.Message);
            }
        }
    }
}
