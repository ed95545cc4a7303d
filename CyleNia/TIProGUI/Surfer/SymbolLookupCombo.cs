using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.Surfer
{
    /// <summary>
    /// A box to type a symbol in: Enter, leaving the box, or picking an earlier symbol from its
    /// list raises symbolSelected with the symbol in upper case. The symbol lookup service
    /// (ApiUrl) is not part of this installation, so the list holds the symbols used before.
    /// </summary>
    public class SymbolLookupCombo : UserControl
    {
        private readonly ComboBox _combo = new ComboBox { Dock = DockStyle.Fill };
        private string _symbol = "";

        public SymbolLookupCombo()
        {
            Controls.Add(_combo);
            _combo.KeyDown += (sender, e) =>
            {
                if (e.KeyCode != Keys.Enter)
                    return;
                e.SuppressKeyPress = true;
                SetSymbol(_combo.Text, true, true);
            };
            _combo.Leave += (sender, e) => SetSymbol(_combo.Text, true, true);
            _combo.SelectionChangeCommitted += (sender, e) =>
            {
                if (UpdateSymbolSelectedOnComboboxSelection && _combo.SelectedItem != null)
                    SetSymbol(_combo.SelectedItem.ToString(), true, false);
            };
        }

        /// <summary>
        /// A symbol was entered or picked.
        /// </summary>
        public event Action<string> symbolSelected;

        /// <summary>The address of the symbol lookup service.</summary>
        public string ApiUrl { get; set; }

        /// <summary>How many symbols the list offers; -1 for the default.</summary>
        public int SymbolLimit { get; set; }

        /// <summary>The pause after a keystroke before looking up; -1 for the default.</summary>
        public int KeyStrokePause { get; set; }

        public bool IsFlatStyle
        {
            get { return _combo.FlatStyle == FlatStyle.Flat; }
            set { _combo.FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard; }
        }

        /// <summary>True to raise symbolSelected when a symbol is picked from the list.</summary>
        public bool UpdateSymbolSelectedOnComboboxSelection { get; set; }

        public Font TextBoxFont
        {
            get { return _combo.Font; }
            set { _combo.Font = value; }
        }

        public int TextBoxWidth
        {
            get { return _combo.Width; }
        }

        public int TextBoxHeight
        {
            get { return _combo.Height; }
        }

        public string GetSymbol()
        {
            return _symbol;
        }

        /// <summary>
        /// Shows the symbol; with raiseEvent symbolSelected is raised (when it changed, unless
        /// always); the symbol joins the list.
        /// </summary>
        public void SetSymbol(string symbol, bool raiseEvent, bool onlyWhenChanged)
        {
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            bool changed = symbol != _symbol;
            _symbol = symbol;
            _combo.Text = symbol;
            if (symbol != "" && !_combo.Items.Contains(symbol))
                _combo.Items.Insert(0, symbol);
            if (raiseEvent && symbol != "" && (changed || !onlyWhenChanged))
                symbolSelected?.Invoke(symbol);
        }

        /// <summary>
        /// Lets go of the listeners (the owner is closing).
        /// </summary>
        public void UnsubscribeEvents()
        {
            symbolSelected = null;
        }
    }
}
