/*
 * Edits one meta tag that exists under the same name in several tag sets, merging their state into
 * three-valued Maybe fields. A field holds the shared value when all members agree and becomes
 * Undefined as soon as one differs. Setters for Name, HasDirectValue and Content write through to
 * every MetaTagModel in the group, then raise the dependent property changes. For list and
 * file-list tags, EnumValues holds one MassEnumItemViewModel per allowed value. Checking an item
 * rebuilds Content, and setting Content re-derives each item's check state. Name errors set by the
 * owning set's validation are exposed through INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MassMetaTagViewModel:ViewModelBase, IResponderController, INotifyDataErrorInfo
    {
        private bool _isExpandedEnum;

        /// <summary>
        /// Same-named tags from every set of the group; the first entry supplies the name,
        /// description, content type and enum source.
        /// </summary>
        private List<MetaTagModel> _groupBehind;

        private string _name;

        private Maybe<bool> _hasDirectValue;
        private Maybe<string> _defaultContent;
        private Maybe<List<IUrl>> _defaultContentSources;
        private Maybe<string> _content;


        public MassMetaTagSetViewModel Set { get; private set; }

        public string Name
        {
            get { return _name; }
            set
            {
                // Renames every tag in the group, then revalidates the whole set, because a rename
                // can create or clear a duplicate on another tag.
                foreach( var tag in _groupBehind )
                    tag.Name = value;
                _name = value;
                OnPropertyChanged( "Name" );
                Set.ValidateNames();
            }
        }

        public string Description { get; set; }
        public MetaTagContentType ContentType { get; private set; }

        public Maybe<bool> HasDirectValue
        {
            get { return _hasDirectValue; }
            set
            {
                // A repeated assignment returns early, before any model is touched.
                if( Equals(_hasDirectValue, value) ) return;

                // Undefined cannot be assigned: it only arises from members that differ, so the
                // editor must choose true or false.
                if( !value.IsDefined )
                    throw new InvalidOperationException( );

                _hasDirectValue = value;
                // Turning the direct value off reverts the shown content to the merged default.
                if( Maybe.IsFalse( value ) )
                    _content = _defaultContent;

                // Every model in the group is switched the same way, so the members stay in step
                // with the merged flag.
                if( Maybe.IsFalse( value ) )
                    foreach( var tag in _groupBehind )
                        tag.DoNotUseDirectValue();
                else
                    foreach( var tag in _groupBehind )
                        tag.UseDirectValue();

                OnPropertyChanged( "HasDirectValue" );
                OnPropertyChanged( "InheritedFrom" );
                OnPropertyChanged( "Content" );
                OnPropertyChanged( "EvaluatedContent" );
                OnPropertyChanged( "ShowInheritedToolTip" );

                // Content may have changed, so the enum checkboxes are re-derived from it.
                UpdateEnumCheckboxes();
            }
        }

        public Maybe<string> Content
        {
            get
            {
                // In direct values mode an inherited tag shows no content at all, rather than the
                // default it inherits.
                if( Maybe.IsFalse( HasDirectValue ) && Set.DirectValuesMode )
                    return Maybe<string>.Null;
            
                return _content;
            }
            set
            {
                // As with HasDirectValue, Undefined content cannot be written.
                if( !value.IsDefined )
                    throw new InvalidOperationException( );

                // The early return applies only when the tag already has a direct value; otherwise
                // even identical text still turns the tag into a direct value.
                if( Maybe.IsTrue( HasDirectValue) )
                {
                    if( Maybe.HasValue( _content, value.Value ) )
                        return;
                }

                // Writing content implies a direct value, so a false or mixed flag is set to true
                // here directly, and its change events are raised after the content events.
                var hasDirectValueChange = !Maybe.IsTrue( HasDirectValue );
                if( hasDirectValueChange )
                    _hasDirectValue = Maybe.True;

                _content = value;
                // The value may be null, for example when UpdateEnumContent finds no checked
                // items, and it is written as is to every tag.
                foreach( var tag in _groupBehind )
                    tag.Content = value.Value;

                OnPropertyChanged( "Content" );
                OnPropertyChanged( "EvaluatedContent" );

                // Checkboxes are refreshed through SetIsChecked, which does not call back into
                // UpdateEnumContent, so the two cannot loop.
                UpdateEnumCheckboxes();

                if( hasDirectValueChange )
                {
                    OnPropertyChanged( "HasDirectValue" );
                    OnPropertyChanged( "InheritedFrom" );
                    OnPropertyChanged( "ShowInheritedToolTip" );
                }
            }
        }

        public Maybe<string> EvaluatedContent
        {
            get
            {
                // Non-normal content types report the merged Content instead of evaluating each
                // member.
                if( ContentType != MetaTagContentType.Normal )
                    return Content;

                // For normal tags, each member's evaluated content is compared with the first,
                // with inherited members counted as null in direct values mode. The result is the
                // shared value, or Undefined at the first mismatch. For example, "A", "A", "B"
                // yields Undefined once the third member is reached.
                var first = new Maybe<string>( Set.DirectValuesMode && !_groupBehind[ 0 ].HasDirectValue
                    ? null
                    : _groupBehind[ 0 ].EvaluatedContent );

                for( var i = 1; i < _groupBehind.Count; i++ )
                {
                    var val = Set.DirectValuesMode && !_groupBehind[ i ].HasDirectValue
                        ? null
                        : _groupBehind[ i ].EvaluatedContent;

                    if( !Maybe.HasValue( first, val ) )
                    {
                        first = Maybe<string>.Undefined;
                        break;
                    }
                }
                return first;
            }
        }

        public bool ShowInheritedToolTip
        {
            // The inherited tooltip appears only outside direct values mode, and only when all
            // members agree the tag is inherited.
            get { return !Set.DirectValuesMode && Maybe.IsFalse( HasDirectValue ); }
        }

        public Maybe<List<IUrl>> InheritedFrom
        {
            get
            {
                // A mixed direct-value state gives Undefined sources and a direct value gives
                // Null. Only an agreed inherited state returns the merged default sources.
                if( !_hasDirectValue.IsDefined )
                    return Maybe<List<IUrl>>.Undefined;
                if( Maybe.IsTrue( _hasDirectValue ) )
                    return Maybe<List<IUrl>>.Null;
                return _defaultContentSources;
            }
        }

        public List<MassEnumItemViewModel> EnumValues { get; private set; }

        public IUrl EnumUrl { get; private set; }

        public bool IsExpandedEnum
        {
            get
            {
                return _isExpandedEnum;
            }
            set
            {
                SetProperty( ref _isExpandedEnum, value, "IsExpandedEnum" );
            }
        }

        public bool AllowDelete { get; private set; }

        public bool Sealed { get; private set; }

        /// <summary>
        /// Holds at most one message per property; this class only ever sets the Name entry.
        /// </summary>
        private readonly Dictionary< string, string > _errors = new Dictionary< string, string >();
        private readonly WeakEvent<EventHandler<DataErrorsChangedEventArgs>> _errorsChanged =
            new WeakEvent<EventHandler<DataErrorsChangedEventArgs>>();


        public MassMetaTagViewModel( MassMetaTagSetViewModel set, List< MetaTagModel > group,
            List< CatapultFileTagSetFile > fileTagSetFiles )
        {
            if( group == null || group.Count == 0 ) throw new ArgumentException( "group" );
            var first = group[ 0 ];

            // Each merged field is seeded from the first member and downgraded to Undefined as
            // soon as a later member differs, so a field is defined only when all members agree.
            _content = new Maybe<string>( first.Content );
            _hasDirectValue = Maybe.Bool( first.HasDirectValue );
            _defaultContent = new Maybe<string>( first.DefaultContent );
            _defaultContentSources = new Maybe<List<IUrl>>( first.DefaultContentSetUrl );

            var allowDelete = !first.HasAncestors;
            for( var i = 1; i < group.Count; i++)
            {
                if( !Maybe.HasValue( _content, group[ i ].Content ) )
                    _content = Maybe<string>.Undefined;
                if( !Maybe.HasValue( _hasDirectValue, group[ i ].HasDirectValue ) )
                    _hasDirectValue = Maybe<bool>.Undefined;
                if( !Maybe.HasValue( _defaultContent, group[ i ].DefaultContent ) )
                    _defaultContent = Maybe<string>.Undefined;
                // Once the sources are Undefined, the sequence comparison is skipped for the
                // remaining members.
                if( _defaultContentSources.IsDefined &&
                    !_defaultContentSources.Value.SequenceEqual( group[ i ].DefaultContentSetUrl ) )
                    _defaultContentSources = Maybe<List<IUrl>>.Undefined;

                // Deletion is allowed only when no member has ancestors.
                allowDelete = allowDelete && !group[ i ].HasAncestors;
            }

            // Set must be assigned before the enum loaders run, because they read Content and
            // Set.Project, which both depend on Set.
            Set = set;
            _groupBehind = group;
            _name = first.Name;
            Description = first.Description;
            ContentType = first.ContentType;

            AllowDelete = allowDelete;
            Sealed = first.Sealed;

            // An inline enum takes precedence over an enum URL. Each loader returns early unless
            // ContentType matches its kind, leaving EnumValues null.
            if( first.Enum != null )
            {
                InitEnumValues( first.Enum );
            }
            else if( first.EnumUrl != null )
            {
                InitEnumValues( first.EnumUrl, fileTagSetFiles);
            }
        }

        public void UpdateEnumContent()
        {
            // Only list and file-list tags have checkboxes to collect.
            if( ContentType != MetaTagContentType.List && ContentType != MetaTagContentType.FileList )
                return;

            // If every item is mixed, the content is left untouched, so a merged Undefined value
            // is not overwritten. Otherwise the checked names are joined in EnumValues order,
            // which is sorted by name. For example, checking B and A gives "A,B", and checking
            // nothing gives null content.
            var allUndefined = true;
            var list = new List<string>();
            foreach( var item in EnumValues )
            {
                if( item.IsChecked.IsDefined )
                {
                    allUndefined = false;
                    if( Maybe.IsTrue( item.IsChecked ) )
                    {
                        list.Add( item.Name );
                    }
                }
            }
            if( !allUndefined )
            {
                Content = new Maybe<string>( list.Count == 0 ? null : string.Join(",", list) );
            }
        }

        //--- IResponderController

        public bool OnCommand( CommandContext cc )
        {
            if( cc.Command is MetaTagDeleteCommand )
                return OnMetaTagDeleteCommand( cc );
            return false;
        }

        //--- INotifyDataErrorInfo

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add
            {
                _errorsChanged.Add( value );
            }
            remove
            {
                _errorsChanged.Remove( value );
            }
        }

        public bool HasErrors
        {
            get { return _errors.Count != 0; }
        }

        public IEnumerable GetErrors( string propertyName )
        {
            // Only one message is kept per property, so the result has at most one entry; an empty
            // or unknown property name gets null.
            if( string.IsNullOrEmpty( propertyName ) || !_errors.ContainsKey( propertyName ) )
                return null;
            return new List<string>{ _errors[ propertyName ] };
        }

        protected virtual void OnErrorsChanged( string propertyName )
        {
            _errorsChanged.Raise( this, new DataErrorsChangedEventArgs( propertyName ) );
            // HasNameErrors is derived from the error dictionary, so its binding is refreshed on
            // every error change.
            OnPropertyChanged("HasNameErrors");
        }

        public bool HasNameErrors
        {
            get
            {
                return _errors.ContainsKey( "Name" );
            }
        }
        public bool HasEnumErrors
        {
            get
            {
                return false;
            }
        }

        public void SetNameError( string error )
        {
            var propertyName = "Name";
            string val;
            // The event is raised only when the message changes, so ValidateNames can run over all
            // tags without flooding listeners.
            if( !_errors.TryGetValue( propertyName, out val ) || val != error )
            {
                _errors[ propertyName ] = error;
                OnErrorsChanged( propertyName );
            }
        }

        public void RemoveNameError()
        {
            var propertyName = "Name";
            if( _errors.ContainsKey( propertyName ) )
            {
                _errors.Remove( propertyName );
                OnErrorsChanged( propertyName );
            }
        }

        bool OnMetaTagDeleteCommand( CommandContext cc )
        {
            // During the command update pass, the delete is only reported as enabled and nothing
            // is removed.
            if( cc.InUpdate )
            {
                cc.Enabled = true;
                return true;
            }
            // Removes the tag from each underlying set, then removes this view model from the
            // owning set. It revalidates afterwards because removing one tag of a duplicated pair
            // clears the other's error.
            foreach( var tag in _groupBehind )
            {
                tag.Set.Remove( tag );
            }
            Set.MetaTags.Remove( this );
            Set.ValidateNames();

            return true;
        }

        void UpdateEnumCheckboxes()
        {
            if( EnumValues == null )
                return;

            // Undefined content means the members differ, so every checkbox becomes mixed.
            // Otherwise an item is checked exactly when its name is one of the comma-separated
            // values, and empty content checks none.
            if( !Content.IsDefined )
            {
                foreach( var item in EnumValues )
                    item.SetIsChecked(Maybe<bool>.Undefined);
            }
            else
            {
                ISet<string> set =
                    string.IsNullOrEmpty( Content.Value )
                    ? new HashSet<string>()
                    : new HashSet<string>( Content.Value.Split( ',' ) );
                foreach( var item in EnumValues )
                    item.SetIsChecked( Maybe.Bool( set.Contains( item.Name ) ) );
            }
        }

        /// <summary>
        /// Inline enum values are one comma-separated string; null or empty yields an empty item
        /// list.
        /// </summary>
        void InitEnumValues( string csv )
        {
            if( ContentType != MetaTagContentType.List )
                return;

            InitEnumValues( string.IsNullOrEmpty( csv ) ? new string[ 0 ] : csv.Split( ',' ) );
        }

        /// <summary>
        /// The enum URL is made absolute and matched against the supplied tag set files, and the
        /// first file with that source URL supplies the names. If no file matches or no files are
        /// given, EnumValues stays null while EnumUrl is still set.
        /// </summary>
        void InitEnumValues( IUrl url, List<CatapultFileTagSetFile> fileTagSetFiles )
        {
            if( ContentType != MetaTagContentType.FileList )
                return;

            EnumUrl = url;
            var absoluteUrl = MetaTagsHelper.MakeEnumUrlAbsolute( url, Set.Project );

            if( fileTagSetFiles != null )
            {
                foreach( var ts in fileTagSetFiles )
                {
                    if( ts.SourceUrl.Equals( absoluteUrl ) )
                    {
                        InitEnumValues( ts.CollectNames() );
                        break;
                    }
                }
            }
        }

        void InitEnumValues( IEnumerable< string > domain )
        {
            var models = new List<MassEnumItemViewModel>();
            // Initial check states follow the same rule as UpdateEnumCheckboxes. The items are
            // sorted by name, which sets the order in which UpdateEnumContent joins checked names.
            if( !Content.IsDefined )
            {
                foreach( var i in domain )
                {
                    models.Add( new MassEnumItemViewModel( this, i, Maybe<bool>.Undefined ) );
                }
            }
            else
            {
                ISet<string> set =
                    string.IsNullOrEmpty( Content.Value )
                    ? new HashSet<string>()
                    : new HashSet<string>( Content.Value.Split( ',' ) );
                foreach( var i in domain )
                {
                    models.Add( new MassEnumItemViewModel( this, i, Maybe.Bool( set.Contains( i ) ) ) );
                }
            }

            EnumValues = models.OrderBy( x => x.Name ).ToList();
        }
    }
}
