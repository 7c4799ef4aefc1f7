using System.Windows.Controls;

namespace TELTATRO.WpfKit
{
    /// <summary>
    /// An integer field with up and down buttons. src/ only tells it apart from other controls
    /// (as a text field); nothing in the build makes one.
    /// </summary>
    public class IntegerUpDown : Control
    {
    }
}
