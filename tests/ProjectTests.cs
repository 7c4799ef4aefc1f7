/*
 * Tests that build a fresh sample project on disk and open it with CatapultProject.TryLoadProject.
 * They check how the project lists its targets, micro content sets and file tag sets, finds a
 * file's table of contents entry, and names file types. They also check link and meta tag rewrites
 * in other files, the bookmarks of a file, and the sharing of loaded files counted by caller.
 * Tests that open the project do so in a using block, so edits saved inside it are read back from
 * disk only after the project is disposed.
 */
using System;
using System.IO;
using System.Linq;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// A small project in a new temporary folder: two topics (one links to the other), a snippet, a micro
    /// content set, two targets and a file tag set.
    /// </summary>
    internal static class SampleProject
    {
        /// <summary>
        /// Returns the folder path; the project file at its top is the one Open reads.
        /// </summary>
        public static string Create()
        {
            // The GUID in "N" format gives every call its own folder, so tests never see each
            // other's files.
            string folder = Path.Combine(Path.GetTempPath(), "teltatro-" + Guid.NewGuid().ToString("N"));
            // PrimaryTarget is relative to the project folder; GetPrimaryTargetUrl is expected to
            // resolve it to Web.fltar.
            Write(folder, "Sample.flprj", "<CatapultProject PrimaryTarget=\"Project/Targets/Web.fltar\" />");
            // The link's "Next.htm#top" resolves against Intro's own folder. The meta tag holds
            // two comma-separated values, and the meta enum test renames one of them.
            Write(folder, "Content/Topics/Intro.htm", "<html><body><h1>Intro</h1><a href=\"Next.htm#top\">next</a>"
                + "<MetaTagList><MetaTagSet DefinitionUrl=\"Product.flmts\"><MetaTag Name=\"Platform\" Content=\"Linux,Windows\" /></MetaTagSet></MetaTagList></body></html>");
            Write(folder, "Content/Topics/Next.htm", "<html><body><h1 id=\"top\">Next</h1></body></html>");
            Write(folder, "Content/Resources/Snippets/Note.flsnp", "<html><body><p>Note</p></body></html>");
            // linkTo is relative to the Content folder, so this set is a second incoming link to
            // Next.htm beside Intro's.
            Write(folder, "Content/Answers.flmco", "<MicroContentSet><MicroContent id=\"a\" linkTo=\"Topics/Next.htm#top\" /></MicroContentSet>");
            Write(folder, "Project/Targets/Web.fltar", "<CatapultTarget Type=\"HTML5\" />");
            // OutputFolder is relative; the test expects it resolved under the project folder as a
            // folder URL.
            Write(folder, "Project/Targets/Print.fltar", "<CatapultTarget Type=\"XPS\" OutputFolder=\"Out/Print\" />");
            Write(folder, "Project/FileTags/Areas.flfts", "<CatapultFileTagSet><FileTag Name=\"Setup\" /><FileTag Name=\"Use\" /></CatapultFileTagSet>");
            return folder;
        }

        public static CatapultProject Open(string folder)
        {
            return CatapultProject.TryLoadProject(new Url(Path.Combine(folder, "Sample.flprj")));
        }

        public static Url UrlOf(string folder, string relative)
        {
            return new Url(Path.Combine(folder, relative));
        }

        private static void Write(string folder, string relative, string text)
        {
            string path = Path.Combine(folder, relative);
            // WriteAllText does not create missing folders, so the nested parents are made first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }

    public class ProjectTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this initializer gives every test its own
        /// untouched project.
        /// </summary>
        private readonly string _folder = SampleProject.Create();

        [Fact]
        public void CollectsTheProjectsFilesOfEachKind()
        {
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                // Print comes before Web, matching the file names in ordinal order.
                Assert.Equal(new[] { "Print.fltar", "Web.fltar" }, project.CollectTargets().Select(u => u.Name));
                Assert.Equal("Web.fltar", project.GetPrimaryTargetUrl().Name);
                Assert.Equal(new[] { "Answers.flmco" }, project.CollectMicroContentSets().Select(u => u.Name));

                // Single fails unless exactly one tag set is found; the set's Name is its file
                // name without the extension.
                CatapultFileTagSetFile tags = project.TryLoadFileTagSet(project.CollectFileTagSets().Single());
                Assert.Equal("Areas", tags.Name);
                Assert.Equal(new[] { "Setup", "Use" }, tags.CollectNames());

                CatapultTargetFile print = project.TryLoadTarget(SampleProject.UrlOf(_folder, "Project/Targets/Print.fltar"));
                Assert.True(print.IsXps);
                // The expected URL ends in a slash, marking a folder, and is compared with the
                // Url's own Equals rather than as text.
                Assert.True(SampleProject.UrlOf(_folder, "Out/Print/").Equals(print.OutputFolder));
                // Made relative to TopFolder, the target's URL is only its file name, so TopFolder
                // is the Targets folder.
                Assert.Equal("Print.fltar", print.SourceUrl.ToRelative(print.TopFolder).ToString());
            }
        }

        [Fact]
        public void ATocEntryThatLinksTheFileIsFoundForLocateInToc()
        {
            // The TOC is written before the project opens so the project can find it. Its links
            // are rooted at the project folder.
            File.WriteAllText(Path.Combine(_folder, "Project/Main.fltoc"), "<CatapultToc><TocEntry Title=\"Intro\" Link=\"/Content/Topics/Intro.htm\">"
                + "<TocEntry Title=\"Next\" Link=\"/Content/Topics/Next.htm\" /></TocEntry></CatapultToc>");
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                IUrl entry = project.FindTocEntry(SampleProject.UrlOf(_folder, "Content/Topics/Next.htm"));
                Assert.Equal("Main.fltoc", entry.Name);
                // Tag locates the matched entry inside Main.fltoc: here the nested Next entry, not
                // its Intro parent.
                Assert.Equal("element:2", entry.Tag);
                // The snippet appears in no TOC entry, so the lookup returns null instead of
                // throwing.
                Assert.Null(project.FindTocEntry(SampleProject.UrlOf(_folder, "Content/Resources/Snippets/Note.flsnp")));
            }
        }

        [Fact]
        public void GetFileTypeNamesTopicsAndSnippetsButNotTheProject()
        {
            Assert.Equal("Topic", CatapultProject.GetFileType(SampleProject.UrlOf(_folder, "Content/Topics/Intro.htm")));
            Assert.Equal("Snippet", CatapultProject.GetFileType(SampleProject.UrlOf(_folder, "Content/Resources/Snippets/Note.flsnp")));
            // The project file itself is neither a topic nor a snippet and gets no type name.
            Assert.Null(CatapultProject.GetFileType(SampleProject.UrlOf(_folder, "Sample.flprj")));
        }

        [Fact]
        public void RenameLinksRewritesTheLinksOfAnotherFile()
        {
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                Url next = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
                // Both Intro's href and the micro content set's linkTo point at Next.htm. The Path
                // column is relative to the project folder, and sorting makes the check
                // independent of row order.
                var links = project.ContentAnalyzer.LookupIncomingFileLinks(next);
                Assert.Equal(new[] { "Content/Answers.flmco", "Content/Topics/Intro.htm" },
                    links.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Path"]).OrderBy(p => p));

                // Clone leaves next unchanged while the copy gets the fragment that Intro's link
                // carries.
                Url from = next.Clone();
                from.Fragment = "top";
                Url to = SampleProject.UrlOf(_folder, "Content/Topics/Moved/Next.htm");
                CatapultFile intro = project.TryLoadFile(SampleProject.UrlOf(_folder, "Content/Topics/Intro.htm"), false);
                // The return value counts the links rewritten: the one href in Intro.
                Assert.Equal(1, intro.RenameLinks(from, to));
                // Only Save puts the rewrite on disk. The new href is relative to Intro's folder
                // and keeps the fragment.
                intro.Save();
            }
            Assert.Contains("href=\"Moved/Next.htm#top\"", File.ReadAllText(Path.Combine(_folder, "Content/Topics/Intro.htm")));
        }

        [Fact]
        public void AFilesBookmarksAreItsAnchorNamesAndElementIds()
        {
            File.WriteAllText(Path.Combine(_folder, "Content/Topics/Steps.htm"), "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>"
                + "<h1 id=\"top\">Steps</h1><p><a name=\"step1\"></a>One</p><a href=\"Next.htm\">next</a></body></html>");
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                CatapultFile steps = project.TryLoadFile(SampleProject.UrlOf(_folder, "Content/Topics/Steps.htm"), true);
                // Bookmarks come in document order, first the h1 id and then the anchor name. The
                // anchor holding only an href adds none.
                Assert.Equal(new[] { "top", "step1" }, steps.CollectBookmarks());
            }
        }

        [Fact]
        public void LoadFileSharesOneFileUntilEachCallerReleasedIt()
        {
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                Url url = SampleProject.UrlOf(_folder, "Content/Answers.flmco");
                // The .flmco file loads as a micro content file. Trace of holders: load (1), load
                // returns the same object (2), release (1), load again (2), two releases (0), so
                // the last load creates a new object.
                CatapultFile first = project.LoadFile(url, false, true);
                Assert.IsType<CatapultMicroContentFile>(first);
                Assert.Same(first, project.LoadFile(url, false, true));
                project.ReleaseFile(first);
                Assert.Same(first, project.LoadFile(url, false, true));
                project.ReleaseFile(first);
                project.ReleaseFile(first);
                Assert.NotSame(first, project.LoadFile(url, false, true));
                // A missing file gives null rather than an exception.
                Assert.Null(project.TryLoadFile(SampleProject.UrlOf(_folder, "Content/Missing.htm"), false));
            }
        }

        [Fact]
        public void AMetaEnumValueRenameReachesTheFilesThatUseIt()
        {
            using (CatapultProject project = SampleProject.Open(_folder))
            {
                // The name matches the DefinitionUrl of Intro's meta tag set, resolved in the
                // project's meta tag set folder.
                Url definition = new Url(project.MetaTagSetFolder, "Product.flmts");
                // "Linux" is one of the comma-separated values of Intro's Platform tag; "Mac" is
                // in no file, so that lookup has no rows.
                var files = project.ContentAnalyzer.LookupFilesUsingMetaEnumValue("Platform", "Linux", definition);
                Assert.Equal("Content/Topics/Intro.htm", files.Rows.Cast<System.Data.DataRow>().Single()["Path"]);
                Assert.Equal(0, project.ContentAnalyzer.LookupFilesUsingMetaEnumValue("Platform", "Mac", definition).Rows.Count);

                Url intro = new Url(project.BaseUrl, "Content/Topics/Intro.htm");
                // Keyed by the normalized plain path of each file to patch. Each entry gives the
                // old and new value and the definition as file name plus tag name.
                var renames = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<CatapultRenamedSelector>>
                {
                    [intro.NormalizedPlainPath] = new() { new CatapultRenamedSelector { OldVarName = "Linux", NewVarName = "Unix", OldVarDef = "Product.flmts/Platform", NewVarDef = "Product.flmts/Platform", Path = intro } }
                };
                CatapultRenamedSelector.PatchSelectorLinks(project, renames, "metaEnums");
            }
            // Only the renamed value changes; "Windows" keeps its place after the comma.
            Assert.Contains("Content=\"Unix,Windows\"", File.ReadAllText(Path.Combine(_folder, "Content/Topics/Intro.htm")));
        }
    }
}
