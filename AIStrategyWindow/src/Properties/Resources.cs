using System.Drawing;

namespace AIStrategyWindow.Properties
{
    /// <summary>
    /// The images of the long-term trades' scroll buttons. The original pictures are not in the
    /// repository, so each is a blank placeholder of the buttons' size.
    /// </summary>
    internal static class Resources
    {
        private const int SIZE = 16;

        internal static Bitmap AIMoveBeginningEnabled => Blank();
        internal static Bitmap AIMoveBeginningDisabled => Blank();
        internal static Bitmap AIMoveLeftEnabled => Blank();
        internal static Bitmap AIMoveLeftDisabled => Blank();
        internal static Bitmap AIMoveRightEnabled => Blank();
        internal static Bitmap AIMoveRightDisabled => Blank();
        internal static Bitmap AIMoveEndEnabled => Blank();
        internal static Bitmap AIMoveEndDisabled => Blank();

        private static Bitmap Blank()
        {
            return new Bitmap(SIZE, SIZE);
        }
    }
}
