/*
 * Checks restoring a layout with the V2 option on. A classic window kind opens as its V2 kind, a
 * report of converted and kept kinds is published, and the caller's XML stays unchanged. Restoring
 * with the option off opens the classic kind. The constructor registers one rule for each of the
 * two kinds that records the kind and the window title in a list. This lets the test see which
 * rule ran without opening real windows.
 */
using System.Collections.Generic;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.LayoutConversion;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class LayoutConversionTests
    {
        /// <summary>
        /// The second window's kind has no V2 counterpart and no registered rule. It ends up in the
        /// report's kept list and opens nothing.
        /// </summary>
        private const string LAYOUT =
            "<LAYOUT>" +
            "<WINDOW FORM_TYPE='COMPARE_COUNT' TITLE='Gap counts' Top='10' Left='10' Width='200' Height='150'/>" +
            "<WINDOW FORM_TYPE='TEST_CLASSIC_ONLY'/>" +
            "</LAYOUT>";

        private readonly List<string> _restored = new List<string>();

        public LayoutConversionTests()
        {
            foreach (string kind in new[] { "COMPARE_COUNT", "COMPARE_COUNT_V2" })
            {
                // Each lambda records the kind it was registered for.
                string formType = kind;
                LayoutManager.Instance().AddRestoreRule(formType, (description, ignorePosition, cascadePosition, dockPanelMode, name, title, id) =>
                    _restored.Add(formType + ":" + ((XmlElement)description).GetAttribute("TITLE")));
            }
        }

        [Fact]
        public void AsV2TheClassicWindowsOpenAsTheirV2KindAndTheReportIsPublished()
        {
            XmlDocument layout = new XmlDocument();
            layout.LoadXml(LAYOUT);
            LayoutConversionReport published = null;
            System.Action<LayoutConversionReport> listener = report => published = report;
            LayoutV2Option.Converted += listener;
            try
            {
                // The last argument turns the V2 conversion on. The second run below passes false.
                LayoutManager.Instance().Restore(layout.DocumentElement, false, false, false, "", "", 0, true);
            }
            finally
            {
                LayoutV2Option.Converted -= listener;
            }

            Assert.Equal(new[] { "COMPARE_COUNT_V2:Gap counts" }, _restored);
            Assert.NotNull(published);
            // The published report must be the same object that LastReport holds afterwards.
            Assert.Same(published, LayoutV2Option.LastReport);
            Assert.Equal(new[] { "COMPARE_COUNT -> COMPARE_COUNT_V2" }, published.Converted);
            Assert.Equal(new[] { "TEST_CLASSIC_ONLY" }, published.Kept);
            // The caller's layout is left as it was loaded.
            Assert.Equal("COMPARE_COUNT", ((XmlElement)layout.DocumentElement.FirstChild).GetAttribute("FORM_TYPE"));

            _restored.Clear();
            LayoutManager.Instance().Restore(layout.DocumentElement, false, false, false, "", "", 0, false);
            Assert.Equal(new[] { "COMPARE_COUNT:Gap counts" }, _restored);
        }
    }
}
