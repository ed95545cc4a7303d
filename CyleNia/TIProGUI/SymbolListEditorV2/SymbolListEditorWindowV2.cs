/*
 * Edits one list from the connection's ListManager, chosen by id in a numeric box that runs from 1
 * to 10000. ShowList copies the list's name and lines into the two boxes and records the id in the
 * settings. SaveSettings writes that id to the layout as LIST_ID, and the restore rule reads it
 * back. When no list has the id, the boxes are emptied and Save does nothing.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.SymbolListEditorV2
{
    /// <summary>
    /// The v2 symbol list editor: one of the user's symbol lists (by id), its name and its
    /// symbols, one a line; Save sends both to the server (ListManager).
    /// </summary>
    public class SymbolListEditorWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "SYMBOL_LIST_EDITOR_V2";
        private readonly IConnectionMaster _connectionMaster;
        private readonly SymbolListEditorSettings _settings;
        private readonly NumericUpDown _listId = new NumericUpDown { Minimum = 1, Maximum = 10000, Width = 70 };
        private readonly TextBox _name = new TextBox { Width = 160 };
        private readonly TextBox _symbols = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

        public SymbolListEditorWindowV2(IConnectionMaster connectionMaster, SymbolListEditorSettings settings)
        {
            _connectionMaster = connectionMaster;
            _settings = settings ?? new SymbolListEditorSettings();
            ClientSize = new System.Drawing.Size(320, 360);
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Button save = new Button { Text = "Save", AutoSize = true };
            save.Click += (sender, e) => Save();
            top.Controls.AddRange(new Control[] { new Label { Text = "List", AutoSize = true }, _listId, _name, save });
            Controls.Add(_symbols);
            Controls.Add(top);
            // Math.Max lifts a stored id of 0 or less to 1, the box's minimum.
            _listId.Value = Math.Max(1, _settings.ListId);
            // The handler is attached only after Value is set, so the ShowList at the end of the
            // constructor is the only first load.
            _listId.ValueChanged += (sender, e) => ShowList();
            SetOwnName("Symbol Lists");
            ShowList();
        }

        private ListManager.List CurrentList
        {
            // Null when there is no connection, no ListManager, or no list with that id.
            get { return _connectionMaster?.ListManager?.Find((int)_listId.Value); }
        }

        private void ShowList()
        {
            // The id is recorded on every show, so the layout keeps the list in view even if it
            // was never saved.
            _settings.ListId = (int)_listId.Value;
            ListManager.List list = CurrentList;
            _name.Text = list?.Name ?? "";
            _symbols.Lines = list?.Symbols.ToArray() ?? new string[0];
        }

        private void Save()
        {
            ListManager.List list = CurrentList;
            if (null == list)
                return;
            list.Name = _name.Text.Trim();
            list.SetAllSymbols(_symbols.Lines);
            // Reloads the boxes from the list, so they show what the list holds after
            // SetAllSymbols.
            ShowList();
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            description.SetProperty("LIST_ID", _settings.ListId);
        }

        public static SymbolListEditorWindowV2 FindOpen()
        {
            return FindOpenWindow<SymbolListEditorWindowV2>();
        }

        public static void RegisterLayout()
        {
            // A layout without LIST_ID restores list 1.
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
                new SymbolListEditorWindowV2(connectionMaster, new SymbolListEditorSettings { ListId = description.Property("LIST_ID", 1) }));
        }
    }
}
