using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// What the user drew on charts, kept between runs in a file of the data folder by the main
    /// window (GuiEnvironment.ChartAnnotationCache, GuiEnvironment.BrowserChartDrawingToolsCache):
    /// Restore takes the file's text at start, Save gives the text to write back. The cache is
    /// one XML document under its own root element; empty or unreadable text leaves it empty.
    /// Save always gives well-formed XML, so that it can be compared with an earlier snapshot.
    /// </summary>
    public class ChartDrawingCache
    {
        private readonly object _lock = new object();
        private readonly string _rootName;
        private XmlDocument _document;

        public ChartDrawingCache(string rootName)
        {
            _rootName = rootName;
            _document = Empty();
        }

        /// <summary>
        /// The cache as XML text.
        /// </summary>
        public string Save()
        {
            lock (_lock)
            {
                return _document.OuterXml;
            }
        }

        /// <summary>
        /// Replaces the cache with text that Save gave; text that is not XML with this cache's
        /// root element empties the cache.
        /// </summary>
        public void Restore(string xml)
        {
            XmlDocument document = Empty();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                try
                {
                    XmlDocument read = new XmlDocument();
                    read.LoadXml(xml);
                    if (read.DocumentElement != null && read.DocumentElement.Name == _rootName)
                    {
                        document = read;
                    }
                }
                catch (XmlException)
                {
                }
            }
            lock (_lock)
            {
                _document = document;
            }
        }

        private XmlDocument Empty()
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement(_rootName));
            return document;
        }
    }
}
