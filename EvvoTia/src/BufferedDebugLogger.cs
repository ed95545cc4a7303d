using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// A debug log that collects lines in memory and appends them to a dated file in the data
    /// directory (prefix + yyyyMMdd + ".log"): at once when writeOnUpdate is set, else every
    /// writeFrequency milliseconds.
    /// </summary>
    public class BufferedDebugLogger
    {
        private readonly string _prefix;
        private readonly bool _writeOnUpdate;
        private readonly List<string> _pending = new List<string>();
        private readonly object _lock = new object();
        private readonly Timer _timer;

        public BufferedDebugLogger(string directory, int writeFrequency, bool writeOnUpdate)
        {
            _prefix = directory;
            _writeOnUpdate = writeOnUpdate;
            if (!writeOnUpdate)
            {
                int period = Math.Max(100, writeFrequency);
                _timer = new Timer(_ => Flush(), null, period, period);
            }
        }

        /// <summary>
        /// Logs one line, stamped with the time and the type of the source.
        /// </summary>
        public void Log(object source, string text)
        {
            string name = source == null ? "" : source as string ?? source.GetType().Name;
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + name + "] " + text;
            lock (_lock)
            {
                _pending.Add(line);
            }
            if (_writeOnUpdate)
            {
                Flush();
            }
        }

        /// <summary>
        /// Logs a line followed by the callers: skipFrames frames are left out (besides this one)
        /// and at most maxFrames are written.
        /// </summary>
        public void LogWithStackTrace(object source, string text, int skipFrames, int maxFrames)
        {
            StackTrace trace = new StackTrace(skipFrames + 1, false);
            string frames = string.Join(" <- ", trace.GetFrames()?.Take(maxFrames)
                .Select(f => f.GetMethod()?.DeclaringType?.Name + "." + f.GetMethod()?.Name) ?? new string[0]);
            Log(source, text + " | " + frames);
        }

        /// <summary>
        /// Appends the lines collected so far. A failed write drops them.
        /// </summary>
        public void Flush()
        {
            string[] lines;
            lock (_lock)
            {
                if (_pending.Count == 0)
                {
                    return;
                }
                lines = _pending.ToArray();
                _pending.Clear();
            }
            try
            {
                string directory = GuiEnvironment.DataDirectory;
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.GetTempPath();
                }
                string path = Path.Combine(directory, _prefix + DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (_lock)
                {
                    File.AppendAllLines(path, lines, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
