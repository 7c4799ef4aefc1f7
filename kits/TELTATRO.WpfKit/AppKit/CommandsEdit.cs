/*
 * Defines the edit commands as subclasses of Command that each fix two texts: MenuTitle, the label
 * with an '&' before its access-key letter, and ToolTipText, the longer hint. None holds state or
 * overrides anything else, so one instance per type can back every control that shows it. With
 * only the implicit parameterless constructor, each type meets the new() constraint of
 * CommonViewModel.GetControlData, which pairs it with a control id and caches that pair per id.
 */
namespace TELTATRO.AppKit
{
    public class EditAddCommentCommand : Command
    {
        public override string MenuTitle => "Add &Comment";

        public override string ToolTipText => "Add a comment";
    }

    public class EditClearSettingsCommand : Command
    {
        public override string MenuTitle => "C&lear Settings";

        public override string ToolTipText => "Clear the settings of the medium";
    }

    public class EditCopyCommand : Command
    {
        public override string MenuTitle => "&Copy";

        public override string ToolTipText => "Copy the selection to the clipboard";
    }

    public class EditCutCommand : Command
    {
        public override string MenuTitle => "Cu&t";

        public override string ToolTipText => "Cut the selection to the clipboard";
    }

    public class EditDeleteCommand : Command
    {
        public override string MenuTitle => "&Delete";

        public override string ToolTipText => "Delete the selection";
    }

    /// <summary>
    /// Four commands concern a medium: New, Rename, Delete and Clear Settings. Only the New and
    /// Rename titles end in "...", while Delete Medium and Clear Settings carry plain titles.
    /// </summary>
    public class EditDeleteMediumCommand : Command
    {
        public override string MenuTitle => "Delete &Medium";

        public override string ToolTipText => "Delete the medium";
    }

    public class EditMoveDownCommand : Command
    {
        public override string MenuTitle => "Move Do&wn";

        public override string ToolTipText => "Move the selection down";
    }

    public class EditMoveUpCommand : Command
    {
        public override string MenuTitle => "Move &Up";

        public override string ToolTipText => "Move the selection up";
    }

    /// <summary>
    /// A title ending in "..." follows the Windows convention for a command that asks for more
    /// input before it acts. All three New commands here (variable, medium, selector) use it.
    /// </summary>
    public class EditNewCssVariableCommand : Command
    {
        public override string MenuTitle => "New &Variable...";

        public override string ToolTipText => "Add a new CSS variable";
    }

    public class EditNewMediumCommand : Command
    {
        public override string MenuTitle => "New &Medium...";

        public override string ToolTipText => "Add a new medium";
    }

    public class EditNewSelectorCommand : Command
    {
        public override string MenuTitle => "New &Selector...";

        public override string ToolTipText => "Add a new selector";
    }

    public class EditNodeSelectParentCommand : Command
    {
        public override string MenuTitle => "Select &Parent";

        public override string ToolTipText => "Select the parent element";
    }

    public class EditPasteCommand : Command
    {
        public override string MenuTitle => "&Paste";

        public override string ToolTipText => "Paste from the clipboard";
    }

    public class EditPropertiesCommand : Command
    {
        public override string MenuTitle => "P&roperties...";

        public override string ToolTipText => "Show the properties";
    }

    public class EditRedoCommand : Command
    {
        public override string MenuTitle => "&Redo";

        public override string ToolTipText => "Redo the last undone change";
    }

    /// <summary>
    /// Redo takes R and Undo takes U, while Rename takes n and Rename Medium takes e, so these four
    /// keep distinct access keys among themselves.
    /// </summary>
    public class EditRenameCommand : Command
    {
        public override string MenuTitle => "Re&name";

        public override string ToolTipText => "Rename the selection";
    }

    public class EditRenameMediumCommand : Command
    {
        public override string MenuTitle => "Rename M&edium...";

        public override string ToolTipText => "Rename the medium";
    }

    public class EditUndoCommand : Command
    {
        public override string MenuTitle => "&Undo";

        public override string ToolTipText => "Undo the last change";
    }
}
