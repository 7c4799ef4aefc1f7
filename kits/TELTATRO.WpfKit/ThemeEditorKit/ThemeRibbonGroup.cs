namespace TELTATRO.ThemeEditorKit
{
    /// <summary>
    /// The ribbon group that holds the theme commands.
    /// </summary>
    public class ThemeRibbonGroup : Microsoft.Windows.Controls.Ribbon.RibbonGroup
    {
    }
}
