/*
 * Represents one editable item in a meta tag's value list, with a name and a checked flag.
 * Checking an item asks the owning MetaTag to refresh its content, and renaming it asks the owner
 * to refresh its list. Validation rejects empty names, commas and duplicates within the owner's
 * EnumValues, and publishes the message through INotifyDataErrorInfo. The delete command removes
 * the item by running an operation that holds a RemoveMetaTagEnumChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultWpfKit
{
    public class MetaEnumValue : ViewModelBase, IResponderController, INotifyDataErrorInfo
    {
        private bool _isChecked;
        private string _name;

		public MetaEnumValue( string enumValue, bool isChecked, MetaTag parentModel )
        {
            _name = enumValue;
			_isChecked = isChecked;

	        ParentModel = parentModel;
	        MetaTag = parentModel;

            // Validation runs at construction, so a new item shows its error at once. It reads
            // MetaTag.EnumValues, so MetaTag must be assigned first.
            Validate();
		}

		public MetaTag MetaTag { get; }
        
		public bool IsChecked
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
                    this.MetaTag.RefreshEnumContent();
                });
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty("Name", Name, value, val => 
				{
					_name = val;
					this.MetaTag.RefreshEnumValues();
				});
			}
		}

        //--- Data

        public bool RefreshData()
        {
            string originalError;
            // Compares the Name error before and after revalidation and raises a Name change only
            // when it differs, so bindings re-read the field. It returns whether the name is
            // valid.
            _errors.TryGetValue( "Name", out originalError );
            var ret = Validate();
            string newError;
            _errors.TryGetValue( "Name", out newError );
            if( !string.Equals( originalError, newError ) )
                OnPropertyChanged( "Name" );
            return ret;
        }

        public bool Validate()
        {
            var propertyName = "Name";

            if( string.IsNullOrEmpty( Name ) )
            {
                SetError( propertyName, S.Get( 250, "The list item name cannot be empty." ) );
                return false;
            }
            // List content in this code is split on commas, so a name containing one would read
            // back as two items.
            if( Name.Contains(',') )
            {
                SetError( propertyName, S.Get( 251, "The list item name contains an invalid character ( , )" ) );
                return false;
            }
            // Every other item is checked by reference, so two items with the same name each get
            // the error when validated.
            if( this.MetaTag.EnumValues.Any( x => x != this && x.Name == Name ) )
            {
                SetError( propertyName, string.Format( S.Get( 249, "The list is already contains item with '{0}' name." ), Name ) );
                return false;
            }
            // A null error clears any existing Name entry.
            SetError( propertyName, null );
            return true;
        }


		//--- IResponderController

		public bool OnCommand(CommandContext cc)
		{
			if (cc.Command is MetaTagEnumDeleteCommand)
				return OnMetaTagEnumDeleteCommand(cc);
			return false;
		}

        #region Data Validation

        //--- INotifyDataErrorInfo

        private Dictionary<string, string> _errors = new Dictionary<string, string>();
        private WeakEvent<EventHandler<DataErrorsChangedEventArgs>> _errorsChanged = new WeakEvent<EventHandler<DataErrorsChangedEventArgs>>();

        event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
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

        bool INotifyDataErrorInfo.HasErrors
        {
            get { return _errors.Count != 0; }
        }

        IEnumerable INotifyDataErrorInfo.GetErrors( string propertyName )
        {
            if( string.IsNullOrEmpty( propertyName ) || !_errors.ContainsKey( propertyName ) )
                return null;
            return new List<string>{ _errors[ propertyName ] };
        }

        protected virtual void OnErrorsChanged( string propertyName )
        {
            _errorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Adds, replaces or removes the message, and raises ErrorsChanged only when the stored
        /// state actually changes.
        /// </summary>
        private void SetError( string propertyName, string error )
        {
            var hasKey = _errors.ContainsKey( propertyName );
            if( string.IsNullOrEmpty( error ) )
            {
                if( hasKey )
                {
                    _errors.Remove( propertyName );
                    OnErrorsChanged( propertyName );
                }
            }
            else
            {
                if( !hasKey || _errors[ propertyName ] != error )
                {
                    _errors[ propertyName ] = error;
                    OnErrorsChanged( propertyName );
                }
            }
        }

        #endregion Data Validation


        /// <summary>
        /// In the update pass the command is only enabled. Otherwise an operation runs a change
        /// that records the owner's list and this item's current index in it.
        /// </summary>
        bool OnMetaTagEnumDeleteCommand( CommandContext cc )
        {
            if( cc.InUpdate )
            {
                cc.Enabled = true;
                return true;
            }

            var op = StartOperation( cc.Command.OperationName );
            op.Originator = OperationManager.Owner as IOperationOriginator;

            var chg = new RemoveMetaTagEnumChange( MetaTag.EnumValues, MetaTag.EnumValues.IndexOf( this ) );
            op.AddChange( chg );

            op.Run();
            return true;
        }
    }
}
