using System.Collections.Generic;
using System.ComponentModel;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// Offers the Options window's lists (connections, time zones, font families, screens) as
    /// the choices of the values they name; the window fills the lists from its world before it
    /// shows. A value not in the list may still be typed.
    /// </summary>
    public class OptionsChoiceConverter : StringConverter
    {
        /// <summary>The choices of each value, by the value's name.</summary>
        public static Dictionary<string, List<string>> Choices { get; } = new Dictionary<string, List<string>>();

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return context?.PropertyDescriptor != null && Choices.ContainsKey(context.PropertyDescriptor.Name);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> values = null;
            if (context?.PropertyDescriptor != null)
            {
                Choices.TryGetValue(context.PropertyDescriptor.Name, out values);
            }
            return new StandardValuesCollection(values ?? new List<string>());
        }
    }
}
