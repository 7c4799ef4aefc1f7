/*
 * Hosts the branding editor's WPF view. The constructor builds a BrandingEditorViewModel for the
 * editor and passes it through the ViewModel setter, which makes it both the DataContext and the
 * embedded BrandingEditorControl's model. On the first Loaded event the view registers itself as
 * the editor's pane view and initializes the editor. View-model notifications drive the control: a
 * template switch reloads it, while folder or property-value changes refresh only the preview. A
 * successful close disposes the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using TELTATRO.AppKit;
using TELTATRO.WpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaktionslogik für BrandingEditorView.xaml
    /// </summary>
    public partial class BrandingEditorView : EditorView, IDisposable
    {
        private BrandingEditorViewModel _viewModel;

        #region Initialization and Dispose
        public BrandingEditorView(BrandingEditor editor)
        {
            this.InitializeComponent();

            Editor = editor;

            // Assigning through the ViewModel setter hooks the change handler and gives the
            // control the same model.
            ViewModel = new BrandingEditorViewModel(editor);

            HelpSystemCSHID = "Branding_Editor";

            Loaded += new RoutedEventHandler(This_Loaded);
        }

        private bool _loaded = false;
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the view re-enters the visual tree, so _loaded limits
            // this wiring to the first time, and an editor that already has a pane view is not
            // initialized again.
            if (!_loaded && Editor != null && Editor.PaneView == null)
            {
                (Editor as BrandingEditor).SetPaneView(this);
                Editor.Init();
            }
            _loaded = true;
        }

        public void Reload()
        {
            this.BrandingEditorControl.Reload();
        }

        public void Dispose()
        {
            if (this.brandingEditorControl != null)
            {
                // The control is detached before the view model is disposed, so it keeps no
                // reference to the emptied model.
                this.brandingEditorControl.ViewModel = null;
            }

            if (this._viewModel != null)
            {
                this._viewModel.Dispose();
            }

            Editor = null;
        }
        #endregion

        #region Properties
        public override INotifyPropertyChanged ViewModel
        {
            get { return this._viewModel; }
            set
            {
                // Any value that is not a BrandingEditorViewModel becomes null here, which unhooks
                // the old model and clears both the DataContext and the control.
                BrandingEditorViewModel newViewModel = value as BrandingEditorViewModel;

                if (this._viewModel != null)
                {
                    this._viewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }

                this._viewModel = newViewModel;

                if (this._viewModel != null)
                {
                    this._viewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }

                this.DataContext = this._viewModel;
                brandingEditorControl.ViewModel = this._viewModel;
            }
        }

        public OperationManager OperationManager
        {
            get { return Editor.OperationManager; }
        }

        public BrandingEditorControl BrandingEditorControl
        {
            get { return brandingEditorControl; }
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrandingEditor editor = Editor as BrandingEditor;
            // Inside the new-project wizard a template switch does not reload the control.
            if (e.PropertyName == "CurrentTemplate" && editor != null && !editor.IsInNewProjectWizard)
            {
                this.Reload();
            }

            // the template's folder was set, or a property's value changed ("$,Type,Name,Value")
            if (e.PropertyName == "TemplateFolder" || e.PropertyName.StartsWith("$,"))
            {
                this.BrandingEditorControl.ShowPreview();
            }
        }
        #endregion

        #region Close
        public override bool PerformClose()
        {
            // Only a close that the base class accepts disposes the view; a refused close leaves
            // the view model and editor in place.
            bool closed = base.PerformClose();
            if (closed)
            {
                this.Dispose();
            }

            return closed;
        }
        #endregion
    }
}
