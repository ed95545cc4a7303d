namespace CyleNia.TIProGUI.FormulaEditor
{
    /// <summary>
    /// The formula editor: its icon, shown on the Tools menu item that opens it.
    /// </summary>
    public static class FormulaEditor
    {
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache("FORMULA_EDITOR");
    }
}
