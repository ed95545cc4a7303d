/*
 * Takes a reading every five seconds from a Windows Forms timer, so each tick runs on the UI
 * thread: processor use since the previous tick, working set, the latest ping time and the window
 * census. It then posts the publishing step back onto the UI thread and times how long that post
 * waits, which becomes the UI delay. Start must come before any readings; Stop ends them, and Last
 * and Sampled carry each finished sample to listeners.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>
    /// Reads how the program is doing every few seconds on the UI thread: the processor and
    /// memory of the process, how long the UI thread takes to answer, the last ping to the
    /// server and the census of the open windows. Sampled is raised after each reading.
    /// </summary>
    public static class PerformanceMonitorService
    {
        public const int IntervalMilliseconds = 5000;

        private static Timer _timer;
        private static TimeSpan _lastCpu;
        private static DateTime _lastTime;
        /// <summary>
        /// Set by the ping manager's PingUpdate; null until the first ping arrives.
        /// </summary>
        private static TimeSpan? _ping;

        public static event Action<PerformanceSample> Sampled;

        /// <summary>The last reading, or null before the first.</summary>
        public static PerformanceSample Last { get; private set; }

        public static bool Running
        {
            get { return _timer != null; }
        }

        public static void Start(IConnectionMaster connectionMaster)
        {
            if (_timer != null)
            {
                return;
            }
            if (connectionMaster?.PingManager != null)
            {
                connectionMaster.PingManager.PingUpdate += time => _ping = time;
            }
            using (Process process = Process.GetCurrentProcess())
            {
                // Baseline for the first reading's processor share.
                _lastCpu = process.TotalProcessorTime;
            }
            _lastTime = DateTime.UtcNow;
            _timer = new Timer { Interval = IntervalMilliseconds };
            _timer.Tick += (s, e) => Sample();
            _timer.Start();
        }

        public static void Stop()
        {
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
        }

        private static void Sample()
        {
            PerformanceSample sample = new PerformanceSample { Time = DateTime.Now, Ping = _ping };
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    DateTime now = DateTime.UtcNow;
                    TimeSpan cpu = process.TotalProcessorTime;
                    double wall = (now - _lastTime).TotalMilliseconds;
                    // Processor time used over wall time elapsed: 1000 ms of processor in 5000 ms
                    // gives 20; two fully busy processors give 200, so the value can pass 100.
                    sample.CpuPercent = wall <= 0 ? 0 : (cpu - _lastCpu).TotalMilliseconds * 100 / wall;
                    _lastCpu = cpu;
                    _lastTime = now;
                    // Whole megabytes by integer division: 150,000,000 bytes gives 143.
                    sample.WorkingSetMB = process.WorkingSet64 / (1024 * 1024);
                }
                sample.Census = PerformanceCensus.Take();
            }
            catch (Exception exception)
            {
                // A failed reading is still published, with the fields set before the failure.
                SupportUploadLogger.LogError("PerformanceMonitorService - a reading failed", exception);
            }
            Form main = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.IsDisposed && f.IsHandleCreated);
            if (main == null)
            {
                // With no form that has a handle there is nothing to post to, so the sample goes
                // out with UiDelay null, which Health counts as 0.
                Publish(sample);
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            // The delegate waits behind the messages already queued on the UI thread; the time
            // until it runs is the UI delay.
            main.BeginInvoke(new MethodInvoker(() =>
            {
                sample.UiDelay = watch.Elapsed;
                Publish(sample);
            }));
        }

        private static void Publish(PerformanceSample sample)
        {
            Last = sample;
            Sampled?.Invoke(sample);
        }
    }
}
