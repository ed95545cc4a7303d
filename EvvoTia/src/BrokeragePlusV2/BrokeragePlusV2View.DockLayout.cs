using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The dock layout's persistence: the tree of split panes and tab groups is written to the
    /// DockTree setting, the popped-out panes to PoppedPanes, and both are read back when the
    /// view is built. Each pane is written as a token holding its kind, id and saved state.
    ///
    /// Tree text: a group is G(token,token,...;active), a split is S(H|V;ratio;first;second).
    /// Tokens escape every character that is not a letter, digit, '.', '_', '-' or ':', so the
    /// separators never occur inside them.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Builds each pane kind's own content, reads the saved tree (or the default one) and the
        /// popped-out panes, then draws them.
        /// </summary>
        private void InitializeDocking()
        {
            RegisterPaneContent();
            LoadDockLayout();
            RebuildDockLayout();
        }

        private void LoadDockLayout()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            DockNode root = null;
            try
            {
                int at = 0;
                string text = settings.DockTree ?? "";
                if (text.Length > 0)
                    root = ParseNode(text, ref at);
            }
            catch (FormatException)
            {
                root = null;
            }
            _root = root != null && AllGroups(root).Any(g => g.Tabs.Count > 0) ? root : DefaultDockTree();
            NormalizeGroups();
            LoadPopped(settings.PoppedPanes);
        }

        /// <summary>Writes the tree and the popped-out panes as they are now.</summary>
        private void SaveDockLayout()
        {
            if (_root == null)
                return;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            string tree = WriteNode(_root);
            string popped = SerializePopped();
            if (tree == settings.DockTree && popped == settings.PoppedPanes)
                return;
            settings.DockTree = tree;
            settings.PoppedPanes = popped;
            settings.Save();
        }

        private void PersistLayout()
        {
            SaveDockLayout();
        }

        /// <summary>Every pane's data drawn again, after panes moved between windows.</summary>
        private void RefreshAll()
        {
            RefreshTick();
        }

        /// <summary>Hands each popped-out pane back to its window after windows moved between docks.</summary>
        private void ReinstallPaneWindows()
        {
            foreach (PoppedPane popped in _popped.Values.ToList())
            {
                BrokeragePlusV2PanelWindow window = BrokeragePlusV2PanelWindow.Find(popped.Instance.InstanceId);
                if (window == null || window.IsDisposed || ReferenceEquals(popped.Window, window))
                    continue;
                if (popped.Chrome == null)
                    BuildPoppedChrome(popped);
                AttachPoppedWindow(popped, window);
            }
        }

        /// <summary>
        /// A new window: positions and the focus chart over a split of the order panes and the
        /// account panes.
        /// </summary>
        private static DockNode DefaultDockTree()
        {
            DockNode Group(params PaneKind[] kinds)
            {
                var group = new PaneGroup();
                group.Tabs.AddRange(kinds.Select(PaneInstance.ForKind));
                group.Active = group.Tabs[0];
                return DockNode.ForGroup(group);
            }
            return new DockNode
            {
                Orientation = Orientation.Vertical,
                SplitRatio = 0.6,
                First = Group(PaneKind.Positions, PaneKind.FocusChart),
                Second = new DockNode
                {
                    Orientation = Orientation.Horizontal,
                    SplitRatio = 0.5,
                    First = Group(PaneKind.Orders, PaneKind.Executions, PaneKind.Messages),
                    Second = Group(PaneKind.Accounts, PaneKind.Summary, PaneKind.EquityCurve, PaneKind.PnlDetail,
                        PaneKind.Strategies, PaneKind.MoneyMachine, PaneKind.Journal),
                },
            };
        }

        private string WriteNode(DockNode node)
        {
            if (node.IsLeaf)
            {
                PaneGroup group = node.Leaf;
                int active = Math.Max(0, group.Tabs.IndexOf(group.Active));
                return "G(" + string.Join(",", group.Tabs.Select(FormatPaneInstanceForSave)) + ";"
                    + active.ToString(CultureInfo.InvariantCulture) + ")";
            }
            return "S(" + (node.Orientation == Orientation.Horizontal ? "H" : "V") + ";"
                + node.SplitRatio.ToString("0.####", CultureInfo.InvariantCulture) + ";"
                + WriteNode(node.First) + ";" + WriteNode(node.Second) + ")";
        }

        private DockNode ParseNode(string text, ref int at)
        {
            if (at + 2 > text.Length || text[at + 1] != '(')
                throw new FormatException("dock tree");
            char kind = text[at];
            at += 2;
            if (kind == 'G')
            {
                int end = text.IndexOf(')', at);
                if (end < 0)
                    throw new FormatException("dock tree");
                string body = text.Substring(at, end - at);
                at = end + 1;
                int semi = body.LastIndexOf(';');
                string tabs = semi < 0 ? body : body.Substring(0, semi);
                int active;
                if (semi < 0 || !int.TryParse(body.Substring(semi + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out active))
                    active = 0;
                var group = new PaneGroup();
                foreach (string token in tabs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    PaneInstance instance = ParsePaneInstanceToken(token);
                    if (instance != null && !group.Tabs.Contains(instance))
                        group.Tabs.Add(instance);
                }
                group.Active = group.Tabs.ElementAtOrDefault(active) ?? group.Tabs.FirstOrDefault();
                return DockNode.ForGroup(group);
            }
            if (kind != 'S')
                throw new FormatException("dock tree");
            int split = text.IndexOf(';', at);
            int ratioEnd = split < 0 ? -1 : text.IndexOf(';', split + 1);
            if (ratioEnd < 0)
                throw new FormatException("dock tree");
            var node = new DockNode
            {
                Orientation = text.Substring(at, split - at) == "H" ? Orientation.Horizontal : Orientation.Vertical,
            };
            double ratio;
            node.SplitRatio = double.TryParse(text.Substring(split + 1, ratioEnd - split - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out ratio)
                && ratio > 0 && ratio < 1 ? ratio : 0.5;
            at = ratioEnd + 1;
            node.First = ParseNode(text, ref at);
            if (at >= text.Length || text[at] != ';')
                throw new FormatException("dock tree");
            at++;
            node.Second = ParseNode(text, ref at);
            if (at >= text.Length || text[at] != ')')
                throw new FormatException("dock tree");
            at++;
            return node;
        }

        /// <summary>
        /// A pane as one token: kind, id and its saved state (accounts and type for a positions
        /// tab, the chart's or curve's settings), taken from the live pane when it has one.
        /// </summary>
        private string FormatPaneInstanceForSave(PaneInstance instance)
        {
            string accounts = instance.PersistedAccounts;
            string type = instance.PersistedType;
            string chart = instance.PersistedChart;
            string curve = instance.PersistedCurve;
            if (instance.Kind == PaneKind.Positions && _extraPositionsPanes.TryGetValue(instance.InstanceId, out ExtraPositionsPane pane))
            {
                accounts = EncodeAccounts(pane.SelectedAccounts);
                type = EncodeType(pane);
            }
            else if (instance.Kind == PaneKind.FocusChart && _focusCharts.ContainsKey(instance.InstanceId))
                chart = EncodeFocusChart(instance.InstanceId);
            else if (instance.Kind == PaneKind.EquityCurve && _equityCurves.ContainsKey(instance.InstanceId))
                curve = EncodeEquityCurve(instance.InstanceId);
            return string.Join("!", new[] { instance.Kind.ToString(), instance.InstanceId, accounts, type, chart, curve }.Select(Escape));
        }

        /// <summary>Reads back a token from <see cref="FormatPaneInstanceForSave"/>; null when it names no pane kind.</summary>
        private static PaneInstance ParsePaneInstanceToken(string token)
        {
            string[] parts = (token ?? "").Split('!').Select(Unescape).ToArray();
            PaneKind kind;
            if (parts.Length < 2 || !Enum.TryParse(parts[0], out kind) || string.IsNullOrEmpty(parts[1]))
                return null;
            return new PaneInstance
            {
                Kind = kind,
                InstanceId = parts[1],
                PersistedAccounts = parts.ElementAtOrDefault(2) ?? "",
                PersistedType = parts.ElementAtOrDefault(3) ?? "",
                PersistedChart = parts.ElementAtOrDefault(4) ?? "",
                PersistedCurve = parts.ElementAtOrDefault(5) ?? "",
            };
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text ?? ""))
            {
                char c = (char)b;
                if (char.IsLetterOrDigit(c) && b < 128 || c == '.' || c == '_' || c == '-' || c == ':')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                byte value;
                if (text[i] == '%' && i + 2 < text.Length
                    && byte.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    bytes.Add(value);
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
