/*
 * Base for named mutexes that pairs a subclass's native lock with a process-wide set of held
 * names, so a name is held at most once per process, even through separate instances. TryLock
 * takes the native lock and then claims the name, and disposing the returned handle releases both,
 * only once. The owning thread is recorded at acquisition, and release must happen on that same
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace A
{
	abstract class SystemMutex : IDisposable
	{
		Thread owner;

		protected SystemMutex(string name)
		{
			if (name == null) { throw new ArgumentNullException(); }

			this.Name = name;
		}

		public abstract void Dispose();

		protected abstract bool AcquireCore(int timeout);
		protected abstract void ReleaseCore();

		public abstract bool IsLocked { get; }
		
		/// <summary>
		/// Shared by every instance and guarded by locking the set itself.
		/// </summary>
		static HashSet<string> lockedNames = new HashSet<string>();

		public string Name { get; private set; }

		public bool TryLock(out IDisposable lockHandle)
		{
			return TryLock(Timeout.Infinite, out lockHandle);
		}

		/// <summary>
		/// An abandoned native mutex counts as acquired, so a normal lockHandle is returned and
		/// must be disposed.
		/// </summary>
		public bool TryLock(int timeout, out IDisposable lockHandle)
		{
			lockHandle = null;
			try
			{
				if (!TryAcquire(timeout)) { return false; }
			}
			catch (AbandonedMutexException) { return true; }
			lockHandle = new LockReleaser {
				Owner = this,
			};
			return true;
		}

		private bool TryAcquire(int timeout)
		{
			if (!TryAcquireNative(timeout)) { return false; }

			lock (lockedNames)
			{
				// Another instance in this process already holds the name, so the native lock just
				// taken is given back and the attempt fails without waiting.
				if (lockedNames.Contains(this.Name))
				{
					ReleaseNative();
					return false;
				}

				lockedNames.Add(this.Name);
			}

			return true;
		}

		private bool TryAcquireNative(int timeout)
		{
			try
			{
				if (!AcquireCore(timeout)) { return false; }
			}
			catch (AbandonedMutexException) { }
			catch (Exception) { return false; }

			// owner is non-null only while this instance holds the lock, so finding it set means
			// the lock is already held here.
			if (owner != null) { throw new InvalidOperationException(); }
			owner = Thread.CurrentThread;
			return true;
		}

		private void Release()
		{
			lock (lockedNames)
			{
				lockedNames.Remove(Name);
				ReleaseNative();
			}
		}

		private void ReleaseNative()
		{
			// Releasing from a thread other than the acquiring one throws; LockReleaser swallows
			// that exception.
			if (owner != Thread.CurrentThread) { throw new InvalidOperationException(); }

			ReleaseCore();

			owner = null;
		}

		sealed class LockReleaser : IDisposable
		{
			int disposed;
			internal SystemMutex Owner;

			public void Dispose()
			{
				// Only the first Dispose releases the lock; later calls return at once.
				if (Interlocked.CompareExchange(ref disposed, 1, 0) != 0) { return; }

				try
				{
					Owner.Release();
				}
				catch (Exception) { }
			}
		}

	}
}
