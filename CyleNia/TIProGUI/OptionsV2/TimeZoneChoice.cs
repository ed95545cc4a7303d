namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>A time zone the times may be shown in.</summary>
    public class TimeZoneChoice
    {
        public TimeZoneChoice(string id, string text, bool isLocal)
        {
            Id = id;
            Text = text;
            IsLocal = isLocal;
        }

        public string Id { get; }

        public string Text { get; }

        /// <summary>This machine's own zone.</summary>
        public bool IsLocal { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
