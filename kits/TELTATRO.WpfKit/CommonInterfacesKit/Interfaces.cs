using System.Collections.Generic;

using TELTATRO.AppKit;

namespace TELTATRO.CommonInterfacesKit
{
    /// <summary>
    /// An open project as the project tools see it.
    /// </summary>
    public interface IProject
    {
    }

    /// <summary>
    /// A pane that follows the open project: told when one opens and when it closes.
    /// </summary>
    public interface IProjectTool
    {
        void OpenTool(IProject project);

        void CloseTool();
    }

    /// <summary>
    /// Told when the project of an editor is closed.
    /// </summary>
    public interface IProjectClosedEventSink
    {
        void OnProjectClosed(Editor editor);
    }

    /// <summary>
    /// Offers the stylesheets of the documents; the text analysis is handed one and calls nothing on it.
    /// </summary>
    public interface IStylesheetProvider
    {
    }

    /// <summary>
    /// Copies files an editor refers to into the project.
    /// </summary>
    public interface ICopyController
    {
    }

    /// <summary>
    /// The view model of the language skin editor.
    /// </summary>
    public interface ILanguageSkinViewModel
    {
    }

    /// <summary>
    /// A style property shown in a property grid; Type names its editor ("color", "font", ...), which sets Value.
    /// </summary>
    public interface IStyleProperty
    {
        string Type { get; }

        string Value { get; set; }
    }

    /// <summary>
    /// A node of a tree view model.
    /// </summary>
    public interface ITreeNode
    {
        ITreeNode IParentNode { get; }

        IEnumerable<ITreeNode> INodes { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }
    }
}
