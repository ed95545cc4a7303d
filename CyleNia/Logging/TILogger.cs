using System;
using System.Globalization;
using System.IO;
using System.Text;
using CyleNia.MiscSupport;

namespace CyleNia.Logging
{
    /// <summary>
    /// The program's log of errors, warnings and notable events. Each entry is one block of plain
    /// text appended to Documents\&lt;data folder&gt;\Logs\CyleNia_yyyyMMdd.log and written to the
    /// console. The optional fields say where it happened (source), which broker was involved, and
    /// carry any object that describes the situation (its ToString is logged).
    /// </summary>
    public static class TILogger
    {
        private static readonly object _lock = new object();

        public static void Error(string message, Exception exception, string source = "", string broker = "", object context = null)
        {
            Write("ERROR", message, exception, source, broker, context);
        }

        public static void Warning(string message, string source = "", string broker = "", object context = null)
        {
            Write("WARNING", message, null, source, broker, context);
        }

        public static void Information(string message, string source = "", string broker = "", object context = null)
        {
            Write("INFO", message, null, source, broker, context);
        }

        private static void Write(string level, string message, Exception exception, string source, string broker, object context)
        {
            DateTime now = DateTime.Now;
            StringBuilder entry = new StringBuilder();
            entry.Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ').Append(level);
            if (!string.IsNullOrEmpty(source))
                entry.Append(" [").Append(source).Append(']');
            if (!string.IsNullOrEmpty(broker))
                entry.Append(" [").Append(broker).Append(']');
            entry.Append(' ').Append(message);
            if (context != null)
                entry.AppendLine().Append("    context: ").Append(context);
            if (exception != null)
                entry.AppendLine().Append("    ").Append(exception);
            string text = entry.ToString();

            lock (_lock)
            {
                Console.WriteLine(text);
                try
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        ProductIdentity.Current.DataFolderOrClassic, "Logs");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "CyleNia_" + now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"),
                        text + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the program; the console has it.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
