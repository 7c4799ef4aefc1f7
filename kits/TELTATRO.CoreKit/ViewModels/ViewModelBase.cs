using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Base of the view models: property notification, undoable property setters and change tracking.
    /// </summary>
    /// <remarks>
    /// The SetProperty/SetStringProperty setters that take actions do nothing when the value does
    /// not change. Otherwise they run an undoable operation on the <see cref="OperationManager"/>;
    /// the change joins the operation already running, if any, and is applied directly when there
    /// is no operation manager or it is undoing or redoing. Applying raises PropertyChanged and tells
    /// the <see cref="ChangesTracker"/> unless the property carries [ChangesTrackerIgnoreProperty].
    /// </remarks>
    public class ViewModelBase : IViewModel
    {
        private OperationManager _operationManager;
        private ViewModelChangesTracker _changesTracker;
        private bool _isReadingErrors;

        public ViewModelBase()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IViewModel ParentModel { get; set; }

        /// <summary>
        /// The operation manager set on this view model, or else its parent's.
        /// </summary>
        public OperationManager OperationManager
        {
            get { return _operationManager ?? ParentModel?.OperationManager; }
            set { _operationManager = value; }
        }

        /// <summary>
        /// The changes tracker set on this view model, or else its parent's.
        /// </summary>
        public ViewModelChangesTracker ChangesTracker
        {
            get { return _changesTracker ?? ParentModel?.ChangesTracker; }
            set { _changesTracker = value; }
        }

        /// <summary>
        /// For a view model that implements <see cref="INotifyDataErrorInfo"/>, its HasErrors; otherwise false.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // The guard stops the recursion when this property is itself the interface's implementation.
                var info = this as INotifyDataErrorInfo;
                if (info == null || _isReadingErrors)
                {
                    return false;
                }

                _isReadingErrors = true;
                try
                {
                    return info.HasErrors;
                }
                finally
                {
                    _isReadingErrors = false;
                }
            }
        }

        /// <summary>
        /// Starts an operation on the operation manager (one that is not recorded when there is no
        /// manager) and marks the changes tracker as changed.
        /// </summary>
        public Operation StartOperation(string operationName)
        {
            var tracker = ChangesTracker;
            if (tracker != null)
            {
                tracker.HasChanges = true;
            }

            var manager = OperationManager;
            return manager != null ? manager.StartOperation(operationName) : new Operation(operationName, null);
        }

        public void ExecutePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged with the given sender, so a child's notification passed on by its
        /// parent still names the child.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Sets a field that is not undoable; on a change raises PropertyChanged and tells the changes tracker.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            var oldValue = field;
            field = value;
            NotifyPropertySet(propertyName, oldValue, value);
            return true;
        }

        /// <summary>
        /// Undoable setter: doAction(newValue) applies the value; undoAction(oldValue), or
        /// doAction(oldValue) when it is null, reverts it.
        /// </summary>
        protected void SetProperty<T>(string propertyName, T oldValue, T newValue, Action<T> doAction, Action<T> undoAction = null)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return;
            }

            RunPropertyChange(propertyName, new ViewModelPropertyChange<T>(this, propertyName, oldValue, newValue, doAction, undoAction));
        }

        /// <summary>
        /// Like SetProperty for strings, with null and the empty string taken as equal.
        /// </summary>
        protected void SetStringProperty(string propertyName, string oldValue, string newValue, Action<string> doAction, Action<string> undoAction = null)
        {
            if (string.IsNullOrEmpty(oldValue) && string.IsNullOrEmpty(newValue))
            {
                return;
            }
            if (string.Equals(oldValue, newValue, StringComparison.Ordinal))
            {
                return;
            }

            RunPropertyChange(propertyName, new ViewModelPropertyChange<string>(this, propertyName, oldValue, newValue, doAction, undoAction));
        }

        internal void NotifyPropertySet(string propertyName, object oldValue, object newValue)
        {
            OnPropertyChanged(propertyName);

            var tracker = ChangesTracker;
            if (tracker != null && !IsIgnoredByTracker(propertyName))
            {
                tracker.PropertyChanged(this, propertyName, oldValue, newValue);
            }
        }

        private void RunPropertyChange(string propertyName, Change change)
        {
            var manager = OperationManager;
            if (manager == null || manager.RunningUndoOperation != null || manager.RunningRedoOperation != null)
            {
                change.Do();
                change.PostDo();
                return;
            }

            if (manager.RunningOperation != null)
            {
                manager.RunningOperation.AddChange(change);
                return;
            }

            var operation = manager.StartOperation("Change " + propertyName);
            operation.Originator = manager.Owner as IOperationOriginator;
            operation.AddChange(change);
            operation.Run();
        }

        private bool IsIgnoredByTracker(string propertyName)
        {
            var property = ViewModelChangesTracker.FindProperty(GetType(), propertyName);
            return property != null && property.IsDefined(typeof(ChangesTrackerIgnorePropertyAttribute), true);
        }
    }
}
