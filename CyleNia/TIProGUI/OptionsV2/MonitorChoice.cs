namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>A screen the on-screen messages may appear on.</summary>
    public class MonitorChoice
    {
        public MonitorChoice(string id, string text)
        {
            Id = id;
            Text = text;
        }

        /// <summary>The screen's device name; "" for the primary screen.</summary>
        public string Id { get; }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
