/*
 * Holds one selectable value of a list-type meta tag that is edited across several tag sets at
 * once. Its check state can be true, false, or undefined when the sets disagree. A user edit to
 * IsChecked asks the owning tag to rebuild its content from all items. SetIsChecked lets the owner
 * push state back without that round trip.
 */
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MassEnumItemViewModel:ViewModelBase
    {
        private string _name;
        private Maybe<bool> _isChecked;

        public string Name
        {
            get
            {
                return _name;
            }
            set { }
        }

        public Maybe<bool> IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                SetProperty( "IsChecked", IsChecked, value, val =>
                {
                    _isChecked = val;
                    // Rebuilding joins the names of every checked item into the tag's content.
                    MetaTag.UpdateEnumContent();
                });
            }
        }

        public MassMetaTagViewModel MetaTag { get; }


        public MassEnumItemViewModel( MassMetaTagViewModel tag, string name, Maybe<bool> isChecked )
        {
            this._name = name;
            this._isChecked = isChecked;

            ParentModel = tag;
            MetaTag = tag;
        }

        public void SetIsChecked(Maybe<bool> value)
        {
            // Unlike the IsChecked setter, this does not call UpdateEnumContent, so the owner can
            // refresh checkboxes without looping.
            this._isChecked = value;
            this.OnPropertyChanged("IsChecked");
        }
    }
}
