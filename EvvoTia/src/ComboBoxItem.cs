/*
 * Pairs display text with any tag object; ToString returns the text, which combo boxes show by
 * default.
 */
namespace EvvoTia
{
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public object Tag { get; set; }
        public ComboBoxItem(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }
        public override string ToString()
        {
            return Text;
        }
    }
}
