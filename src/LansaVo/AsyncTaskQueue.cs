using System;
using System.Threading;
using System.Threading.Tasks;

namespace LansaVo
{
    /// <summary>
    ///   Asynchronous Queue of tasks implementation.
    /// </summary>
    public class AsyncTaskQueue<T>
    {
			private AsyncQueue<Tuple<TaskCompletionSource<T>, Func<Task<T>>>> _tasks = new AsyncQueue<Tuple<TaskCompletionSource<T>, Func<Task<T>>>>();

			/// <summary>
			/// Constructor for the <see cref="AsyncTaskQueue{T}" />.
			/// </summary>
			public AsyncTaskQueue()
			{
				// One endless loop runs queued functions one at a time in enqueue order; each
				// starts only after the previous one's task finishes.
				Task.Factory.StartNew(async () =>
				{
						while (true)
						{
								var (task, func) = await _tasks.Dequeue();

								try
								{
										var result = await func();
										task.SetResult(result);
								}
								catch (Exception e)
								{
										// A failing function faults only its caller's task, and
										// the loop continues.
										task.SetException(e);
								}
						}
				}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			}

			/// <summary>
			/// Adds a task to the queue.
			/// </summary>
			/// <param name="task">The task to be queued.</param>
			public Task<T> Enqueue(Func<Task<T>> task)
			{
				var tcs = new TaskCompletionSource<T>();

				_tasks.Enqueue(new Tuple<TaskCompletionSource<T>, Func<Task<T>>>(tcs, task));

				return tcs.Task;
			}
		}
}
