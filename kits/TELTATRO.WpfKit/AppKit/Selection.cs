namespace TELTATRO.AppKit
{
    /// <summary>What an editor's view selects after a reload: a path or node in the document, given as an object.</summary>
    public class Selection
    {
        public Selection(object target)
        {
            Target = target;
        }

        public object Target { get; private set; }
    }
}
