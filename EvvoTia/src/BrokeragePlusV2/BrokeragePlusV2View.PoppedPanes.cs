/*
 * Tears panes out of the docking layout into their own windows and later rebuilds them in place.
 * Each popped pane keeps its instance and where it sat: neighbour tab ids, tab index, split
 * siblings, split orientation, side and ratio. That record is serialized to and parsed from one
 * delimited string, and ReinsertPopped uses it to rebuild the tree. On load, popped instances are
 * stripped from the groups. AttachPoppedPanes then builds chrome for each pane and binds it to an
 * existing, restored or newly opened window, and DetachPoppedPanes undoes those bindings. Window
 * bounds and docked state are stored per instance id in settings, and a band lists dropped live
 * connections with reconnect buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Form = System.Windows.Forms.Form;
using Rectangle = System.Drawing.Rectangle;

namespace EvvoTia.BrokeragePlusV2 {
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged {
        // v0.5.1: rebuild a pane torn off with its remembered place — in a
        // group it used to be, else docked around the group it neighbored,
        // else as a tab of the first group.
        void ReinsertPopped(PoppedPane popped) {
            PaneInstance instance = popped.Instance;
            // First case: the first group, in AllGroups order, that still holds any tab which
            // shared a group with this pane takes it back.
            PaneGroup own = AllGroups().FirstOrDefault(
                g => g.Tabs.Any(t => popped.Neighbors.Contains(t.InstanceId)));
            if (own != null) {
                // Math.Min clamps a stale index to the current tab count. For example, Index 5
                // into a group of 3 tabs inserts at position 3, the end.
                own.Tabs.Insert(Math.Min(popped.Index, own.Tabs.Count), instance);
                own.Active = instance;
                return;
            }
            // Second case: keep only the remembered split siblings that still exist somewhere in
            // the layout, so ids of panes that are gone cannot spoil the subset tests below.
            HashSet<string> siblings = new HashSet<string>(
                popped.SplitSiblings.Where(id => AllGroups().Any(
                    g => g.Tabs.Any(t => t.InstanceId == id))));
            if (siblings.Count > 0) {
                DockNode node = _root;
                // Descend while the whole surviving sibling set lies under one child. For example,
                // with siblings {A,B}, a root whose First holds A, B and C and whose Second holds
                // D moves into First. If First then splits A from B, the walk stops there, so the
                // pane wraps the smallest subtree holding all siblings.
                while (!node.IsLeaf) {
                    if (siblings.IsSubsetOf(NodeIds(node.First))) node = node.First;
                    else if (siblings.IsSubsetOf(NodeIds(node.Second))) node = node.Second;
                    else break;
                }
                // The returning pane gets a fresh single-tab group. The new split restores the
                // orientation, ratio and side it had next to that subtree.
                DockNode fresh = DockNode.ForGroup(new PaneGroup { Active = instance, Tabs = { instance } });
                DockNode split = new DockNode {
                    Orientation = popped.SplitOrientation,
                    SplitRatio = popped.SplitRatio,
                    First = popped.SplitFirst ? fresh : node,
                    Second = popped.SplitFirst ? node : fresh
                };
                // Assigning the result back to _root also covers the case where the chosen node is
                // the root itself.
                _root = ReplaceNode(_root, node, split);
                return;
            }
            // Last case: add the pane as the active last tab of the first group; this needs at
            // least one group to exist.
            PaneGroup g0 = AllGroups().First();
            g0.Tabs.Add(instance);
            g0.Active = instance;
        }

        /// <summary>
        /// Gathers the instance id of every tab in every group under node, for the subset tests in
        /// ReinsertPopped.
        /// </summary>
        static HashSet<string> NodeIds(DockNode node) {
            return new HashSet<string>(AllGroups(node).SelectMany(g => g.Tabs).Select(t => t.InstanceId));
        }

        /// <summary>
        /// Depth-first search by reference. Returns null when child is the node passed in, is
        /// absent, or the tree is a single leaf.
        /// </summary>
        static DockNode FindParentNode(DockNode node, DockNode child) {
            if (node == null || child == null || node.IsLeaf) return null;
            if (node.First == child || node.Second == child) return node;
            return FindParentNode(node.First, child) ?? FindParentNode(node.Second, child);
        }

        // --- popping panes out into their own windows ---

        string PoppedTitle(PoppedPane popped) {
            return "B+ " + PaneInstanceTitle(popped.Instance);
        }

        void BuildPoppedChrome(PoppedPane popped) {
            PaneInstance instance = popped.Instance;
            // An element can have only one parent, so the pane's content is taken out of its old
            // Panel before it is hosted in the pop-out grid.
            FrameworkElement content = EnsurePaneContent(instance);
            if (content.Parent is Panel oldParent) oldParent.Children.Remove(content);
            content.Visibility = Visibility.Visible;
            // v0.9.0: the pane's own heading already names it; the pop-out
            // window's heading was that name twice — only the button belongs
            // to the pop-out, so the original heading stops showing there.
            FrameworkElement own = PaneOwnHeadingFor(instance);
            if (own != null) own.Visibility = Visibility.Collapsed;

            // The chrome lives in another window, outside this control's tree, so it copies the
            // DataContext and merges this control's resources. That lets brush references and
            // named styles resolve there.
            Grid chrome = new Grid { DataContext = this.DataContext };
            chrome.Resources.MergedDictionaries.Add(this.Resources);
            chrome.SetResourceReference(Panel.BackgroundProperty, "SurfaceBrush");
            // Row 0 sizes to the title band and row 1 gives all remaining height to the pane
            // content.
            chrome.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            chrome.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // One row, like a pane's chrome: the title takes the space it
            // needs (ellipsis when narrow), the buttons sit at the right end.
            TextBlock title = new TextBlock {
                // v0.9.0: this strip is chrome-scale now, not a big heading —
                // at 15pt it read bigger than any pane's own heading.
                FontSize = TightTitleRow, VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            SetPaneTitle(title, instance);
            Button back = new Button {
                Content = "↩ B+", FontSize = NumberNeeds, Style = (Style)FindResource("HeaderGlyphButton"),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center,
                ToolTip = "Return this panel to Brokerage+ (where it was)"
            };
            // The header button passes true to BringBack, whereas the window's own return request
            // passes false.
            back.Click += (s, e) => BringBack(instance.InstanceId, true);
            Button menu = new Button {
                Content = "⋯", FontSize = 14, FontWeight = FontWeights.Bold,
                Style = (Style)FindResource("HeaderGlyphButton"),
                Padding = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center,
                ToolTip = "Panel options"
            };
            menu.Click += (s, e) => ShowPoppedMenu(menu, instance);
            // Docked children claim edges in the order they are added: the menu takes the far
            // right, back sits left of it, and the title, added last, fills what remains.
            DockPanel head = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(menu, Dock.Right);
            DockPanel.SetDock(back, Dock.Right);
            head.Children.Add(menu);
            head.Children.Add(back);
            head.Children.Add(title);
            // v0.9.0: focused title band — active-tab blue, not the grey the
            // v0.7.28 "quiet" restyle borrowed from the DESKTOP chrome.
            Border band = new Border {
                Height = 28, Padding = new Thickness(10, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 1), Child = head
            };
            // SetResourceReference keeps these brushes dynamic, so the band follows later changes
            // to the named resources.
            band.SetResourceReference(Border.BackgroundProperty, "TabActiveBrush");
            band.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            Grid.SetRow(band, 0);
            chrome.Children.Add(band);

            Grid host = new Grid();
            Grid.SetRow(host, 1);
            host.Children.Add(content);
            chrome.Children.Add(host);

            // A tunnelling preview handler sees every mouse-down in the window before the content
            // handles it. For equity-curve panes it reports the instance id to
            // TrackEquityCurvePositions.
            chrome.PreviewMouseDown += (s2, e2) => {
                if (instance.Kind == PaneKind.EquityCurve) TrackEquityCurvePositions(instance.InstanceId);
            };
            // Kept on the record so AttachPoppedWindow, RefreshPoppedTitles and DetachPoppedPanes
            // can reach the chrome, host and title later.
            popped.Chrome = chrome;
            popped.ContentHost = host;
            popped.Title = title;
            KeepPopupsPlaced(content);
        }

        // v0.7.39: a Popup inside a pop-out window can open on the wrong
        // screen; every popup found in the tree re-asserts its placement
        // when it opens.
        static void KeepPopupsPlaced(DependencyObject root) {
            if (root == null) return;
            if (root is System.Windows.Controls.Primitives.Popup popup) {
                // Removing before adding leaves exactly one handler, however often the same popup
                // is walked. The walk does not descend into the popup's own content.
                popup.Opened -= PlaceWhereItIsNow;
                popup.Opened += PlaceWhereItIsNow;
                return;
            }
            // Only Visual and Visual3D nodes are passed to VisualTreeHelper, which accepts no
            // other kinds.
            if (root is Visual || root is Visual3D) {
                int n = VisualTreeHelper.GetChildrenCount(root);
                for (int i = 0; i < n; i++) KeepPopupsPlaced(VisualTreeHelper.GetChild(root, i));
            }
            // Non-visual logical children are walked too, so popups reachable only through the
            // logical tree are found. Visual logical children are left to the visual walk.
            foreach (object child in LogicalTreeHelper.GetChildren(root)) {
                if (child is DependencyObject dependency && !(child is Visual)) KeepPopupsPlaced(dependency);
            }
        }

        /// <summary>
        /// Moving HorizontalOffset by one and back makes two offset changes, each prompting the
        /// popup to recompute its position against where its target is now. The net offset is
        /// unchanged.
        /// </summary>
        static void PlaceWhereItIsNow(object sender, EventArgs e) {
            var popup = sender as System.Windows.Controls.Primitives.Popup;
            if (popup == null) return;
            double keep = popup.HorizontalOffset;
            popup.HorizontalOffset = keep + 1;
            popup.HorizontalOffset = keep;
        }

        void ShowPoppedMenu(FrameworkElement anchor, PaneInstance instance) {
            System.Windows.Controls.Primitives.Popup popup = new System.Windows.Controls.Primitives.Popup {
                PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false, AllowsTransparency = true
            };
            // This hooks the menu popup's own Opened event, so it is placed on the pop-out
            // window's screen as well.
            KeepPopupsPlaced(popup);
            StackPanel items = new StackPanel();
            AppendPaneContentActions(items, popup, instance);
            PoppedPane tracked;
            // Dock targets are offered only when this pane has a tracked window; otherwise the
            // menu holds just the content actions and the return row.
            BrokeragePlusV2PanelWindow window = _popped.TryGetValue(instance.InstanceId, out tracked) ? tracked.Window : null;
            if (window != null) {
                CyleNia.TIProGUI.MainDockForm currentDock = window.CurrentDock;
                // One "Send to" row is added for every open dock except the one the window is in
                // now.
                foreach (CyleNia.TIProGUI.MainDockForm dock in BrokeragePlusV2PanelWindow.OpenDocks()) {
                    if (dock == currentDock) continue;
                    // A per-iteration copy, so each row's action moves the pane to its own dock.
                    CyleNia.TIProGUI.MainDockForm target = dock;
                    items.Children.Add(ActionRow("Send to " + dock.Text, () => {
                        // A failed move changes nothing. On success the pane is brought back with
                        // false, then pane windows are reinstalled, titles refreshed, the layout
                        // persisted and everything refreshed, in that order.
                        if (!BrokeragePlusV2PanelWindow.MoveToDock(instance.InstanceId, target)) return;
                        BringBack(instance.InstanceId, false);
                        ReinstallPaneWindows();
                        RefreshPoppedTitles();
                        PersistLayout();
                        RefreshAll();
                    }));
                }
                items.Children.Add(ActionRow("Send to New Dock Window", () => {
                    if (!BrokeragePlusV2PanelWindow.MoveToNewDock(instance.InstanceId)) return;
                    BringBack(instance.InstanceId, false);
                    ReinstallPaneWindows();
                    RefreshPoppedTitles();
                    PersistLayout();
                    RefreshAll();
                }));
                items.Children.Add(new Separator());
            }
            Button back = new Button { Content = "Return to Brokerage+", Style = (Style)FindResource("MenuRow") };
            back.Click += (s, e) => BringBack(instance.InstanceId, true);
            items.Children.Add(back);
            Border border = new Border {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4), MinWidth = 150, Child = items
            };
            border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = border;
            // With StaysOpen false, a click outside the popup closes it.
            popup.IsOpen = true;
        }

        void AttachPoppedWindow(PoppedPane popped, BrokeragePlusV2PanelWindow window) {
            popped.Window = window;
            window.SetContent(popped.Chrome);
            // The callbacks capture the popped record and act by instance id, so settings stay
            // keyed by id.
            window.ReturnRequested = w => BringBack(popped.Instance.InstanceId, false);
            window.FloatingBoundsChanged = (w, bounds) => RememberPopBounds(popped.Instance.InstanceId, bounds);
            window.DockedChanged = (w, docked) => RememberPopDocked(popped.Instance.InstanceId, docked);
            window.SetTitle(PoppedTitle(popped));
            // Records the window's docked state at once, so the settings match even if
            // DockedChanged never fires.
            RememberPopDocked(popped.Instance.InstanceId, window.Docked);
        }

        BrokeragePlusV2PanelWindow OpenPopWindow(PoppedPane popped, Rectangle? remembered, Rectangle fallback) {
            string instanceId = popped.Instance.InstanceId;
            // PopPlacement.FloatAtRemembered decides docking from two facts: whether bounds were
            // remembered, and whether this id is in the saved docked list. Remembered bounds take
            // precedence over the fallback.
            bool docked = PopPlacement.FloatAtRemembered(remembered.HasValue,
                PopPlacement.ParseDocked(BrokeragePlusV2Settings.Instance.PoppedDockedPanes).Contains(instanceId));
            return BrokeragePlusV2PanelWindow.Open(instanceId, PoppedTitle(popped), remembered ?? fallback, HostForm, docked);
        }

        void RememberPopDocked(string instanceId, bool docked) {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            HashSet<string> docks = PopPlacement.ParseDocked(settings.PoppedDockedPanes);
            // Add returns false when the id is already present and Remove returns false when it is
            // absent. In either case the set is unchanged, so the save is skipped.
            if (docked ? !docks.Add(instanceId) : !docks.Remove(instanceId)) return;
            settings.PoppedDockedPanes = PopPlacement.FormatDocked(docks);
            settings.Save();
        }

        Rectangle PopBoundsFor(FrameworkElement content) {
            // PointToScreen needs the element to be connected to a presentation source, so a
            // hidden or unattached pane falls back to the default bounds.
            if (content.IsVisible && content.ActualWidth > 0
                && PresentationSource.FromVisual(content) != null) {
                Point a = content.PointToScreen(new Point(0, 0));
                Point b = content.PointToScreen(new Point(content.ActualWidth, content.ActualHeight));
                // The window is offset 24 px down and right, with 16 px extra width and 70 px for
                // chrome, and a minimum of 420 by 260. For example, content of 300 by 200 at
                // (100,50) gives (124,74,420,270).
                return new Rectangle((int)a.X + 24, (int)a.Y + 24,
                    Math.Max(420, (int)(b.X - a.X) + 16), Math.Max(260, (int)(b.Y - a.Y) + 70));
            }
            return DefaultPopBounds();
        }

        Rectangle DefaultPopBounds() {
            // Without a live host form, a 800 by 600 area at (100,100) stands in, so the default
            // window lands at (160,160) with size 620 by 380.
            Rectangle host = HostForm != null && !HostForm.IsDisposed
                ? HostForm.RectangleToScreen(HostForm.ClientRectangle)
                : new Rectangle(100, 100, 800, 600);
            return new Rectangle(host.Left + 60, host.Top + 60, 620, 380);
        }

        System.Collections.Generic.Dictionary<string, Rectangle> PopBounds() {
            // The settings string is parsed once into this cache; afterwards RememberPopBounds
            // keeps the cache and the setting in step.
            if (_popBounds != null) return _popBounds;
            _popBounds = new System.Collections.Generic.Dictionary<string, Rectangle>();
            foreach (string entry in (BrokeragePlusV2Settings.Instance.PoppedWindowBounds ?? "")
                .Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                // LastIndexOf lets an id contain '='. An entry with no '=' or an empty id is
                // skipped.
                int eq = entry.LastIndexOf('=');
                if (eq <= 0) continue;
                // An unparseable number becomes int.MinValue as a marker. For example,
                // "p=10,20,300,0" is rejected because its height is not positive, as is any entry
                // without exactly four numbers.
                int[] n = entry.Substring(eq + 1).Split(',')
                    .Select(x => { int v; return int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : int.MinValue; })
                    .ToArray();
                if (n.Length == 4 && n.All(v => v != int.MinValue) && n[2] > 0 && n[3] > 0)
                    _popBounds[entry.Substring(0, eq)] = new Rectangle(n[0], n[1], n[2], n[3]);
            }
            return _popBounds;
        }

        Rectangle? RememberedPopBounds(string instanceId) {
            Rectangle bounds;
            return PopBounds().TryGetValue(instanceId, out bounds) ? bounds : (Rectangle?)null;
        }

        void RememberPopBounds(string instanceId, Rectangle bounds) {
            // The whole setting is rewritten from the cache; PopBounds() has just made sure
            // _popBounds is not null.
            PopBounds()[instanceId] = bounds;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.PoppedWindowBounds = string.Join(";", _popBounds.Select(kv => kv.Key + "=" + string.Join(",",
                new[] { kv.Value.X, kv.Value.Y, kv.Value.Width, kv.Value.Height }.Select(n => n.ToString(CultureInfo.InvariantCulture)))));
            settings.Save();
        }

        string SerializePopped() {
            // Entries are joined with ';', fields with '^' and id lists with '/'. The seven fields
            // appear in the order LoadPopped reads from bits[0] to bits[6].
            return string.Join(";", _popped.Values.Select(p => string.Join("^", new string[] {
                FormatPaneInstanceForSave(p.Instance),
                string.Join("/", p.Neighbors),
                p.Index.ToString(CultureInfo.InvariantCulture),
                string.Join("/", p.SplitSiblings),
                p.SplitOrientation == Orientation.Horizontal ? "H" : "V",
                p.SplitFirst ? "1" : "0",
                p.SplitRatio.ToString(CultureInfo.InvariantCulture)
            })));
        }

        void LoadPopped(string text) {
            _popped.Clear();
            if (!string.IsNullOrEmpty(text)) {
                foreach (string entry in text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                    string[] bits = entry.Split('^');
                    // Entries with fewer than seven fields, an unparseable instance token or an id
                    // already loaded are skipped, so the first occurrence wins.
                    if (bits.Length < 7) continue;
                    PaneInstance instance = ParsePaneInstanceToken(bits[0]);
                    if (instance == null || _popped.ContainsKey(instance.InstanceId)) continue;
                    int index; double ratio;
                    // A bad index becomes 0, and any orientation other than "H" becomes vertical.
                    // A ratio outside the open range (0,1), or one that does not parse, becomes
                    // 0.5.
                    _popped[instance.InstanceId] = new PoppedPane {
                        Instance = instance,
                        Neighbors = bits[1].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        Index = int.TryParse(bits[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ? index : 0,
                        SplitSiblings = bits[3].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        SplitOrientation = bits[4] == "H" ? Orientation.Horizontal : Orientation.Vertical,
                        SplitFirst = bits[5] == "1",
                        SplitRatio = double.TryParse(bits[6], NumberStyles.Float, CultureInfo.InvariantCulture, out ratio)
                            && ratio > 0 && ratio < 1 ? ratio : 0.5
                    };
                }
            }
            // Strip popped entries out of the loaded tabs.
            foreach (PaneGroup group in AllGroups().ToList()) {
                // A popped instance must not also sit as a tab. If a group's active tab was
                // removed, the first remaining tab becomes active, or null when none is left.
                group.Tabs.RemoveAll(t => _popped.ContainsKey(t.InstanceId));
                if (!group.Tabs.Contains(group.Active)) group.Active = group.Tabs.FirstOrDefault();
            }
            NormalizeGroups();
            // Only when every group is empty and something is popped does one pane come back, the
            // first in dictionary order.
            if (!AllGroups().Any(g => g.Tabs.Count > 0) && _popped.Count > 0) {
                // Every group came up empty and the whole layout is popped out
                // — pull one back in rather than open with no panels at all.
                PoppedPane first = _popped.Values.First();
                // Taken out of _popped so it is not also given a window later.
                _popped.Remove(first.Instance.InstanceId);
                PaneGroup group0 = AllGroups().First();
                group0.Tabs.Add(first.Instance);
                group0.Active = first.Instance;
            }
        }

        // v0.5.0: put the loaded layout's popped panes into their own
        // windows. Windows already open are attached now, windows restored
        // later are attached from the Restored event, and shortly after,
        // a window is opened for whatever is still without one.
        void AttachPoppedPanes() {
            // Subscribing before the scan lets windows restored afterwards still attach;
            // DetachPoppedPanes unsubscribes.
            BrokeragePlusV2PanelWindow.Restored += OnPanelWindowRestored;
            foreach (PoppedPane popped in _popped.Values) {
                BrokeragePlusV2PanelWindow window = BrokeragePlusV2PanelWindow.Find(popped.Instance.InstanceId);
                if (window == null) continue;
                BuildPoppedChrome(popped);
                AttachPoppedWindow(popped, window);
            }
            // When every popped pane already has a window, no timer is started.
            if (_popped.Values.All(p => p.Window != null)) return;
            _popOutOpenTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
            // The timer fires once: the tick stops and clears itself first. Then each pane still
            // without a window attaches to a window found by id, or to a new one at its remembered
            // or default bounds.
            _popOutOpenTimer.Tick += (s, e) => {
                _popOutOpenTimer.Stop();
                _popOutOpenTimer = null;
                foreach (PoppedPane popped in _popped.Values.Where(p => p.Window == null).ToList()) {
                    // Chrome built earlier, for instance by a restore in the meantime, is reused
                    // rather than rebuilt.
                    if (popped.Chrome == null) BuildPoppedChrome(popped);
                    AttachPoppedWindow(popped,
                        BrokeragePlusV2PanelWindow.Find(popped.Instance.InstanceId)
                        ?? OpenPopWindow(popped, RememberedPopBounds(popped.Instance.InstanceId), DefaultPopBounds()));
                }
            };
            _popOutOpenTimer.Start();
        }

        void OnPanelWindowRestored(BrokeragePlusV2PanelWindow window) {
            PoppedPane popped;
            // Ids that are not popped, and panes already bound, are ignored, so a restored window
            // never replaces an existing binding.
            if (!_popped.TryGetValue(window.InstanceId, out popped) || popped.Window != null) return;
            if (popped.Chrome == null) BuildPoppedChrome(popped);
            AttachPoppedWindow(popped, window);
        }

        void DetachPoppedPanes() {
            // Reverses AttachPoppedPanes: unsubscribe, stop any pending open. Each window and host
            // then lets go of the content, and the merged resources are cleared so the chrome
            // drops this control's dictionary. _popped itself is kept.
            BrokeragePlusV2PanelWindow.Restored -= OnPanelWindowRestored;
            _popOutOpenTimer?.Stop();
            _popOutOpenTimer = null;
            foreach (PoppedPane popped in _popped.Values) {
                popped.Window?.ClearContent();
                popped.Window = null;
                popped.ContentHost?.Children.Clear();
                popped.Chrome?.Resources.MergedDictionaries.Clear();
            }
        }

        void RefreshPoppedTitles() {
            foreach (PoppedPane popped in _popped.Values) {
                // Updates both the in-window title text and the window caption from the current
                // instance name.
                if (popped.Title != null) SetPaneTitle(popped.Title, popped.Instance);
                popped.Window?.SetTitle(PoppedTitle(popped));
            }
        }

        // ---- Live Connections band (since v0.7.9) ------------------------
        // Drops that stayed dropped. The rows are rebuilt only when their
        // state changes, and then REPLACED, never mutated.
        void RefreshLiveDownBand() {
            // Does nothing until both band elements exist.
            if (liveDownBand == null || liveDownRows == null) return;
            // Each shown drop is paired with whether its broker is connecting; comparing to true
            // treats a missing robot or broker result as false.
            List<KeyValuePair<LiveDrop, bool>> rows = LiveConnections.Shown(_robot?.LiveDrops)
                .Select(d => new KeyValuePair<LiveDrop, bool>(d,
                    _robot?.IsConnecting(_robot.BrokerByCode(d.Code)) == true))
                .ToList();
            // A state key of code, drop time, connecting flag, failed attempts and sign-in flag
            // per row. An unchanged key skips the rebuild, so the buttons are not recreated on
            // every refresh.
            string shown = string.Join("|", rows.Select(r => r.Key.Code + ":" + r.Key.DroppedAt.Ticks + ":"
                + r.Value + ":" + r.Key.FailedAttempts + ":" + r.Key.NeedsSignIn));
            if (shown == _liveDownShown) return;
            _liveDownShown = shown;
            liveDownRows.Children.Clear();
            // The band collapses when no drops are shown.
            liveDownBand.Visibility = rows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            for (int i = 0; i < rows.Count; i++) {
                LiveDrop drop = rows[i].Key;
                bool connecting = rows[i].Value;
                StackPanel row = new StackPanel {
                    Orientation = Orientation.Horizontal, Margin = new Thickness(i == 0 ? 0 : 12, 0, 0, 0),
                    ToolTip = LiveConnections.BandDetail(drop)
                };
                TextBlock label = new TextBlock {
                    Text = LiveConnections.BandText(drop, connecting), FontSize = NumberNeeds,
                    FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center
                };
                label.SetResourceReference(TextBlock.ForegroundProperty, "LossBrush");
                row.Children.Add(label);
                // The code is copied so the click handler looks up the broker at click time rather
                // than holding the drop.
                string code = drop.Code;
                // The button is disabled while its broker is already connecting.
                Button connect = new Button {
                    Content = LiveConnections.BandButton(drop, connecting), IsEnabled = !connecting,
                    FontSize = NumberNeeds, Padding = new Thickness(7, 1, 7, 1), Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand,
                    Style = TryFindResource("FlatButton") as Style
                };
                connect.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
                connect.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                connect.Click += (s, e) => {
                    IBroker broker = _robot?.BrokerByCode(code);
                    if (broker == null) return;
                    _robot.BeginConnect(broker);
                    // Refreshing right after BeginConnect lets the changed connecting flag alter
                    // the key, so the row is replaced with a disabled button.
                    RefreshLiveDownBand();
                };
                row.Children.Add(connect);
                liveDownRows.Children.Add(row);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name) {
            // The null check raises nothing when no listener is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
