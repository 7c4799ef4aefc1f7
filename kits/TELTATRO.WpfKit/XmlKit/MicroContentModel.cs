using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// One micro content of a set: its main phrase with the alternatives, the response (an html
    /// document as text, empty when the content is linked) and its properties. Raises PropertyChanged
    /// with the name of the property that changed.
    /// </summary>
    public class MicroContentModel : INotifyPropertyChanged
    {
        private string _id;
        private string _title;
        private string _conditions;
        private string _conditionTagExpression;
        private string _variablesOverride;
        private string _linkTo;
        private string _response;
        private string _metaTagsProps;
        private bool _searchable = true;
        private bool _feedback;

        public MicroContentModel(string id, string phrase)
        {
            _id = id;
            Phrase = new MicroContentPhraseModel(this, phrase);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get => _id; set => Set(ref _id, value); }

        public string Title { get => _title; set => Set(ref _title, value); }

        /// <summary>A comma list of "Set.Tag" condition tags.</summary>
        public string Conditions { get => _conditions; set => Set(ref _conditions, value); }

        public string ConditionTagExpression { get => _conditionTagExpression; set => Set(ref _conditionTagExpression, value); }

        /// <summary>A variable set's text (VariableSet.SaveToString).</summary>
        public string VariablesOverride { get => _variablesOverride; set => Set(ref _variablesOverride, value); }

        /// <summary>The file (and #bookmark) the response comes from, relative to the set's file; null when the content has its own response.</summary>
        public string LinkTo { get => _linkTo; set => Set(ref _linkTo, value); }

        public string Response { get => _response; set => Set(ref _response, value); }

        /// <summary>The inner xml of the content's Properties/MetaTagList.</summary>
        public string MetaTagsProps { get => _metaTagsProps; set => Set(ref _metaTagsProps, value); }

        public bool Searchable { get => _searchable; set => Set(ref _searchable, value); }

        public bool Feedback { get => _feedback; set => Set(ref _feedback, value); }

        public MicroContentPhraseModel Phrase { get; }

        public MicroContentSetModel SetModel { get; internal set; }

        /// <summary>The element of the set's document that the content is read from and written to.</summary>
        public XmlElement XmlElement { get; internal set; }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A phrase of a micro content (an alternative one, or the base of the main one).
    /// </summary>
    public class MicroContentPhraseBaseModel : INotifyPropertyChanged
    {
        private string _value;

        public MicroContentPhraseBaseModel(MicroContentModel parent, string value)
        {
            Parent = parent;
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MicroContentModel Parent { get; }

        public string Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }
    }

    /// <summary>
    /// The main phrase of a micro content, with its alternatives in file order.
    /// </summary>
    public class MicroContentPhraseModel : MicroContentPhraseBaseModel
    {
        public MicroContentPhraseModel(MicroContentModel parent, string value) : base(parent, value)
        {
        }

        public ObservableCollection<MicroContentPhraseBaseModel> Alternatives { get; } = new ObservableCollection<MicroContentPhraseBaseModel>();
    }

    /// <summary>
    /// A node of the micro content editor's tree: a main phrase or an alternative.
    /// </summary>
    public interface IMicroContentNode : ITreeNode
    {
        string Phrase { get; set; }

        bool IsVisible { get; set; }

        MicroContentModel MicroContent { get; }
    }
}
