/*
 * Carries the operation that OperationManager's AfterDo event reports once it has been done and
 * recorded.
 */
using System;

namespace TELTATRO.CoreKit
{
    public class OperationEventArgs : EventArgs
    {
        public OperationEventArgs(Operation operation)
        {
            Operation = operation;
        }

        public Operation Operation { get; }
    }
}
