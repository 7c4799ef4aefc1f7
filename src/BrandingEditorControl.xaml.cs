using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;

using TELTATRO.AppKit;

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

        /// <summary>Shows the template's preview page with the theme's current values (after an edit or a template change).</summary>
        public void ShowPreview()
        {
            string page = (DataContext as BrandingEditorViewModel)?.PreviewDocument;
            if (page == null)
            {
                previewPanel.WebBrowser.Navigate(BrandingEditorHelper.DefaultPreviewUrl);
            }
            else
            {
                previewPanel.WebBrowser.DocumentStream = new MemoryStream(Encoding.UTF8.GetBytes(page));
            }
        }
    }

    /// <summary>
    /// Writes a font family back as BrandingEditor.SanitizeFontFamily makes it.
    /// </summary>
    public class SanitizeFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BrandingEditor.SanitizeFontFamily(value as string);
        }
    }
}
