using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.AppKit.FindReplaceElements;
using TELTATRO.XmlKit;

namespace TELTATRO.AppKit.FindAndReplace
{
    /// <summary>
    /// Find all and replace all in a text or in the text of an XML document. A match in a document is a
    /// <see cref="FindSelection"/> whose Element is the index of the element (document order, the document
    /// element 0) whose own text holds it, and whose Start counts in that element's own text.
    /// </summary>
    public static class FindReplaceAllText
    {
        public static ICollection<FindSelection> FindAll(FindAndReplaceContext fc, string text, MicroContentEntryBuilder builder)
        {
            var found = new List<FindSelection>();
            if (!string.IsNullOrEmpty(text))
            {
                foreach (Match match in fc.Regex.Matches(text).Where(m => m.Length > 0))
                {
                    found.Add(builder.Build(fc, -1, match.Index, match.Length));
                }
            }
            return found;
        }

        public static int FindAllInXml(FindAndReplaceContext fc, XmlDocument doc, MicroContentEntryBuilder builder)
        {
            int count = 0;
            foreach (var (element, text) in OwnTexts(doc))
            {
                foreach (Match match in fc.Regex.Matches(text).Where(m => m.Length > 0))
                {
                    builder.Build(fc, element, match.Index, match.Length);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Replaces in <paramref name="doc"/> each selection that still selects a match; <paramref name="replaced"/>,
        /// when given, gets each one replaced. Returns their count.
        /// </summary>
        public static int ReplaceAllInXml(FindAndReplaceContext fc, XmlDocument doc, List<FindSelection> selections, IList<FindSelection> replaced)
        {
            int count = 0;
            if (doc?.DocumentElement == null)
            {
                return 0;
            }
            var elements = XmlNodeWrapper.Elements(doc.DocumentElement).ToList();
            foreach (FindSelection sel in selections.OrderByDescending(s => s.Element).ThenByDescending(s => s.Start))
            {
                if (sel.Element < 0 || sel.Element >= elements.Count)
                {
                    continue;
                }
                if (elements[sel.Element].LocalName == MetaTagSetModel.TagElement)
                {
                    string content = elements[sel.Element].GetAttribute("Content");
                    Match tagMatch = fc.MatchAt(content, sel.Start, sel.Length);
                    if (tagMatch != null)
                    {
                        elements[sel.Element].SetAttribute("Content", content.Substring(0, sel.Start) + fc.GetReplacement(tagMatch) + content.Substring(sel.Start + sel.Length));
                        replaced?.Add(sel);
                        count++;
                    }
                    continue;
                }
                int offset = 0;
                foreach (XmlText node in elements[sel.Element].ChildNodes.OfType<XmlText>())
                {
                    int start = sel.Start - offset;
                    offset += node.Value.Length;
                    if (start < 0 || start >= node.Value.Length)
                    {
                        continue;
                    }
                    Match match = fc.MatchAt(node.Value, start, sel.Length);
                    if (match != null)
                    {
                        node.Value = node.Value.Substring(0, start) + fc.GetReplacement(match) + node.Value.Substring(start + sel.Length);
                        replaced?.Add(sel);
                        count++;
                    }
                    break;
                }
            }
            return count;
        }

        /// <summary>Each element of <paramref name="doc"/> with its index and own text (its text children joined; a meta tag's Content).</summary>
        public static IEnumerable<(int, string)> OwnTexts(XmlDocument doc)
        {
            if (doc?.DocumentElement == null)
            {
                yield break;
            }
            int index = 0;
            foreach (XmlElement element in XmlNodeWrapper.Elements(doc.DocumentElement))
            {
                yield return (index++, element.LocalName == MetaTagSetModel.TagElement ? element.GetAttribute("Content") : string.Concat(element.ChildNodes.OfType<XmlText>().Select(t => t.Value)));
            }
        }
    }

    /// <summary>
    /// The search of an XML document (a response or meta tags) that the micro content editor uses for the
    /// regular expression search; matches as in <see cref="FindReplaceAllText"/>.
    /// </summary>
    public static class FindReplaceXmlDocument
    {
        public class ReplaceResult
        {
            public FindSelection Selection { get; set; }

            public bool HasChanges { get; set; }
        }

        public static int FindAll(XmlDocument doc, FindAndReplaceContext fc, MicroContentEntryBuilder builder)
        {
            return FindReplaceAllText.FindAllInXml(fc, doc, builder);
        }

        /// <summary>The index of the first element whose own text matches; -1 if none does (or there is no document).</summary>
        public static int FindFirst(XmlDocument doc, FindAndReplaceContext fc)
        {
            foreach (var (element, text) in FindReplaceAllText.OwnTexts(doc))
            {
                if (fc.Regex.Matches(text).Any(m => m.Length > 0))
                {
                    return element;
                }
            }
            return -1;
        }

        /// <summary>Replaces the selections in a copy of <paramref name="doc"/>, given in <paramref name="updated"/>; one result a selection.</summary>
        public static IEnumerable<ReplaceResult> ReplaceAll(XmlDocument doc, FindAndReplaceContext fc, List<FindSelection> selections, out XmlDocument updated)
        {
            updated = (XmlDocument)doc.CloneNode(true);
            var replaced = new List<FindSelection>();
            FindReplaceAllText.ReplaceAllInXml(fc, updated, selections, replaced);
            return selections.Select(s => new ReplaceResult { Selection = s, HasChanges = replaced.Contains(s) }).ToList();
        }
    }
}

namespace TELTATRO.AppKit.FindReplaceElements
{
    using TELTATRO.AppKit.FindAndReplace;

    /// <summary>
    /// Replaces, in a text, the matches that the given selections still select.
    /// </summary>
    public class SelectionSensitiveTextReplacer
    {
        public SelectionSensitiveTextReplacer(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>Replaces each selection that selects a match (last first); <paramref name="replaced"/>, when given, gets them. Returns their count.</summary>
        public int ReplaceAll(FindAndReplaceContext fc, List<FindSelection> selections, IList<FindSelection> replaced)
        {
            int count = 0;
            foreach (FindSelection sel in selections.OrderByDescending(s => s.Start))
            {
                Match match = fc.MatchAt(Text, sel.Start, sel.Length);
                if (match != null)
                {
                    Text = Text.Substring(0, sel.Start) + fc.GetReplacement(match) + Text.Substring(sel.Start + sel.Length);
                    replaced?.Add(sel);
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Decides which phrases Replace All may change: a phrase is not changed when the result would be empty
    /// or equal (case blind) to a phrase that stays or to the result of another change.
    /// </summary>
    public class ReplacePhrasesAuditor
    {
        private readonly Dictionary<string, string> _transformations = new Dictionary<string, string>();
        private readonly List<string> _immutable = new List<string>();

        public void AddTransformation(FindAndReplaceContext fc, string phrase, List<FindSelection> selections)
        {
            var replacer = new SelectionSensitiveTextReplacer(phrase);
            replacer.ReplaceAll(fc, selections, null);
            _transformations[phrase] = replacer.Text;
        }

        public void AddImmutablePhrase(string phrase)
        {
            _immutable.Add(phrase);
        }

        /// <summary>The phrases (as they were) whose change is approved.</summary>
        public IEnumerable<string> GetApprovedTransformations()
        {
            var results = _transformations.Values.Concat(_immutable).Where(p => p != null)
                .GroupBy(p => p.Trim(), StringComparer.CurrentCultureIgnoreCase).ToDictionary(g => g.Key, g => g.Count(), StringComparer.CurrentCultureIgnoreCase);
            return _transformations.Where(t => !string.IsNullOrWhiteSpace(t.Value) && results[t.Value.Trim()] == 1).Select(t => t.Key).ToList();
        }
    }
}
