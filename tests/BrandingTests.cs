using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectTemplateKit;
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
            dictionary.Load(CollectTemplateFiles());
            dictionary.Load(CollectTemplateFiles());

            BrandingTemplate template = Assert.Single(dictionary.Templates);
            Assert.Equal("Default", template.Name);
            Assert.Equal(new[] { BrandingPropertyType.Color, BrandingPropertyType.Color, BrandingPropertyType.Font, BrandingPropertyType.Label, BrandingPropertyType.Url, BrandingPropertyType.Image },
                template.Properties.Select(x => x.Type));
            Assert.Equal("#0066cc", dictionary.Lookup(template, "primarycolor").Value);
            // the stylesheet names the template by its folder: the same instance comes back
            Assert.Same(template, dictionary.TryGetTemplate(BrandingEditorHelper.GetXmlTemplateUrl(template.Url)));
            Assert.EndsWith("/Preview/Default/Preview.htm", BrandingEditorHelper.GetPreviewUrl(template.Url, BrandingEditorHelper.DefaultPreviewUrl));
        }

        [Fact]
        public void ThemeStylesheetNamesItsTemplateAndSavingKeepsTemplateAndValues()
        {
            var dictionary = new BrandingDictionary();
            dictionary.Load(CollectTemplateFiles());
            BrandingTemplate template = dictionary.Templates[0];
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string path = Path.Combine(folder, "theme.css");
                File.WriteAllText(path, "/* branding-template: " + template.Url + " */\n:root\n{\n    --PrimaryColor: #ff0000;\n    --Logo: url('images/logo.png');\n}\n");
                var url = new Url(path);
                Assert.Equal(CssFileType.Theme, FileSystem.GetCssFileType(url));

                // BrandingEditor.Open1, then the view model's LoadProperties
                var stylesheet = new CssStylesheet();
                stylesheet.Load(url, false);
                Assert.Same(template, dictionary.TryGetTemplate(BrandingEditorHelper.GetXmlTemplateUrl(stylesheet.BrandingTemplateUrl)));
                var image = Assert.Single(BrandingEditorHelper.CollectImageDeclarations(stylesheet));
                Assert.Equal("--Logo", image.Key.Name);
                Assert.Equal(new Url(Path.Combine(folder, "images", "logo.png")), image.Value);

                // BrandingEditor.SaveToMemory, written to the file
                var stream = new MemoryStream();
                stylesheet.BrandingTemplateUrl = template.Url;
                stylesheet.Write(CssWriter.Create(stream, false), true);
                File.WriteAllBytes(path, stream.ToArray());
                var reread = new CssStylesheet();
                reread.Load(url, false);
                Assert.Equal(template.Url, reread.BrandingTemplateUrl);
                Assert.Equal("#ff0000", reread.FindRule(new CssSelectorItem(":root")).LookupNakedString("--PrimaryColor"));
                Assert.Equal(CssFileType.Theme, FileSystem.GetCssFileType(url));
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
            string folder = new Url(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/").ToString();

            Assert.Null(dictionary.TryGetTemplate(BrandingEditorHelper.GetXmlTemplateUrl(folder)));
            Assert.Null(dictionary.Lookup(null, "PrimaryColor"));
            Assert.Equal(BrandingEditorHelper.DefaultPreviewUrl, BrandingEditorHelper.GetPreviewUrl(folder, BrandingEditorHelper.DefaultPreviewUrl));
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
                seen.Add(group.Name + ":" + group.ActiveProperty.Name + "=" + group.ActiveProperty.Value + ":" + e.PropertyName + ":" + collection.IsUpdating);
            };

            color.Value = "#ff0000";

            var reread = new BrandingPropertyCollection(null);
            reread.AddProperty(new BrandingProperty("Logo", BrandingPropertyType.Image, "url('a.png')", "Images"));
            reread.AddProperty(new BrandingProperty("PrimaryColor", BrandingPropertyType.Color, "#00ff00", "Colors"));
            collection.Update(reread);

            Assert.Equal(new[] { "Colors:PrimaryColor=#ff0000:Value:False", "Colors:PrimaryColor=#00ff00:Value:True" }, seen);
            Assert.False(collection.IsUpdating);
            Assert.Equal(new[] { "Images", "Colors" }, collection.Select(x => x.Name));
            Assert.Same(color, Assert.Single(collection[1]));
            Assert.NotSame(reread[0][0], collection[0][0]);

            collection[0][0].Value = "url('b.png')";
            Assert.Equal("Images:Logo=url('b.png'):Value:False", seen.Last());
        }
    }
}
