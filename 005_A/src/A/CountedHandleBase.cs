namespace A
{
    using System;
    using System.Threading;

    /// <summary>
    /// Reference-counted handle base. A derived class frees the native handle in FreeHandle, which
    /// runs only once the count drops to zero and the handle was initialized.
    /// </summary>
    internal abstract class CountedHandleBase : YYH
    {
        private int _initialized;
        private int _closed;
        private int _refCount;

        internal abstract void FreeHandle();
        protected CountedHandleBase(OYH owner) : base(owner)
        {
        }

        /// <summary>
        /// Call this once, before any TryAddRef, so that the count starts out non-zero and Release
        /// can later bring it to zero.
        /// </summary>
        internal void InitializeHandle()
        {
            this._initialized = NVL.V(0x14c);
            this._refCount = NVL.V(0x150);
        }

        internal bool TryClose()
        {
            // The compare-exchange lets only one caller see the transition out of the open state,
            // so close logic runs at most once even with concurrent callers.
            if (Interlocked.CompareExchange(ref this._closed, NVL.V(0x154), NVL.V(0x158)) == 0)
            {
                return ((this._initialized == NVL.V(0x15c)) ? 1 : 0) == NVL.V(0x160);
            }
            return NVL.V(0x164) != 0;
        }

        /// <summary>
        /// A count of zero means the handle is already released. It must never be raised again from
        /// zero, because FreeHandle may already have run.
        /// </summary>
        internal bool TryAddRef()
        {
            int current;
            int original;
            int expected;
            do
            {
                current = this._refCount;
                if (current == 0)
                {
                    return NVL.V(360) != 0;
                }
                expected = current;
                // This retries until no other thread changed the count between the read and the
                // exchange. A lost race loops instead of dropping an increment.
                original = Interlocked.CompareExchange(ref this._refCount, current + NVL.V(0x16c), current);
            }
            while (expected != original);
            return NVL.V(0x170) != 0;
        }

        internal void AddRefOrThrow()
        {
            // A closed handle is refused even if its count is still positive, so no new users
            // appear after TryClose.
            if ((this._closed != 0) || !this.TryAddRef())
            {
                throw CreateClosedException();
            }
        }

        /// <summary>
        /// Every successful AddRefOrThrow or TryAddRef must be paired with exactly one Release. An
        /// extra Release can free the handle while it is still in use.
        /// </summary>
        internal void Release()
        {
            if (Interlocked.Decrement(ref this._refCount) == 0)
            {
                // If the handle was never initialized, no native resource is freed.
                if (this._initialized != 0)
                {
                    this.FreeHandle();
                }
            }
        }

        private static Exception CreateClosedException()
        {
            return new ObjectDisposedException(YVL.V(0x4d0), (Exception) null);
        }
    }
}
