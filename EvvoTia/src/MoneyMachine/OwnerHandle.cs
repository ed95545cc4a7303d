using System;
using System.Windows.Forms;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// A WPF window's handle as a WinForms owner, so WinForms dialogs and TIGmo's cards open over
    /// it.
    /// </summary>
    internal sealed class OwnerHandle : IWin32Window
    {
        public OwnerHandle(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
