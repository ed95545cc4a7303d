/*
 * Remembers the screen and corner used for on-screen messages. Both are read lazily from an XML
 * file in the data directory and cached in static fields, which Monitor and Corner fill through
 * Load. Save updates the cache before writing, so later reads never reload older values from disk.
 * Screen turns the chosen device name into a live Screen, and Monitors lists the device names
 * there are now.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// Where the on-screen messages appear: on which screen (its device name, "" for the
    /// primary one) and in which corner. Kept in NotificationSettings.xml in the data directory.
    /// </summary>
    public static class NotificationSettings
    {
        public const string FILE_NAME = "NotificationSettings.xml";

        /// <summary>
        /// Set only once a file name is known, so while the data directory is empty each read tries
        /// Load again; once set, the file is never read again.
        /// </summary>
        private static bool _loaded;
        private static string _monitor = "";
        private static NotificationCorner _corner = NotificationCorner.BottomRight;

        public static string Monitor
        {
            get { Load(); return _monitor; }
        }

        public static NotificationCorner Corner
        {
            get { Load(); return _corner; }
        }

        /// <summary>The device names of the screens there are now, the primary one first.</summary>
        public static IReadOnlyList<string> Monitors()
        {
            // OrderBy is stable: the primary screen moves first and the others keep the order
            // AllScreens gives.
            return Screen.AllScreens.OrderBy(s => s.Primary ? 0 : 1).Select(s => s.DeviceName).ToList();
        }

        /// <summary>The screen the messages go to: the chosen one while it exists, else the primary.</summary>
        public static Screen Screen
        {
            get
            {
                string monitor = Monitor;
                // An empty choice, or a device name no longer connected, falls back to the primary
                // screen.
                return Screen.AllScreens.FirstOrDefault(s => monitor != "" && s.DeviceName == monitor) ?? Screen.PrimaryScreen;
            }
        }

        public static void Save(string monitor, NotificationCorner corner)
        {
            // The cache comes first: even when there is no data directory or the write fails, the
            // new placement holds for the rest of the session.
            _monitor = monitor ?? "";
            _corner = corner;
            _loaded = true;
            string file = FileName;
            if (file == null)
            {
                return;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("NOTIFICATIONS");
                root.SetAttribute("MONITOR", _monitor);
                root.SetAttribute("CORNER", _corner.ToString());
                document.AppendChild(root);
                document.Save(file);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is XmlException)
            {
                // Only file and XML errors are logged and swallowed; any other exception reaches
                // the caller.
                SupportUploadLogger.LogError("NotificationSettings - the placement could not be saved", exception);
            }
        }

        private static string FileName
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FILE_NAME);
            }
        }

        private static void Load()
        {
            if (_loaded)
            {
                return;
            }
            string file = FileName;
            if (file == null)
            {
                return;
            }
            // Marked loaded before reading, so a missing or unreadable file is not retried and the
            // defaults stay.
            _loaded = true;
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.Load(file);
                _monitor = document.DocumentElement.GetAttribute("MONITOR");
                // A missing or unknown CORNER leaves the current corner, BottomRight by default,
                // while a missing MONITOR reads as "", the primary screen.
                if (Enum.TryParse(document.DocumentElement.GetAttribute("CORNER"), out NotificationCorner corner))
                {
                    _corner = corner;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is XmlException)
            {
                SupportUploadLogger.LogError("NotificationSettings - the placement could not be read", exception);
            }
        }
    }
}
