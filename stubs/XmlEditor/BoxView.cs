// Stand-in for the host program's XML layout engine (XmlTextKit, XmlTextApi), which is not rebuilt: no layout is made.
// A BoxView holds one XML/XHTML document; each element is a box, and the element selected in the editor's tree is the
// selection. Its format operations set or remove a declaration in the elements' style attribute as one undoable
// operation; BoxLayout.Stylesheet is the cascade of the stylesheets the document links.
// Only the members src/ calls, plus Select (the tree's selection, or the element a url names). No WinForms type is
// touched outside the NoInlining helpers, so the model also runs where WinForms does not load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.XmlTextApi
{
    /// <summary>A box of the layout as the text api sees it: the element it shows.</summary>
    public interface ITextApiBox
    {
        XmlNode SourceElement { get; }
    }
}

namespace TELTATRO.XmlTextKit
{
    /// <summary>A box of the layout: here one per element.</summary>
    public interface IBox : ITextApiBox
    {
        XmlNode SourceNode { get; }

        bool IsComment { get; set; }

        /// <summary>The declarations that apply to the element.</summary>
        CssStyle GetStyle();
    }

    /// <summary>Marks a selection whose boxes have different values.</summary>
    public class MultiplePropertyValue
    {
    }

    /// <summary>The box of an element.</summary>
    public class ElementBox : IBox
    {
        private readonly BoxLayout _layout;

        internal ElementBox(XmlElement element, BoxLayout layout)
        {
            SourceElement = element;
            _layout = layout;
        }

        public XmlNode SourceElement { get; }

        public XmlNode SourceNode => SourceElement;

        public bool IsComment { get; set; }

        public CssStyle GetStyle()
        {
            return _layout.Stylesheet.GetStyle(SourceElement);
        }
    }

    /// <summary>The selected boxes as blocks.</summary>
    public class BoxSelection
    {
        internal BoxSelection(List<IBox> boxes)
        {
            BlockBoxes = boxes;
        }

        public List<IBox> BlockBoxes { get; }

        public bool IsEmpty => BlockBoxes.Count == 0;

        /// <summary>A whole element is selected, never a caret.</summary>
        public bool IsCaret => false;

        public IBox BoxForAttributesWindow => BlockBoxes.Count == 1 ? BlockBoxes[0] : null;

        public IBox PrimaryBoxForPropertyLookup => BlockBoxes.FirstOrDefault();

        public IBox SingleNodeBox => BoxForAttributesWindow;

        public IBox SingleInsideNodeBox => null;
    }

    /// <summary>The selected table cells (td, th).</summary>
    public class TableSelection
    {
        internal TableSelection(List<IBox> cells)
        {
            Cells = cells;
        }

        public List<IBox> Cells { get; }

        public bool IsEmpty => Cells.Count == 0;
    }

    /// <summary>The selection as the property lookups see it.</summary>
    public class GenericSelection
    {
        internal GenericSelection(List<IBox> boxes)
        {
            BlockBoxesForPropertyLookup = boxes;
        }

        public List<IBox> BlockBoxesForPropertyLookup { get; }

        public IBox BoxForAttributesWindow => BlockBoxesForPropertyLookup.Count == 1 ? BlockBoxesForPropertyLookup[0] : null;

        /// <summary>The name of the selected element; null without a selection.</summary>
        public object Tag => BoxForAttributesWindow?.SourceElement.Name;

        /// <summary>The value of the property for the first selected element: computed, or its style attribute's alone.</summary>
        public CssExpressionItem GetCssStyleProperty(string property, bool computed)
        {
            IBox box = BlockBoxesForPropertyLookup.FirstOrDefault();
            if (box == null)
            {
                return null;
            }
            CssStyle style = computed ? box.GetStyle() : box.GetStyle().GetLocalStyle();
            return style.Declarations.LastOrDefault(d => string.Equals(d.Name, property, StringComparison.OrdinalIgnoreCase))?.Expression;
        }
    }

    /// <summary>What the layout is made for.</summary>
    public enum LayoutMode
    {
        Web,
        Print
    }

    public static class LayoutModeExtensions
    {
        public static bool IsWebLayout(this LayoutMode mode)
        {
            return mode == LayoutMode.Web;
        }
    }

