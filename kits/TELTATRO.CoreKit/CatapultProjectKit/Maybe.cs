using System.Collections.Generic;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A value shown for several items at once: defined (all items share <see cref="Value"/>, which may be
    /// null, see <see cref="Null"/>) or undefined (the items differ, see <see cref="Undefined"/>).
    /// The default of the struct is undefined.
    /// </summary>
    public struct Maybe<T> : IMaybe
    {
        private readonly T _value;
        private readonly bool _isDefined;

        public Maybe(T value)
        {
            _value = value;
            _isDefined = true;
        }

        /// <summary>Defined, with the value default(T) (null for reference types).</summary>
        public static Maybe<T> Null => new Maybe<T>(default(T));

        /// <summary>Not defined: the items have different values.</summary>
        public static Maybe<T> Undefined => default(Maybe<T>);

        public bool IsDefined => _isDefined;

        /// <summary>The value; default(T) when undefined.</summary>
        public T Value => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is Maybe<T> other) || other._isDefined != _isDefined)
            {
                return false;
            }
            return !_isDefined || EqualityComparer<T>.Default.Equals(_value, other._value);
        }

        public override int GetHashCode()
        {
            return _isDefined ? EqualityComparer<T>.Default.GetHashCode(_value) ^ 1 : 0;
        }
    }

    public static class Maybe
    {
        public static Maybe<bool> True => new Maybe<bool>(true);

        public static Maybe<bool> False => new Maybe<bool>(false);

        public static Maybe<bool> Bool(bool value)
        {
            return new Maybe<bool>(value);
        }

        /// <summary>True if defined and true.</summary>
        public static bool IsTrue(Maybe<bool> value)
        {
            return value.IsDefined && value.Value;
        }

        /// <summary>True if defined and false.</summary>
        public static bool IsFalse(Maybe<bool> value)
        {
            return value.IsDefined && !value.Value;
        }

        /// <summary>True if <paramref name="maybe"/> is defined with a value equal to <paramref name="value"/>.</summary>
        public static bool HasValue<T>(Maybe<T> maybe, T value)
        {
            return maybe.IsDefined && EqualityComparer<T>.Default.Equals(maybe.Value, value);
        }
    }
}
