using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;

namespace TELTATRO.App
{
    /// <summary>
    /// The main window: the menus, the open editors in tabs and the side panes by name.
    /// WPF views are hosted in an ElementHost, WinForms panes directly, a WinForms editor with its view inside it.
    /// </summary>
    internal class MainWindow : Form
    {
        private readonly TELTATRO.AppKit.Application _application;
        private readonly TabControl _editorTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl _paneTabs = new TabControl { Dock = DockStyle.Fill };

        public MainWindow(TELTATRO.AppKit.Application application)
        {
            _application = application;
            Text = "TELTATRO";
            Width = 1280;
            Height = 800;

            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 900 };
            split.Panel1.Controls.Add(_editorTabs);
            split.Panel2.Controls.Add(_paneTabs);
            Controls.Add(split);
            Controls.Add(NewMenu());

            _application.EditorOpened += (sender, e) => AddEditorTab(e.Editor);
            _application.EditorActivated += (sender, e) => SelectEditorTab(e.Editor);
            _application.EditorClosed += (sender, e) => RemoveEditorTab(e.Editor);
            _editorTabs.SelectedIndexChanged += (sender, e) => (_editorTabs.SelectedTab?.Tag as Editor)?.BringEditorToFront(false);
            // a right-click on a pane's tab reaches the tab control: it shows that pane's menu
            _paneTabs.MouseUp += (sender, e) =>
            {
                for (int i = 0; i < _paneTabs.TabCount; i++)
                {
                    if (e.Button == MouseButtons.Right && _paneTabs.GetTabRect(i).Contains(e.Location))
                    {
                        _paneTabs.TabPages[i].ContextMenuStrip?.Show(_paneTabs, e.Location);
                    }
                }
            };
            System.Windows.Forms.Application.Idle += OnIdle;
        }

        /// <summary>
        /// Gives the context menu of each pane tab (CatapultWpfPaneController, once joined).
        /// </summary>
        public WpfPaneController PaneController { get; set; }

        /// <summary>
        /// Shows <paramref name="view"/> as the side pane <paramref name="pane"/>; a pane that listens
        /// to the file system hears of the changes in the project folder.
        /// </summary>
        public void ShowPane(Pane pane, IPaneView view)
        {
            pane.View = view;
            var page = new TabPage(pane.Title ?? pane.Name) { Tag = view, Name = pane.Name };
            page.Controls.Add(Host(view));
            if (PaneController != null)
            {
                page.ContextMenuStrip = PaneController.NewContextMenuStrip(pane);
            }
            _paneTabs.TabPages.Add(page);
            if (view is IFileSystemEventListener listener)
            {
                _application.AddFileSystemListener(listener);
            }
            if (view is IProjectClosedEventSink sink)
            {
                _application.AddProjectClosedSink(sink);
            }
        }

