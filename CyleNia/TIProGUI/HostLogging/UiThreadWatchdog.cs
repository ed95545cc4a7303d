using System;
using System.Threading;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.HostLogging
{
    /// <summary>
    /// Watches the UI thread: a background thread posts a small job to the main window every
    /// second and logs when the UI thread has not run it for <see cref="HangThreshold"/>, and
    /// again when it comes back and how long it was gone.
    /// </summary>
    public static class UiThreadWatchdog
    {
        /// <summary>How long the UI thread may be busy before it counts as hung.</summary>
        public static readonly TimeSpan HangThreshold = TimeSpan.FromSeconds(10);

        private static readonly TimeSpan Poll = TimeSpan.FromSeconds(1);
        private static Thread _thread;
        private static volatile bool _running;
        private static long _lastAnswerTicks;

        public static void Start(Control window)
        {
            if (_thread != null || window == null)
            {
                return;
            }
            _running = true;
            Interlocked.Exchange(ref _lastAnswerTicks, DateTime.UtcNow.Ticks);
            _thread = new Thread(() => Watch(window)) { IsBackground = true, Name = "UiThreadWatchdog" };
            _thread.Start();
        }

        public static void Stop()
        {
            _running = false;
            _thread = null;
        }

        private static void Watch(Control window)
        {
            bool hung = false;
            while (_running)
            {
                Thread.Sleep(Poll);
                if (!_running || window.IsDisposed)
                {
                    return;
                }
                if (!window.IsHandleCreated)
                {
                    Interlocked.Exchange(ref _lastAnswerTicks, DateTime.UtcNow.Ticks);
                    continue;
                }
                try
                {
                    window.BeginInvoke(new MethodInvoker(() => Interlocked.Exchange(ref _lastAnswerTicks, DateTime.UtcNow.Ticks)));
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                TimeSpan silent = DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastAnswerTicks), DateTimeKind.Utc);
                if (!hung && silent >= HangThreshold)
                {
                    hung = true;
                    SupportUploadLogger.Log("UiThreadWatchdog - the UI thread has not answered for " + (int)silent.TotalSeconds + " s");
                }
                else if (hung && silent < Poll + Poll)
                {
                    hung = false;
                    SupportUploadLogger.Log("UiThreadWatchdog - the UI thread answers again");
                }
            }
        }
    }
}
