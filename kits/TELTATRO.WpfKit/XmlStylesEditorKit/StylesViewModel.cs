using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlStylesKit;

namespace TELTATRO.XmlStylesEditorKit
{
    /// <summary>
    /// The rules a skin's styles send to the preview.
    /// </summary>
    public class CssRulesetItemList : List<CssRulesetItem>
    {
    }

    /// <summary>
    /// Sets a property of a skin's style: writes the node's value to the skin file; undo writes the old one back.
    /// The node holds the new value when the change is made.
    /// </summary>
    public class SetPropertyXmlStylesEditorChange : Change
    {
        private readonly XmlComputedStylesDocument _document;
        private readonly XmlStylePropertyNode _node;
        private readonly string _oldValue;
        private readonly string _newValue;

        public SetPropertyXmlStylesEditorChange(XmlComputedStylesDocument computedDocument, string parentStyleSelector, string property, XmlStylePropertyNode node)
        {
            _document = computedDocument;
            _node = node;
            _oldValue = computedDocument.GetStoredValue(node);
            _newValue = node.Value;
        }

        public override void Do()
        {
            _document.SetValue(_node, _newValue);
        }

        public override void Undo()
        {
            _document.SetValue(_node, _oldValue);
        }
    }

    /// <summary>
    /// The skin editor's model: the styles tree of a skin file, the selected style and medium, the filters. A
    /// property change of any node is raised again with the node as sender.
    /// </summary>
    public class StylesViewModel : INotifyPropertyChanged
    {
        private readonly CatapultSkinFile _skinFile;
        private Medium _selectedMedium = Medium.Default;
        private XmlStyleNode _selectedStyle;
        private bool _shouldHighlightElement;
        private string _stylesFilter = string.Empty;
        private string _propertiesFilter = string.Empty;

