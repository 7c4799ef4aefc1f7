using System.Collections.Generic;

using TELTATRO.AppKit.FindAndReplace;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// A view that the shell's Find and Replace searches: it finds the next or previous match from its
    /// current selection, replaces the selected match, and finds or replaces all matches at once.
    /// </summary>
    public interface IFindAndReplaceable
    {
        /// <summary>The url the matches lie in.</summary>
        IUrl FindUrl { get; }

        bool SupportsReplace { get; }

        FindSelection GetCurrentFindSelection();

        FindSelection Find(FindAndReplaceContext fc);

        FindSelection FindPrevious(FindAndReplaceContext fc);

        /// <summary>Replaces the current match, if the selection is one.</summary>
        void Replace(FindAndReplaceContext fc);

        /// <summary>Adds every match to the context's <see cref="FindAndReplaceContext.Found"/> and returns their count.</summary>
        int FindAll(FindAndReplaceContext fc);

        /// <summary>Replaces the given matches (found by <see cref="FindAll"/>) as one undoable step; returns how many were replaced.</summary>
        int ReplaceAll(FindAndReplaceContext fc, IReadOnlyList<FindSelection> occurrences);

        bool Matches(FindAndReplaceContext fc, FindSelection sel);

        bool OpenForFullTextSearch(FindAndReplaceContext fc);

        void SetStartFindSelection();
    }

    /// <summary>
    /// A match of find and replace: Length characters from Start in the Element-th element.
    /// A url opened with a FindSelection as its Tag selects the match.
    /// </summary>
    public class FindSelection
    {
        public int Element { get; set; } = -1;

        public int Start { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// The nodes the match lies in, as the searched view gives them.
        /// </summary>
        public XmlNodeRange NodeRange { get; set; }

        /// <summary>
        /// What the searched view keeps with the match.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// What a save does to a file under source control.
    /// </summary>
    public enum CheckOutAction
    {
        NoCheckOut,
        CheckOut
    }

    /// <summary>
    /// The answer to a question asked for one or more files.
    /// </summary>
    public enum DialogAllResult
    {
        Yes,
        No,
        Cancel
    }
}
