using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LansaVo
{
	/// <summary>
	/// Asynchronous Queue generic implementation.
	/// </summary>
	// ReSharper disable once UnusedType.Global
	public class AsyncQueue<T> : IEnumerable<T>
	{
		/// <summary>
		/// Each pending request waits on its own completion source. IsDequeue marks a waiter that
		/// consumes the next item, and IsPeek marks one that only observes it.
		/// </summary>
		private class ActionQueueItem
		{
			public TaskCompletionSource<T> TaskCompletionSource;
			public bool IsDequeue;
			public bool IsPeek;
		}

		private readonly LinkedList<T> _linkedList;
		private readonly Queue<ActionQueueItem> _actionQueueItemQueue = new Queue<ActionQueueItem>();
		private readonly object _lock = new object();

		/// <summary>
		/// Returns the number of elements in the queue.
		/// </summary>
		public int Count => _linkedList.Count;

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncQueue{T}" />.
		/// </summary>
		public AsyncQueue()
		{
			_linkedList = new LinkedList<T>();
		}

		/// <summary>
		/// Constructor for the <see cref="AsyncQueue{T}" />.
		/// </summary>
		/// <param name="collection">An enumerable list of type T to initialize the queue.</param>
		public AsyncQueue(IEnumerable<T> collection)
		{
			_linkedList = new LinkedList<T>(collection);
		}

		/// <summary>
		/// Removes all items from the queue.
		/// </summary>
		public void Clear()
		{
			_linkedList.Clear();
		}

		/// <summary>
		/// Removes the item at the head of the queue, and returns it.
		/// Asynchronous implementation (<seealso cref="System.Threading.Tasks.Task" />).
		/// </summary>
		public Task<T> Dequeue()
		{
			var tsc = new TaskCompletionSource<T>();

			lock (_lock)
			{
				if (_linkedList.Count > 0)
				{
					var firstItem = _linkedList.First.Value;
					_linkedList.RemoveFirst();
					tsc.SetResult(firstItem);
				}
				else
				{
					// With nothing stored, the returned task stays pending until a later Enqueue
					// completes it. Waiters are served in the order they arrived.
					_actionQueueItemQueue.Enqueue(new ActionQueueItem { TaskCompletionSource = tsc, IsDequeue = true });
				}
			}

			return tsc.Task;
		}

		/// <summary>
		/// Adds an item to the queue.
		/// </summary>
		/// <param name="item">The item to be added to the queue.</param>
		public void Enqueue(T item)
		{
			lock (_lock)
			{
				// Pending waiters are completed in arrival order with the new item. Peek waiters
				// all receive it and the loop goes on; the first dequeue waiter takes it, and the
				// method returns without storing it.
				while (_actionQueueItemQueue.Count > 0)
				{
					var actionQueueItem = _actionQueueItemQueue.Dequeue();
					actionQueueItem.TaskCompletionSource.SetResult(item);

					if (actionQueueItem.IsDequeue) return;
				}

				// Reached only when no dequeue waiter claimed the item.
				_linkedList.AddLast(item);
			}
		}

		/// <summary>
		/// Returns (but does not remove) the item at the head of the queue.
		/// Asynchronous implementation (<see cref="System.Threading.Tasks.Task"/>).
		/// </summary>
		public Task<T> Peek()
		{
			var tsc = new TaskCompletionSource<T>();

			if (_linkedList.Count > 0)
				tsc.SetResult(_linkedList.First.Value);
			else
				_actionQueueItemQueue.Enqueue(new ActionQueueItem { TaskCompletionSource = tsc, IsPeek = true });

			return tsc.Task;
		}

		/// <summary>
		/// Removes a specified object from the queue.
		/// </summary>
		/// <param name="item">The object to remove.</param>
		/// <returns>True if the object was successfully removed from the queue.</returns>
		public bool Remove(T item)
		{
			return _linkedList.Remove(item);
		}

		/// <summary>
		/// Returns an instance of <see cref="IEnumerator"/>.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return _linkedList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _linkedList.GetEnumerator();
		}
	}
}
