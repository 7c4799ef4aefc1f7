using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Runs operations and keeps the undo and redo stacks of one owner (usually an editor).
    /// </summary>
    /// <remarks>
    /// <see cref="StartOperation"/> opens an operation. When nothing else is open it becomes the
    /// <see cref="CurrentOperation"/>, which <see cref="Operation.Run"/>, <see cref="EndOperation"/>
    /// or <see cref="DiscardOperation"/> closes. An operation started while another one is running
    /// or open joins it: its changes are done when it runs and then belong to the outer operation.
    /// An operation started during an undo or redo is applied without being recorded.
    /// </remarks>
    public class OperationManager
    {
        // Index 0 is the operation undone (or redone) first.
        private readonly List<Operation> _undoableOperations = new List<Operation>();
        private readonly List<Operation> _redoableOperations = new List<Operation>();

        public OperationManager(object owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// The owner given to the constructor; also told about operations that have no originator.
        /// </summary>
        public object Owner { get; }

        /// <summary>
        /// Raised after an operation has been done for the first time and recorded (not on redo).
        /// </summary>
        public event EventHandler<OperationEventArgs> AfterDo;

        /// <summary>
        /// The open top-level operation: started and not yet run, ended or discarded.
        /// </summary>
        public Operation CurrentOperation { get; private set; }

        /// <summary>
        /// The operation being done, undone or redone.
        /// </summary>
        public Operation RunningOperation { get; private set; }

        public Operation RunningUndoOperation { get; private set; }

        public Operation RunningRedoOperation { get; private set; }

        /// <summary>
        /// Operations that can be undone, the most recent first.
        /// </summary>
        public IReadOnlyList<Operation> UndoableOperations
        {
            get { return _undoableOperations.AsReadOnly(); }
        }

        /// <summary>
        /// Operations that can be redone, the next one to redo first.
        /// </summary>
        public IReadOnlyList<Operation> RedoableOperations
        {
            get { return _redoableOperations.AsReadOnly(); }
        }

        public bool CanUndo
        {
            get { return _undoableOperations.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redoableOperations.Count > 0; }
        }

        /// <summary>
        /// The operation the next undo reverts, or null.
        /// </summary>
        public Operation FirstUndo
        {
            get { return _undoableOperations.Count > 0 ? _undoableOperations[0] : null; }
        }

        public Operation StartOperation(string name)
        {
            var operation = new Operation(name, this);

            if (RunningUndoOperation != null || RunningRedoOperation != null)
            {
                operation.IsDetached = true;
            }
            else if (RunningOperation != null)
            {
                operation.Parent = RunningOperation;
            }
            else if (CurrentOperation != null)
            {
                operation.Parent = CurrentOperation;
            }
            else
            {
                CurrentOperation = operation;
            }

            return operation;
        }

        /// <summary>
        /// Runs the open operation: does its changes not yet done and records it.
        /// </summary>
        public void EndOperation()
        {
            CurrentOperation?.Run();
        }

        /// <summary>
        /// Closes the open operation without recording it, undoing the changes it has done.
        /// </summary>
        public void DiscardOperation()
        {
            var operation = CurrentOperation;
            if (operation == null)
            {
                return;
            }
            CurrentOperation = null;
            UndoOperation(operation, null);
        }

        public void Undo(int count)
        {
            for (var i = 0; i < count && _undoableOperations.Count > 0; i++)
            {
                var operation = _undoableOperations[0];
                _undoableOperations.RemoveAt(0);
                UndoOperation(operation, GetOriginator(operation));
                _redoableOperations.Insert(0, operation);
            }
        }

        public void Redo(int count)
        {
            for (var i = 0; i < count && _redoableOperations.Count > 0; i++)
            {
                var operation = _redoableOperations[0];
                _redoableOperations.RemoveAt(0);

                var originator = GetOriginator(operation);
                var previousRunning = RunningOperation;
                var previousRedo = RunningRedoOperation;
                RunningOperation = operation;
                RunningRedoOperation = operation;
                try
                {
                    originator?.OnBeforeDoOperation(operation);
                    operation.DoAllChanges();
                    originator?.OnAfterDoOperation(operation);
                }
                finally
                {
                    RunningOperation = previousRunning;
                    RunningRedoOperation = previousRedo;
                }

                _undoableOperations.Insert(0, operation);
            }
        }

        /// <summary>
        /// First run of an operation started by this manager (called by <see cref="Operation.Run"/>).
        /// </summary>
        internal void RunOperation(Operation operation)
        {
            var parent = operation.Parent;
            var originator = parent == null ? GetOriginator(operation) : null;
            var recorded = false;

            var previousRunning = RunningOperation;
            RunningOperation = operation;
            try
            {
                originator?.OnBeforeDoOperation(operation);
                operation.DoPendingChanges();

                if (parent != null)
                {
                    parent.TakeChangesFrom(operation);
                }
                else if (operation.HasChanges)
                {
                    _undoableOperations.Insert(0, operation);
                    _redoableOperations.Clear();
                    recorded = true;
                }

                originator?.OnAfterDoOperation(operation);
            }
            finally
            {
                RunningOperation = previousRunning;
                if (CurrentOperation == operation)
                {
                    CurrentOperation = null;
                }
            }

            if (recorded)
            {
                AfterDo?.Invoke(this, new OperationEventArgs(operation));
            }
        }

        /// <summary>
        /// Does a change added to an operation that runs each change or has already run.
        /// </summary>
        internal void RunChangeNow(Operation operation, Change change)
        {
            var previousRunning = RunningOperation;
            RunningOperation = operation;
            try
            {
                Operation.DoChanges(new List<Change> { change });
            }
            finally
            {
                RunningOperation = previousRunning;
            }
        }

        /// <summary>
        /// Undoes the changes the operation has done, as the running undo operation, telling the originator (if any).
        /// </summary>
        private void UndoOperation(Operation operation, IOperationOriginator originator)
        {
            var previousRunning = RunningOperation;
            var previousUndo = RunningUndoOperation;
            RunningOperation = operation;
            RunningUndoOperation = operation;
            try
            {
                originator?.OnBeforeUndoOperation(operation);
                operation.UndoDoneChanges();
                originator?.OnAfterUndoOperation(operation);
            }
            finally
            {
                RunningOperation = previousRunning;
                RunningUndoOperation = previousUndo;
            }
        }

        private IOperationOriginator GetOriginator(Operation operation)
        {
            return operation.Originator ?? Owner as IOperationOriginator;
        }
    }
}