        public StylesViewModel(CatapultSkinFile skinFile)
        {
            _skinFile = skinFile;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public XmlComputedStylesDocument ComputedStylesDoc { get; private set; }

        /// <summary>
        /// The stylesheet whose custom properties the values may use; taken when the styles are (re)loaded.
        /// </summary>
        public CssComputedStylesheet CssVariableProvider { get; set; }

        public bool IsLoading { get; private set; }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// True when the skin file was read again since the styles were loaded.
        /// </summary>
        public bool NeedsRefresh
        {
            get { return ComputedStylesDoc != null && ComputedStylesDoc.Document != _skinFile.Document; }
        }

        /// <summary>
        /// True when the skin styles the desktop and mobile layouts apart.
        /// </summary>
        public bool IsResponsive
        {
            get { return RulesetGenerators.Any(x => x.Medium == Medium.Desktop || x.Medium == Medium.Mobile); }
        }

        public Medium SelectedMedium
        {
            get { return _selectedMedium; }
            set
            {
                if (_selectedMedium != value)
                {
                    _selectedMedium = value;
                    Raise(this, "SelectedMedium");
                    Raise(this, "Properties");
                }
            }
        }

        public XmlStyleNode SelectedStyle
        {
            get { return _selectedStyle; }
            set
            {
                if (_selectedStyle != value)
                {
                    _selectedStyle = value;
                    Raise(this, "SelectedStyle");
                    Raise(this, "Properties");
                }
            }
        }

        public bool ShouldHighlightElement
        {
            get { return _shouldHighlightElement; }
            set
            {
                if (_shouldHighlightElement != value)
                {
                    _shouldHighlightElement = value;
                    Raise(this, "ShouldHighlightElement");
                }
            }
        }

        /// <summary>
        /// The top styles (the styles tree).
        /// </summary>
        public IEnumerable<XmlStyleContainerNode> Styles
        {
            get { return ComputedStylesDoc != null ? ComputedStylesDoc.Root.Styles : Enumerable.Empty<XmlStyleContainerNode>(); }
        }

        /// <summary>
        /// The properties of the selected style for the selected medium (the properties tree).
        /// </summary>
        public List<XmlStylePropertyNode> Properties
        {
            get
            {
                XmlStylePropertyContainerNode container = SelectedStyle?.Children.OfType<XmlStylePropertyContainerNode>().FirstOrDefault(x => x.Medium == SelectedMedium);
                return container != null ? container.Properties.ToList() : new List<XmlStylePropertyNode>();
            }
        }

        /// <summary>
        /// The media the skin has: Default and each medium it has properties for (the view's medium choice).
        /// </summary>
        public List<Medium> Media
        {
            get { return RulesetGenerators.Select(x => x.Medium).Union(new[] { Medium.Default }).OrderBy(x => x).ToList(); }
        }

        public IEnumerable<ICssRulesetGenerator> RulesetGenerators
        {
            get { return ComputedStylesDoc != null ? ComputedStylesDoc.AllNodes.OfType<ICssRulesetGenerator>() : Enumerable.Empty<ICssRulesetGenerator>(); }
        }

        /// <summary>
        /// Reads the styles of the skin file and takes its settings (name, value pairs).
        /// </summary>
        public async Task LoadStylesAsync(object skinEditorSettings)
        {
            IsLoading = true;
            try
            {
                XmlComputedStylesDocument document = await Task.Run(() => new XmlComputedStylesDocument(_skinFile.Document, CssVariableProvider));
                SetDocument(document);
                document.UpdateSkinSettingStyles((IEnumerable<KeyValuePair<string, string>>)skinEditorSettings);
                IsLoaded = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reads the styles again from the skin file, keeping its settings.
        /// </summary>
        public void RefreshStyles()
        {
            XmlComputedStylesDocument document = new XmlComputedStylesDocument(_skinFile.Document, CssVariableProvider);
            document.UpdateSkinSettingStyles(_skinFile.GetSkinEditorSettings());
            SelectedStyle = null;
            SetDocument(document);
            RefreshStylesFilter();
        }

        private void SetDocument(XmlComputedStylesDocument document)
        {
            ComputedStylesDoc = document;
            foreach (XmlStyleNode node in document.AllNodes)
            {
                node.PropertyChanged += (sender, e) => Raise(sender, e.PropertyName);
            }
            Raise(this, "Styles");
            Raise(this, "Media");
        }

        /// <summary>
        /// Shows only the styles whose title holds the text, with their ancestors.
        /// </summary>
        public void FilterStyles(string searchText)
        {
            _stylesFilter = searchText ?? string.Empty;
            foreach (XmlStyleContainerNode style in Styles)
            {
                Filter(style);
            }
        }

        private bool Filter(XmlStyleContainerNode style)
        {
            bool visible = false;
            foreach (XmlStyleContainerNode child in style.Styles)
            {
                visible |= Filter(child);
            }
            style.IsVisible = visible || Matches(style, _stylesFilter);
            return style.IsVisible;
        }

        /// <summary>
        /// Shows only the properties whose title holds the text.
        /// </summary>
        public void FilterProperties(string searchText)
        {
            _propertiesFilter = searchText ?? string.Empty;
            foreach (XmlStylePropertyNode property in RulesetGenerators.OfType<XmlStylePropertyContainerNode>().SelectMany(x => x.Properties))
            {
                property.IsVisible = Matches(property, _propertiesFilter);
            }
        }

        private static bool Matches(XmlStyleNode node, string text)
        {
            return text.Length == 0 || (node.Title ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public void RefreshStylesFilter()
        {
            FilterStyles(_stylesFilter);
            FilterProperties(_propertiesFilter);
        }

        public void ExpandAllStyles()
        {
            SetExpanded(true);
        }

        public void CollapseAllStyles()
        {
            SetExpanded(false);
        }

        private void SetExpanded(bool expanded)
        {
            foreach (XmlStyleContainerNode style in Styles.SelectMany(x => x.Descendants()).OfType<XmlStyleContainerNode>())
            {
                style.IsExpanded = expanded;
            }
        }

        /// <summary>
        /// Expands the ancestors of the node and selects it.
        /// </summary>
        public void ChangeSelectedNodeState(XmlStyleContainerNode selectedNode)
        {
            for (XmlStyleNode parent = selectedNode.Parent; parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }
            selectedNode.IsSelected = true;
        }

        /// <summary>
        /// The style the preview names by its lookup tag, preferring one shown in the selected medium; null for none.
        /// </summary>
        public XmlStyleContainerNode FindSelectedNode(object selectedStyle)
        {
            List<XmlStyleContainerNode> nodes = ComputedStylesDoc?.AllNodes.OfType<XmlStyleContainerNode>().Where(x => Equals(x.LookupTag, selectedStyle)).ToList();
            return nodes?.FirstOrDefault(x => x.IsVisibleInMedium(SelectedMedium)) ?? nodes?.FirstOrDefault();
        }

        /// <summary>
        /// The preview page's elements and the style each shows, as a script array: [['div.toolbar','Toolbar'],...].
        /// </summary>
        public string CollectTargetElementAttributes()
        {
            IEnumerable<string> pairs = (ComputedStylesDoc?.AllNodes ?? Enumerable.Empty<XmlStyleNode>())
                .OfType<XmlStyleContainerNode>()
                .Where(x => !string.IsNullOrEmpty(x.TargetElement) && x.LookupTag != null)
                .Select(x => "['" + System.Web.HttpUtility.JavaScriptStringEncode(x.TargetElement) + "','" + System.Web.HttpUtility.JavaScriptStringEncode(x.LookupTag) + "']");
            return "[" + string.Join(",", pairs) + "]";
        }

        private void Raise(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
