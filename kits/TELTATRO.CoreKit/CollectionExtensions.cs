using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELTATRO.CoreKit
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Removes every item that matches; returns how many were removed. Items are removed one by one,
        /// so an observable collection reports each removal.
        /// </summary>
        public static int RemoveAll<T>(this Collection<T> collection, Predicate<T> match)
        {
            int removed = 0;
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                {
                    collection.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Makes <paramref name="list"/> hold the items of <paramref name="source"/> in the same order,
        /// keeping the items both share and changing only what differs.
        /// </summary>
        public static void Update<T>(this IList<T> list, IList<T> source)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < source.Count; i++)
            {
                T item = source[i];
                if (i < list.Count && comparer.Equals(list[i], item))
                {
                    continue;
                }
                int found = -1;
                for (int j = i + 1; j < list.Count; j++)
                {
                    if (comparer.Equals(list[j], item))
                    {
                        found = j;
                        break;
                    }
                }
                if (found >= 0)
                {
                    list.RemoveAt(found);
                }
                list.Insert(i, item);
            }
            while (list.Count > source.Count)
            {
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
