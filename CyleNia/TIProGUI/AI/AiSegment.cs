namespace CyleNia.TIProGUI.AI
{
    /// <summary>
    /// One segment of the AI feed: a set of strategies the server runs side by side ("main",
    /// "aws1" ...). The windows show its Name and send its Code.
    /// </summary>
    public class AiSegment
    {
        public AiSegment(string name, string code)
        {
            Name = name ?? "";
            Code = code ?? "";
        }

        /// <summary>
        /// The name shown in the segment menus.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The code the server knows the segment by.
        /// </summary>
        public string Code { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
