using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>The person's layout kept while the tour runs.</summary>
    public static class FirstRunLayout
    {
        public const string FILE_NAME = "TOUR_KEPT_LAYOUT.LTI";

        /// <summary>The entries the main window itself writes, which are not windows the person opened.</summary>
        private static readonly string[] ProgramEntries = { "MAIN_FORM", "MAINFORM", "SYMBOL_LIST_WINDOW", "EXTERNAL_LINKING" };

        /// <summary>True when the layout holds a window the person opened.</summary>
        public static bool HasWindows(XmlDocument layout)
        {
            if (layout?.DocumentElement == null)
            {
                return false;
            }
            return layout.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(e => e.Name == "WINDOW")
                .Any(e => !ProgramEntries.Contains(e.GetAttribute("FORM_TYPE").ToUpperInvariant()));
        }

        public static string FileIn(string dataDirectory)
        {
            return Path.Combine(dataDirectory ?? "", FILE_NAME);
        }

        /// <summary>The name the kept layout gets in Backups.</summary>
        public static string KeptFileName(DateTime now)
        {
            return "LAYOUT_BEFORE_TOUR_" + now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".LTI";
        }
    }
}
