using System;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// Stand-in for the topic processor's change tracking: it keeps the document whose tracked changes
    /// a load honours. This program tracks no changes, so loads take documents as they are.
    /// </summary>
    public class ChangeTracker
    {
        public ChangeTracker(XmlDocument document = null)
        {
            Document = document;
        }

        public XmlDocument Document { get; }
    }

    /// <summary>
    /// What the editors share for loading documents.
    /// </summary>
    public static class EditorHelper
    {
        /// <summary>Loads the XML document of a file url.</summary>
        public static Func<IUrl, XmlDocument> XmlDocumentLoader { get; } = url =>
        {
            var document = new XmlDocument();
            document.Load(url.ToFileSystemPath());
            return document;
        };
    }
}
