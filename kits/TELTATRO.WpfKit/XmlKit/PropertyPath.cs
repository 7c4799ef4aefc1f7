using System;
using System.Linq;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// The key of a value in a dialog's property bag: a path of names, such as ("prop", "meta").
    /// </summary>
    public class PropertyPath : IEquatable<PropertyPath>
    {
        private readonly string[] _parts;

        public PropertyPath(params string[] parts)
        {
            _parts = parts;
        }

        /// <summary>
        /// The name at <paramref name="index"/>, or null past the end.
        /// </summary>
        public string TryGetAt(int index)
        {
            return index >= 0 && index < _parts.Length ? _parts[index] : null;
        }

        public bool Equals(PropertyPath other)
        {
            return other != null && _parts.SequenceEqual(other._parts);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PropertyPath);
        }

        public override int GetHashCode()
        {
            return string.Join("/", _parts).GetHashCode();
        }

        public override string ToString()
        {
            return string.Join("/", _parts);
        }
    }
}
