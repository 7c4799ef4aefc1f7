using System.Windows.Controls;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// The branding editor's view of the properties: a group box a group, a row a property, each row's editor
    /// picked by BrandingPropertyTemplateSelector from the property's type.
    /// </summary>
    public partial class BrandingEditorControl : UserControl
    {
        public BrandingEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>The BrandingEditorViewModel whose PropertyCollection is shown; null shows nothing.</summary>
        public object ViewModel
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>Shows the properties anew, after the template changed.</summary>
        public void Reload()
        {
            groupsControl.Items.Refresh();
        }
    }
}
