using System.Collections.ObjectModel;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>
    /// A node of the stylesheet editor's tag tree: an HTML element or a selector of the stylesheet (Tag holds the
    /// selector text), or a group ("(generic)") whose Tag is null. CssEditor.LoadTagTree fills the tree.
    /// </summary>
    public class CssEditorNode : PropertyChangedBase
    {
        private bool _isExpanded;

        public CssEditorNode(string text, string selector)
        {
            Text = text;
            Tag = selector;
            Nodes = new ObservableCollection<CssEditorNode>();
        }

        public string Text { get; private set; }

        /// <summary>The selector the node stands for; null for a group.</summary>
        public object Tag { get; private set; }

        public ObservableCollection<CssEditorNode> Nodes { get; private set; }

        /// <summary>The editor the node's context menu sends its commands to.</summary>
        public CssEditor Editor { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool CanOpenContextMenu
        {
            get { return Tag != null && Editor != null; }
        }

        public ContextMenuStrip ContextMenuStrip { get; private set; }

        /// <summary>Makes the context menu: a new selector, and expanding the node with all below it.</summary>
        public void InitContextMenu()
        {
            ContextMenuStrip = Command.NewContextMenuStrip(Editor);
            new EditNewSelectorCommand().AddTo(Editor, ContextMenuStrip);
            new TreeToggleExpandDeepCommand().AddTo(Editor, ContextMenuStrip);
        }

        public bool CanDeepExpand
        {
            get { return Nodes.Count > 0; }
        }

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (CssEditorNode node in Nodes)
            {
                node.ExpandAll();
            }
        }

        private CssSimpleSelectorItem PrimarySelector
        {
            get { return Tag == null ? null : new CssSelectorItem((string)Tag).PrimarySelector; }
        }

        /// <summary>Whether the new selector dialog opens with its id and pseudo-class fields: for a node of such a selector.</summary>
        public bool NewSelectorShowAdvanced
        {
            get { return NewSelectorFocusedControl != null; }
        }

        /// <summary>The field of the new selector dialog that gets the focus: "id" or "pseudo" after such a selector, else null (the class).</summary>
        public string NewSelectorFocusedControl
        {
            get
            {
                CssSimpleSelectorItem selector = PrimarySelector;
                if (selector == null)
                {
                    return null;
                }
                if (selector.PrimaryId != null)
                {
                    return "id";
                }
                return selector.PrimaryPseudoClass != null ? "pseudo" : null;
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
