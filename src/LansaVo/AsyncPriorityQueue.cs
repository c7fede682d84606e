using System;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LansaVo
{
	/// <summary>
	/// Priority Asynchronous Queue implementation.
	/// </summary>
	// ReSharper disable once UnusedType.Global
	public class AsyncPriorityQueue<T> : IEnumerable<T>
	{
		/// <summary>
		/// A Dequeue or Peek that found the queue empty and waits for the next Enqueue.
		/// </summary>
		private class ActionQueueItem
		{
			public TaskCompletionSource<T> TaskCompletionSource;
			public bool IsDequeue;
			public bool IsPeek;
		}

		private readonly bool _lowerIsHigherPriority;
		private readonly Dictionary<T, int> _priorityDictionary = new Dictionary<T, int>();
		private readonly LinkedList<T> _linkedList;
		private readonly Queue<ActionQueueItem> _actionQueueItemQueue = new Queue<ActionQueueItem>();
		private readonly object _lock = new object();

		/// <summary>
		/// Returns the number of elements in the queue.
		/// </summary>
		public int Count
		{
			get
			{
				lock (_lock)
				{
					return _linkedList.Count;
				}
			}
		}

		/// <summary>
		/// Constructor for the <see cref="AsyncPriorityQueue{T}" />.
		/// </summary>
		/// <param name="lowerIsHigherPriority">Priority flag: when true, lower values are considered higher priorities.</param>
		public AsyncPriorityQueue(bool lowerIsHigherPriority = false)
		{
			_lowerIsHigherPriority = lowerIsHigherPriority;
			_linkedList = new LinkedList<T>();
		}

		/// <summary>
		/// Removes all items from the queue.
		/// </summary>
		public void Clear()
		{
			// Waiting Dequeue and Peek tasks are not cancelled here and remain pending.
			lock (_lock)
			{
				_priorityDictionary.Clear();
				_linkedList.Clear();
			}
		}

		/// <summary>
		/// Removes the item at the head of the queue, and returns it.
		/// Asynchronous implementation (<seealso cref="System.Threading.Tasks.Task" />).
		/// </summary>
		public Task<T> Dequeue()
		{
			lock (_lock)
			{
				var tsc = new TaskCompletionSource<T>();

				if (_linkedList.Count > 0)
				{
					var firstItem = _linkedList.First.Value;
					_linkedList.RemoveFirst();
					// an item enqueued twice keeps its priority until its last copy leaves
					if (!_linkedList.Contains(firstItem)) _priorityDictionary.Remove(firstItem);
					tsc.SetResult(firstItem);
				}
				else
				{
					// The returned task stays incomplete until a later Enqueue supplies an item.
					_actionQueueItemQueue.Enqueue(new ActionQueueItem { TaskCompletionSource = tsc, IsDequeue = true });
				}

				return tsc.Task;
			}
		}

		/// <summary>
		/// Add an item to the queue at the specified priority (higher is first).
		/// </summary>
		/// <param name="item">The item to be enqueued.</param>
		/// <param name="priority">The priority of the item.</param>
		public void Enqueue(T item, int priority)
		{
			lock (_lock)
			{
				if (_actionQueueItemQueue.Count > 0)
				{
					// Waiting Peek and Dequeue calls are served before the item is stored; when a
					// Dequeue was waiting, the item goes to it and never enters the list.
					if (FlushActionQueueItemQueue(item))
						return;
				}

				// Priority is keyed by the item itself, so enqueueing an equal item again changes
				// the priority recorded for every copy.
				_priorityDictionary[item] = priority;

				var linkedListNode = _linkedList.Last;

				// Scanning from the tail and inserting after the first node that is not lower in
				// rank keeps equal priorities in arrival order: with priorities 5, 3, 3, a new 3
				// lands after the last 3 and a new 9 lands first.
				while (linkedListNode != null)
				{
					var nodePriority = _priorityDictionary[linkedListNode.Value];

					if (!_lowerIsHigherPriority && nodePriority >= priority)
					{
						_linkedList.AddAfter(linkedListNode, item);
						return;
					}

					if (_lowerIsHigherPriority && nodePriority <= priority)
					{
						_linkedList.AddAfter(linkedListNode, item);
						return;
					}

					linkedListNode = linkedListNode.Previous;
				}

				_linkedList.AddFirst(item);
			}
		}

		private bool FlushActionQueueItemQueue(T item)
		{
			var taskCompletionSources = new Queue<TaskCompletionSource<T>>();
			var addedToQueue = false;

			lock (_lock)
			{
				while (_actionQueueItemQueue.Count > 0)
				{
					var actionQueueItem = _actionQueueItemQueue.Dequeue();
					taskCompletionSources.Enqueue(actionQueueItem.TaskCompletionSource);

					// A waiting Peek receives the item without consuming it, so the scan
					// continues; the first waiting Dequeue takes the item and stops the scan.
					if (actionQueueItem.IsPeek) continue;

					addedToQueue = true;
					break;
				}
			}

			while (taskCompletionSources.Count > 0)
				taskCompletionSources.Dequeue().SetResult(item);

			return addedToQueue;
		}

		/// <summary>
		/// Enqueues the items of a Json string (<seealso cref="SingleRequestToJson" />).
		/// </summary>
		public void SingleRequestFromJson(string json)
		{
			lock (_lock)
			{
				var obj = JObject.Parse(json);

				foreach (var item in obj)
				{
					// Each property name must parse as an integer and is used as the priority.
					var priority = int.Parse(item.Key);
					var itemObj = (JObject)item.Value;
					var type = Type.GetType((itemObj.GetValue("__type")).ToString());

					var o = (T)JsonConvert.DeserializeObject(itemObj.ToString(), type);

					Enqueue(o, priority);
				}
			}
		}

		/// <summary>
		/// Returns the number of elements in the queue with the specified priority.
		/// </summary>
		public int GetCountWithPriority(int priority)
		{
			var i = 0;

			lock (_lock)
			{
				// Counts distinct items, so an item enqueued twice is counted once.
				foreach (var item in _priorityDictionary)
				{
					if (item.Value == priority)
					{
						i++;
					}
				}
			}

			return i;
		}

		/// <summary>
		/// Returns an instance of IEnumerator.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			lock (_lock)
			{
				// Enumerates a snapshot, so later changes to the queue do not affect an
				// enumeration in progress.
				return new List<T>(_linkedList).GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (_lock)
			{
				return new List<T>(_linkedList).GetEnumerator();
			}
		}

		/// <summary>
		/// Returns the priority of the specified item.
		/// </summary>
		/// <param name="item">The item to find the priority for.</param>
		/// <returns>The priority of the item.</returns>
		public int GetPriority(T item)
		{
			// The dictionary indexer throws KeyNotFoundException for an item not in the queue.
			return _priorityDictionary[item];
		}

		/// <summary>
		/// Moves item after target in the queue.
		/// </summary>
		/// <param name="item">The item to move.</param>
		/// <param name="target">The item after which to move the item.</param>
		// ReSharper disable once UnusedMember.Global
		public void MoveAfter(T item, T target)
		{
			// Both items must be in the queue, or this lookup throws before anything is moved.
			if (GetPriority(item) != GetPriority(target))
			{
				throw new Exception("Only items of the same priority can be moved.");
			}

			lock (_lock)
			{
				if (!_linkedList.Remove(item))
				{
					return;
				}

				var linkedListNode = _linkedList.Find(target);

				if (linkedListNode == null)
				{
					return;
				}

				_linkedList.AddAfter(linkedListNode, item);
			}
		}

		/// <summary>
		/// Returns (but does not remove) an item from the head of the queue.
		/// Asynchronous implementation (<see cref="System.Threading.Tasks.Task"/>).
		/// </summary>
		public Task<T> Peek()
		{
			lock (_lock)
			{
				var tsc = new TaskCompletionSource<T>();

				if (_linkedList.Count > 0)
				{
					tsc.SetResult(_linkedList.First.Value);
				}
				else
				{
					_actionQueueItemQueue.Enqueue(new ActionQueueItem { TaskCompletionSource = tsc, IsPeek = true });
				}

				return tsc.Task;
			}
		}

		/// <summary>
		/// Removes a specified item from the queue.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <returns>True if item was successfully removed from the queue.</returns>
		public bool Remove(T item)
		{
			lock (_lock)
			{
				// Only the first occurrence is removed; the priority stays while other copies
				// remain.
				var removed = _linkedList.Remove(item);
				if (!_linkedList.Contains(item)) _priorityDictionary.Remove(item);
				return removed;
			}
		}

		/// <summary>
		/// String representation of a single item in Json format (see <seealso cref="SingleRequestFromJson" />).
		/// </summary>
		public string SingleRequestToJson(T item)
		{
			lock (_lock)
			{
				JObject jObject = new JObject();
				JObject itemJObject = JObject.FromObject(item);
				itemJObject.AddFirst(new JProperty("__type", item.GetType().AssemblyQualifiedName));

				// The item is always written under key "1", so reading it back enqueues it at
				// priority 1.
				jObject["1"] = itemJObject;

				return jObject.ToString(Formatting.None);
			}
		}
	}
}
