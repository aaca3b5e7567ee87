/*
 * Runs a delegate on the thread pool and exposes its completion through IAsyncResult in the
 * Begin/End style. BeginOperation creates the result object, queues the operation, and stores
 * either its return value or its exception before marking completion. EndOperation then blocks
 * until completion and returns the value or rethrows the exception. The completed flag, the lazily
 * created wait handle and the callback are coordinated through a lock on the instance.
 */
using System;
using System.Threading;

namespace A {
  sealed class FLE<T> : IAsyncResult {
    volatile bool _isCompleted;
    ManualResetEvent _waitHandle;

    FLE(AsyncCallback callback, object asyncState) { Callback = callback; AsyncState = asyncState; }

    void Complete() {
      // Only the first call gets past the flag check. Setting the flag and signalling an existing
      // handle inside the lock keeps a handle created at the same moment from missing the
      // completion. The callback runs afterwards, outside the lock.
      lock (this) { if (_isCompleted) return; _isCompleted = true; if (_waitHandle != null) _waitHandle.Set(); }
      if (Callback != null) Callback(this);
    }

    internal static FLE<T> Create(AsyncCallback callback, object asyncState) { return new FLE<T>(callback, asyncState); }
    internal static void SetResult(IAsyncResult asyncResult, T result) { var target = (FLE<T>)asyncResult; target.Result = result; target.Complete(); }
    internal static void SetException(IAsyncResult asyncResult, Exception exception) { var target = (FLE<T>)asyncResult; target.Error = exception; target.Complete(); }

    internal static IAsyncResult BeginOperation(TLE operation, AsyncCallback callback, object asyncState) {
      var asyncResult = Create(callback, asyncState);
      ThreadPool.QueueUserWorkItem(delegate(object state) {
          var target = (FLE<T>)state; T result;
          // An exception from the operation is stored rather than left to escape on the pool
          // thread, so that EndOperation can rethrow it.
          try { result = operation(); } catch (Exception exception) { SetException(target, exception); return; }
          SetResult(target, result); }, asyncResult);
      return asyncResult;
    }

    T WaitForResult() {
      while (true) { if (IsCompleted) { lock (this) if (_waitHandle != null) { _waitHandle.Close(); _waitHandle = null; } if (Error != null) throw Error; return Result; } AsyncWaitHandle.WaitOne(); }
    }

    internal static T EndOperation(IAsyncResult asyncResult) { CXE.LD<IAsyncResult>(NXE.LD, asyncResult); return ((FLE<T>)asyncResult).WaitForResult(); }

    public AsyncCallback Callback { get; private set; }

    public object AsyncState { get; private set; }
    /// <summary>
    /// The handle is created on first request with the current completion state, so a handle made
    /// after completion is already signalled.
    /// </summary>
    public WaitHandle AsyncWaitHandle { get { lock (this) if (_waitHandle == null) _waitHandle = new ManualResetEvent(_isCompleted); return _waitHandle; } }
    public bool CompletedSynchronously { get { return false; } }
    public bool IsCompleted { get { return _isCompleted; } }

    Exception Error { get; set; }
    T Result { get; set; }

    internal delegate T TLE();
  }
}
