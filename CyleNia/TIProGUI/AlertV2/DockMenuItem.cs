namespace CyleNia.TIProGUI.AlertV2
{
    /// <summary>
    /// One choice of a v2 window's dock menu (DockableWindowV2.BuildDockChoices): its label, its
    /// group, and the action DockableWindowV2.ApplyDockChoice carries out ("float", "new", or
    /// "dock:" and the dock window's name).
    /// </summary>
    public class DockMenuItem
    {
        public DockMenuItem(string label, DockGroup group, string action)
        {
            Label = label;
            Group = group;
            Action = action;
        }

        public string Label { get; private set; }

        public DockGroup Group { get; private set; }

        public string Action { get; private set; }
    }
}
