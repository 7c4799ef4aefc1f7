using System;
using System.Collections.Generic;
using System.IO;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CommonInterfacesKit
{
    /// <summary>
    /// What the application did to a set of files.
    /// </summary>
    public enum FileSetAction
    {
        Add,
        Delete,
        Modify
    }

    /// <summary>
    /// Files the application added, deleted or moved: Sources[i] became Targets[i].
    /// </summary>
    public class FileSetEventArgs : EventArgs
    {
        public FileSetEventArgs(FileSetAction action, IList<IUrl> sources, IList<IUrl> targets)
        {
            Action = action;
            Sources = sources;
            Targets = targets;
        }

        public FileSetAction Action { get; }

        public IList<IUrl> Sources { get; }

        public IList<IUrl> Targets { get; }
    }

    /// <summary>
    /// A pane that hears of changes to the project's files, as the editors do.
    /// </summary>
    public interface IFileSystemEventListener
    {
        void OnFileSystemChangedOutside(FileSystemEventArgs e);

        void OnFileRenamedOutside(RenamedEventArgs e);

        void OnFileSystemEventsReenabled();

        void OnMainThreadFileSetEvent(FileSetEventArgs e);
    }
}
