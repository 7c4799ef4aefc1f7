/*
 * Hosts a CSS branding stylesheet in an editor pane and keeps it in step with a view model that
 * the pane view carries. The Stylesheet and every view-model-backed member read through
 * BrandingEditorView, so they yield null until Init or SetPaneView has supplied a view. Opening
 * loads the stylesheet from a URL, copies its BrandingTemplateUrl into the view model's
 * TemplateFolder, and then loads the properties. Saving goes the other way: TemplateFolder is
 * written back into the stylesheet before it is serialized. Property edits go through undoable
 * operations that set a custom property on the :root rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssEditorKit;
using System.Windows.Forms;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.CatapultProjectTemplateKit;
using TELTATRO.AppKit;
using System.Linq;
using System.Windows;
using TELTATRO.CloudKit;

namespace TELTATRO.CatapultWpfKit
{
	public class BrandingEditor : Editor
	{
		private ExpandedStylesheet _document;
        private BrandingEditorView _paneView;
        private BrandingEditorToolBar _toolBar;
        public bool TemplatesLoaded;

        public CssStylesheet Stylesheet
        {
            get
            {
                return ViewModel?.Stylesheet;
            }
        }

        /// <summary>
        /// Does nothing if no view is attached yet or the URL is null. In the new project wizard
        /// the template folder is not read from the stylesheet.
        /// </summary>
        protected override void Open1(IUrl url)
	    {
            if (ViewModel != null && url != null)
            {
                Stylesheet.Load(url, false);

                if (!IsInNewProjectWizard)
                {
                    ParseMetaData();
                }

                ViewModel.LoadProperties();
            }
        }

        protected override void InitSaveFileDialog(SaveFileDialog dlg)
        {
            Dialog.AddFilterExtensionList(dlg, S.Get(298, "CSS Stylesheet"), "css");
            Dialog.AddFilterExtensionList(dlg, S.Get(299, "Text File"), "txt");

            Dialog.AddFilterAll(dlg);

            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
        }

        private void ParseMetaData()
        {
            if (ViewModel != null && Stylesheet != null)
            {
                ViewModel.TemplateFolder = Stylesheet.BrandingTemplateUrl;
            }
        }

        /// <summary>
        /// Copies the view model's TemplateFolder into the stylesheet's metadata before writing, so
        /// the saved CSS carries the chosen template. With no stylesheet, an empty stream is
        /// returned.
        /// </summary>
        public override MemoryStream SaveToMemory(IUrl url)
        {
            var stream = new MemoryStream();
            
            var writer = CssWriter.Create(stream, false);
            writer.Settings = new CssWriterSettings();

            if(Stylesheet != null)
            {
                Stylesheet.BrandingTemplateUrl = ViewModel?.TemplateFolder;

                Stylesheet.Write(writer, true);
            }

            stream.Flush();

            return stream;
        }

        /// <summary>
        /// Null or whitespace input gives an empty string, and a value that already starts with
        /// url( (ignoring case and leading blanks) is returned unchanged. Any other text is parsed
        /// as a Url and turned into CSS url() syntax.
        /// </summary>
        public static string Urlify(string urlString)
        {
            if (string.IsNullOrWhiteSpace(urlString))
            {
                return string.Empty;
            }

            if (urlString.TrimStart().StartsWith("url(", StringComparison.OrdinalIgnoreCase))
            {
                // already a CSS url (a value as the theme has it)
                return urlString;
            }

            var urlObject = new Url(urlString);

            if (urlObject == null)
            {
                return string.Empty;
            }

            return urlObject.ToCssUrl();
        }

        public void WriteCSS(IUrl url, bool makeUrlsRelative)
        {
            if (url != null)
            {
                var urlString = url.ToString().Replace("file:///", string.Empty);
                WriteCSS(urlString, makeUrlsRelative);
            }
        }

        public void WriteCSS(string url, bool makeUrlsRelative)
        {
            // StreamWriter creates or overwrites the file at this path. The URL rewrite below
            // changes the in-memory stylesheet itself, so it keeps the relative URLs after the
            // write.
            using (var writer = new StreamWriter(url))
            {
                // Set the branding template url for metadata
                Stylesheet.BrandingTemplateUrl = ViewModel?.TemplateFolder;

                if (makeUrlsRelative)
                {
                    MakeUrlsRelative();
                }

                var cssWriter = CssWriter.Create(writer);

                Stylesheet.Write(cssWriter, true);
            }
        }

        /// <summary>
        /// Rewrites each image declaration the helper collects, where the declaration's expression
        /// is a single value item, to url('../Images/name.ext'), keeping only the file name and
        /// extension. Other expression shapes are left as they are. A null URL in a pair yields
        /// url('../Images/').
        /// </summary>
        private void MakeUrlsRelative()
        {
            var cssItemUrlList = BrandingEditorHelper.CollectImageDeclarations(Stylesheet);

            foreach (var item in cssItemUrlList)
            {
                var valueExpressionItem = item.Key.Expression as CssValueExpressionItem;

                if (valueExpressionItem != null)
                {
                    string imageFilename = "url('../Images/" + item.Value?.GetFileNameAndExtension() + "')";
                    valueExpressionItem.Token.Text = imageFilename;
                }
            }
        }

        public override string TypeLabel
        {
            get
            {
                return S.Get(293, "Branding Editor");
            }
        }

        public BrandingEditorView BrandingEditorView
        {
            get
            {
                return _paneView;
            }
        }

        public override IPaneView PaneView
        {
            get
            {
                return _paneView;
            }
        }

        public ExpandedStylesheet Document
        {
            get { return _document; }
        }

        public ICopyController CopyController { get; private set; }

        /// <summary>
        /// Always true for this editor.
        /// </summary>
        public override bool UseRelativeUrlLink
        {
            get
            {
                return true;
            }
        }

        public BrandingEditorViewModel ViewModel
        {
            get
            {
                return this.BrandingEditorView?.ViewModel as BrandingEditorViewModel;
            }
        }

        public bool IsInNewProjectWizard { get; set; }

        public string TemplateFolder
        {
            get
            {
                return ViewModel?.TemplateFolder;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.TemplateFolder = value;
                }
            }
        }

        public BrandingEditor()
        {
            HelpSystemCSHID = "Branding_Editor";
        }

        protected BrandingEditorView CreateView()
        {
            return new BrandingEditorView(this);
        }

        public void SetPaneView(BrandingEditorView paneView)
        {
            _paneView = paneView;
        }

        /// <summary>
        /// A view given through SetPaneView beforehand is kept as it is. Only a view created here
        /// is flagged so that its view model reloads.
        /// </summary>
        public override void Init()
        {
            if (_paneView == null)
            {
                _paneView = this.CreateView();
                ViewModel.NeedsReload = true;
            }

            base.Init();
        }

        protected override IDataContextProvider LoadToolBar()
        {
            // No toolbar is shown in the wizard. _toolBar then stays null, and InitToolBars skips
            // binding it.
            if (IsInNewProjectWizard)
            {
                return null;
            }

            _toolBar = ComponentLoader.TryLoadBrandingEditorToolBar() as BrandingEditorToolBar;

            return _toolBar;
        }

        protected override void InitToolBars()
        {
            if (_toolBar != null)
            {
                _toolBar.DataContext = ViewModel;
            }

            base.InitToolBars();
        }

        /// <summary>
        /// Disposes the view model before the base editor, while the pane view that holds it can
        /// still be reached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ViewModel != null)
            {
                ViewModel.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override bool SuppressIdleEvents()
        {
            return false;
        }

        /// <summary>
        /// Gathers one Url for each property of image type across all property groups, in group
        /// order. Returns an empty list when there is no view model or property collection.
        /// </summary>
        public UrlList CollectImages()
        {
            var images = new UrlList();

            if (ViewModel != null && ViewModel.PropertyCollection != null)
            {
                foreach (var group in ViewModel.PropertyCollection)
                {
                    foreach (var property in group)
                    {
                        if (property.Type == BrandingPropertyType.Image)
                        {
                            var url = new Url(property.Value);

                            if (url != null)
                            {
                                images.Add(url);
                            }
                        }
                    }
                }
            }

            return images;
        }

        /// <summary>
        /// Strips single quotes. The result becomes empty if the remaining text ends in anything
        /// other than a letter or digit. For example, "'Open Sans'" gives "Open Sans", while
        /// "Arial," and "\"Arial\"" both give an empty string. Null stays null.
        /// </summary>
        public static string SanitizeFontFamily(string fontFamily)
        {
            if (fontFamily != null)
            {
                // Remove any quotes
                if (fontFamily.Contains("'"))
                {
                    fontFamily = fontFamily.Replace("'", "");
                }

                // No non-alphanumeric character at the end allowed
                if (fontFamily.Length > 0)
                {
                    char lastChar = fontFamily[fontFamily.Length - 1];
                    if (!char.IsLetterOrDigit(lastChar))
                    {
                        fontFamily = String.Empty;
                    }
                }
            }
            return fontFamily;
        }

        public void SetProperty(BrandingProperty property)
        {
            if (Stylesheet != null)
            {
                // The operation name is the label for this step in undo. RunEachChange is set
                // before the change is added and run.
                var operation = this.StartOperation("Set " + property.Name);

                operation.RunEachChange = true;
                
                var value = property.Value;

                if (property.Type == BrandingPropertyType.Image)
                {
                    // Image values are wrapped as CSS url() unless they already are. Other types
                    // are stored as typed.
                    value = Urlify(property.Value);
                }

                // Every branding value is stored as a custom property on the :root rule under the
                // property's variable name.
                var change = new SetPropertyBrandingEditorChange(":root", property.VariableName, value);

                operation.AddChange(change);

                operation.Run();
            }
        }

        /// <summary>
        /// Scans only once per editor, guarded by TemplatesLoaded. For each template folder, it
        /// looks in the top-level Preview folders and collects every non-hidden
        /// Branding-Template.xml file at any depth below them. It needs a view model.
        /// </summary>
        public void LoadTemplates()
        {
            if (!TemplatesLoaded)
            {
                var templateFolderCollection = new UrlList();
                    
                foreach (var folder in TemplateFolderManager.Shared.AllTemplateFolders)
                {
                    var previewFolders = this.FileSystem.CollectFolders(folder.Url, "Preview", FileTreeOperation.TopFolderOnly);

                    foreach (var previewFolder in previewFolders)
                    {
                        templateFolderCollection.AddRange(this.FileSystem.CollectFiles(previewFolder, "Branding-Template.xml", FileTreeOperation.AllFolders, HiddenAttributeOperation.DoNotShow));
                    }
                }

                ViewModel.BrandingDictionary.Load(templateFolderCollection);

                TemplatesLoaded = true;
            }
        }

        /// <summary>
        /// Has no null check, so a view must already be attached.
        /// </summary>
        public void UpdateViewModel()
        {
            ViewModel.Update();
        }
	}
}
