/*
 * Turns selector text into compound selectors and combinators by moving an index through the
 * string. TryParse alternates ParseCompound with whitespace and combinator checks, and appends to
 * the caller's two lists. ParseCompound reads an optional element name and namespace prefix, then
 * ids, classes, attribute tests and pseudo parts. It uses FindClose to find the end of brackets
 * and parentheses, and ParseAttribute for the inside of brackets. Commas end a compound with a
 * failure, so a selector list must go through SplitList first and each piece is parsed on its own.
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// Parses selectors: element names (with namespace prefixes), '*', #id, .class, [attribute tests],
    /// :pseudo-classes with arguments, ::pseudo-elements, and the combinators ' ', '>', '+', '~'.
    /// </summary>
    internal static class CssSelectorParser
    {
        /// <summary>
        /// Only these names become pseudo-elements when written with one colon, and they are
        /// compared in lower case. Any other single-colon name becomes a pseudo-class.
        /// </summary>
        private static readonly string[] SingleColonPseudoElements = { "before", "after", "first-line", "first-letter" };

        /// <summary>Splits a selector list at the commas outside brackets, parentheses and strings; null if a bracket is not closed.</summary>
        internal static List<string> SplitList(string text)
        {
            List<string> result = new List<string>();
            // One counter covers parentheses and square brackets together, so a comma inside
            // either kind does not split.
            int depth = 0;
            int start = 0;
            // Holds the opening quote character while inside a string and '\0' outside one, so
            // commas and brackets inside strings are ignored.
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == '\\')
                    {
                        // A backslash inside a string skips the next character, so an escaped
                        // quote does not end the string.
                        i++;
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\\')
                {
                    // An escaped character outside a string is skipped too, so "\," is not a split
                    // point.
                    i++;
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '(' || c == '[')
                {
                    depth++;
                }
                else if (c == ')' || c == ']')
                {
                    depth--;
                    if (depth < 0)
                    {
                        // A closer with no opener makes the whole list invalid at once.
                        return null;
                    }
                }
                else if (c == ',' && depth == 0)
                {
                    // Pieces keep their surrounding whitespace: "a, b" gives "a" and " b". The
                    // CssSelectorItem constructor trims them.
                    result.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // An unclosed bracket or string at the end gives null rather than a partial list.
            if (depth != 0 || quote != '\0')
            {
                return null;
            }
            // The text after the last comma is always added, so "a," gives "a" and "", and empty
            // text gives one empty piece.
            result.Add(text.Substring(start));
            return result;
        }

        /// <summary>
        /// On success, combinators holds one entry fewer than compounds. On failure the lists may
        /// hold partial results, which the caller must discard.
        /// </summary>
        internal static bool TryParse(string text, List<CssSimpleSelectorItem> compounds, List<char> combinators)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            int pos = 0;
            SkipWhite(text, ref pos);
            while (true)
            {
                // ParseCompound returns null for a compound with no name and no parts, so a
                // leading combinator such as ">a" fails here.
                CssSimpleSelectorItem compound = ParseCompound(text, ref pos);
                if (compound == null)
                {
                    return false;
                }
                compounds.Add(compound);
                // Whether whitespace followed the compound is needed, because whitespace alone is
                // the descendant combinator.
                bool white = SkipWhite(text, ref pos);
                if (pos >= text.Length)
                {
                    return true;
                }
                char c = text[pos];
                // An explicit combinator wins over the whitespace around it: "a > b" records only
                // '>', not ' '.
                if (c == '>' || c == '+' || c == '~')
                {
                    combinators.Add(c);
                    pos++;
                    SkipWhite(text, ref pos);
                    if (pos >= text.Length)
                    {
                        // A combinator with nothing after it, as in "a >", is invalid.
                        return false;
                    }
                }
                else if (white)
                {
                    // "div p" records ' ' between "div" and "p".
                    combinators.Add(' ');
                }
                else
                {
                    // Any other character after a compound fails, including ',' and ')'. For
                    // example, "a,b" is invalid here.
                    return false;
                }
            }
        }

        private static CssSimpleSelectorItem ParseCompound(string text, ref int pos)
        {
            string name = null;
            if (pos < text.Length && text[pos] == '*')
            {
                pos++;
                name = "*";
            }
            else if (IsIdentStart(text, pos))
            {
                name = ReadIdent(text, ref pos);
            }
            // A '|' followed by '=' is not a namespace separator. A trailing '|' also fails this
            // test, so the compound stops there and TryParse fails.
            if (pos + 1 < text.Length && text[pos] == '|' && text[pos + 1] != '=')
            {
                // namespace prefix: ns|name, *|name, |name
                pos++;
                string local;
                if (pos < text.Length && text[pos] == '*')
                {
                    pos++;
                    local = "*";
                }
                else if (IsIdentStart(text, pos))
                {
                    local = ReadIdent(text, ref pos);
                }
                else
                {
                    return null;
                }
                // "|p" gives "|p" and "*|p" gives "*|p". The prefix text is kept as written, and
                // NormalizeName drops "*|" and a leading "|" when comparing.
                name = (name ?? string.Empty) + "|" + local;
            }
            CssSimpleSelectorItem compound = new CssSimpleSelectorItem(name);
            while (pos < text.Length)
            {
                char c = text[pos];
                CssSimpleSelectorItem.Part part = new CssSimpleSelectorItem.Part();
                if (c == '#' || c == '.')
                {
                    pos++;
                    // An id or class must be an identifier, so "#1" or a bare "." makes the
                    // compound invalid.
                    if (!IsIdentStart(text, pos))
                    {
                        return null;
                    }
                    part.Kind = c == '#' ? CssSimpleSelectorItem.PartKind.Id : CssSimpleSelectorItem.PartKind.Class;
                    part.Text = ReadIdent(text, ref pos);
                }
                else if (c == '[')
                {
                    // FindClose skips quoted text, so a ']' inside a quoted attribute value does
                    // not end the test.
                    int end = FindClose(text, pos, '[', ']');
                    if (end < 0 || !ParseAttribute(text.Substring(pos + 1, end - pos - 1), part))
                    {
                        return null;
                    }
                    pos = end + 1;
                }
                else if (c == ':')
                {
                    pos++;
                    // A double colon always means a pseudo-element, whatever the name.
                    bool doubleColon = pos < text.Length && text[pos] == ':';
                    if (doubleColon)
                    {
                        pos++;
                    }
                    if (!IsIdentStart(text, pos))
                    {
                        return null;
                    }
                    // start is after the colons, so Text keeps the name with its argument:
                    // ":nth-child(2n)" gives "nth-child(2n)".
                    int start = pos;
                    string pseudo = ReadIdent(text, ref pos);
                    if (pos < text.Length && text[pos] == '(')
                    {
                        int end = FindClose(text, pos, '(', ')');
                        // Empty or blank parentheses, as in ":not()", are invalid. A non-empty
                        // argument is kept as text and not parsed further.
                        if (end < 0 || string.IsNullOrWhiteSpace(text.Substring(pos + 1, end - pos - 1)))
                        {
                            return null;
                        }
                        pos = end + 1;
                    }
                    part.Text = text.Substring(start, pos - start);
                    if (doubleColon)
                    {
                        part.Kind = CssSimpleSelectorItem.PartKind.PseudoElement;
                    }
                    else if (Array.IndexOf(SingleColonPseudoElements, pseudo.ToLowerInvariant()) >= 0)
                    {
                        part.Kind = CssSimpleSelectorItem.PartKind.PseudoElement;
                        part.SingleColon = true;
                    }
                    else
                    {
                        part.Kind = CssSimpleSelectorItem.PartKind.PseudoClass;
                    }
                }
                else
                {
                    // Any other character ends the compound and is left at pos for TryParse to
                    // judge.
                    break;
                }
                compound.Parts.Add(part);
            }
            if (name == null && compound.Parts.Count == 0)
            {
                return null;
            }
            return compound;
        }

        /// <summary>Parses the inside of [...]: name, or name op value with op one of = ~= |= ^= $= *=, and an optional i or s flag.</summary>
        private static bool ParseAttribute(string content, CssSimpleSelectorItem.Part part)
        {
            part.Kind = CssSimpleSelectorItem.PartKind.Attribute;
            // Text is set before any check, and it is what CssSimpleSelectorItem.ToString writes
            // back between the brackets.
            part.Text = content.Trim();
            int pos = 0;
            SkipWhite(content, ref pos);
            if (pos < content.Length && content[pos] == '*' && pos + 1 < content.Length && content[pos + 1] == '|')
            {
                // The any-namespace prefix "*|" is skipped.
                pos += 2;
            }
            if (!IsIdentStart(content, pos))
            {
                return false;
            }
            string name = ReadIdent(content, ref pos);
            // With "ns|attr", only the local name is kept. With "a|=b", the '|' begins the
            // dash-match operator instead.
            if (pos + 1 < content.Length && content[pos] == '|' && content[pos + 1] != '=')
            {
                pos++;
                if (!IsIdentStart(content, pos))
                {
                    return false;
                }
                name = ReadIdent(content, ref pos);
            }
            part.AttributeName = name;
            SkipWhite(content, ref pos);
            if (pos >= content.Length)
            {
                // A bare name such as "[href]" is an existence test, so the operator and value
                // stay null.
                return true;
            }
            string op;
            if (content[pos] == '=')
            {
                op = "=";
                pos++;
            }
            else if (pos + 1 < content.Length && "~|^$*".IndexOf(content[pos]) >= 0 && content[pos + 1] == '=')
            {
                op = content.Substring(pos, 2);
                pos += 2;
            }
            else
            {
                return false;
            }
            part.AttributeOperator = op;
            SkipWhite(content, ref pos);
            if (pos >= content.Length)
            {
                // An operator with no value after it, as in "[a=]", is invalid.
                return false;
            }
            char c = content[pos];
            if (c == '"' || c == '\'')
            {
                int end = FindStringEnd(content, pos);
                if (end < 0)
                {
                    return false;
                }
                // The value is stored without its quotes, with escapes kept as written.
                part.AttributeValue = content.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
            }
            else if (IsIdentStart(content, pos) || char.IsDigit(c))
            {
                int start = pos;
                while (pos < content.Length && (IsNameChar(content[pos]) || content[pos] == '\\'))
                {
                    pos += content[pos] == '\\' ? 2 : 1;
                }
                // A trailing backslash moves pos past the end, and Math.Min keeps Substring in
                // range.
                part.AttributeValue = content.Substring(start, Math.Min(pos, content.Length) - start);
            }
            else
            {
                return false;
            }
            SkipWhite(content, ref pos);
            if (pos < content.Length && (content[pos] == 'i' || content[pos] == 'I' || content[pos] == 's' || content[pos] == 'S'))
            {
                // 'i' sets case-insensitive matching. 's', or no flag, leaves it false.
                part.AttributeIgnoreCase = char.ToLowerInvariant(content[pos]) == 'i';
                pos++;
                SkipWhite(content, ref pos);
            }
            // Anything left over, as in "[a=b c]", makes the test invalid.
            return pos >= content.Length;
        }

        internal static bool SkipWhite(string text, ref int pos)
        {
            int start = pos;
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
            // Returns true only if at least one whitespace character was skipped, which TryParse
            // uses to detect the descendant combinator.
            return pos > start;
        }

        internal static bool IsIdentStart(string text, int pos)
        {
            if (pos >= text.Length)
            {
                return false;
            }
            char c = text[pos];
            if (c == '-')
            {
                if (pos + 1 >= text.Length)
                {
                    return false;
                }
                char next = text[pos + 1];
                // A leading '-' counts only when followed by '-', a name start or an escape, so
                // "-1" and a lone "-" are not identifiers.
                return next == '-' || IsNameStart(next) || next == '\\';
            }
            // A backslash counts only when a character follows it to be escaped.
            return IsNameStart(c) || (c == '\\' && pos + 1 < text.Length);
        }

        private static bool IsNameStart(char c)
        {
            // Any character at or above 0x80 counts as a name character.
            return char.IsLetter(c) || c == '_' || c >= 0x80;
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c >= 0x80;
        }

        /// <summary>Reads an identifier (escapes kept as written); call only where IsIdentStart is true.</summary>
        internal static string ReadIdent(string text, ref int pos)
        {
            int start = pos;
            while (pos < text.Length)
            {
                char c = text[pos];
                // An escape takes the next character as part of the name. A lone trailing
                // backslash is left unread.
                if (c == '\\' && pos + 1 < text.Length)
                {
                    pos += 2;
                }
                else if (IsNameChar(c))
                {
                    pos++;
                }
                else
                {
                    break;
                }
            }
            return text.Substring(start, pos - start);
        }

        /// <summary>The index of the bracket that closes the one at <paramref name="open"/>, skipping strings and nested brackets; -1 if none.</summary>
        internal static int FindClose(string text, int open, char openChar, char closeChar)
        {
            int depth = 0;
            // The scan starts at the opening bracket itself, so depth becomes 1 there. Nested
            // brackets of the same kind are counted, and other kinds are ignored.
            for (int i = open; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\')
                {
                    i++;
                }
                else if (c == '"' || c == '\'')
                {
                    i = FindStringEnd(text, i);
                    if (i < 0)
                    {
                        // A string that is not closed inside the brackets means no closing bracket
                        // is found.
                        return -1;
                    }
                }
                else if (c == openChar)
                {
                    depth++;
                }
                else if (c == closeChar)
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>The index of the quote that ends the string starting at <paramref name="start"/>; -1 if it is not closed.</summary>
        internal static int FindStringEnd(string text, int start)
        {
            char quote = text[start];
            for (int i = start + 1; i < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                }
                else if (text[i] == quote)
                {
                    return i;
                }
                else if (text[i] == '\n')
                {
                    // An unescaped newline before the closing quote ends the search with -1. An
                    // escaped newline is skipped by the backslash branch.
                    return -1;
                }
            }
            return -1;
        }
    }
}
