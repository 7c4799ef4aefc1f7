/*
 * CssReader's TryParse methods run a CssParser in strict mode, accept only input that yields
 * exactly one item, and take that item out of its temporary container; ReadStylesheet and
 * ReadDeclarations run it leniently instead. CssParser moves one cursor, _pos, through the text.
 * ParseItems loops over comments, HTML comment markers, stray braces, at-rules and rulesets, and
 * recurses into itself for the contents of an @media block. Rulesets pass their body substring to
 * ParseDeclarations, which keeps its own local position. FindTopLevel, FindBlockEnd and
 * SkipEscapeStringOrComment find delimiters while skipping escapes, strings and comments, so a
 * brace or semicolon inside those never splits an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// Parses CSS text: selectors, rules, declarations and media queries. Each TryParse method gives null on bad input.
    /// </summary>
    public static class CssReader
    {
        /// <summary>One selector, e.g. "div#main.btn:hover"; null if the text is not a single valid selector.</summary>
        public static CssSelectorItem TryParseSelector(string selectedSelector)
        {
            // Null, empty or whitespace-only text is never a selector.
            if (string.IsNullOrWhiteSpace(selectedSelector))
            {
                return null;
            }
            List<string> parts = CssSelectorParser.SplitList(selectedSelector);
            // A null list, or any count other than one, is rejected, so a comma list of several
            // selectors gives null.
            if (parts == null || parts.Count != 1)
            {
                return null;
            }
            // The selector is built from the whole original text, not from the split part.
            CssSelectorItem selector = new CssSelectorItem(selectedSelector);
            return selector.IsValid ? selector : null;
        }

        /// <summary>One rule, e.g. "h1, h2 { color: red; }" (comments around it are allowed); null if the text is anything else or has an error.</summary>
        public static CssRulesetItem TryParseRule(string v)
        {
            if (v == null)
            {
                return null;
            }
            // The items go into a throwaway collection; strict mode makes any error fail the whole
            // parse.
            CssItemCollection items = new CssItemCollection(null, null);
            if (!new CssParser(v, true).ParseItems(items))
            {
                return null;
            }
            // Comments around the rule are ignored, but exactly one other item must remain and it
            // must be a ruleset, so two rules or an @media block give null.
            List<CssItem> nonComments = items.Where(x => !(x is CssCommentItem)).ToList();
            CssRulesetItem rule = nonComments.Count == 1 ? nonComments[0] as CssRulesetItem : null;
            if (rule != null)
            {
                // The rule is taken out of the throwaway collection before it is returned.
                items.Remove(rule);
            }
            return rule;
        }

        /// <summary>One declaration, e.g. "background: red url(a.png) no-repeat"; null if the text is not exactly one valid declaration.</summary>
        public static CssDeclarationItem TryParseDeclaration(string propertyExpression)
        {
            if (propertyExpression == null)
            {
                return null;
            }
            // A selector-less rule serves only as a container; because the whole text is the body,
            // "a: b; c: d" parses two declarations and fails the count check.
            CssRulesetItem rule = new CssRulesetItem(new List<CssSelectorItem>());
            if (!new CssParser(propertyExpression, true).ParseDeclarations(propertyExpression, rule) || rule.Declarations.Count != 1)
            {
                return null;
            }
            CssDeclarationItem declaration = rule.Declarations[0];
            // Clearing the container leaves the caller as the only holder of the declaration.
            rule.Declarations.Clear();
            return declaration;
        }

        /// <summary>A medium or media query list, e.g. "print" or "only screen and (max-width: 48em)" ("@media" may lead); null if it is not valid.</summary>
        public static CssMedia TryParseMedia(string oldMediaString)
        {
            // The query is parsed only to validate it; the result is discarded and CssMedia is
            // built from the original string.
            if (oldMediaString == null || CssMediaQueryParser.Parse(oldMediaString, out _) == null)
            {
                return null;
            }
            return new CssMedia(oldMediaString);
        }

        /// <summary>Reads a whole stylesheet into <paramref name="items"/>, skipping what it cannot parse as CSS does, but keeping rules with selectors it does not understand as text.</summary>
        internal static void ReadStylesheet(string text, CssItemCollection items)
        {
            // Every failure path in the parser is gated on strict mode, so a lenient parse cannot
            // fail and its result is not checked.
            new CssParser(text ?? string.Empty, false).ParseItems(items);
        }

        /// <summary>The declarations of a style attribute ("color: red; margin: 0"), with bad ones skipped.</summary>
        internal static CssRulesetItem ReadDeclarations(string text)
        {
            CssRulesetItem rule = new CssRulesetItem(new List<CssSelectorItem>());
            // Null text is read as an empty attribute, giving a rule with no declarations.
            new CssParser(text ?? string.Empty, false).ParseDeclarations(text ?? string.Empty, rule);
            return rule;
        }
    }

    /// <summary>
    /// The parser behind CssReader. In strict mode any error makes the parse fail; otherwise bad declarations are skipped
    /// and unparsable rules and unknown at-rules are kept as CssRawItem.
    /// </summary>
    internal class CssParser
    {
        private readonly string _text;
        private readonly bool _strict;
        /// <summary>
        /// The cursor shared by ParseItems, ParseAtRule, ParseRuleset and ReadComment.
        /// </summary>
        private int _pos;

        internal CssParser(string text, bool strict)
        {
            _text = text;
            _strict = strict;
        }

        /// <summary>Parses the items of a stylesheet; false on an error in strict mode.</summary>
        internal bool ParseItems(CssItemCollection items)
        {
            return ParseItems(items, false);
        }

        private bool ParseItems(CssItemCollection items, bool inBlock)
        {
            while (true)
            {
                SkipWhite();
                if (_pos >= _text.Length)
                {
                    // The end of the text inside an @media block means its '}' is missing; strict
                    // mode fails and lenient mode accepts.
                    return !(inBlock && _strict);
                }
                if (StartsWith("/*"))
                {
                    string comment = ReadComment();
                    // ReadComment gives null only in strict mode, for an unclosed comment.
                    if (comment == null)
                    {
                        return false;
                    }
                    items.Add(new CssCommentItem(comment));
                    continue;
                }
                // The HTML comment markers are skipped at item level, and their contents are still
                // parsed as CSS.
                if (StartsWith("<!--") || StartsWith("-->"))
                {
                    _pos += StartsWith("<!--") ? 4 : 3;
                    continue;
                }
                char c = _text[_pos];
                // A '}' closes the current @media block; at top level it is stray, so strict mode
                // fails and lenient mode skips it.
                if (c == '}')
                {
                    _pos++;
                    if (inBlock)
                    {
                        return true;
                    }
                    if (_strict)
                    {
                        return false;
                    }
                    continue;
                }
                // Both branches move _pos past what they consume, so the loop always makes
                // progress.
                bool ok = c == '@' ? ParseAtRule(items) : ParseRuleset(items);
                if (!ok)
                {
                    return false;
                }
            }
        }

        private bool ParseAtRule(CssItemCollection items)
        {
            int start = _pos;
            _pos++;
            // An '@' without an identifier gives an empty name and falls through to raw handling.
            string name = CssSelectorParser.IsIdentStart(_text, _pos) ? CssSelectorParser.ReadIdent(_text, ref _pos) : string.Empty;
            if (name.Equals("media", StringComparison.OrdinalIgnoreCase))
            {
                // "@media print;" stops at the ';' rather than a '{', so it is not treated as a
                // media block.
                int brace = FindTopLevel(_pos, "{;");
                if (brace >= 0 && _text[brace] == '{')
                {
                    string prelude = StripComments(_text.Substring(_pos, brace - _pos), null).Trim();
                    if (CssMediaQueryParser.Parse(prelude, out _) == null && _strict)
                    {
                        return false;
                    }
                    // In lenient mode an invalid query is still kept as a CssMedia with its text.
                    CssMedia media = new CssMedia(prelude);
                    items.Add(media);
                    _pos = brace + 1;
                    // The nested rules go into the media's own collection, and the recursive call
                    // consumes the closing '}'.
                    return ParseItems(media.Items, true);
                }
                // An @media without a block fails in strict mode; in lenient mode it falls through
                // and is kept as raw text.
                if (_strict)
                {
                    return false;
                }
            }
            // Any other at-rule is kept verbatim, through its ';' or through the '}' matching its
            // block.
            int end = FindTopLevel(_pos, "{;");
            if (end < 0)
            {
                if (_strict)
                {
                    return false;
                }
                // Unterminated: the raw item takes the rest of the text.
                end = _text.Length - 1;
            }
            else if (_text[end] == '{')
            {
                end = FindBlockEnd(end);
                if (end < 0)
                {
                    if (_strict)
                    {
                        return false;
                    }
                    end = _text.Length - 1;
                }
            }
            // end is inclusive; for "@import x;" start is 0 and end is 9, giving all 10
            // characters.
            items.Add(new CssRawItem(_text.Substring(start, end - start + 1).Trim()));
            _pos = end + 1;
            return true;
        }

        private bool ParseRuleset(CssItemCollection items)
        {
            int start = _pos;
            // The prelude ends at the first '{' outside strings, comments and brackets, so
            // "a[title='{']" reads past the quoted brace.
            int brace = FindTopLevel(_pos, "{");
            int end = brace < 0 ? -1 : FindBlockEnd(brace);
            if (brace < 0 || end < 0)
            {
                if (_strict)
                {
                    return false;
                }
                // With no complete block, lenient mode turns the rest of the text into one raw
                // item and ends the parse.
                items.Add(new CssRawItem(_text.Substring(start).Trim()));
                _pos = _text.Length;
                return true;
            }
            // _pos moves past the block before the selectors are checked, so a rejected rule is
            // skipped as a whole.
            _pos = end + 1;
            string prelude = StripComments(_text.Substring(start, brace - start), null).Trim();
            List<string> parts = CssSelectorParser.SplitList(prelude);
            List<CssSelectorItem> selectors = parts == null ? null : parts.Select(x => new CssSelectorItem(x)).ToList();
            // A rule with any invalid selector is kept in lenient mode as its full original text,
            // braces included.
            if (selectors == null || selectors.Any(x => !x.IsValid))
            {
                if (_strict)
                {
                    return false;
                }
                items.Add(new CssRawItem(_text.Substring(start, end - start + 1).Trim()));
                return true;
            }
            CssRulesetItem rule = new CssRulesetItem(selectors);
            // The body excludes both braces; in lenient mode ParseDeclarations does not fail.
            if (!ParseDeclarations(_text.Substring(brace + 1, end - brace - 1), rule))
            {
                return false;
            }
            items.Add(rule);
            return true;
        }

        /// <summary>Parses the body of a rule into its declarations; comments go to the rule (before the first declaration) or to the declaration before them.</summary>
        internal bool ParseDeclarations(string body, CssRulesetItem rule)
        {
            // last is the most recent accepted declaration; comments that follow it attach to it.
            CssDeclarationItem last = null;
            int pos = 0;
            while (pos < body.Length)
            {
                // Whitespace and empty declarations such as ";;" are skipped.
                if (char.IsWhiteSpace(body[pos]) || body[pos] == ';')
                {
                    pos++;
                    continue;
                }
                if (string.CompareOrdinal(body, pos, "/*", 0, 2) == 0)
                {
                    int close = body.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    if (close < 0)
                    {
                        // An unclosed comment ends the body; lenient mode keeps the declarations
                        // found so far.
                        return !_strict;
                    }
                    string comment = body.Substring(pos + 2, close - pos - 2);
                    if (last == null)
                    {
                        rule.Comment = Join(rule.Comment, comment);
                    }
                    else
                    {
                        last.Comment = Join(last.Comment, comment);
                    }
                    pos = close + 2;
                    continue;
                }
                // The ';' must be outside strings and brackets, so "content: ';'" stays one
                // declaration.
                int end = FindTopLevel(body, pos, ";");
                if (end < 0)
                {
                    // The last declaration may omit its ';'.
                    end = body.Length;
                }
                StringBuilder comments = new StringBuilder();
                string text = StripComments(body.Substring(pos, end - pos), comments);
                pos = end + 1;
                CssDeclarationItem declaration = ParseDeclaration(text);
                if (declaration == null)
                {
                    if (_strict)
                    {
                        return false;
                    }
                    // A skipped declaration does not become last, so a comment after it attaches
                    // to the previous good declaration.
                    continue;
                }
                if (comments.Length > 0)
                {
                    declaration.Comment = comments.ToString();
                }
                rule.Declarations.Add(declaration);
                last = declaration;
            }
            return true;
        }

        private static CssDeclarationItem ParseDeclaration(string text)
        {
            // The name ends at the first colon, so "a: b:c" gives the value "b:c".
            int colon = text.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            string name = text.Substring(0, colon).Trim();
            string value = text.Substring(colon + 1).Trim();
            int pos = 0;
            // The identifier read must span the whole name; any other text in the name rejects the
            // declaration.
            if (!CssSelectorParser.IsIdentStart(name, 0) || CssSelectorParser.ReadIdent(name, ref pos).Length != name.Length)
            {
                return null;
            }
            // Custom properties (--name) may have an empty value or braces in their value; other
            // properties may not.
            if (value.Length == 0 && !CssData.IsVariableName(name))
            {
                return null;
            }
            if (value.IndexOfAny(new[] { '{', '}' }) >= 0 && !CssData.IsVariableName(name))
            {
                return null;
            }
            return CssDeclarationItem.Create(name, value);
        }

        private static string Join(string first, string second)
        {
            // A null first part yields the second unchanged, so there is no leading space.
            return first == null ? second : first + " " + second;
        }

        /// <summary>The text without its comments; the comments' texts are added to <paramref name="comments"/> if given.</summary>
        private static string StripComments(string text, StringBuilder comments)
        {
            if (text.IndexOf("/*", StringComparison.Ordinal) < 0)
            {
                return text;
            }
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '"' || c == '\'')
                {
                    int end = CssSelectorParser.FindStringEnd(text, i);
                    end = end < 0 ? text.Length - 1 : end;
                    sb.Append(text, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int close = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    // An unclosed comment runs to the end; i then passes the length and the loop
                    // stops.
                    close = close < 0 ? text.Length : close;
                    if (comments != null)
                    {
                        if (comments.Length > 0)
                        {
                            // Comments collected from one text are separated by single spaces.
                            comments.Append(' ');
                        }
                        comments.Append(text, i + 2, close - i - 2);
                    }
                    i = close + 2;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }

        private int FindTopLevel(int start, string stops)
        {
            return FindTopLevel(_text, start, stops);
        }

        /// <summary>The first of the <paramref name="stops"/> characters outside strings, comments and brackets; -1 if none.</summary>
        private static int FindTopLevel(string text, int start, string stops)
        {
            // Only '(' and '[' are counted, so a stop inside url(...) is ignored, but braces are
            // not counted. A stray ')' at depth 0 is ignored.
            int depth = 0;
            for (int i = start; i < text.Length; i++)
            {
                int skipped = SkipEscapeStringOrComment(text, i);
                // An unclosed string or comment makes the whole search fail.
                if (skipped < 0)
                {
                    return -1;
                }
                if (skipped != i)
                {
                    // i is set to the last skipped character; the loop's i++ moves past it.
                    i = skipped;
                    continue;
                }
                char c = text[i];
                if (depth == 0 && stops.IndexOf(c) >= 0)
                {
                    return i;
                }
                else if (c == '(' || c == '[')
                {
                    depth++;
                }
                else if ((c == ')' || c == ']') && depth > 0)
                {
                    depth--;
                }
            }
            return -1;
        }

        /// <summary>The '}' that closes the '{' at <paramref name="open"/>, skipping strings, comments and nested blocks; -1 if none.</summary>
        private int FindBlockEnd(int open)
        {
            // The '{' at open raises the depth to 1, and the '}' that brings it back to 0 is the
            // match; for "{a{b}c}" that is index 6.
            int depth = 0;
            for (int i = open; i < _text.Length; i++)
            {
                int skipped = SkipEscapeStringOrComment(_text, i);
                if (skipped < 0)
                {
                    return -1;
                }
                if (skipped != i)
                {
                    i = skipped;
                    continue;
                }
                char c = _text[i];
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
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

        /// <summary>
        /// For an escape, a string or a comment at <paramref name="i"/>, the index of its last character (-1 if the string or
        /// comment is not closed); for any other character, <paramref name="i"/> itself.
        /// </summary>
        private static int SkipEscapeStringOrComment(string text, int i)
        {
            char c = text[i];
            if (c == '\\')
            {
                // The escaped character is skipped with the backslash; for a trailing backslash i
                // + 1 equals the length and the caller's loop ends.
                return i + 1;
            }
            if (c == '"' || c == '\'')
            {
                return CssSelectorParser.FindStringEnd(text, i);
            }
            if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                int close = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return close < 0 ? -1 : close + 1;
            }
            return i;
        }

        private void SkipWhite()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }

        private bool StartsWith(string s)
        {
            return string.CompareOrdinal(_text, _pos, s, 0, s.Length) == 0;
        }

        /// <summary>Reads the comment at the current position; null if it is not closed and the parse is strict.</summary>
        private string ReadComment()
        {
            int close = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
            if (close < 0)
            {
                if (_strict)
                {
                    return null;
                }
                // In lenient mode an unclosed comment runs to the end of the text.
                close = _text.Length;
            }
            string comment = _text.Substring(_pos + 2, close - _pos - 2);
            // For an unclosed comment close is the length, and Math.Min keeps _pos from going past
            // the end.
            _pos = Math.Min(close + 2, _text.Length);
            return comment;
        }
    }
}
