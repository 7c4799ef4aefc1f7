/*
 * Runs the formatting pane's view model against a topic laid out in memory. OpenTopic writes a
 * linked stylesheet and an HTML topic into a temporary folder, loads them through BoxDocument and
 * BoxView, and selects the p.note element; Pane then points a LocalFormattingViewModel at the
 * view's computed stylesheet and the selection's selector. Tests read values from the pane, change
 * a local style through the view's undoable operation or a rule through a separately loaded
 * ExpandedStylesheet, and call Recompute before reading again. Each test deletes its folder in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace TELTATRO.Tests
{
    // The formatting pane's view model over the stand-in topic editor's view (BoxView). What touches an Editor (a WinForms
    // control, which loads only on Windows) is out of reach here: the writes (SaveValue, SetValue test the editor's type)
    // and the inheritance stack (StyleRuleset asks the editor for the project). So the local write is the view's format
    // operation SetValueXML runs, and the stylesheet write the change SetValueCSS adds to the stylesheet editor's operation
    // for the rule the stack shows (GetInheritanceStack's StyleNode).
    public class FormattingPaneTests
    {
        /// <summary>
        /// The topic's p element has class note, so this rule gives it color blue until a local
        /// style overrides it.
        /// </summary>
        private const string Css = "p.note\r\n{\r\n    color: blue;\r\n}\r\n";

        private static BoxView OpenTopic(string folder, out XmlElement note)
        {
            File.WriteAllText(Path.Combine(folder, "styles.css"), Css);
            string topic = Path.Combine(folder, "topic.htm");
            File.WriteAllText(topic, "<html><head><link rel=\"stylesheet\" href=\"styles.css\"/></head><body><p class=\"note\">Text</p></body></html>");
            XmlDocument document = new XmlDocument();
            document.Load(topic);
            // SourceUrl gives the document the topic file's location, in the same folder as
            // styles.css.
            BoxDocument boxDocument = new BoxDocument(BoxDocument.Mode.Topic) { SourceUrl = new Url(topic) };
            boxDocument.Load(document);
            BoxView view = new BoxView();
            view.Load(boxDocument, new LayoutSettings(), false);
            // note is the element the view was loaded and selected with; the local edit below
            // shows up on its style attribute.
            note = (XmlElement)document.GetElementsByTagName("p")[0];
            view.Select(note);
            return view;
        }

        private static LocalFormattingViewModel Pane(BoxView view)
        {
            LocalFormattingViewModel pane = new LocalFormattingViewModel();
            pane.ComputedStylesheet = view.CurrentLayout.Stylesheet;
            // Stylesheets[0] is styles.css, the only sheet the topic links.
            pane.Stylesheet = pane.ComputedStylesheet.Stylesheets[0];
            // The selection's tag is turned into the CSS-side name used as SelectedSelector.
            pane.SelectedSelector = CssSimpleSelectorItem.ToXmlToCssLongName(view.GenericSelection.Tag.ToString());
            return pane;
        }

        [Fact]
        public void TheSelectedElementsRuleGivesTheValueAndALocalValueIsSetAndUndone()
        {
            string folder = Directory.CreateTempSubdirectory("formatting").FullName;
            try
            {
                XmlElement note;
                BoxView view = OpenTopic(folder, out note);
                LocalFormattingViewModel pane = Pane(view);
                // An empty medium name is the default medium; before any local edit, the value
                // comes from the p.note rule.
                Assert.Equal("blue", pane.GetValue("", "color").Value);

                // Writes color as an inline style attribute on note, inside the view's own
                // operation history.
                view.RunSetBlockFormatOperation(view.BoxSelection.BlockBoxes[0], "color", "red", "Set Formatting 'color'", true, note);
                // The pane is read only after Recompute, here and again after the undo.
                pane.ComputedStylesheet.Recompute();
                Assert.Equal("color: red", note.GetAttribute("style"));
                Assert.Equal("red", pane.GetValue("", "color").Value);

                // Undoing the view's operation removes the style attribute entirely, and blue
                // returns from the rule.
                view.OperationManager.Undo(1);
                pane.ComputedStylesheet.Recompute();
                Assert.False(note.HasAttribute("style"));
                Assert.Equal("blue", pane.GetValue("", "color").Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ThePanesGridShowsTheSelectedElementsValues()
        {
            string folder = Directory.CreateTempSubdirectory("formatting").FullName;
            try
            {
                XmlElement note;
                LocalFormattingViewModel pane = Pane(OpenTopic(folder, out note));
                // The All filter lets the grid list every property, color included.
                pane.PropertyFilter = CssPropertyFilter.All;
                CssProperty color = pane.MasterPropertySet.GetProperty("color", null);
                Assert.True(color.Visible);
                Assert.Equal("blue", color.Value);
                // its Delete, Cut and Paste write through AcquireEditor(SourceUrl): null is the topic editor, not the stylesheet's
                Assert.Null(pane.MasterPropertySet.SourceUrl);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ATopicLinkingNoStylesheetHasAnEmptyInheritanceStack()
        {
            string folder = Directory.CreateTempSubdirectory("formatting").FullName;
            try
            {
                string topic = Path.Combine(folder, "bare.htm");
                File.WriteAllText(topic, "<html><head/><body><p>Text</p></body></html>");
                XmlDocument document = new XmlDocument();
                document.Load(topic);
                BoxDocument boxDocument = new BoxDocument(BoxDocument.Mode.Topic) { SourceUrl = new Url(topic) };
                boxDocument.Load(document);
                BoxView view = new BoxView();
                view.Load(boxDocument, new LayoutSettings(), false);
                view.Select((XmlElement)document.GetElementsByTagName("p")[0]);

                LocalFormattingViewModel pane = new LocalFormattingViewModel { ComputedStylesheet = view.CurrentLayout.Stylesheet };
                pane.LastBoxes = view.BoxSelection.BlockBoxes;
                // With no linked stylesheet, the stack for the selected boxes is empty rather than
                // null.
                Assert.Empty(pane.InheritanceStack);

                // the selection cleared
                pane.LastBoxes = null;
                // Null boxes give a null stack, which tells no selection apart from a selection
                // that no rule covers.
                Assert.Null(pane.InheritanceStack);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AValueSetIntoTheStylesheetChangesTheRuleOfTheOpenEditor()
        {
            string folder = Directory.CreateTempSubdirectory("formatting").FullName;
            try
            {
                XmlElement note;
                LocalFormattingViewModel pane = Pane(OpenTopic(folder, out note));
                // The p.note rule comes from the pane's computed stack, not from editorDocument,
                // which loads the same file separately below.
                CssRulesetItem rule = pane.ComputedStylesheet.GetInheritanceStack(note, false).Select(x => x.Ruleset).Single(x => x != null && x.SelectorString == "p.note");
                ExpandedStylesheet editorDocument = new ExpandedStylesheet();
                editorDocument.Load(new Url(Path.Combine(folder, "styles.css")));

                // the rule's own selectors count, not the one passed (Insert var() on the p.note row passes the selected p)
                Operation op = editorDocument.Stylesheet.OperationManager.StartOperation("Set color");
                // Selector p is passed, yet green lands on p.note and no p rule is created.
                op.AddChange(new SetPropertyCssEditorChange("", new CssSelectorItem("p"), "color", "green", rule, rule.Declarations.Single()));
                op.Run();
                Assert.Equal("green", editorDocument.Stylesheet.FindRule(new CssSelectorItem("p.note")).LookupNakedString("color"));
                Assert.Null(editorDocument.Stylesheet.FindRule(new CssSelectorItem("p")));

                editorDocument.Stylesheet.OperationManager.Undo(1);
                // One undo on the editor document restores blue on p.note.
                Assert.Equal("blue", editorDocument.Stylesheet.FindRule(new CssSelectorItem("p.note")).LookupNakedString("color"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
