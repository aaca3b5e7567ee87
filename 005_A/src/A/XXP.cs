/*
 * Base for a named lock that subclasses back with a real wait (VN) and release (ZN). It adds two
 * checks: the thread that acquired the lock is recorded and must be the one that releases it, and
 * a set of names shared by all instances stops one name from being held twice in this process,
 * even through different instances. BN hands out an IDisposable that releases the lock once.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace A
{
	internal abstract class XXP : IDisposable
	{
		/// <summary>
		/// Static, so it is shared by every instance; all access locks on the set itself.
		/// </summary>
		private static HashSet<string> heldNames = new HashSet<string>();

		protected XXP(string name)
		{
			if (name == null)
				throw new ArgumentNullException();
			SetName(name);
		}

		public bool BN(out IDisposable releaser)
		{
			return BN(DSP.ON(4020), out releaser);
		}

		/// <summary>
		/// On success, releaser is the only way to release the lock; on failure it stays null.
		/// </summary>
		public bool BN(int timeout, out IDisposable releaser)
		{
			releaser = null;
			try
			{
				if (!TryAcquire(timeout))
					return DSP.ON(4024) != 0;
			}
			catch (AbandonedMutexException)
			{
				return DSP.ON(4028) != 0;
			}
			Releaser handle = new Releaser();
			handle.Owner = this;
			releaser = handle;
			return DSP.ON(4032) != 0;
		}

		/// <summary>
		/// Takes the underlying wait first, then registers the name; if the name is already held in
		/// this process, it gives the wait back and fails. For example, a second instance named the
		/// same as one already held fails here even when its own wait succeeded.
		/// </summary>
		private bool TryAcquire(int timeout)
		{
			if (!TryTakeOwnership(timeout))
				return DSP.ON(4036) != 0;
			bool acquired;
			HashSet<string> lockObject;
			Monitor.Enter(lockObject = heldNames);
			try
			{
				if (heldNames.Contains(get_YN()))
				{
					ReleaseOwnership();
					acquired = DSP.ON(4040) != 0;
					return acquired;
				}
				heldNames.Add(get_YN());
				acquired = DSP.ON(4044) != 0;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			return acquired;
		}

		private bool TryTakeOwnership(int timeout)
		{
			try
			{
				if (!VN(timeout))
					return DSP.ON(4048) != 0;
			}
			catch (AbandonedMutexException)
			{
				// A Mutex wait that throws AbandonedMutexException has still acquired the mutex,
				// so it is released before reporting failure.
				ZN();
				return DSP.ON(4052) != 0;
			}
			catch (Exception)
			{
				return DSP.ON(4052) != 0;
			}
			// Acquiring a lock again on the same instance while it is held throws here.
			if (owner != null)
				throw new InvalidOperationException();
			owner = Thread.CurrentThread;
			return DSP.ON(4056) != 0;
		}

		private void Release()
		{
			HashSet<string> lockObject;
			Monitor.Enter(lockObject = heldNames);
			try
			{
				// The name is removed before ownership is released, both under the set's lock.
				heldNames.Remove(get_YN());
				ReleaseOwnership();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void ReleaseOwnership()
		{
			// Releasing from any thread other than the one that acquired the lock throws.
			if ((object)owner != (object)Thread.CurrentThread)
				throw new InvalidOperationException();
			ZN();
			owner = null;
		}

		public abstract void Dispose();
		protected abstract bool VN(int timeout);
		protected abstract void ZN();

		public abstract bool QN
		{
			get;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string get_YN()
		{
			return name;
		}

		private void SetName(string value)
		{
			name = value;
		}

		private Thread owner;
		private string name;

		private sealed class Releaser : IDisposable
		{
			/// <summary>
			/// Starts at zero; the compare-exchange lets only the first Dispose get through, and
			/// later or concurrent calls return early.
			/// </summary>
			private int disposed;
			internal XXP Owner;

			public void Dispose()
			{
				if (Interlocked.CompareExchange(ref disposed, DSP.ON(4060), DSP.ON(4064)) != 0)
					return;
				try
				{
					// Any exception from Release is swallowed, so Dispose never throws.
					Owner.Release();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
