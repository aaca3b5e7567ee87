using System;
using System.IO;

namespace A
{
    public abstract class UHK : Stream
    {
        #region Constructor

        /// <summary>
        /// The device argument is validated before it is stored.
        /// </summary>
        protected UHK(ZKK device)
        {
            PFK.DL<ZKK>(FFK.DL, device);

            Device = device;
        }

        #endregion

        #region Events

        internal event EventHandler InternalClosed;
        public event EventHandler Closed;
        public event EventHandler Interrupted;

        #endregion

        #region Disposing

        /// <summary>
        /// Close errors are logged rather than thrown, so base disposal always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                KL();
            }
            catch (Exception ex)
            {
                ISK.DL("Error while closing stream handles.", ex);
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Async Reads/Writes

        // These methods execute the synchronous operations asynchronously.
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            PFK.DL<byte>(FFK.DL, buffer, offset, count);
            return IGK<int>.DL(() => Read(buffer, offset, count), callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return IGK<int>.DL(asyncResult);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            PFK.DL<byte>(FFK.DL, buffer, offset, count);
            // The write has no result; 0 only fills the int slot of the shared async result type.
            return IGK<int>.DL(() => { Write(buffer, offset, count); return 0; }, callback, state);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            IGK<int>.DL(asyncResult);
        }

        #endregion

        #region Stream members

        public override bool CanRead         { get { return true;  } }
        public override bool CanSeek         { get { return false; } }
        public override bool CanWrite        { get { return true;  } }
        public override bool CanTimeout      { get { return true;  } }

        public ZKK Device       { get; private set; }
        /// <summary>
        /// The stream is not seekable, so Length, Position, Seek and SetLength always throw.
        /// </summary>
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public object Tag      { get; set; }

        public abstract override int ReadTimeout { get; set; }
        public abstract override int WriteTimeout { get; set; }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// Closing raises Closed. Overrides should call ZL to keep that event.
        /// </summary>
        protected virtual void KL()
        {
            ZL();
        }

        protected void ZL()
        {
            var temp = Closed;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises InternalClosed, which is separate from the public Closed event.
        /// </summary>
        internal virtual void HL()
        {
            JL();
        }

        internal void JL()
        {
            var temp = InternalClosed;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises Interrupted through CL; overrides should keep calling CL.
        /// </summary>
        protected internal virtual void UL()
        {
            CL();
        }

        protected void CL()
        {
            var temp = Interrupted;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
