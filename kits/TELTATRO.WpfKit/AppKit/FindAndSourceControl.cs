namespace TELTATRO.AppKit
{
    /// <summary>
    /// A view that the find and replace tool can search (the search members belong to the find
    /// and replace kit, which is not written yet).
    /// </summary>
    public interface IFindAndReplaceable
    {
    }

    /// <summary>
    /// A match of find and replace: Length characters from Start in the Element-th element.
    /// A url opened with a FindSelection as its Tag selects the match.
    /// </summary>
    public class FindSelection
    {
        public int Element { get; set; }

        public int Start { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// The nodes the match lies in, as the searched view gives them.
        /// </summary>
        public object NodeRange { get; set; }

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
