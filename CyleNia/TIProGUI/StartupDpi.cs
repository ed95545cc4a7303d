using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The DPI awareness of the process, which Windows lets a program set only before its first
    /// window. Program.Main calls ApplyAtStart first thing: the user's "sharp display" choice
    /// (Options, kept as a file in the data directory) asks for per-monitor awareness; without
    /// it, the DPI_AWARENESS_LEVEL of the configuration (1 system, 2 per monitor, else none)
    /// decides. AtStart tells what happened, for the logs and for the main window, which then
    /// leaves the awareness alone.
    /// </summary>
    public static class StartupDpi
    {
        public const string CHOICE_FILE = "SharpDisplay.txt";

        private const int PROCESS_DPI_UNAWARE = 0;
        private const int PROCESS_PER_MONITOR_DPI_AWARE = 2;

        /// <summary>
        /// What ApplyAtStart did.
        /// </summary>
        public class Outcome
        {
            /// <summary>The level asked for: 0 none, 1 system, 2 per monitor.</summary>
            public int Applied { get; internal set; }

            /// <summary>A line for the support log.</summary>
            public string Report { get; internal set; } = "DPI awareness: not applied at start";
        }

        public static Outcome AtStart { get; private set; } = new Outcome();

        /// <summary>
        /// True when ApplyAtStart set an awareness level.
        /// </summary>
        public static bool AppliedAtStart { get; private set; }

        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(int value);

        /// <param name="product">The running product (its data folder and configuration files).</param>
        /// <param name="args">The command line; a *.xml argument names the configuration file.</param>
        /// <param name="defaultXml">The configuration file when neither the command line nor the product names one.</param>
        public static void ApplyAtStart(ProductIdentity product, string[] args, string defaultXml)
        {
            string dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                product == null ? "" : product.DataFolderOrClassic);
            string xmlName = (args ?? new string[0]).FirstOrDefault(a => a.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                ?? (product == null ? null : product.XmlName) ?? defaultXml;
            int level;
            string reason;
            if (ChoiceIsOn(dataDirectory))
            {
                level = PROCESS_PER_MONITOR_DPI_AWARE;
                reason = "the sharp display choice";
            }
            else
            {
                level = ConfiguredLevel(product == null ? xmlName : product.ConfigFilePath(xmlName));
                reason = "DPI_AWARENESS_LEVEL of " + xmlName;
            }
            Outcome outcome = new Outcome { Applied = level };
            if (level == PROCESS_DPI_UNAWARE)
            {
                outcome.Report = "DPI awareness: none asked for (" + reason + ")";
            }
            else
            {
                try
                {
                    int result = SetProcessDpiAwareness(level);
                    AppliedAtStart = true;
                    outcome.Report = "DPI awareness: level " + level + " from " + reason + ", result " + result;
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    outcome.Report = "DPI awareness: level " + level + " from " + reason + " could not be applied on this system";
                }
            }
            AtStart = outcome;
        }

        private static int ConfiguredLevel(string configFile)
        {
            try
            {
                if (configFile == null || !File.Exists(configFile))
                {
                    return PROCESS_DPI_UNAWARE;
                }
                XmlDocument document = new XmlDocument();
                document.Load(configFile);
                int level = XmlHelper.Property(XmlHelper.Node(document.DocumentElement, "DPI_AWARENESS_LEVEL"), "VALUE", 0);
                return level == 1 || level == 2 ? level : PROCESS_DPI_UNAWARE;
            }
            catch (XmlException)
            {
                return PROCESS_DPI_UNAWARE;
            }
            catch (IOException)
            {
                return PROCESS_DPI_UNAWARE;
            }
        }

        /// <summary>
        /// True when the user chose the sharp display (its file in dataDirectory says "on").
        /// </summary>
        public static bool ChoiceIsOn(string dataDirectory)
        {
            try
            {
                string file = string.IsNullOrEmpty(dataDirectory) ? null : Path.Combine(dataDirectory, CHOICE_FILE);
                return file != null && File.Exists(file) && File.ReadAllText(file).Trim().Equals("on", StringComparison.OrdinalIgnoreCase);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the choice for the next start.
        /// </summary>
        public static void SaveChoice(string dataDirectory, bool on)
        {
            if (string.IsNullOrEmpty(dataDirectory))
            {
                return;
            }
            Directory.CreateDirectory(dataDirectory);
            File.WriteAllText(Path.Combine(dataDirectory, CHOICE_FILE), on ? "on" : "off");
        }
    }
}
