using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The colour lock in the theme settings: locked, the gain/loss and buy/sell colours stay the
    /// theme's own; unlocked, the up/down pair ("the pill") recolours them, and buy/sell follows
    /// it when BuySellFollowsPill is set.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private CheckBox _colorLockCheck;
        private CheckBox _buySellFollowsCheck;

        /// <summary>
        /// Sets the palette's pairs from the settings: none while the colours are locked, and the
        /// buy/sell pairs taking the up/down pair while they follow it.
        /// </summary>
        private void ApplyPill()
        {
            var settings = BrokeragePlusV2Settings.Instance;
            if (settings.ColorsLocked)
            {
                ThemePalette.UpDown = null;
                ThemePalette.BuySell = null;
                ThemePalette.BuySellDeep = null;
                return;
            }
            if (settings.BuySellFollowsPill)
            {
                ThemePalette.BuySell = ThemePalette.UpDown;
                ThemePalette.BuySellDeep = ThemePalette.UpDown;
            }
        }

        /// <summary>Builds the lock row's switches; each change is saved and repaints the view.</summary>
        private void BuildColorLock()
        {
            if (colorLockRow == null) return;
            colorLockRow.Children.Clear();
            _colorLockCheck = ColorLockCheck("Lock gain, loss, buy and sell colours to the theme",
                BrokeragePlusV2Settings.Instance.ColorsLocked, value => BrokeragePlusV2Settings.Instance.ColorsLocked = value);
            colorLockRow.Children.Add(_colorLockCheck);
            if (buySellRow != null)
            {
                _buySellFollowsCheck = ColorLockCheck("Buy and sell follow the up/down colours",
                    BrokeragePlusV2Settings.Instance.BuySellFollowsPill, value => BrokeragePlusV2Settings.Instance.BuySellFollowsPill = value);
                buySellRow.Children.Add(_buySellFollowsCheck);
            }
            ShowColorLock();
        }

        private CheckBox ColorLockCheck(string text, bool isChecked, System.Action<bool> store)
        {
            var check = new CheckBox
            {
                Style = (Style)FindResource("ThemeCheck"),
                Content = text,
                IsChecked = isChecked,
                VerticalAlignment = VerticalAlignment.Center
            };
            check.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            RoutedEventHandler changed = (s, e) =>
            {
                store(check.IsChecked == true);
                BrokeragePlusV2Settings.Instance.Save();
                ApplyPill();
                ShowColorLock();
                ApplyThemeEverywhere();
                RefreshConverterBindings();
            };
            check.Checked += changed;
            check.Unchecked += changed;
            return check;
        }

        /// <summary>Shows the lock's state: the switches match the settings, and the colour rows
        /// can be changed only while the colours are not locked.</summary>
        private void ShowColorLock()
        {
            bool locked = BrokeragePlusV2Settings.Instance.ColorsLocked;
            if (_colorLockCheck != null && _colorLockCheck.IsChecked != locked)
                _colorLockCheck.IsChecked = locked;
            if (_buySellFollowsCheck != null && _buySellFollowsCheck.IsChecked != BrokeragePlusV2Settings.Instance.BuySellFollowsPill)
                _buySellFollowsCheck.IsChecked = BrokeragePlusV2Settings.Instance.BuySellFollowsPill;
            if (upDownRow != null) upDownRow.IsEnabled = !locked;
            if (buySellRow != null) buySellRow.IsEnabled = !locked;
        }
    }
}
