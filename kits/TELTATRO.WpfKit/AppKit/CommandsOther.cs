/*
 * Declares the remaining command types, grouped by name prefix: file, format, insert, menu,
 * navigation, text, find-in-files and tree. Each is a Command subclass that overrides only
 * MenuTitle and ToolTipText with fixed strings. Because they keep no fields, one instance of a
 * type serves every control that shows it. The implicit parameterless constructor lets each type
 * be created through CommonViewModel.GetControlData<TCommand, TItemData>. The texts are all that
 * sets the types apart here, so types that share a text, such as the two variable-insert commands,
 * stay distinct only by type.
 */
namespace TELTATRO.AppKit
{
    public class FileLocateInExplorerCommand : Command
    {
        public override string MenuTitle => "Locate in &Explorer";

        public override string ToolTipText => "Show the file in the file explorer";
    }

    public class FileLocateInTocCommand : Command
    {
        public override string MenuTitle => "Locate in &TOC";

        public override string ToolTipText => "Show the file in the table of contents";
    }

    public class FileSaveCommand : Command
    {
        public override string MenuTitle => "&Save";

        public override string ToolTipText => "Save the document";
    }

    public class FormatCreateStyleClassCommand : Command
    {
        public override string MenuTitle => "Create Style &Class...";

        public override string ToolTipText => "Create a style class from the selection";
    }

    public class FormatCreateStyleIDCommand : Command
    {
        public override string MenuTitle => "Create Style &ID...";

        public override string ToolTipText => "Create a style ID from the selection";
    }

    /// <summary>
    /// Its ToolTipText equals that of TextVariableInsertCommand, and its title differs only by the
    /// "Insert " prefix, so menus built from either type read alike.
    /// </summary>
    public class InsertVariableCommand : Command
    {
        public override string MenuTitle => "Insert &Variable...";

        public override string ToolTipText => "Insert a variable";
    }

    public class MenuInsertCharacterCommand : Command
    {
        public override string MenuTitle => "&Character";

        public override string ToolTipText => "Insert a character";
    }

    /// <summary>
    /// Its title "&amp;Zoom" is the same as ViewScaleSetCommand's, and its tooltip repeats the
    /// title without the '&amp;'.
    /// </summary>
    public class MenuViewScaleCommand : Command
    {
        public override string MenuTitle => "&Zoom";

        public override string ToolTipText => "Zoom";
    }

    public class MenuViewSelectMediumCommand : Command
    {
        public override string MenuTitle => "&Medium";

        public override string ToolTipText => "Select the medium";
    }

    public class MenuViewShowCommand : Command
    {
        public override string MenuTitle => "&Show";

        public override string ToolTipText => "Show or hide marks";
    }

    /// <summary>
    /// Shares its ToolTipText with ProjectViewTargetOutputCommand. Only the titles differ: "View
    /// &amp;Output" here against "&amp;View Output" there.
    /// </summary>
    public class MenuViewTargetOutputCommand : Command
    {
        public override string MenuTitle => "View &Output";

        public override string ToolTipText => "View the output of the target";
    }

    /// <summary>
    /// The four page-moving commands take F, L, N and P as access keys, each the first letter of
    /// its title.
    /// </summary>
    public class NavigateFirstPageCommand : Command
    {
        public override string MenuTitle => "&First Page";

        public override string ToolTipText => "Go to the first page";
    }

    public class NavigateLastPageCommand : Command
    {
        public override string MenuTitle => "&Last Page";

        public override string ToolTipText => "Go to the last page";
    }

    public class NavigateNextPageCommand : Command
    {
        public override string MenuTitle => "&Next Page";

        public override string ToolTipText => "Go to the next page";
    }

    /// <summary>
    /// NavigatePageCountCommand and NavigatePageIndexCommand name values rather than actions. Their
    /// titles have no '&amp;', and their tooltips describe a number: the page count and the current
    /// page.
    /// </summary>
    public class NavigatePageCountCommand : Command
    {
        public override string MenuTitle => "Page Count";

        public override string ToolTipText => "The number of pages";
    }

    public class NavigatePageIndexCommand : Command
    {
        public override string MenuTitle => "Page";

        public override string ToolTipText => "The current page";
    }

    public class NavigatePreviousPageCommand : Command
    {
        public override string MenuTitle => "&Previous Page";

        public override string ToolTipText => "Go to the previous page";
    }

    public class RunAnalysisCommand : Command
    {
        public override string MenuTitle => "&Analyze";

        public override string ToolTipText => "Run the text analysis";
    }

    public class ShowVariablesCommand : Command
    {
        public override string MenuTitle => "Show &Variables";

        public override string ToolTipText => "Show the variables";
    }

    /// <summary>
    /// All four Text insert commands end in "..." and follow the tooltip pattern "Insert a/an X",
    /// where the image command takes "an".
    /// </summary>
    public class TextCrossReferenceInsertCommand : Command
    {
        public override string MenuTitle => "Cross-&Reference...";

        public override string ToolTipText => "Insert a cross-reference";
    }

    public class TextHyperlinkInsertCommand : Command
    {
        public override string MenuTitle => "&Hyperlink...";

        public override string ToolTipText => "Insert a hyperlink";
    }

    public class TextImageInsertCommand : Command
    {
        public override string MenuTitle => "&Image...";

        public override string ToolTipText => "Insert an image";
    }

    public class TextSnippetInsertCommand : Command
    {
        public override string MenuTitle => "&Snippet...";

        public override string ToolTipText => "Insert a snippet";
    }

    public class TextVariableInsertCommand : Command
    {
        public override string MenuTitle => "&Variable...";

        public override string ToolTipText => "Insert a variable";
    }

    /// <summary>
    /// The three find-in-files commands take N, P and R, each the first letter of the word that
    /// sets the command apart: Next, Previous, Replace.
    /// </summary>
    public class ToolsFindNextInFilesCommand : Command
    {
        public override string MenuTitle => "Find &Next in Files";

        public override string ToolTipText => "Find the next match in the files";
    }

    public class ToolsFindPreviousInFilesCommand : Command
    {
        public override string MenuTitle => "Find &Previous in Files";

        public override string ToolTipText => "Find the previous match in the files";
    }

    public class ToolsReplaceNextInFilesCommand : Command
    {
        public override string MenuTitle => "&Replace Next in Files";

        public override string ToolTipText => "Replace the next match in the files";
    }

    /// <summary>
    /// Per their tooltips, TreeCollapseAllCommand and TreeExpandAllCommand apply to all nodes,
    /// while the two toggle types apply to one node. The deep toggle also reaches every node below
    /// that one.
    /// </summary>
    public class TreeCollapseAllCommand : Command
    {
        public override string MenuTitle => "&Collapse All";

        public override string ToolTipText => "Collapse all nodes";
    }

    public class TreeExpandAllCommand : Command
    {
        public override string MenuTitle => "&Expand All";

        public override string ToolTipText => "Expand all nodes";
    }

    /// <summary>
    /// E&amp;xpand/Collapse takes x and the deep variant takes A, so E and C remain with
    /// &amp;Expand All and &amp;Collapse All.
    /// </summary>
    public class TreeToggleExpandCommand : Command
    {
        public override string MenuTitle => "E&xpand/Collapse";

        public override string ToolTipText => "Expand or collapse the node";
    }

    public class TreeToggleExpandDeepCommand : Command
    {
        public override string MenuTitle => "Expand/Collapse &All Levels";

        public override string ToolTipText => "Expand or collapse the node and all nodes below it";
    }
}
