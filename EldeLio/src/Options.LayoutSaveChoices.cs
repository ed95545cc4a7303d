namespace EldeLio
{
    public partial class Options
    {
        /// <summary>
        /// The saved values of the layout-saving choice (ConfigSettings.Layouts): save always,
        /// never, or ask on exit.
        /// </summary>
        private static class layouts
        {
            public const int ALWAYS = ALWAYS_SAVE;
            public const int NEVER = NEVER_SAVE;
            public const int ASK = ASK_SAVE;
        }
    }
}
