using System;
using System.Text;
using System.Threading;

namespace A
{
	internal sealed class EWW
	{
		/// <summary>
		/// Reads the arbitration settings once, so later configuration changes do not affect this
		/// instance.
		/// </summary>
		public EWW(HWW device, string name, VHW configuration)
		{
			this.device = device;
			this.syncRoot = new object();
			this.prefix = EWW.ComputePrefix(name);
			this.priority = (RBW)configuration.SI(BHW.VI);
			this.holdPriorityLock = (bool)configuration.SI(BHW.LI);
			this.holdTransientLock = (bool)configuration.SI(BHW.KI);
			this.interruptTimeout = (int)configuration.SI(BHW.YI);
			this.transientTimeout = (int)configuration.SI(BHW.BI);
			string format = YAO.AI(2255);
			object[] array = new object[PAO.FI(388)];
			array[0] = this.priority;
			array[1] = this.holdPriorityLock;
			array[2] = this.holdTransientLock;
			AIO.SI(format, array);
		}

		public event EventHandler II;

		/// <summary>
		/// Stops any earlier watcher, then starts a foreground thread and blocks until it has
		/// either won the device or failed. A startup failure is rethrown on the calling thread
		/// after the thread has ended.
		/// </summary>
		public void QI()
		{
			this.OI();
			object sync;
			Monitor.Enter(sync = this.syncRoot);
			try
			{
				this.stopEvent = new AutoResetEvent(false);
				this.startedEvent = new ManualResetEvent(false);
				this.startException = null;
				Thread thread = new Thread(new ThreadStart(this.Run));
				thread.IsBackground = false;
				thread.Name = YAO.AI(1445);
				Thread started = thread;
				this.thread = started;
				started.Start();
				try
				{
					this.startedEvent.WaitOne();
					if (this.startException != null)
					{
						// The join makes sure the finally block in Run has released every lock
						// before the exception reaches the caller.
						started.Join();
						throw this.startException;
					}
				}
				finally
				{
					this.startedEvent = null;
					this.startException = null;
				}
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Arbitrates ownership and then waits for interrupt signals until it is stopped. Every
		/// lock taken is released in the outer finally block, in reverse order.
		/// </summary>
		private void Run()
		{
			MPW signal = null;
			XPW ownerLock = null;
			IDisposable ownerHandle = null;
			XPW priorityLock = null;
			XPW transientLock = null;
			WaitCallback interruptCallback = null;
			try
			{
				DPW locks = KOW.II.MF;
				try
				{
					string transientName = this.GetName(YAO.AI(1484));
					signal = locks.VI(this.GetName(YAO.AI(1503)));
					ownerLock = locks.YI(this.GetName(YAO.AI(1514)));
					int timeout = 0;
					// The first attempt uses a zero timeout and succeeds right away only when
					// nobody owns the device.
					if (!ownerLock.QI(timeout, out ownerHandle))
					{
						bool priorityHeld = false;
						// Only lower-numbered priority levels are checked. A holder at one of
						// those levels is asked to yield through the interrupt lock.
						for (int i = 0; i < (int)this.priority; i++)
						{
							if (locks.SA(this.GetPriorityName((RBW)i)))
							{
								priorityHeld = true;
								break;
							}
						}
						bool transientHeld = locks.SA(transientName);
						XPW interruptLock = priorityHeld ? locks.YI(this.GetInterruptName()) : null;
						try
						{
							// The signal wakes the current owner, which checks for the interrupt
							// lock and raises its II event.
							signal.TI();
							if (transientHeld)
							{
								// A transient holder takes precedence over the priority path.
								// Negative timeouts are clamped to 0, which means a single
								// immediate try.
								timeout = Math.Max(0, this.transientTimeout);
								AIO.SI(YAO.AI(1523), timeout);
							}
							else if (priorityHeld)
							{
								timeout = Math.Max(0, this.interruptTimeout);
								AIO.SI(YAO.AI(1711), timeout);
							}
							else
							{
								timeout = 0;
							}
							if (!ownerLock.QI(timeout, out ownerHandle))
							{
								throw XLW.AI(this.device);
							}
						}
						finally
						{
							// The interrupt request is held only while waiting, so the owner sees
							// it only during this contention.
							if (interruptLock != null)
							{
								interruptLock.Dispose();
							}
						}
					}
					if (this.holdTransientLock)
					{
						transientLock = locks.YI(transientName);
					}
					if (this.holdPriorityLock)
					{
						priorityLock = locks.YI(this.GetPriorityName(this.priority));
					}
				}
				catch (Exception error)
				{
					this.startException = error;
					return;
				}
				finally
				{
					// This always runs, even when an error is stored, because otherwise QI would
					// wait forever.
					this.startedEvent.Set();
				}
				WaitHandle[] handles = new WaitHandle[]
				{
					this.stopEvent,
					signal.JI
				};
				Exception failure = null;
				AIO.SI(YAO.AI(1909), Thread.CurrentThread.ManagedThreadId);
				for (;;)
				{
					try
					{
						// Index 0 is the stop event, and any other index means the shared signal
						// fired.
						if (WaitHandle.WaitAny(handles) == 0)
						{
							break;
						}
					}
					catch (Exception error)
					{
						failure = error;
						break;
					}
					object sync;
					Monitor.Enter(sync = this.syncRoot);
					try
					{
						// The signal is reset under the lock before checking, so one wake is
						// handled once even when several are raised.
						signal.DI();
						AIO.SI(YAO.AI(1992), Thread.CurrentThread.ManagedThreadId);
						if (locks.SA(this.GetInterruptName()))
						{
							if (interruptCallback == null)
							{
								interruptCallback = new WaitCallback(this.RaiseInterrupt);
							}
							// The handlers run on the thread pool, so a slow subscriber cannot
							// stall this loop.
							ThreadPool.QueueUserWorkItem(interruptCallback);
						}
					}
					finally
					{
						Monitor.Exit(sync);
					}
				}
				string format = YAO.AI(2065);
				object[] array = new object[3];
				array[0] = Thread.CurrentThread.ManagedThreadId;
				array[1] = ((failure != null) ? (YAO.AI(2152) + failure.ToString()) : "");
				AIO.SI(format, array);
			}
			finally
			{
				EWW.DisposeAndClear<XPW>(ref priorityLock);
				EWW.DisposeAndClear<XPW>(ref transientLock);
				EWW.DisposeAndClear<IDisposable>(ref ownerHandle);
				EWW.DisposeAndClear<XPW>(ref ownerLock);
				EWW.DisposeAndClear<MPW>(ref signal);
				this.stopEvent.Close();
				this.stopEvent = null;
				this.thread = null;
			}
		}

		/// <summary>
		/// Safe to call when nothing is running. It blocks until the watcher thread has exited.
		/// </summary>
		public void OI()
		{
			Thread running = this.thread;
			if (running != null)
			{
				AutoResetEvent stop = this.stopEvent;
				if (stop != null)
				{
					stop.Set();
				}
				running.Join();
			}
		}

		private static void DisposeAndClear<T>(ref T item) where T : class, IDisposable
		{
			if (item == null)
			{
				return;
			}
			item.Dispose();
			item = default(T);
		}

		private static string ComputePrefix(string name)
		{
			string text = YAO.AI(2155);
			// The name is Base64-encoded so that any device name becomes a valid and unique prefix
			// for the shared lock names.
			text += Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
			return text + YAO.AI(2192);
		}

		private string GetName(string suffix)
		{
			return this.prefix + suffix;
		}

		private string GetPriorityName(RBW level)
		{
			return this.GetName(YAO.AI(2199) + ((int)level).ToString());
		}

		private string GetInterruptName()
		{
			return this.GetName(YAO.AI(2222));
		}

		private void RaiseInterrupt(object state)
		{
			EventHandler eventHandler = this.II;
			if (eventHandler != null)
			{
				eventHandler.Invoke(this, EventArgs.Empty);
			}
		}

		private HWW device;

		private string prefix;

		private object syncRoot;

		private Thread thread;

		private ManualResetEvent startedEvent;

		private Exception startException;

		private AutoResetEvent stopEvent;

		private RBW priority;

		private bool holdPriorityLock;

		private bool holdTransientLock;

		private int interruptTimeout;

		private int transientTimeout;
	}
}
