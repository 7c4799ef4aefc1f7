/*
 * A toolbar with a template combo box, bound through DataContext to the branding view model that
 * BrandingEditor.InitToolBars assigns. The template list is loaded lazily the first time the combo
 * gets focus or opens. A selection commits any pending edit in the editor view and then applies
 * the template. Keystrokes are swallowed while a template is still loading.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;

namespace TELTATRO.CatapultWpfKit
{
    public partial class BrandingEditorToolBar : UserControl, IDataContextProvider
    {
        private BrandingEditorViewModel ViewModel
        {
            get
            {
                return this.DataContext as BrandingEditorViewModel;
            }
        }

        public BrandingEditorToolBar()
        {
            InitializeComponent();
        }

        private void TemplateSelectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                var template = TemplateSelectionCombo.SelectedItem as BrandingTemplate;

                // the rows are rebuilt: a value still being typed in one (the focus is here, in another host) is written first
                WpfIntegration.UpdateFocusedSource(ViewModel.BrandingEditor.BrandingEditorView);

                // A null template, when the selection is cleared or the item is not a
                // BrandingTemplate, is passed on as it is.
                ViewModel.SetCurrentTemplate(template);
            }
        }

        private void TemplateSelectionCombo_DropDownOpened(object sender, EventArgs e)
        {
            ViewModel.BrandingEditor.LoadTemplates();
            // Refreshes so that templates loaded by the call just above show up in the open list.
            TemplateSelectionCombo.Items.Refresh();
        }

        private void TemplateSelectionCombo_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.BrandingEditor.LoadTemplates();
        }

        private void TemplateSelectionCombo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ViewModel.IsTemplateLoading)
            {
                // Marking the key handled stops keyboard navigation from changing the selection in
                // the middle of a load.
                e.Handled = true;
            }
        }

        object IDataContextProvider.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}
