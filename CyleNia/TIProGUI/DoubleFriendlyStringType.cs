namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The unit a number is shown in by GuiEnvironment.ToFriendlyString: as it is, or in
    /// thousands (K), millions (M) or billions (B).
    /// </summary>
    public enum DoubleFriendlyStringType
    {
        Units,
        Thousands,
        Millions,
        Billions
    }
}
