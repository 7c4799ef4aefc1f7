using System;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// An open project: the project file (an XML document) and the folder it lies in.
    /// </summary>
    public partial class CatapultProject : IDisposable
    {
        /// <summary>
        /// The project file.
        /// </summary>
        public IUrl SourceUrl { get; private set; }

        /// <summary>
        /// The project's folder, which relative paths of the project start from.
        /// </summary>
        public IUrl BaseUrl { get; private set; }

        /// <summary>
        /// The content of the project file.
        /// </summary>
        public XmlDocument Document { get; private set; }

        /// <summary>
        /// Reads the project file <paramref name="url"/>.
        /// </summary>
        public void Load(IUrl url)
        {
            XmlDocument document = new XmlDocument();
            document.Load(url.ToFileSystemPath());
            Document = document;
            SourceUrl = url;
            BaseUrl = url.ToFolder();
        }

        /// <summary>
        /// Writes the project file back.
        /// </summary>
        public void Save()
        {
            if (Document != null && SourceUrl != null)
            {
                Document.Save(SourceUrl.ToFileSystemPath());
            }
        }

        /// <summary>
        /// The project of the file <paramref name="url"/>, or null when it cannot be read.
        /// </summary>
        public static CatapultProject TryLoadProject(IUrl url)
        {
            try
            {
                CatapultProject project = new CatapultProject();
                project.Load(url);
                return project;
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            Document = null;
        }
    }

    /// <summary>
    /// An object (the application's root editor) that gives the open project.
    /// </summary>
    public interface ICatapultProjectProvider
    {
        CatapultProject Project { get; }
    }
}
