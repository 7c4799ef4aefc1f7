using System;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A file of a project, read as XML: a topic, snippet, target, tag or variable set...
    /// The project loads each file once (CatapultProject.LoadFile) and shares it while it is in use.
    /// </summary>
    public class CatapultFile
    {
        // the attributes that hold a link to another file
        private static readonly string[] LinkAttributes = { "href", "src", "linkTo" };

        private DateTime _readTime;

        public CatapultFile(CatapultProject project, IUrl url)
        {
            Project = project;
            SourceUrl = url.ToUrl();
        }

        public CatapultProject Project { get; }

        public IUrl SourceUrl { get; protected set; }

        public virtual XmlDocument Document { get; protected set; }

        /// <summary>
        /// How many LoadFile calls hold the file and have not released it.
        /// </summary>
        internal int UseCount { get; set; }

        /// <summary>
        /// Reads the file; a file that does not exist yet starts as an empty document.
        /// </summary>
        public virtual void Load()
        {
            string path = SourceUrl.ToFileSystemPath();
            Document = File.Exists(path) ? ReadXml(path) : new XmlDocument();
            _readTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        /// <summary>
        /// True when the file on disk was written after it was read.
        /// </summary>
        internal bool IsChangedOnDisk
        {
            get
            {
                string path = SourceUrl.ToFileSystemPath();
                return File.Exists(path) && File.GetLastWriteTimeUtc(path) != _readTime;
            }
        }

        public virtual void Save()
        {
            string path = SourceUrl.ToFileSystemPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (MemoryStream memory = SaveToMemory())
            {
                File.WriteAllBytes(path, memory.ToArray());
            }
            _readTime = File.GetLastWriteTimeUtc(path);
        }

        /// <summary>
        /// The file's content as it would be saved.
        /// </summary>
        public virtual MemoryStream SaveToMemory()
        {
            MemoryStream memory = new MemoryStream();
            Document.Save(memory);
            memory.Position = 0;
            return memory;
        }

        /// <summary>
        /// Points each link of the file to <paramref name="originalTarget"/> (to any place in it when it
        /// has no fragment) at <paramref name="newTarget"/>; returns the number of links changed.
        /// </summary>
        public virtual int RenameLinks(Url originalTarget, Url newTarget)
        {
            return RenameLinks(Document, SourceUrl, originalTarget, newTarget);
        }

        internal static int RenameLinks(XmlDocument document, IUrl sourceUrl, Url originalTarget, Url newTarget)
        {
            int changes = 0;
            foreach (XmlAttribute link in FindLinks(document))
            {
                Url target = new Url(link.Value).ToAbsoluteFile(sourceUrl);
                if (target.EqualsPlainNoCase(originalTarget) &&
                    (originalTarget.Fragment == null || string.Equals(target.Fragment, originalTarget.Fragment)))
                {
                    Url value = newTarget.ToRelativeFile(sourceUrl);
                    if (newTarget.Fragment == null)
                    {
                        value.Fragment = target.Fragment;
                    }
                    link.Value = value.ToString();
                    changes++;
                }
            }
            return changes;
        }

        /// <summary>
        /// The link attributes (href, src, linkTo) of the document.
        /// </summary>
        internal static XmlAttribute[] FindLinks(XmlDocument document)
        {
            XmlNodeList attributes = document.SelectNodes("//@*");
            return attributes.Cast<XmlAttribute>()
                .Where(a => LinkAttributes.Contains(a.LocalName, StringComparer.OrdinalIgnoreCase) && a.Value.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// The bookmarks a link to the file may name after '#': the names of its a elements and the ids of its
        /// elements, in document order.
        /// </summary>
        public string[] CollectBookmarks()
        {
            return Document.SelectNodes("//*[local-name()='a']/@name | //@id").Cast<XmlAttribute>().Select(a => a.Value).ToArray();
        }

        internal static XmlDocument ReadXml(string path)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                document.Load(reader);
            }
            return document;
        }
    }
}
