/*
 * Lists every open, undisposed form that implements ISymbolLinkingChannel or IAcceptSymbolLinking
 * as one grid row: its title, and its channel in a combo column whose cell takes the colour
 * SymbolLinkChannels.ColorOf gives. The constructor builds the columns first and then fills the
 * rows, so _windows holds the forms in row order, and Apply relies on that index match. OK runs
 * Apply, which writes each changed channel back to its form. Cancel closes the dialog and leaves
 * every window as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The symbol linking channels of the open windows: each window that sends or follows a
    /// channel (ISymbolLinkingChannel, IAcceptSymbolLinking) with its channel, which the user can
    /// change; OK puts the changes into effect.
    /// </summary>
    public class SymbolLinkingChannelsForm : Form
    {
        /// <summary>
        /// Column indexes follow the order BuildWindow adds the columns: the read-only window title
        /// first, then the channel combo.
        /// </summary>
        private const int WINDOW_COLUMN = 0;
        private const int CHANNEL_COLUMN = 1;

        private readonly DataGridView _grid = new DataGridView();
        /// <summary>
        /// Entry i is the form shown in grid row i. This stays true because users can neither add
        /// nor delete rows.
        /// </summary>
        private readonly List<Form> _windows = new List<Form>();

        /// <param name="owner">The window the dialog opens over.</param>
        public SymbolLinkingChannelsForm(Form owner)
        {
            Text = "Symbol Linking Channels";
            if (owner != null && !owner.IsDisposed)
            {
                Owner = owner;
            }
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            Font = GuiEnvironment.FontSettings ?? Font;
            Size = new Size(420, 320);
            // BuildWindow must run before FillGrid, because FillGrid adds two-cell rows that need
            // both columns in place.
            BuildWindow();
            FillGrid();
        }

        private static string ChannelOf(Form window)
        {
            // A window that both sends and follows reports its sender channel.
            ISymbolLinkingChannel sender = window as ISymbolLinkingChannel;
            if (sender != null)
            {
                return sender.GetLinkChannel();
            }
            IAcceptSymbolLinking receiver = window as IAcceptSymbolLinking;
            return receiver == null ? null : receiver.LinkChannel;
        }

        private static void SetChannel(Form window, string channel)
        {
            // Unlike ChannelOf, this sets the channel on both roles of a window that implements
            // both interfaces.
            ISymbolLinkingChannel sender = window as ISymbolLinkingChannel;
            if (sender != null)
            {
                sender.SetLinkChannel(channel);
            }
            IAcceptSymbolLinking receiver = window as IAcceptSymbolLinking;
            if (receiver != null)
            {
                receiver.LinkChannel = channel;
            }
        }

        private void FillGrid()
        {
            List<string> channels = SymbolLinkChannels.Channels.Keys.ToList();
            foreach (Form window in GuiEnvironment.OpenForms().Where(form => !form.IsDisposed && (form is ISymbolLinkingChannel || form is IAcceptSymbolLinking)))
            {
                // The combo column offers only the known channel names, so a null or unknown
                // channel is shown as the default channel.
                string channel = ChannelOf(window) ?? SymbolLinkChannels.DefaultLinkChannel;
                if (!channels.Contains(channel))
                {
                    channel = SymbolLinkChannels.DefaultLinkChannel;
                }
                // Rows.Add returns the new row's index, which is used to colour that row's channel
                // cell.
                int index = _grid.Rows.Add(window.Text, channel);
                _grid.Rows[index].Cells[CHANNEL_COLUMN].Style.BackColor = SymbolLinkChannels.ColorOf(channel);
                _windows.Add(window);
            }
        }

        private void Apply()
        {
            // EndEdit commits a combo cell that is still being edited, so the user's last pick is
            // in the cell value read below.
            _grid.EndEdit();
            for (int index = 0; index < _windows.Count; index++)
            {
                Form window = _windows[index];
                string channel = Convert.ToString(_grid.Rows[index].Cells[CHANNEL_COLUMN].Value);
                // Windows closed while the dialog was open, empty cells and unchanged channels are
                // skipped. A window whose channel FillGrid showed as default gets the default
                // channel on OK even if its row was never touched: a stored "Foo" shows as
                // Default, and "Default" != "Foo".
                if (!window.IsDisposed && !string.IsNullOrEmpty(channel) && channel != ChannelOf(window))
                {
                    SetChannel(window, channel);
                }
            }
        }

        private void BuildWindow()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Window", ReadOnly = true, FillWeight = 200 });
            DataGridViewComboBoxColumn channel = new DataGridViewComboBoxColumn { HeaderText = "Channel" };
            // The channel names are fixed when the dialog opens, in the order of the Channels
            // keys.
            channel.Items.AddRange(SymbolLinkChannels.Channels.Keys.Cast<object>().ToArray());
            _grid.Columns.Add(channel);
            // Recolours a channel cell whenever its value changes, so the colour matches the newly
            // picked channel.
            _grid.CellValueChanged += (sender, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex == CHANNEL_COLUMN)
                {
                    _grid.Rows[e.RowIndex].Cells[CHANNEL_COLUMN].Style.BackColor = SymbolLinkChannels.ColorOf(Convert.ToString(_grid.Rows[e.RowIndex].Cells[CHANNEL_COLUMN].Value));
                }
            };

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            // Apply runs in the Click handler, and the button's DialogResult then ends the modal
            // dialog.
            ok.Click += (sender, e) => Apply();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The grid is added before the button panel. WinForms docks the later-added panel
            // first, so the panel takes the bottom and the filled grid takes the remaining space.
            Controls.Add(_grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
