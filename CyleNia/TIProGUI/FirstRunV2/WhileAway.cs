using System.Linq;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>The WHILE_AWAY switch: in development mode it forces the while-away recap.</summary>
    public static class WhileAway
    {
        public const string Switch = "WHILE_AWAY";

        public static bool IsSwitch(string argument)
        {
            return argument != null && argument.ToUpperInvariant().Contains(Switch);
        }

        public static bool IsRequested(string[] args, bool developmentMode)
        {
            return developmentMode && args != null && args.Skip(1).Any(IsSwitch);
        }
    }
}