        /// <summary>
        /// Shows the command of <paramref name="control"/> (control data of the ribbon, which has no XAML) in the top menu
        /// <paramref name="menuTitle"/>, routed to <paramref name="responder"/>.
        /// </summary>
        public void AddMenuCommand(string menuTitle, ControlData control, IResponder responder)
        {
            var menu = MainMenuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == menuTitle);
            if (menu == null)
            {
                menu = new ToolStripMenuItem(menuTitle);
                MainMenuStrip.Items.Add(menu);
            }
            control.Command.AddTo(responder, menu.DropDown);
        }

        private MenuStrip NewMenu()
        {
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&File");
            new FileSaveCommand().AddTo(_application, file.DropDown);
            new EditPropertiesCommand().AddTo(_application, file.DropDown);
            var edit = new ToolStripMenuItem("&Edit");
            new EditUndoCommand().AddTo(_application, edit.DropDown);
            new EditRedoCommand().AddTo(_application, edit.DropDown);
            edit.DropDownItems.Add(new ToolStripSeparator());
            var findReplace = new ToolStripMenuItem("&Find and Replace...", null, (sender, e) => ShowFindReplace()) { ShortcutKeys = Keys.Control | Keys.F };
            edit.DropDownItems.Add(findReplace);
            menu.Items.Add(file);
            menu.Items.Add(edit);
            menu.Items.Add(NewMetaTagsMenu());
            menu.Items.Add(NewMicroContentMenu());
            MainMenuStrip = menu;
            return menu;
        }

        private FindReplaceDialog _findReplace;

        /// <summary>
        /// Find and Replace searches the active editor.
        /// </summary>
        private void ShowFindReplace()
        {
            _findReplace = _findReplace ?? new FindReplaceDialog(() => (_editorTabs.SelectedTab?.Tag as Editor)?.GetFindAndReplaceable());
            _findReplace.Show(this);
            _findReplace.Activate();
        }

        /// <summary>
        /// The meta tag editors' commands (MetaTagsEditorCommands, the variables, expand and collapse, and beside them the
        /// skin editor's window position), for the editor or page in front; Insert Variable inserts at the caret of the text
        /// box the user works in.
        /// </summary>
        private ToolStripMenuItem NewMetaTagsMenu()
        {
            var meta = new ToolStripMenuItem("&Meta Tags");
            foreach (Command command in new[] { MetaTagsEditorCommands.MetaTagTextNew, MetaTagsEditorCommands.MetaTagEnumCustomNew,
                MetaTagsEditorCommands.MetaTagEnumUrlNew, MetaTagsEditorCommands.MetaTagCustomTextNew, MetaTagsEditorCommands.MetaTagFileTagSetsDialog,
                MetaTagsEditorCommands.MetaTagDelete, MetaTagsEditorCommands.MetaTagEnumNew, MetaTagsEditorCommands.MetaTagEnumDelete,
                new ShowVariablesCommand(), new TreeExpandAllCommand(), new TreeCollapseAllCommand(),
                new VerticalWindowPositionCommand(), new HorizontalWindowPositionCommand() })
            {
                command.AddTo(_application, meta.DropDown);
            }
            meta.DropDownItems.Add(new InsertVariableCommand().MenuTitle, null, (sender, e) =>
            {
                if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox box)
                {
                    CommandRouter.TryInvokeWithArgument(_application, sender, new InsertVariableCommand(), null, box);
                }
            });
            return meta;
        }

        /// <summary>
        /// The micro content editor's commands (its tree's context menu, and sort, move and show conditions, which no menu of
        /// its own carries), for the editor in front.
        /// </summary>
        private ToolStripMenuItem NewMicroContentMenu()
        {
            var microContent = new ToolStripMenuItem("M&icro Content");
            foreach (Command command in new[] { MicroContentEditorCommands.MicroContentNewPhrase, MicroContentEditorCommands.MicroContentAddPhrase,
                MicroContentEditorCommands.MicroContentEditPhrase, MicroContentEditorCommands.MicroContentRemovePhrase, new MicroContentMakeRootCommand(),
                MicroContentEditorCommands.MicroContentSortPhrase, MicroContentEditorCommands.MicroContentEditMoveUp, MicroContentEditorCommands.MicroContentEditMoveDown,
                new ViewToggleShowConditionsCommand(), MicroContentEditorCommands.MicroContentLink, MicroContentEditorCommands.MicroContentUnlink,
                MicroContentEditorCommands.MicroContentSelectNewLink, MicroContentEditorCommands.MicroContentOpenLink, MicroContentEditorCommands.MicroContentRemove,
                new EditPropertiesCommand() })
            {
                command.AddTo(_application, microContent.DropDown);
            }
            return microContent;
        }

        private static Control Host(IPaneView view)
        {
            if (view is Control control)
            {
                control.Dock = DockStyle.Fill;
                return control;
            }
            return new ElementHost { Dock = DockStyle.Fill, Child = view as System.Windows.UIElement };
        }

        private void AddEditorTab(Editor editor)
        {
            var page = new TabPage(editor.CurrentUrl?.GetFileNameAndExtension() ?? editor.TypeLabel) { Tag = editor };
            if (editor.PaneView is Control)
            {
                // A WinForms editor is shown itself, its view inside it (the formatting pane needs it focusable).
                editor.Dock = DockStyle.Fill;
                page.Controls.Add(editor);
            }
            else
            {
                page.Controls.Add(Host(editor.PaneView));
            }
            if (editor.ToolBar is System.Windows.UIElement toolBar)
            {
                page.Controls.Add(new ElementHost { Dock = DockStyle.Top, Height = 28, Child = toolBar });
            }
            _editorTabs.TabPages.Add(page);
            _editorTabs.SelectedTab = page;
        }

        private TabPage FindEditorTab(Editor editor)
        {
            return _editorTabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == editor);
        }

        private void SelectEditorTab(Editor editor)
        {
            var page = FindEditorTab(editor);
            if (page != null)
            {
                _editorTabs.SelectedTab = page;
            }
        }

        private void RemoveEditorTab(Editor editor)
        {
            var page = FindEditorTab(editor);
            if (page != null)
            {
                _editorTabs.TabPages.Remove(page);
            }
        }

        /// <summary>
        /// The idle update: the command states, then the visible views.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            CommandRouter.UpdateUI();
            (_editorTabs.SelectedTab?.Tag as Editor)?.UpdateUI();
            (_paneTabs.SelectedTab?.Tag as IUIUpdateConsumer)?.InitiateUpdate();
        }

        /// <summary>
        /// Each editor with unsaved changes asks Save, Don't Save or Cancel; Cancel, or a save that fails, keeps the window open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            WpfIntegration.UpdateFocusedSource();
            foreach (var editor in _application.Editors.Skip(1).Where(editor => editor.HasChangesToSave()).ToList())
            {
                var answer = MessageBox.Show(this, $"Save the changes to {editor.CurrentUrl?.GetFileNameAndExtension() ?? editor.TypeLabel}?", Text,
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (answer == DialogResult.Cancel || answer == DialogResult.Yes && !editor.Save())
                {
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            System.Windows.Forms.Application.Idle -= OnIdle;
            foreach (var editor in _application.Editors.Skip(1).ToList())
            {
                editor.PerformClose();
            }
            _application.CloseProject();
            base.OnFormClosed(e);
        }
    }
}
