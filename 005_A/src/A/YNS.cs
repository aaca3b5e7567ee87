/*
 * Runs a delegate on a thread-pool thread and exposes it through the IAsyncResult pattern. Start
 * queues a Runner, which stores the delegate's result or exception and then calls Complete. End
 * blocks until completion and returns the stored result or rethrows the stored exception. A lock
 * on the instance guards the completion flag and the lazily created wait handle.
 */
using System;
using System.Threading;


namespace A
{
    sealed class YNS<T> : IAsyncResult
    {
        private volatile bool isCompleted;
        ManualResetEvent waitHandle;
        AsyncCallback callback;
        object state;
        Exception error;
        T result;

        YNS(AsyncCallback callback, object state) { Callback = callback; AsyncState = state; }

        void Complete()
        {
            lock (this)
            {
                // Only the first call proceeds; a repeat call neither signals nor runs the
                // callback again.
                if (isCompleted) { return; } isCompleted = YYS.NH(2148) != 0;
                if (waitHandle != null) { bool signaled = waitHandle.Set(); }
            }

            // The callback runs outside the lock, so other threads reading AsyncWaitHandle are not
            // held up by it.
            if (Callback != null) { Callback(this); }
        }

        internal static IAsyncResult Start(YNS<T>.Operation operation, AsyncCallback callback, object state)
        {
            var runner = new Runner();
            runner.Work = operation; runner.AsyncResult = new YNS<T>(callback, state);
            bool queued = ThreadPool.QueueUserWorkItem(new WaitCallback(runner.Run), runner.AsyncResult);
            return runner.AsyncResult;
        }

        internal T WaitForResult()
        {
            while (!IsCompleted)
            {
                bool signaled = AsyncWaitHandle.WaitOne();
            }
            // After completion the handle is no longer needed; a later read of AsyncWaitHandle
            // builds a fresh one.
            lock (this) { if (waitHandle != null) { waitHandle.Close(); waitHandle = null; } }
            if (Error != null) { throw Error; } return Result;
        }

        internal static T End(IAsyncResult asyncResult)
        {
            JXS.NH(RXS.NH, asyncResult); return ((YNS<T>)asyncResult).WaitForResult();
        }


        #region IAsyncResult members

        public AsyncCallback Callback { get { return callback; } private set { callback = value; } }
        public object AsyncState { get { return state; } private set { state = value; } }
        /// <summary>
        /// The handle's initial state comes from isCompleted under the same lock Complete uses, so
        /// a handle made after completion starts signaled.
        /// </summary>
        public WaitHandle AsyncWaitHandle { get { lock (this) { if (waitHandle == null) { waitHandle = new ManualResetEvent(isCompleted); } return waitHandle; } } }
        public bool CompletedSynchronously { get { return YYS.NH(2152) != 0; } }
        public bool IsCompleted { get { return isCompleted; } }

        #endregion


        #region Storage

        Exception Error { get { return error; } set { error = value;        } }
        T         Result { get { return result; } set { result =        value; } }

        internal delegate T Operation();

        #endregion

        private sealed class Runner
        {
            public YNS<T> AsyncResult;
            public YNS<T>.Operation Work;

            public void Run(object state)
            {
                // Complete runs whether Work returns or throws, so End never waits forever on a
                // failed operation.
                try { AsyncResult.Result = Work(); } catch (Exception exception) { AsyncResult.Error = exception; } AsyncResult.Complete();
            }
        }
    }
}
