/*
 * Wraps the user32 window-placement and SendMessage calls so callers can use them on any platform.
 * Each public method first checks OnWindows: on Windows it calls the matching private DllImport
 * entry, and elsewhere it works on the WinForms Form behind the handle or does nothing.
 * GetWindowPlacement fills a WINDOWPLACEMENT and SetWindowPlacement reads one back.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// The few Windows calls the windows use: window placement (to restore a window's state
    /// without it flashing) and WM_SETREDRAW (to stop drawing while a window is rebuilt). Where
    /// user32 is not there (Mono on Linux), placement is read from and applied to the WinForms
    /// window itself and SendMessage does nothing.
    /// </summary>
    public static class NativeMethods
    {
        public const int SW_NORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_RESTORE = 9;
        public const int WM_SETREDRAW = 0x000B;
        public const int WS_EX_COMPOSITED = 0x02000000;

        /// <summary>
        /// Sequential layout marshals the fields in declared order, so the order of the fields
        /// below must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            public Rectangle rcNormalPosition;
        }

        /// <summary>
        /// True only for the Windows NT family; any other platform, such as Unix under Mono, takes
        /// the managed fallback.
        /// </summary>
        private static bool OnWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement)
        {
            // The native call expects length to hold the structure's size, so it is set before
            // either path.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            if (OnWindows)
                return User32GetWindowPlacement(hWnd, ref placement);
            Form form = Control.FromHandle(hWnd) as Form;
            // Off Windows, only a handle that belongs to a WinForms Form can be read; any other
            // handle gives false and leaves placement unchanged apart from length.
            if (form == null)
                return false;
            placement.showCmd = form.WindowState == FormWindowState.Maximized ? SW_SHOWMAXIMIZED
                : form.WindowState == FormWindowState.Minimized ? SW_SHOWMINIMIZED : SW_NORMAL;
            // For a maximized form, showCmd becomes SW_SHOWMAXIMIZED (3) and the normal rectangle
            // is RestoreBounds, the bounds it returns to when restored.
            placement.rcNormalPosition = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            return true;
        }

        public static bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement)
        {
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            if (OnWindows)
                return User32SetWindowPlacement(hWnd, ref placement);
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            // Here only showCmd is applied: 3 maximizes, 2 minimizes, and any other value,
            // SW_RESTORE (9) included, gives the normal state.
            form.WindowState = placement.showCmd == SW_SHOWMAXIMIZED ? FormWindowState.Maximized
                : placement.showCmd == SW_SHOWMINIMIZED ? FormWindowState.Minimized : FormWindowState.Normal;
            return true;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // Off Windows the message is dropped and zero is returned, so WM_SETREDRAW has no
            // effect there.
            if (!OnWindows)
                return IntPtr.Zero;
            return User32SendMessage(hWnd, msg, wParam, lParam);
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", SetLastError = true)]
        private static extern bool User32GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement", SetLastError = true)]
        private static extern bool User32SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr User32SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
