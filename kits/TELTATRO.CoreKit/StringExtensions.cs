using System;
using System.Linq;
using System.Text;

namespace TELTATRO.CoreKit
{
    public static class StringExtensions
    {
        /// <summary>
        /// True if the string is null, empty or white space only (callable on null).
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string value, string part)
        {
            if (value == null || part == null)
            {
                return false;
            }
            return value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True if the string contains a decimal digit.
        /// </summary>
        public static bool ContainsNumber(this string value)
        {
            return value != null && value.Any(char.IsDigit);
        }

        /// <summary>
        /// Null for a null or empty string, else the string.
        /// </summary>
        public static string NullIfEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The string without the characters before its first letter or digit.
        /// </summary>
        public static string TrimNonAlphaNumericFromStart(this string value)
        {
            if (value == null)
            {
                return null;
            }
            int start = 0;
            while (start < value.Length && !char.IsLetterOrDigit(value[start]))
            {
                start++;
            }
            return value.Substring(start);
        }

        /// <summary>
        /// The letters and digits of the string, plus the characters listed in <paramref name="allowedCharacters"/>;
        /// every other character is left out.
        /// </summary>
        public static string ToAlphaNumericString(this string value, string allowedCharacters)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || (allowedCharacters != null && allowedCharacters.IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first <paramref name="maxLength"/> characters of the string (the string itself if it is not longer).
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, Math.Max(0, maxLength));
        }
    }
}
