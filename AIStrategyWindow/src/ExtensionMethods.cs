/*
 * Turns double buffering on or off for a DataGridView by setting its non-public DoubleBuffered
 * property through reflection.
 */
using System.Reflection;
using System.Windows.Forms;

using System.Windows.Ink;
using System.Windows.Threading;
using System.Windows;

namespace AIStrategyWindow
{
    public static class ExtensionMethods
    {
        public static void DoubleBuffered(this DataGridView dgv, bool setting)
        {
            // DoubleBuffered is protected on Control, so the lookup needs NonPublic together with
            // Instance to find it.
            dgv.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dgv, setting, null);
        }


    }
}