    /// <summary>The settings of a layout: the medium its stylesheets apply for; the rest is kept for the callers.</summary>
    public class LayoutSettings
    {
        public string Medium { get; set; } = string.Empty;
        public LayoutMode LayoutMode { get; set; }
        public bool AllowTagsInvisible { get; set; }
        public bool AllowOrphanAndWidowControl { get; set; }
        public bool ShowChangesOverride { get; set; }
        public bool UseDocumentVariablesOverride { get; set; }
        public bool ShowTags { get; set; } = true;
    }

    /// <summary>A document loaded for a BoxView.</summary>
    public class BoxDocument
    {
        public enum Mode
        {
            Topic,
            Concept
        }

        public BoxDocument(Mode mode)
        {
        }

        /// <summary>The file of the document.</summary>
        public IUrl SourceUrl { get; set; }

        /// <summary>The url the document's links are resolved against when it is not SourceUrl.</summary>
        public IUrl ResolveUrl { get; set; }

        public XmlDocument XmlDocument { get; private set; }

        public void Load(XmlDocument document)
        {
            XmlDocument = document;
        }
    }

    /// <summary>The layout of a document: here its linked stylesheets and a count of its changes.</summary>
    public class BoxLayout
    {
        private static readonly Regex HrefRegex = new Regex(@"href\s*=\s*(['""])(?<href>.*?)\1", RegexOptions.IgnoreCase);
        private string _stylesheetKey;
        private CssComputedStylesheet _stylesheet;

        internal BoxLayout(BoxDocument document, LayoutSettings settings)
        {
            Document = document;
            Settings = settings;
        }

        public BoxDocument Document { get; }

        public LayoutSettings Settings { get; }

        /// <summary>Counts the changes of the document and of its layout.</summary>
        public int ChangeCount { get; private set; }

        /// <summary>
        /// The cascade of the stylesheets the document links, for the layout's medium; empty when it links none. Made again
        /// when a linked file changes.
        /// </summary>
        public CssComputedStylesheet Stylesheet
        {
            get
            {
                UrlList links = ComputeUserStylesheetLinks(true);
                string key = Settings.Medium + "|" + string.Join("|", links.Select(url => url + "@" + File.GetLastWriteTimeUtc(url.ToFileSystemPath()).Ticks));
                if (key != _stylesheetKey)
                {
                    _stylesheetKey = key;
                    _stylesheet = new CssComputedStylesheet(links.Count == 0 ? new CssStylesheet() : LoadStylesheets(links), Settings.Medium);
                }
                return _stylesheet;
            }
        }

        /// <summary>
        /// The stylesheets the document links (link rel="stylesheet" and xml-stylesheet), in order; with
        /// <paramref name="existingOnly"/> only the files that exist.
        /// </summary>
        public UrlList ComputeUserStylesheetLinks(bool existingOnly)
        {
            UrlList links = new UrlList();
            XmlDocument document = Document.XmlDocument;
            IUrl baseUrl = (Document.ResolveUrl ?? Document.SourceUrl)?.ToFolder();
            if (document == null)
            {
                return links;
            }
            foreach (XmlNode node in document.SelectNodes("//*[local-name()='link'] | //processing-instruction('xml-stylesheet')"))
            {
                string href = null;
                if (node is XmlElement element && element.GetAttribute("rel").IndexOf("stylesheet", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    href = element.GetAttribute("href");
                }
                else if (node is XmlProcessingInstruction instruction)
                {
                    href = HrefRegex.Match(instruction.Data).Groups["href"].Value;
                }
                if (!string.IsNullOrWhiteSpace(href))
                {
                    Url url = new Url(baseUrl, href.Trim());
                    if (!existingOnly || (!url.IsRelative && url.DoesFileExist()))
                    {
                        links.Add(url);
                    }
                }
            }
            return links;
        }

        /// <summary>The stylesheets are read again on the next use, and the layout counts a change.</summary>
        public void InvalidateFullLayout()
        {
            _stylesheetKey = null;
            ChangeCount++;
        }

        internal void CountChange()
        {
            ChangeCount++;
        }

        /// <summary>One linked stylesheet as it is; several as an empty sheet that imports them in order.</summary>
        private CssStylesheet LoadStylesheets(UrlList links)
        {
            CssStylesheet stylesheet = new CssStylesheet();
            if (links.Count == 1)
            {
                stylesheet.Load(links[0], false);
                return stylesheet;
            }
            stylesheet.SourceUrl = Document.ResolveUrl ?? Document.SourceUrl;
            foreach (IUrl link in links)
            {
                stylesheet.Items.Add(new CssRawItem("@import url(\"" + link + "\");"));
            }
            return stylesheet;
        }
    }

