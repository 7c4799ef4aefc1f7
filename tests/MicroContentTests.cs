/*
 * Tests the micro content set file model, MicroContentHelper's mapping of file positions and its
 * link loading, and the find and replace classes used on micro content. File holds a properties
 * block, a linked content with an alternative phrase, and a content with an inline response. Load
 * and SaveToText parse and serialize it, and the editor tests reuse both. Most tests save, reload
 * and compare against what was edited.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.AppKit.FindReplaceElements;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class MicroContentModelTests
    {
        /// <summary>
        /// reset links to a topic bookmark and has two phrases; hours is not searchable and carries
        /// an HTML response.
        /// </summary>
        internal const string File =
            "<MicroContentSet sortByPhrase=\"true\" stylesheets=\"a.css\"><Properties><MetaTagList><MetaTag name=\"Owner\">Ann</MetaTag></MetaTagList></Properties>" +
            "<MicroContent id=\"reset\" title=\"Reset\" linkTo=\"Topics/Reset.htm#step2\"><MicroContentPhrase>Reset password</MicroContentPhrase><MicroContentPhrase>Forgot password</MicroContentPhrase></MicroContent>" +
            "<MicroContent id=\"hours\" searchable=\"false\"><MicroContentPhrase>Opening hours</MicroContentPhrase>" +
            "<MicroContentResponse><html><body><p>Open <b>daily</b> from nine</p></body></html></MicroContentResponse></MicroContent></MicroContentSet>";

        internal static MicroContentSetModel Load(string xml = File)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var model = new MicroContentSetModel();
            model.Load(document);
            return model;
        }

        internal static string SaveToText(MicroContentSetModel model)
        {
            // Save writes the model back into the document it was loaded from; the stream is
            // rewound before it is read as text.
            model.Save(model.Document);
            var stream = new MemoryStream();
            XmlDocumentWrapper.SaveAsXhtml(model.Document, stream);
            stream.Position = 0;
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void LoadReadsTheFileAndSaveWritesItBackTheSame()
        {
            MicroContentSetModel model = Load();

            Assert.True(model.IsSortedByPhrase);
            Assert.Equal(new[] { "a.css" }, model.Stylesheets);
            // MetaTagsProps holds the set's meta tag markup as a string, so a substring check
            // finds Ann.
            Assert.Contains("Ann", model.MetaTagsProps);
            Assert.Equal(new[] { "reset", "hours" }, model.GetIds());
            Assert.Equal("Forgot password", model[0].Phrase.Alternatives.Single().Value);
            Assert.Equal("Topics/Reset.htm#step2", model[0].LinkTo);
            Assert.True(model[0].Searchable);
            Assert.False(model[1].Searchable);
            Assert.Same(model, model[1].SetModel);

            // The round trip must reproduce the original root element's markup exactly.
            Assert.Equal(File, Load(SaveToText(model)).Document.DocumentElement.OuterXml);
        }

        [Fact]
        public void SaveWritesTheCollectionOrderAddsNewContentsAndDropsRemovedOnes()
        {
            MicroContentSetModel model = Load();
            // The id reset-password comes from the phrase; CreateMicroContent does not add the
            // content to the set.
            MicroContentModel added = model.CreateMicroContent(model.GetUniqueId("Reset password", null), "Reset password");
            Assert.DoesNotContain(added, model);
            model.Add(added);
            added.Phrase.Alternatives.Add(new MicroContentPhraseBaseModel(added, "Lost password"));
            added.Response = MicroContentHelper.DocumentToResponse(MicroContentHelper.ResponseToDocument("<p>Ask</p>"));
            // RemoveAt(0) drops the original reset, and Order then lists the ids in the order
            // wanted.
            model.RemoveAt(0);
            model.Order(new[] { "reset-password", "hours" });

            MicroContentSetModel reread = Load(SaveToText(model));

            Assert.Equal(new[] { "reset-password", "hours" }, reread.GetIds());
            Assert.Equal("Lost password", reread[0].Phrase.Alternatives.Single().Value);
            // The response reads back wrapped in html and body.
            Assert.Equal("<html><body><p>Ask</p></body></html>", reread[0].Response);
        }

        [Fact]
        public void UniqueIdsComeFromThePhraseAndSkipTakenOnesButTheCurrent()
        {
            MicroContentSetModel model = Load();

            // Reset! gives reset, which the first content already holds, so -2 is appended.
            Assert.Equal("reset-2", model.GetUniqueId("Reset!", null));
            // Passing the current id reset lets a content keep its own id.
            Assert.Equal("reset", model.GetUniqueId("Reset", "reset"));
            // A phrase with no usable characters falls back to microcontent.
            Assert.Equal("microcontent", model.GetUniqueId(" ?? ", null));
        }

        [Fact]
        public void MetaTagsPropsOfAContentAreWrittenUnderItsPropertiesAndDroppedWhenEmpty()
        {
            MicroContentSetModel model = Load();
            // Clearing the set's MetaTagsProps is expected to drop the set-level Properties
            // element on save, while the content's own markup is written.
            model[1].MetaTagsProps = "<MetaTag name=\"Owner\">Bob</MetaTag>";
            model.MetaTagsProps = null;

            MicroContentSetModel reread = Load(SaveToText(model));

            Assert.Equal("<MetaTag name=\"Owner\">Bob</MetaTag>", reread[1].MetaTagsProps);
            Assert.Null(reread.MetaTagsProps);
            Assert.Null(XmlNodeWrapper.LookupChild(reread.Document.DocumentElement, "Properties"));
        }
    }

    public class MicroContentHelperTests
    {
        [Fact]
        public void PlacesInTheFileMapToTheirContentPhraseOrResponse()
        {
            XmlElement root = MicroContentModelTests.Load().Document.DocumentElement;
            // Elements: 0 set, 1 Properties, 2 MetaTagList, 3 MetaTag, 4 MicroContent, 5-6 phrases, 7 MicroContent, 8 phrase, 9 response, 10 html, 11 body, 12 p, 13 b
            Assert.True(MicroContentHelper.TryConvertFlmcoResponseElement(root, 13, true, out var inResponse));
            // Element 13, the b, is index 3 of the response document (html 0, body 1, p 2, b 3),
            // and its response belongs to the second MicroContent, sibling index 1.
            Assert.Equal(3, inResponse.Element);
            Assert.Equal(1, XmlNodeWrapper.GetSameSiblingsIndex(inResponse.ResponseNode.ParentNode));
            // Element 6 is a phrase, not part of a response.
            Assert.False(MicroContentHelper.TryConvertFlmcoResponseElement(root, 6, true, out _));

            // A range inside element 6, the first content's second phrase, gives content index 0
            // and phrase index 1.
            var phrase = MicroContentHelper.ConvertFlmcoRange(root, new XmlNodeRange("6,0,6,3"));
            Assert.False(phrase.IsResponseRange);
            Assert.Equal(0, phrase.MicroContentNodeIndex);
            Assert.Equal(1, phrase.PhraseIndex);

            // Elements 12 and 13 are shifted by ten into the response's own numbering, 2,1,3,2.
            var response = MicroContentHelper.ConvertFlmcoRange(root, new XmlNodeRange("12,1,13,2"));
            Assert.True(response.IsResponseRange);
            Assert.Equal("2,1,3,2", response.ResponseRange.ToString());
            // A range in the Properties meta tag belongs to no content, so no range is returned.
            Assert.Null(MicroContentHelper.ConvertFlmcoRange(root, new XmlNodeRange("3,0,3,1")));
        }

        [Fact]
        public void LoadLinkTakesTheBookmarkedPartAndRebasesItsLinks()
        {
            // A unique temp folder per run keeps parallel or repeated runs apart; it is deleted at
            // the end.
            string folder = Path.Combine(Path.GetTempPath(), "mclink" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Topics"));
            System.IO.File.WriteAllText(Path.Combine(folder, "Topics", "Reset.htm"),
                "<html><body><p>Intro</p><div id=\"step2\"><a href=\"Other.htm\">Other</a></div></body></html>");
            var set = new Url(new Url("file://" + folder + "/"), "Set.flmco");

            // Only the element with id step2 is kept, and with UpdateRelativeLinks Other.htm is
            // rewritten relative to the set file as Topics/Other.htm.
            var loaded = MicroContentHelper.LoadLink(set, "Topics/Reset.htm#step2", new MicroContentHelper.LoadLinkOptions { UpdateRelativeLinks = true },
                new ChangeTracker(null), EditorHelper.XmlDocumentLoader);
            // A missing file with WriteErrorToBody off yields an empty topic rather than an
            // exception.
            var missing = MicroContentHelper.LoadLink(set, "Topics/Gone.htm", new MicroContentHelper.LoadLinkOptions { WriteErrorToBody = false },
                null, EditorHelper.XmlDocumentLoader);

            Assert.Equal("<html><body><div id=\"step2\"><a href=\"Topics/Other.htm\">Other</a></div></body></html>", loaded.Document.OuterXml);
            Assert.True(MicroContentHelper.IsTopicEmpty(MicroContentHelper.DocumentToResponse(missing.Document)));
            Directory.Delete(folder, true);
        }
    }

    public class FindAndReplaceTests
    {
        [Fact]
        public void FindAllTagsEachMatchWithItsPlaceAndReplaceAllChangesTheMatchesStillThere()
        {
            // Plain text search, not a regular expression; Pass matches as well as pass.
            var fc = new FindAndReplaceContext("pass", false) { ReplaceText = "key" };
            XmlDocument response = MicroContentHelper.ResponseToDocument("<p>Pass one</p><p>and pass <b>pass</b></p>");

            var inPhrase = FindReplaceAllText.FindAll(fc, "Reset password", new MicroContentPhraseEntryBuilder(null, fc, "Reset password"));
            // FindAllInXml returns how many matches it added; both calls add to fc.Found, the
            // phrase match first.
            int inResponse = FindReplaceAllText.FindAllInXml(fc, response, new MicroContentXmlTextEntryBuilder(null, fc, null, "Reset password"));

            Assert.Single(inPhrase);
            Assert.Equal(3, inResponse);
            Assert.Equal(4, fc.Found.Count);
            Assert.True(((FindSelectionMicroContentInfo)fc.Found[0].Tag).PartOfPhrase);
            Assert.False(((FindSelectionMicroContentInfo)fc.Found[1].Tag).PartOfPhrase);

            var responseMatches = fc.Found.Skip(1).ToList();
            // ReplaceAll returns a changed copy as updated and leaves response as it was.
            var results = FindReplaceXmlDocument.ReplaceAll(response, fc, responseMatches, out XmlDocument updated);
            Assert.Equal(3, results.Count(r => r.HasChanges));
            Assert.Equal("key oneand key key", updated.InnerText);
            Assert.Equal("Pass oneand pass pass", response.InnerText);

            response.DocumentElement.InnerXml = "<body><p>Pass one</p><p>and key</p></body>";
            // The text changed since the search, and only one recorded match is still where it was
            // found, so only one replacement is made.
            Assert.Equal(1, FindReplaceAllText.ReplaceAllInXml(fc, response, responseMatches, null));
        }

        [Fact]
        public void MetaTagValuesOfTheFileAndOfAContentAreFoundAndReplaced()
        {
            // Regular expression search; $1 puts the captured word back after key.
            var fc = new FindAndReplaceContext("pass(word)", true) { ReplaceText = "key$1" };
            const string tags = "<MetaTagSet DefinitionUrl=\"Help.flmts\"><MetaTag Name=\"Topic\" Content=\"password\" /></MetaTagSet><MetaTag Name=\"Note\" Content=\"a password, the password\" />";
            MicroContentHelper.TryMetaTagsToDocument(tags, out XmlDocument fileTags);
            MicroContentHelper.TryMetaTagsToDocument(tags, out XmlDocument contentTags);

            // Three matches: Topic's content and the two in Note's content.
            Assert.Equal(3, FindReplaceXmlDocument.FindAll(fileTags, fc, new MicroContentFileMetaTagsEntryBuilder(null)));
            Assert.Equal(3, FindReplaceXmlDocument.FindAll(contentTags, fc, new MicroContentMetaTagsEntryBuilder(null, "Reset", "Reset password")));
            // Matches from the file's tags are marked as file meta tags, those from a content's
            // tags as part of that content's meta tags.
            Assert.True(((FindSelectionMicroContentInfo)fc.Found[0].Tag).FileMetaTags);
            Assert.True(((FindSelectionMicroContentInfo)fc.Found[3].Tag).PartOfMetaTags);

            // Only the three matches in the content's tags are replaced, in a copy.
            var results = FindReplaceXmlDocument.ReplaceAll(contentTags, fc, fc.Found.Skip(3).ToList(), out XmlDocument updated);
            Assert.Equal(3, results.Count(r => r.HasChanges));
            Assert.Equal(new[] { "keyword", "a keyword, the keyword" }, updated.SelectNodes("//MetaTag").Cast<XmlElement>().Select(e => e.GetAttribute("Content")));
            // Replacing just the first file match changes only the Topic tag in fileTags.
            Assert.Equal(1, FindReplaceAllText.ReplaceAllInXml(fc, fileTags, fc.Found.Take(1).ToList(), null));
            Assert.Equal("keyword", ((XmlElement)fileTags.SelectSingleNode("//MetaTag")).GetAttribute("Content"));
        }

        [Fact]
        public void SequentialFinderStepsForwardAndBackAndReplacesOnlyAMatch()
        {
            var fc = new FindAndReplaceContext("a(b+)", true) { ReplaceText = "<$1>" };
            var finder = new SequentialTextFinder();

            // Each Find searches on from the given selection; the last argument true searches
            // backward, so from an empty selection it finds the last match at 4.
            FindSelection first = finder.Find(fc, "ab xabb", new FindSelection(), false);
            FindSelection second = finder.Find(fc, "ab xabb", first, false);
            Assert.Equal((0, 2), (first.Start, first.Length));
            Assert.Equal((4, 3), (second.Start, second.Length));
            Assert.Null(finder.Find(fc, "ab xabb", second, false));
            Assert.Equal(4, new SequentialTextFinder().Find(fc, "ab xabb", new FindSelection(), true).Start);

            // Start 1 with length 2 is not a match, so Replace returns null and does nothing.
            Assert.Null(finder.Replace(fc, "ab xabb", new FindSelection { Start = 1, Length = 2 }));
            Assert.NotNull(finder.Replace(fc, "ab xabb", second));
            // The finder keeps the replaced text: abb became <bb>.
            Assert.Equal("ab x<bb>", finder.Text);
            // The old selection no longer matches the changed text.
            Assert.False(SequentialTextFinder.Matches(fc, finder.Text, second));
        }

        [Fact]
        public void TheAuditorRefusesPhraseChangesThatWouldCollideOrEmpty()
        {
            var fc = new FindAndReplaceContext("old", false) { ReplaceText = "new" };
            var auditor = new ReplacePhrasesAuditor();
            auditor.AddTransformation(fc, "old one", new List<FindSelection> { new FindSelection { Start = 0, Length = 3 } });
            auditor.AddTransformation(fc, "old two", new List<FindSelection> { new FindSelection { Start = 0, Length = 3 } });
            auditor.AddTransformation(fc, "old", new List<FindSelection> { new FindSelection { Start = 0, Length = 3 } });
            // New One cannot change, and old one would become new one, differing only by case, so
            // that transformation is refused while old two and old are approved.
            auditor.AddImmutablePhrase("New One");
            fc = new FindAndReplaceContext("x", false);
            // This context sets no ReplaceText; x is expected to be refused since it would leave
            // an empty phrase.
            auditor.AddTransformation(fc, "x", new List<FindSelection> { new FindSelection { Start = 0, Length = 1 } });

            Assert.Equal(new[] { "old two", "old" }, auditor.GetApprovedTransformations());
        }
    }
}
