/*
 * Tests the meta tag editing logic against a fresh sample project. The constructor writes a set
 * definition with a text tag, a custom-list tag and a file-tag-list tag. It also writes a project
 * file that gives Platform the value Linux and an Intro topic that gives it Linux,Windows, and
 * only then opens the project. Load turns each set model of a document into a MetaTagSet view
 * model, all sharing one OperationManager, so a test's Undo and Redo counts span every set it
 * loaded. Tests edit through these view models or their models, save to a file or an XmlDocument,
 * then reload to check what was written.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// The meta tag views' logic (MetaTagSet, MetaTag, MetaEnumValue, the Mass* view models) over the XmlKit models,
    /// on the sample project with a meta tag set file: a text tag, a list tag and a file-tag list.
    /// </summary>
    public class MetaTagsTests
    {
        // What MetaTagSet reads of the editor view or of the Meta Tags page.
        private class View : IMetaTagsView
        {
            /// <summary>
            /// Load sets these two flags as opposites: definitions mode for the .flmts set file,
            /// direct values mode for a topic whose own values are edited.
            /// </summary>
            public bool IsDefinitionsMode { get; set; }
            public bool DirectValuesMode { get; set; }
            /// <summary>
            /// Fixed at true; no test varies it.
            /// </summary>
            public bool EnableIncludeToOutput => true;
            public CatapultProject Project { get; set; }
            public XmlElement XmlRootElement { get; set; }
            /// <summary>
            /// Load adds the project's one file tag set here, and Single throws if the project
            /// collects none or several; the Area tag's items Setup and Use are expected to come
            /// from it.
            /// </summary>
            public ObservableCollection<CatapultFileTagSetFile> FileTagSetFiles { get; } = new ObservableCollection<CatapultFileTagSetFile>();
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own sample folder and
        /// project, and the files written in the constructor are fresh each time.
        /// </summary>
        private readonly string _folder = SampleProject.Create();
        private readonly CatapultProject _project;
        /// <summary>
        /// Shared by every set a test loads, so Undo(n) and Redo(n) count operations across all of
        /// them, not per set.
        /// </summary>
        private readonly OperationManager _operations = new OperationManager(null);

        public MetaTagsTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Project", "MetaTags"));
            // Audience is a text tag with content All, Platform a custom list of Linux and Mac,
            // and Area a list whose items are read from the file tag set file named in EnumUrl.
            File.WriteAllText(Path.Combine(_folder, "Project", "MetaTags", "Product.flmts"),
                "<MetaTagSet Name=\"Product\"><MetaTag Name=\"Audience\" ContentType=\"Text\" Content=\"All\" />"
                + "<MetaTag Name=\"Platform\" ContentType=\"EnumCustom\" Enum=\"Linux,Mac\" />"
                + "<MetaTag Name=\"Area\" ContentType=\"EnumUrl\" EnumUrl=\"Project/FileTags/Areas.flfts\" /></MetaTagSet>");
            // The project file sets Platform to Linux; a topic with no value of its own is
            // expected to show this as the tag's DefaultContent, with the project file as its
            // source.
            File.WriteAllText(Path.Combine(_folder, "Sample.flprj"), "<CatapultProject><MetaTagList><MetaTagSet DefinitionUrl=\"Product.flmts\">"
                + "<MetaTag Name=\"Platform\" Content=\"Linux\" /></MetaTagSet></MetaTagList></CatapultProject>");
            // Intro gives Platform its own value Linux,Windows, which includes an item the
            // definition does not list.
            File.WriteAllText(Path.Combine(_folder, "Content", "Topics", "Intro.htm"), "<html><head><MetaTagList><MetaTagSet DefinitionUrl=\"Product.flmts\">"
                + "<MetaTag Name=\"Platform\" Content=\"Linux,Windows\" /></MetaTagSet></MetaTagList></head><body /></html>");
            // Opened after all files are written, so the project reads the new set definition and
            // the values above.
            _project = SampleProject.Open(_folder);
        }

        private Url SetUrl => SampleProject.UrlOf(_folder, "Project/MetaTags/Product.flmts");

        // The sets of a file, as the editor view loads them (UpdateMetaTags).
        private List<MetaTagSet> Load(XmlDocument document, Url url, bool definitions)
        {
            var view = new View { IsDefinitionsMode = definitions, DirectValuesMode = !definitions, Project = _project, XmlRootElement = document.DocumentElement };
            view.FileTagSetFiles.Add(_project.TryLoadFileTagSet(_project.CollectFileTagSets().Single()));
            var sets = new List<MetaTagSet>();
            // OrderBy(x => x) sorts with the default comparer of the set models, so the order of
            // the returned sets, such as Product before Custom, comes from the models' own
            // comparison.
            foreach (var model in MetaTagsHelper.GetMetaUI(_project, document.DocumentElement, url, view.DirectValuesMode, new ChangeTracker(), new SnippetCache(),
                EditorHelper.XmlDocumentLoader, null, null, null, null, null, null, true).OrderBy(x => x))
            {
                var set = new MetaTagSet(view);
                set.Load(model);
                // The operation manager and change tracker are attached only after Load(model) has
                // filled the set.
                set.OperationManager = _operations;
                set.ChangesTracker = new ViewModelChangesTracker();
                sets.Add(set);
            }
            return sets;
        }

        private static XmlDocument Read(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            return document;
        }

        /// <summary>
        /// Single throws if no tag or more than one tag has the name, so a missing tag fails the
        /// test here.
        /// </summary>
        private static MetaTag Tag(MetaTagSet set, string name) => set.MetaTags.Single(x => x.Name == name);

        /// <summary>
        /// Delivers a command straight to a view model's OnCommand, with the other context
        /// arguments null or false.
        /// </summary>
        private static void Run(IResponderController target, Command command) => target.OnCommand(new CommandContext(command, null, null, false));

        [Fact]
        public void TheSetEditorAddsRenamesAndDeletesTagsAndItemsUndoably()
        {
            MetaTagSet set = Load(Read(SetUrl.ToFileSystemPath()), SetUrl, true).Single();
            // Tags are listed sorted by name, not in the file's order Audience, Platform, Area.
            Assert.Equal(new[] { "Area", "Audience", "Platform" }, set.MetaTags.Select(x => x.Name));
            Assert.Equal(new[] { "Setup", "Use" }, Tag(set, "Area").EnumValues.Select(x => x.Name));

            set.AddMetaTag(MetaTagContentType.EnumCustom, "Add");
            MetaTag added = set.MetaTags.Last();
            Assert.Single(added.EnumValues); // a new list tag gets its first, empty item
            added.Name = "Version";
            // Adding the tag and renaming it are two operations: the first Undo(1) reverts only
            // the name, the second removes the tag, and Redo(2) replays both.
            _operations.Undo(1);
            // The ?? lets the check pass whether the undone name comes back as null or as an empty
            // string.
            Assert.Equal("", added.Name ?? "");
            _operations.Undo(1);
            Assert.Equal(3, set.MetaTags.Count);
            _operations.Redo(2);
            Assert.Equal("Version", set.MetaTags.Last().Name);

            MetaTag platform = Tag(set, "Platform");
            // The new item starts empty; naming it Windows writes the whole list back into the
            // model's comma-joined Enum string.
            Run(platform, new MetaTagEnumNewCommand());
            platform.EnumValues.Last().Name = "Windows";
            Assert.Equal("Linux,Mac,Windows", platform.Model.Enum);
            // Deleting the first item rewrites Enum as Mac,Windows, and one Undo puts Linux back
            // first, not at the end.
            Run(platform.EnumValues[0], new MetaTagEnumDeleteCommand());
            Assert.Equal("Mac,Windows", platform.Model.Enum);
            _operations.Undo(1);
            Assert.Equal("Linux,Mac,Windows", platform.Model.Enum);

            // deleted and brought back at its place, in the view and in the model alike
            Run(Tag(set, "Audience"), new MetaTagDeleteCommand());
            // The delete reaches the set model, not just the view's tag collection.
            Assert.DoesNotContain(set.Model, x => x.Name == "Audience");
            _operations.Undo(1);
            // Assert.Equal compares the two sequences element by element, so the restored model
            // must sit at the same index in both.
            Assert.Equal(set.MetaTags.Select(x => x.Model), set.Model);
        }

        [Fact]
        public void SavingTheSetFileReadsBackTheSame()
        {
            XmlDocument document = Read(SetUrl.ToFileSystemPath());
            MetaTagSet set = Load(document, SetUrl, true).Single();
            set.AddMetaTag(MetaTagContentType.Text, "Add");
            set.MetaTags.Last().Name = "Owner";
            // Area's EnumUrl is cleared here and is expected to read back as null after the save.
            Tag(set, "Area").EnumUrl = null;

            // Writing the serialized set over the definition file lets the reload below go through
            // the same Load path as the first read.
            File.WriteAllBytes(SetUrl.ToFileSystemPath(), set.SaveToMemoryStream(SetUrl).ToArray());
            MetaTagSetModel read = Load(Read(SetUrl.ToFileSystemPath()), SetUrl, true).Single().Model;
            Assert.Equal(new[] { "Area", "Audience", "Owner", "Platform" }, read.Select(x => x.Name));
            // The tag written as EnumCustom reads back with content type List, and its items
            // Linux,Mac are unchanged.
            Assert.Equal(MetaTagContentType.List, read.Single(x => x.Name == "Platform").ContentType);
            Assert.Equal("Linux,Mac", read.Single(x => x.Name == "Platform").Enum);
            Assert.Null(read.Single(x => x.Name == "Area").EnumUrl);
            // Audience's content All, which no edit touched, survives the rewrite.
            Assert.Equal("All", read.Single(x => x.Name == "Audience").Content);
        }

        [Fact]
        public void TheSetFileIsWrittenOneTagALine()
        {
            XmlDocument document = _project.LoadFile(SetUrl, false, false).Document; // as the set editor reads it
            // A new model with two tags replaces the definitions in the loaded document; a tag
            // given no content type is written as Text, as the expected lines show.
            var set = new MetaTagSetModel { Name = "Indented" };
            set.Add(new MetaTagModel(set) { Name = "Audience" });
            set.Add(new MetaTagModel(set) { Name = "Owner" });
            set.SaveDefinitions(document, SetUrl, _project.MetaTagSetFolder);

            var stream = new MemoryStream();
            XmlDocumentWrapper.SaveAsXhtml(document, stream); // as the set editor saves it (MetaTagSet.SaveToMemoryStream)
            // Splitting on newlines and trimming a trailing CR keeps the check independent of line
            // endings; each tag is expected on its own line with a two-space indent.
            Assert.Equal(new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<MetaTagSet Name=\"Indented\">", "  <MetaTag Name=\"Audience\" ContentType=\"Text\" />", "  <MetaTag Name=\"Owner\" ContentType=\"Text\" />", "</MetaTagSet>" },
                Encoding.UTF8.GetString(stream.ToArray()).Split('\n').Select(x => x.TrimEnd('\r')));
        }

        [Fact]
        public void ADuplicateOrEmptyNameIsAnError()
        {
            MetaTagSet set = Load(Read(SetUrl.ToFileSystemPath()), SetUrl, true).Single();
            set.AddMetaTag(MetaTagContentType.Text, "Add");
            MetaTag added = set.MetaTags.Last();
            // Errors are read through INotifyDataErrorInfo by property name; a freshly added tag
            // has an empty name, so exactly one error is expected.
            Assert.Equal("The meta tag name cannot be empty.", ((INotifyDataErrorInfo)added).GetErrors("Name").Cast<string>().Single());
            // Taking an existing tag's name replaces the empty-name error with one duplicate-name
            // error.
            added.Name = "Audience";
            Assert.Equal("The set already contains meta tag with 'Audience' name.", ((INotifyDataErrorInfo)added).GetErrors("Name").Cast<string>().Single());

            MetaTag platform = Tag(set, "Platform");
            // Renaming Linux to Mac leaves the list with Mac twice.
            platform.EnumValues[0].Name = "Mac";
            Assert.True(platform.HasEnumErrors);
            Assert.Equal("Linux,Mac", platform.Model.Enum); // a list in error is not written
        }

        [Fact]
        public void TheFileTagSetCommandCarriesItsTagWhenItRuns()
        {
            MetaTag area = Tag(Load(Read(SetUrl.ToFileSystemPath()), SetUrl, true).Single(), "Area");
            var cc = new CommandContext(new MetaTagFileTagSetsDialogCommand(), null, null, false);
            // OnCommand returns false and sets the context's Argument to the tag, so whatever
            // handles the command next knows which tag it is for.
            Assert.False(area.OnCommand(cc)); // the view opens the menu
            Assert.Same(area, cc.Argument);
        }

        [Fact]
        public void TheMetaTagsPageWritesADirectValueIntoTheFilesHead()
        {
            Url topicUrl = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
            XmlDocument topic = Read(topicUrl.ToFileSystemPath());
            // In direct values mode the topic is expected to get two sets, Product first and then
            // one named Custom.
            List<MetaTagSet> sets = Load(topic, topicUrl, false);
            Assert.Equal(new[] { "Product", "Custom" }, sets.Select(x => x.Name));
            MetaTag platform = Tag(sets[0], "Platform");
            Assert.Null(platform.Content); // direct values only
            // Next sets no Platform value, so the model reports the project file's Linux as the
            // inherited default, with the project file as its only source.
            Assert.Equal("Linux", platform.Model.DefaultContent);
            Assert.Equal(new[] { _project.SourceUrl }, platform.Model.DefaultContentSetUrl);

            Tag(sets[0], "Audience").Content = "Beginners";
            // Setting Content marks the tag as holding a direct value of this file.
            Assert.True(Tag(sets[0], "Audience").HasDirectValue);
            foreach (MetaTagSet set in sets)
            {
                set.Model.SaveTags(topic, set.Url, false); // as the page does when the properties editor saves
            }

            // The saved values are expected in a MetaTagList under the document's head.
            Assert.NotNull(XmlNodeWrapper.LookupNode(topic, "head/MetaTagList"));
            List<MetaTagSet> read = Load(topic, topicUrl, false);
            Assert.Equal("Beginners", Tag(read[0], "Audience").Content);
            // Platform was never set directly, so nothing is written for it and after the reload
            // it still only inherits.
            Assert.False(Tag(read[0], "Platform").HasDirectValue);
        }

        [Fact]
        public void ThePagesOkOnATopicWithInlineMarkupChangesOnlyItsMetaTagList()
        {
            Url topicUrl = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
            // The inline b and i elements and the spaces between them let the comparison below
            // show that saving touches nothing outside MetaTagList.
            string text = "<?xml version=\"1.0\" encoding=\"utf-8\"?><html><head><MetaTagList /></head><body><p>Hello <b>big</b> <i>world</i></p></body></html>";
            File.WriteAllText(topicUrl.ToFileSystemPath(), text);
            var topic = new XmlDocument { PreserveWhitespace = true }; // as the properties editor reads it
            topic.Load(topicUrl.ToFileSystemPath());
            List<MetaTagSet> sets = Load(topic, topicUrl, false);
            Tag(sets[0], "Audience").Content = "Beginners";
            foreach (MetaTagSet set in sets)
            {
                set.Model.SaveTags(topic, set.Url, false);
            }

            var stream = new MemoryStream();
            XmlDocumentWrapper.SaveAsXhtml(topic, stream); // as the properties editor saves it
            // Only Audience is written, inside a set element naming Product.flmts; the rest of the
            // output must match the input text exactly.
            Assert.Equal(text.Replace("<MetaTagList />", "<MetaTagList><MetaTagSet DefinitionUrl=\"Product.flmts\"><MetaTag Name=\"Audience\" Content=\"Beginners\" /></MetaTagSet></MetaTagList>"),
                Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void AddingAListItemLeavesAFilesEmptyValueEmpty()
        {
            string next = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm").ToFileSystemPath();
            // Next's Platform tag has no Content attribute, that is, an empty value.
            File.WriteAllText(next, "<html><head><MetaTagList><MetaTagSet DefinitionUrl=\"Product.flmts\"><MetaTag Name=\"Platform\" /></MetaTagSet></MetaTagList></head><body /></html>");

            // the set editor's save renames an item in the files that hold its old name; a new item's is ""
            var renames = _project.ContentAnalyzer.LookupFilesUsingMetaEnumValue("Platform", "", SetUrl).Rows.Cast<DataRow>().ToDictionary(row => (string)row["Path"],
                row => new List<CatapultRenamedSelector> { new CatapultRenamedSelector { OldVarName = "", NewVarName = "BSD", OldVarDef = "Product.flmts/Platform",
                    NewVarDef = "Product.flmts/Platform", Path = new Url(_project.BaseUrl, (string)row["Path"]) } });
            // Each file found for the empty value gets one rename from "" to BSD within
            // Product.flmts/Platform; patching is expected to leave the missing Content attribute
            // missing.
            CatapultRenamedSelector.PatchSelectorLinks(_project, renames, "metaEnums");
            Assert.False(((XmlElement)Read(next).SelectSingleNode("//MetaTag[@Name='Platform']")).HasAttribute("Content"));
        }

        [Fact]
        public void ARenamedTagsProjectValueIsInheritedAfterTheRename()
        {
            Url topicUrl = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
            // Before the rename Next inherits Linux from the project file.
            Assert.Equal("Linux", Tag(Load(Read(topicUrl.ToFileSystemPath()), topicUrl, false)[0], "Platform").Model.DefaultContent);

            MetaTagSet set = Load(Read(SetUrl.ToFileSystemPath()), SetUrl, true).Single();
            // The rename changes only the definition; the project file still names Platform until
            // it is patched below.
            Tag(set, "Platform").Name = "OS";
            File.WriteAllBytes(SetUrl.ToFileSystemPath(), set.SaveToMemoryStream(SetUrl).ToArray());
            // as the set editor's save renames the tag in the files that use it: here the project file
            var renames = new Dictionary<string, List<CatapultRenamedSelector>> { [_project.SourceUrl.ToUrl().NormalizedPlainPath] = new List<CatapultRenamedSelector>
                { new CatapultRenamedSelector { OldVarName = "Product.flmts/Platform", NewVarName = "Product.flmts/OS", Path = _project.SourceUrl.ToUrl() } } };
            // The dictionary is keyed by the project file's normalized plain path; the metaTags
            // kind patches tag names, where the earlier test used metaEnums for list items.
            CatapultRenamedSelector.PatchSelectorLinks(_project, renames, "metaTags");

            // After the patch, inheritance follows the new name OS.
            Assert.Equal("Linux", Tag(Load(Read(topicUrl.ToFileSystemPath()), topicUrl, false)[0], "OS").Model.DefaultContent);
        }

        [Fact]
        public void ASealedSetsOwnValueSurvivesASaveOfAnotherTag()
        {
            // Legal is a second definition with one text tag, used only in this test.
            File.WriteAllText(Path.Combine(_folder, "Project", "MetaTags", "Legal.flmts"), "<MetaTagSet Name=\"Legal\"><MetaTag Name=\"Copyright\" ContentType=\"Text\" /></MetaTagSet>");
            Url targetUrl = SampleProject.UrlOf(_folder, "Project/Targets/Sealing.fltar");
            // The target lists the Legal set with Sealed set to true.
            File.WriteAllText(targetUrl.ToFileSystemPath(), "<CatapultTarget Type=\"HTML5\"><MetaTagList><MetaTagSet DefinitionUrl=\"Legal.flmts\" Sealed=\"true\" /></MetaTagList></CatapultTarget>");
            Url topicUrl = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
            File.WriteAllText(topicUrl.ToFileSystemPath(), "<html><head><MetaTagList><MetaTagSet DefinitionUrl=\"Legal.flmts\"><MetaTag Name=\"Copyright\" Content=\"Mine\" /></MetaTagSet>"
                + "</MetaTagList></head><body /></html>");
            XmlDocument topic = Read(topicUrl.ToFileSystemPath());

            // Built straight from GetMetaUI with the target passed, so the target's sealing is
            // applied; no view models are involved here.
            List<MetaTagSetModel> sets = MetaTagsHelper.GetMetaUI(_project, topic.DocumentElement, topicUrl, true, new ChangeTracker(), new SnippetCache(),
                EditorHelper.XmlDocumentLoader, _project.TryLoadTarget(targetUrl), null, null, null, null, null);
            Assert.True(sets.Single(x => x.Name == "Legal").Single().Sealed);
            sets.Single(x => x.Name == "Product").Single(x => x.Name == "Audience").Content = "Beginners";
            foreach (MetaTagSetModel set in sets)
            {
                // Every set is saved, the sealed one too, so the check below shows the topic's own
                // Mine value is kept.
                set.SaveTags(topic, set.Url, false);
            }

            // The ?. yields null when the node is missing, so a lost element fails the assertion
            // rather than throwing.
            Assert.Equal("Mine", ((XmlElement)topic.SelectSingleNode("//MetaTagSet[@DefinitionUrl='Legal.flmts']/MetaTag[@Name='Copyright']"))?.GetAttribute("Content"));
            Assert.Equal("Beginners", ((XmlElement)topic.SelectSingleNode("//MetaTagSet[@DefinitionUrl='Product.flmts']/MetaTag[@Name='Audience']"))?.GetAttribute("Content"));
        }

        [Fact]
        public void TheMetaPropertiesOfTwoFilesShowTheirDifferenceAndSetOneValueForBoth()
        {
            // Each container pairs a topic's Url with its root element as read from disk.
            var containers = new[] { "Content/Topics/Intro.htm", "Content/Topics/Next.htm" }
                .Select(x => System.Tuple.Create((IUrl)SampleProject.UrlOf(_folder, x), Read(SampleProject.UrlOf(_folder, x).ToFileSystemPath()).DocumentElement)).ToList();
            // GetMetaUIAsync returns one list of set models per container, in container order;
            // .Result blocks until the task completes.
            List<List<MetaTagSetModel>> perFile = MetaTagsHelper.GetMetaUIAsync(_project, containers, null, null, null, null, new SnippetCache(false), null, default).Result;
            // From each file the one set with a DefinitionUrl is taken, so the group holds that
            // set's model for Intro and for Next.
            var group = perFile.Select(x => x.Single(s => s.DefinitionUrl != null)).ToList();

            // The mass view model merges the per-file sets; where the files disagree, the merged
            // property is a Maybe that is not defined.
            var sets = new MassMetaTagSetViewModel(_project, true, group, null);
            MassMetaTagViewModel platform = sets.MetaTags.Single(x => x.Name == "Platform");
            Assert.False(platform.Content.IsDefined); // Intro has Linux,Windows; Next has none
            Assert.False(platform.HasDirectValue.IsDefined);

            // Setting a defined Maybe writes Mac to the tag in each file's model.
            platform.Content = new Maybe<string>("Mac");
            foreach (var pair in containers.Zip(group))
            {
                // Each model is saved into the root element it was read from, not into the file on
                // disk.
                pair.Second.SaveTags(pair.First.Item2, pair.First.Item1);
            }
            var result = new MetaAfterShowingDialog(containers);
            foreach (var container in containers)
            {
                XmlElement original = Read(container.Item1.ToFileSystemPath()).DocumentElement;
                Assert.True(result.TryGetValue(container.Item1, out XmlElement changed));
                // UpdateIfNeeded applies the changed tags to the freshly read root and returns
                // true; a second call finds nothing left to change and returns false.
                Assert.True(MetaTagBundle.UpdateIfNeeded(original, container.Item1, changed));
                Assert.False(MetaTagBundle.UpdateIfNeeded(original, container.Item1, changed));
                Assert.Equal("Mac", ((XmlElement)original.SelectSingleNode("//MetaTag[@Name='Platform']")).GetAttribute("Content"));
            }
        }

        [Fact]
        public void VariablesAreInsertedAsTokensAndEvaluated()
        {
            File.WriteAllText(Path.Combine(_folder, "Project", "Names.flvar"), "<CatapultVariableSet><Variable Name=\"Product\">Lens</Variable></CatapultVariableSet>");
            // The token wraps the long variable name Names.Product in its text-variable form.
            string token = VariableFormatter.FormatTextVariable(VariableFormatter.FormatLongVariable("Names", "Product"));
            // VariableManager.Instance is shared, and AddToRecent puts the name first in its
            // recent list.
            VariableManager.Instance.AddToRecent("Names.Product");
            Assert.Equal("Names.Product", VariableManager.Instance.Recent[0]);

            Url topicUrl = SampleProject.UrlOf(_folder, "Content/Topics/Next.htm");
            MetaTag audience = Tag(Load(Read(topicUrl.ToFileSystemPath()), topicUrl, false)[0], "Audience");
            audience.Content = "Users of " + token;
            // EvaluatedContent replaces the token with the variable's value Lens from the
            // Names.flvar file written above.
            Assert.Equal("Users of Lens", audience.EvaluatedContent);
        }
    }
}