    /// <summary>The change that gives an element the attributes of another node; undo gives back the old ones.</summary>
    public class TextChange : Change
    {
        private readonly BoxView _view;
        private readonly XmlElement _element;
        private readonly XmlElement _before;
        private readonly XmlElement _after;

        internal TextChange(BoxView view, XmlElement element, XmlNode newNode)
        {
            _view = view;
            _element = element;
            _before = (XmlElement)element.CloneNode(false);
            _after = (XmlElement)newNode.CloneNode(false);
            ResetStylesheets = true;
        }

        /// <summary>Whether the layout reads its stylesheets again after the change.</summary>
        public bool ResetStylesheets { get; set; }

        public override void Do()
        {
            CopyAttributes(_after, _element);
        }

        public override void Undo()
        {
            CopyAttributes(_before, _element);
        }

        public override void PostDo()
        {
            _view.OnDocumentChanged(ResetStylesheets);
        }

        public override void PostUndo()
        {
            _view.OnDocumentChanged(ResetStylesheets);
        }

        private static void CopyAttributes(XmlElement from, XmlElement to)
        {
            to.RemoveAllAttributes();
            foreach (XmlAttribute attribute in from.Attributes)
            {
                to.SetAttributeNode((XmlAttribute)to.OwnerDocument.ImportNode(attribute, true));
            }
        }
    }

    /// <summary>Records the changes of a BoxView's document in operations.</summary>
    public class BoxChangeTracker
    {
        private readonly BoxView _view;

        internal BoxChangeTracker(BoxView view)
        {
            _view = view;
        }

        /// <summary>Adds to <paramref name="operation"/> the change that gives <paramref name="element"/> the attributes of <paramref name="newNode"/>.</summary>
        public TextChange AddReplaceNodeAttributesChange(Operation operation, bool trackChanges, XmlNode element, XmlNode newNode, bool selectNode)
        {
            TextChange change = new TextChange(_view, (XmlElement)element, newNode);
            operation.AddChange(change);
            return change;
        }
    }

    /// <summary>
    /// The view of one document: its layout, the selected element and the operations on it. The view that has the
    /// focus last is CurrentBoxView.
    /// </summary>
    public class BoxView : IOperationOriginator
    {
        private readonly Dictionary<XmlNode, ElementBox> _boxes = new Dictionary<XmlNode, ElementBox>();
        private readonly object _editor;
        private OperationManager _operationManager;
        private XmlElement _selectedElement;
        private object _userContextMenuItems;

        /// <summary>A view without an editor, with an undo history of its own.</summary>
        public BoxView()
        {
            ChangeTracker = new BoxChangeTracker(this);
        }

        public BoxView(Editor editor)
            : this()
        {
            _editor = editor;
        }

        public static BoxView CurrentBoxView { get; private set; }

        /// <summary>Raised when the document is loaded or changed, or the selection moves.</summary>
        public event EventHandler Changed;

        public Editor Editor => (Editor)_editor;

        /// <summary>The control that shows the view (set by TextControl).</summary>
        internal object View { get; set; }

        public BoxLayout CurrentLayout { get; private set; }

        public bool HasLayout => CurrentLayout != null;

        public XmlDocument CurrentXmlDocument => CurrentLayout?.Document.XmlDocument;

        public XmlElement SelectedElement => _selectedElement;

        public bool ReadOnly { get; set; }

        public bool ReadOnlySettings { get; set; }

        public bool TextEditOnly { get; set; }

        public bool DisableStyleOperations { get; set; }

        public bool IsReviewDocument { get; set; }

        public bool TrackChanges { get; set; }

        public string MicroContentTitle { get; set; }

        public string MicroContentPhrase { get; set; }

