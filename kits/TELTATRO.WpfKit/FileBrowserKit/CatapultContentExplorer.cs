/*
 * Shows a folder tree and a file list for a folder on disk, by default the project's content
 * folder, and reports selections through events. A caller constructs it, then calls Init to lay
 * out the controls, hook the events and set the root, and then calls Run to read the folder tree
 * from disk. The file list is read from disk again each time a tree node is selected, and only
 * files matching Filter are shown. Each node is a FileBrowserNode carrying its Url, and subclasses
 * can supply their own node type. As a responder it handles commands that hide either pane or move
 * to the parent folder, and it names the application as its next responder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserApi;
using TELTATRO.FileBrowserKit;
using Application = TELTATRO.AppKit.Application;

namespace TELTATRO.FileBrowserApi
{
    /// <summary>A tool bar of a file browser, found by name in its ToolStrips.</summary>
    public class CustomToolStrip : ToolStrip
    {
    }
}

namespace TELTATRO.FileBrowserKit
{
    /// <summary>A folder or file of a file browser.</summary>
    public class FileBrowserNode : TreeNode
    {
        /// <summary>
        /// The absolute location of the folder or file; folder urls built by AddFolders end in '/'.
        /// </summary>
        public IUrl Url { get; set; }
    }
}

namespace TELTATRO.CatapultContentExplorerKit
{
    /// <summary>
    /// A browser of the project's folders (a tree) and files (a list, filtered by <see cref="Filter"/>).
    /// Selecting a file raises FileSelected, a folder FolderSelected; double clicking a file raises
    /// FileDoubleClicked, and opens it in its editor when <see cref="AllowOpenSelection"/>.
    /// </summary>
    public class CatapultContentExplorer : UserControl, IResponder, IResponderController
    {
        private readonly SplitContainer _split = new SplitContainer { Dock = DockStyle.Fill };
        private readonly TreeView _folders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView _files = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false, HideSelection = false };
        /// <summary>
        /// The folder the tree starts at, set by Init; when it is null, Run leaves the tree empty.
        /// </summary>
        private IUrl _root;

        public CatapultContentExplorer(CatapultProject project)
        {
            Project = project;
        }

        public event EventHandler FileSelected;

        public event EventHandler FolderSelected;

        public event EventHandler FileDoubleClicked;

        public CatapultProject Project { get; }

        public bool AllowCopy { get; set; } = true;

        public bool AllowDelete { get; set; } = true;

        public bool AllowPaste { get; set; } = true;

        public bool AllowRename { get; set; } = true;

        public virtual bool AllowOpenSelection => true;

        /// <summary>
        /// The tool bars by name; Init adds the one named "Standard", docked at the top.
        /// </summary>
        public Dictionary<string, CustomToolStrip> ToolStrips { get; } = new Dictionary<string, CustomToolStrip>();

        /// <summary>The patterns of the files listed, e.g. "*.htm;*.html"; null lists all.</summary>
        public string Filter { get; set; }

        /// <summary>The file selected in the list; null when none is.</summary>
        public IUrl SelectedFile => (_files.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as FileBrowserNode)?.Url;

        /// <summary>
        /// Null when no node is selected or the selected node is not a FileBrowserNode.
        /// </summary>
        public IUrl SelectedFolder => (_folders.SelectedNode as FileBrowserNode)?.Url;

        /// <summary>Builds the browser on <paramref name="rootFolder"/> (the project's content folder when null); <paramref name="showFiles"/> shows the file list.</summary>
        public void Init(IUrl rootFolder, IUrl selection, bool showFiles)
        {
            // The root can still be null when no folder is given and the Project or its
            // ContentFolder is null.
            _root = rootFolder ?? Project?.ContentFolder;
            var standard = new CustomToolStrip { Dock = DockStyle.Top };
            ToolStrips["Standard"] = standard;
            _split.Panel1.Controls.Add(_folders);
            _split.Panel2.Controls.Add(_files);
            // With showFiles false only the folder tree is visible, but the list is still filled
            // on each folder selection.
            _split.Panel2Collapsed = !showFiles;
            Controls.Add(_split);
            Controls.Add(standard);
            // Selecting a folder refills the file list before FolderSelected is raised, so
            // handlers already see the new list.
            _folders.AfterSelect += (sender, e) => { ListFiles(); FolderSelected?.Invoke(this, EventArgs.Empty); };
            _files.SelectedIndexChanged += (sender, e) => FileSelected?.Invoke(this, EventArgs.Empty);
            _files.DoubleClick += (sender, e) => OnFileDoubleClicked();
            if (selection != null)
            {
                Select(selection);
            }
        }

        /// <summary>Fills the folder tree.</summary>
        public void Run()
        {
            _folders.Nodes.Clear();
            if (_root == null)
            {
                return;
            }
            FileBrowserNode root = NewNode(null, _root.ToUrl().ToFolder());
            _folders.Nodes.Add(root);
            // The whole folder tree below the root is read from disk at once, recursively.
            AddFolders(root);
            root.Expand();
            // Selecting the root fires AfterSelect, which lists the root's files and raises
            // FolderSelected.
            _folders.SelectedNode = root;
        }

        /// <summary>Selects the folder of <paramref name="url"/> and the file itself when it is listed.</summary>
        public bool Select(IUrl url)
        {
            Url absolute = url.ToUrl().ToPathOnly();
            // Reducing the url to its path and making it absolute against the root lets a
            // root-relative url such as "Topics/a.htm" be found as well.
            absolute.MakeAbsolute(_root);
            // The last matching node in the depth-first walk is the deepest one. For
            // root/Topics/a.htm, both root/ and root/Topics/ are prefixes, and root/Topics/ comes
            // later.
            FileBrowserNode folder = AllFolders(_folders.Nodes).LastOrDefault(n => n.Url.IsPrefixOf(absolute));
            if (folder == null)
            {
                // False when the url lies outside the tree, including when Run has not yet filled
                // it.
                return false;
            }
            // Setting SelectedNode to a different node fires AfterSelect, which refills the list
            // that the file lookup below searches.
            _folders.SelectedNode = folder;
            // File urls are compared ignoring case. When no listed file matches (the url is a
            // folder or is filtered out), only the folder is selected and true is still returned.
            ListViewItem item = _files.Items.Cast<ListViewItem>().FirstOrDefault(i => ((FileBrowserNode)i.Tag).Url.EqualsPlainNoCase(absolute));
            if (item != null)
            {
                item.Selected = true;
            }
            return true;
        }

        public IResponder GetNextResponder() => Application.Shared;

        public IResponder GetFirstResponder() => this;

        /// <summary>
        /// Each handled command works in two phases: during cc.InUpdate only Enabled or Checked is
        /// set, and otherwise the action also runs.
        /// </summary>
        public bool OnCommand(CommandContext cc)
        {
            if (cc.Command is ViewToggleFoldersCommand)
            {
                return Toggle(cc, () => _split.Panel1Collapsed, v => _split.Panel1Collapsed = v);
            }
            if (cc.Command is ViewToggleFilesListCommand)
            {
                return Toggle(cc, () => _split.Panel2Collapsed, v => _split.Panel2Collapsed = v);
            }
            if (cc.Command is ViewToParentFolderCommand)
            {
                // Enabled only when the selected node has a parent, so the root cannot move up.
                cc.Enabled = _folders.SelectedNode?.Parent != null;
                if (!cc.InUpdate && cc.Enabled)
                {
                    _folders.SelectedNode = _folders.SelectedNode.Parent;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subclasses can override this to return a FileBrowserNode subtype; NewNode sets Url and
        /// Text afterwards, so an override does not need to.
        /// </summary>
        protected virtual FileBrowserNode CreateFileBrowserNode1(FileBrowserNode parent, IUrl el)
        {
            return new FileBrowserNode();
        }

        private bool Toggle(CommandContext cc, Func<bool> collapsed, Action<bool> setCollapsed)
        {
            // One of the two panes stays shown.
            cc.Enabled = collapsed() || !(_split.Panel1Collapsed || _split.Panel2Collapsed);
            // Checked means the pane is shown. For example, with the tree hidden, the tree's
            // toggle is enabled and unchecked, while the list's toggle is disabled because hiding
            // it would leave nothing shown.
            cc.Checked = !collapsed();
            if (!cc.InUpdate && cc.Enabled)
            {
                setCollapsed(!collapsed());
            }
            return true;
        }

        private FileBrowserNode NewNode(FileBrowserNode parent, IUrl url)
        {
            FileBrowserNode node = CreateFileBrowserNode1(parent, url);
            node.Url = url;
            // The root shows its full file-system path and every other node shows only its Name.
            node.Text = parent == null ? url.ToUrl().ToFileSystemPath() : url.Name;
            return node;
        }

        private void AddFolders(FileBrowserNode folder)
        {
            // The entries are sorted ignoring case in the current culture, so the order does not
            // depend on the order the file system returns. Exceptions from reading a folder are
            // not caught here and pass out of Run.
            foreach (string path in Directory.GetDirectories(folder.Url.ToFileSystemPath()).OrderBy(p => p, StringComparer.CurrentCultureIgnoreCase))
            {
                // The child url is built relative to its parent with a trailing '/', e.g. parent
                // root/ and directory Topics give root/Topics/.
                FileBrowserNode node = NewNode(folder, new Url(folder.Url, Path.GetFileName(path) + "/"));
                folder.Nodes.Add(node);
                AddFolders(node);
            }
        }

        private static IEnumerable<FileBrowserNode> AllFolders(TreeNodeCollection nodes)
        {
            foreach (FileBrowserNode node in nodes)
            {
                yield return node;
                // Parents are yielded before their children, which is what lets the LastOrDefault
                // in Select pick the deepest match.
                foreach (FileBrowserNode child in AllFolders(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        private void ListFiles()
        {
            _files.Items.Clear();
            var folder = _folders.SelectedNode as FileBrowserNode;
            if (folder == null)
            {
                return;
            }
            // Filter is turned into an extension list once per listing; a null Filter lists every
            // file.
            string extensions = Filter == null ? null : Url.PatternListToExtensionList(Filter);
            foreach (string path in Directory.GetFiles(folder.Url.ToFileSystemPath()).OrderBy(p => p, StringComparer.CurrentCultureIgnoreCase))
            {
                var url = new Url(folder.Url, Path.GetFileName(path));
                if (extensions == null || url.HasExtensionIn(extensions))
                {
                    FileBrowserNode leaf = NewNode(folder, url);
                    // The tag holds the node, which SelectedFile and Select read back.
                    _files.Items.Add(new ListViewItem(leaf.Text) { Tag = leaf });
                }
            }
        }

        private void OnFileDoubleClicked()
        {
            IUrl file = SelectedFile;
            // Nothing happens when no file is selected.
            if (file == null)
            {
                return;
            }
            // FileDoubleClicked is raised before the file is opened, and the file is opened only
            // if AllowOpenSelection is true, which subclasses can override.
            FileDoubleClicked?.Invoke(this, EventArgs.Empty);
            if (AllowOpenSelection)
            {
                // Nothing is opened when Application.Shared is null.
                Application.Shared?.OpenEditorForUrl(file);
            }
        }
    }

    /// <summary>The root (the content folder) of a read-only browser.</summary>
    public class ReadOnlyContentFolderFileBrowserNode : FileBrowserNode
    {
    }

    /// <summary>A folder of a read-only browser.</summary>
    public class ReadOnlyFolderFileBrowserNode : FileBrowserNode
    {
    }

    /// <summary>A file of a read-only browser.</summary>
    public class ReadOnlyLeafFileBrowserNode : FileBrowserNode
    {
    }
}
