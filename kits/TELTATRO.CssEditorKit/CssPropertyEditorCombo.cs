namespace TELTATRO.CssEditorKit
{
    /// <summary>The combo box in which a property's value is chosen or typed.</summary>
    public class CssPropertyEditorCombo : System.Windows.Controls.ComboBox
    {
        public CssPropertyEditorCombo()
        {
            IsEditable = true;
        }
    }
}
