/*
 * Abstract base whose explicit Dispose forwards to YY, so a using block runs the subclass's
 * cleanup.
 */
using System;

namespace A
{
	internal abstract class MST : IDisposable
	{
		void IDisposable.Dispose()
		{
			YY();
		}
		public abstract void YY();
	}
}
