/*
 * Runs a delegate on the thread pool and exposes it through the IAsyncResult pattern. Begin queues
 * the work and returns the result object, the worker stores either the return value or the thrown
 * exception and marks completion, and End blocks until completion, then returns the value or
 * rethrows the exception. A wait handle is created only when a caller asks for one or waits in
 * End, and End closes it afterwards.
 */
using System;
using System.Threading;

namespace HidSharp {
    internal sealed class AsyncResult<T>: IAsyncResult {
        /// <summary>
        /// Volatile so IsCompleted can be read without the lock; it is set only after Result or
        /// Error has been stored.
        /// </summary>
        private volatile bool _isCompleted;
        private ManualResetEvent _waitHandle;
        private AsyncCallback _callback;
        private object _asyncState;
        private Exception _error;
        private T _result;

        private AsyncResult (AsyncCallback callback, object state) {
            this.Callback = callback;
            this.AsyncState = state;
        }

        /// <summary>
        /// Completion is idempotent under the lock, and only the first call runs the callback,
        /// outside the lock so the callback can call End without blocking on this object.
        /// </summary>
        private void Complete () {
            lock (this) {
                if (_isCompleted)
                    return;

                this._isCompleted = true;
                if (_waitHandle != null)
                    _waitHandle.Set();
            }

            if (Callback != null) {
                Callback(this);
            }
        }

        internal static AsyncResult<T> Create (AsyncCallback callback, object state) {
            var asyncResult = new AsyncResult<T>(callback, state);
            return asyncResult;
        }

        internal static void Complete (IAsyncResult asyncResult, T result) {
            // The cast throws InvalidCastException for any IAsyncResult not built by this class
            // with the same T.
            var typedResult = (AsyncResult<T>)asyncResult;
            typedResult.Result = result;
            typedResult.Complete();
        }

        internal static void Complete (IAsyncResult asyncResult, Exception error) {
            var typedResult = (AsyncResult<T>)asyncResult;
            typedResult.Error = error;
            typedResult.Complete();
        }

        internal delegate T Operation ();

        internal static IAsyncResult Begin (Operation operation, AsyncCallback callback, object state) {
            var asyncResult = AsyncResult<T>.Create(callback, state);
            // The result object is passed as the work item state, so the lambda recovers it by
            // cast. An exception from the operation is stored instead of escaping the thread pool
            // thread.
            ThreadPool.QueueUserWorkItem(
                queued => {
                    var typedResult = (AsyncResult<T>)queued;
                    T result;
                    try {
                        result = operation();
                    } catch (Exception error) {
                        AsyncResult<T>.Complete(typedResult, error);
                        return;
                    }
                    AsyncResult<T>.Complete(typedResult, result);
                }, asyncResult
            );
            return asyncResult;
        }

        /// <summary>
        /// The loop checks IsCompleted again after each wake. Waiting is needed only when the
        /// operation has not yet finished.
        /// </summary>
        private T WaitForResult () {
            while (true) {
                if (IsCompleted) {
                    // Rethrows the operation's exception on the thread that called End.
                    if (Error != null)
                        throw Error;
                    return Result;
                }
                AsyncWaitHandle.WaitOne();
            }
        }

        internal static T End (IAsyncResult asyncResult) {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");
            var typedResult = (AsyncResult<T>)asyncResult;
            try {
                return typedResult.WaitForResult();
            } finally {
                // The handle is closed and cleared even when End rethrows. A later AsyncWaitHandle
                // access creates a new handle.
                lock (typedResult) {
                    if (typedResult._waitHandle != null) {
                        typedResult._waitHandle.Close();
                        typedResult._waitHandle = null;
                    }
                }
            }
        }

#region Members

        public AsyncCallback Callback {
            get {
                return this._callback;
            }
            private set {
                this._callback = value;
            }
        }

        public object AsyncState {
            get {
                return this._asyncState;
            }
            private set {
                this._asyncState = value;
            }
        }

        public WaitHandle AsyncWaitHandle {
            get {
                lock (this) {
                    if (_waitHandle == null)
                        this._waitHandle = new ManualResetEvent(_isCompleted);
                }
                return this._waitHandle;
            }
        }

        public bool CompletedSynchronously {
            get {
                // Begin always runs the work on the thread pool, so completion is never
                // synchronous.
                return false;
            }
        }

        public bool IsCompleted {
            get {
                return this._isCompleted;
            }
        }

        private Exception Error {
            get {
                return this._error;
            }
            set {
                this._error = value;
            }
        }

        private T Result {
            get {
                return this._result;
            }
            set {
                this._result = value;
            }
        }
#endregion
    }
}
