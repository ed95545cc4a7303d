using System;
using System.Diagnostics;
using System.Threading;

namespace CyleNia.TIProGUI.HostLogging
{
    /// <summary>
    /// Writes what support needs to know about the machine and the process into the support
    /// log: once at the start (system, runtime, processors), then every few minutes the
    /// process's memory, threads and handles, and a last line at the stop.
    /// </summary>
    public static class HostLoggingService
    {
        /// <summary>How often the process figures are logged.</summary>
        public static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);

        private static Timer _timer;
        private static DateTime _started;

        public static void Start()
        {
            if (_timer != null)
            {
                return;
            }
            _started = DateTime.Now;
            SupportUploadLogger.Log("HostLoggingService - host: " + Environment.OSVersion
                + ", runtime " + Environment.Version
                + (Type.GetType("Mono.Runtime") != null ? " (Mono)" : "")
                + ", " + Environment.ProcessorCount + " processors, "
                + (Environment.Is64BitProcess ? "64" : "32") + "-bit process");
            LogProcess("started");
            _timer = new Timer(_ => LogProcess("running"), null, Interval, Interval);
        }

        public static void Stop()
        {
            Timer timer = _timer;
            _timer = null;
            if (timer == null)
            {
                return;
            }
            timer.Dispose();
            LogProcess("stopped after " + (DateTime.Now - _started).ToString(@"d\.hh\:mm\:ss"));
        }

        private static void LogProcess(string when)
        {
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    SupportUploadLogger.Log("HostLoggingService - " + when + ": working set "
                        + process.WorkingSet64 / (1024 * 1024) + " MB, managed heap "
                        + GC.GetTotalMemory(false) / (1024 * 1024) + " MB, "
                        + process.Threads.Count + " threads, " + process.HandleCount + " handles");
                }
            }
            catch (Exception exception)
            {
                SupportUploadLogger.LogError("HostLoggingService - the process figures could not be read", exception);
            }
        }
    }
}
