using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>A stylesheet that another one links with @import.</summary>
    public class CssStylesheetLink
    {
        internal CssStylesheetLink(IUrl link, CssStylesheet stylesheet)
        {
            Link = link;
            Stylesheet = stylesheet;
        }

        /// <summary>The absolute url of the linked file.</summary>
        public IUrl Link { get; private set; }

        public CssStylesheet Stylesheet { get; private set; }
    }

    /// <summary>A rule that applies to an element, as listed in an inheritance stack.</summary>
    public class StyleNode
    {
        internal StyleNode(CssRulesetItem ruleset, XmlNode node)
        {
            Ruleset = ruleset;
            Node = node;
        }

        public CssRulesetItem Ruleset { get; private set; }

        /// <summary>The element the rule applies to: the element asked about or one of its ancestors.</summary>
        public XmlNode Node { get; private set; }
    }

    /// <summary>The declarations that apply to an element.</summary>
    public class CssStyle
    {
        private readonly CssStyle _localStyle;

        internal CssStyle(IEnumerable<CssDeclarationItem> declarations, CssStyle localStyle)
        {
            Declarations = declarations.ToList();
            _localStyle = localStyle;
        }

        public IEnumerable<CssDeclarationItem> Declarations { get; private set; }

        /// <summary>The declarations of the element's own style attribute (this style itself if it is one).</summary>
        public CssStyle GetLocalStyle()
        {
            return _localStyle ?? this;
        }
    }

    /// <summary>
    /// The cascade over a stylesheet and the stylesheets it links with @import, for one medium: the rules of the default
    /// medium and of the medium's @media blocks apply; the more specific declaration wins, then the later one, and
    /// !important ones win over the rest. Linked stylesheets come before the stylesheet that links them.
    /// </summary>
    public class CssComputedStylesheet
    {
        private static readonly Regex ImportRegex = new Regex(@"^@import\s+(?:url\(\s*(?<q>['""]?)(?<url>.*?)\k<q>\s*\)|(?<q2>['""])(?<url2>.*?)\k<q2>)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static XmlDocument _tempDocument;

        private readonly List<CssStylesheet> _cascade = new List<CssStylesheet>();

        /// <param name="stylesheet">The stylesheet being edited; Stylesheets[0].</param>
        /// <param name="medium">The medium whose @media blocks apply; "" for the default medium only.</param>
        public CssComputedStylesheet(CssStylesheet stylesheet, string medium = "")
        {
            Stylesheet = stylesheet;
            Medium = CssMedium.NameKey(medium);
            Stylesheets = new List<CssStylesheet>();
            Links = new List<CssStylesheetLink>();
            Recompute();
        }

        public CssStylesheet Stylesheet { get; private set; }

        public string Medium { get; private set; }

        /// <summary>The stylesheet itself, then the linked stylesheets in the order they were found.</summary>
        public List<CssStylesheet> Stylesheets { get; private set; }

        /// <summary>The stylesheets linked with @import, directly or through other linked stylesheets.</summary>
        public List<CssStylesheetLink> Links { get; private set; }

        /// <summary>Reads the linked stylesheets again, for instance after one of their files changed.</summary>
        public void Recompute()
        {
            Stylesheets.Clear();
            Links.Clear();
            _cascade.Clear();
            Stylesheets.Add(Stylesheet);
            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Stylesheet.SourceUrl != null)
            {
                visited.Add(Stylesheet.SourceUrl.ToString());
            }
            AddToCascade(Stylesheet, visited);
        }

        private void AddToCascade(CssStylesheet stylesheet, HashSet<string> visited)
        {
            foreach (CssRawItem item in stylesheet.Items.OfType<CssRawItem>())
            {
                Match match = ImportRegex.Match(item.Text);
                if (!match.Success)
                {
                    continue;
                }
                string href = match.Groups["url"].Success ? match.Groups["url"].Value : match.Groups["url2"].Value;
                Url url = new Url(stylesheet.BaseUrl, href.Trim());
                if (url.IsRelative || !visited.Add(url.ToString()))
                {
                    continue;
                }
                CssStylesheet linked = new CssStylesheet();
                linked.Load(url, false);
                Links.Add(new CssStylesheetLink(url, linked));
                Stylesheets.Add(linked);
                AddToCascade(linked, visited);
            }
            _cascade.Add(stylesheet);
        }

        /// <summary>The declaration of the property that wins for the element the selector describes (e.g. "div p.note"); null if none applies.</summary>
        public CssDeclarationItem LookupDeclaration(CssSelectorItem selector, string name)
        {
            if (selector == null || !selector.IsValid || name == null)
            {
                return null;
            }
            CssDeclarationItem declaration;
            Compute(CssElement.FromSelector(selector), Medium, null, true).TryGetValue(Key(name), out declaration);
            return declaration;
        }

        /// <summary>The declarations that apply to the element: its rules, its style attribute, and the inherited properties of its ancestors.</summary>
        public CssStyle GetStyle(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                return new CssStyle(new CssDeclarationItem[0], null);
            }
            CssStyle local = new CssStyle(LocalDeclarations(element), null);
            return new CssStyle(Compute(CssElement.FromXml(element), Medium, element, true).Values, local);
        }

        /// <summary>
        /// The rules that apply to the node and to each of its ancestors: first the node's rules, most specific (then latest)
        /// first, then its parent's, and so on. <paramref name="hideEmptyRules"/> leaves out the node's rules without
        /// declarations and the ancestors' rules without inherited properties.
        /// </summary>
        public List<StyleNode> GetInheritanceStack(XmlNode node, bool hideEmptyRules)
        {
            List<StyleNode> stack = new List<StyleNode>();
            XmlNode start = node is XmlElement ? node : node == null ? null : node.ParentNode;
            for (XmlNode current = start; current is XmlElement; current = current.ParentNode)
            {
                CssElement element = CssElement.FromXml(current);
                IEnumerable<Tuple<CssRulesetItem, int, int>> matches = MatchingRules(element, Medium)
                    .OrderByDescending(x => x.Item2)
                    .ThenByDescending(x => x.Item3);
                foreach (Tuple<CssRulesetItem, int, int> match in matches)
                {
                    CssRulesetItem rule = match.Item1;
                    if (hideEmptyRules && (current == start ? rule.Declarations.Count == 0 : !rule.HasInheritedProperties))
                    {
                        continue;
                    }
                    stack.Add(new StyleNode(rule, current));
                }
            }
            return stack;
        }

        /// <summary>Adds the names of the custom properties (--name) declared in any of the stylesheets.</summary>
        public void CollectVariableNames(StringList names)
        {
            foreach (CssStylesheet stylesheet in Stylesheets)
            {
                foreach (CssDeclarationItem declaration in stylesheet.AllRules.SelectMany(x => x.Declarations))
                {
                    if (CssData.IsVariableName(declaration.Name))
                    {
                        names.AddUnique(declaration.Name);
                    }
                }
            }
        }

        /// <summary>Adds the names of the properties the rules of the medium (and of the default medium) set for the element the selector describes.</summary>
        public void CollectUsedProperties(StringList ruleNames, string medium, CssSelectorItem selector)
        {
            if (selector == null || !selector.IsValid)
            {
                return;
            }
            foreach (string name in Compute(CssElement.FromSelector(selector), CssMedium.NameKey(medium), null, false).Values.Select(x => x.Name))
            {
                ruleNames.AddUnique(name);
            }
        }

        /// <summary>An @media block of the medium in one of the linked stylesheets, other than <paramref name="media"/>; null if there is none.</summary>
        public CssMedia FindInheritedMedium(string medium, CssMedia media)
        {
            foreach (CssStylesheet stylesheet in Stylesheets.Skip(1))
            {
                CssMedia found = stylesheet.FindMedium(medium);
                if (found != null && found != media)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A new element for looking up styles, with the class and id given (null for none), appended to <paramref name="parent"/> if given.
        /// A name with a prefix ("ns:p" or "ns|p") gets a namespace of its own.
        /// </summary>
        public static XmlNode AquireTempLookupNode(string elementName, string className, string id, XmlNode parent)
        {
            XmlDocument document = parent != null ? parent.OwnerDocument ?? (XmlDocument)parent : TempDocument;
            string name = (elementName ?? "div").Replace('|', ':');
            int colon = name.IndexOf(':');
            XmlElement element = colon > 0
                ? document.CreateElement(name.Substring(0, colon), name.Substring(colon + 1), "urn:" + name.Substring(0, colon))
                : document.CreateElement(name);
            if (className != null)
            {
                element.SetAttribute("class", className);
            }
            if (id != null)
            {
                element.SetAttribute("id", id);
            }
            if (parent != null)
            {
                parent.AppendChild(element);
            }
            return element;
        }

        private static XmlDocument TempDocument
        {
            get
            {
                if (_tempDocument == null)
                {
                    _tempDocument = new XmlDocument();
                }
                return _tempDocument;
            }
        }

        private static string Key(string name)
        {
            string trimmed = name.Trim();
            return CssData.IsVariableName(trimmed) ? trimmed : trimmed.ToLowerInvariant();
        }

        /// <summary>The rules of the default medium and of the medium's @media blocks, in cascade order.</summary>
        private IEnumerable<CssRulesetItem> RulesInOrder(string medium)
        {
            foreach (CssStylesheet stylesheet in _cascade)
            {
                foreach (CssItem item in stylesheet.Items)
                {
                    CssRulesetItem rule = item as CssRulesetItem;
                    CssMedia media = item as CssMedia;
                    if (rule != null)
                    {
                        yield return rule;
                    }
                    else if (media != null && medium.Length > 0 && CssMedium.NameKey(media.MediaString) == medium)
                    {
                        foreach (CssRulesetItem mediaRule in media.Rules)
                        {
                            yield return mediaRule;
                        }
                    }
                }
            }
        }

        /// <summary>The rules that match the element, each with the specificity of its best matching selector and its place in the cascade.</summary>
        private List<Tuple<CssRulesetItem, int, int>> MatchingRules(CssElement element, string medium)
        {
            List<Tuple<CssRulesetItem, int, int>> result = new List<Tuple<CssRulesetItem, int, int>>();
            int order = 0;
            foreach (CssRulesetItem rule in RulesInOrder(medium))
            {
                order++;
                int specificity = -1;
                foreach (CssSelectorItem selector in rule.Selectors)
                {
                    if (selector.Matches(element))
                    {
                        specificity = Math.Max(specificity, selector.Specificity);
                    }
                }
                if (specificity >= 0)
                {
                    result.Add(Tuple.Create(rule, specificity, order));
                }
            }
            return result;
        }

        /// <summary>The winning declaration per property name for the element, with the inherited properties of its ancestors if <paramref name="inherit"/>.</summary>
        private Dictionary<string, CssDeclarationItem> Compute(CssElement element, string medium, XmlElement xmlElement, bool inherit)
        {
            List<Tuple<CssDeclarationItem, int, int>> candidates = new List<Tuple<CssDeclarationItem, int, int>>();
            foreach (Tuple<CssRulesetItem, int, int> match in MatchingRules(element, medium))
            {
                foreach (CssDeclarationItem declaration in match.Item1.Declarations)
                {
                    candidates.Add(Tuple.Create(declaration, match.Item2, match.Item3));
                }
            }
            if (xmlElement != null)
            {
                foreach (CssDeclarationItem declaration in LocalDeclarations(xmlElement))
                {
                    candidates.Add(Tuple.Create(declaration, int.MaxValue, int.MaxValue));
                }
            }
            Dictionary<string, CssDeclarationItem> result = new Dictionary<string, CssDeclarationItem>();
            foreach (Tuple<CssDeclarationItem, int, int> candidate in candidates.OrderBy(x => x.Item1.Important).ThenBy(x => x.Item2).ThenBy(x => x.Item3))
            {
                result[Key(candidate.Item1.Name)] = candidate.Item1;
            }
            if (inherit && element.Parent != null)
            {
                XmlElement parentElement = xmlElement == null ? null : xmlElement.ParentNode as XmlElement;
                foreach (KeyValuePair<string, CssDeclarationItem> pair in Compute(element.Parent, medium, parentElement, true))
                {
                    if (!result.ContainsKey(pair.Key) && (CssData.IsVariableName(pair.Key) || CssSchemaWrapper.IsInherited(pair.Key)))
                    {
                        result[pair.Key] = pair.Value;
                    }
                }
            }
            return result;
        }

        private static IEnumerable<CssDeclarationItem> LocalDeclarations(XmlElement element)
        {
            string style = element.GetAttribute("style");
            return string.IsNullOrWhiteSpace(style) ? new CssDeclarationItem[0] : CssReader.ReadDeclarations(style).Declarations.ToList();
        }
    }
}
