/*
 * Lets the user pick one micro content file, or a phrase within it, when the same phrase is linked
 * from several micro content sets. Each set is wrapped in an expanded tree node, and the nodes are
 * sorted by URL text. The tree's selection is kept in _selectedNode, and ActiveSet, ActiveContent
 * and SelectedAlternative all derive their results from that one node. The OK button is enabled
 * only while a content node is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
    /// <summary>
    /// Interaction logic for MicroContentSelectDialog.xaml
    /// </summary>
    public partial class MicroContentSelectDialog : WpfDialog
    {
        /// <summary>
        /// Set from the tree's selection-changed handler; null until something is selected.
        /// </summary>
        private ITreeNode _selectedNode;

        private List<MicroContentSetNode> _nodes = new List<MicroContentSetNode>();

        public MicroContentSelectDialog(Dictionary<MicroContentSet, MicroContentModel[]> microContentSets)
        {
            base.HelpSystemCSHID = "Select_Micro_Content_Dialog";

            if (microContentSets != null)
            {
                // Sorting by URL string fixes the order of the sets whatever order the dictionary
                // enumerates in. The nodes are built before InitializeComponent runs, so Nodes is
                // already filled when the XAML content is created.
                foreach (var kvp in microContentSets.OrderBy(kvp => kvp.Key.Url.ToString()))
                {
                    var node = new MicroContentSetNode(kvp.Key, kvp.Value);
                    node.IsExpanded = true;
                    _nodes.Add(node);
                }
            }

            InitializeComponent();
            this.Loaded += MicroContentSelectDialog_Loaded;
        }

        public MicroContentSetNode[] Nodes
        {
            // Returns a new array on each call, so callers cannot change the dialog's list.
            get { return _nodes.ToArray(); }
        }

        public MicroContentSet ActiveSet
        {
            get
            {
                var node = _selectedNode as IMicroContentNode;
                if (node != null)
                {
                    // Walks up IParentNode until it reaches a MicroContentSetNode, which requires
                    // every content node to have a set node among its ancestors.
                    ITreeNode parent = node.IParentNode;

                    //find MicroContentSetNode in the hierarchy
                    while (!(parent is MicroContentSetNode))
                    {
                        parent = parent.IParentNode;
                    }

                    return (parent as MicroContentSetNode).MicroContentSet;
                }

                return null;
            }
        }

        /// <summary>
        /// Non-null for any selected IMicroContentNode; null when nothing, or a node of another
        /// kind, is selected.
        /// </summary>
        public MicroContentModel ActiveContent
        {
            get
            {
                var node = _selectedNode as IMicroContentNode;
                if (node != null)
                {
                    return node.MicroContent;
                }

                return null;
            }
        }

        public MicroContentPhraseBaseModel SelectedAlternative
        {
            get
            {
                // Non-null only when the selection is a MicroContentPhraseNode.
                var node = _selectedNode as MicroContentPhraseNode;
                if (node != null)
                {
                    return node.MicroContentPhrase;
                }

                return null;
            }
        }

        public string WindowCaption
        {
            get { return S.Get(192, @"Select Micro Content"); }
        }

        public string MessageText
        {
            get { return S.Get(193, @"The same phrase is linked from multiple micro content files. Please select the one you want to edit."); }
        }

        private void MicroContentSelectDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // OK starts in the state that the current selection allows.
            _okButton.IsEnabled = ActiveContent != null;
            Activate();
            _microContentTree.Focus();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _selectedNode = (ITreeNode)e.NewValue;
            _okButton.IsEnabled = ActiveContent != null;
        }

        /// <summary>
        /// Double-clicking empty tree space, or double-clicking with no content selected, leaves
        /// the dialog open; otherwise setting DialogResult to true closes it.
        /// </summary>
        private void OnTreeNodeDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //disallow the dialog to be closed by double clicking the tree without a content file selected
            if (ActiveContent != null && WpfUtilities.FindParent<TreeViewItem>(e.OriginalSource as System.Windows.DependencyObject) != null)
            {
                base.DialogResult = true;
            }
        }
    }
}
