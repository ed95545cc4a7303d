using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CyleNia.TIProGUI.ExitDialogV2
{
    /// <summary>
    /// Facts logged when the program closes, to tell who closed it: the calling methods, how
    /// long since the last keyboard or mouse input, and which window is in front. Nothing here
    /// throws; what cannot be found out reads "unknown".
    /// </summary>
    public static class CloseDiagnostics
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO info);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr window, StringBuilder text, int count);

        /// <summary>The methods that led here, innermost first, without this one.</summary>
        public static string CallStack()
        {
            try
            {
                StackFrame[] frames = new StackTrace(1, false).GetFrames() ?? new StackFrame[0];
                return string.Join(" < ", frames.Select(f => f.GetMethod()).Where(m => m != null)
                    .Select(m => (m.DeclaringType == null ? "" : m.DeclaringType.Name + ".") + m.Name));
            }
            catch (Exception)
            {
                return "unknown";
            }
        }

        /// <summary>Seconds since the last input, e.g. "12 s".</summary>
        public static string SecondsSinceInput()
        {
            try
            {
                LASTINPUTINFO info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                if (!GetLastInputInfo(ref info))
                {
                    return "unknown";
                }
                return ((uint)Environment.TickCount - info.dwTime) / 1000 + " s";
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                return "unknown";
            }
        }

        /// <summary>The title of the window in front.</summary>
        public static string ForegroundWindow()
        {
            try
            {
                IntPtr window = GetForegroundWindow();
                if (window == IntPtr.Zero)
                {
                    return "none";
                }
                StringBuilder text = new StringBuilder(256);
                GetWindowText(window, text, text.Capacity);
                return "\"" + text + "\"";
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                return "unknown";
            }
        }
    }
}
