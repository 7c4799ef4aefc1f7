/*
 * Tests that write skin XML to temporary files, load it into CatapultSkinFile and drive the editor
 * view models. StylesViewModel is loaded with the skin's settings, then asked for styles,
 * properties, media and CSS rulesets, and edits go through an OperationManager whose undo and redo
 * are checked. Saving is checked by writing SaveToMemory's output back and loading it again.
 * LanguageSkinViewModel is checked for reading the strings of a language skin, recording edits as
 * undoable steps and writing them back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultSkinEditorKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlStylesEditorKit;
using TELTATRO.XmlStylesKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class SkinEditorTests
    {
        /// <summary>
        /// Toolbar has plain Default properties and a Mobile width bound to the NavigationPaneWidth
        /// setting. Its nested Button style adds a Mobile color, and Navigation has one color
        /// property with no value.
        /// </summary>
        private const string Skin =
            "<CatapultSkin SkinType=\"WebHelp2\" ComponentType=\"None\">" +
            "<WebHelpOptions NavigationPaneWidth=\"300px\" />" +
            "<Styles>" +
            "<Style Name=\"Toolbar\" Selector=\"div.toolbar\" Page=\"Topic.htm\">" +
            "<Properties Medium=\"Default\"><Property Name=\"color\">black</Property><Property Name=\"background-image\">url('bg.png')</Property></Properties>" +
            "<Properties Medium=\"Mobile\"><Property Name=\"width\" Setting=\"NavigationPaneWidth\" /></Properties>" +
            "<Style Name=\"Button\" Selector=\"div.toolbar button\"><Properties Medium=\"Mobile\"><Property Name=\"color\">red</Property></Properties></Style>" +
            "</Style>" +
            "<Style Name=\"Navigation\" Selector=\"#navigation\"><Properties Medium=\"Default\"><Property Name=\"color\" /></Properties></Style>" +
            "</Styles></CatapultSkin>";

        private static CatapultSkinFile Load(string xml, string extension)
        {
            // A random name keeps files from clashing, and the given extension keeps the file type
            // in line with the XML written.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "." + extension);
            File.WriteAllText(path, xml);
            CatapultSkinFile file = new CatapultSkinFile(null, new Url(path));
            // Load has to run before the file's styles or settings are read.
            file.Load();
            return file;
        }

        private static async Task<StylesViewModel> LoadStyles(CatapultSkinFile file)
        {
            StylesViewModel viewModel = new StylesViewModel(file);
            // The skin editor settings supply values for Setting-bound properties, such as the
            // 300px navigation pane width.
            await viewModel.LoadStylesAsync(file.GetSkinEditorSettings());
            return viewModel;
        }

        [Fact]
        public async Task EditingAPropertyIsUndoneRedoneAndSaved()
        {
            CatapultSkinFile file = Load(Skin, "flskn");
            StylesViewModel viewModel = await LoadStyles(file);
            // Only top-level styles are listed; Button sits under Toolbar.
            Assert.Equal(new[] { "Toolbar", "Navigation" }, viewModel.Styles.Select(x => x.Title));
            // Properties follows the selected style and, with no medium chosen, shows the Default
            // medium's properties.
            viewModel.SelectedStyle = viewModel.FindSelectedNode("Toolbar");
            XmlStylePropertyNode color = viewModel.Properties.Single(x => x.Property == "color");
            OperationManager operations = new OperationManager(null);
            // As the skin editor's view records an edit: a step for the node the change names, unless an operation
            // (an undo or redo) is running as the value changes.
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (sender is XmlStylePropertyNode node && e.PropertyName == "Value" && operations.RunningOperation == null)
                {
                    Operation operation = operations.StartOperation("Set " + node.Property);
                    // The change is given the node's style selector, property name and node, which
                    // lets undo put back the earlier value "black".
                    operation.AddChange(new SetPropertyXmlStylesEditorChange(viewModel.ComputedStylesDoc, node.ParentStyleSelector, node.Property, node));
                    operation.Run();
                }
            };

            // Setting Value raises PropertyChanged with the node as sender, so the handler records
            // exactly one operation.
            color.Value = "blue";
            Assert.Single(operations.UndoableOperations);
            // After undoing the only step nothing is left to undo, but it can be redone.
            operations.Undo(1);
            Assert.Equal("black", color.Value);
            Assert.Empty(operations.UndoableOperations);
            Assert.True(operations.CanRedo);
            operations.Redo(1);
            Assert.Equal("blue", color.Value);
            Assert.Single(operations.UndoableOperations);

            // The saved bytes overwrite the source file, which is then loaded into a new file and
            // view model, so the edit must have reached the XML.
            File.WriteAllBytes(file.SourceUrl.ToFileSystemPath(), file.SaveToMemory().ToArray());
            CatapultSkinFile saved = Load(File.ReadAllText(file.SourceUrl.ToFileSystemPath()), "flskn");
            StylesViewModel reread = await LoadStyles(saved);
            reread.SelectedStyle = reread.FindSelectedNode("Toolbar");
            Assert.Equal("blue", reread.Properties.Single(x => x.Property == "color").Value);
        }

        [Fact]
        public async Task TheRulesetsOfAMediumTakeTheSettingsAndTheNestedStyles()
        {
            CatapultSkinFile file = Load(Skin, "flskn");
            StylesViewModel viewModel = await LoadStyles(file);
            Assert.True(viewModel.IsResponsive);
            // Navigation's single properties block is the Default medium one.
            Assert.True(viewModel.FindSelectedNode("Navigation").Children.OfType<XmlStylePropertyContainerNode>().Single().IsDefault);

            // Media come in order: Default first, then Mobile.
            Assert.Equal(new[] { Medium.Default, Medium.Mobile }, viewModel.Media);
            ICssRulesetGenerator mobile = viewModel.RulesetGenerators.First(x => x.Medium == Medium.Mobile);
            Assert.False(mobile.IsDefault);
            // The Mobile rules hold the Toolbar rule and the nested Button rule. The Toolbar width
            // comes from the setting value, not from the property element.
            var rules = mobile.ToCssRulesetItems(new Url("/skins/"), true, viewModel.ComputedStylesDoc).ToList();
            Assert.Equal(new[] { "div.toolbar", "div.toolbar button" }, rules.Select(x => x.ToSelectorString()));
            Assert.Equal("width: 300px;", rules[0].ToBodyString());
            Assert.Equal("color: red;", rules[1].ToBodyString());

            ICssRulesetGenerator toolbar = viewModel.RulesetGenerators.First(x => x.Medium == Medium.Default);
            // The relative background image is resolved against the "/skins/" base URL and written
            // in double quotes, after color in document order.
            Assert.Equal("color: black; background-image: url(\"file:///skins/bg.png\");", toolbar.ToCssRulesetItems(new Url("/skins/"), false, viewModel.ComputedStylesDoc).Single().ToBodyString());

            // Passing the same settings changes no style; a new width changes the one style that
            // uses the setting.
            Assert.Empty(viewModel.ComputedStylesDoc.UpdateSkinSettingStyles(file.GetSkinEditorSettings()));
            Assert.Single(viewModel.ComputedStylesDoc.UpdateSkinSettingStyles(new[] { new KeyValuePair<string, string>("NavigationPaneWidth", "200px") }));
        }

        [Fact]
        public async Task AVariableSetOnRootResolvesInTheRulesetsOfAMedium()
        {
            CssStylesheet stylesheet = new CssStylesheet();
            string css = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".css");
            // The stylesheet defines --brand on :root, and the Replace below turns Toolbar's black
            // into var(--brand).
            File.WriteAllText(css, ":root { --brand: #0066cc }");
            stylesheet.Load(new Url(css), true);
            // CssVariableProvider is set before LoadStylesAsync so the loaded rulesets can resolve
            // the variable.
            StylesViewModel viewModel = new StylesViewModel(Load(Skin.Replace(">black<", ">var(--brand)<"), "flskn")) { CssVariableProvider = new CssComputedStylesheet(stylesheet) };
            await viewModel.LoadStylesAsync(Enumerable.Empty<KeyValuePair<string, string>>());

            ICssRulesetGenerator toolbar = viewModel.RulesetGenerators.First(x => x.Medium == Medium.Default);
            // StartsWith is used because the background-image declaration follows color.
            Assert.StartsWith("color: #0066cc;", toolbar.ToCssRulesetItems(null, false, viewModel.ComputedStylesDoc).Single().ToBodyString());
        }

        [Fact]
        public async Task FilteringKeepsTheAncestorsOfAMatchAndTheMediumPicksTheProperties()
        {
            StylesViewModel viewModel = await LoadStyles(Load(Skin, "flskn"));
            // Only Button matches the text. Toolbar stays visible as Button's ancestor, while
            // Navigation is hidden.
            viewModel.FilterStyles("butt");
            Assert.Equal(new[] { true, false }, viewModel.Styles.Select(x => x.IsVisible));
            Assert.True(viewModel.FindSelectedNode("Button").IsVisible);

            viewModel.SelectedStyle = viewModel.FindSelectedNode("Toolbar");
            viewModel.SelectedMedium = Medium.Mobile;
            // Toolbar's Mobile block has only the width property, so switching the medium narrows
            // the list to it.
            Assert.Equal(new[] { "width" }, viewModel.Properties.Select(x => x.Property));
        }

        [Fact]
        public async Task ATargetElementHoldingQuotesReachesThePreviewEncoded()
        {
            // The Replace gives the Button selector single quotes inside an attribute selector.
            StylesViewModel viewModel = await LoadStyles(Load(Skin.Replace("div.toolbar button", "div.search-bar input[type='text']"), "flskn"));
            Assert.Equal(@"[['div.toolbar','Toolbar'],['div.search-bar input[type=\u0027text\u0027]','Button'],['#navigation','Navigation']]", viewModel.CollectTargetElementAttributes());
        }

        [Fact]
        public void EditsOfALanguageSkinAreStepsOfTheEditorsUndoHistory()
        {
            CatapultSkinFile file = Load("<CatapultSkin Language=\"de\"><Styles><Style Name=\"Search\"><Properties><Property Name=\"Label\">Suchen</Property></Properties></Style></Styles></CatapultSkin>", "fllng");
            OperationManager operations = new OperationManager(null);
            // With the OperationManager given, the view model records each edit as an operation.
            LanguageSkinViewModel viewModel = new LanguageSkinViewModel(file, operations);
            viewModel.Styles[0].Value = "Finden";
            viewModel.Language = TELTATRO.XmlKit.XmlLanguageManager.Shared.Find("fr");
            // The string edit and the language change are one step each.
            Assert.Equal(2, operations.UndoableOperations.Count);

            // Undoing both steps restores the string and the language in reverse order.
            operations.Undo(2);
            Assert.Equal("Suchen", viewModel.Styles[0].Value);
            Assert.Equal("de", viewModel.Language.Name);
        }

        [Fact]
        public void TheStringsOfALanguageSkinAreReadChangedAndWrittenBack()
        {
            CatapultSkinFile file = Load(
                "<CatapultSkin Language=\"de\"><Styles>" +
                "<Style Name=\"Toolbar\"><Properties><Property Name=\"PrintTooltip\">Drucken</Property></Properties></Style>" +
                "<Style Name=\"Search\"><Properties><Property Name=\"Label\">Suchen</Property></Properties></Style>" +
                "</Styles></CatapultSkin>", "fllng");
            Assert.True(file.IsLanguageSkin);
            LanguageSkinViewModel viewModel = new LanguageSkinViewModel(file, new OperationManager(null));
            // Every property of every style becomes one entry, in document order.
            Assert.Equal(new[] { "Toolbar/PrintTooltip=Drucken", "Search/Label=Suchen" }, viewModel.Styles.Select(x => x.Name + "/" + x.Property + "=" + x.Value));

            viewModel.Styles[1].Value = "Finden";
            viewModel.Language = TELTATRO.XmlKit.XmlLanguageManager.Shared.Find("fr");
            // The saved XML carries both the new string and the new Language attribute.
            string saved = new StreamReader(file.SaveToMemory()).ReadToEnd();
            Assert.Contains("<Property Name=\"Label\">Finden</Property>", saved);
            Assert.Contains("Language=\"fr\"", saved);
        }
    }
}
