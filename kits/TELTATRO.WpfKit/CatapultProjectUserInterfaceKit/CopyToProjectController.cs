using System;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    /// <summary>
    /// Copies files an editor refers to from outside the project into it, so that the project keeps its own copy.
    /// </summary>
    public class CopyToProjectController : ICopyController
    {
        public CopyToProjectController(IResponder owner, CatapultProject project)
        {
            Owner = owner;
            Project = project;
        }

        public IResponder Owner { get; private set; }

        public CatapultProject Project { get; private set; }

        /// <summary>
        /// Copies the file <paramref name="from"/> to <paramref name="to"/>: a file, or a folder that gets the file under
        /// its own name (the project's folder when null). Returns the copy; null when it could not be written.
        /// </summary>
        public virtual IUrl CopyFile(IUrl from, IUrl to)
        {
            IUrl folder = to ?? (Project != null ? Project.BaseUrl : null);
            if (from == null || folder == null)
            {
                return null;
            }
            string target = folder.ToFileSystemPath();
            if (to == null || Directory.Exists(target))
            {
                target = Path.Combine(target, from.GetFileNameAndExtension());
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(from.ToFileSystemPath(), target, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
            return new Url(target);
        }
    }
}
