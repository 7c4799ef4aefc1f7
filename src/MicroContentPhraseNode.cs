/*
 * Wraps one phrase model as a leaf tree node that tracks selection and visibility and answers the
 * remove-phrase command. Changes to the model's Value are raised again as Phrase, so views update
 * however the text was changed. Selecting the node makes it visible and expands its parent.
 * Showing it makes a parent MicroContentNode visible too, and hiding it deselects it.
 */
namespace TELTATRO.CatapultWpfKit
{
    using TELTATRO.AppKit;
    using TELTATRO.CoreKit;
    using TELTATRO.CommonInterfacesKit;
    using TELTATRO.XmlKit;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class MicroContentPhraseNode : ViewModelBase, IMicroContentNode, ITreeNode, IResponderController
    {
        #region Fields

        bool _isSelected;
        bool _isVisible=true;
        MicroContentPhraseBaseModel _microContentPhrase;

        #endregion Fields


        #region Constructors and Destructor

        public MicroContentPhraseNode(MicroContentPhraseBaseModel microContentPhrase, IViewModel parentModel)
        {
            _microContentPhrase = microContentPhrase;
            // This subscription is what lets Phrase notify views when the model text is changed
            // from elsewhere.
            _microContentPhrase.PropertyChanged += _microContentPhrase_PropertyChanged;
            ParentModel = parentModel;
        }

        #endregion Constructors and Destructor



        #region Public Methods
        /// <summary>
        /// Writes straight to the model and skips SetProperty. Views still see the change through
        /// the model's Value event, which is raised again as Phrase.
        /// </summary>
        public void SetPhraseNoOperation(string phrase)
        {
            _microContentPhrase.Value = phrase;
        }
        #endregion Public Methods


        #region Public Properties
        public MicroContentPhraseBaseModel MicroContentPhrase
        {
            get { return _microContentPhrase; }
        }

        public MicroContentModel MicroContent
        {
            get { return _microContentPhrase.Parent; }
        }

        public string Phrase
        {
            get { return _microContentPhrase.Value; }
            set
            {
                SetProperty("Value", Phrase, value, val => _microContentPhrase.Value = val);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the microcontent is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The parent is expanded before the flag is set, so a selected node is not left
                // inside a collapsed branch.
                IParentNode.IsExpanded = true;
                SetProperty(ref _isSelected, value);
                // Selecting makes the node visible. IsVisible never sets IsSelected to true, so
                // the two setters do not loop.
                if (_isSelected)
                {
                    IsVisible = true;
                }
            }
        }

        public bool IsExpanded
        {
            // A phrase node has no children, so it reports never being expanded and its setter
            // ignores the value.
            get { return false; }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is visible].
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
                // Showing a node also makes a MicroContentNode parent visible, so a visible phrase
                // does not sit under a hidden parent.
                if (_isVisible)
                {
                    if (ParentModel is MicroContentNode node)
                    {
                        node.IsVisible = true;
                    }
                }
                // Hiding a selected node deselects it. The IsSelected setter then sees false and
                // leaves visibility alone.
                if (!_isVisible && IsSelected)
                {
                    IsSelected = false;
                }
            }
        }

        public System.Object Tag { get; set; }

        #endregion  Properties

        #region Implement "ITreeNode" Interface

        public ITreeNode IParentNode
        {
            get
            {
                return ParentModel as ITreeNode;
            }
        }

        public IEnumerable<ITreeNode> INodes
        {
            get
            {
                // The node is a leaf, so it has no children and returns null rather than an empty
                // sequence.
                return null;
            }
        }

        #endregion Implement ITreeNode Interface
        #region Implement "IResponderController"

        public bool OnCommand(CommandContext cc)
        {
            if(cc.Command is MicroContentRemovePhraseCommand)
                return OnMicroContentNodeCommand(cc);
            return false;
        }
        #endregion Implement "IResponderController"


        #region IResponderController Implementation

        /// <summary>
        /// During the command's update pass, the command is enabled and given this node as its
        /// argument. Outside that pass nothing happens here, and both paths return false.
        /// </summary>
        private bool OnMicroContentNodeCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Argument = this;
                return false;
            }

            return false;
        }
        #endregion IResponderController Implementation

        void _microContentPhrase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Value")
            {
                OnPropertyChanged("Phrase");
            }
        }
    }
}
