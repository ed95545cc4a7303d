using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The user's choice of configuration window, raised by ConfigWindow.OnAdvancedConfigWinChanged.
    /// </summary>
    public class ConfigArgs : EventArgs
    {
        public ConfigArgs(bool isChecked)
        {
            IsChecked = isChecked;
        }

        /// <summary>
        /// True when the small configuration window is chosen.
        /// </summary>
        public bool IsChecked { get; }
    }
}
