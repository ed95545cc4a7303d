/*
 * Keeps two settings in an XML file under the data directory: whether the end-of-day card is
 * enabled, and the last market day it was offered. Nothing is cached, so every property get reads
 * the file. Every set first reads the file to get the other value, then rewrites the whole file
 * with both values. I/O, access and XML errors are logged and swallowed. A missing directory, a
 * missing file or a failed read gives the defaults: enabled, with no date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// The end-of-day card's settings, kept in EndOfDay.xml in the data directory: whether the
    /// card is offered at all (on by default) and the last market day it was offered.
    /// </summary>
    public static class EodStore
    {
        public const string FILE_NAME = "EndOfDay.xml";

        public static bool Enabled
        {
            get { return Read().Item1; }
            // Reads LastOffered first so that rewriting the whole file keeps it.
            set { Write(value, Read().Item2); }
        }

        /// <summary>The last market day the card was offered, or null.</summary>
        public static DateTime? LastOffered
        {
            get { return Read().Item2; }
            set { Write(Read().Item1, value); }
        }

        private static string FileName
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                // Null when there is no data directory; Read then returns the defaults and Write
                // saves nothing.
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FILE_NAME);
            }
        }

        private static Tuple<bool, DateTime?> Read()
        {
            string file = FileName;
            try
            {
                if (file != null && File.Exists(file))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(file);
                    // Only the exact value NO disables the card; a missing attribute or any other
                    // text counts as enabled.
                    bool enabled = document.DocumentElement.GetAttribute("ENABLED") != "NO";
                    // A missing date, or one not in exactly this invariant format, gives null
                    // rather than an error.
                    DateTime? last = DateTime.TryParseExact(document.DocumentElement.GetAttribute("LAST_OFFERED"), "yyyy-MM-dd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day) ? day : (DateTime?)null;
                    return Tuple.Create(enabled, last);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is XmlException)
            {
                SupportUploadLogger.LogError("EodStore - the settings could not be read", exception);
            }
            // Reached when there is no file or it could not be read.
            return Tuple.Create(true, (DateTime?)null);
        }

        private static void Write(bool enabled, DateTime? last)
        {
            string file = FileName;
            if (file == null)
            {
                return;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("END_OF_DAY");
                root.SetAttribute("ENABLED", enabled ? "YES" : "NO");
                // A null date leaves the attribute out, which Read turns back into null.
                if (last.HasValue)
                {
                    root.SetAttribute("LAST_OFFERED", last.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
                document.AppendChild(root);
                document.Save(file);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is XmlException)
            {
                SupportUploadLogger.LogError("EodStore - the settings could not be saved", exception);
            }
        }
    }
}
