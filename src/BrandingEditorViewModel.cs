/*
 * Holds the editing state behind the branding editor: the current template, its folder, the CSS
 * stylesheet, and a collection of branding properties built by merging the stylesheet's :root
 * custom properties with the template's declared properties. Choosing a template or folder
 * rebuilds that collection. An edit to an item is pushed to the BrandingEditor and re-announced as
 * a "$,Type,Name,Value" property change, which the view turns into a preview refresh. The Loading
 * and Reloading flags, together with the collection's IsUpdating, hold back that push while the
 * collection is being rebuilt. PreviewDocument renders the preview page with the stylesheet
 * inlined and variables substituted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// ViewModel class for the BrandingEditorView.
    /// </summary>
    public class BrandingEditorViewModel : ViewModelBase
    {
        public BrandingEditor BrandingEditor { get; set; }
        private BrandingPropertyCollection _properties;
        private BrandingDictionary _brandingDictionary;
        public bool NeedsReload { get; set; } = true;
        private BrandingTemplate _currentTemplate;
        private CssStylesheet _stylesheet;
        private string _templateFolder;

        private string _templateName;
        private BrandingProperty _fontFamily;
        private FlowDocument _fontFlowDocument;
        private XmlDocument _document;
        private bool _isTemplateLoading;

        public BrandingEditorViewModel(Editor editor)
        {
            this.BrandingEditor = editor as BrandingEditor;
        }

        public BrandingDictionary BrandingDictionary
        {
            get
            {
                if (_brandingDictionary == null)
                {
                    _brandingDictionary = new BrandingDictionary();
                }

                return _brandingDictionary;
            }
        }

        public BrandingPropertyCollection PropertyCollection
        {
            get
            {
                if (_properties == null)
                {
                    // The collection is created once and hooked to ItemPropertyChanged. After
                    // Dispose nulls it, the next access creates and hooks a fresh one.
                    _properties = new BrandingPropertyCollection(this);
                    _properties.ItemPropertyChanged += new PropertyChangedEventHandler(PropertyCollection_ItemPropertyChanged);
                }

                return _properties;
            }
        }

        public CssStylesheet Stylesheet
        {
            get { return _stylesheet ?? (_stylesheet = new CssStylesheet()); }
            set { _stylesheet = value; }
        }

        public CssRulesetItem RootRule
        {
            get
            {
                // The rule is looked up on each access, so it follows whatever stylesheet is
                // currently assigned; it is null when the stylesheet has no :root rule.
                var selector = new CssSelectorItem(":root");
                return Stylesheet?.FindRule(selector, false);
            }
        }

        public BrandingProperty ActiveProperty { get; set; }

        #region Template Handling

        public List<BrandingTemplate> AvailableTemplates
        {
            get
            {
                return BrandingDictionary.Templates;
            }
        }

        private void SetFontFamily()
        {
            if (_fontFamily != null)
            {
                // Surrounding single quotes are stripped before the name reaches WPF's FontFamily,
                // e.g. the CSS value 'Open Sans' becomes Open Sans.
                string fontFamilyCleaned = _fontFamily.Value?.Trim('\'');
                FontFlowDocument.FontFamily = new FontFamily(fontFamilyCleaned);
            }
        }
        #endregion

        #region Preview

        public string PreviewUrl
        {
            get
            {
                return BrandingEditorHelper.GetPreviewUrl(TemplateFolder, BrandingEditorHelper.DefaultPreviewUrl);
            }
        }

        /// <summary>
        /// The preview page showing the theme's current values: the theme's rules after the page's own, and each
        /// var(--Name) replaced by the property's value (the browser control knows no CSS variables); null without a page.
        /// </summary>
        public string PreviewDocument
        {
            get
            {
                string previewUrl = PreviewUrl;
                // PreviewUrl falls back to DefaultPreviewUrl when the template folder yields no
                // page, and no document is built in that case.
                if (previewUrl == BrandingEditorHelper.DefaultPreviewUrl)
                {
                    return null;
                }

                StringWriter css = new StringWriter();
                // The resolve function below matches url(...) with an optional quote in group 1,
                // which must close the same way, and the lazily captured path in group 2. Each
                // match is rebuilt as an absolute CSS url against Stylesheet.BaseUrl, e.g.
                // url('img/logo.png') resolves img/logo.png.
                Stylesheet.Write(CssWriter.Create(css), false);
                // the page's own links resolve against the page, the theme's url()s against the theme
                Func<string, string> resolve = text => Regex.Replace(text ?? string.Empty, @"url\(\s*(['""]?)(.*?)\1\s*\)",
                    m => new Url(Stylesheet.BaseUrl, m.Groups[2].Value).ToCssUrl());
                string page = File.ReadAllText(new Url(previewUrl).ToFileSystemPath());
                // When the page has no </head>, IndexOf returns -1 and Math.Max moves the
                // insertion to the start of the page.
                int head = page.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
                page = page.Insert(Math.Max(head, 0), "<base href=\"" + previewUrl + "\" />\n<style>\n" + resolve(css.ToString()) + "</style>\n");
                // SelectMany flattens the groups into their properties. Each literal occurrence of
                // var(VariableName) is replaced by plain string matching, so a reference written
                // with a fallback value or inner spaces is left as it is.
                foreach (BrandingProperty property in PropertyCollection.SelectMany(x => x))
                {
                    page = page.Replace("var(" + property.VariableName + ")", resolve(property.Value));
                }
                return page;
            }
        }

        public IUrl TemplateUrl
        {
            get
            {
                return BrandingEditorHelper.GetXmlTemplateUrl(TemplateFolder);
            }
        }
        #endregion

        #region Selected Template
        /// <summary>
        /// Folder URL of the Template that is currently applied in the editor, used for the binding in the preview swtich button
        /// </summary>
        public string TemplateFolder
        {
            get
            {
                return _templateFolder;
            }
            set
            {
                if (_templateFolder != value)
                {
                    this._templateFolder = value;

                    // The backing field is set directly, so the CurrentTemplate setter's
                    // clear-and-rebuild does not run here. LoadProperties runs before the name and
                    // notification are updated, and when no known template matches, the name is
                    // derived from the folder instead.
                    _currentTemplate = AvailableTemplates?.FirstOrDefault(x => Url.EqualPaths(x.Url, value));
                    LoadProperties();
                    TemplateName = _currentTemplate?.Name ?? BrandingEditorHelper.GetTamplateName(_templateFolder);
                    this.OnPropertyChanged("TemplateFolder");
                    NeedsReload = true;
                }
            }
        }

        public BrandingTemplate CurrentTemplate
        {
            get
            {
                return _currentTemplate;
            }
            set
            {
                if (this._currentTemplate != value)
                {
                    _currentTemplate = value;
                    // Setting TemplateFolder runs LoadProperties with _currentTemplate already
                    // updated. The collection is then cleared and rebuilt from scratch before
                    // CurrentTemplate is announced, and that announcement makes the view reload
                    // the control.
                    TemplateFolder = _currentTemplate?.Url;

                    PropertyCollection.Clear();
                    PropertyCollection.Update(GetPropertyCollection());

                    OnPropertyChanged("CurrentTemplate");
                }
            }
        }

        public string TemplateName
        {
            get
            {
                return _templateName ?? S.Get(294, "Unknown");
            }
            set
            {
                if (this._templateName != value)
                {
                    _templateName = value;
                }
                // The notification is raised even when the value is unchanged, so bindings refresh
                // on every assignment; IsTemplateLoading behaves the same way.
                OnPropertyChanged("TemplateName");
            }
        }
        #endregion

        public bool IsTemplateLoading
        {
            get
            {
                return _isTemplateLoading;
            }
            set
            {
                if (this._isTemplateLoading != value)
                {
                    this._isTemplateLoading = value;
                }
                OnPropertyChanged("IsTemplateLoading");
            }
        }

        #region Labels
        public string LabelThemeProperties
        {
            get { return S.Get(295, "Branding Properties"); }
        }

        public string LabelPreview
        {
            get { return S.Get(296, "Preview"); }
        }

        public string PreviewTemplateLabel
        {
            get { return S.Get(297, "Preview Template:"); }
        }
        #endregion

        #region FontFlowDocument
        public FlowDocument FontFlowDocument
        {
            get
            {
                if (_fontFlowDocument == null)
                {
                    _fontFlowDocument = new FlowDocument();

                    // Three sample lines at sizes 20, 16 and 12 display the chosen font, and
                    // SetFontFamily applies the family to the whole document.
                    Paragraph paragraph1 = new Paragraph(new Run("The quick brown fox..."));
                    paragraph1.FontSize = 20;
                    paragraph1.LineHeight = 8;

                    Paragraph paragraph2 = new Paragraph(new Run("The quick brown fox..."));
                    paragraph2.FontSize = 16;
                    paragraph2.LineHeight = 8;

                    Paragraph paragraph3 = new Paragraph(new Run("The quick brown fox..."));
                    paragraph3.FontSize = 12;

                    _fontFlowDocument.Blocks.Add(paragraph1);
                    _fontFlowDocument.Blocks.Add(paragraph2);
                    _fontFlowDocument.Blocks.Add(paragraph3);
                }

                return _fontFlowDocument;
            }
        }

        public XmlDocument Document
        {
            get
            {
                if (this._document == null)
                {
                    this._document = new XmlDocument();
                }

                return this._document;
            }
        }
        #endregion

        #region Branding Editor
        /// <summary>
        /// Flag that indicates that BrandingEditorViewModel.LoadProperties() is running.
        /// </summary>
        public bool Loading { get; set; }
        public bool Reloading { get; set; }

        public bool IsInNewProjectWizard
        {
            get
            {
                return BrandingEditor == null ? false : BrandingEditor.IsInNewProjectWizard;
            }
        }

        public string TypeLabel
        {
            get
            {
                return BrandingEditor?.TypeLabel;
            }
        }
        #endregion

        #region Commands
        public static ControlData ChangeTemplate { get { return CommonViewModel.GetControlData<ChangeBrandingEditorTemplateCommand, MenuItemData>("ChangeTemplate"); } }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Clearing and dropping the collection releases its properties; reading
            // PropertyCollection afterwards creates a new one.
            if (_properties != null)
            {
                _properties.Clear();
                _properties = null;
            }
        }

        #endregion
        #region Properties

        public void LoadProperties()
        {
            // Loading stays true for the whole call, so item changes raised while the collection
            // is rebuilt are ignored by PropertyCollection_ItemPropertyChanged.
            Loading = true;
            // The template is matched first among the known templates by folder path, then looked
            // up through the folder's XML template URL. Only a different template goes through the
            // CurrentTemplate setter; otherwise the existing collection is updated in place.
            BrandingTemplate selectedTemplate = this.AvailableTemplates?.FirstOrDefault(x => Url.EqualPaths(x.Url, this.TemplateFolder));
            if (selectedTemplate == null)
            {
                selectedTemplate = this.BrandingDictionary.TryGetTemplate(this.TemplateUrl);
            }

            if (selectedTemplate != null && this.CurrentTemplate != selectedTemplate)
            {
                this.CurrentTemplate = selectedTemplate;
            }
            else
            {
                PropertyCollection.Update(GetPropertyCollection());
            }
            Loading = false;
        }

        public void Update()
        {
            // Reloading keeps the rebuild from sending each value back to the editor, while the
            // "$," notifications still reach the view.
            Reloading = true;
            PropertyCollection.Update(GetPropertyCollection());
            Reloading = false;
        }

        /// <summary>
        /// Create the BrandingPropertyCollection for all of the properties that belong to the CSS File.
        /// </summary>
        public BrandingPropertyCollection GetPropertyCollection()
        {
            BrandingPropertyCollection coll = new BrandingPropertyCollection(this);
            BrandingTemplate template = this.CurrentTemplate;
            List<CssDeclarationItem> cssProperties = new List<CssDeclarationItem>();

            // Only named custom-property declarations of the :root rule are collected, in name
            // order.
            if (RootRule != null && RootRule.Declarations != null)
            {
                var declg = from d in RootRule.Declarations
                            orderby d.Name
                            select d;
                foreach (var decl in declg)
                {
                    if ((decl is CssVariableDeclarationItem) && (decl.Name != null))
                        cssProperties.Add(decl);
                }
            }

            if (template != null)
            {
                // Step 3.1
                foreach (BrandingProperty _prop in template.Properties)
                {
                    // Template properties keep the template's order. Each one takes the
                    // stylesheet's value when a declaration matches after dashes are trimmed from
                    // both ends, e.g. --PrimaryColor matches PrimaryColor. A matched declaration
                    // is removed so it is not added again below; a second declaration with the
                    // same name stays in the list.
                    BrandingProperty prop = _prop.Duplicate();
                    var r = cssProperties.FirstOrDefault(x => x.Name.Trim('-') == prop.Name);
                    if (r != null)
                    {
                        prop.Value = r.Value;
                        cssProperties.Remove(r);
                    }
                    this.AddPropertyToCollection(prop, coll);
                }
            }

            // Step 3.2
            var declrq = from d in cssProperties
                         orderby d.Name
                         select d;
            // If any properties are left over, add them to the collection
            foreach (CssDeclarationItem decl in declrq)
            {
                // Declarations that no template property claimed are appended in name order, with
                // their names stripped of dashes.
                this.AddPropertyToCollection(decl.Name.Trim('-'), decl.Value, coll);
            }

            return coll;
        }

        private void AddPropertyToCollection(BrandingProperty property, BrandingPropertyCollection coll)
        {
            // Each added property is a fresh copy tied to the collection's parent model.
            BrandingProperty newProp = property.Duplicate();
            newProp.ParentModel = coll.ParentModel;
            coll.AddProperty(newProp);
        }

        private void AddPropertyToCollection(string propName, string value, BrandingPropertyCollection coll)
        {
            BrandingProperty prop;
            // A property the dictionary knows for the current template keeps its defined type and
            // group. An unknown one gets a type detected from the value and the group that type
            // maps to. In both cases the stylesheet's value is then applied through SetValue.
            BrandingProperty branding = this.BrandingDictionary.Lookup(this.CurrentTemplate, propName);
            if (branding != null)
            {
                prop = branding.Duplicate();
            }
            else
            {
                BrandingPropertyType type = BrandingEditorViewModel.DetermineTypeFromValue(value);
                string group = BrandingProperty.GetGroupFromType(type);

                prop = new BrandingProperty(propName, type, value, group);
            }
            prop.ParentModel = coll.ParentModel;
            prop.SetValue(value);
            coll.AddProperty(prop);
        }

        /// <summary>
        /// Get the Branding Type from a given value.
        /// </summary>
        /// <param name="value">Value to determine the type from</param>
        /// <returns>BrandingPropertyType of the given value</returns>
        public static BrandingPropertyType DetermineTypeFromValue(string value)
        {
            // Detection is given the font names known to FontManager.Shared, and the detected CSS
            // type is then mapped to a branding type.
            return CssPropertyType.ToBrandingPropertyType(CssPropertyType.DetectTypeFromValue(value, FontManager.Shared.FontNames));
        }

        /// <summary>
        /// Changes the active Template and writes a new Template to the Stylesheet.
        /// </summary>
        /// <param name="template">Template to read the properties from</param>
        public void SetCurrentTemplate(BrandingTemplate template)
        {                              // Step 2
            // An equal template does nothing. Otherwise the switch runs as a change inside a named
            // operation of the BrandingEditor, rather than by setting CurrentTemplate directly.
            if (this._currentTemplate != template)
            {
                SetTemplateBrandingEditorChange change = new SetTemplateBrandingEditorChange(template);

                Operation newOperation = this.BrandingEditor.StartOperation("Set Template " + template?.Name);
                newOperation.AddChange(change);
                newOperation.Run();
            }
        }
        #endregion

        #region Property Change Handling
        private void PropertyCollection_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While LoadProperties runs, item changes are dropped entirely: no active property, no
            // font update and no notification.
            if (Loading == true)
            {
                return;
            }

            BrandingPropertyGroup element = sender as BrandingPropertyGroup;
            if (element != null)
            {
                // Only the group's active property is handled, and only for changes to its Value.
                BrandingProperty prop = element.ActiveProperty;
                if (prop != null)
                {
                    if (e.PropertyName == "Value")
                    {
                        this.ActiveProperty = prop;

                        // A font property also restyles the font sample document.
                        if (this.ActiveProperty.Type == BrandingPropertyType.Font)
                        {
                            _fontFamily = prop;
                            SetFontFamily();
                        }

                        // The notification name encodes the whole change, e.g.
                        // "$,Color,PrimaryColor,#ff0000", which the view recognizes by its "$,"
                        // prefix.
                        String property = "$," + prop.Type + "," + prop.Name + "," + prop.Value;

                        // While the collection is being rebuilt, the value is not sent to the
                        // editor, but the notification below is still raised so the preview
                        // refreshes.
                        if (!Reloading && !PropertyCollection.IsUpdating)
                        {
                            this.BrandingEditor.SetProperty(prop);
                        }
                        this.OnPropertyChanged(property);
                    }
                }
            }
        }
        #endregion
    }
}
