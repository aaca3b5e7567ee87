/*
 * Runs an operation on a thread-pool worker and exposes it through the IAsyncResult pattern. Run
 * creates the result and queues the work; the worker stores the return value or the thrown
 * exception, then completes the result, which sets the wait handle if one exists and invokes the
 * callback. EndOperation blocks until completion, then rethrows the stored exception or returns
 * the value. The wait handle is only created when first requested, so callers that never wait
 * never allocate it.
 */
using System;
using System.Threading;

namespace A
{
    internal sealed class AsyncResult<T> : IAsyncResult
    {
        private volatile bool isCompleted;

        private ManualResetEvent waitHandle;

        public AsyncCallback Callback { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // If the operation has already finished, the event is created already signalled,
                // so a late waiter does not block forever; the shared lock with Complete means the
                // handle cannot miss the Set.
                lock (this)
                    if (this.waitHandle == null)
                        this.waitHandle = new ManualResetEvent(this.isCompleted);

                return this.waitHandle;
            }
        }

        public bool CompletedSynchronously { get { return false; } }

        public bool IsCompleted { get { return this.isCompleted; } }

        private Exception Error { get; set; }

        private T Value { get; set; }

        private AsyncResult(AsyncCallback callback, object state)
        {
            this.Callback = callback;
            this.AsyncState = state;
        }

        private void Complete()
        {
            lock (this)
            {
                // Only the first completion takes effect; a repeated call returns before reaching
                // the callback, so the callback fires at most once.
                if (this.isCompleted)
                    return;
                this.isCompleted = true;
                if (this.waitHandle != null)
                    this.waitHandle.Set();
            }

            // The callback runs outside the lock, on the completing thread.
            if (this.Callback != null)
                this.Callback(this);
        }

        internal static AsyncResult<T> BeginOperation(AsyncCallback callback, object state)
        {
            var result = new AsyncResult<T>(callback, state);
            return result;
        }

        internal static void Complete(IAsyncResult asyncResult, T value)
        {
            AsyncResult<T> result = (AsyncResult<T>)asyncResult;
            result.Value = value;
            result.Complete();
        }

        internal static void Complete(IAsyncResult asyncResult, Exception error)
        {
            AsyncResult<T> result = (AsyncResult<T>)asyncResult;
            result.Error = error;
            result.Complete();
        }

        internal delegate T Operation();

        internal static IAsyncResult Run(Operation operation, AsyncCallback callback, object state)
        {
            var result = AsyncResult<T>.BeginOperation(callback, state);
            ThreadPool.QueueUserWorkItem(item =>
            {
                var asyncResult = (AsyncResult<T>)item;
                T value;
                // The exception is stored instead of escaping the worker thread and is rethrown to
                // whoever calls EndOperation.
                try { value = operation(); }
                catch (Exception ex) { AsyncResult<T>.Complete(asyncResult, ex); return; }
                AsyncResult<T>.Complete(asyncResult, value);
            }, result);
            return result;
        }

        private T Wait()
        {
            while (true)
            {
                // Once complete, any wait handle is closed and cleared before the result is
                // returned; after each wake the loop checks IsCompleted again.
                if (this.IsCompleted)
                {
                    lock (this)
                        if (this.waitHandle != null)
                        {
                            this.waitHandle.Close();
                            this.waitHandle = null;
                        }
                    if (this.Error != null)
                        throw this.Error;
                    return this.Value;
                }

                this.AsyncWaitHandle.WaitOne();
            }
        }

        internal static T EndOperation(IAsyncResult asyncResult)
        {
            ISR.FX(ESR.FX, asyncResult);
            return ((AsyncResult<T>)asyncResult).Wait();
        }
    }
}
