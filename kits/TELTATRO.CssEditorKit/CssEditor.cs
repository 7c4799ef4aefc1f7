using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorApi;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// The stylesheet editor. It reads its file into an ExpandedStylesheet (Document), shows it in the view that
    /// CreateView makes (CssEditorView), keeps its undo history in the stylesheet's OperationManager (the changes find
    /// the stylesheet there), deletes and clears media, builds the tag tree and writes the stylesheet back on Save.
    /// </summary>
    public class CssEditor : Editor
    {
        private static readonly string[] Elements =
        {
            "a", "abbr", "address", "article", "aside", "audio", "b", "blockquote", "body", "br", "button", "caption",
            "cite", "code", "col", "dd", "del", "details", "div", "dl", "dt", "em", "figcaption", "figure", "footer",
            "form", "h1", "h2", "h3", "h4", "h5", "h6", "header", "hr", "html", "i", "iframe", "img", "input", "ins",
            "kbd", "label", "li", "main", "mark", "nav", "ol", "p", "pre", "q", "s", "section", "select", "small",
            "span", "strong", "sub", "summary", "sup", "table", "tbody", "td", "textarea", "tfoot", "th", "thead",
            "tr", "u", "ul", "video"
        };

        public const string GenericNodeText = "(generic)";

        public CssEditor()
        {
            Document = new ExpandedStylesheet();
            OperationManager = Document.Stylesheet.OperationManager;
            PseudoClassesWithExpressions = new StringList("nth-child", "nth-last-child", "nth-of-type", "nth-last-of-type", "not", "lang");
        }

        public ExpandedStylesheet Document { get; private set; }

        /// <summary>The view CreateView made; also the editor's PaneView.</summary>
        public ICssEditorView CssEditorView { get; private set; }

        public override IPaneView PaneView
        {
            get { return CssEditorView; }
        }

        /// <summary>The view model of the view.</summary>
        public IStyleEditorViewModel ViewModel
        {
            get { return CssEditorView == null ? null : CssEditorView.ViewModel as IStyleEditorViewModel; }
        }

        /// <summary>The HTML elements the tag tree and the new selector dialog offer.</summary>
        public IEnumerable<string> HtmlElements
        {
            get { return Elements; }
        }

        /// <summary>The pseudo-classes that take an expression in parentheses, as "nth-child(2n)".</summary>
        public StringList PseudoClassesWithExpressions { get; private set; }

        /// <summary>Makes the view; the editor then sets its Editor. The derived editors make their own.</summary>
        protected virtual ICssEditorView CreateView()
        {
            return new CssEditorSimplifiedPaneView();
        }

        public override void Init()
        {
            base.Init();
            CssEditorView = CreateView();
            CssEditorView.Editor = this;
        }

        protected override void Open1(IUrl url)
        {
            Document.Load(url);
            CssEditorView.LoadSettings(Registry);
            CssEditorView.Load(Document);
        }

        public override MemoryStream SaveToMemory(IUrl url)
        {
            return Document.SaveToMemory();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (CssEditorView != null && Document.Stylesheet.SourceUrl != null)
            {
                CssEditorView.SaveSettings(Registry);
            }
            base.OnClosed(e);
        }

        public override void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            if (CssEditorView != null)
            {
                CssEditorView.OnFileSystemChangedOutside(e);
            }
        }

        public override void OnAfterDoOperation(Operation op)
        {
            base.OnAfterDoOperation(op);
            RefreshView();
        }

        public override void OnAfterUndoOperation(Operation op)
        {
            base.OnAfterUndoOperation(op);
            RefreshView();
        }

        private void RefreshView()
        {
            if (CssEditorView != null)
            {
                CssEditorView.Refresh();
                CssEditorView.ReloadTagTree();
                CssEditorView.RefreshMedia();
            }
        }

        #region Commands

        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditDeleteMediumCommand)
            {
                return OnClearMedium(cc, true);
            }
            if (cc.Command is EditClearSettingsCommand)
            {
                return OnClearMedium(cc, false);
            }
            return base.OnCommand(cc);
        }

        /// <summary>Deletes the medium given as the argument (else the selected one), or removes its rules.</summary>
        private bool OnClearMedium(CommandContext cc, bool delete)
        {
            IStyleEditorViewModel viewModel = ViewModel;
            string medium = cc.Argument as string ?? (viewModel != null ? viewModel.SelectedMedium : null);
            if (cc.InUpdate)
            {
                cc.Enabled = medium != null && (!delete || Document.Stylesheet.FindMedium(medium) != null);
                return true;
            }
            Operation op = StartOperation(cc.Command.OperationName);
            op.AddChange(new ClearMediumCssEditorChange(medium, delete));
            op.Run();
            if (delete && viewModel != null && CssMedium.KeyEquals(viewModel.SelectedMedium, medium))
            {
                viewModel.SelectedMedium = string.Empty;
            }
            return true;
        }

        #endregion

        #region Tag tree, preview, stylesheets

        /// <summary>
        /// Fills <paramref name="top"/> with the tag tree: "(generic)" with the selectors that name no element, then a
        /// node for each HTML element and each other element the stylesheet names, holding the selectors of that element.
        /// </summary>
        public void LoadTagTree(CssEditorNode top)
        {
            top.Nodes.Clear();
            CssEditorNode generic = new CssEditorNode(GenericNodeText, null) { Editor = this };
            Dictionary<string, CssEditorNode> elements = new Dictionary<string, CssEditorNode>(StringComparer.OrdinalIgnoreCase);
            foreach (string element in HtmlElements)
            {
                elements[element] = new CssEditorNode(element, element) { Editor = this };
            }
            foreach (CssSelectorItem selector in Document.Stylesheet.AllRules.SelectMany(x => x.Selectors))
            {
                string text = selector.ToString();
                string name = selector.PrimarySelector == null ? null : selector.PrimarySelector.Name;
                CssEditorNode parent = generic;
                if (!string.IsNullOrEmpty(name) && name != "*")
                {
                    if (!elements.TryGetValue(name, out parent))
                    {
                        parent = elements[name] = new CssEditorNode(name, name) { Editor = this };
                    }
                    if (text.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                if (!parent.Nodes.Any(x => (string)x.Tag == text))
                {
                    parent.Nodes.Add(new CssEditorNode(text, text) { Editor = this });
                }
            }
            if (generic.Nodes.Count > 0)
            {
                top.Nodes.Add(generic);
            }
            foreach (CssEditorNode node in elements.Values.OrderBy(x => x.Text, StringComparer.OrdinalIgnoreCase))
            {
                top.Nodes.Add(node);
            }
        }

        /// <summary>
        /// An HTML page that shows a sample of the element the selector describes, styled by the stylesheet
        /// (when <paramref name="includeStylesheet"/> is set) as it applies in the medium.
        /// </summary>
        public Stream GetStylePreviewMemoryStream(string selector, bool includeStylesheet, string medium)
        {
            CssSelectorItem item = CssReader.TryParseSelector(selector ?? string.Empty);
            CssSimpleSelectorItem primary = item == null ? null : item.PrimarySelector;
            string element = primary == null || string.IsNullOrEmpty(primary.Name) || primary.Name == "*" ? "p" : primary.Name;
            StringBuilder html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\">");
            if (includeStylesheet)
            {
                string css;
                using (StreamReader reader = new StreamReader(Document.SaveToMemory()))
                {
                    css = reader.ReadToEnd();
                }
                string key = CssMedium.NameKey(medium);
                html.Append("<style>").Append(css.Replace("</", "<\\/")).Append("</style>");
                if (key.Length > 0)
                {
                    // The medium's rules apply whatever the window is: they are repeated outside their @media block.
                    html.Append("<style>");
                    foreach (CssRulesetItem rule in Document.Stylesheet.AllRules.Where(x => x.SourceMedia != null && CssMedium.NameKey(x.SourceMedia.MediaString) == key))
                    {
                        html.Append(rule.ToSelectorString()).Append(" { ").Append(rule.ToBodyString()).Append(" } ");
                    }
                    html.Append("</style>");
                }
            }
            html.Append("</head><body><").Append(element);
            if (primary != null && primary.PrimaryId != null)
            {
                html.Append(" id=\"").Append(WebUtility.HtmlEncode(primary.PrimaryId)).Append('"');
            }
            if (primary != null && primary.PrimaryClass != null)
            {
                html.Append(" class=\"").Append(WebUtility.HtmlEncode(primary.PrimaryClass)).Append('"');
            }
            html.Append('>').Append(WebUtility.HtmlEncode(selector ?? element)).Append("</").Append(element).Append("></body></html>");
            return new MemoryStream(Encoding.UTF8.GetBytes(html.ToString()));
        }

        /// <summary>Adds the stylesheets of the project (else those beside this one).</summary>
        public void CollectStylesheets(UrlList list)
        {
            IUrl root = ProjectRootUrl ?? (CurrentUrl != null ? CurrentUrl.ToBaseUrl() : null);
            string folder = root == null ? null : root.ToFileSystemPath();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(folder, "*.css", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(new Url(path));
            }
        }

        #endregion
    }
}
