/*
 * Builds the account bar's menu and handles the account rail and broker picker. The menu is
 * rebuilt in code each time it opens, and each row writes its change to settings straight away.
 * Clicking a rail tile sets the ticket account and narrows the active positions pane to that one
 * account. Three fields carry drag state between handlers: the button-down handler records the
 * start point and candidate account, the move handler starts a drag once the pointer passes the
 * system drag threshold, and _railDragged makes the next tile click be ignored once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CefSharp;
using DalneVia.Clients.MarketData;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.TradeTicket;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Builds a new popup on each click and does not reuse one. StaysOpen = false closes it on
        /// an outside click, and AllowsTransparency lets the rounded frame's corners show through.
        /// </summary>
        private void HeroMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var popup = new System.Windows.Controls.Primitives.Popup
            {
                PlacementTarget = this.heroMenuButton,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
            };

            var panel = new System.Windows.Controls.StackPanel();
            panel.Children.Add(MenuHeader("SHOW ACCOUNTS"));
            // The hidden set is read once, only to give each checkbox its starting state.
            var hidden = HeroHiddenAccounts();
            // Iterates over a copy of Accounts, so a change to the collection while the menu is
            // being built cannot break the loop.
            foreach (var account in System.Linq.Enumerable.ToList(Accounts))
            {
                // The name is copied to a local so each click handler removes or adds its own
                // account.
                var name = account.Name;
                var check = new System.Windows.Controls.CheckBox
                {
                    IsChecked = !hidden.Contains(name),
                    Margin = new System.Windows.Thickness(8, 3, 12, 3),
                    Content = new System.Windows.Controls.TextBlock
                    {
                        Text = account.ShownName + (account.IsConnected ? "" : "  (not connected)"),
                    },
                };
                // A resource reference follows later theme changes, unlike the FindResource
                // lookups below, which take the brush once.
                check.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "TextBrush");
                check.Click += (s, ev) =>
                {
                    // Re-reads the hidden set at click time instead of using the earlier snapshot,
                    // so a change made by another checkbox in the same open menu is not
                    // overwritten.
                    var current = HeroHiddenAccounts();
                    if (check.IsChecked == true) current.Remove(name);
                    else current.Add(name);
                    SaveHeroHiddenAccounts(current);
                };
                panel.Children.Add(check);
            }

            panel.Children.Add(new System.Windows.Controls.Separator());
            panel.Children.Add(MenuHeader("MARKET"));
            var momentum = new System.Windows.Controls.CheckBox
            {
                Content = "Market momentum",
                IsChecked = BrokeragePlusV2Settings.Instance.ShowMarketMomentum,
                Margin = new System.Windows.Thickness(10, 3, 10, 3),
                Foreground = (System.Windows.Media.Brush)FindResource("TextBrush"),
                ToolTip = "New highs against new lows, over the session, the last fifteen minutes and the last five.",
            };
            // Both handlers save and rebuild only when the setting actually differs. IsChecked is
            // set in the initializer before these handlers are attached, so building the menu
            // fires neither of them.
            momentum.Checked += (s, ev) =>
            {
                var settings = BrokeragePlusV2Settings.Instance;
                if (!settings.ShowMarketMomentum)
                {
                    settings.ShowMarketMomentum = true;
                    BrokeragePlusV2Settings.Instance.Save();
                    RebuildHeroBar();
                }
            };
            momentum.Unchecked += (s, ev) =>
            {
                var settings = BrokeragePlusV2Settings.Instance;
                if (settings.ShowMarketMomentum)
                {
                    settings.ShowMarketMomentum = false;
                    BrokeragePlusV2Settings.Instance.Save();
                    RebuildHeroBar();
                }
            };
            panel.Children.Add(momentum);

            panel.Children.Add(MenuHeader("SIZE"));
            foreach (var size in new[]
            {
                new { Name = "Compact", Scale = 0.7 },
                new { Name = "Normal", Scale = 1.0 },
                new { Name = "Large", Scale = 1.2 },
            })
            {
                // Copied to a local so each row's click applies its own scale.
                var scale = size.Scale;
                // A tolerance is used for comparing doubles. A current scale of 1.01 is within
                // 0.02 of 1.0, so "Normal" gets the check mark.
                bool chosen = Math.Abs(_heroScaleValue - scale) < 0.02;
                var row = new System.Windows.Controls.Button
                {
                    Content = (chosen ? "✓  " : "     ") + size.Name,
                    Style = (System.Windows.Style)FindResource("MenuRow"),
                };
                // The size is kept, as the grip's drag keeps it.
                row.Click += (s, ev) => { ApplyHeroScale(scale); SaveHeroScale(); };
                panel.Children.Add(row);
            }
            // The hint names the edge to drag. A vertical bar uses its inner edge, a bar at the
            // bottom uses its top edge, and any other bar uses its bottom edge.
            var sizeHint = MenuHeader(AccountBarIsVertical ? "Or drag the bar's inner edge" : AccountBarAtBottom ? "Or drag the bar's top edge" : "Or drag the bar's bottom edge");
            sizeHint.FontWeight = System.Windows.FontWeights.Normal;
            panel.Children.Add(sizeHint);

            panel.Children.Add(new System.Windows.Controls.Separator());
            panel.Children.Add(MenuHeader("POSITION"));
            // The edge is read once when the menu is built, so the check mark shows the edge at
            // the time the menu opened.
            var currentEdge = AccountBarEdge;
            foreach (var position in new[] { "Top", "Bottom", "Left", "Right" })
            {
                var target = position;
                var row = new System.Windows.Controls.Button
                {
                    Content = (target == currentEdge ? "✓  " : "     ") + target,
                    Style = (System.Windows.Style)FindResource("MenuRow"),
                    ToolTip = "Or drag the handle at the end of the bar",
                };
                row.Click += (s, ev) =>
                {
                    // The bar moves to the chosen edge, as the edge buttons in the settings do.
                    SetAccountBarEdge(target);
                    // Called after the move so the edge buttons elsewhere show the new edge.
                    SyncHeroEdgeButtons();
                };
                panel.Children.Add(row);
            }

            var hide = new System.Windows.Controls.Button
            {
                Content = "Hide account bar",
                Style = (System.Windows.Style)FindResource("MenuRow"),
                ToolTip = "Settings > Show account bar brings it back",
            };
            hide.Click += (s, ev) => SetAccountBarShown(false);
            panel.Children.Add(hide);

            var frame = new System.Windows.Controls.Border
            {
                BorderThickness = new System.Windows.Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(6),
                Padding = new System.Windows.Thickness(4),
                MinWidth = 180,
                Child = panel,
            };
            // Resource references keep the frame in step with theme changes while it is open.
            frame.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "ChromeBrush");
            frame.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "LineBrush");
            popup.Child = frame;
            popup.IsOpen = true;
        }

        /// <summary>
        /// The tile's Tag holds the account. If a drag has just finished, the flag is cleared and
        /// the click is ignored, so reordering a tile does not also select it.
        /// </summary>
        private void AccountRailTile_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var account = (sender as System.Windows.FrameworkElement)?.Tag as AccountRowViewModel;
            if (account == null) return;

            if (_railDragged)
            {
                _railDragged = false;
                return;
            }

            // The ticket account is set even when no positions pane is active.
            TicketAccount = account;

            var paneId = ActivePositionsInstanceId();
            if (paneId == null) return;
            if (_extraPositionsPanes.TryGetValue(paneId, out var pane))
            {
                // Replaces any earlier account filter with just this account, and then refreshes
                // the pane's label, its toggle content, its rows and the dock layout.
                pane.SelectedAccounts = new HashSet<string> { account.Name };
                pane.AutoStatusPending = true;
                RecomputeExtraAccountLabel(pane);
                if (pane.AccountToggle != null) pane.AccountToggle.Content = AccountFilterContent(pane);
                RebuildExtraPositionsPane(paneId);
                RebuildDockLayout();
                RefreshFollowers();
            }
        }
        /// <summary>
        /// Refreshes the followers first and then restyles the tiles against the current ticket
        /// account.
        /// </summary>
        private void RefreshRailSelection()
        {
            RefreshFollowers();
            MarkRailTiles();
        }
        /// <summary>
        /// Marking only happens when the ticket account is in the rail. Then the matching tile is
        /// selected and every other tile is muted. With rail A, B, C and ticket account B, B is
        /// selected and A and C are muted. With ticket account D, no tile is selected or muted.
        /// </summary>
        private void MarkRailTiles()
        {
            var viewed = TicketAccount?.Name;
            bool any = !string.IsNullOrEmpty(viewed) && RailAccounts.Any(a => a.Name == viewed);
            foreach (var account in RailAccounts)
            {
                bool selected = any && account.Name == viewed;
                account.IsRailSelected = selected;
                account.IsRailMuted = any && !selected;
            }
        }
        /// <summary>
        /// Refreshes the tracked tab first so the id is current. The id is returned only when it
        /// belongs to an extra positions pane, and null is returned otherwise.
        /// </summary>
        private string ActivePositionsInstanceId()
        {
            RefreshEquityCurveTrackedTab();
            if (_equityCurveTrackedInstanceId == null) return null;
            if (!_extraPositionsPanes.ContainsKey(_equityCurveTrackedInstanceId)) return null;
            return _equityCurveTrackedInstanceId;
        }
        /// <summary>
        /// Walks upward starting with the element itself. Visual and Visual3D nodes follow the
        /// visual parent, and any other node follows the logical parent, because non-visual content
        /// elements have no visual parent. Returns null if no node has the uid.
        /// </summary>
        private static System.Windows.DependencyObject FindAncestorWithUid(System.Windows.DependencyObject element, string uid)
        {
            while (element != null)
            {
                var fe = element as System.Windows.FrameworkElement;
                if (fe != null && fe.Uid == uid) return element;
                element = (element is System.Windows.Media.Visual || element is System.Windows.Media.Media3D.Visual3D)
                    ? System.Windows.Media.VisualTreeHelper.GetParent(element)
                    : System.Windows.LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
        private void AccountRailGrab_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Records the start point and the candidate account. Capturing the mouse keeps move
            // and up events coming to this element after the pointer leaves it.
            _railDragStart = e.GetPosition(null);
            _railDragCandidate = (sender as System.Windows.FrameworkElement)?.Tag as AccountRowViewModel;
            (sender as System.Windows.UIElement)?.CaptureMouse();
        }
        private void AccountRailGrab_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Does nothing unless the button is held and a candidate has been armed by the
            // button-down handler.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed || _railDragCandidate == null) return;
            var now = e.GetPosition(null);
            // Movement counts as a drag only when it passes the system minimum on at least one
            // axis.
            if (Math.Abs(now.X - _railDragStart.X) < System.Windows.SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(now.Y - _railDragStart.Y) < System.Windows.SystemParameters.MinimumVerticalDragDistance) return;
            var account = _railDragCandidate;
            // Clearing the candidate makes one press start at most one drag. _railDragged tells
            // the tile click handler to ignore the click that ends the drag.
            _railDragCandidate = null;
            _railDragged = true;
            (sender as System.Windows.UIElement)?.ReleaseMouseCapture();
            var source = sender as System.Windows.UIElement;
            // Replaces the default drag cursors with a hand for the whole drag.
            System.Windows.GiveFeedbackEventHandler useHandCursor = (s2, e2) =>
            {
                e2.UseDefaultCursors = false;
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Hand);
                e2.Handled = true;
            };
            if (source != null) source.GiveFeedback += useHandCursor;
            try
            {
                // DoDragDrop returns only when the drag ends. The finally block removes the cursor
                // handler even if the drag throws, so handlers never pile up across drags.
                System.Windows.DragDrop.DoDragDrop((System.Windows.DependencyObject)sender, account, System.Windows.DragDropEffects.Move);
            }
            finally
            {
                if (source != null) source.GiveFeedback -= useHandCursor;
            }
        }
        private void AccountRailGrab_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A release without a drag disarms the candidate, so a later move with the button up
            // cannot start a drag.
            _railDragCandidate = null;
            (sender as System.Windows.UIElement)?.ReleaseMouseCapture();
        }
        private void AccountRailTile_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Ignores data that is not an account, drops on the tile's own account, and accounts
            // not found in the rail. The dragged account takes the target's index: dropping A on C
            // in A, B, C gives B, C, A. The new order is then saved.
            if (!(e.Data.GetData(typeof(AccountRowViewModel)) is AccountRowViewModel dragged)) return;
            var target = (sender as System.Windows.FrameworkElement)?.Tag as AccountRowViewModel;
            if (target == null || target == dragged) return;
            int from = RailAccounts.IndexOf(dragged);
            int to = RailAccounts.IndexOf(target);
            if (from < 0 || to < 0) return;
            RailAccounts.Move(from, to);
            PersistAccountRailOrder();
        }
        private void AccountRailTile_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Shows the move effect only for account data. Marking the event handled keeps other
            // handlers from replacing the effect.
            e.Effects = e.Data.GetDataPresent(typeof(AccountRowViewModel)) ? System.Windows.DragDropEffects.Move : System.Windows.DragDropEffects.None;
            e.Handled = true;
        }
        private void BrokerToggle_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var source = sender as System.Windows.FrameworkElement;
            if (!(source?.Tag is BrokerRowViewModel row)) return;
            // Closes the broker picker before acting on the row.
            brokerPickerToggle.IsChecked = false;
            row.Toggle();
            // Recomputes the connection status after the toggle.
            RecomputeConnectionStatus();
        }
        private void BrokerSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var source = sender as System.Windows.FrameworkElement;
            if (!(source?.Tag is BrokerRowViewModel row)) return;
            brokerPickerToggle.IsChecked = false;
            row.OpenSettings();
        }
    }
}
