// Stand-in for WPF's WindowsFormsIntegration assembly (Mono has none), so that the program's assemblies whose types
// derive from or hold WPF types load under Mono. Type names only: WPF does not run here, and a member that
// the stand-in lacks fails where it is called. Generated from the names the program's assemblies use.
#pragma warning disable
namespace System.Windows.Forms.Integration
{
    public partial class ElementHost : global::System.Windows.Forms.Control { }
}
