using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The start-up and shutdown trace that Help > Send Files to Support uploads. Each line
    /// carries the time and the thread. Lines go to SupportUpload.log in the data directory,
    /// or in the temporary folder before the data directory is known. Logging never throws:
    /// a line that cannot be written is dropped.
    /// </summary>
    public static class SupportUploadLogger
    {
        public const string FILE_NAME = "SupportUpload.log";

        private static readonly object _lock = new object();

        /// <summary>
        /// The file the next line goes to.
        /// </summary>
        public static string LogFile
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    folder = Path.GetTempPath();
                }
                return Path.Combine(folder, FILE_NAME);
            }
        }

        public static void Log(string message)
        {
            Write(message);
        }

        /// <summary>
        /// Logs message with the exception's type, message and stack (a null exception logs the
        /// message alone).
        /// </summary>
        public static void LogError(string message, Exception exception)
        {
            Write(exception == null ? "ERROR " + message : "ERROR " + message + Environment.NewLine + exception);
        }

        private static void Write(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                + " [" + Thread.CurrentThread.ManagedThreadId + "] " + text + Environment.NewLine;
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(LogFile, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
