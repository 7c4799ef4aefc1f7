using System;
using System.Collections.Generic;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// Reads the XML files the editors look into (meta tag sets, targets, master pages).
    /// </summary>
    public static class EditorHelper
    {
        public static Func<IUrl, XmlDocument> XmlDocumentLoader { get; } = url =>
        {
            XmlDocument document = new XmlDocument();
            document.Load(url.ToFileSystemPath());
            return document;
        };
    }

    /// <summary>
    /// Records the changes made to a document while it is edited. Nothing reads the record here: a plain stand-in.
    /// </summary>
    public class ChangeTracker
    {
        public ChangeTracker()
        {
        }

        public ChangeTracker(XmlDocument document)
        {
        }
    }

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
                    try
                    {
                        document = loader(url);
                    }
                    catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
                    {
                        document = null;
                    }
                    _documents[url.ToUrl().NormalizedPlainPath] = document;
                }
                return document;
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
