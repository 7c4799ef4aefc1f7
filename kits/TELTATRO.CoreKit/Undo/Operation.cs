using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A named group of changes that is done, undone and redone as one step.
    /// </summary>
    /// <remarks>
    /// Changes added before <see cref="Run"/> wait for it; once Run has started, or while
    /// <see cref="RunEachChange"/> is set, a change added is done at once and still belongs to the
    /// operation for undo and redo.
    /// </remarks>
    public class Operation
    {
        private readonly List<Change> _changes = new List<Change>();
        private bool _hasRun;

        internal Operation(string name, OperationManager operationManager)
        {
            Name = name;
            OperationManager = operationManager;
            FullReload = true;
        }

        public string Name { get; set; }

        /// <summary>
        /// The manager that started the operation; null for an operation of a view model that has none.
        /// </summary>
        public OperationManager OperationManager { get; }

        public IOperationOriginator Originator { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// What to select after the operation is done or redone (a path, a node, a selection).
        /// </summary>
        public object SelectionAfterDo { get; set; }

        /// <summary>
        /// What to select after the operation is undone.
        /// </summary>
        public object SelectionAfterUndo { get; set; }

        /// <summary>
        /// The selection the operation applies to, restored before it is redone or undone.
        /// </summary>
        public Tuple<int, int> OperationSelection { get; set; }

        /// <summary>
        /// Whether the editor reloads everything after the operation (true by default).
        /// </summary>
        public bool FullReload { get; set; }

        /// <summary>
        /// When true, each change is done as soon as it is added.
        /// </summary>
        public bool RunEachChange { get; set; }

        /// <summary>
        /// The operation this one joins when it runs (the running or open operation it was started in).
        /// </summary>
        internal Operation Parent { get; set; }

        /// <summary>
        /// True for an operation started while the manager undoes or redoes: it is applied, not recorded.
        /// </summary>
        internal bool IsDetached { get; set; }

        internal bool HasChanges
        {
            get { return _changes.Count > 0; }
        }

        public void AddChange(Change change)
        {
            change.Operation = this;
            _changes.Add(change);

            if (_hasRun || RunEachChange)
            {
                if (OperationManager == null || IsDetached)
                {
                    DoChanges(new List<Change> { change });
                }
                else
                {
                    OperationManager.RunChangeNow(this, change);
                }
            }
        }

        /// <summary>
        /// Does every change not yet done, then records the operation for undo (or, when it was
        /// started inside another operation, hands its changes to that one). Runs once.
        /// </summary>
        public void Run()
        {
            if (_hasRun)
            {
                return;
            }
            _hasRun = true;

            if (OperationManager == null || IsDetached)
            {
                DoPendingChanges();
            }
            else
            {
                OperationManager.RunOperation(this);
            }
        }

        internal void DoPendingChanges()
        {
            DoChanges(_changes.Where(change => !change.IsDone).ToList());
        }

        internal void DoAllChanges()
        {
            DoChanges(_changes.ToList());
        }

        internal void UndoDoneChanges()
        {
            var done = _changes.Where(change => change.IsDone).Reverse().ToList();
            foreach (var change in done)
            {
                change.Undo();
                change.IsDone = false;
            }
            foreach (var change in done)
            {
                change.PostUndo();
            }
        }

        internal void TakeChangesFrom(Operation operation)
        {
            _changes.AddRange(operation._changes);
        }

        /// <summary>
        /// Does the changes in order, then calls their PostDo.
        /// </summary>
        internal static void DoChanges(List<Change> changes)
        {
            foreach (var change in changes)
            {
                change.Do();
                change.IsDone = true;
            }
            foreach (var change in changes)
            {
                change.PostDo();
            }
        }
    }
}
