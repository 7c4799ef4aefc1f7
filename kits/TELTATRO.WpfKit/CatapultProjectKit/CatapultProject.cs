using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// An open project: the project file (an XML document, &lt;CatapultProject PrimaryTarget="..."/&gt;) and the
    /// folder it lies in, with the topics under Content/ and the project's files (targets, tag and variable
    /// sets) under Project/.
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
        /// The content of the project file, read again when the file changed on disk.
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                string path = SourceUrl?.ToFileSystemPath();
                if (_document != null && System.IO.File.Exists(path) && System.IO.File.GetLastWriteTimeUtc(path) != _readTime)
                {
                    Load(SourceUrl);
                }
                return _document;
            }
            private set { _document = value; }
        }

        private XmlDocument _document;

        // the project file's time when Document was read or saved
        private DateTime _readTime;

        // the loaded files, by NormalizedPlainPath
        private readonly Dictionary<string, CatapultFile> _files = new Dictionary<string, CatapultFile>();

        private CatapultContentAnalyzer _contentAnalyzer;

        /// <summary>
        /// The folder of the topics, snippets and micro content.
        /// </summary>
        public IUrl ContentFolder => new Url(BaseUrl, "Content/");

        /// <summary>
        /// The folder of the project's own files: targets, tag sets, variable sets.
        /// </summary>
        public IUrl ProjectFolder => new Url(BaseUrl, "Project/");

        public IUrl TargetFolder => new Url(ProjectFolder, "Targets/");

        public IUrl MetaTagSetFolder => new Url(ProjectFolder, "MetaTags/");

        /// <summary>
        /// Finds the project files that use a meta tag, meta enum value or link to a file.
        /// </summary>
        public CatapultContentAnalyzer ContentAnalyzer => _contentAnalyzer ?? (_contentAnalyzer = new CatapultContentAnalyzer(this));

        public UrlList CollectTargets()
        {
            return CollectFiles(ProjectFolder, CatapultTargetFile.ExtensionList);
        }

        public UrlList CollectFileTagSets()
        {
            return CollectFiles(ProjectFolder, CatapultFileTagSetFile.ExtensionList);
        }

        public UrlList CollectMetaTagSets()
        {
            return CollectFiles(MetaTagSetFolder, CatapultMetaTagSetFile.ExtensionList);
        }

        public UrlList CollectMicroContentSets()
        {
            return CollectFiles(ContentFolder, CatapultMicroContentFile.ExtensionList);
        }

        /// <summary>
        /// The target the project file names as PrimaryTarget (relative to the project's folder), else the first target; null if none.
        /// </summary>
        public IUrl GetPrimaryTargetUrl()
        {
            string primary = Document?.DocumentElement?.GetAttribute("PrimaryTarget");
            return string.IsNullOrEmpty(primary) ? CollectTargets().FirstOrDefault() : new Url(BaseUrl, primary);
        }

        /// <summary>
        /// The first entry of the project's tables of contents (the .fltoc files of the project folder: &lt;CatapultToc&gt;
        /// with nested &lt;TocEntry Title="..." Link="/Content/a.htm"&gt;, Link relative to the project's folder) that links
        /// <paramref name="url"/>: the table's url with the entry's "element:N" as its Tag (N in document order, the
        /// document element 0); null when no entry links it.
        /// </summary>
        public IUrl FindTocEntry(IUrl url)
        {
            foreach (IUrl tocUrl in CollectFiles(ProjectFolder, FileExtensions.Toc))
            {
                XmlElement root = TryLoadFile(tocUrl, false)?.Document?.DocumentElement;
                int index = 0;
                foreach (XmlElement element in root == null ? Enumerable.Empty<XmlElement>() : XmlNodeWrapper.Elements(root))
                {
                    if (element.LocalName == "TocEntry" && element.HasAttribute("Link")
                        && new Url(BaseUrl, element.GetAttribute("Link").TrimStart('/')).EqualsPlainNoCase(url))
                    {
                        return new Url(tocUrl) { Tag = "element:" + index };
                    }
                    index++;
                }
            }
            return null;
        }

        /// <summary>
        /// The file of <paramref name="url"/> as the kind its extension names, read once and shared until each
        /// caller has released it; read again when it changed on disk. Throws when it cannot be read.
        /// </summary>
        public CatapultFile LoadFile(IUrl url, bool loadAsTopic, bool deferProcess)
        {
            string key = url.ToUrl().ToPathOnly().NormalizedPlainPath;
            if (!_files.TryGetValue(key, out CatapultFile file) || file.IsChangedOnDisk)
            {
                CatapultFile loaded = CreateFile(url.ToUrl().ToPathOnly());
                loaded.Load();
                loaded.UseCount = file?.UseCount ?? 0;
                file = _files[key] = loaded;
            }
            file.UseCount++;
            return file;
        }

        /// <summary>
        /// As LoadFile; null when the file does not exist or cannot be read.
        /// </summary>
        public CatapultFile TryLoadFile(IUrl url, bool loadAsTopic)
        {
            if (url == null || !url.DoesFileExist())
            {
                return null;
            }
            try
            {
                return LoadFile(url, loadAsTopic, false);
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public CatapultTargetFile TryLoadTarget(IUrl url)
        {
            return TryLoadFile(url, false) as CatapultTargetFile;
        }

        public CatapultFileTagSetFile TryLoadFileTagSet(IUrl url)
        {
            return TryLoadFile(url, false) as CatapultFileTagSetFile;
        }

        /// <summary>
        /// Gives back a file of LoadFile; it is dropped when no caller holds it any more.
        /// </summary>
        public void ReleaseFile(CatapultFile file)
        {
            string key = file.SourceUrl.ToUrl().NormalizedPlainPath;
            if (--file.UseCount <= 0 && _files.TryGetValue(key, out CatapultFile loaded) && loaded == file)
            {
                _files.Remove(key);
            }
        }

        /// <summary>
        /// Points the project file's links to <paramref name="originalTarget"/> at <paramref name="newTarget"/>.
        /// </summary>
        public int RenameLinks(Url originalTarget, Url newTarget)
        {
            return CatapultFile.RenameLinks(Document, SourceUrl, originalTarget, newTarget);
        }

        /// <summary>
        /// The name of the kind of file <paramref name="url"/> is ("Topic", "Snippet", "Target", ...); null for
        /// the project file and files of no project kind.
        /// </summary>
        public static string GetFileType(IUrl url)
        {
            foreach (var type in FileTypes)
            {
                if (url.HasExtensionIn(type.Key))
                {
                    return type.Value;
                }
            }
            return null;
        }

        private static readonly KeyValuePair<string, string>[] FileTypes =
        {
            new KeyValuePair<string, string>(FileExtensions.Topic, "Topic"),
            new KeyValuePair<string, string>(FileExtensions.Snippet, "Snippet"),
            new KeyValuePair<string, string>(FileExtensions.MasterPage, "Master Page"),
            new KeyValuePair<string, string>(FileExtensions.MicroContent, "Micro Content"),
            new KeyValuePair<string, string>(FileExtensions.ConditionTagSet, "Condition Tag Set"),
            new KeyValuePair<string, string>(CatapultTargetFile.ExtensionList, "Target"),
            new KeyValuePair<string, string>(CatapultFileTagSetFile.ExtensionList, "File Tag Set"),
            new KeyValuePair<string, string>(CatapultMetaTagSetFile.ExtensionList, "Meta Tag Set"),
            new KeyValuePair<string, string>(CatapultVariableSetFile.ExtensionList, "Variable Set"),
            new KeyValuePair<string, string>("css", "Stylesheet"),
        };

        private CatapultFile CreateFile(Url url)
        {
            CatapultFile file = null;
            CreateFileOfKind(url, ref file);
            if (file != null)
            {
                return file;
            }
            if (url.HasExtensionIn(CatapultTargetFile.ExtensionList))
            {
                return new CatapultTargetFile(this, url);
            }
            if (url.HasExtensionIn(CatapultFileTagSetFile.ExtensionList))
            {
                return new CatapultFileTagSetFile(this, url);
            }
            if (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList))
            {
                return new CatapultMetaTagSetFile(this, url);
            }
            if (url.HasExtensionIn(CatapultMicroContentFile.ExtensionList))
            {
                return new CatapultMicroContentFile(this, url);
            }
            if (url.HasExtensionIn(CatapultVariableSetFile.ExtensionList))
            {
                return new CatapultVariableSetFile(this, url);
            }
            return new CatapultFile(this, url);
        }

        /// <summary>
        /// Lets another part of the project (a partial file) create the files of its own kind.
        /// </summary>
        partial void CreateFileOfKind(Url url, ref CatapultFile file);

        private static UrlList CollectFiles(IUrl folder, string extensionList)
        {
            return FileSystem.Shared.CollectFiles(folder, Url.ExtensionListToPatternList(extensionList), FileTreeOperation.Everything, HiddenAttributeOperation.DoNotShow);
        }

        /// <summary>
        /// Reads the project file <paramref name="url"/>.
        /// </summary>
        public void Load(IUrl url)
        {
            XmlDocument document = new XmlDocument();
            _readTime = System.IO.File.GetLastWriteTimeUtc(url.ToFileSystemPath());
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
            if (_document != null && SourceUrl != null)
            {
                _document.Save(SourceUrl.ToFileSystemPath());
                _readTime = System.IO.File.GetLastWriteTimeUtc(SourceUrl.ToFileSystemPath());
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
            _files.Clear();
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
