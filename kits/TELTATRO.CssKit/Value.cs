using System;
using System.Globalization;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A CSS length or number: a magnitude and a unit ("px", "em", "rem", "pt", "%", ... or "" for a plain number).
    /// Lives in TELTATRO.CoreKit because some of its callers import only that namespace.
    /// </summary>
    public class Value : IComparable<Value>, IComparable, IFormattable
    {
        private const float PixelsPerInch = 96f;

        /// <summary>Pixels in one em when no font size is known.</summary>
        public static float DefaultEmPixelConversion
        {
            get { return 16f; }
        }

        public Value(float number, string unit)
        {
            Number = number;
            Unit = unit == null ? string.Empty : unit.Trim().ToLowerInvariant();
        }

        public float Number { get; private set; }

        public string Unit { get; private set; }

        /// <summary>Parses "48em", "800px", "1.5", "-2.5pt", "50%"; null if the text is not a number with an optional unit.</summary>
        public static Value Parse(string text)
        {
            if (text == null)
            {
                return null;
            }
            string s = text.Trim();
            int i = 0;
            if (i < s.Length && (s[i] == '+' || s[i] == '-'))
            {
                i++;
            }
            int digits = 0;
            while (i < s.Length && char.IsDigit(s[i]))
            {
                i++;
                digits++;
            }
            if (i < s.Length && s[i] == '.')
            {
                i++;
                while (i < s.Length && char.IsDigit(s[i]))
                {
                    i++;
                    digits++;
                }
            }
            if (digits == 0)
            {
                return null;
            }
            float number;
            if (!float.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            string unit = s.Substring(i);
            if (unit != "%")
            {
                foreach (char c in unit)
                {
                    if (!char.IsLetter(c))
                    {
                        return null;
                    }
                }
            }
            return new Value(number, unit);
        }

        /// <summary>The value in pixels, with em and rem taken as <paramref name="emPixelConversion"/> pixels.</summary>
        public float GetPixelFValue(float emPixelConversion)
        {
            switch (Unit)
            {
                case "em":
                case "rem":
                    return Number * emPixelConversion;
                case "pt":
                    return Number * PixelsPerInch / 72f;
                case "pc":
                    return Number * PixelsPerInch / 6f;
                case "in":
                    return Number * PixelsPerInch;
                case "cm":
                    return Number * PixelsPerInch / 2.54f;
                case "mm":
                    return Number * PixelsPerInch / 25.4f;
                default:
                    return Number;
            }
        }

        /// <summary>The value in ems, with one em being <paramref name="emPixelConversion"/> pixels.</summary>
        public float GetEmFValue(float emPixelConversion)
        {
            if (Unit == "em" || Unit == "rem" || emPixelConversion == 0f)
            {
                return Number;
            }
            return GetPixelFValue(emPixelConversion) / emPixelConversion;
        }

        /// <summary>Compares by size in pixels (em as the default conversion); percentages and plain numbers compare by number.</summary>
        public int CompareTo(Value other)
        {
            if (other == null)
            {
                return 1;
            }
            return GetPixelFValue(DefaultEmPixelConversion).CompareTo(other.GetPixelFValue(DefaultEmPixelConversion));
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Value);
        }

        public override string ToString()
        {
            return Number.ToString("0.####", CultureInfo.InvariantCulture) + Unit;
        }

        /// <summary>Format "d" gives the whole number with its unit ("800px"); any other format applies to the number.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return ToString();
            }
            if (format == "d" || format == "D")
            {
                return ((int)Math.Round(Number)).ToString(CultureInfo.InvariantCulture) + Unit;
            }
            return Number.ToString(format, formatProvider ?? CultureInfo.InvariantCulture) + Unit;
        }

        /// <summary>Reads a bool from a bool, a number or a text such as "true", "yes", "on", "1"; otherwise the default.</summary>
        public static bool GetBooleanValue(object value, bool defaultValue)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is int)
            {
                return (int)value != 0;
            }
            string s = value == null ? null : value.ToString().Trim().ToLowerInvariant();
            switch (s)
            {
                case "true":
                case "yes":
                case "on":
                case "1":
                    return true;
                case "false":
                case "no":
                case "off":
                case "0":
                    return false;
                default:
                    return defaultValue;
            }
        }

        /// <summary>Parses an integer (invariant culture); otherwise the default.</summary>
        public static int GetIntValue(string value, int defaultValue)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }
    }
}
