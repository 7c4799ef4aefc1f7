using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// Opens a file in its editor (handled by the application).
    /// </summary>
    public class FileOpenThisFileCommand : Command
    {
        public FileOpenThisFileCommand(IUrl url)
        {
            Url = url;
        }

        public IUrl Url { get; }

        public override string MenuTitle => "&Open " + (Url != null ? Url.Name : "File");

        public override string ToolTipText => "Open the file in its editor";
    }

    /// <summary>
    /// Views the output of a target in a browser the user picks (the argument).
    /// </summary>
    public class ProjectViewTargetOutputWithBrowserCommand : ProjectViewTargetOutputCommand
    {
        /// <summary>
        /// True when the command comes from the builds window.
        /// </summary>
        public bool IsFromBuildWindow { get; set; }

        public override string MenuTitle => "View Output &With...";

        public override string ToolTipText => "View the output of the target in a browser";
    }

    /// <summary>
    /// Shows or hides a column of a list; its title is the column's header.
    /// </summary>
    public class ViewToggleShowColumnCommand : Command
    {
        private readonly string _header;

        public ViewToggleShowColumnCommand(string header)
        {
            _header = header;
        }

        public override string MenuTitle => _header;

        public override string ToolTipText => "Show or hide the column " + _header;
    }

    /// <summary>
    /// Switches between the basic and the advanced view; the title names the view it switches to.
    /// </summary>
    public class ViewToggleViewTypeCommand : Command
    {
        /// <summary>
        /// True while the advanced view is shown.
        /// </summary>
        public bool IsAdvanced { get; set; }

        public override string MenuTitle => IsAdvanced ? "&Basic View" : "&Advanced View";

        public override string ToolTipText => IsAdvanced ? "Show the basic properties only" : "Show all properties";
    }
}
