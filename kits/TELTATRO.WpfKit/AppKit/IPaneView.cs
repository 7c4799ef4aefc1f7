namespace TELTATRO.AppKit
{
    /// <summary>
    /// A view shown in a pane or as an editor's document: a WPF TELTATRO.WpfKit.PaneView or
    /// EditorView, or a WinForms TELTATRO.AppKit.WinForms.PaneView.
    /// </summary>
    public interface IPaneView
    {
        /// <summary>
        /// The help topic id of the view.
        /// </summary>
        string HelpSystemCSHID { get; set; }

        /// <summary>
        /// Moves the keyboard focus to the view's main control.
        /// </summary>
        void SelectPrimary();
    }

    /// <summary>
    /// The document view of an editor, with the editor it belongs to and its view model.
    /// </summary>
    public interface IEditorView : IPaneView, IResponder
    {
        Editor Editor { get; }

        System.ComponentModel.INotifyPropertyChanged ViewModel { get; }
    }

    /// <summary>
    /// Called by the application on idle so that the view refreshes its state.
    /// </summary>
    public interface IUIUpdateConsumer
    {
        void InitiateUpdate();
    }
}
