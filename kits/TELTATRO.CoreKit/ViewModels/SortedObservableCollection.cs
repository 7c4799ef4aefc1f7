using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELTATRO.CoreKit
{
    /// <summary>An observable collection that keeps its items in order: an item added goes to its place.</summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            int place = 0;
            while (place < Count && Comparer<T>.Default.Compare(this[place], item) <= 0)
            {
                place++;
            }
            base.InsertItem(place, item);
        }
    }
}
