/*
 * Tests the micro content editor's node tree, a MicroContentNodeCollection built over a
 * MicroContentSetModel, and the Change objects run on it. After each run, undo and redo the tests
 * check both the nodes and the model. Every test starts from Unsorted, whose contents and
 * alternatives are out of order on purpose. That way the tests can tell where the nodes place or
 * sort items and whether undo returns them to file order. A second class checks that the response
 * editor's BoxView selects the element a Url tag names.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// The micro content editor's tree nodes and undoable changes, run as its view model runs them. The view model is
    /// built without its constructor (its fields create the WinForms commands); the changes of a main phrase or a link (they
    /// reach the response editor) do not load here.
    /// </summary>
    public class MicroContentEditorChangesTests
    {
        /// <summary>
        /// Contents come in the order b, a, c; a's alternative phrases come as Zulu then Echo; c
        /// has a link.
        /// </summary>
        private const string Unsorted =
            "<MicroContentSet><MicroContent id=\"b\"><MicroContentPhrase>Bravo</MicroContentPhrase></MicroContent>" +
            "<MicroContent id=\"a\"><MicroContentPhrase>Alpha</MicroContentPhrase><MicroContentPhrase>Zulu</MicroContentPhrase><MicroContentPhrase>Echo</MicroContentPhrase></MicroContent>" +
            "<MicroContent id=\"c\" linkTo=\"Topics/T.htm\"><MicroContentPhrase>Charlie</MicroContentPhrase></MicroContent></MicroContentSet>";

        private readonly OperationManager _operations = new OperationManager(null);
        /// <summary>
        /// Loaded through the model tests' helper, so both test classes parse set XML the same way.
        /// </summary>
        private readonly MicroContentSetModel _model = MicroContentModelTests.Load(Unsorted);
        private readonly MicroContentNodeCollection _nodes;

        public MicroContentEditorChangesTests()
        {
            // The nodes reach the operation manager through a bare ViewModelBase.
            _nodes = new MicroContentNodeCollection(_model, new ViewModelBase { OperationManager = _operations });
        }

        private void Run(params Change[] changes)
        {
            // All changes passed go into one operation, so a single Undo reverts them together.
            Operation op = _operations.StartOperation("test");
            op.RunEachChange = true;
            foreach (Change change in changes)
            {
                op.AddChange(change);
            }
            op.Run();
        }

        private string[] Ids => _nodes.Select(n => n.Id).ToArray();

        [Fact]
        public void NewContentsAndAlternatesGoInTheirPlaceAndAreUndone()
        {
            MicroContentNode alpha = _nodes[1];
            // The new content, id delta, is created by the model but not yet part of it.
            var added = new MicroContentNode(_model.CreateMicroContent("delta", "Delta"), alpha.ParentModel);
            Run(new InsertMicroContentChange(_nodes, added, 1),
                new InsertMicroContentPhraseChange(alpha.Alternatives, new MicroContentPhraseNode(new MicroContentPhraseBaseModel(alpha.MicroContent, "Golf"), alpha)));

            // The node collection keeps alternatives sorted (Echo, Golf, Zulu), and the new
            // content sits at index 1 as given.
            Assert.Equal(new[] { "b", "delta", "a", "c" }, Ids);
            Assert.Equal(new[] { "Echo", "Golf", "Zulu" }, alpha.Alternatives.Select(n => n.Phrase));
            Assert.Contains(added.MicroContent, _model);

            _operations.Undo(1);
            Assert.Equal(new[] { "b", "a", "c" }, _model.GetIds());
            // Undo restores the model itself: delta is gone and a's alternatives are back to Zulu,
            // Echo.
            Assert.Equal(new[] { "Zulu", "Echo" }, alpha.MicroContent.Phrase.Alternatives.Select(p => p.Value));
            _operations.Redo(1);
            Assert.Equal(new[] { "b", "delta", "a", "c" }, Ids);
        }

        [Fact]
        public void ARenamedAlternateMovesToItsSortedPlace()
        {
            MicroContentNode alpha = _nodes[1];
            // Echo renamed to Yankee moves after... no: it sorts before Zulu, giving Yankee, Zulu;
            // Undo puts Echo back first.
            Run(new EditMicroContentAlternativePhraseChange(alpha.Alternatives, alpha.Alternatives[0], "Yankee"));

            Assert.Equal(new[] { "Yankee", "Zulu" }, alpha.Alternatives.Select(n => n.Phrase));
            _operations.Undo(1);
            Assert.Equal(new[] { "Echo", "Zulu" }, alpha.Alternatives.Select(n => n.Phrase));
        }

        [Fact]
        public void MoveSortWithEqualPhrasesAndDeleteAreUndoneToTheUnsortedOrder()
        {
            // c's phrase now differs from a's Alpha only by case, which tests how the sort handles
            // a tie.
            _nodes[2].MicroContent.Phrase.Value = "alpha";
            // Moving index 0 to 2 turns b, a, c into a, c, b.
            Run(new MoveMicroContentNodeChange(_nodes, 0, 2));
            Run(new SortMicroContentNodeChange(_nodes, _nodes.Select(n => n.Id).ToArray(), isSorting: true));
            // The sort keeps a before c as the move left them, and Bravo sorts after both.
            Assert.Equal(new[] { "a", "c", "b" }, Ids);
            // Removes c and a's first alternative, Echo in sorted order, leaving Zulu.
            Run(new RemoveMicroContentNodeChange(_nodes, 1), new RemoveMicroContentPhraseChange(_nodes[0].Alternatives, 0));
            Assert.Equal(new[] { "a", "b" }, Ids);
            Assert.Equal("Zulu", _nodes[0].Alternatives.Single().Phrase);

            // Undoing the remove, sort and move returns to file order b, a, c with both of a's
            // alternatives.
            _operations.Undo(3);
            Assert.Equal(new[] { "b", "a", "c" }, Ids);
            Assert.Equal(2, _nodes[1].Alternatives.Count);
        }

        [Fact]
        public void TheEditedTreeIsSavedAndReadsBackTheSame()
        {
            MicroContentNode charlie = _nodes[2];
            Run(new InsertMicroContentPhraseChange(charlie.Alternatives, new MicroContentPhraseNode(new MicroContentPhraseBaseModel(charlie.MicroContent, "Chuck"), charlie)),
                new MoveMicroContentNodeChange(_nodes, 2, 1));
            // Order copies the node order into the model before saving.
            _model.Order(_nodes.Select(n => n.Id).ToArray());

            var reread = MicroContentModelTests.Load(MicroContentModelTests.SaveToText(_model));

            // Chuck follows Charlie as its alternative, and in the model a's alternatives keep
            // their file order Zulu, Echo.
            Assert.Equal(new[] { "Bravo", "Charlie", "Chuck", "Alpha", "Zulu", "Echo" },
                reread.SelectMany(m => new[] { m.Phrase.Value }.Concat(m.Phrase.Alternatives.Select(p => p.Value))));
            // c keeps its link after moving to index 1.
            Assert.Equal("Topics/T.htm", reread[1].LinkTo);
        }

        [Fact]
        public void WithNoContentOpenLinkAndSelectNewLinkAreNotOffered()
        {
            // GetUninitializedObject skips the constructor, so only members that read no field can
            // be called.
            var viewModel = (MicroContentEditorViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MicroContentEditorViewModel));

            Assert.False(viewModel.CanOpenLinkMicroContent(null));
            Assert.False(viewModel.CanSelectNewLinkMicroContent(null));
            // c has a linkTo, so opening its link is offered.
            Assert.True(viewModel.CanOpenLinkMicroContent(_nodes[2]));
        }
    }

    /// <summary>The response editor (the topic editor stand-in) selects a place through its view, which loads here.</summary>
    public class ResponseEditorSelectTests
    {
        [Fact]
        public void TheStandInSelectsTheElementAUrlNames()
        {
            var document = new BoxDocument(BoxDocument.Mode.Concept);
            document.Load(MicroContentHelper.ResponseToDocument("<p>Open <b>daily</b></p><p>Ask us</p>"));
            var view = new BoxView();
            view.Load(document, new LayoutSettings(), false);

            // Elements: 0 html, 1 body, 2 p, 3 b, 4 p
            Assert.True(view.Select(new Url("file:///Set.flmco") { Tag = "element:3" }));
            Assert.Equal("daily", view.SelectedElement.InnerText);
            // The find tag selects the element whose text contains the word; ask matches Ask in
            // the second paragraph.
            Assert.True(view.Select(new Url("file:///Set.flmco") { Tag = "find:ask" }));
            Assert.Equal("Ask us", view.SelectedElement.InnerText);
            // Index 5 is past the last element, so Select reports false.
            Assert.False(view.Select(new Url("file:///Set.flmco") { Tag = "element:5" }));
        }
    }
}
