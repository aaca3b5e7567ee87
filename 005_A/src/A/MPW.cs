/*
 * Abstract named handle that subclasses back with a WaitHandle (JI). The name is required and
 * fixed at construction.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace A
{
	internal abstract class MPW : IDisposable
	{
		private string name;

		public bool RI(int b)
		{
			bool result;
			// Any exception from the wait, such as one from a disposed handle, is reported as
			// false, the same as a timeout.
			try
			{
				return this.JI.WaitOne(b);
			}
			catch (Exception)
			{
			}
			result = false;
			return result;
		}

		public abstract void Dispose();

		public string CI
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

		protected MPW(string b)
		{
			if (b == null)
			{
				throw new ArgumentNullException();
			}
			this.CI = b;
		}

		public abstract void DI();

		public abstract void TI();

		public abstract bool ZI
		{
			[SpecialName]
			get;
		}

		public abstract WaitHandle JI
		{
			[SpecialName]
			get;
		}
	}
}
