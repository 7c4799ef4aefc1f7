// Stand-in for Microsoft.Windows.Controls.Ribbon (the old ribbon library), which no registry here serves:
// the same controls under their old namespace, over WPF's own System.Windows.Controls.Ribbon.
namespace Microsoft.Windows.Controls.Ribbon
{
    public class Ribbon : System.Windows.Controls.Ribbon.Ribbon
    {
    }

    public class RibbonGroup : System.Windows.Controls.Ribbon.RibbonGroup
    {
    }
}
