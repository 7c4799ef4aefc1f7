namespace TELTATRO.CoreKit
{
    /// <summary>
    /// One undoable step of an <see cref="Operation"/>. Do applies it, Undo reverts it; PostDo and
    /// PostUndo run after every change of the operation has been done or undone.
    /// </summary>
    public abstract class Change
    {
        /// <summary>
        /// The operation this change was added to.
        /// </summary>
        public Operation Operation { get; internal set; }

        /// <summary>
        /// True while the change is applied (after Do, until Undo).
        /// </summary>
        internal bool IsDone { get; set; }

        public virtual void Do()
        {
        }

        public virtual void Undo()
        {
        }

        public virtual void PostDo()
        {
        }

        public virtual void PostUndo()
        {
        }
    }
}
