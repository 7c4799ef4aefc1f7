// Stand-in for the host program's WYSIWYG text control (XmlTextKit.TextControl), which is not rebuilt: it shows the
// document's elements in a tree, and the element selected there is its BoxView's selection. The view and layout
// settings are kept for the callers; only the medium has an effect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>What the text control offers to edit and show; kept for the callers.</summary>
    public class ViewSettings
    {
        public bool IsSupportEditor { get; set; }
        public bool AllowMultimedia { get; set; }
        public bool AllowMimicMovieLink { get; set; }
        public bool AllowTogglerControl { get; set; }
        public bool AllowDropdownText { get; set; }
        public bool AllowExpandingText { get; set; }
        public bool AllowPopupText { get; set; }
        public bool AllowTextBox { get; set; }
        public bool AllowFootnote { get; set; }
        public bool AllowRelatedTopics { get; set; }
        public bool AllowConceptLink { get; set; }
        public bool AllowKeywordLink { get; set; }
        public bool AllowNamedDestination { get; set; }
        public bool AllowConcept { get; set; }
        public bool AllowKeyword { get; set; }
        public bool AllowPageBreak { get; set; }
        public bool AllowScript { get; set; }
        public bool ShowFileProperties { get; set; }
        public bool AllowSnippetConditions { get; set; }
        public bool AllowMicroContentConditions { get; set; }
        public bool ShowMicroContentConditions { get; set; }
        public bool ShowUserContextMenuOnly { get; set; }
        public bool ShowSpace { get; set; }
        public IEnumerable<string> TagsToRemove { get; set; }
        public IEnumerable<string> TagsToUnbind { get; set; }
    }

    /// <summary>The view of an XML editor: tool strips, an info bar and the tree of the document's elements.</summary>
    public class TextControl : TELTATRO.AppKit.WinForms.PaneView
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private bool _filling;
        private TreeNode _selectedNode;

        public TextControl(Editor editor)
        {
            BoxView = new BoxView(editor) { View = this };
            Controls.Add(_tree);
            Controls.Add(BottomStrip);
            Controls.Add(TopStrip);
            _tree.AfterSelect += (sender, e) =>
            {
                if (!_filling)
                {
                    BoxView.Select(e.Node.Tag as XmlElement);
                }
            };
            _tree.Enter += (sender, e) => BoxView.Activate();
            VisibleChanged += (sender, e) =>
            {
                if (Visible)
                {
                    BoxView.Activate();
                }
            };
            _tree.ContextMenuStrip = new ContextMenuStrip();
            _tree.ContextMenuStrip.Opening += (sender, e) =>
            {
                _tree.ContextMenuStrip.Items.Clear();
                _tree.ContextMenuStrip.Items.AddRange(BoxView.UserContextMenuItems.ToArray());
                e.Cancel = _tree.ContextMenuStrip.Items.Count == 0;
            };
            BoxView.Changed += (sender, e) => Fill();
        }

        public BoxView BoxView { get; }

        public BoxDocument BoxDocument { get; private set; }

        public ViewSettings ViewSettings { get; } = new ViewSettings();

        public LayoutSettings LayoutSettings { get; } = new LayoutSettings();

        internal ToolStrip TopStrip { get; } = new ToolStrip { Dock = DockStyle.Top };

        internal ToolStrip BottomStrip { get; } = new ToolStrip { Dock = DockStyle.Bottom };

        public void LoadDocument(XmlDocument document, IUrl url = null)
        {
            BoxDocument boxDocument = new BoxDocument(BoxDocument.Mode.Topic) { SourceUrl = url };
            boxDocument.Load(document);
            LoadDocument(boxDocument, true);
        }

        public void LoadDocument(BoxDocument document, bool selectRoot)
        {
            BoxDocument = document;
            BoxView.Load(document, LayoutSettings, selectRoot);
        }

        public override bool OnCommand(CommandContext cc)
        {
            return BoxView.OnCommand(cc);
        }

        public override IResponder GetNextResponder()
        {
            return BoxView.Editor ?? base.GetNextResponder();
        }

        public override void SelectPrimary()
        {
            _tree.Focus();
        }

        /// <summary>Shows the elements as a tree ("p.note#intro"), with the selected one selected.</summary>
        private void Fill()
        {
            _filling = true;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            _selectedNode = null;
            XmlElement root = BoxView.CurrentXmlDocument?.DocumentElement;
            if (root != null)
            {
                _tree.Nodes.Add(NewNode(root));
                _tree.ExpandAll();
                _tree.SelectedNode = _selectedNode;
            }
            _tree.EndUpdate();
            _filling = false;
        }

        private TreeNode NewNode(XmlElement element)
        {
            string id = element.GetAttribute("id");
            string classes = element.GetAttribute("class").Trim();
            string text = element.Name + (classes.Length > 0 ? "." + string.Join(".", classes.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) : "") + (id.Length > 0 ? "#" + id : "");
            TreeNode node = new TreeNode(text) { Tag = element };
            node.Nodes.AddRange(element.ChildNodes.OfType<XmlElement>().Select(NewNode).ToArray());
            if (element == BoxView.SelectedElement)
            {
                _selectedNode = node;
            }
            return node;
        }
    }
}
