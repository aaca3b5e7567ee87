/*
 * Runs a delegate on the thread pool and reports its progress through System.IAsyncResult. IB
 * queues a WorkItem whose Run stores the result or the exception and then calls Complete, which
 * signals any wait handle and invokes the callback. RB blocks until completion and then returns
 * the result or rethrows the stored exception.
 */
using A;
using System;
using System.Threading;

namespace A
{
	internal sealed class SXA<T> : System.IAsyncResult
	{
		internal delegate T NXA();

		/// <summary>
		/// Volatile so that RB's unlocked read sees the write made on the pool thread.
		/// </summary>
		private volatile bool isCompleted;

		private System.Threading.ManualResetEvent waitHandle;

		private System.AsyncCallback callback;

		private object asyncState;

		private System.Exception exception;

		private T result;

		private SXA(System.AsyncCallback b, object c)
		{
			this.SetCallback(b);
			this.AsyncState = c;
		}

		/// <summary>
		/// The handle is set under the same lock that AsyncWaitHandle creates it under, so a waiter
		/// never misses the signal. The callback runs outside the lock.
		/// </summary>
		private void Complete()
		{
			lock (this)
			{
				if (this.isCompleted)
				{
					return;
				}
				this.isCompleted = (ATL.EB(2148) != 0);
				if (this.waitHandle != null)
				{
					this.waitHandle.Set();
				}
			}
			if (this.get_AB() != null)
			{
				this.get_AB()(this);
			}
		}

		internal static System.IAsyncResult IB(SXA<T>.NXA b, System.AsyncCallback c, object d)
		{
			SXA<T>.WorkItem workItem = new SXA<T>.WorkItem();
			workItem.function = b;
			workItem.asyncResult = new SXA<T>(c, d);
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(workItem.Run), workItem.asyncResult);
			return workItem.asyncResult;
		}

		/// <summary>
		/// Loops until IsCompleted reads true, then closes and drops the wait handle before it
		/// returns or rethrows.
		/// </summary>
		internal T RB()
		{
			while (true)
			{
				if (this.IsCompleted)
				{
					lock (this)
					{
						if (this.waitHandle != null)
						{
							this.waitHandle.Close();
							this.waitHandle = null;
						}
					}
					if (this.GetException() != null)
					{
						throw this.GetException();
					}
					return this.GetResult();
				}
				this.AsyncWaitHandle.WaitOne();
			}
		}

		/// <summary>
		/// Casts b to SXA&lt;T&gt;, so an IAsyncResult of any other type throws
		/// InvalidCastException.
		/// </summary>
		internal static T RB(System.IAsyncResult b)
		{
			OYA.EB<System.IAsyncResult>(PYA.get_QB(), b);
			return ((SXA<T>)b).RB();
		}

		public System.AsyncCallback get_AB()
		{
			return this.callback;
		}

		private void SetCallback(System.AsyncCallback b)
		{
			this.callback = b;
		}

		public object AsyncState
		{
			get
			{
				return this.asyncState;
			}
			private set
			{
				this.asyncState = value;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				lock (this)
				{
					if (this.waitHandle == null)
					{
						// The handle starts signaled if completion has already happened, so
						// callers that arrive late do not block.
						this.waitHandle = new System.Threading.ManualResetEvent(this.isCompleted);
					}
				}
				return this.waitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return ATL.EB(2152) != 0;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return this.isCompleted;
			}
		}

		private System.Exception GetException()
		{
			return this.exception;
		}

		private void SetException(System.Exception b)
		{
			this.exception = b;
		}

		private T GetResult()
		{
			return this.result;
		}

		private void SetResult(T b)
		{
			this.result = b;
		}

		private sealed class WorkItem
		{
			public SXA<T> asyncResult;

			public SXA<T>.NXA function;

			public WorkItem()
			{
			}

			public void Run(object b)
			{
				try
				{
					// Any exception is caught and kept for RB, so Complete runs in both cases.
					this.asyncResult.SetResult(this.function());
				}
				catch (System.Exception caught)
				{
					this.asyncResult.SetException(caught);
				}
				this.asyncResult.Complete();
			}
		}
	}
}
