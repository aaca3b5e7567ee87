/*
 * A non-seekable Stream base tied to a device: Length, Position, Seek and SetLength throw
 * NotSupportedException. BeginRead and BeginWrite run the synchronous Read and Write through
 * SXA<int>.IB with the caller's callback and state, and EndRead and EndWrite collect the outcome
 * through RB. Dispose runs ME, which raises SB by default, and logs any exception through YQL.MB
 * instead of rethrowing it. NE raises IB.
 */
using System;
using System.IO;
namespace A
{
	public abstract class PUA : Stream
	{
		public event EventHandler SB;

		public event EventHandler IB;

		public override bool CanRead
		{
			get
			{
				return ATL.EB(380) != 0;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return ATL.EB(384) != 0;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return ATL.EB(388) != 0;
			}
		}

		public override bool CanTimeout
		{
			get
			{
				return ATL.EB(392) != 0;
			}
		}

		public EUA DE
		{
			get;
			private set;
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public abstract override int ReadTimeout
		{
			get;
			set;
		}

		public abstract override int WriteTimeout
		{
			get;
			set;
		}

		public object ZE
		{
			get;
			set;
		}

		protected PUA(EUA device)
		{
			OYA.EB(PYA.QB, device);
			DE = device;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				ME();
			}
			catch (Exception ex)
			{
				YQL.MB(RTL.BB(2130), ex);
			}
			// Runs even when ME throws, because the exception is caught above.
			base.Dispose(disposing);
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			// Arguments are checked before the delegate captures them, so a bad range fails in the
			// caller, not inside the async work.
			OYA.NB(PYA.QB, buffer, offset, count);
			return SXA<int>.IB(delegate
			{
				return Read(buffer, offset, count);
			}, callback, state);
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return SXA<int>.RB(asyncResult);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			OYA.NB(PYA.QB, buffer, offset, count);
			return SXA<int>.IB(delegate
			{
				Write(buffer, offset, count);
				// The delegate must return an int for SXA<int>; EndWrite discards that value.
				return ATL.EB(6828);
			}, callback, state);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			SXA<int>.RB(asyncResult);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected virtual void ME()
		{
			VE();
		}

		protected void VE()
		{
			// The handler is copied first, so an unsubscribe between the null check and the call
			// cannot leave a null to invoke.
			EventHandler handler = this.SB;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected internal virtual void NE()
		{
			WE();
		}

		protected void WE()
		{
			EventHandler handler = this.IB;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
