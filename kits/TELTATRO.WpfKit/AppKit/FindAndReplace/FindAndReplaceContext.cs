using System.Collections.Generic;
using System.Text.RegularExpressions;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit.FindAndReplace
{
    public enum FindAndReplaceType
    {
        /// <summary>The find text is matched as it is written.</summary>
        PlainText,

        /// <summary>The find text is a regular expression; the replacement may name its groups ($1).</summary>
        RegularExpression
    }

    /// <summary>
    /// One search of the Find and Replace tool: what to find, what to put in its place, and the matches
    /// that Find All collected. <see cref="Version"/> changes when the editors' find state must start over.
    /// </summary>
    public class FindAndReplaceContext
    {
        private Regex _regex;

        public FindAndReplaceContext(string findText, bool regularExpression)
        {
            FindText = findText ?? string.Empty;
            Type = regularExpression ? FindAndReplaceType.RegularExpression : FindAndReplaceType.PlainText;
        }

        public string FindText { get; }

        public FindAndReplaceType Type { get; }

        public string ReplaceText { get; set; } = string.Empty;

        public bool MatchCase { get; set; }

        /// <summary>Search in the project's files rather than in the open editor.</summary>
        public bool FullTextSearch { get; set; }

        public uint Version { get; private set; }

        /// <summary>The matches Find All collected, each with a Tag telling where it lies.</summary>
        public List<FindSelection> Found { get; } = new List<FindSelection>();

        /// <summary>The find text as a regular expression (escaped for plain text); case blind unless <see cref="MatchCase"/>.</summary>
        public Regex Regex
        {
            get
            {
                if (_regex == null)
                {
                    string pattern = Type == FindAndReplaceType.RegularExpression ? FindText : Regex.Escape(FindText);
                    _regex = new Regex(pattern, MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                }
                return _regex;
            }
        }

        public void ChangeEditorsVersion()
        {
            Version++;
        }

        /// <summary>The text that replaces <paramref name="match"/>.</summary>
        public string GetReplacement(Match match)
        {
            return Type == FindAndReplaceType.RegularExpression ? match.Result(ReplaceText) : ReplaceText;
        }

        /// <summary>The match of the find text that covers exactly <paramref name="length"/> characters from <paramref name="start"/> of <paramref name="text"/>; null if there is none.</summary>
        public Match MatchAt(string text, int start, int length)
        {
            if (text == null || start < 0 || start + length > text.Length)
            {
                return null;
            }
            Match match = Regex.Match(text, start);
            return match.Success && match.Index == start && match.Length == length ? match : null;
        }
    }

    /// <summary>
    /// Where a match of the micro content editor lies: in a phrase, in the meta tags of a micro content or
    /// of the file, or (none of the flags) in a response. <see cref="Phrase"/> is the main or alternative
    /// phrase it belongs to.
    /// </summary>
    public class FindSelectionMicroContentInfo
    {
        public IUrl Url { get; set; }

        public string Title { get; set; }

        public string Phrase { get; set; }

        public bool PartOfPhrase { get; set; }

        public bool PartOfMetaTags { get; set; }

        public bool FileMetaTags { get; set; }
    }

    /// <summary>
    /// Finds the matches of a text one after the other, from a selection forward or backward, and replaces the selected one.
    /// </summary>
    public class SequentialTextFinder
    {
        /// <summary>The text after the last replacement.</summary>
        public string Text { get; private set; }

        public FindSelection LastFoundSelection { get; private set; }

        /// <summary>
        /// The next match after <paramref name="sel"/> (or the previous one before it) in <paramref name="text"/>;
        /// the first search backward starts at the end. Null when there is none.
        /// </summary>
        public FindSelection Find(FindAndReplaceContext fc, string text, FindSelection sel, bool previous)
        {
            Text = text;
            Match found = null;
            if (text != null)
            {
                int start = sel?.Start ?? 0;
                foreach (Match match in fc.Regex.Matches(text))
                {
                    if (match.Length == 0)
                    {
                        continue;
                    }
                    if (!previous && match.Index >= start + (sel?.Length ?? 0))
                    {
                        found = match;
                        break;
                    }
                    if (previous && (LastFoundSelection == null || match.Index + match.Length <= start))
                    {
                        found = match;
                    }
                }
            }
            LastFoundSelection = found == null ? null : new FindSelection { Start = found.Index, Length = found.Length };
            return LastFoundSelection;
        }

        /// <summary>Replaces the match that <paramref name="sel"/> selects; the selection of the replacement, or null when <paramref name="sel"/> is no match.</summary>
        public FindSelection Replace(FindAndReplaceContext fc, string text, FindSelection sel)
        {
            Match match = sel == null ? null : fc.MatchAt(text, sel.Start, sel.Length);
            if (match == null)
            {
                return null;
            }
            string replacement = fc.GetReplacement(match);
            Text = text.Substring(0, match.Index) + replacement + text.Substring(match.Index + match.Length);
            LastFoundSelection = new FindSelection { Start = match.Index, Length = replacement.Length };
            return LastFoundSelection;
        }

        public static bool Matches(FindAndReplaceContext fc, string text, FindSelection sel)
        {
            return sel != null && sel.Length > 0 && fc.MatchAt(text, sel.Start, sel.Length) != null;
        }
    }
}

namespace TELTATRO.AppKit.FindAndReplace
{
    /// <summary>
    /// The shell's Find and Replace state (kept by the primary editor): the view it searches and the context
    /// of that search, which goes on from its last match until the search or the view changes.
    /// </summary>
    public class FindReplaceController
    {
        public IFindAndReplaceable CurrentInFilesController { get; private set; }

        public FindAndReplaceContext Context { get; private set; }

        /// <summary>The context of the search of <paramref name="target"/>; a new one from <paramref name="create"/> when the target or the search changed.</summary>
        public FindAndReplaceContext GetContext(IFindAndReplaceable target, System.Func<FindAndReplaceContext> create, bool searchChanged)
        {
            if (target != CurrentInFilesController || Context == null || searchChanged)
            {
                CurrentInFilesController = target;
                Context = create();
            }
            return Context;
        }

        /// <summary>Forgets the search of <paramref name="target"/> (an editor that closes).</summary>
        public void ResetCurrentInFilesController(IFindAndReplaceable target)
        {
            if (CurrentInFilesController == target)
            {
                CurrentInFilesController = null;
                Context = null;
            }
        }
    }
}
