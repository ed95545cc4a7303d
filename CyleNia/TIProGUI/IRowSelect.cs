namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window whose grid selection mode (whole row or cell) follows the options.
    /// </summary>
    public interface IRowSelect
    {
        void chooseRowSelect();
    }
}
