using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyleNia.TIProGUI.ModernTheme;
using WinForms = System.Windows.Forms;

namespace CyleNia.TIProGUI.SymbolLinkingV2
{
    /// <summary>
    /// The v2 symbol linking groups window: the link channels with their colours, as a WPF card.
    /// Where WPF cannot run, ShowOrClassic falls back to the classic SymbolLinkingChannelsForm.
    /// </summary>
    public static class SymbolLinkingGroupsWindow
    {
        /// <summary>
        /// Shows the groups over the owner; throws when the WPF window cannot be made.
        /// </summary>
        public static void ShowFor(WinForms.IWin32Window owner, WinForms.Form mainForm)
        {
            StackPanel list = new StackPanel { Margin = new Thickness(12) };
            list.Children.Add(new TextBlock { Text = "Symbol linking groups", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
            foreach (var channel in SymbolLinkChannels.Channels.ToList())
            {
                System.Drawing.Color color = channel.Value;
                list.Children.Add(new TextBlock
                {
                    Text = channel.Key,
                    Padding = new Thickness(6, 3, 6, 3),
                    Background = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B)),
                    Foreground = new SolidColorBrush(Color.FromRgb(GradientInfo.AltColor(color).R, GradientInfo.AltColor(color).G, GradientInfo.AltColor(color).B))
                });
            }
            Window window = new Window { Title = "Symbol Linking Groups", Content = list, SizeToContent = SizeToContent.WidthAndHeight };
            ModernWindowHost.ShowDialog(window, owner ?? mainForm);
        }

        /// <summary>
        /// ShowFor, or the classic dialog when the WPF window fails.
        /// </summary>
        public static void ShowOrClassic(WinForms.IWin32Window owner, WinForms.Form mainForm)
        {
            try
            {
                ShowFor(owner, mainForm);
            }
            catch (System.Exception ex)
            {
                SupportUploadLogger.Log("Symbol Linking Groups: the WPF window failed, opening the classic dialog: " + ex.Message);
                using (SymbolLinkingChannelsForm classic = new SymbolLinkingChannelsForm(mainForm))
                    classic.ShowDialog(owner);
            }
        }
    }
}
