/*
 * Exercises the stylesheet editor's document model. Each test opens CSS text into an
 * ExpandedStylesheet through a temporary file, applies editor changes inside one undo operation
 * through Run, and then compares the saved text before and after Undo and Redo. Several tests
 * compare text saved after an undo directly against the Css constant, so the round trip must
 * reproduce it exactly. A small GridViewModel subclass feeds the same document into the
 * property-grid view model, so grid tests can read values and selections without an editor. The
 * last tests check property editor types and identifier validation on their own.
 */
using System;
using System.IO;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CssEditorTests
    {
        private const string Css = "p\r\n{\r\n    color: blue;\r\n    margin: 0;\r\n}\r\n\r\n@media print\r\n{\r\n    h1\r\n    {\r\n        color: black;\r\n    }\r\n}\r\n";

        // The stylesheet editor's document, read from a file as CssEditor.Open reads it.
        private static ExpandedStylesheet Open(string css, out string path)
        {
            // A GUID in the name keeps repeated or parallel runs from sharing a file; the path
            // goes back to the caller, who deletes it.
            path = Path.Combine(Path.GetTempPath(), "csseditor-" + Guid.NewGuid().ToString("N") + ".css");
            File.WriteAllText(path, css);
            var document = new ExpandedStylesheet();
            document.Load(new Url(path));
            return document;
        }

        /// <summary>
        /// For tests that never reread the file: the temporary file is deleted right after loading,
        /// and the document is used only from memory afterwards.
        /// </summary>
        private static ExpandedStylesheet Open(string css)
        {
            string path;
            ExpandedStylesheet document = Open(css, out path);
            File.Delete(path);
            return document;
        }

        private static string Text(ExpandedStylesheet document)
        {
            // Disposing the StreamReader also disposes the stream it wraps.
            using (var reader = new StreamReader(document.SaveToMemory()))
            {
                return reader.ReadToEnd();
            }
        }

        // Runs the changes in one operation of the editor's undo history, as the container's commands do.
        private static void Run(ExpandedStylesheet document, params Change[] changes)
        {
            // All changes share one operation, so a single Undo(document) reverts every one of
            // them together.
            Operation op = document.Stylesheet.OperationManager.StartOperation("test");
            foreach (Change change in changes)
            {
                op.AddChange(change);
            }
            op.Run();
        }

        private static void Undo(ExpandedStylesheet document)
        {
            // Steps back one operation, which is one whole Run call in these tests.
            document.Stylesheet.OperationManager.Undo(1);
        }

        [Fact]
        public void SetPropertyInAMediumUndoesRedoesAndSavesWhatReadsBack()
        {
            string path;
            ExpandedStylesheet document = Open(Css, out path);
            try
            {
                // Sets color to red on h1 within the print medium only; the two trailing nulls
                // give no ruleset or declaration, unlike the grid test further down that passes
                // the ones it shows. The p rule's color: blue stays, as the second assertion
                // checks.
                Run(document, new SetPropertyCssEditorChange("print", new CssSelectorItem("h1"), "color", "red", null, null));
                string edited = Text(document);
                Assert.Contains("color: red;", edited);
                Assert.Contains("color: blue;", edited);

                Undo(document);
                // Undo has to restore the exact original text, not merely equivalent CSS.
                Assert.Equal(Css, Text(document));
                document.Stylesheet.OperationManager.Redo(1);
                Assert.Equal(edited, Text(document));

                // Writes the edited bytes over the temporary file and loads a fresh document from
                // it, so the saved form must read back to the same text.
                File.WriteAllBytes(path, document.SaveToMemory().ToArray());
                var reread = new ExpandedStylesheet();
                reread.Load(new Url(path));
                Assert.Equal(edited, Text(reread));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RemovingAPropertyAndSettingOneOfAMissingRuleAreUndoneExactly()
        {
            ExpandedStylesheet document = Open(Css);
            // A null value removes p's color declaration; in the same operation, margin is set for
            // div.note in print, a rule the sheet lacks, so that change has to create it.
            Run(document, new SetPropertyCssEditorChange("", new CssSelectorItem("p"), "color", null, null, null),
                new SetPropertyCssEditorChange("print", new CssSelectorItem("div.note"), "margin", "1em", null, null));
            Assert.DoesNotContain("blue", Text(document));
            // Restricting to rules with a SourceMedia checks that div.note landed under a medium
            // rather than at top level.
            Assert.Contains("div.note", document.Stylesheet.AllRules.Where(x => x.SourceMedia != null).Select(x => x.SelectorString));

            Undo(document);
            // One undo both puts the removed color back and takes the created rule away.
            Assert.Equal(Css, Text(document));
        }

        [Fact]
        public void NewSelectorWithItsCommentIsUndone()
        {
            ExpandedStylesheet document = Open(Css);
            // The same selector object goes to both changes and to FindRule, so the comment change
            // targets the rule added just before it in the same operation.
            var selector = new CssSelectorItem("p.note");
            Run(document, new AddRuleCssEditorChange("", new CssRulesetItem(selector)),
                new SetPropertyCssEditorChange("", selector, SetPropertyCssEditorChange.CommentProperty, "Main note", null, null));
            CssRulesetItem rule = document.Stylesheet.FindRule(selector);
            Assert.Equal("Main note", rule.Comment);
            // A rule added to the default medium is expected above the @media print block, not
            // appended after it.
            Assert.True(document.Stylesheet.Items.IndexOf(rule) < document.Stylesheet.Items.IndexOf(document.Stylesheet.FindMedium("print")));

            Undo(document);
            Assert.Equal(Css, Text(document));
        }

        [Fact]
        public void NewMediumGoesBeforeAWiderOneAndIsUndone()
        {
            ExpandedStylesheet document = Open("@media (max-width: 20em) { p { margin: 0; } }");
            CssMedia narrow = document.Stylesheet.FindMedium("(max-width: 20em)");
            CssMedia wider = CssReader.TryParseMedia("screen and (max-width: 40em)");
            // Checks the premise first: 40em must compare larger than 20em for the ordering
            // asserted below to mean anything.
            Assert.True(wider.GetMaxWidthValue().CompareTo(narrow.GetMaxWidthValue()) > 0);
            string before = Text(document);

            // InsertIndex takes the narrow medium's ChildIndex, so the wider one is placed at that
            // position and the narrow one follows it, as CollectMedia then lists.
            Run(document, new AddMediumCssEditorChange(wider) { InsertIndex = narrow.ChildIndex });
            Assert.Equal(new[] { "screen and (max-width: 40em)", "(max-width: 20em)" }, document.Stylesheet.CollectMedia().Select(x => x.MediaString));
            Undo(document);
            Assert.Equal(before, Text(document));

            // An empty medium text (which the dialog lets through) is the default medium, which is there already.
            Run(document, new AddMediumCssEditorChange(new CssMedia(" ")));
            // Saved text equal to before shows that no second medium was added.
            Assert.Equal(before, Text(document));
        }

        [Fact]
        public void RenameDeleteAndClearOfAMediumAreUndone()
        {
            ExpandedStylesheet document = Open(Css);
            // Renaming moves the medium rather than copying it: the old name no longer resolves.
            Run(document, new RenameMediumCssEditorChange("print", "screen"));
            Assert.Null(document.Stylesheet.FindMedium("print"));
            Assert.NotNull(document.Stylesheet.FindMedium("screen"));
            Undo(document);
            Assert.Equal(Css, Text(document));
            // An empty new name leaves the text as the original, with no undo needed.
            Run(document, new RenameMediumCssEditorChange("print", ""));
            Assert.Equal(Css, Text(document));

            // With true, clearing print removes the medium itself, leaving CollectMedia empty.
            Run(document, new ClearMediumCssEditorChange("print", true));
            Assert.Empty(document.Stylesheet.CollectMedia());
            Undo(document);
            Assert.Equal(Css, Text(document));

            // With false on the default medium, only the top-level p rule goes; the print medium
            // and its h1 rule stay, as the rule list shows.
            Run(document, new ClearMediumCssEditorChange("", false));
            Assert.Equal(new[] { "h1" }, document.Stylesheet.AllRules.Select(x => x.SelectorString));
            Undo(document);
            Assert.Equal(Css, Text(document));
        }

        // The view model of the property grids over the editor's document, without an editor to write with.
        private class GridViewModel : StyleEditorViewModel
        {
            public GridViewModel(ExpandedStylesheet document)
            {
                // The computed stylesheet is assigned first, and LoadProperties then runs over it.
                ComputedStylesheet = document.ComputedStylesheet;
                LoadProperties();
            }

            /// <summary>
            /// No editor is supplied, so these tests only read values and selections; changes go
            /// through Run instead.
            /// </summary>
            public override Editor Editor => null;
        }

        [Fact]
        public void PropertyGridShowsTheValuesOfItsMediumAndHidesWhatTheRulesDoNotSet()
        {
            // Replacing h1 with p gives the print medium a p rule too, so one selector has color
            // black in print and blue in the default medium.
            ExpandedStylesheet document = Open(Css.Replace("h1", "p"));
            var viewModel = new GridViewModel(document) { SelectedSelector = "p" };
            var set = new CssPropertySet(viewModel);
            set.AddProperty("color");
            // No rule sets text-indent; this is the hidden case checked below.
            set.AddProperty("text-indent");

            // FindRule with a selector list and a medium name picks the p rule inside print, and
            // AssignProperties fills the set for that same medium.
            set.AssignProperties("print", document.Stylesheet.FindRule(new System.Collections.Generic.List<CssSelectorItem> { new CssSelectorItem("p") }, "print"));
            Assert.Equal("black", set.GetProperty("color", null).Value);
            Assert.True(set.GetProperty("color", null).Visible);
            Assert.False(set.GetProperty("text-indent", null).Visible);

            // Reassigning with the default medium's rule changes the values held in the same set.
            set.AssignProperties("", document.Stylesheet.FindRule(new CssSelectorItem("p")));
            Assert.Equal("blue", set.GetProperty("color", null).Value);
        }

        // The tree and the right-click select a property through SelectedProperty alone; Copy and Delete act on SelectedProperties.
        [Fact]
        public void APropertySelectedAloneIsTheOneCopyAndDeleteActOn()
        {
            var viewModel = new GridViewModel(Open(Css)) { SelectedSelector = "p" };
            // Setting only SelectedProperty makes it the whole selection list.
            viewModel.SelectedProperty = "color";
            Assert.Equal(new[] { "color" }, viewModel.SelectedProperties);

            viewModel.SetSelectedProperties(new System.Collections.Generic.List<string> { "color", "margin" });
            // Once a multiple selection exists, picking one of its members as SelectedProperty
            // keeps the list intact instead of collapsing it.
            viewModel.SelectedProperty = "margin";
            Assert.Equal(new[] { "color", "margin" }, viewModel.SelectedProperties);
        }

        // The grid's edit is the change SetValue adds to the editor's operation (SetValue itself reaches the editor's type).
        [Fact]
        public void AnEditedMarginReadsBackFromTheSameProperty()
        {
            ExpandedStylesheet document = Open(Css);
            var viewModel = new GridViewModel(document) { SelectedSelector = "p" };
            var set = new CssPropertySet(viewModel);
            set.AddProperty("margin");
            set.AssignProperties("", document.Stylesheet.FindRule(new CssSelectorItem("p")));
            CssProperty margin = set.GetProperty("margin", null);
            Assert.Equal("0", margin.Value);

            // Passing the grid property's Ruleset and Declaration makes the change edit that exact
            // declaration.
            Run(document, new SetPropertyCssEditorChange("", new CssSelectorItem("p"), "margin", "2px", margin.Ruleset, margin.Declaration));
            set.UpdateProperties();
            // UpdateProperties refreshes the same CssProperty object in place, so the grid's
            // existing reference still holds the new value.
            Assert.Same(margin, set.GetProperty("margin", null));
            Assert.Equal("2px", margin.Value);

            // a single value is the top side, which the edit of another side keeps (that write reaches the editor's type)
            Assert.Equal("2px", ((CssCompositeLengthProperty)margin).Top);
        }

        [Fact]
        public void ThePopupEditsAColorABackgroundAndABorderInTheirOwnEditors()
        {
            // Each pair is a property name and the editor type expected both on the CssProperty
            // and on the style property made from it.
            foreach (var (name, editorType) in new[] { ("color", "Color"), ("background", "Background"), ("border-top", "Border") })
            {
                CssProperty property = CssProperty.Create(name);
                Assert.Equal(editorType, property.EditorType);
                Assert.Equal(editorType, property.ToStyleProperty().EditorType);
            }
        }

        [Fact]
        public void BadSelectorParts()
        {
            // A class name with a hyphen and digits after the first character passes.
            Assert.True(new IdentifierValidator("Class", false).TryValidate("note-1"));
            var id = new IdentifierValidator("ID", false);
            // An ID starting with a digit fails.
            Assert.False(id.TryValidate("1note"));
            // A failed check leaves a message that names the rejected text.
            Assert.Contains("1note", id.LastExceptionString);
            Assert.False(new IdentifierValidator("Class", false).TryValidate(""));
            // With IsHtmlElement set, a leading underscore is rejected.
            Assert.False(new IdentifierValidator("HTML Element", false) { IsHtmlElement = true }.TryValidate("_p"));
        }
    }
}
