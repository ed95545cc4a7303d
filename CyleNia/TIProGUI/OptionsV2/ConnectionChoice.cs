namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>A connection the user may pick, by name, with how it reaches the server.</summary>
    public class ConnectionChoice
    {
        public ConnectionChoice(string name, bool usesHttp, bool usesSocks)
        {
            Name = name;
            UsesHttp = usesHttp;
            UsesSocks = usesSocks;
        }

        public string Name { get; }

        public bool UsesHttp { get; }

        /// <summary>The proxy settings apply to this connection.</summary>
        public bool UsesSocks { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
