/*
 * Runs a value-returning delegate on a thread-pool thread and exposes its progress through the
 * IAsyncResult pattern. BeginOperation creates the instance and queues the work. The work item
 * stores either the delegate's result or the exception it threw, then calls SetCompleted.
 * SetCompleted updates the completion flag, signals any wait handle already created and then
 * invokes the caller's callback. End casts back to AsyncResult<T> and blocks in WaitForResult
 * until completion, then rethrows the stored exception or returns the result. A lock on the
 * instance guards the lazily created wait handle that these paths share.
 */
using System;
using System.Threading;

namespace A
{
	internal sealed class AsyncResult<T> : IAsyncResult
	{
		internal delegate T OperationDelegate();

		private volatile bool _isCompleted;

		/// <summary>
		/// Created only on first request in AsyncWaitHandle, with its initial state taken from
		/// _isCompleted, so a handle made after completion starts signalled.
		/// </summary>
		private ManualResetEvent _waitHandle;

		private AsyncCallback _callback;

		private object _state;

		private Exception _error;

		private T _result;

		public AsyncCallback Callback
		{
			get
			{
				return this._callback;
			}
			private set
			{
				this._callback = value;
			}
		}

		public object AsyncState
		{
			get
			{
				return this._state;
			}
			private set
			{
				this._state = value;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// Locking here and in SetCompleted keeps creation and Set from racing: either the
				// handle exists before SetCompleted checks it, or it is built afterwards from the
				// already-updated flag.
				lock (this)
				{
					if (this._waitHandle == null)
					{
						this._waitHandle = new ManualResetEvent(this._isCompleted);
					}
				}
				return this._waitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return CUT.YY(2328) != 0;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return this._isCompleted;
			}
		}

		private Exception Error
		{
			get
			{
				return this._error;
			}
			set
			{
				this._error = value;
			}
		}

		private T Result
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		private AsyncResult(AsyncCallback callback, object state)
		{
			this.Callback = callback;
			this.AsyncState = state;
		}

		private void SetCompleted()
		{
			lock (this)
			{
				if (this._isCompleted)
				{
					return;
				}
				this._isCompleted = (CUT.YY(2324) != 0);
				if (this._waitHandle != null)
				{
					this._waitHandle.Set();
				}
			}
			// The callback runs after the lock is released, so user code in it does not run while
			// the instance is locked.
			if (this.Callback != null)
			{
				this.Callback(this);
			}
		}

		internal static AsyncResult<T> Create(AsyncCallback callback, object state)
		{
			AsyncResult<T> asyncResult = new AsyncResult<T>(callback, state);
			return asyncResult;
		}

		internal static void Complete(IAsyncResult asyncResult, T result)
		{
			AsyncResult<T> typedResult = (AsyncResult<T>)asyncResult;
			typedResult.Result = result;
			typedResult.SetCompleted();
		}

		internal static void Complete(IAsyncResult asyncResult, Exception exception)
		{
			AsyncResult<T> typedResult = (AsyncResult<T>)asyncResult;
			typedResult.Error = exception;
			typedResult.SetCompleted();
		}

		internal static IAsyncResult BeginOperation(OperationDelegate operation, AsyncCallback callback, object state)
		{
			AsyncResult<T> asyncResult = AsyncResult<T>.Create(callback, state);
			ThreadPool.QueueUserWorkItem(workItemState =>
			{
				AsyncResult<T> workItemResult = (AsyncResult<T>)workItemState;
				T result;
				try
				{
					result = operation();
				}
				catch (Exception exception)
				{
					AsyncResult<T>.Complete(workItemResult, exception);
					return;
				}
				AsyncResult<T>.Complete(workItemResult, result);
			}, asyncResult);
			return asyncResult;
		}

		private T WaitForResult()
		{
			while (true)
			{
				if (this.IsCompleted)
				{
					// The handle is closed and cleared here, once completion is seen, so the
					// waiter releases it before reading the outcome.
					lock (this)
					{
						if (this._waitHandle != null)
						{
							this._waitHandle.Close();
							this._waitHandle = null;
						}
					}
					if (this.Error != null)
					{
						throw this.Error;
					}
					return this.Result;
				}
				this.AsyncWaitHandle.WaitOne();
			}
		}

		internal static T End(IAsyncResult asyncResult)
		{
			Throw.If.Null(asyncResult);
			return ((AsyncResult<T>)asyncResult).WaitForResult();
		}
	}
}
