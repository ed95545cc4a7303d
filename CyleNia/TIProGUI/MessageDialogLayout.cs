using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The layout of the program's small message dialogs: the message, then the buttons in a
    /// row; the first button answers Enter and the last one Escape.
    /// </summary>
    internal static class MessageDialogLayout
    {
        private const int MAX_TEXT_WIDTH = 420;

        public static void Build(Form form, string title, string message, params Button[] buttons)
        {
            form.Text = title ?? "";
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.Font = GuiEnvironment.FontSettings;
            if (GuiEnvironment.Icon != null)
            {
                form.Icon = GuiEnvironment.Icon;
            }

            TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(12), Dock = DockStyle.Fill };
            Label text = new Label { Text = message ?? "", AutoSize = true, MaximumSize = new Size(MAX_TEXT_WIDTH, 0), Margin = new Padding(0, 0, 0, 12) };
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                row.Controls.Add(buttons[i]);
            }
            table.Controls.Add(text);
            table.Controls.Add(row);
            form.Controls.Add(table);
            if (buttons.Length > 0)
            {
                form.AcceptButton = buttons[0];
                form.CancelButton = buttons[buttons.Length - 1];
            }
        }
    }
}
