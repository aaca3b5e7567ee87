using System;
using System.IO;

namespace HidSharp.IO
{
    public abstract class DeviceStream : Stream
    {
        internal event EventHandler HandleClosed;
        public event EventHandler Closed;
        public event EventHandler InterruptRequested;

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

        /// <summary>
        /// The device argument is validated before it is stored.
        /// </summary>
        protected DeviceStream(Device device)
        {
            Throw.If.Null(device);
            Device = device;
        }

        protected override void Dispose(bool disposing)
        {
            // Exceptions from the closed handlers are logged and swallowed so base disposal always
            // runs.
            try
            {
                OnClosed();
            }
            catch (Exception e)
            {
                HidSharpDiagnostics.Trace(GMR.FX(2461), (object)e);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Arguments are validated on the calling thread, so bad buffers throw here instead of
        /// surfacing later from EndRead.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            Throw.If.OutOfRange(buffer, offset, count);
            // The asynchronous read simply wraps the synchronous Read; any exception it raises is
            // delivered through EndRead.
            return AsyncResult<int>.Begin(new AsyncResult<int>.Operation(delegate() { return Read(buffer, offset, count); }), callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return AsyncResult<int>.End(asyncResult);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            Throw.If.OutOfRange(buffer, offset, count);
            // Write returns nothing, so a fixed value is supplied to satisfy the int-returning
            // wrapper.
            return AsyncResult<int>.Begin(new AsyncResult<int>.Operation(delegate() { Write(buffer, offset, count); return LMR.FX(7248); }), callback, state);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            // Called for its side of completing the operation and rethrowing errors; the value is
            // discarded.
            AsyncResult<int>.End(asyncResult);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected virtual void OnClosed()
        {
            RaiseClosed();
        }

        protected void RaiseClosed()
        {
            // The handler is copied to a local so concurrent unsubscription cannot cause a null
            // call.
            EventHandler handler = Closed;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }

        internal virtual void OnHandleClosed()
        {
            RaiseHandleClosed();
        }

        internal void RaiseHandleClosed()
        {
            EventHandler handler = HandleClosed;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Subclasses can override this to react to an interrupt; raising the event happens only
        /// through the base implementation.
        /// </summary>
        protected internal virtual void OnInterruptRequested()
        {
            RaiseInterruptRequested();
        }

        protected void RaiseInterruptRequested()
        {
            EventHandler handler = InterruptRequested;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }

        public override bool CanRead
        {
            get { return LMR.FX(456) != 0; }
        }

        public override bool CanSeek
        {
            get { return LMR.FX(460) != 0; }
        }

        public override bool CanWrite
        {
            get { return LMR.FX(464) != 0; }
        }

        public override bool CanTimeout
        {
            get { return LMR.FX(468) != 0; }
        }

        public Device Device
        {
            get;
            private set;
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public object Tag
        {
            get;
            set;
        }
    }
}
