/*
 * Breaks CSS value text into tokens and tests single tokens for what they are: a color, length,
 * border style, border width keyword or image. SplitTokens walks the text once, tracking whether
 * it is inside a quoted string and how deeply parentheses nest, so function arguments and strings
 * stay whole. A caller can then classify each token with the other methods. IsLength depends on
 * Value.Parse, and IsColor falls back to a shared set of color names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// Helpers that look at the text of CSS values: splitting into tokens and recognising colors, lengths and keywords.
    /// </summary>
    internal static class CssValueText
    {
        /// <summary>
        /// Case-insensitive, so "SOLID" and "Solid" match as well.
        /// </summary>
        private static readonly HashSet<string> BorderStyles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "none", "hidden", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset"
        };

        private static readonly HashSet<string> BorderWidths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "thin", "medium", "thick"
        };

        /// <summary>
        /// Splits a value at white space outside strings and parentheses: "1px solid rgb(0, 0, 0)" gives three tokens.
        /// A '/' or ',' outside parentheses is a token of its own.
        /// </summary>
        internal static List<string> SplitTokens(string value)
        {
            List<string> tokens = new List<string>();
            if (value == null)
            {
                return tokens;
            }
            StringBuilder current = new StringBuilder();
            // Count of open parentheses; whitespace, '/' and ',' split only at depth 0.
            int depth = 0;
            // The opening quote character while inside a string, or '\0' outside one.
            char quote = '\0';
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (quote != '\0')
                {
                    current.Append(c);
                    // A backslash copies the next character too, so an escaped quote such as in
                    // 'a\'b' does not close the string.
                    if (c == '\\' && i + 1 < value.Length)
                    {
                        current.Append(value[++i]);
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    quote = c;
                    current.Append(c);
                }
                else if (c == '(')
                {
                    depth++;
                    current.Append(c);
                }
                else if (c == ')')
                {
                    // Clamped at 0 so that a stray ')' still lets later whitespace split tokens;
                    // at -1 the depth == 0 checks would fail for the rest of the text.
                    depth = Math.Max(0, depth - 1);
                    current.Append(c);
                }
                else if (depth == 0 && char.IsWhiteSpace(c))
                {
                    // Flush skips an empty buffer, so runs of spaces give no empty tokens.
                    Flush(tokens, current);
                }
                else if (depth == 0 && (c == '/' || c == ','))
                {
                    Flush(tokens, current);
                    // "1px/2px" gives "1px", "/", "2px".
                    tokens.Add(c.ToString());
                }
                else
                {
                    current.Append(c);
                }
            }
            // Picks up the last token; after an unclosed quote or parenthesis, the rest of the
            // text stays in this one token.
            Flush(tokens, current);
            return tokens;
        }

        private static void Flush(List<string> tokens, StringBuilder current)
        {
            if (current.Length > 0)
            {
                tokens.Add(current.ToString());
                current.Clear();
            }
        }

        internal static bool IsColor(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }
            string t = token.Trim();
            if (t[0] == '#')
            {
                // The lengths include the '#': #rgb, #rgba, #rrggbb, #rrggbbaa.
                if (t.Length != 4 && t.Length != 5 && t.Length != 7 && t.Length != 9)
                {
                    return false;
                }
                for (int i = 1; i < t.Length; i++)
                {
                    if (!Uri.IsHexDigit(t[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            string lower = t.ToLowerInvariant();
            // Only the function name and the closing parenthesis are checked, not the arguments.
            if ((lower.StartsWith("rgb(") || lower.StartsWith("rgba(") || lower.StartsWith("hsl(") || lower.StartsWith("hsla(")) && lower.EndsWith(")"))
            {
                return true;
            }
            return CssData.Shared.ColorNames.Contains(t);
        }

        /// <summary>A number with a unit or percentage ("12px", "1.5em", "50%"), or 0.</summary>
        internal static bool IsLength(string token)
        {
            Value value = Value.Parse(token);
            // A unitless zero counts as a length: "0" is accepted, but "5" is rejected because it
            // has no unit and is not zero. "50%" passes with unit "%".
            return value != null && (value.Unit.Length > 0 || value.Number == 0f);
        }

        internal static bool IsBorderStyle(string token)
        {
            return token != null && BorderStyles.Contains(token);
        }

        internal static bool IsBorderWidthKeyword(string token)
        {
            return token != null && BorderWidths.Contains(token);
        }

        internal static bool IsImage(string token)
        {
            if (token == null)
            {
                return false;
            }
            string lower = token.ToLowerInvariant();
            // "linear-gradient(...)" matches through "gradient(", and the keyword "none" is
            // accepted as an image too.
            return lower.StartsWith("url(") || lower.Contains("gradient(") || lower == "none";
        }
    }
}
