namespace CyleNia.TIProGUI.MultiStrategyV2
{
    /// <summary>
    /// A strategy that a multi-strategy window can take: its name and its alert config string.
    /// </summary>
    public class MsCandidate
    {
        public MsCandidate(string name, string config)
        {
            Name = name ?? "";
            Config = config ?? "";
        }

        public string Name { get; private set; }

        public string Config { get; private set; }
    }
}