        /// <summary>Menu items the caller adds to the view's context menu.</summary>
        public List<ToolStripItem> UserContextMenuItems
        {
            get { return (List<ToolStripItem>)(_userContextMenuItems ?? (_userContextMenuItems = NewItemList())); }
        }

        public BoxChangeTracker ChangeTracker { get; }

        /// <summary>The undo history of the editor (which may share another editor's), else the view's own.</summary>
        public OperationManager OperationManager
        {
            get { return _editor != null ? EditorOperationManager() : _operationManager ?? (_operationManager = new OperationManager(this)); }
        }

        public BoxSelection BoxSelection => new BoxSelection(SelectedBoxes());

        public GenericSelection GenericSelection => new GenericSelection(SelectedBoxes());

        public TableSelection TableSelection => new TableSelection(SelectedBoxes().Where(box => box.SourceElement.LocalName == "td" || box.SourceElement.LocalName == "th").ToList());

        /// <summary>Shows <paramref name="document"/>; the document element is selected when <paramref name="selectRoot"/>.</summary>
        public void Load(BoxDocument document, LayoutSettings settings, bool selectRoot)
        {
            _boxes.Clear();
            CurrentLayout = new BoxLayout(document, settings);
            _selectedElement = selectRoot ? document.XmlDocument?.DocumentElement : null;
            if (CurrentBoxView == null)
            {
                Activate();
            }
            OnChanged();
        }

        /// <summary>Makes this view CurrentBoxView.</summary>
        public void Activate()
        {
            CurrentBoxView = this;
        }

        internal void Deactivate()
        {
            if (CurrentBoxView == this)
            {
                CurrentBoxView = null;
            }
        }

        /// <summary>Selects <paramref name="element"/> (null for nothing) and makes this view CurrentBoxView.</summary>
        public void Select(XmlElement element)
        {
            _selectedElement = element;
            Activate();
            OnChanged();
        }

        /// <summary>
        /// Selects the element that <paramref name="url"/>'s Tag names (in document order, the document element 0): a
        /// FindSelection's Element, an XmlNodeRange's StartElement, "element:N", or the first whose own text matches
        /// "find:text"; false when it names none.
        /// </summary>
        public bool Select(IUrl url)
        {
            int index = -1;
            string tag = url.Tag as string;
            if (url.Tag is FindSelection selection)
            {
                index = selection.Element;
            }
            else if (url.Tag is XmlNodeRange range)
            {
                index = range.StartElement;
            }
            else if (tag != null && tag.StartsWith("element:"))
            {
                index = Value.GetIntValue(tag.Substring("element:".Length), -1);
            }
            else if (tag != null && tag.StartsWith("find:"))
            {
                index = FindReplaceXmlDocument.FindFirst(CurrentXmlDocument, new FindAndReplaceContext(tag.Substring("find:".Length), false));
            }
            XmlElement element = XmlDocumentWrapper.GetElementAt(CurrentXmlDocument, index, true) as XmlElement;
            if (element == null)
            {
                return false;
            }
            Select(element);
            return true;
        }

        public Operation StartOperation(string name, bool selectAfter)
        {
            Operation operation = OperationManager.StartOperation(name);
            operation.Originator = this;
            return operation;
        }

        /// <summary>Sets the declaration on the element (<paramref name="node"/>, else the box's), or removes it for an empty value.</summary>
        public void RunSetBlockFormatOperation(IBox box, string propertyName, string value, string comment, bool merge, XmlNode node)
        {
            RunFormatOperation(new[] { node ?? box.SourceElement }, propertyName, value, comment);
        }

        public void RunToggleBlockFormatOperation(BoxSelection selection, string propertyName, string value, string comment, bool merge)
        {
            RunFormatOperation(selection.BlockBoxes.Select(box => box.SourceElement), propertyName, value, comment);
        }

        public void RunToggleCellFormatOperation(TableSelection selection, string propertyName, string value, string comment, bool merge)
        {
            RunFormatOperation(selection.Cells.Select(box => box.SourceElement), propertyName, value, comment);
        }

        /// <summary>The linked stylesheets are read again.</summary>
        public void AutoUpdateLinkedResources()
        {
            CurrentLayout?.InvalidateFullLayout();
        }

        public void UpdateBoxLayout()
        {
            OnChanged();
        }

