using System;
using System.Collections.Generic;
using System.Reflection;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Records which properties of which view models changed since the initial state, keeping the
    /// value each had before its first change.
    /// </summary>
    public class ViewModelChangesTracker
    {
        private readonly List<TrackedPropertyChange> _changes = new List<TrackedPropertyChange>();

        /// <summary>
        /// True once a change was recorded (or the flag was set) since the initial state.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Records that a property of an item changed; a later change of the same property keeps the
        /// first old value.
        /// </summary>
        public void PropertyChanged(object item, string propertyName, object oldValue, object newValue)
        {
            var change = Find(item, propertyName);
            if (change == null)
            {
                _changes.Add(new TrackedPropertyChange(item, propertyName, oldValue, newValue));
            }
            else
            {
                change.NewValue = newValue;
            }
            HasChanges = true;
        }

        /// <summary>
        /// The items of type T whose property changed, each with its recorded change.
        /// </summary>
        public Dictionary<T, TrackedPropertyChange> GetItemsWithChangedProperty<T>(string propertyName)
        {
            var result = new Dictionary<T, TrackedPropertyChange>();
            foreach (var change in _changes)
            {
                if (change.PropertyName == propertyName && change.Item is T item)
                {
                    result[item] = change;
                }
            }
            return result;
        }

        /// <summary>
        /// The value of the property before its first recorded change, or its current value when it
        /// has not changed.
        /// </summary>
        public object GetOriginalValue(object item, string propertyName)
        {
            var change = Find(item, propertyName);
            if (change != null)
            {
                return change.OldValue;
            }

            var property = item == null ? null : FindProperty(item.GetType(), propertyName);
            return property?.GetValue(item);
        }

        /// <summary>
        /// Takes the current state as the initial one: forgets every recorded change.
        /// </summary>
        public void ResetToInitialState()
        {
            _changes.Clear();
            HasChanges = false;
        }

        /// <summary>
        /// The public instance property of that name declared by the type or, failing that, the
        /// nearest base type (a property hidden with 'new' resolves to the most derived one).
        /// </summary>
        internal static PropertyInfo FindProperty(Type type, string propertyName)
        {
            if (propertyName == null)
            {
                return null;
            }

            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (property.Name == propertyName && property.GetIndexParameters().Length == 0)
                    {
                        return property;
                    }
                }
            }
            return null;
        }

        private TrackedPropertyChange Find(object item, string propertyName)
        {
            foreach (var change in _changes)
            {
                if (ReferenceEquals(change.Item, item) && change.PropertyName == propertyName)
                {
                    return change;
                }
            }
            return null;
        }
    }
}
