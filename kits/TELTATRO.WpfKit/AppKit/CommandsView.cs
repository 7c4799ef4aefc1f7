/*
 * Declares the view commands as Command subclasses that override only MenuTitle and ToolTipText
 * with constant strings. They cover font size and zoom, columns, panes, folder navigation and a
 * set of show/hide toggles. None of them keeps fields, so no on/off state lives in these types,
 * and each toggle's title stays the same whichever way it is set. ViewToggleViewTypeCommand
 * differs here: its title follows IsAdvanced.
 */
namespace TELTATRO.AppKit
{
    public class ViewCollapseAllHeadingsCommand : Command
    {
        public override string MenuTitle => "Collapse All &Headings";

        public override string ToolTipText => "Collapse all headings";
    }

    public class ViewExpandAllTagsCommand : Command
    {
        public override string MenuTitle => "Expand All &Tags";

        public override string ToolTipText => "Expand all tags";
    }

    /// <summary>
    /// Per their tooltips, three font commands reset, shrink or enlarge the text, and
    /// ViewFontScaleSetCommand sets its size. The zoom commands below follow the same reset-free
    /// Decrease/Increase/Set pattern.
    /// </summary>
    public class ViewFontScale100Command : Command
    {
        public override string MenuTitle => "Font Size &100%";

        public override string ToolTipText => "Show the text at its normal size";
    }

    public class ViewFontScaleDecreaseCommand : Command
    {
        public override string MenuTitle => "&Decrease Font Size";

        public override string ToolTipText => "Make the text smaller";
    }

    public class ViewFontScaleIncreaseCommand : Command
    {
        public override string MenuTitle => "&Increase Font Size";

        public override string ToolTipText => "Make the text larger";
    }

    public class ViewFontScaleSetCommand : Command
    {
        public override string MenuTitle => "Font &Size";

        public override string ToolTipText => "Set the text size";
    }

    /// <summary>
    /// Besides "&amp;Conditions...", this is the only title here ending in "...". Both tooltips
    /// describe a choice the user makes: choosing and ordering columns, or selecting conditions.
    /// </summary>
    public class ViewManageColumnsCommand : Command
    {
        public override string MenuTitle => "&Manage Columns...";

        public override string ToolTipText => "Choose and order the columns";
    }

    public class ViewOpenLocalFormattingPaneCommand : Command
    {
        public override string MenuTitle => "&Formatting";

        public override string ToolTipText => "Open the Formatting pane";
    }

    /// <summary>
    /// Zoom &amp;Out and Zoom &amp;In take O and I. ViewScaleSetCommand reuses the title
    /// "&amp;Zoom" of MenuViewScaleCommand.
    /// </summary>
    public class ViewScaleDecreaseCommand : Command
    {
        public override string MenuTitle => "Zoom &Out";

        public override string ToolTipText => "Zoom out";
    }

    public class ViewScaleIncreaseCommand : Command
    {
        public override string MenuTitle => "Zoom &In";

        public override string ToolTipText => "Zoom in";
    }

    public class ViewScaleSetCommand : Command
    {
        public override string MenuTitle => "&Zoom";

        public override string ToolTipText => "Set the zoom";
    }

    public class ViewSelectConditionalExpressionCommand : Command
    {
        public override string MenuTitle => "&Conditions...";

        public override string ToolTipText => "Select the conditions the document is shown with";
    }

    public class ViewToParentFolderCommand : Command
    {
        public override string MenuTitle => "&Up One Level";

        public override string ToolTipText => "Go to the parent folder";
    }

    public class ViewToggleFilesListCommand : Command
    {
        public override string MenuTitle => "Show &Files";

        public override string ToolTipText => "Show or hide the list of files";
    }

    public class ViewToggleFoldersCommand : Command
    {
        public override string MenuTitle => "Show F&olders";

        public override string ToolTipText => "Show or hide the folders";
    }

    /// <summary>
    /// This toggle and ViewToggleIncludeSystemStylesCommand have tooltips that name a single state
    /// ("Hide", "Include"), while every Show toggle's tooltip names both outcomes, show or hide.
    /// </summary>
    public class ViewToggleHideEmptyRulesCommand : Command
    {
        public override string MenuTitle => "&Hide Empty Rules";

        public override string ToolTipText => "Hide the rules that set no property";
    }

    public class ViewToggleIncludeSystemStylesCommand : Command
    {
        public override string MenuTitle => "Include &System Styles";

        public override string ToolTipText => "Include the system styles";
    }

    public class ViewToggleLayoutResizerCommand : Command
    {
        public override string MenuTitle => "Show &Layout Resizer";

        public override string ToolTipText => "Show or hide the layout resizer";
    }

    /// <summary>
    /// Per their tooltips, Show &amp;Blocks and Show S&amp;pans toggle bars, while Show
    /// &amp;Conditions, Show &amp;Spaces and Show &amp;Expand/Collapse toggle marks.
    /// </summary>
    public class ViewToggleShowBlocksCommand : Command
    {
        public override string MenuTitle => "Show &Blocks";

        public override string ToolTipText => "Show or hide the block bars";
    }

    public class ViewToggleShowConditionsCommand : Command
    {
        public override string MenuTitle => "Show &Conditions";

        public override string ToolTipText => "Show or hide the condition marks";
    }

    public class ViewToggleShowExpandCollapseCommand : Command
    {
        public override string MenuTitle => "Show &Expand/Collapse";

        public override string ToolTipText => "Show or hide the expand and collapse marks";
    }

    public class ViewToggleShowHorizontalRulerCommand : Command
    {
        public override string MenuTitle => "Show &Horizontal Ruler";

        public override string ToolTipText => "Show or hide the horizontal ruler";
    }

    /// <summary>
    /// Show &amp;Spaces and Show S&amp;pans keep distinct access keys, S and p, even though both
    /// words start with S.
    /// </summary>
    public class ViewToggleShowSpaceCommand : Command
    {
        public override string MenuTitle => "Show &Spaces";

        public override string ToolTipText => "Show or hide the space marks";
    }

    public class ViewToggleShowSpansCommand : Command
    {
        public override string MenuTitle => "Show S&pans";

        public override string ToolTipText => "Show or hide the span bars";
    }

    public class ViewToggleShowVerticalRulerCommand : Command
    {
        public override string MenuTitle => "Show &Vertical Ruler";

        public override string ToolTipText => "Show or hide the vertical ruler";
    }

    public class ViewWordCountCommand : Command
    {
        public override string MenuTitle => "&Word Count";

        public override string ToolTipText => "Count the words";
    }
}
