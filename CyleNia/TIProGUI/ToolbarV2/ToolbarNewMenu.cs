using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>
    /// The New menu of the toolbar and the items extensions add to it. An item added by a
    /// development-only extension (one loaded from the devextensions folder) is marked as a
    /// development tool.
    /// </summary>
    public static class ToolbarNewMenu
    {
        public const string DevelopmentFolder = "devextensions";
        public const string DevelopmentToolTip = "Development tool";

        /// <summary>True when the named assembly was loaded from the devextensions folder.</summary>
        public static bool IsDevelopmentAssembly(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return false;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == assemblyName))
            {
                string location;
                try
                {
                    location = assembly.Location;
                }
                catch (NotSupportedException)
                {
                    continue;
                }
                string folder = Path.GetFileName(Path.GetDirectoryName(location ?? "") ?? "");
                if (string.Equals(folder, DevelopmentFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Shows the item as a development tool (italic, with a hint).</summary>
        public static void MarkDevelopmentTool(ToolStripItem item)
        {
            if (item == null)
            {
                return;
            }
            item.Font = new Font(item.Font, item.Font.Style | FontStyle.Italic);
            item.ToolTipText = DevelopmentToolTip;
        }

        public static bool IsDevelopmentTool(ToolStripItem item)
        {
            return item != null && item.ToolTipText == DevelopmentToolTip;
        }
    }
}
