using TELTATRO.CoreKit;

namespace TELTATRO.CssEditorKit
{
    /// <summary>An item of the media list: Value is the medium ("" for the default one, "NEW_MEDIUM" for the item that adds one), Name its caption.</summary>
    public class SelectableMenuItem : PropertyChangedBase
    {
        private bool _isSelected;

        public SelectableMenuItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
