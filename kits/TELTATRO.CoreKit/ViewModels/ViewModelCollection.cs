using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// An observable collection of view models that passes on its items' property changes.
    /// </summary>
    public class ViewModelCollection<T> : ObservableCollection<T>
    {
        private bool _isAddingRange;
        private bool _isExpanded;

        public ViewModelCollection()
        {
        }

        public IViewModel ParentModel { get; set; }

        /// <summary>
        /// Whether the collection is shown expanded (for a collection bound as a tree node).
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        /// <summary>
        /// Raised when a property of an item changes; the sender is the item that raised it.
        /// </summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>
        /// Raised when a property of the collection itself changes (ObservableCollection's own
        /// PropertyChanged is not public).
        /// </summary>
        public event PropertyChangedEventHandler CollectionPropertyChanged;

        /// <summary>
        /// Adds the items with a single Reset notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            _isAddingRange = true;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                _isAddingRange = false;
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_isAddingRange)
            {
                return;
            }

            base.OnPropertyChanged(e);
            CollectionPropertyChanged?.Invoke(this, e);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_isAddingRange)
            {
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Detach(item);
            }
            base.ClearItems();
        }

        private void Attach(T item)
        {
            if (item is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
