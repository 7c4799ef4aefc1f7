using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// One selector (no commas): compound selectors joined by combinators, e.g. "div.note > p:first-child".
    /// </summary>
    public class CssSelectorItem
    {
        private readonly string _text;

        internal readonly List<CssSimpleSelectorItem> Compounds = new List<CssSimpleSelectorItem>();

        /// <summary>Combinators[i] joins Compounds[i] and Compounds[i + 1]: ' ', '>', '+' or '~'.</summary>
        internal readonly List<char> Combinators = new List<char>();

        /// <summary>
        /// Parses <paramref name="selector"/>. Text that is not a valid selector is kept as written and matches nothing;
        /// use CssReader.TryParseSelector to validate.
        /// </summary>
        public CssSelectorItem(string selector)
        {
            _text = selector == null ? string.Empty : selector.Trim();
            IsValid = CssSelectorParser.TryParse(_text, Compounds, Combinators);
            if (!IsValid)
            {
                Compounds.Clear();
                Combinators.Clear();
            }
        }

        internal bool IsValid { get; private set; }

        /// <summary>The compound selector of the element the selector styles (the rightmost one); null if the text was not valid.</summary>
        public CssSimpleSelectorItem PrimarySelector
        {
            get { return Compounds.Count == 0 ? null : Compounds[Compounds.Count - 1]; }
        }

        /// <summary>Specificity as ids * 10000 + (classes, attributes, pseudo-classes) * 100 + (element names, pseudo-elements).</summary>
        internal int Specificity
        {
            get { return Compounds.Sum(x => x.Specificity); }
        }

        /// <summary>The selector in its written form, with single spaces around the combinators '>', '+' and '~'.</summary>
        public override string ToString()
        {
            if (!IsValid)
            {
                return _text;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Compounds.Count; i++)
            {
                if (i > 0)
                {
                    char combinator = Combinators[i - 1];
                    sb.Append(combinator == ' ' ? " " : " " + combinator + " ");
                }
                sb.Append(Compounds[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>True if the selector selects the element.</summary>
        internal bool Matches(CssElement element)
        {
            return IsValid && element != null && MatchFrom(Compounds.Count - 1, element);
        }

        private bool MatchFrom(int index, CssElement element)
        {
            if (!Compounds[index].Matches(element))
            {
                return false;
            }
            if (index == 0)
            {
                return true;
            }
            switch (Combinators[index - 1])
            {
                case '>':
                    return element.Parent != null && MatchFrom(index - 1, element.Parent);
                case '+':
                    return element.PreviousSibling != null && MatchFrom(index - 1, element.PreviousSibling);
                case '~':
                    for (CssElement sibling = element.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
                    {
                        if (MatchFrom(index - 1, sibling))
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    for (CssElement ancestor = element.Parent; ancestor != null; ancestor = ancestor.Parent)
                    {
                        if (MatchFrom(index - 1, ancestor))
                        {
                            return true;
                        }
                    }
                    return false;
            }
        }
    }

    /// <summary>
    /// A compound selector: an optional element name followed by ids, classes, attribute tests, pseudo-classes and
    /// pseudo-elements, e.g. "div#main.btn:nth-child(2)::before".
    /// </summary>
    public class CssSimpleSelectorItem
    {
        internal enum PartKind
        {
            Id,
            Class,
            Attribute,
            PseudoClass,
            PseudoElement
        }

        internal class Part
        {
            internal PartKind Kind;

            /// <summary>The text after the prefix: the id, class, pseudo name with its arguments, or the attribute test inside the brackets.</summary>
            internal string Text;

            /// <summary>A CSS2 pseudo-element written with one colon (":before").</summary>
            internal bool SingleColon;

            internal string AttributeName;
            internal string AttributeOperator;
            internal string AttributeValue;
            internal bool AttributeIgnoreCase;
        }

        internal readonly List<Part> Parts = new List<Part>();

        internal CssSimpleSelectorItem(string name)
        {
            Name = name;
        }

        /// <summary>The element name as written ("p", "*", "ns|p"); null if there is none.</summary>
        public string Name { get; private set; }

        /// <summary>The first class, without the dot; null if none.</summary>
        public string PrimaryClass
        {
            get { return FirstText(PartKind.Class); }
        }

        /// <summary>The first id, without the '#'; null if none.</summary>
        public string PrimaryId
        {
            get { return FirstText(PartKind.Id); }
        }

        /// <summary>The first pseudo-class with its arguments and without the colon, e.g. "nth-child(2n)"; null if none.</summary>
        public string PrimaryPseudoClass
        {
            get { return FirstText(PartKind.PseudoClass); }
        }

        /// <summary>The pseudo-elements, without colons, e.g. "before".</summary>
        public List<string> Pseudos
        {
            get { return Parts.Where(x => x.Kind == PartKind.PseudoElement).Select(x => x.Text).ToList(); }
        }

        internal IEnumerable<string> Classes
        {
            get { return Parts.Where(x => x.Kind == PartKind.Class).Select(x => x.Text); }
        }

        internal IEnumerable<string> Ids
        {
            get { return Parts.Where(x => x.Kind == PartKind.Id).Select(x => x.Text); }
        }

        internal string PseudoElement
        {
            get { return FirstText(PartKind.PseudoElement); }
        }

        internal int Specificity
        {
            get
            {
                int result = HasElementName ? 1 : 0;
                foreach (Part part in Parts)
                {
                    if (part.Kind == PartKind.Id)
                    {
                        result += 10000;
                    }
                    else if (part.Kind == PartKind.PseudoElement)
                    {
                        result += 1;
                    }
                    else if (!(part.Kind == PartKind.PseudoClass && part.Text.StartsWith("where(", StringComparison.OrdinalIgnoreCase)))
                    {
                        result += 100;
                    }
                }
                return result;
            }
        }

        private bool HasElementName
        {
            get { return Name != null && Name != "*" && !Name.EndsWith("|*", StringComparison.Ordinal); }
        }

        /// <summary>
        /// The CSS form of an XML element name: the prefix separator ':' becomes '|' and a '.' is escaped,
        /// so "ns:para.x" gives "ns|para\.x".
        /// </summary>
        public static string ToXmlToCssLongName(string v)
        {
            if (v == null)
            {
                return null;
            }
            return v.Replace(".", "\\.").Replace(':', '|');
        }

        /// <summary>A name for comparing: escapes removed, "\:" taken as the prefix separator, "*|" dropped.</summary>
        internal static string NormalizeName(string name)
        {
            if (name == null)
            {
                return null;
            }
            string n = name.Replace("\\:", "|");
            if (n.StartsWith("*|", StringComparison.Ordinal))
            {
                n = n.Substring(2);
            }
            else if (n.StartsWith("|", StringComparison.Ordinal))
            {
                n = n.Substring(1);
            }
            return n.Replace("\\", string.Empty);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (Name != null)
            {
                sb.Append(Name);
            }
            foreach (Part part in Parts)
            {
                switch (part.Kind)
                {
                    case PartKind.Id:
                        sb.Append('#').Append(part.Text);
                        break;
                    case PartKind.Class:
                        sb.Append('.').Append(part.Text);
                        break;
                    case PartKind.Attribute:
                        sb.Append('[').Append(part.Text).Append(']');
                        break;
                    case PartKind.PseudoClass:
                        sb.Append(':').Append(part.Text);
                        break;
                    case PartKind.PseudoElement:
                        sb.Append(part.SingleColon ? ":" : "::").Append(part.Text);
                        break;
                }
            }
            return sb.ToString();
        }

        internal bool Matches(CssElement element)
        {
            if (HasElementName)
            {
                if (element.Name == null || !string.Equals(NormalizeName(Name), NormalizeName(element.Name), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            string pseudoElement = PseudoElement;
            if (!string.Equals(pseudoElement, element.PseudoElement, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            foreach (Part part in Parts)
            {
                switch (part.Kind)
                {
                    case PartKind.Id:
                        if (!element.HasId(part.Text))
                        {
                            return false;
                        }
                        break;
                    case PartKind.Class:
                        if (!element.HasClass(part.Text))
                        {
                            return false;
                        }
                        break;
                    case PartKind.Attribute:
                        if (!element.MatchesAttribute(part))
                        {
                            return false;
                        }
                        break;
                    case PartKind.PseudoClass:
                        if (!element.MatchesPseudoClass(part.Text))
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        private string FirstText(PartKind kind)
        {
            Part part = Parts.FirstOrDefault(x => x.Kind == kind);
            return part == null ? null : part.Text;
        }
    }
}
