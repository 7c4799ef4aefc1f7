/*
 * Lets selector matching run against two kinds of element through one abstract shape: a real
 * XmlElement wrapped by CssXmlElement, or an imagined element that CssSelectorElement builds from
 * a parsed selector. FromSelector links one imagined element per compound and returns the last, so
 * a lookup for "div p.note" asks about a p.note whose parent is a div. FromXml gives null for any
 * node that is not an element, and that null ends every walk up Parent. For real elements,
 * pseudo-classes and attribute tests are worked out from the XML tree; for imagined ones they are
 * only compared as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// An element as the selector matching sees it: an element of an XML document, or the element a selector describes.
    /// </summary>
    internal abstract class CssElement
    {
        internal abstract string Name { get; }

        internal abstract CssElement Parent { get; }

        internal abstract CssElement PreviousSibling { get; }

        internal abstract string PseudoElement { get; }

        internal abstract bool HasId(string id);

        internal abstract bool HasClass(string className);

        internal abstract bool MatchesAttribute(CssSimpleSelectorItem.Part attribute);

        internal abstract bool MatchesPseudoClass(string pseudoClass);

        /// <summary>The element a selector describes: for "div > p.note" the p with class note inside a div.</summary>
        internal static CssElement FromSelector(CssSelectorItem selector)
        {
            // Each compound becomes an element linked to the one built before it. At the end,
            // previous holds the rightmost compound, which is the selector's subject, or null if
            // there are no compounds.
            CssSelectorElement previous = null;
            for (int i = 0; i < selector.Compounds.Count; i++)
            {
                CssSelectorElement element = new CssSelectorElement(selector.Compounds[i]);
                if (previous != null)
                {
                    // Combinators[i - 1] sits between compound i-1 and compound i. A sibling
                    // combinator gives the new element the previous one's parent and makes it
                    // follow that element. Any other combinator makes the previous element its
                    // parent, so "ul > li + li" yields an li inside a ul whose previous sibling is
                    // an li.
                    char combinator = selector.Combinators[i - 1];
                    if (combinator == '+' || combinator == '~')
                    {
                        element.SetRelatives(previous.Parent, previous);
                    }
                    else
                    {
                        element.SetRelatives(previous, null);
                    }
                }
                previous = element;
            }
            return previous;
        }

        internal static CssElement FromXml(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            // Text, comment and document nodes give null. A root element's parent is the document,
            // so its Parent is null.
            return element == null ? null : new CssXmlElement(element);
        }
    }

    /// <summary>The element a compound selector describes: it has exactly the names, ids, classes and pseudo-classes written.</summary>
    internal class CssSelectorElement : CssElement
    {
        private readonly CssSimpleSelectorItem _compound;
        private CssElement _parent;
        private CssElement _previousSibling;

        internal CssSelectorElement(CssSimpleSelectorItem compound)
        {
            _compound = compound;
        }

        internal void SetRelatives(CssElement parent, CssElement previousSibling)
        {
            _parent = parent;
            _previousSibling = previousSibling;
        }

        internal override string Name
        {
            // A missing name and the universal "*" both give null, so the imagined element has no
            // particular element name.
            get { return _compound.Name == null || _compound.Name == "*" ? null : _compound.Name; }
        }

        internal override CssElement Parent
        {
            get { return _parent; }
        }

        internal override CssElement PreviousSibling
        {
            get { return _previousSibling; }
        }

        internal override string PseudoElement
        {
            get { return _compound.PseudoElement; }
        }

        internal override bool HasId(string id)
        {
            return _compound.Ids.Contains(id);
        }

        internal override bool HasClass(string className)
        {
            return _compound.Classes.Contains(className);
        }

        internal override bool MatchesAttribute(CssSimpleSelectorItem.Part attribute)
        {
            // Only attribute parts with the same name, ignoring case, count. A test without an
            // operator only needs the attribute to be written. A part that pins a value with "="
            // is checked by running the asked test on that value, so [lang=en-US] satisfies
            // [lang|=en]. Otherwise the operator and value must match as written.
            foreach (CssSimpleSelectorItem.Part part in _compound.Parts.Where(x => x.Kind == CssSimpleSelectorItem.PartKind.Attribute))
            {
                if (!string.Equals(part.AttributeName, attribute.AttributeName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (attribute.AttributeOperator == null)
                {
                    return true;
                }
                if (part.AttributeOperator == "=" && CssXmlElement.TestAttribute(part.AttributeValue, attribute))
                {
                    return true;
                }
                if (part.AttributeOperator == attribute.AttributeOperator && part.AttributeValue == attribute.AttributeValue)
                {
                    return true;
                }
            }
            return false;
        }

        internal override bool MatchesPseudoClass(string pseudoClass)
        {
            // Compares the whole pseudo-class text, arguments included, ignoring case, so the
            // imagined element has a pseudo-class only if the selector wrote it.
            return _compound.Parts.Any(x => x.Kind == CssSimpleSelectorItem.PartKind.PseudoClass && string.Equals(x.Text, pseudoClass, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>An element of an XML document; the structural pseudo-classes are worked out from the document.</summary>
    internal class CssXmlElement : CssElement
    {
        /// <summary>
        /// Matches "an+b" forms such as "2n+1", "-n+3" or "n", where b needs its sign, or a bare
        /// integer in the only group. Callers remove spaces and lowercase the text before matching.
        /// </summary>
        private static readonly Regex NthRegex = new Regex(@"^(?<a>[+-]?\d*)n(?<b>[+-]\d+)?$|^(?<only>[+-]?\d+)$", RegexOptions.CultureInvariant);

        private readonly XmlElement _element;

        internal CssXmlElement(XmlElement element)
        {
            _element = element;
        }

        internal override string Name
        {
            get { return CssSimpleSelectorItem.ToXmlToCssLongName(_element.Name); }
        }

        internal override CssElement Parent
        {
            get { return FromXml(_element.ParentNode); }
        }

        internal override CssElement PreviousSibling
        {
            get { return FromXml(PreviousElement(_element)); }
        }

        internal override string PseudoElement
        {
            get { return null; }
        }

        internal override bool HasId(string id)
        {
            // GetAttribute gives an empty string when the attribute is absent, and the comparison
            // is exact and case-sensitive.
            return _element.GetAttribute("id") == id;
        }

        internal override bool HasClass(string className)
        {
            string classes = _element.GetAttribute("class");
            // Class names are split on whitespace and compared exactly, so "note" matches
            // class="big note" but not class="Note".
            return classes.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Contains(className);
        }

        internal override bool MatchesAttribute(CssSimpleSelectorItem.Part attribute)
        {
            // Takes the first attribute whose local or qualified name equals the asked name,
            // ignoring case.
            XmlAttribute xmlAttribute = _element.Attributes.Cast<XmlAttribute>()
                .FirstOrDefault(x => string.Equals(x.LocalName, attribute.AttributeName, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Name, attribute.AttributeName, StringComparison.OrdinalIgnoreCase));
            if (xmlAttribute == null)
            {
                return false;
            }
            return attribute.AttributeOperator == null || TestAttribute(xmlAttribute.Value, attribute);
        }

        /// <summary>Applies the attribute test (=, ~=, |=, ^=, $=, *=) to a value.</summary>
        internal static bool TestAttribute(string value, CssSimpleSelectorItem.Part attribute)
        {
            StringComparison comparison = attribute.AttributeIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // A null expected value and a null actual value are both treated as empty.
            string expected = attribute.AttributeValue ?? string.Empty;
            value = value ?? string.Empty;
            switch (attribute.AttributeOperator)
            {
                case "=":
                    return string.Equals(value, expected, comparison);
                case "~=":
                    return value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Any(x => string.Equals(x, expected, comparison));
                case "|=":
                    // Accepts the whole value or a prefix followed by a hyphen: "en" matches "en"
                    // and "en-US" but not "english".
                    return string.Equals(value, expected, comparison) || value.StartsWith(expected + "-", comparison);
                case "^=":
                    // The substring operators never match an empty expected value, even though
                    // every string starts with one.
                    return expected.Length > 0 && value.StartsWith(expected, comparison);
                case "$=":
                    return expected.Length > 0 && value.EndsWith(expected, comparison);
                case "*=":
                    return expected.Length > 0 && value.IndexOf(expected, comparison) >= 0;
                default:
                    return false;
            }
        }

        internal override bool MatchesPseudoClass(string pseudoClass)
        {
            string text = pseudoClass.Trim();
            string name = text;
            string argument = null;
            // Splits "nth-child(2n+1)" into the name "nth-child" and the argument "2n+1". A '(' at
            // the very start, or text that does not end in ')', leaves the text unsplit.
            int paren = text.IndexOf('(');
            if (paren > 0 && text.EndsWith(")", StringComparison.Ordinal))
            {
                name = text.Substring(0, paren);
                argument = text.Substring(paren + 1, text.Length - paren - 2).Trim();
            }
            switch (name.ToLowerInvariant())
            {
                case "root":
                    return _element.ParentNode is XmlDocument;
                case "first-child":
                    return PreviousElement(_element) == null;
                case "last-child":
                    return NextElement(_element) == null;
                case "only-child":
                    return PreviousElement(_element) == null && NextElement(_element) == null;
                case "empty":
                    // An element counts as empty when every child is a comment, so one with no
                    // children at all is empty. Any text, even whitespace, makes it non-empty.
                    return _element.ChildNodes.Cast<XmlNode>().All(x => x is XmlComment);
                case "nth-child":
                    return argument != null && MatchesNth(argument, ChildIndex());
                case "not":
                    return argument != null && !MatchesAny(argument);
                case "is":
                case "where":
                    return argument != null && MatchesAny(argument);
                // Pseudo-classes not listed here, such as :hover, never match a document element.
                default:
                    return false;
            }
        }

        private bool MatchesAny(string selectorList)
        {
            // Each selector in the comma list is parsed and matched against this same element. A
            // null list from SplitList counts as no match, so :is and :where fail while :not
            // holds.
            List<string> selectors = CssSelectorParser.SplitList(selectorList);
            return selectors != null && selectors.Any(x => new CssSelectorItem(x).Matches(this));
        }

        private int ChildIndex()
        {
            // Counts the position from 1 among element siblings only, so text and comment nodes do
            // not shift it.
            int index = 1;
            for (XmlNode node = PreviousElement(_element); node != null; node = PreviousElement(node))
            {
                index++;
            }
            return index;
        }

        /// <summary>True if position <paramref name="index"/> (from 1) is selected by "odd", "even", "b", or "an+b".</summary>
        private static bool MatchesNth(string argument, int index)
        {
            // "odd" and "even" are rewritten to their an+b forms before the regex runs.
            string text = argument.Replace(" ", string.Empty).ToLowerInvariant();
            if (text == "odd")
            {
                text = "2n+1";
            }
            else if (text == "even")
            {
                text = "2n";
            }
            Match match = NthRegex.Match(text);
            if (!match.Success)
            {
                return false;
            }
            if (match.Groups["only"].Success)
            {
                return index == int.Parse(match.Groups["only"].Value);
            }
            string aText = match.Groups["a"].Value;
            // A bare or "+" coefficient means 1 and "-" means -1. b defaults to 0, so "n" alone
            // selects every position.
            int a = aText == "" || aText == "+" ? 1 : aText == "-" ? -1 : int.Parse(aText);
            int b = match.Groups["b"].Success ? int.Parse(match.Groups["b"].Value) : 0;
            // With a = 0 only position b is selected; for example, "0n+2" picks the second child.
            if (a == 0)
            {
                return index == b;
            }
            // The position matches when index = a·n + b for some n ≥ 0. For "-n+3": index 2 gives
            // diff -1 and n = 1, so it is selected; index 4 gives diff 1 and n = -1, so it is
            // rejected, leaving only the first three. For "2n+1", index 5 gives diff 4 and n = 2,
            // so it is selected.
            int diff = index - b;
            return diff % a == 0 && diff / a >= 0;
        }

        private static XmlNode PreviousElement(XmlNode node)
        {
            // Walks back past text, whitespace, comment and other non-element nodes, and gives
            // null when there is no earlier element sibling.
            XmlNode sibling = node.PreviousSibling;
            while (sibling != null && !(sibling is XmlElement))
            {
                sibling = sibling.PreviousSibling;
            }
            return sibling;
        }

        private static XmlNode NextElement(XmlNode node)
        {
            XmlNode sibling = node.NextSibling;
            while (sibling != null && !(sibling is XmlElement))
            {
                sibling = sibling.NextSibling;
            }
            return sibling;
        }
    }
}
