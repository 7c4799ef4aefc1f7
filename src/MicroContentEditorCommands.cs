/*
 * Exposes the micro content commands through static properties, each returning Singleton.FromType
 * for one command type, and defines those command types. The command classes here supply only
 * display data: a menu title and a tooltip from S.Get, plus a shortcut key or a checked-state
 * tooltip for some of them. MicroContentFileSelector is a read-only project content explorer for
 * the selection dialog. It blocks copying, deleting, dropping, pasting, renaming and opening,
 * creates read-only nodes, and hands Tab focus back to its WPF host.
 */
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;
using WinForms = System.Windows.Forms;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>Provides easy access to Micro Content commands</summary>
    public static class MicroContentEditorCommands
    {
        /// <summary>Gets the Micro Content New Phrase command</summary>
        public static Command MicroContentNewPhrase
        {
            // Every getter asks Singleton.FromType for its type, so these properties hold no state
            // of their own.
            get { return Singleton.FromType<MicroContentNewPhraseCommand>(); }
        }

        /// <summary>Gets the Micro Content Add Phrase command</summary>
        public static Command MicroContentAddPhrase
        {
            get { return Singleton.FromType<MicroContentAddPhraseCommand>(); }
        }

        /// <summary>Gets the Micro Content Edit Phrase command</summary>
        public static Command MicroContentEditPhrase
        {
            get { return Singleton.FromType<MicroContentEditPhraseCommand>(); }
        }

        /// <summary>Gets the Micro Content Remove Phrase command</summary>
        public static Command MicroContentRemovePhrase
        {
            get { return Singleton.FromType<MicroContentRemovePhraseCommand>(); }
        }

        /// <summary>Gets the Micro Content Link command</summary>
        public static Command MicroContentLink
        {
            get { return Singleton.FromType<MicroContentLinkCommand>(); }
        }

        /// <summary>Gets the Micro Content Unlink command</summary>
        public static Command MicroContentUnlink
        {
            get { return Singleton.FromType<MicroContentUnlinkCommand>(); }
        }

        /// <summary>Gets the Micro Content Remove command</summary>
        public static Command MicroContentRemove
        {
            // The property named MicroContentRemove returns the remove-linked command type.
            get { return Singleton.FromType<MicroContentRemoveLinkedCommand>(); }
        }

        /// <summary>Gets the Micro Content Open Link command</summary>
        public static Command MicroContentOpenLink
        {
            get { return Singleton.FromType<MicroContentOpenLinkCommand>(); }
        }

        /// <summary>Gets the Micro Content Select New Link command</summary>
        public static Command MicroContentSelectNewLink
        {
            get { return Singleton.FromType<MicroContentSelectNewLinkCommand>(); }
        }

        /// <summary>Gets the Micro Content Select Toggle Expand command</summary>
        public static Command MicroContentToggleExpand
        {
            get { return Singleton.FromType<MicroContentToggleExpandCommand>(); }
        }

        /// <summary>
        /// Move up and move down use the general EditMoveUpCommand and EditMoveDownCommand types
        /// rather than micro content types.
        /// </summary>
        public static Command MicroContentEditMoveUp
        {
            get { return Singleton.FromType<EditMoveUpCommand>(); }
        }

        public static Command MicroContentEditMoveDown
        {
            get { return Singleton.FromType<EditMoveDownCommand>(); }
        }

        public static Command MicroContentSortPhrase
        {
            get { return Singleton.FromType<MicroContentToggleSortPhraseCommand>(); }
        }
    }

    /// <summary>Micro Content Edit Phrase command</summary>
    public class MicroContentEditPhraseCommand : Command
    {
        /// <summary>
        /// Titles and tooltips are fetched from S.Get on every property read; nothing is cached.
        /// </summary>
        public override string MenuTitle
        {
            get { return S.Get(145, @"Edit Phrase"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(146, @"Edit the phrase"); }
        }

        /// <summary>
        /// F2 with no modifier keys.
        /// </summary>
        public override WinForms.Keys ShortcutKeys
        {
            get { return WinForms.Keys.F2; }
        }
    }

    /// <summary>Micro Content Make Root Phrase command</summary>
    public class MicroContentMakeRootCommand : Command
    {
        /// <summary>
        /// Of the command classes here, this is the only one without a static accessor in
        /// MicroContentEditorCommands; its menu title and tooltip use two numbers with the same
        /// literal.
        /// </summary>
        public override string MenuTitle
        {
            get { return S.Get(284, @"Set as Main Phrase"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(285, @"Set as Main Phrase"); }
        }
    }

    /// <summary>Micro Content Select Link command</summary>
    public class MicroContentSelectNewLinkCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(147, @"Select New Link"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(148, @"Replace the existing link with a new one"); }
        }
    }

    /// <summary>Micro Content Open Link command</summary>
    public class MicroContentOpenLinkCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(149, @"Open Link"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(150, @"Open the linked file"); }
        }
    }

    /// <summary>Micro Content Link command</summary>
    public class MicroContentLinkCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(151, @"Add Link"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(152, @"Link the phrase to a file"); }
        }
    }

    /// <summary>Micro Content Remove Linked Micro Content command</summary>
    public class MicroContentRemoveLinkedCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(153, @"Remove linked Micro Content"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(154, @"Remove linked Micro Content"); }
        }
    }

    /// <summary>Micro Content Toggle Sort Phrase command</summary>
    public class MicroContentToggleSortPhraseCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(286, @"Sort Phrases"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(287, @"Use alphabetical sorting"); }
        }

        /// <summary>
        /// Supplies the text for the checked state: the unchecked tooltip names alphabetical
        /// sorting and the checked one names custom sorting.
        /// </summary>
        public override string CheckedToolTipText
        {
            get { return S.Get(288, @"Use custom sorting"); }
        }
    }

    /// <summary>Micro Content Toggle Expand command</summary>
    public class MicroContentToggleExpandCommand : TreeToggleExpandCommand
    {
    }

    /// <summary>Micro Content Unlink command</summary>
    public class MicroContentUnlinkCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(155, @"Remove Link/Convert to Text"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(156, @"Remove the link and convert content to text"); }
        }
    }

    /// <summary>Micro Content Remove Phrase command</summary>
    public class MicroContentRemovePhraseCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(157, @"Delete Phrase"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(158, @"Delete the phrase"); }
        }

        public override WinForms.Keys ShortcutKeys
        {
            // Delete with no modifier keys.
            get { return WinForms.Keys.Delete; }
        }
    }

    /// <summary>Micro Content Add Alternative Phrase command</summary>
    public class MicroContentAddPhraseCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(159, @"Add Alternate Phrase"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(160, @"Add an alternative phrase"); }
        }
    }

    /// <summary>Micro Content New Phrase command</summary>
    public class MicroContentNewPhraseCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(161, @"Add Phrase"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(162, @"Add a phrase"); }
        }

        public override WinForms.Keys ShortcutKeys
        {
            // The flags combine into Ctrl+Shift+N.
            get { return WinForms.Keys.N | WinForms.Keys.Shift | WinForms.Keys.Control; }
        }
    }

    /// <summary>The content selector in the Micro Content selection dialog</summary>
    public class MicroContentFileSelector : TELTATRO.CatapultContentExplorerKit.CatapultContentExplorer
    {
        /// <summary>Creates a new <see cref="MicroContentFileSelector"/> instance</summary>
        /// <param name="project">The project to display</param>
        public MicroContentFileSelector(CatapultProjectKit.CatapultProject project)
            : base(project)
        {
            // Every editing operation of the base explorer is switched off, so the tree can only
            // be browsed and selected in.
            this.AllowCopy = false;
            this.AllowDelete = false;
            this.AllowDrop = false;
            this.AllowPaste = false;
            this.AllowRename = false;
        }

        /// <summary>
        /// Always false, so a selection cannot be opened from this explorer.
        /// </summary>
        public override bool AllowOpenSelection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The WPF host that wraps this control; while it is null, Tab is left to the base
        /// handling.
        /// </summary>
        public WpfKit.WindowsFormsHostWrapper ParentWindowsFormsHost { get; set; }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // Masking with Keys.KeyCode drops the modifier bits, so both Tab and Shift+Tab match.
            // The Shift state is read from Control.ModifierKeys: Shift+Tab asks the host for
            // Previous and plain Tab for Next. If the host moves focus, the key is consumed by
            // returning true; otherwise base processing continues.
            if ((keyData & WinForms.Keys.KeyCode) == WinForms.Keys.Tab && ParentWindowsFormsHost != null)
            {
                var shift = (WinForms.Control.ModifierKeys & WinForms.Keys.Shift) == WinForms.Keys.Shift;
                if (ParentWindowsFormsHost.MoveFocus(new System.Windows.Input.TraversalRequest(shift ? System.Windows.Input.FocusNavigationDirection.Previous : System.Windows.Input.FocusNavigationDirection.Next)))
                {
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override FileBrowserKit.FileBrowserNode CreateFileBrowserNode1(FileBrowserKit.FileBrowserNode parent, IUrl el)
        {
            // A null parent marks the root, which gets a read-only content folder node. Entries
            // below it become read-only folder nodes when Rfs reports an existing directory, and
            // read-only leaf nodes otherwise.
            if (parent == null)
            {
                return new TELTATRO.CatapultContentExplorerKit.ReadOnlyContentFolderFileBrowserNode();
            }
            else if (Rfs.DoesDirectoryExist(el))
            {
                return new TELTATRO.CatapultContentExplorerKit.ReadOnlyFolderFileBrowserNode();
            }
            else
            {
                return new TELTATRO.CatapultContentExplorerKit.ReadOnlyLeafFileBrowserNode();
            }
        }
    }
}
