/*
 * Tests the branding editor's model without its window: template discovery and lookup in
 * BrandingDictionary, and how a theme stylesheet's variables merge with its template's defaults in
 * the view model. It also covers the generated preview page, the empty results for a missing
 * template folder, and change events on BrandingPropertyCollection. Each file-based case writes
 * into a random temp folder that its finally block deletes. Because the view model is built
 * without its constructor, a case drives it step by step: load the stylesheet, set TemplateFolder
 * from the stylesheet's BrandingTemplateUrl, then call LoadProperties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectTemplateKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class BrandingTests
    {
        // What BrandingEditor.LoadTemplates does: each Branding-Template.xml under the Preview folder of each template folder.
        private static UrlList CollectTemplateFiles()
        {
            var files = new UrlList();
            foreach (var folder in TemplateFolderManager.Shared.AllTemplateFolders)
            {
                // TopFolderOnly looks for Preview only directly inside each template folder; below
                // it, AllFolders searches every depth and DoNotShow leaves hidden files out.
                foreach (var preview in FileSystem.Shared.CollectFolders(folder.Url, "Preview", FileTreeOperation.TopFolderOnly))
                {
                    files.AddRange(FileSystem.Shared.CollectFiles(preview, BrandingEditorHelper.TemplateFileName, FileTreeOperation.AllFolders, HiddenAttributeOperation.DoNotShow));
                }
            }
            return files;
        }

        [Fact]
        public void ShippedTemplateLoadsOnceWithItsTypedDefaultsAndPreviewPage()
        {
            var dictionary = new BrandingDictionary();
            // Loading the same list twice still yields one template, so Load does not add a
            // template it already holds.
            dictionary.Load(CollectTemplateFiles());
            dictionary.Load(CollectTemplateFiles());

            BrandingTemplate template = Assert.Single(dictionary.Templates);
            Assert.Equal("Default", template.Name);
            // The six properties come back in a fixed order, checked here as a sequence of their
            // types.
            Assert.Equal(new[] { BrandingPropertyType.Color, BrandingPropertyType.Color, BrandingPropertyType.Font, BrandingPropertyType.Label, BrandingPropertyType.Url, BrandingPropertyType.Image },
                template.Properties.Select(x => x.Type));
            // The name is passed in lower case while the stylesheet cases use PrimaryColor, so
            // this assertion needs Lookup to ignore case.
            Assert.Equal("#0066cc", dictionary.Lookup(template, "primarycolor").Value);
            // the stylesheet names the template by its folder: the same instance comes back
            Assert.Same(template, dictionary.TryGetTemplate(BrandingEditorHelper.GetXmlTemplateUrl(template.Url)));
            // Given the template's folder, GetPreviewUrl returns that folder's Preview.htm instead
            // of the default passed in.
            Assert.EndsWith("/Preview/Default/Preview.htm", BrandingEditorHelper.GetPreviewUrl(template.Url, BrandingEditorHelper.DefaultPreviewUrl));
        }

        // src's view model without its constructor, which casts the editor and so loads WinForms; nothing here may
        // change the value of a listed property, since the view model's handler of that calls the editor too.
        private static BrandingEditorViewModel CreateViewModel()
        {
            // GetUninitializedObject runs neither the constructor nor any field initializer, so
            // every field starts at its default value.
            return (BrandingEditorViewModel)RuntimeHelpers.GetUninitializedObject(typeof(BrandingEditorViewModel));
        }

        private static string[] Listed(BrandingEditorViewModel viewModel)
        {
            // Flattens the groups into "Group:Name:Type=Value" strings in group order, so one
            // Assert.Equal checks names, grouping, types, values and order at once.
            return viewModel.PropertyCollection.SelectMany(g => g.Select(p => g.Name + ":" + p.Name + ":" + p.Type + "=" + p.Value)).ToArray();
        }

        [Fact]
        public void ThemeStylesheetListsTemplatePropertiesSwitchesTemplateAndSavesItsUrl()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Other"));
            try
            {
                var viewModel = CreateViewModel();
                // Single also asserts that exactly one template folder is registered; the theme
                // points at that folder's Preview/Default subfolder.
                string defaultFolder = TemplateFolderManager.Shared.AllTemplateFolders.Single().Url + "Preview/Default/";
                string path = Path.Combine(folder, "theme.css");
                // The sheet sets two of the template's six properties, and its PrimaryColor
                // differs from the template default of #0066cc.
                File.WriteAllText(path, "/* branding-template: " + defaultFolder + " */\n:root\n{\n    --PrimaryColor: #ff0000;\n    --Logo: url('logo.png');\n}\n");
                var url = new Url(path);
                Assert.Equal(CssFileType.Theme, FileSystem.GetCssFileType(url));

                // BrandingEditor.Open1: load, ParseMetaData, LoadProperties
                viewModel.Stylesheet.Load(url, false);
                viewModel.TemplateFolder = viewModel.Stylesheet.BrandingTemplateUrl;
                viewModel.LoadProperties();

                Assert.Equal("Default", viewModel.CurrentTemplate.Name);
                // Values in the sheet win (#ff0000 and the logo url), the other four fall back to
                // the template defaults, and the group names come from the template.
                Assert.Equal(new[] { "Colors:PrimaryColor:Color=#ff0000", "Colors:BackgroundColor:Color=#ffffff", "Fonts:BodyFont:Font=Arial",
                    "Company:CompanyName:Label=Company", "Company:CompanyLink:Url=https://www.example.com", "Company:Logo:Image=url('logo.png')" }, Listed(viewModel));

                // SetTemplateBrandingEditorChange.Do, then Undo
                File.WriteAllText(Path.Combine(folder, "Other", BrandingEditorHelper.TemplateFileName),
                    "<BrandingTemplate Name='Other'><Property Name='PrimaryColor' Type='Color' Group='Brand' Value='#000000'/><Property Name='Logo' Type='Image' Group='Company'/></BrandingTemplate>");
                // Loading the second template into the view model's own dictionary is what makes
                // it appear in AvailableTemplates.
                viewModel.BrandingDictionary.Load(new UrlList { new Url(Path.Combine(folder, "Other", BrandingEditorHelper.TemplateFileName)) });
                BrandingTemplate first = viewModel.CurrentTemplate;
                // After the switch only Other's two properties are listed, under Other's groups.
                // PrimaryColor keeps the sheet's #ff0000 rather than Other's #000000, and the four
                // properties that only Default has drop out.
                viewModel.CurrentTemplate = viewModel.AvailableTemplates.Single(x => x.Name == "Other");
                Assert.Equal(new[] { "Brand:PrimaryColor:Color=#ff0000", "Company:Logo:Image=url('logo.png')" }, Listed(viewModel));
                Assert.Equal("Other", viewModel.TemplateName);
                // Switching back lists all six properties again.
                viewModel.CurrentTemplate = first;
                Assert.Equal(6, Listed(viewModel).Length);

                // BrandingEditor.SaveToMemory, written to the file
                var stream = new MemoryStream();
                // The template folder is copied back onto the stylesheet before writing, so the
                // branding-template comment names the current template.
                viewModel.Stylesheet.BrandingTemplateUrl = viewModel.TemplateFolder;
                viewModel.Stylesheet.Write(CssWriter.Create(stream, false), true);
                File.WriteAllBytes(path, stream.ToArray());
                // A fresh view model reads the written file; the matching template name and
                // listing show that the comment and the variables survive the round trip.
                var reread = CreateViewModel();
                reread.Stylesheet.Load(url, false);
                reread.TemplateFolder = reread.Stylesheet.BrandingTemplateUrl;
                Assert.Equal(first.Name, reread.CurrentTemplate.Name);
                Assert.Equal(Listed(viewModel), Listed(reread));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ThePreviewPageShowsTheThemesCurrentValuesAndRules()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var viewModel = CreateViewModel();
                string defaultFolder = TemplateFolderManager.Shared.AllTemplateFolders.Single().Url + "Preview/Default/";
                // With the theme in a Theme subfolder, '../Images/logo.png' resolves to
                // folder/Images and bg.png to folder/Theme.
                Directory.CreateDirectory(Path.Combine(folder, "Theme"));
                string path = Path.Combine(folder, "Theme", "theme.css");
                File.WriteAllText(path, "/* branding-template: " + defaultFolder + " */\n:root\n{\n    --PrimaryColor: #ff0000;\n    --Logo: url('../Images/logo.png');\n}\n\nh1\n{\n    font-size: 30pt;\n    background: url(bg.png);\n}\n");
                viewModel.Stylesheet.Load(new Url(path), false);
                viewModel.TemplateFolder = viewModel.Stylesheet.BrandingTemplateUrl;
                viewModel.LoadProperties();

                // The page is built from current values: header takes PrimaryColor from the sheet,
                // body takes the template's BackgroundColor, the span takes CompanyName, and the
                // h1 rule's 30pt is carried over.
                string page = viewModel.PreviewDocument;
                Assert.Contains("header { background: #ff0000;", page);
                Assert.Contains("body { background: #ffffff;", page);
                Assert.Contains("<span>Company</span>", page);
                Assert.Contains("font-size: 30pt;", page);
                // the theme's images beside the theme, not beside the preview page
                Assert.Contains("header .logo { display: inline-block; width: 24px; height: 24px; vertical-align: middle; background: "
                    + new Url(Path.Combine(folder, "Images", "logo.png")).ToCssUrl() + " no-repeat", page);
                Assert.Contains(new Url(Path.Combine(folder, "Theme", "bg.png")).ToCssUrl(), page);
                // No var(--...) reference is left, so every variable the page uses was replaced by
                // a value.
                Assert.DoesNotContain("var(--", page);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingTemplateFolderGivesNoTemplateAndNoDefaults()
        {
            var dictionary = new BrandingDictionary();
            // A random folder that is never created, with a trailing slash so it reads as a
            // folder.
            string folder = new Url(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/").ToString();

            Assert.Null(dictionary.TryGetTemplate(BrandingEditorHelper.GetXmlTemplateUrl(folder)));
            Assert.Null(dictionary.Lookup(null, "PrimaryColor"));
            // With no template there, GetPreviewUrl returns the default it was given, unchanged.
            Assert.Equal(BrandingEditorHelper.DefaultPreviewUrl, BrandingEditorHelper.GetPreviewUrl(folder, BrandingEditorHelper.DefaultPreviewUrl));
            // The failed lookup adds nothing to the dictionary.
            Assert.Empty(dictionary.Templates);
        }

        [Fact]
        public void EditRaisesItemPropertyChangedFromTheGroupAndUpdateMergesInPlace()
        {
            var collection = new BrandingPropertyCollection(null);
            var color = new BrandingProperty("PrimaryColor", BrandingPropertyType.Color, "#0066cc", "Colors");
            collection.AddProperty(color);
            collection.AddProperty(new BrandingProperty("BodyFont", BrandingPropertyType.Font, "Arial", "Fonts"));
            var seen = new List<string>();
            collection.ItemPropertyChanged += (sender, e) =>
            {
                var group = (BrandingPropertyGroup)sender;
                // Records the group, the changed property through ActiveProperty, the event's
                // property name, and whether Update is running.
                seen.Add(group.Name + ":" + group.ActiveProperty.Name + "=" + group.ActiveProperty.Value + ":" + e.PropertyName + ":" + collection.IsUpdating);
            };

            // A direct edit raises one event from the Colors group, with IsUpdating false.
            color.Value = "#ff0000";

            var reread = new BrandingPropertyCollection(null);
            reread.AddProperty(new BrandingProperty("Logo", BrandingPropertyType.Image, "url('a.png')", "Images"));
            reread.AddProperty(new BrandingProperty("PrimaryColor", BrandingPropertyType.Color, "#00ff00", "Colors"));
            // reread has Logo first and no BodyFont. After Update the groups follow reread's order
            // and Fonts is gone. The only event is PrimaryColor changing to #00ff00 with
            // IsUpdating true; adding Logo and removing BodyFont raise none.
            collection.Update(reread);

            Assert.Equal(new[] { "Colors:PrimaryColor=#ff0000:Value:False", "Colors:PrimaryColor=#00ff00:Value:True" }, seen);
            Assert.False(collection.IsUpdating);
            Assert.Equal(new[] { "Images", "Colors" }, collection.Select(x => x.Name));
            // The existing PrimaryColor instance is kept and given the new value, while the
            // collection's Logo is a different object from reread's.
            Assert.Same(color, Assert.Single(collection[1]));
            Assert.NotSame(reread[0][0], collection[0][0]);

            // The new Logo is wired to the collection: editing it raises an event from Images,
            // with IsUpdating back to false.
            collection[0][0].Value = "url('b.png')";
            Assert.Equal("Images:Logo=url('b.png'):Value:False", seen.Last());
        }
    }
}
