using System;
using System.Collections.Generic;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The documents read while the meta tags of one or more files are gathered, each read once.
    /// </summary>
    public class SnippetCache
    {
        private readonly Dictionary<string, XmlDocument> _documents = new Dictionary<string, XmlDocument>();

        public SnippetCache()
        {
        }

        public SnippetCache(bool threadSafe)
        {
        }

        /// <summary>
        /// The document of <paramref name="url"/> read by <paramref name="loader"/>, or null when it cannot be read.
        /// </summary>
        public XmlDocument Load(IUrl url, Func<IUrl, XmlDocument> loader)
        {
            lock (_documents)
            {
                if (!_documents.TryGetValue(url.ToUrl().NormalizedPlainPath, out XmlDocument document))
                {
                    document = TryLoad(url, loader);
                    _documents[url.ToUrl().NormalizedPlainPath] = document;
                }
                return document;
            }
        }

        /// <summary>
        /// The document of <paramref name="url"/> read by <paramref name="loader"/>, or null when it cannot be read.
        /// </summary>
        public static XmlDocument TryLoad(IUrl url, Func<IUrl, XmlDocument> loader)
        {
            try
            {
                return loader(url);
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The properties of a file that cannot hold them itself (a picture, a media file) lie in a side file
    /// "name.ext.props".
    /// </summary>
    public static class FilePropertyWrapper
    {
        /// <summary>
        /// The side file of <paramref name="url"/> (<paramref name="propertyUrl"/>), read, or a new one when there is none.
        /// </summary>
        public static XmlDocument GetFilePropertyDocument(IUrl url, out IUrl propertyUrl, out bool exists)
        {
            propertyUrl = new Url(url.ToFileSystemPath() + "." + FileSystem.PropertyFileExtension);
            exists = propertyUrl.DoesFileExist();
            XmlDocument document = new XmlDocument();
            if (exists)
            {
                document.Load(propertyUrl.ToFileSystemPath());
            }
            else
            {
                document.AppendChild(document.CreateElement("Properties"));
            }
            return document;
        }
    }
}

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A project whose files are kept in step with a remote copy (a source control or cloud sync service).
    /// That service is not part of this program, so no project here is one; editors ask before they save.
    /// </summary>
    public interface ISynchronizeProject
    {
        bool IsMappedFile(IUrl url);

        IFileSyncProvider FileSyncProvider { get; }
    }

    public interface IFileSyncProvider
    {
        /// <summary>
        /// Keeps the last synchronized version of <paramref name="url"/> before it is overwritten.
        /// </summary>
        void SaveBaseFile(IUrl url);
    }
}
