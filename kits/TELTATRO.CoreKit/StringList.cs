using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A list of strings that can be read from and written to a text with separators
    /// (<see cref="ToString"/> joins the items with the first separator, ',' by default).
    /// </summary>
    public class StringList : List<string>
    {
        private readonly char[] _separators = { ',' };

        public StringList()
        {
        }

        public StringList(params string[] items)
            : base(items ?? new string[0])
        {
        }

        /// <summary>
        /// The items of <paramref name="text"/> split at <paramref name="separator"/>, trimmed, empty items left out.
        /// </summary>
        public StringList(string text, char separator)
            : this(text, new[] { separator }, true)
        {
        }

        /// <summary>
        /// The items of <paramref name="text"/> split at <paramref name="separator"/>, empty items left out;
        /// <paramref name="trim"/> removes white space around each item.
        /// </summary>
        public StringList(string text, char separator, bool trim)
            : this(text, new[] { separator }, trim)
        {
        }

        public StringList(string text, char[] separators)
            : this(text, separators, true)
        {
        }

        private StringList(string text, char[] separators, bool trim)
        {
            if (separators != null && separators.Length > 0)
            {
                _separators = separators;
            }
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            foreach (string part in text.Split(_separators))
            {
                string item = trim ? part.Trim() : part;
                if (item.Length > 0)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Adds <paramref name="item"/> unless the list contains it already; true if it was added.
        /// </summary>
        public bool AddUnique(string item)
        {
            if (Contains(item))
            {
                return false;
            }
            Add(item);
            return true;
        }

        /// <summary>
        /// Removes every occurrence of <paramref name="item"/>; returns how many were removed.
        /// </summary>
        public int RemoveAll(string item)
        {
            return RemoveAll(x => string.Equals(x, item, StringComparison.Ordinal));
        }

        public StringList Clone()
        {
            StringList list = new StringList(null, _separators, false);
            list.AddRange(this);
            return list;
        }

        public override string ToString()
        {
            return string.Join(_separators[0].ToString(), this);
        }
    }
}
