using System.Collections.Generic;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>The screens offered for the on-screen messages.</summary>
    public static class NotificationPlacement
    {
        /// <summary>
        /// One choice a screen ("Main screen", "Screen 2" ...), plus the current choice when its
        /// screen is gone now, so that keeping it stays possible.
        /// </summary>
        public static List<MonitorChoice> Choices(IReadOnlyList<string> monitors, string current)
        {
            List<MonitorChoice> choices = new List<MonitorChoice> { new MonitorChoice("", "Main screen") };
            bool currentFound = string.IsNullOrEmpty(current);
            for (int i = 1; i < monitors.Count; i++)
            {
                choices.Add(new MonitorChoice(monitors[i], "Screen " + (i + 1)));
                currentFound |= monitors[i] == current;
            }
            if (!currentFound)
            {
                choices.Add(new MonitorChoice(current, current + " (not connected)"));
            }
            return choices;
        }
    }
}
