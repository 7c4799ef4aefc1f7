using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// Finds the project's files (the project file and the XML files under Content/ and Project/) that use a
    /// meta tag, a meta enum value or link to a file, by reading them from disk. Each lookup gives a table
    /// with a "Path" column: the file's path relative to the project's folder.
    /// </summary>
    /// <remarks>
    /// Meta tag values lie in &lt;MetaTagSet DefinitionUrl="..."&gt;&lt;MetaTag Name="..." Content="a,b"/&gt;
    /// elements; DefinitionUrl is relative to the project's MetaTagSetFolder.
    /// </remarks>
    public class CatapultContentAnalyzer
    {
        private readonly CatapultProject _project;

        public CatapultContentAnalyzer(CatapultProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The files that give a value to the tag <paramref name="name"/> of the meta tag set <paramref name="definitionUrl"/>.
        /// </summary>
        public DataTable LookupFilesUsingMetaTag(string name, IUrl definitionUrl)
        {
            return Lookup(document => FindMetaTags(_project, document, definitionUrl, name).Any());
        }

        /// <summary>
        /// The files whose value of the tag <paramref name="name"/> holds <paramref name="value"/>.
        /// </summary>
        public DataTable LookupFilesUsingMetaEnumValue(string name, string value, IUrl definitionUrl)
        {
            return Lookup(document => FindMetaTags(_project, document, definitionUrl, name)
                .Any(tag => tag.GetAttribute("Content").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(value)));
        }

        /// <summary>
        /// The links to <paramref name="url"/> (any place in it) in the project's files: "Path" and "Fragment" (of the link; DBNull if none).
        /// </summary>
        public DataTable LookupIncomingFileLinks(IUrl url)
        {
            DataTable table = NewTable();
            table.Columns.Add("Fragment", typeof(string));
            foreach (Url file in CollectFiles())
            {
                XmlDocument document = TryRead(file);
                foreach (XmlAttribute link in document == null ? new XmlAttribute[0] : CatapultFile.FindLinks(document))
                {
                    Url target = new Url(link.Value).ToAbsoluteFile(file);
                    if (target.EqualsPlainNoCase(url))
                    {
                        table.Rows.Add(file.ToRelative(_project.BaseUrl).ToString(), (object)target.Fragment ?? DBNull.Value);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// The MetaTag elements named <paramref name="name"/> of the MetaTagSet elements for <paramref name="definitionUrl"/>.
        /// </summary>
        internal static IEnumerable<XmlElement> FindMetaTags(CatapultProject project, XmlDocument document, IUrl definitionUrl, string name)
        {
            return document.SelectNodes("//*[local-name()='MetaTagSet'][@DefinitionUrl]").Cast<XmlElement>()
                .Where(set => new Url(project.MetaTagSetFolder, set.GetAttribute("DefinitionUrl")).EqualsPlainNoCase(definitionUrl))
                .SelectMany(set => set.ChildNodes.OfType<XmlElement>())
                .Where(tag => tag.LocalName == "MetaTag" && tag.GetAttribute("Name") == name);
        }

        private DataTable Lookup(Func<XmlDocument, bool> uses)
        {
            DataTable table = NewTable();
            foreach (Url file in CollectFiles())
            {
                XmlDocument document = TryRead(file);
                if (document != null && uses(document))
                {
                    table.Rows.Add(file.ToRelative(_project.BaseUrl).ToString());
                }
            }
            return table;
        }

        private static DataTable NewTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Path", typeof(string));
            return table;
        }

        private IEnumerable<Url> CollectFiles()
        {
            string patterns = Url.ExtensionListToPatternList(FileExtensions.Union(FileExtensions.Topic, FileExtensions.Snippet,
                FileExtensions.MasterPage, FileExtensions.MicroContent, CatapultTargetFile.ExtensionList, FileSystem.PropertyFileExtension));
            UrlList files = new UrlList { _project.SourceUrl.ToUrl() };
            foreach (IUrl folder in new[] { _project.ContentFolder, _project.ProjectFolder })
            {
                files.AddRange(FileSystem.Shared.CollectFiles(folder, patterns, FileTreeOperation.Everything, HiddenAttributeOperation.DoNotShow));
            }
            return files;
        }

        private static XmlDocument TryRead(Url file)
        {
            try
            {
                return CatapultFile.ReadXml(file.ToFileSystemPath());
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
