/*
 * Covers how XmlHelper reads attributes with typed defaults and writes them regardless of culture.
 * It also checks how XmlHelper merges several configuration roots, with later ones winning, and
 * picks texts by UI language. XMLComparer's order-insensitive layout comparison is tested too.
 * Parse turns a string into the root element that most tests read from. Tests that change the
 * thread culture restore it in finally, so a failing assertion does not leave it changed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;
using Xunit;

namespace Tests.Foundation
{
    public class XmlHelperTests
    {
        private static XmlElement Parse(string xml)
        {
            // Get parses the bytes into a document and Node yields its root element, past any
            // prolog or comment.
            return XmlHelper.Node(XmlHelper.Get(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void PropertiesFallBackToTheDefaultWhenMissingOrUnparsable()
        {
            XmlElement node = Parse("<?xml version=\"1.0\"?><!-- reply --><ROOT A=\"12\" B=\"x\" C=\"true\" D=\"2.5\" W=\"maximized\"><CHILD V=\"7\"/></ROOT>");

            Assert.Equal(12, XmlHelper.Property(node, "A", 0));
            // B is "x", which is not an int, so the default 0 comes back.
            Assert.Equal(0, XmlHelper.Property(node, "B", 0));
            Assert.True(XmlHelper.Property(node, "C", false));
            Assert.False(XmlHelper.Property(node, "B", false));
            Assert.Equal(2.5, XmlHelper.Property(node, "D", 0.0));
            // The enum parse accepts the lower-case "maximized".
            Assert.Equal(FormWindowState.Maximized, XmlHelper.PropertyEnum(node, "W", FormWindowState.Normal));
            // With a null default, a missing attribute gives null; the two-argument form gives an
            // empty string.
            Assert.Null(XmlHelper.Property(node, "MISSING", null));
            Assert.Equal("", XmlHelper.Property(node, "MISSING"));
            // A chain through missing nodes reaches the default instead of throwing.
            Assert.Equal(5, XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(node, "NONE"), "CHILD"), "V", 5));
            Assert.Equal(7, XmlHelper.Property(XmlHelper.Node(node, "CHILD"), "V", 0));
            // Malformed or empty bytes give null instead of an exception.
            Assert.Null(XmlHelper.Get(Encoding.UTF8.GetBytes("not xml")));
            Assert.Null(XmlHelper.Get(new byte[0]));
        }

        [Fact]
        public void ValuesWrittenUnderAnyCultureReadBackTheSame()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement window = XmlHelper.NewNode(document, "WINDOW");
                // 0.1 + 0.2 is not exactly 0.3, so reading back the same double shows it is
                // written with full round-trip precision.
                XmlHelper.SetProperty(window, "PRICE", 0.1 + 0.2);
                XmlHelper.SetProperty(window, "SHARES", 1234.5m);
                XmlHelper.SetProperty(window, "STATE", FormWindowState.Minimized);

                // Under de-DE the decimal would print with a comma; the attribute holds a point.
                Assert.Equal("1234.5", window.GetAttribute("SHARES"));
                Assert.Equal(0.1 + 0.2, window.Property("PRICE", 0.0));
                Assert.Equal(1234.5m, XmlHelper.Property(window, "SHARES", 0m));
                Assert.Equal(FormWindowState.Minimized, XmlHelper.PropertyEnum(window, "STATE", FormWindowState.Normal));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void ALaterConfigurationFileOverridesAnEarlierOne()
        {
            List<XmlNode> config = new List<XmlNode>
            {
                Parse("<COMMON><FIRST_RUN WELCOME=\"YES\" DELAY=\"3\"/><LANGUAGES><L USER=\"English\"/></LANGUAGES></COMMON>"),
                Parse("<PRODUCT><FIRST_RUN WELCOME=\"NO\"/><LANGUAGES><L USER=\"Deutsch\"/></LANGUAGES></PRODUCT>"),
            };

            // Node over a list returns one match per root that has the child, here both.
            List<XmlNode> firstRun = XmlHelper.Node(config, "FIRST_RUN");
            Assert.Equal(2, firstRun.Count);
            // The value comes from the later root, so PRODUCT's NO wins over COMMON's YES.
            Assert.Equal("NO", XmlHelper.Property(firstRun, "WELCOME", ""));
            // An attribute only the earlier file has is still found.
            Assert.Equal(3, XmlHelper.Property(firstRun, "DELAY", 0));
            Assert.Equal("NO", XmlHelper.Property(XmlHelper.Select(firstRun), "WELCOME", ""));
            // Enum over both LANGUAGES nodes yields their children together, one L from each root.
            Assert.Equal(2, new List<XmlElement>(XmlHelper.Enum(XmlHelper.Node(config, "LANGUAGES"))).Count);
            Assert.Empty(XmlHelper.Node(config, "MISSING"));
            // Select on an empty list gives null.
            Assert.Null(XmlHelper.Select(XmlHelper.Node(config, "MISSING")));
        }

        [Fact]
        public void TextsFollowTheLanguageOfTheUserInterface()
        {
            XmlElement phrase = Parse("<PHRASE TEXT=\"Close\" TEXT_de=\"Schließen\" TEXT_es-MX=\"Cerrar\"/>");
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("de-AT");
                // A variant matches either the full culture name or its language: de-AT falls back
                // to TEXT_de, and es-MX matches exactly. fr-FR has neither and uses plain TEXT,
                // and a missing base attribute gives the default.
                Assert.Equal("Schließen", XmlHelper.PropertyForCulture(phrase, "TEXT", "***"));
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("es-MX");
                Assert.Equal("Cerrar", XmlHelper.PropertyForCulture(phrase, "TEXT", "***"));
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
                Assert.Equal("Close", XmlHelper.PropertyForCulture(phrase, "TEXT", "***"));
                Assert.Equal("***", XmlHelper.PropertyForCulture(phrase, "TITLE", "***"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void LayoutsCompareEqualWhateverTheOrderOfWindowsAndAttributes()
        {
            XmlDocument saved = XmlHelper.Get(Encoding.UTF8.GetBytes(
                "<LAYOUT><WINDOW FORM_TYPE=\"CHART\" Top=\"1\"/><WINDOW FORM_TYPE=\"ALERT\" Left=\"2\" Top=\"3\"/></LAYOUT>"));
            XmlDocument reordered = XmlHelper.Get(Encoding.UTF8.GetBytes(
                "<LAYOUT>\n  <WINDOW Top=\"3\" Left=\"2\" FORM_TYPE=\"ALERT\"/>\n  <WINDOW Top=\"1\" FORM_TYPE=\"CHART\"/>\n</LAYOUT>"));
            XmlDocument moved = XmlHelper.Get(Encoding.UTF8.GetBytes(
                "<LAYOUT><WINDOW FORM_TYPE=\"CHART\" Top=\"1\"/><WINDOW FORM_TYPE=\"ALERT\" Left=\"2\" Top=\"4\"/></LAYOUT>"));
            XmlDocument twice = XmlHelper.Get(Encoding.UTF8.GetBytes(
                "<LAYOUT><WINDOW FORM_TYPE=\"CHART\" Top=\"1\"/><WINDOW FORM_TYPE=\"CHART\" Top=\"1\"/></LAYOUT>"));

            // Window order, attribute order and whitespace between elements are ignored. A changed
            // value, one window repeated in place of another, or a null document makes the
            // comparison false.
            Assert.True(XMLComparer.NodesAreEqualNoOrder(saved, reordered));
            Assert.False(XMLComparer.NodesAreEqualNoOrder(saved, moved));
            Assert.False(XMLComparer.NodesAreEqualNoOrder(saved, twice));
            Assert.False(XMLComparer.NodesAreEqualNoOrder(saved, null));
        }
    }
}
