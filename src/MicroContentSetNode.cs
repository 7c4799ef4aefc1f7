/*
 * Root tree node for one micro-content set. It shows the set's file name, with a tooltip giving
 * the path relative to the project base. Its MicroContentNode children come back through INodes,
 * and it has no parent.
 */
namespace TELTATRO.CatapultWpfKit
{
    using TELTATRO.CommonInterfacesKit;
    using TELTATRO.CoreKit;
    using TELTATRO.XmlKit;

    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class MicroContentSetNode : ViewModelBase, ITreeNode
    {
        #region Constructors and Destructor

        private bool _isSelected;
        private bool _isExpanded;

        public MicroContentSetNode(MicroContentSet microContentSet, MicroContentModel[] filter)
        {
            MicroContentSet = microContentSet;
            // Without a filter, the set's Model is passed as it is. A filter array can only use
            // the IEnumerable constructor, which gives nodes sorted by phrase that write nothing
            // back to the set.
            if (filter == null)
            {
                MicroContents = new MicroContentNodeCollection(MicroContentSet.Model, this);
            }
            else
            {
                MicroContents = new MicroContentNodeCollection(filter, this);
            }
        }

        #endregion Constructors and Destructor

        #region Properties

        public MicroContentSet MicroContentSet { get; }

        public ObservableCollection<MicroContentNode> MicroContents { get; }

        public string Title { get { return MicroContentSet.Url.Name; } }

        public string ToolTip { get { return MicroContentSet.Url.ToRelative(MicroContentSet.Project.BaseUrl).ToString(); } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        public object Tag { get; set; }
        #endregion Properties

        #region Implement "ITreeNode" Interface

        public ITreeNode IParentNode
        {
            get
            {
                // This is a top-level node, so it reports no parent.
                return null;
            }
        }

        public IEnumerable<ITreeNode> INodes
        {
            get
            {
                return MicroContents;
            }
        }
        #endregion Implement "ITreeNode" Interface
    }
}
