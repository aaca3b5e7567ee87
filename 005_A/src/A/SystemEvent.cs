/*
 * Base for named events: subclasses provide the handle, Set, Reset and disposal, while Wait turns
 * any exception from waiting into a false result, the same as a timeout.
 */
using System;
using System.Threading;

namespace A
{
	internal abstract class SystemEvent : IDisposable
	{
		protected SystemEvent(string name)
		{
			if (name == null) { throw new ArgumentNullException(); }

			this.Name = name;
		}
		
		public abstract void Dispose();

		public bool Wait(int timeout)
		{
			try { return this.WaitHandle.WaitOne(timeout); }
			catch (Exception) { return false; }
		}

		public abstract void Set();
		public abstract void Reset();

		public abstract bool IsSignaled { get; }
		public abstract WaitHandle WaitHandle { get; }

		public string Name { get; private set; }
	}
}
