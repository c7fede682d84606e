using System.Collections.Generic;
using System.Threading.Tasks;

namespace LansaVo
{
	/// <summary>
	/// Class that allows to lock an asynchronous operation independently of the caller if desired.
	/// UnlockDelay can be set in milliseconds (1000 = 1 second) if needed.
	/// </summary>
	public class AsyncLock
	{
		public int UnlockDelay;

		private bool _locked;

		private static readonly Task<bool> UnlockedTask = System.Threading.Tasks.Task.FromResult(false);

		private readonly Queue<TaskCompletionSource<bool>> _awaiters = new Queue<TaskCompletionSource<bool>>();

		/// <summary>
		/// Initializes new instance of the <see cref="AsyncLock" /> with the specified value for <see cref="Locked" />
		/// </summary>
		/// <param name="locked">Value for <see cref="Locked" /></param>
		public AsyncLock(bool locked = false)
		{
			Locked = locked;
		}

		public AsyncLock(int unlockDelay)
		{
			UnlockDelay = unlockDelay;
		}

		/// <summary>
		/// Set true to hold back the awaiters of <see cref="Task" />, and set false to release them.
		/// </summary>
		public bool Locked
		{
			get => _locked;
			set
			{
				_locked = value;
				if (!_locked)
				{
					Unlock();
				}
			}
		}

		/// <summary>
		/// Task that completes once the lock is released.
		/// </summary>
		public Task<bool> Task
		{
			get
			{
				if (!_locked)
				{
					// The shared completed task yields false, while awaiters released by Unlock
					// get true, so the result shows whether the caller waited.
					return UnlockedTask;
				}
				var tsc = new TaskCompletionSource<bool>();
				_awaiters.Enqueue(tsc);
				return tsc.Task;
			}
		}

		/// <summary>
		/// Async void, so with a delay the Locked setter returns before awaiters are released.
		/// </summary>
		private async void Unlock()
		{
			if (UnlockDelay > 0)
			{
				await System.Threading.Tasks.Task.Delay(UnlockDelay);
			}

			// Re-checked after the delay: if Locked was set true again meanwhile, queued awaiters
			// keep waiting for the next release.
			if (_locked)
			{
				return;
			}

			while (_awaiters.Count > 0)
			{
				_awaiters.Dequeue().SetResult(true);
			}
		}
	}
}
