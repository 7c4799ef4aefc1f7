// Part of the topic editor stand-in: its Find and Replace over the text of the document it shows, the matches
// numbered as AppKit.FindAndReplace numbers them (element in document order, offset in the element's own text).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlTextKit
{
    public class XmlDocumentFinder : IFindAndReplaceable
    {
        private readonly XmlEditorKit.XmlEditor _editor;
        private FindSelection _current;

        public XmlDocumentFinder(XmlEditorKit.XmlEditor editor)
        {
            _editor = editor;
        }

        private BoxView View => _editor.TextControl.BoxView;

        private XmlDocument Document => View.CurrentXmlDocument ?? _editor.TextControl.BoxDocument?.XmlDocument;

        public IUrl FindUrl => _editor.CurrentUrl;

        public bool SupportsReplace => !_editor.ReadOnly;

        public FindSelection GetCurrentFindSelection() => _current;

        public FindSelection Find(FindAndReplaceContext fc) => Step(fc, false);

        public FindSelection FindPrevious(FindAndReplaceContext fc) => Step(fc, true);

        public void Replace(FindAndReplaceContext fc)
        {
            if (_current != null && Matches(fc, _current))
            {
                ReplaceAll(fc, new[] { _current });
            }
        }

        /// <summary>Adds the matches, tagged with the micro content the view shows (if any), to the context.</summary>
        public int FindAll(FindAndReplaceContext fc)
        {
            return FindReplaceAllText.FindAllInXml(fc, Document, new MicroContentXmlTextEntryBuilder(FindUrl, fc, View.MicroContentTitle, View.MicroContentPhrase));
        }

        /// <summary>Replaces the matches as one undoable operation.</summary>
        public int ReplaceAll(FindAndReplaceContext fc, IReadOnlyList<FindSelection> occurrences)
        {
            XmlDocument document = Document;
            if (document == null || !SupportsReplace)
            {
                return 0;
            }
            var texts = document.SelectNodes("//text() | //*[local-name()='MetaTag']/@Content").Cast<XmlNode>().Where(t => t is XmlText || t is XmlAttribute).Select(t => (t, t.Value)).ToList();
            int count = FindReplaceAllText.ReplaceAllInXml(fc, document, occurrences.ToList(), null);
            Operation op = View.StartOperation("Replace", false);
            foreach (var (node, old) in texts.Where(t => t.t.Value != t.Value))
            {
                op.AddChange(new TextValueChange(node, old, node.Value));
            }
            op.Run();
            return count;
        }

        public bool Matches(FindAndReplaceContext fc, FindSelection sel)
        {
            var texts = FindReplaceAllText.OwnTexts(Document).ToList();
            return sel != null && sel.Element >= 0 && sel.Element < texts.Count && fc.MatchAt(texts[sel.Element].Item2, sel.Start, sel.Length) != null;
        }

        public bool OpenForFullTextSearch(FindAndReplaceContext fc) => false;

        public void SetStartFindSelection()
        {
            _current = null;
        }

        // The next (or previous) match from the current one; the element it lies in gets selected.
        private FindSelection Step(FindAndReplaceContext fc, bool previous)
        {
            var matches = FindReplaceAllText.OwnTexts(Document)
                .SelectMany(t => fc.Regex.Matches(t.Item2).Where(m => m.Length > 0).Select(m => new FindSelection { Element = t.Item1, Start = m.Index, Length = m.Length }))
                .ToList();
            int Compare(FindSelection a) => _current == null ? (previous ? -1 : 1) : a.Element != _current.Element ? a.Element.CompareTo(_current.Element) : a.Start.CompareTo(_current.Start);
            _current = previous ? matches.LastOrDefault(m => Compare(m) < 0) : matches.FirstOrDefault(m => Compare(m) > 0);
            if (_current != null)
            {
                View.Select((XmlElement)XmlDocumentWrapper.GetElementAt(Document, _current.Element, true));
            }
            return _current;
        }

        private class TextValueChange : Change
        {
            private readonly XmlNode _node;
            private readonly string _old;
            private readonly string _new;

            public TextValueChange(XmlNode node, string oldValue, string newValue)
            {
                _node = node;
                _old = oldValue;
                _new = newValue;
            }

            public override void Do() => _node.Value = _new;

            public override void Undo() => _node.Value = _old;
        }
    }
}