        /// <summary>Handles "select parent": the parent element of the selection becomes the selection.</summary>
        public bool OnCommand(CommandContext cc)
        {
            if (!(cc.Command is EditNodeSelectParentCommand))
            {
                return false;
            }
            XmlElement parent = _selectedElement?.ParentNode as XmlElement;
            if (cc.InUpdate)
            {
                cc.Enabled = parent != null;
                return true;
            }
            if (parent != null)
            {
                Select(parent);
            }
            return true;
        }

        public object GetTopLevelForm()
        {
            return View == null ? null : TopLevelForm(View);
        }

        /// <summary>Tells the user that the document links no stylesheet.</summary>
        public void NotifyNoStylesheet()
        {
            ShowMessage(View, "The document links no stylesheet. Link a stylesheet to the document first.");
        }

        public void OnBeforeDoOperation(Operation op)
        {
            if (_editor != null)
            {
                EditorOriginator().OnBeforeDoOperation(op);
            }
        }

        public void OnAfterDoOperation(Operation op)
        {
            if (_editor != null)
            {
                EditorOriginator().OnAfterDoOperation(op);
            }
        }

        public void OnBeforeUndoOperation(Operation op)
        {
            if (_editor != null)
            {
                EditorOriginator().OnBeforeUndoOperation(op);
            }
        }

        public void OnAfterUndoOperation(Operation op)
        {
            if (_editor != null)
            {
                EditorOriginator().OnAfterUndoOperation(op);
            }
        }

        internal void OnDocumentChanged(bool resetStylesheets)
        {
            if (resetStylesheets)
            {
                CurrentLayout?.InvalidateFullLayout();
            }
            else
            {
                CurrentLayout?.CountChange();
            }
            OnChanged();
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void RunFormatOperation(IEnumerable<XmlNode> nodes, string propertyName, string value, string comment)
        {
            if (ReadOnly)
            {
                return;
            }
            Operation operation = StartOperation(comment, true);
            foreach (XmlElement element in nodes.OfType<XmlElement>().ToList())
            {
                XmlElement copy = (XmlElement)element.CloneNode(false);
                SetStyleDeclaration(copy, propertyName, value);
                ChangeTracker.AddReplaceNodeAttributesChange(operation, TrackChanges, element, copy, false);
            }
            operation.Run();
        }

        /// <summary>Sets "name: value" in the element's style attribute in the place of the old one, or removes it for an empty value.</summary>
        private static void SetStyleDeclaration(XmlElement element, string name, string value)
        {
            List<string> declarations = new List<string>();
            bool replaced = false;
            CssRulesetItem rule = CssReader.TryParseRule("x{" + element.GetAttribute("style") + "}");
            foreach (CssDeclarationItem declaration in rule?.Declarations ?? Enumerable.Empty<CssDeclarationItem>())
            {
                if (!string.Equals(declaration.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    declarations.Add(declaration.Name + ": " + declaration.Value);
                }
                else if (!replaced && !string.IsNullOrWhiteSpace(value))
                {
                    declarations.Add(name + ": " + value);
                    replaced = true;
                }
            }
            if (!replaced && !string.IsNullOrWhiteSpace(value))
            {
                declarations.Add(name + ": " + value);
            }
            if (declarations.Count == 0)
            {
                element.RemoveAttribute("style");
            }
            else
            {
                element.SetAttribute("style", string.Join("; ", declarations));
            }
        }

        private List<IBox> SelectedBoxes()
        {
            List<IBox> boxes = new List<IBox>();
            if (_selectedElement != null && CurrentLayout != null)
            {
                ElementBox box;
                if (!_boxes.TryGetValue(_selectedElement, out box))
                {
                    box = new ElementBox(_selectedElement, CurrentLayout);
                    _boxes.Add(_selectedElement, box);
                }
                boxes.Add(box);
            }
            return boxes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private OperationManager EditorOperationManager()
        {
            return ((Editor)_editor).OperationManager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IOperationOriginator EditorOriginator()
        {
            return (Editor)_editor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object NewItemList()
        {
            return new List<ToolStripItem>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object TopLevelForm(object view)
        {
            return ((Control)view).FindForm();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(object view, string text)
        {
            new UserAssistant(view as Control).ConfirmOK(text);
        }
    }
}
