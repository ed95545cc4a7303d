/*
 * Builds a modal dialog as a two-column table of captions and editors, one row per setting of the
 * given QuickButtonSetup. Each editor is paired with an action in _apply that copies its value
 * back into the setup; the actions run only when OK passes the name check, so Cancel or closing
 * the dialog leaves the setup as it was. The two colors are held in fields while the dialog is
 * open and shown on a preview label that follows the name as it is typed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Creates, edits or duplicates one quick trade button. The setup given is changed only when
    /// the user presses OK; QuickButtonSetup is that setup.
    /// </summary>
    public class QuickButtonForm : Form
    {
        private readonly TableLayoutPanel _table = new TableLayoutPanel();
        /// <summary>
        /// Deferred write-backs, run in the order they were added once OK is accepted.
        /// </summary>
        private readonly List<Action> _apply = new List<Action>();
        private readonly Label _preview = new Label();
        /// <summary>
        /// Working colors, copied into the setup only by an _apply action.
        /// </summary>
        private Color _backgroundColor;
        private Color _textColor;

        /// <param name="mode">What is done ("Create", "Edit ", "Duplicate "), shown in the title.</param>
        /// <param name="quickButtonSetup">The button edited.</param>
        public QuickButtonForm(string mode, QuickButtonSetup quickButtonSetup)
        {
            // A null setup is replaced by a new one, so QuickButtonSetup is never null.
            QuickButtonSetup = quickButtonSetup ?? new QuickButtonSetup();
            // Trimmed so a mode such as "Edit " gives "Edit Quick Button" with one space.
            Text = (mode ?? "").Trim() + " Quick Button";
            BuildWindow();
        }

        /// <summary>
        /// The button edited.
        /// </summary>
        public QuickButtonSetup QuickButtonSetup { get; }

        private void BuildWindow()
        {
            QuickButtonSetup setup = QuickButtonSetup;
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Font = GuiEnvironment.FontSettings ?? Font;
            // With AutoSize and GrowAndShrink the dialog takes the size of its table.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            _table.AutoSize = true;
            _table.ColumnCount = 2;
            _table.Padding = new Padding(8);

            TextBox name = AddText("Name:", setup.ButtonName);
            // The name is stored trimmed; the OK check below also rejects a name that is only
            // spaces.
            _apply.Add(() => setup.ButtonName = name.Text.Trim());
            _backgroundColor = setup.BackgroundColor;
            _textColor = setup.TextColor;
            _preview.AutoSize = false;
            _preview.Size = new Size(120, 24);
            _preview.TextAlign = ContentAlignment.MiddleCenter;
            // Keeps the preview text in step with the name as it is typed.
            name.TextChanged += (sender, e) => ShowPreview(name.Text);
            FlowLayoutPanel colors = new FlowLayoutPanel { AutoSize = true };
            Button background = new Button { Text = "Background...", AutoSize = true };
            // PickColor also stores the color in the field, and returns the old color when the
            // dialog is cancelled, so the assignment then keeps it unchanged.
            background.Click += (sender, e) => _backgroundColor = PickColor(_backgroundColor, name.Text);
            Button text = new Button { Text = "Text...", AutoSize = true };
            text.Click += (sender, e) => _textColor = PickColor(_textColor, name.Text, true);
            colors.Controls.Add(_preview);
            colors.Controls.Add(background);
            colors.Controls.Add(text);
            AddRow("Colors:", colors);
            // Shows the starting name and colors before the dialog opens.
            ShowPreview(name.Text);
            _apply.Add(() =>
            {
                setup.BackgroundColor = _backgroundColor;
                setup.TextColor = _textColor;
            });

            // AddChoice selects the saved text, adding it to the list when it is not one of the
            // choices, so an unusual saved value survives an OK.
            ComboBox applyTo = AddChoice("Apply to:", setup.OrderApplyTo, "Selected Positions", "All Positions", "Long Positions", "Short Positions", "Symbol Linking");
            _apply.Add(() => setup.OrderApplyTo = applyTo.Text);
            ComboBox side = AddChoice("Side:", setup.OrderSide, "Buy", "Sell", "Reverse");
            _apply.Add(() => setup.OrderSide = side.Text);
            ComboBox type = AddChoice("Order type:", setup.OrderType, "Market", "Limit", "Stop", "Stop Limit");
            _apply.Add(() => setup.OrderType = type.Text);
            NumericUpDown quantity = AddNumber("Quantity:", setup.OrderQuantity, 2);
            _apply.Add(() => setup.OrderQuantity = quantity.Value);
            ComboBox units = AddChoice("Units:", setup.OrderQuantityUnits, "Position", "1/2 Pos.", "1/4 Pos.", "Shares", "Dollars");
            _apply.Add(() => setup.OrderQuantityUnits = units.Text);
            ComboBox price = AddChoice("Price:", setup.OrderDefaultPrice, "Last", "Bid", "Ask", "Prompt");
            _apply.Add(() => setup.OrderDefaultPrice = price.Text);
            NumericUpDown offset = AddNumber("Stop limit offset:", setup.OrderLimitPriceOffset, 2);
            _apply.Add(() => setup.OrderLimitPriceOffset = offset.Value);

            ComboBox tif = AddChoice("Time in force:", setup.TIFSetting, "Day", "GTC", "IOC", "Custom");
            _apply.Add(() => setup.TIFSetting = tif.Text);
            NumericUpDown tifValue = AddNumber("Custom time in force:", setup.TIFCustomValue, 0);
            // The count is stored as an int; the box has no decimal places.
            _apply.Add(() => setup.TIFCustomValue = (int)tifValue.Value);
            ComboBox tifIncrement = AddChoice("Custom time unit:", setup.TIFCustomIncrement, "Seconds", "Minutes", "Hours", "Days");
            _apply.Add(() => setup.TIFCustomIncrement = tifIncrement.Text);
            CheckBox afterHours = AddCheck("Fill after hours", setup.TIFFillAfterHours);
            _apply.Add(() => setup.TIFFillAfterHours = afterHours.Checked);

            CheckBox stopLoss = AddCheck("Stop loss", setup.StopLoss);
            _apply.Add(() => setup.StopLoss = stopLoss.Checked);
            ComboBox stopType = AddChoice("Stop loss in:", setup.StopLossType, "$", "%");
            _apply.Add(() => setup.StopLossType = stopType.Text);
            NumericUpDown stopValue = AddNumber("Stop loss:", setup.StopLossValue, 2);
            _apply.Add(() => setup.StopLossValue = stopValue.Value);
            CheckBox target = AddCheck("Profit target", setup.ProfitTarget);
            _apply.Add(() => setup.ProfitTarget = target.Checked);
            ComboBox targetType = AddChoice("Profit target in:", setup.ProfitTargetType, "$", "%");
            _apply.Add(() => setup.ProfitTargetType = targetType.Text);
            NumericUpDown targetValue = AddNumber("Profit target:", setup.ProfitTargetValue, 2);
            _apply.Add(() => setup.ProfitTargetValue = targetValue.Value);

            ComboBox timeStop = AddChoice("Time stop:", setup.TimeStopSetting, "After Open", "Before Close");
            _apply.Add(() => setup.TimeStopSetting = timeStop.Text);
            NumericUpDown timeStopMinutes = AddNumber("Time stop minutes:", setup.TimeStopMinutes, 0);
            _apply.Add(() => setup.TimeStopMinutes = (int)timeStopMinutes.Value);
            NumericUpDown timeStopDays = AddNumber("Time stop days:", setup.TimeStopDays, 0);
            _apply.Add(() => setup.TimeStopDays = (int)timeStopDays.Value);

            // RightToLeft flow puts the first control added, Cancel, at the far right with OK to
            // its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            // Cancel closes the dialog through its DialogResult; OK has none, so its handler alone
            // decides whether it closes.
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK" };
            ok.Click += (sender, e) =>
            {
                // An empty name leaves DialogResult unset, so the dialog stays open for the user
                // to fix it.
                if (name.Text.Trim() == "")
                {
                    new OkForm(Text, "Enter a name for the button.").ShowDialog(this);
                    return;
                }
                foreach (Action apply in _apply)
                {
                    apply();
                }
                // Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The button row goes after the last setting row and spans both columns.
            _table.Controls.Add(buttons, 0, _table.RowCount);
            _table.SetColumnSpan(buttons, 2);
            _table.RowCount++;
            Controls.Add(_table);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ShowPreview(string name)
        {
            _preview.Text = name;
            _preview.BackColor = _backgroundColor;
            _preview.ForeColor = _textColor;
        }

        /// <summary>
        /// Shows a color dialog starting at current; on cancel the old color stays. The result goes
        /// into the text or background field as the flag says, the preview is redrawn, and the
        /// result is returned too.
        /// </summary>
        private Color PickColor(Color current, string name, bool text = false)
        {
            using (ColorDialog dialog = new ColorDialog { Color = current })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    current = dialog.Color;
                }
            }
            if (text)
            {
                _textColor = current;
            }
            else
            {
                _backgroundColor = current;
            }
            ShowPreview(name);
            return current;
        }

        private void AddRow(string caption, Control control)
        {
            // Rows are appended at RowCount, which each add increments, so rows appear in the
            // order the editors were created.
            int row = _table.RowCount;
            _table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            _table.Controls.Add(control, 1, row);
            _table.RowCount++;
        }

        private TextBox AddText(string caption, string value)
        {
            TextBox box = new TextBox { Text = value ?? "", Width = 200 };
            AddRow(caption, box);
            return box;
        }

        private ComboBox AddChoice(string caption, string value, params string[] choices)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            box.Items.AddRange(choices);
            // An empty or null value selects the first choice; a value not among the choices is
            // added at the end, so the DropDownList can select it.
            if (!string.IsNullOrEmpty(value) && !box.Items.Contains(value))
            {
                box.Items.Add(value);
            }
            box.SelectedItem = string.IsNullOrEmpty(value) ? choices[0] : value;
            AddRow(caption, box);
            return box;
        }

        private NumericUpDown AddNumber(string caption, decimal value, int decimals)
        {
            NumericUpDown box = new NumericUpDown
            {
                DecimalPlaces = decimals,
                Minimum = 0,
                Maximum = 100000000,
                Width = 120,
            };
            // Clamped to 0 to 100,000,000, since NumericUpDown throws when Value is set outside
            // its range; a negative value shows as 0 and is saved as 0 on OK.
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
            AddRow(caption, box);
            return box;
        }

        private CheckBox AddCheck(string caption, bool value)
        {
            CheckBox box = new CheckBox { Text = caption, Checked = value, AutoSize = true };
            // The check box carries its own caption, so the caption column is left blank.
            AddRow("", box);
            return box;
        }
    }
}
