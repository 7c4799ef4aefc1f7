/*
 * A user control that ties one CssPropertySet, taken from the DataContext, to its parent
 * CssEditorViewModel and keeps both in step. On load it subscribes to the view model and restores
 * the saved row split, scroll offset and preview document. From then on, scrolling, editor
 * resizing and dragging the side splitter write values back into the shared state. View-model
 * changes flow back in through ViewModel_PropertyChanged, which resizes the rows or reloads the
 * preview. Clicking or focusing the panel makes its medium the selected one.
 */
using TELTATRO.CssEditorKit;
using TELTATRO.WpfKit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELTATRO.CatapultWpfKit
{
	/// <summary>
	/// Interaction logic for CssPropertyEditorPanel.xaml
	/// </summary>
	public partial class CssPropertyEditorPanel : UserControl
	{
        public CssPropertySet PropertySet
        {
            get
            {
                return this.DataContext as CssPropertySet;
            }
        }

        public CssEditorViewModel ViewModel
        {
            get { return PropertySet?.ViewModel as CssEditorViewModel; }
        }

        // The view model the panel listens to, so that unloading unhooks it even once the set is no longer bound.
        private CssEditorViewModel _listenedViewModel;

        public AppKit.WebBrowser.IWebBrowser WebBrowser
        {
            get { return this.BrowserPanel?.WebBrowser; }
        }

        public CssPropertyEditorPanel()
		{
			this.InitializeComponent();
            this.Loaded += PropertySetPanel_Loaded;
            this.Unloaded += CssPropertyEditorPanel_Unloaded;
        }

        private void CssPropertyEditorPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_listenedViewModel != null)
                _listenedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _listenedViewModel = null;

            // Disposal only runs when no CssPropertySet is bound; while one is bound, the browser
            // is left alive for reuse.
            if (this.DataContext is CssPropertySet) // Shared instance
                return;

            ((IDisposable)this.WebBrowser)?.Dispose();
        }

        void PropertySetPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Removing the handler before adding it keeps repeated Loaded events from stacking
                // duplicate subscriptions.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                _listenedViewModel = ViewModel;

                // A zero height or offset means nothing has been saved yet, so the XAML layout is
                // kept.
                if (ViewModel.PropertyEditorHeight != 0)
                    this.SetRowHeights(ViewModel.PropertyEditorHeight);

                if (ViewModel.ScrollPosition != 0 && propertySetEditorControl != null)
                    propertySetEditorControl.SetScrollPosition(ViewModel.ScrollPosition);
            }

            if (this.WebBrowser != null && ViewModel != null)
                this.WebBrowser.DocumentStream = ViewModel.CssEditor.GetStylePreviewMemoryStream(this.ViewModel.SelectedSelector, true, this.PropertySet.Medium);
        }

		private void Control_MouseDown(object sender, MouseButtonEventArgs e)
		{
            var vm = this.DataContext as CssPropertySet;

            if (vm != null)
            {
                // Marking the event handled stops it from bubbling from the header Border to the
                // outer Border, so each click is processed once.
                vm.ViewModel.SelectedMedium = vm.Medium;
            }

            e.Handled = true;
		}

        private void Grid_GotFocus(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CssPropertySet;

            if (ViewModel != null)
                ViewModel.SelectionType = CssEditorSelectionType.Content;

            if (vm != null)
            {
                vm.ViewModel.SelectedMedium = vm.Medium;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only vertical movement is stored; scroll events caused by horizontal-only or size
            // changes carry a zero VerticalChange and are ignored.
            if (ViewModel != null && e.VerticalChange != 0)
                ViewModel.ScrollPosition = e.VerticalOffset;
        }

        void SetRowHeights(double newTopRowHeight)
        {
            // Expects the XAML row layout of header, controls, splitter and preview, and only
            // resizes rows 1 and 3.
            if (mainGrid != null && mainGrid.RowDefinitions.Count == 4)
            {
                RowDefinition controlRow = mainGrid.RowDefinitions[1];
                RowDefinition previewRow = mainGrid.RowDefinitions[3];

                if (controlRow.ActualHeight != newTopRowHeight)
                {
                    // The pixel request becomes star ratios of the space the two rows share: with
                    // 300 and 200 actual pixels and a request of 350, the total is 500 and the
                    // rows become 0.7* and 0.3*. A request of 600 is clamped to 500, giving 1* and
                    // 0*.
                    double totalHeight = controlRow.ActualHeight + previewRow.ActualHeight;
                    if (newTopRowHeight > totalHeight)
                        newTopRowHeight = totalHeight;

                    double previewHeight = totalHeight - newTopRowHeight;

                    System.Windows.GridLengthConverter glc = new System.Windows.GridLengthConverter();
                    double newPartRatio = newTopRowHeight / totalHeight;
                    double previewPartRatio = previewHeight / totalHeight;

                    string newTopHeight = newPartRatio.ToString() + "*";
                    string newPreviewHeight = previewPartRatio.ToString() + "*";

                    controlRow.Height = (GridLength)glc.ConvertFromString(newTopHeight);
                    previewRow.Height = (GridLength)glc.ConvertFromString(newPreviewHeight);
                }
            }
        }

        protected void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Scroll offsets are only applied on load, so changes raised while the panel is shown
            // are ignored here.
            if (e.PropertyName == nameof(CssEditorViewModel.ScrollPosition))
            {
                // Nothing to do
            }
            else if (e.PropertyName == nameof(CssEditorViewModel.PropertyEditorHeight))
            {
                this.SetRowHeights(ViewModel.PropertyEditorHeight);
            }
            else if (e.PropertyName == nameof(CssEditorViewModel.SelectedSelector))
            {
                // Rebuilds the preview for the new selector, still filtered by this panel's
                // medium.
                if (this.WebBrowser != null)
                    this.WebBrowser.DocumentStream = ViewModel.CssEditor.GetStylePreviewMemoryStream(this.ViewModel.SelectedSelector, true, this.PropertySet.Medium);
            }
        }

        private void mediaCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.TryRemoveActiveMedium(this.PropertySet.Medium);
        }

        private void VerticalSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Drag deltas are relative, so the new width is the current width plus the change: for
            // example, 400 plus 12 gives 412. TrySetPanelWidth decides whether to accept it.
            double newWidth = this.propertiesArea.ActualWidth + e.HorizontalChange;

            this.PropertySet.TrySetPanelWidth(newWidth);
        }

        private void VerticalSplitter_KeyDown(object sender, KeyEventArgs e)
        {
            double newWidth = this.propertiesArea.ActualWidth;

            // Arrow keys resize in 15-pixel steps. Marking them handled keeps the key from also
            // moving focus.
            if (e.Key == Key.Right)
            {
                this.PropertySet.TrySetPanelWidth(newWidth + 15);
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                this.PropertySet.TrySetPanelWidth(newWidth - 15);
                e.Handled = true;
            }
        }

        private void controlGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ViewModel != null && this.propertySetEditorControl != null)
            {
                // Writing the editor's height raises PropertyEditorHeight, which calls
                // SetRowHeights again. That call leaves the rows alone when the height already
                // matches.
                this.ViewModel.PropertyEditorHeight = this.propertySetEditorControl.ActualHeight;
            }
        }
    }
}
