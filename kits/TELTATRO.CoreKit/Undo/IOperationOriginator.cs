namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The object an operation comes from (an editor or a view). The operation manager calls it
    /// around doing, redoing and undoing the operations it originated.
    /// </summary>
    public interface IOperationOriginator
    {
        void OnBeforeDoOperation(Operation op);

        void OnAfterDoOperation(Operation op);

        void OnBeforeUndoOperation(Operation op);

        void OnAfterUndoOperation(Operation op);
    }
}
