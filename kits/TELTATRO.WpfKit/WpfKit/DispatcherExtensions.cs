using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TELTATRO.WpfKit.Utilities
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action on the dispatcher's thread: at once when the caller is on it (the task
        /// returned is then complete), otherwise queued through InvokeAsync (the task completes when
        /// it has run).
        /// </summary>
        public static Task InvokeWithAccess(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(action).Task;
        }
    }
}
