using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using TELTATRO.CssEditorKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for CssPropertyEditorPanel.xaml
    /// </summary>
    public partial class CssPropertyEditorPanel : UserControl
    {
    }
}
