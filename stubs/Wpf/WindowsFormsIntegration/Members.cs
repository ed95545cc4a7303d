// Stand-in for WPF's WindowsFormsIntegration (see WindowsFormsIntegration.cs): the WinForms control that would
// host a WPF element. It holds the element and shows nothing.
namespace System.Windows.Forms.Integration
{
    public partial class ElementHost
    {
        public System.Windows.UIElement Child { get; set; }
    }
}
