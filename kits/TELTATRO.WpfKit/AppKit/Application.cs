using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The running application: the open project, the editors and the end of the command route.
    /// </summary>
    /// <remarks>
    /// Editors[0] is the PrimaryEditor, the root that holds the project and contains every editor
    /// OpenEditorForUrl opens; the opened editors follow it in Editors. The shell (the main
    /// window) sets EditorFactory, listens to EditorOpened / EditorActivated / EditorClosed to
    /// show and hide the editors' PaneViews, and registers its side panes as file system listeners.
    /// </remarks>
    public partial class Application : IResponder
    {
        private static Application _shared;

        private readonly List<IFileSystemEventListener> _fileSystemListeners = new List<IFileSystemEventListener>();
        private FileSystemWatcher _watcher;
        private SynchronizationContext _mainThread;

        public Application()
        {
            _shared = this;
            Editors = new List<Editor>();
            PrimaryEditor = new ProjectEditor();
            Editors.Add(PrimaryEditor);
            WpfIntegrationController = new WpfIntegrationController();
        }

        /// <summary>
        /// The application; created on first use when the start has not created it.
        /// </summary>
        public static Application Shared
        {
            get
            {
                if (_shared == null)
                {
                    new Application();
                }
                return _shared;
            }
        }

        /// <summary>
        /// The open editors: the PrimaryEditor first, then the editors opened from it.
        /// </summary>
        public List<Editor> Editors { get; }

        /// <summary>
        /// The root editor: holds the project and the editors opened by OpenEditorForUrl.
        /// </summary>
        public Editor PrimaryEditor { get; }

        /// <summary>
        /// The editor that hosts the document editors (the same root editor).
        /// </summary>
        public Editor PrimaryMdiEditor
        {
            get { return PrimaryEditor; }
        }

        /// <summary>
        /// The open project, or null.
        /// </summary>
        public CatapultProject Project { get; private set; }

        /// <summary>
        /// Converts WinForms images for WPF views.
        /// </summary>
        public WpfIntegrationController WpfIntegrationController { get; }

        /// <summary>
        /// Gives the editor for a url, or null when no editor opens it (set by the shell, e.g. to
        /// CatapultWpfEditor.CreateEditor).
        /// </summary>
        public Func<IUrl, Editor> EditorFactory { get; set; }

        /// <summary>
        /// Raised when OpenEditorForUrl has opened a new editor (after Init and Open).
        /// </summary>
        public event EventHandler<EditorEventArgs> EditorOpened;

        /// <summary>
        /// Raised when an editor is brought to the front (also when its url is opened again).
        /// </summary>
        public event EventHandler<EditorEventArgs> EditorActivated;

        /// <summary>
        /// Raised when an editor has closed and left Editors.
        /// </summary>
        public event EventHandler<EditorEventArgs> EditorClosed;

        #region Project

        /// <summary>
        /// Makes <paramref name="project"/> the open project and watches its folder for changes.
        /// </summary>
        public void OpenProject(CatapultProject project)
        {
            CloseProject();
            Project = project;
            if (project != null)
            {
                PrimaryEditor.CurrentUrl = project.SourceUrl;
                StartWatching(project.BaseUrl);
            }
        }

        public void CloseProject()
        {
            StopWatching();
            if (Project != null)
            {
                NotifyProjectClosed();
                Project.Dispose();
                Project = null;
            }
            PrimaryEditor.CurrentUrl = null;
        }

        #endregion

        #region Editors

        /// <summary>
        /// Brings back the editor of <paramref name="url"/> when it is open; otherwise gets a new
        /// one from EditorFactory, calls Init and Open on it and adds it to Editors. Returns null
        /// when no editor opens the url.
        /// </summary>
        public Editor OpenEditorForUrl(IUrl url)
        {
            if (url == null)
            {
                return null;
            }

            Editor editor = PrimaryEditor.FindContainedEditor(url);
            if (editor != null)
            {
                editor.Open(url);
                editor.BringEditorToFront();
                return editor;
            }

            editor = EditorFactory != null ? EditorFactory(url) : null;
            if (editor == null)
            {
                return null;
            }
            PrimaryEditor.AddContainedEditor(editor);
            editor.Init();
            editor.Open(url);
            Editors.Add(editor);
            EditorOpened?.Invoke(this, new EditorEventArgs(editor));
            editor.BringEditorToFront();
            return editor;
        }

        internal void OnEditorActivated(Editor editor)
        {
            EditorActivated?.Invoke(this, new EditorEventArgs(editor));
        }

        internal void RemoveEditor(Editor editor)
        {
            if (Editors.Remove(editor))
            {
                EditorClosed?.Invoke(this, new EditorEventArgs(editor));
            }
        }

        #endregion

        #region IResponder

        public IResponder GetNextResponder()
        {
            return null;
        }

        public IResponder GetFirstResponder()
        {
            return PrimaryEditor.FindActiveEditor().GetFirstResponder();
        }

        /// <summary>
        /// The end of the route: opens files (FileOpenThisFileCommand).
        /// </summary>
        public bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditPropertiesCommand)
            {
                return OnEditPropertiesCommand(cc);
            }
            FileOpenThisFileCommand open = cc.Command as FileOpenThisFileCommand;
            if (open != null)
            {
                IUrl url = cc.Argument as IUrl ?? open.Url;
                if (cc.InUpdate)
                {
                    cc.Enabled = url != null;
                    return true;
                }
                if (OpenEditorForUrl(url) == null)
                {
                    // a file no editor opens (a build log) opens in the program the system gives it
                    if (url.DoesFileExist())
                    {
                        FileSystem.Shared.SendFile("default", url);
                    }
                    else
                    {
                        cc.Aborted = true;
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        #region File system events

        /// <summary>
        /// Registers a pane that hears of the file changes the editors hear of.
        /// </summary>
        public void AddFileSystemListener(IFileSystemEventListener listener)
        {
            if (!_fileSystemListeners.Contains(listener))
            {
                _fileSystemListeners.Add(listener);
            }
        }

        public void RemoveFileSystemListener(IFileSystemEventListener listener)
        {
            _fileSystemListeners.Remove(listener);
        }

        /// <summary>
        /// Watches <paramref name="folder"/> and its subfolders; the changes reach the editors and
        /// listeners on the thread that called this (the main thread).
        /// </summary>
        private void StartWatching(IUrl folder)
        {
            StopWatching();
            string path = FileSystem.ExistingFolderPath(folder);
            if (path == null)
            {
                return;
            }
            _mainThread = SynchronizationContext.Current;
            _watcher = new FileSystemWatcher(path);
            _watcher.IncludeSubdirectories = true;
            _watcher.Changed += Watcher_Changed;
            _watcher.Created += Watcher_Changed;
            _watcher.Deleted += Watcher_Changed;
            _watcher.Renamed += Watcher_Renamed;
            _watcher.EnableRaisingEvents = true;
        }

        private void StopWatching()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Dispose();
                _watcher = null;
            }
        }

        /// <summary>
        /// Tells the editors and listeners that files were added, removed or renamed by the application.
        /// </summary>
        public void NotifyFileSet(FileSetEventArgs e)
        {
            foreach (Editor editor in Editors.ToList())
            {
                editor.OnMainThreadFileSetEvent(e);
            }
            foreach (IFileSystemEventListener listener in _fileSystemListeners.ToList())
            {
                listener.OnMainThreadFileSetEvent(e);
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            PostToMainThread(() => OnFileSystemChangedOutside(e));
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            PostToMainThread(() => OnFileRenamedOutside(e));
        }

        private void PostToMainThread(Action action)
        {
            if (_mainThread != null)
            {
                _mainThread.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        private void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            foreach (Editor editor in Editors.ToList())
            {
                if (editor.WithinSaving == 0)
                {
                    editor.OnFileSystemChangedOutside(e);
                }
            }
            foreach (IFileSystemEventListener listener in _fileSystemListeners.ToList())
            {
                listener.OnFileSystemChangedOutside(e);
            }
        }

        private void OnFileRenamedOutside(RenamedEventArgs e)
        {
            foreach (Editor editor in Editors.ToList())
            {
                editor.OnFileRenamedOutside(e);
            }
            foreach (IFileSystemEventListener listener in _fileSystemListeners.ToList())
            {
                listener.OnFileRenamedOutside(e);
            }
        }

        #endregion
    }

    public class EditorEventArgs : EventArgs
    {
        public EditorEventArgs(Editor editor)
        {
            Editor = editor;
        }

        public Editor Editor { get; }
    }

    /// <summary>
    /// The application's root editor: it holds the open project and contains the document editors.
    /// </summary>
    public partial class ProjectEditor : Editor, ICatapultProjectProvider
    {
        public ProjectEditor()
        {
            IsMdiEditor = true;
        }

        public CatapultProject Project
        {
            get { return Application.Shared.Project; }
        }
    }
}
