/*
 * Runs one asynchronous job at a time. Starting a new job cancels the running one and waits until
 * it has fully finished before starting. Each run owns a CancellationContext that pairs a token
 * source with a completion task. The shared field holds the newest context until that run ends.
 * CancelAsync cancels the current context and returns its completion task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.CatapultWpfKit
{
	public class AsyncTaskManager
	{
		private class CancellationContext
		{
			private readonly CancellationTokenSource _cancellationTokenSource;

			private bool _disposedCts;

			private readonly TaskCompletionSource<object> _taskCompletionSource;

			private readonly object _lock = new object();

			public CancellationToken Token => _cancellationTokenSource.Token;

			public Task CompletionTask => _taskCompletionSource.Task;

			public CancellationContext()
			{
				_cancellationTokenSource = new CancellationTokenSource();
				// Continuations run asynchronously, so code awaiting CompletionTask does not
				// resume inside SetResult while the lock is held.
				_taskCompletionSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
			}

			public void Cancel()
			{
				// The lock keeps Cancel from touching the token source after OnTaskCompletion has
				// disposed it.
				lock (_lock)
				{
					if (!_disposedCts)
					{
						_cancellationTokenSource.Cancel();
					}
				}
			}

			public void OnTaskCompletion()
			{
				lock (_lock)
				{
					if (!_disposedCts)
					{
						_disposedCts = true;
						try
						{
							_cancellationTokenSource.Dispose();
						}
						finally
						{
							_taskCompletionSource.SetResult(null);
						}
					}
				}
			}
		}

		private CancellationContext _cancellationContext;

		public async void RunAsync(Func<CancellationToken, Task> taskFactory)
		{
			CancellationContext context = new CancellationContext();
			try
			{
				CancellationContext cancellationContext = Interlocked.Exchange(ref _cancellationContext, context);
				try
				{
					if (cancellationContext != null)
					{
						cancellationContext.Cancel();
						await cancellationContext.CompletionTask;
					}
					await taskFactory(context.Token);
				}
				catch (OperationCanceledException)
				{
				}
				finally
				{
					// Clears the field only if it still holds this run's context, so a newer run
					// is not lost.
					Interlocked.CompareExchange(ref _cancellationContext, null, context);
				}
			}
			finally
			{
				context.OnTaskCompletion();
			}
		}

		public Task CancelAsync()
		{
			CancellationContext cancellationContext = Interlocked.CompareExchange(ref _cancellationContext, null, null);
			if (cancellationContext == null)
			{
				return Task.CompletedTask;
			}
			cancellationContext.Cancel();
			return cancellationContext.CompletionTask;
		}
	}
}
