using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The base of the document editors. An editor opens one url, shows it in its PaneView, keeps
    /// its own undo history (OperationManager) and writes the document back through SaveToMemory.
    /// Editors form a tree: the application's PrimaryEditor (the root, which holds the project)
    /// contains the editors opened from it.
    /// </summary>
    /// <remarks>
    /// A WinForms UserControl because the WinForms editors derived from it (the XML editors) are
    /// placed in WinForms parents; the WPF editors show their PaneView instead.
    /// </remarks>
    public class Editor : UserControl, IResponder, IOperationOriginator
    {
        private readonly List<Editor> _containedEditors = new List<Editor>();
        private Registry _registry;
        private UserAssistant _ua;
        private bool _isOpen;
        private bool _closed;

        public Editor()
        {
            OperationManager = new OperationManager(this);
        }

        #region Url and state

        /// <summary>
        /// The url the editor shows and saves to.
        /// </summary>
        public IUrl CurrentUrl { get; set; }

        /// <summary>
        /// The url the document came from when CurrentUrl is a working copy of it; else null.
        /// </summary>
        public IUrl CurrentOriginalUrl { get; set; }

        /// <summary>
        /// The url the document was last opened from or saved to.
        /// </summary>
        public IUrl SavedUrl { get; protected set; }

        /// <summary>
        /// The url relative links of the document are resolved against.
        /// </summary>
        public IUrl BaseUrl
        {
            get { return SavedUrl ?? CurrentUrl; }
        }

        /// <summary>
        /// The folder of the current project, or null when no project is open.
        /// </summary>
        public IUrl ProjectRootUrl
        {
            get
            {
                CatapultProject project = GetCurrentProject();
                return project != null ? project.BaseUrl : null;
            }
        }

        /// <summary>
        /// The number of operations done since the last save (undo counts down).
        /// </summary>
        public int Modified { get; set; }

        /// <summary>
        /// More than zero while a Save is running.
        /// </summary>
        public int WithinSaving { get; set; }

        /// <summary>
        /// Set while the application saves all editors at once.
        /// </summary>
        public bool SaveAllBatch { get; set; }

        /// <summary>
        /// Called by StartSaving; a handler that sets Cancel stops the save.
        /// </summary>
        public Action<object, CancelEventArgs> OnSavingEvent { get; set; }

        /// <summary>
        /// True for the root editor that holds other editors (the application's PrimaryEditor).
        /// </summary>
        public bool IsMdiEditor { get; set; }

        /// <summary>
        /// The archive (review package) the editor's document comes from; null for a plain file.
        /// </summary>
        public FileArchive FileArchive { get; set; }

        public string HelpSystemCSHID { get; set; }

        /// <summary>
        /// The shell's Find and Replace state: which editor's view it searches, with which context.
        /// </summary>
        public TELTATRO.AppKit.FindAndReplace.FindReplaceController FindReplaceController { get; } = new TELTATRO.AppKit.FindAndReplace.FindReplaceController();

        /// <summary>
        /// The pane the editor is shown in, when it is shown in a side pane.
        /// </summary>
        public Pane Pane { get; set; }

        public bool EnableInfoBar { get; set; }

        public virtual bool ShowInfoBar { get; set; }

        /// <summary>
        /// The label of the editor's kind ("Branding Editor").
        /// </summary>
        public virtual string TypeLabel
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Whether links the editor writes are relative to the document.
        /// </summary>
        public virtual bool UseRelativeUrlLink
        {
            get { return false; }
        }

        /// <summary>
        /// The view that shows the document (a WPF EditorView or a WinForms PaneView).
        /// </summary>
        public virtual IPaneView PaneView
        {
            get { return null; }
        }

        #endregion

        #region Editor tree

        /// <summary>
        /// The editor this one was opened from (contained in); null for a root editor.
        /// </summary>
        public Editor OwnerEditor { get; set; }

        /// <summary>
        /// The top of the owner chain.
        /// </summary>
        public Editor RootEditor
        {
            get
            {
                Editor editor = this;
                while (editor.OwnerEditor != null)
                {
                    editor = editor.OwnerEditor;
                }
                return editor;
            }
        }

        /// <summary>
        /// The application's primary editor (which holds the project).
        /// </summary>
        public Editor MainRootEditor
        {
            get { return Application.Shared.PrimaryEditor; }
        }

        /// <summary>
        /// The editors opened from this one, and the editors they contain.
        /// </summary>
        public IEnumerable<Editor> ContainedEditors
        {
            get
            {
                foreach (Editor editor in _containedEditors.ToList())
                {
                    yield return editor;
                    foreach (Editor inner in editor.ContainedEditors)
                    {
                        yield return inner;
                    }
                }
            }
        }

        /// <summary>
        /// The editor the user works in last, among this one and the editors it contains.
        /// </summary>
        public Editor ActiveEditor { get; set; }

        public void AddContainedEditor(Editor editor)
        {
            if (!_containedEditors.Contains(editor))
            {
                _containedEditors.Add(editor);
            }
            editor.OwnerEditor = this;
        }

        public void RemoveContainedEditor(Editor editor)
        {
            _containedEditors.Remove(editor);
            if (ActiveEditor == editor)
            {
                ActiveEditor = null;
            }
        }

        /// <summary>
        /// The contained editor that shows <paramref name="url"/>, or null.
        /// </summary>
        public Editor FindContainedEditor(IUrl url)
        {
            return FindContainedEditor(typeof(Editor), url);
        }

        /// <summary>
        /// The contained editor of type <paramref name="type"/> (or derived) that shows <paramref name="url"/>.
        /// </summary>
        public Editor FindContainedEditor(Type type, IUrl url)
        {
            if (url == null)
            {
                return null;
            }
            foreach (Editor editor in ContainedEditors)
            {
                if (!editor.IsDisposed && type.IsInstanceOfType(editor) && editor.ShowsUrl(url))
                {
                    return editor;
                }
            }
            return null;
        }

        /// <summary>
        /// The active contained editor, or this one when none is active.
        /// </summary>
        public Editor FindActiveEditor()
        {
            Editor active = ActiveEditor;
            if (active != null && !active.IsDisposed)
            {
                return active.FindActiveEditor();
            }
            return this;
        }

        /// <summary>
        /// Whether the editor shows <paramref name="url"/> (the path, without fragment).
        /// </summary>
        private bool ShowsUrl(IUrl url)
        {
            return (CurrentUrl != null && CurrentUrl.EqualsPlainNoCase(url))
                || (CurrentOriginalUrl != null && CurrentOriginalUrl.EqualsPlainNoCase(url));
        }

        /// <summary>
        /// Whether the current url has one of the extensions of the ';'-separated list.
        /// </summary>
        public bool HasExtensionIn(string extensionList)
        {
            return CurrentUrl != null && CurrentUrl.HasExtensionIn(extensionList);
        }

        /// <summary>
        /// The project open in the application (held by the primary editor), or null.
        /// </summary>
        public virtual CatapultProject GetCurrentProject()
        {
            return Application.Shared.Project;
        }

        /// <summary>
        /// Opens the editor for <paramref name="url"/> from this one, or brings it back when it is open.
        /// </summary>
        public virtual Editor OpenEditorForUrl(IUrl url)
        {
            return Application.Shared.OpenEditorForUrl(url);
        }

        /// <summary>
        /// Makes this editor the active one and asks the shell to show it.
        /// </summary>
        public void BringEditorToFront()
        {
            BringEditorToFront(true);
        }

        public void BringEditorToFront(bool select)
        {
            if (OwnerEditor != null)
            {
                OwnerEditor.ActiveEditor = this;
            }
            Application.Shared.OnEditorActivated(this);
            if (select)
            {
                SelectPrimary();
            }
        }

        #endregion

        #region Services

        /// <summary>
        /// The editor's settings: the key RegistryRoot of the shared registry.
        /// </summary>
        public Registry Registry
        {
            get
            {
                if (_registry == null)
                {
                    _registry = new Registry(Registry.Shared, RegistryRoot);
                }
                return _registry;
            }
        }

        /// <summary>
        /// The key of the editor's settings in the shared registry.
        /// </summary>
        public virtual string RegistryRoot
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Messages and confirmations shown to the user on behalf of this editor.
        /// </summary>
        public UserAssistant UA
        {
            get
            {
                if (_ua == null)
                {
                    _ua = new UserAssistant(this);
                }
                return _ua;
            }
        }

        /// <summary>
        /// The object that offers the application's services (image, hyperlink and condition tag
        /// pickers) through the interfaces it implements: the main root editor.
        /// </summary>
        public IResponder ServiceProvider
        {
            get { return MainRootEditor; }
        }

        public FileSystem FileSystem
        {
            get { return FileSystem.Shared; }
        }

        #endregion

        #region Open

        /// <summary>
        /// Prepares the editor before it opens a document: creates its view.
        /// </summary>
        public virtual void Init()
        {
            ToolBar = LoadToolBar();
            InitToolBars();
        }

        /// <summary>
        /// The tool bar the shell shows above the editor's view, or null.
        /// </summary>
        public IDataContextProvider ToolBar { get; private set; }

        /// <summary>
        /// Makes the editor's tool bar; null when it has none.
        /// </summary>
        protected virtual IDataContextProvider LoadToolBar()
        {
            return null;
        }

        /// <summary>
        /// Joins the tool bar to the editor (after LoadToolBar).
        /// </summary>
        protected virtual void InitToolBars()
        {
        }

        /// <summary>
        /// Opens <paramref name="url"/>; when the editor already shows a document, brings it back
        /// (OnReopened) instead.
        /// </summary>
        public void Open(IUrl url)
        {
            if (_isOpen)
            {
                OnReopened(url);
                return;
            }
            CurrentUrl = url;
            Open1(url);
            SavedUrl = url;
            Modified = 0;
            _isOpen = true;
            OnOpened();
        }

        /// <summary>
        /// Loads the document of <paramref name="url"/> into the editor.
        /// </summary>
        protected virtual void Open1(IUrl url)
        {
        }

        protected virtual void OnOpened()
        {
        }

        /// <summary>
        /// Called when the url of an open editor is opened again (it may name another fragment).
        /// </summary>
        protected virtual void OnReopened(IUrl url)
        {
        }

        /// <summary>
        /// Whether the editor handles urls opened as <paramref name="openAs"/>.
        /// </summary>
        public virtual bool Opens(string openAs)
        {
            return string.IsNullOrEmpty(openAs);
        }

        /// <summary>
        /// Selects what <paramref name="url"/>'s fragment names; false when nothing matches.
        /// </summary>
        public virtual bool Select(IUrl url)
        {
            return false;
        }

        public virtual void SelectPrimary()
        {
            if (PaneView != null)
            {
                PaneView.SelectPrimary();
            }
            else
            {
                Focus();
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves the document to CurrentUrl.
        /// </summary>
        public virtual bool Save()
        {
            bool? earlyReturn = StartSaving();
            if (earlyReturn != null)
            {
                return earlyReturn.Value;
            }

            bool isNew = !CurrentUrl.DoesFileExist();
            bool saved;
            try
            {
                WithinSaving++;
                saved = SaveTo(CurrentUrl);
            }
            finally
            {
                WithinSaving--;
            }
            if (saved)
            {
                FinalizeSaving(isNew);
            }
            return saved;
        }

        /// <summary>
        /// Checks that the editor can save: it has a url, its input is valid and no OnSavingEvent
        /// handler cancels. Returns null to go on, or the result Save returns at once.
        /// </summary>
        public bool? StartSaving()
        {
            if (CurrentUrl == null)
            {
                return false;
            }
            if (!ValidateInput())
            {
                return false;
            }
            if (OnSavingEvent != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                OnSavingEvent(this, e);
                if (e.Cancel)
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// Ends a save that wrote the file: the document is no longer modified and the file
        /// system listeners hear of a new file. Returns null to go on, or the result Save returns.
        /// </summary>
        public bool? FinalizeSaving(bool isNew)
        {
            Modified = 0;
            SavedUrl = CurrentUrl;
            if (isNew)
            {
                Application.Shared.NotifyFileSet(new FileSetEventArgs(FileSetAction.Add, new List<IUrl> { CurrentUrl }, new List<IUrl> { CurrentUrl }));
            }
            return null;
        }

        /// <summary>
        /// Writes the document (SaveToMemory) to the file of <paramref name="url"/>.
        /// </summary>
        public bool SaveTo(IUrl url)
        {
            using (MemoryStream memory = SaveToMemory(url))
            {
                if (memory == null)
                {
                    return false;
                }
                return FileSystem.Shared.TryWriteToDisk(memory, url);
            }
        }

        /// <summary>
        /// The document as it is saved to <paramref name="url"/>.
        /// </summary>
        public virtual MemoryStream SaveToMemory(IUrl url)
        {
            return null;
        }

        /// <summary>
        /// Checks the files out of source control before a save; without source control every
        /// file may be written.
        /// </summary>
        public DialogAllResult TryCheckOut(CheckOutAction action, bool autoLockOnSave)
        {
            return DialogAllResult.Yes;
        }

        public DialogAllResult TryCheckOut(UrlList urls, CheckOutAction action, bool autoLockOnSave)
        {
            return DialogAllResult.Yes;
        }

        public bool HasChangesToSave()
        {
            return Modified != 0;
        }

        protected virtual bool ValidateInput()
        {
            return true;
        }

        /// <summary>
        /// Prepares the dialog of "Save As".
        /// </summary>
        protected virtual void InitSaveFileDialog(SaveFileDialog dlg)
        {
            Dialog.AddFilterAll(dlg);
        }

        #endregion

        #region Operations

        public OperationManager OperationManager { get; set; }

        /// <summary>
        /// Starts an operation of the editor's undo history; the editor is its originator.
        /// </summary>
        public Operation StartOperation(string name)
        {
            Operation op = OperationManager.StartOperation(name);
            op.Originator = this;
            return op;
        }

        /// <summary>
        /// Applies the values a properties dialog set, as one undoable operation: a micro content's
        /// bag (Tag "microcontentproperties") through RunApplyMicroContentPropertyBagOperation, any other through AddPropertyBagChanges.
        /// </summary>
        public void ApplyPropertyBag(PropertyBag bag)
        {
            if (bag.Tag as string == "microcontentproperties")
            {
                RunApplyMicroContentPropertyBagOperation(bag, "Change Properties");
                return;
            }
            Operation op = StartOperation("Change Properties");
            AddPropertyBagChanges(op, bag);
            op.Run();
        }

        /// <summary>
        /// Adds the changes that set the bag's values on the editor's view, when it holds properties.
        /// </summary>
        public virtual void AddPropertyBagChanges(Operation op, PropertyBag bag)
        {
            if (PaneView is IPropertyHolder holder)
            {
                op.AddChange(new PropertyChange(holder, bag));
            }
        }

        protected virtual void RunApplyMicroContentPropertyBagOperation(PropertyBag bag, string pretty)
        {
        }

        public virtual void OnBeforeDoOperation(Operation op)
        {
        }

        public virtual void OnAfterDoOperation(Operation op)
        {
            Modified++;
        }

        public virtual void OnBeforeUndoOperation(Operation op)
        {
        }

        public virtual void OnAfterUndoOperation(Operation op)
        {
            Modified--;
        }

        #endregion

        #region Find and replace

        /// <summary>
        /// The view find and replace searches in this editor, or null.
        /// </summary>
        public virtual IFindAndReplaceable GetFindAndReplaceable()
        {
            return null;
        }

        /// <summary>
        /// The editor that hosts the find and replace dialog for this one, or null for this one.
        /// </summary>
        public virtual Editor GetFindAndReplaceDialogHost()
        {
            return null;
        }

        #endregion

        #region Commands

        public virtual IResponder GetNextResponder()
        {
            if (OwnerEditor != null)
            {
                return OwnerEditor;
            }
            return Application.Shared;
        }

        /// <summary>
        /// The responder commands for this editor start at: its view's first responder.
        /// </summary>
        public virtual IResponder GetFirstResponder()
        {
            return CommandRouter.FirstResponderOf(PaneView as IResponder) ?? this;
        }

        /// <summary>
        /// Handles the editor's own commands: undo, redo and save.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditUndoCommand)
            {
                return OnEditUndoCommand(cc);
            }
            if (cc.Command is EditRedoCommand)
            {
                return OnEditRedoCommand(cc);
            }
            if (cc.Command is FileSaveCommand)
            {
                return OnFileSaveCommand(cc);
            }
            if (cc.Command is FileLocateInExplorerCommand)
            {
                return OnFileLocateInExplorerCommand(cc);
            }
            if (cc.Command is FileLocateInTocCommand)
            {
                return OnFileLocateInTocCommand(cc);
            }
            return false;
        }

        /// <summary>
        /// Opens the table of contents whose entry links the file, with that entry selected.
        /// </summary>
        private bool OnFileLocateInTocCommand(CommandContext cc)
        {
            CatapultProject project = GetCurrentProject();
            IUrl entry = project != null && CurrentUrl != null ? project.FindTocEntry(CurrentUrl) : null;
            if (cc.InUpdate)
            {
                cc.Enabled = entry != null;
                return true;
            }
            Application.Shared.OpenEditorForUrl(entry)?.Select(entry);
            return true;
        }

        private bool OnFileLocateInExplorerCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = CurrentUrl != null && CurrentUrl.DoesFileExist();
                return true;
            }
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + CurrentUrl.ToFileSystemPath() + "\"") { UseShellExecute = true });
            return true;
        }

        private bool OnEditUndoCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = OperationManager != null && OperationManager.CanUndo;
                return true;
            }
            OperationManager.Undo(1);
            return true;
        }

        private bool OnEditRedoCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = OperationManager != null && OperationManager.CanRedo;
                return true;
            }
            OperationManager.Redo(1);
            return true;
        }

        private bool OnFileSaveCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = CurrentUrl != null;
                return true;
            }
            if (!Save())
            {
                cc.Aborted = true;
            }
            return true;
        }

        /// <summary>
        /// Runs the update pass on the editor's view.
        /// </summary>
        public void UpdateUI()
        {
            IUIUpdateConsumer consumer = PaneView as IUIUpdateConsumer;
            if (consumer != null)
            {
                consumer.InitiateUpdate();
            }
        }

        /// <summary>
        /// True when the application should not run the idle update for this editor.
        /// </summary>
        protected virtual bool SuppressIdleEvents()
        {
            return true;
        }

        #endregion

        #region File system events

        public virtual void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
        }

        public virtual void OnFileRenamedOutside(RenamedEventArgs e)
        {
        }

        public virtual void OnFileSystemEventsReenabled()
        {
        }

        public virtual void OnMainThreadFileSetEvent(FileSetEventArgs e)
        {
        }

        #endregion

        #region Close

        /// <summary>
        /// Closes the editor: it leaves its owner and the application and is disposed.
        /// </summary>
        public void PerformClose()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            OnClosed(EventArgs.Empty);
            Dispose();
        }

        protected virtual void OnClosed(EventArgs e)
        {
            foreach (Editor editor in _containedEditors.ToList())
            {
                editor.PerformClose();
            }
            if (OwnerEditor != null)
            {
                OwnerEditor.RemoveContainedEditor(this);
            }
            Application.Shared.RemoveEditor(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IDisposable view = PaneView as IDisposable;
                if (view != null)
                {
                    view.Dispose();
                }
                if (_registry != null)
                {
                    _registry.Dispose();
                    _registry = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// An archive (a review package) an editor shows its files from.
    /// </summary>
    public class FileArchive
    {
        /// <summary>
        /// The archive file.
        /// </summary>
        public IUrl SourceUrl { get; set; }
    }
}
