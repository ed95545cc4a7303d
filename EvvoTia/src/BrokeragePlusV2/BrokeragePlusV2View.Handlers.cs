using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The handlers the markup hooks (BrokeragePlusV2View.Connector.cs) whose bodies were in the
    /// lost piece: theme and ticket choices, the orders view, the limit-out dialog's submit and
    /// keys, and the saved window menu.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>The five theme radios share this; the palette follows the radio clicked.</summary>
        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            ThemePalette palette = sender == themeLight ? ThemePalette.Light
                : sender == themeSoftLight ? ThemePalette.SoftLight
                : sender == themeClassic ? ThemePalette.Classic
                : sender == themeCoolDark ? ThemePalette.CoolDark
                : ThemePalette.Dark;
            if (palette == ThemePalette.Current)
                return;
            ThemePalette.Current = palette;
            BrokeragePlusV2Settings.Instance.Theme = ThemeNameFor(palette);
            BrokeragePlusV2Settings.Instance.Save();
            ApplyPill();
            ShowColorLock();
            ApplyThemeEverywhere();
            RefreshConverterBindings();
        }

        /// <summary>The ticket's float, slide, dock and collapse buttons share this.</summary>
        private void TicketMode_Click(object sender, RoutedEventArgs e)
        {
            TicketMode mode = sender == ticketFloatBtn ? TicketMode.Floating
                : sender == ticketSlideBtn ? TicketMode.Sliding
                : sender == ticketDockBtn ? TicketMode.Docked
                : TicketMode.Hidden;
            SetTicketMode(mode);
        }

        /// <summary>The edge tab that is left when the ticket is put away brings it back as it was.</summary>
        private void TicketEdgeTab_Click(object sender, RoutedEventArgs e)
        {
            SetTicketMode(_ticketRestoreMode);
        }

        /// <summary>The classic and new ticket style radios share this.</summary>
        private void TicketStyle_Click(object sender, RoutedEventArgs e)
        {
            string style = sender == ticketStyleClassic ? "Classic" : "New";
            if (BrokeragePlusV2Settings.Instance.TicketStyle == style)
                return;
            BrokeragePlusV2Settings.Instance.TicketStyle = style;
            BrokeragePlusV2Settings.Instance.Save();
            ApplyTicketStyle();
        }

        /// <summary>The list and matrix radios of the orders pane share this (Checked).</summary>
        private void OrdersViewMode_Changed(object sender, RoutedEventArgs e)
        {
            string view = sender == ordersMatrixViewButton ? "Matrix" : "List";
            if (BrokeragePlusV2Settings.Instance.OrdersView != view)
            {
                BrokeragePlusV2Settings.Instance.OrdersView = view;
                BrokeragePlusV2Settings.Instance.Save();
            }
            UpdateOrdersLook();
        }

        /// <summary>Shows the orders as the list or as the limit-order matrix, as saved.</summary>
        private void UpdateOrdersLook()
        {
            bool matrix = BrokeragePlusV2Settings.Instance.OrdersView == "Matrix";
            if (matrix)
                EnsureOrdersMatrix();
            else if (_ordersMatrixShowing)
                StopOrdersMatrix();
            _ordersMatrixShowing = matrix;
            ordersMatrixHost.Visibility = matrix ? Visibility.Visible : Visibility.Collapsed;
            ordersTableHost.Visibility = matrix ? Visibility.Collapsed : Visibility.Visible;
            (matrix ? ordersMatrixViewButton : ordersListViewButton).IsChecked = true;
        }

        /// <summary>Unchecks every order.</summary>
        private void ClearOrderSelection_Click(object sender, RoutedEventArgs e)
        {
            foreach (OrderRowViewModel row in Orders.Where(o => o.IsSelected).ToList())
                row.IsSelected = false;
            _lastClickedOrder = null;
            SelectedOrdersCount = 0;
        }

        /// <summary>The empty orders pane's Trade button opens the ticket.</summary>
        private void OrdersEmptyTrade_Click(object sender, RoutedEventArgs e)
        {
            SetTicketMode(_ticketMode == TicketMode.Hidden ? _ticketRestoreMode : _ticketMode);
        }

        /// <summary>Submits the limit-out offset; the offset typed becomes the saved one.</summary>
        private void LimitOutSubmit_Click(object sender, RoutedEventArgs e)
        {
            decimal? offset = LimitOutOffsetValue;
            if (!offset.HasValue)
                return;
            Action<decimal> submit = _limitOutSubmit;
            BrokeragePlusV2Settings.Instance.LimitOutOffset = offset.Value;
            BrokeragePlusV2Settings.Instance.Save();
            HideLimitOut();
            submit?.Invoke(offset.Value);
        }

        /// <summary>Enter submits and Escape cancels, wherever the focus is in the dialog.</summary>
        private void LimitOut_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                HideLimitOut();
                e.Handled = true;
            }
            else if (Key.Return == e.Key && limitOutSubmitButton.IsEnabled)
            {
                LimitOutSubmit_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The saved window menu: keep the window's shape (its panes, theme and sizes) as the
        /// default a new window opens with, or go back to that default.
        /// </summary>
        private void SavedWindowMenu_Click(object sender, RoutedEventArgs e)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            var menu = new ContextMenu { PlacementTarget = sender as UIElement, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            var save = new MenuItem { Header = "Save this window as my default" };
            save.Click += (s, a) =>
            {
                settings.DefaultWindow = settings.CaptureWindow(true);
                settings.Save();
            };
            menu.Items.Add(save);
            var restore = new MenuItem { Header = "Go back to my default window", IsEnabled = !string.IsNullOrWhiteSpace(settings.DefaultWindow) };
            restore.Click += (s, a) =>
            {
                if (!settings.ApplyWindow(settings.DefaultWindow))
                    return;
                settings.Save();
                (HostForm as BrokeragePlusV2Window)?.RebuildView();
            };
            menu.Items.Add(restore);
            menu.IsOpen = true;
        }
    }
}
