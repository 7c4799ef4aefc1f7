/*
 * A modal WPF dialog for choosing a branding template. It is its own DataContext, so its XAML
 * binds to the caption properties on this class. After loading, it sets its help topic, prepares
 * its controls and defers focus handling. OK sets DialogResult to true and Cancel sets it to
 * false, which closes the dialog when it was opened with ShowDialog. Property change notifications
 * go through a WeakEvent field rather than an ordinary delegate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;
using System.Windows.Controls;
using TELTATRO.CssKit;
using System.Windows.Input;
using System.Windows.Interop;

namespace TELTATRO.CatapultWpfKit
{
    public partial class ChangeBrandingTemplateDialog : WpfDialog, INotifyPropertyChanged
    {
        private BrandingEditorViewModel _viewModel;
        private Editor _editor;
        private bool _editMode;
        private bool _isError;
        
        private string _cSHID = "Change_Branding_Template_Dialog";

        private WeakEvent<PropertyChangedEventHandler> _propertyChanged = new WeakEvent<PropertyChangedEventHandler>();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged.Add(value); }
            remove { _propertyChanged.Remove(value); }
        }

        public event PropertyChangedCallback OnDialogIsOpenChanged;

        public string WindowCaption
        {
            get
            {
                return S.Get(290, "Select Branding Template");
            }
        }

        public string AddCaption
        {
            get
            {
                return SharedStrings.DialogOK;
            }
        }

        public string CancelCaption
        {
            get
            {
                return SharedStrings.DialogCancel;
            }
        }

        public string StringResult { get; set; }

        public string FocusedControl { get; set; }

        public ChangeBrandingTemplateDialog(Editor editor, BrandingEditorViewModel viewModel)
        {
            _editor = editor;
            _viewModel = viewModel;

            // Set before InitializeComponent so that bindings in the markup find the captions the
            // first time they resolve.
            DataContext = this;

            InitializeComponent();

            this.PreviewKeyDown += This_PreviewKeyDown;
            this.Loaded += This_Dialog_Loaded;
        }

        private void This_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            HelpSystemCSHID = _cSHID;

            InitializePropertyControl();

            Action action = delegate { this.SetFocus(); };
            // Runs at Loaded priority, so focus is set after the pending layout and loading work
            // on the dispatcher.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, action);
        }

        private void This_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void InitializePropertyControl()
        {
        }

        private void SetFocus()
        {
        }

        protected override void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            TryToAdd();
        }

        private void TryToAdd()
        {
            DialogResult = true;
        }

        /// <summary>
        /// A null name follows the WPF convention that all properties have changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _propertyChanged.Raise(sender, e);
        }
    }
}
