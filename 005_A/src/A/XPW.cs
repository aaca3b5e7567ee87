/*
 * Named lock built on an underlying primitive that subclasses supply through JI (acquire with a
 * timeout) and RI (release). A static set of held names keeps one name from being held twice in
 * this process, even by separate instances. QI hands back a Releaser whose Dispose frees the lock.
 * The release must run on the thread that acquired it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace A
{
	internal abstract class XPW : IDisposable
	{
		private static HashSet<string> lockedNames = new HashSet<string>();

		private Thread lockingThread;

		private string name;

		public bool QI(out IDisposable b)
		{
			return this.QI(-1, out b);
		}

		public bool QI(int b, out IDisposable c)
		{
			c = null;
			try
			{
				if (!this.TryAcquire(b))
				{
					return false;
				}
			}
			catch (AbandonedMutexException)
			{
				return false;
			}
			c = new XPW.Releaser
			{
				owner = this
			};
			return true;
		}

		private bool TryAcquire(int b)
		{
			if (!this.TryAcquireUnderlying(b))
			{
				return false;
			}
			HashSet<string> hashSet;
			bool result;
			Monitor.Enter(hashSet = XPW.lockedNames);
			try
			{
				// Another instance in this process already holds the name. The underlying acquire
				// just made is undone, and the attempt fails.
				if (XPW.lockedNames.Contains(this.LI))
				{
					this.ReleaseUnderlying();
					result = false;
				}
				else
				{
					XPW.lockedNames.Add(this.LI);
					result = true;
				}
			}
			finally
			{
				Monitor.Exit(hashSet);
			}
			return result;
		}

		private bool TryAcquireUnderlying(int b)
		{
			try
			{
				if (!this.JI(b))
				{
					return false;
				}
			}
			catch (AbandonedMutexException)
			{
				// Ownership handed over with an abandoned-mutex exception is given back through
				// RI, and the attempt counts as failed.
				this.RI();
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			// Acquiring again on the same instance before releasing throws.
			if (this.lockingThread != null)
			{
				throw new InvalidOperationException();
			}
			this.lockingThread = Thread.CurrentThread;
			return true;
		}

		public abstract void Dispose();

		protected abstract bool JI(int b);

		private void ReleaseAndUnregister()
		{
			HashSet<string> hashSet;
			Monitor.Enter(hashSet = XPW.lockedNames);
			try
			{
				XPW.lockedNames.Remove(this.LI);
				this.ReleaseUnderlying();
			}
			finally
			{
				Monitor.Exit(hashSet);
			}
		}

		private void ReleaseUnderlying()
		{
			// Releasing from any thread other than the acquiring one throws, and Releaser swallows
			// that exception.
			if (this.lockingThread != Thread.CurrentThread)
			{
				throw new InvalidOperationException();
			}
			this.RI();
			this.lockingThread = null;
		}

		protected abstract void RI();

		public string LI
		{
			get
			{
				return this.name;
			}
			private set
			{
				this.name = value;
			}
		}

		protected XPW(string b)
		{
			if (b == null)
			{
				throw new ArgumentNullException();
			}
			this.LI = b;
		}

		public abstract bool CI
		{
			[SpecialName]
			get;
		}

		private sealed class Releaser : IDisposable
		{
			private int released;

			internal XPW owner;

			public void Dispose()
			{
				// Only the first Dispose releases the lock; later or concurrent calls return at
				// once.
				if (Interlocked.CompareExchange(ref this.released, 1, 0) != 0)
				{
					return;
				}
				try
				{
					this.owner.ReleaseAndUnregister();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
