using System;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Thrown when an operation cannot be carried out (for example nothing to paste).
    /// </summary>
    public class OperationAppKitException : Exception
    {
        public OperationAppKitException(string message)
            : base(message)
        {
        }
    }
}
