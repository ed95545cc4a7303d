/*
 * Shows the Options values in a categorized property grid and hands the result to the world. The
 * private constructor reads the live values once into _before, gives the grid a clone, _after, and
 * fills the shared choice lists. DoIt shows the window modally and, on OK, passes both snapshots
 * to Apply and reports anything not applied.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// The Options window: every option the world reads, grouped, in a property grid. OK applies
    /// the options the user changed (the world compares the values read at the start with the
    /// edited ones) and reports any group that could not be applied; Cancel changes nothing.
    /// </summary>
    public class OptionsWindowV2 : Form
    {
        private readonly IOptionsWorld _world;
        /// <summary>
        /// _before is never edited after it is read, so comparing it with _after shows exactly what
        /// the user changed in this window.
        /// </summary>
        private readonly OptionsValues _before;
        private readonly OptionsValues _after;
        private readonly PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill, PropertySort = PropertySort.Categorized, ToolbarVisible = false };

        private OptionsWindowV2(IOptionsWorld world)
        {
            _world = world;
            _before = world.Read();
            _after = _before.Clone();
            // The lists go into the converter's static dictionary under OptionsValues' property
            // names, and stay there until the next window replaces them.
            OptionsChoiceConverter.Choices["ConnectionName"] = world.Connections.Select(c => c.Name).ToList();
            OptionsChoiceConverter.Choices["TimeZoneId"] = world.TimeZones.Select(z => z.Id).ToList();
            OptionsChoiceConverter.Choices["FontName"] = world.FontFamilies.ToList();
            OptionsChoiceConverter.Choices["NotificationMonitor"] = world.NotificationMonitors.Select(m => m.Id).ToList();

            Text = world.Phrase("TITLE", "Options");
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            Size = new Size(560, 640);
            Font = GuiEnvironment.FontSettings ?? Font;
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }

            UpgradeStatus upgrade = world.Upgrade;
            Label version = new Label
            {
                Dock = DockStyle.Top,
                Height = 24,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                Text = world.Phrase("PRODUCTION_VERSION", "Production version") + ": " + upgrade.Production
                    + "    " + world.Phrase("BETA_VERSION", "Beta version") + ": " + upgrade.Beta
            };

            // A right-to-left flow puts the first button added at the right: Cancel, then OK to
            // its left, then Upgrade now and Set up X when offered.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
            Button cancel = new Button { Text = world.Phrase("CANCEL", "Cancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            Button ok = new Button { Text = world.Phrase("SAVE", "OK"), DialogResult = DialogResult.OK, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            if (upgrade.CanUpgrade)
            {
                Button upgradeNow = new Button { Text = world.Phrase("UPGRADE_NOW", "Upgrade now"), AutoSize = true };
                upgradeNow.Click += (s, e) => _world.OpenUpgradePage();
                buttons.Controls.Add(upgradeNow);
            }
            if (world.ShowXSetup)
            {
                Button x = new Button { Text = world.Phrase("CONFIGURE_X", "Set up X"), AutoSize = true };
                x.Click += (s, e) => _world.ConfigureX();
                buttons.Controls.Add(x);
            }
            // Enter presses OK and Escape presses Cancel, each closing the dialog through its
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;

            _grid.SelectedObject = _after;
            // Docking is laid out from the last control added back to the first, so the buttons
            // take the bottom and the label the top before the grid, added first, fills what
            // remains.
            Controls.Add(_grid);
            Controls.Add(version);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Shows the window over parent, opened at the group named tabName when there is one.
        /// True when the user pressed OK and the changes were applied.
        /// </summary>
        public static bool DoIt(IOptionsWorld world, Form parent = null, string tabName = null, string subTabName = null)
        {
            using (OptionsWindowV2 window = new OptionsWindowV2(world))
            {
                // subTabName wins over tabName; the group is sought only once the window is shown.
                window.Shown += (s, e) => window.SelectGroup(subTabName ?? tabName);
                if (window.ShowDialog(parent) != DialogResult.OK)
                {
                    // On Cancel, Escape or closing the window, Apply is not called.
                    world.Log("OptionsWindowV2 - closed without saving");
                    return false;
                }
                // Apply receives both snapshots even when nothing changed; the method returns true
                // once Apply has run, whether or not every group was applied.
                ApplyReport report = world.Apply(window._before, window._after);
                world.Log("OptionsWindowV2 - applied" + (report.Reconnected ? ", reconnecting" : "")
                    + (report.AllApplied ? "" : "; not applied: " + string.Join(", ", report.Problems)));
                if (!report.AllApplied)
                {
                    MessageBox.Show(parent,
                        world.Phrase("NOT_APPLIED", "Some settings could not be applied:") + Environment.NewLine + string.Join(Environment.NewLine, report.Problems),
                        window.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return true;
            }
        }

        private void SelectGroup(string name)
        {
            if (string.IsNullOrEmpty(name) || _grid.SelectedGridItem == null)
            {
                return;
            }
            GridItem root = _grid.SelectedGridItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            // Category rows sit directly under the grid's root, labelled with the Category names,
            // such as "Trade sizes"; the name matches case-insensitively.
            GridItem group = root.GridItems.Cast<GridItem>()
                .FirstOrDefault(item => string.Equals(item.Label, name, StringComparison.OrdinalIgnoreCase));
            if (group != null && group.GridItems.Count > 0)
            {
                // Selecting the category's first value scrolls the grid to it; an unknown name, an
                // empty category or a grid with no selection leaves things as they are.
                group.GridItems[0].Select();
            }
        }
    }
}
