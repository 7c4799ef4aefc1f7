using System;
using System.Linq;

namespace TELTATRO.XmlKit
{
    /// <summary>
    /// The path of a property of an object that holds properties (e.g. "prop", "title" or "variable", set, name),
    /// a key of a property bag.
    /// </summary>
    public class PropertyPath : IEquatable<PropertyPath>
    {
        private readonly string[] _parts;

        public PropertyPath(params string[] parts)
        {
            _parts = parts ?? new string[0];
        }

        public string this[int index] => _parts[index];

        public int Count => _parts.Length;

        /// <summary>The part at <paramref name="index"/>, or null when the path is shorter.</summary>
        public string TryGetAt(int index)
        {
            return index >= 0 && index < _parts.Length ? _parts[index] : null;
        }

        public bool Equals(PropertyPath other)
        {
            return other != null && _parts.SequenceEqual(other._parts);
        }

        public override bool Equals(object obj) => Equals(obj as PropertyPath);

        public override int GetHashCode() => string.Join("/", _parts).GetHashCode();

        public override string ToString() => string.Join("/", _parts);
    }
}
