/*
 * Keeps a formula in a dockable window: one multiline, monospace text box that fills the window.
 * SaveSettings writes its text into the window's layout node, and the restore rule that
 * RegisterLayout adds, keyed by FORM_TYPE, builds a fresh window and puts that text back.
 */
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.FormulaEditorV2
{
    /// <summary>
    /// The v2 formula editor: a page to write a custom formula on, kept with the layout. One is
    /// open at a time (FindOpen).
    /// </summary>
    public class FormulaEditorWindowV2 : DockableWindowV2
    {
        /// <summary>
        /// FormType returns this string and RegisterLayout keys its restore rule by it, so a saved
        /// window finds its rule only while both use the same value.
        /// </summary>
        public const string FORM_TYPE = "FORMULA_EDITOR_V2";
        private readonly TextBox _formula = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, AcceptsReturn = true };

        public FormulaEditorWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = ScaledDefaultClientSize;
            _formula.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10F);
            Controls.Add(_formula);
            FormulaEditor.FormulaEditor.WindowIconCache.SetIcon(this);
            SetOwnName("Formula Editor");
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            // Only the text is saved; the restore rule reads it back under the same "FORMULA"
            // name.
            description.SetProperty("FORMULA", _formula.Text);
        }

        public static FormulaEditorWindowV2 FindOpen()
        {
            return FindOpenWindow<FormulaEditorWindowV2>();
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                FormulaEditorWindowV2 window = new FormulaEditorWindowV2(connectionMaster);
                // A layout node without FORMULA gives an empty editor.
                window._formula.Text = description.Property("FORMULA", "");
                return window;
            });
        }
    }
}
