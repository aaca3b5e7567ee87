/*
 * A lifetime gate built from Interlocked operations on int fields. EM marks the stream initialized
 * and sets the reference count. NM adds a reference only while the count is nonzero, and HM throws
 * the FXA exception when the stream is closed or the count is zero. SM removes a reference and
 * calls HE when the count reaches zero after initialization. MM sets _closed once.
 */
using System;
using System.Threading;
namespace A
{
	internal abstract class KUA : OUA
	{
		private int _initialized;

		private int _closed;

		private int _refCount;

		protected KUA(SUA device) : base(device)
		{
		}

		internal void EM()
		{
			this._initialized = ATL.EB(424);
			this._refCount = ATL.EB(428);
		}

		internal bool MM()
		{
			// Only a caller that finds _closed at 0 gets the initialization test; every later
			// caller gets the fixed result.
			if (Interlocked.CompareExchange(ref this._closed, ATL.EB(432), ATL.EB(436)) == 0)
			{
				return ((this._initialized == ATL.EB(440))?1:0) == ATL.EB(444);
			}
			return ATL.EB(448) != 0;
		}

		internal bool NM()
		{
			int count;
			int expected;
			int previous;
			do
			{
				count = this._refCount;
				if (count == 0)
				{
					return ATL.EB(452) != 0;
				}
				expected = count;
				// The CAS loop retries whenever another thread changed the count, and it never
				// raises a count from zero, so a released stream cannot be revived.
				previous = Interlocked.CompareExchange(ref this._refCount, count + ATL.EB(456), count);
			}
			while (expected != previous);
			return ATL.EB(460) != 0;
		}

		internal abstract void HE();

		internal void HM()
		{
			if (this._closed != 0 || !this.NM())
			{
				throw KUA.CreateClosedException();
			}
		}

		internal void SM()
		{
			if (Interlocked.Decrement(ref this._refCount) == 0 && this._initialized != 0)
			{
				this.HE();
			}
		}

		private static Exception CreateClosedException()
		{
			return FXA.QB();
		}
	}
}
