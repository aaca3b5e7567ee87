using System;
using System.IO;

namespace A
{
	public abstract class SOW : Stream
	{
		internal event EventHandler XI;

		public event EventHandler DI;

		public event EventHandler TI;

		protected SOW(HWW device)
		{
			// The device argument is validated, so RS is set once and never changes afterwards.
			ZYW.FI<HWW>(TYW.II, device);
			this.RS = device;
		}

		protected override void Dispose(bool disposing)
		{
			// An error in the close notification is logged and not propagated, so the base Dispose
			// always runs.
			try
			{
				this.RF();
			}
			catch (Exception ex)
			{
				AIO.SI(YAO.AI(2461), ex);
			}
			base.Dispose(disposing);
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			SOW.ReadOperation operation = new SOW.ReadOperation();
			operation.Buffer = buffer;
			operation.Offset = offset;
			operation.Count = count;
			operation.Stream = this;
			// Arguments are checked before queueing, so bad ranges throw synchronously and not
			// from EndRead.
			ZYW.MI<byte>(TYW.II, operation.Buffer, operation.Offset, operation.Count);
			return ULW<int>.JI(new ULW<int>.KHW(operation.Run), callback, state);
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return ULW<int>.RI(asyncResult);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			SOW.WriteOperation operation = new SOW.WriteOperation();
			operation.Buffer = buffer;
			operation.Offset = offset;
			operation.Count = count;
			operation.Stream = this;
			ZYW.MI<byte>(TYW.II, operation.Buffer, operation.Offset, operation.Count);
			// The write returns a dummy 0 so that it can share the int-based async helper with
			// reads.
			return ULW<int>.JI(new ULW<int>.KHW(operation.Run), callback, state);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			ULW<int>.RI(asyncResult);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected virtual void RF()
		{
			this.XS();
		}

		protected void XS()
		{
			EventHandler handler = this.DI;
			if (handler != null)
			{
				handler.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// XI is internal, so only this library observes it.
		/// </summary>
		internal virtual void CF()
		{
			this.TS();
		}

		internal void TS()
		{
			EventHandler handler = this.XI;
			if (handler != null)
			{
				handler.Invoke(this, EventArgs.Empty);
			}
		}

		protected internal virtual void QF()
		{
			this.ZS();
		}

		protected void ZS()
		{
			EventHandler handler = this.TI;
			if (handler != null)
			{
				handler.Invoke(this, EventArgs.Empty);
			}
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override bool CanTimeout
		{
			get
			{
				return true;
			}
		}

		public abstract override int ReadTimeout { get; set; }

		public abstract override int WriteTimeout { get; set; }

		public HWW RS { get; private set; }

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

		public object CS { get; set; }

		private sealed class ReadOperation
		{
			public int Run()
			{
				return this.Stream.Read(this.Buffer, this.Offset, this.Count);
			}

			public SOW Stream;

			public byte[] Buffer;

			public int Offset;

			public int Count;
		}

		private sealed class WriteOperation
		{
			public int Run()
			{
				this.Stream.Write(this.Buffer, this.Offset, this.Count);
				return 0;
			}

			public SOW Stream;

			public byte[] Buffer;

			public int Offset;

			public int Count;
		}
	}
}
