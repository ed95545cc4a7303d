namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>Shows the way to Holly on the toolbar: opens the menu and points at Holly's row.</summary>
    public static class HollyGuide
    {
        /// <summary>The scene being shown, or null when the menu or the row could not be shown.</summary>
        public static ToolbarGuideScene Begin(ToolbarGuideScene scene)
        {
            if (scene?.Toolbar == null || !scene.Toolbar.IsOn || scene.Row == null || !scene.Row.Available)
            {
                return null;
            }
            if (!scene.Toolbar.View.OpenMenu(scene.MenuName))
            {
                return null;
            }
            scene.Row.Select();
            return scene;
        }
    }
}
