/*
 * Two streams over native handles opened through GZR. YQR resolves a name through XUR to a path,
 * keeps a queue of incoming byte buffers (FX) and a queue of outgoing XLR.FLR items (ox), and owns
 * two worker threads. Read and Write pass the matching queue to the base MX, and Dispose wakes and
 * joins both workers before releasing the handle. QTR opens a path, saves the original comm state
 * so Dispose can restore it, and has KX push the baud rate, data bits, stop bits and parity from
 * settings whenever settingsChanged is set, guarded by syncRoot.
 */
namespace A {
	internal sealed partial class YQR : XLR {
		internal YQR(YGR s) : base(s) {
			FX = new System.Collections.Generic.Queue<byte[]>();
			ox = new System.Collections.Generic.Queue<XLR.FLR>();
			oy = LMR.FX(4864);
			// The threads are only created and named here, not started.
			System.Threading.Thread firstThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.MX));
			firstThread.IsBackground = LMR.FX(4868) != 0;
			firstThread.Name = GMR.FX(4653);
			oz = firstThread;
			System.Threading.Thread secondThread = new System.Threading.Thread(new System.Threading.ThreadStart(KX));
			secondThread.IsBackground = LMR.FX(4872) != 0;
			secondThread.Name = GMR.FX(4674);
			XX = secondThread;
		}

		/// <summary>
		/// Resolves name in three steps (context, entry, path), and any zero or null step falls
		/// through to FileNotFoundException. The finally blocks release the entry before the
		/// context, even when a handle is returned or an exception is thrown.
		/// </summary>
		internal static int MX(string name, GGR source, GZR.XZR mode) {
			System.IntPtr context, entry;
			int handle;
			GZR.FZR error;
			string path;
			context = XUR.get_OC().XX();
			if (System.IntPtr.Zero != context) {
				try {
					entry = XUR.get_OC().HX(context, name);
					if (System.IntPtr.Zero != entry) {
						try {
							path = XUR.get_OC().EX(entry);
							if (path != null) {
								handle = GZR.FX(() => GZR.FX(path, mode));
								// The last Win32 error is read at once so no later call can
								// overwrite it. One error code gets its own exception from MYR.afq
								// that includes the path, and every other code is reported by name
								// through MYR.FX.
								if (handle < LMR.FX(4704)) {
									error = (GZR.FZR)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
									if ((int)error == LMR.FX(4708)) {
										throw MYR.afq((PGR)source, GMR.FX(10251) + path + GMR.FX(3697));
									}
									throw MYR.FX((PGR)source, GMR.FX(6183) + error.ToString() + GMR.FX(2640));
								}
								return handle;
							}
						} finally {
							XUR.get_OC().KX(entry);
						}
					}
				} finally {
					XUR.get_OC().OX(context);
				}
			}
			throw new System.IO.FileNotFoundException(GMR.FX(10336));
		}

		protected override void Dispose(bool disposing) {
			// When afa() returns false, Dispose exits without pulsing, joining or releasing
			// anything.
			if (!afa()) {
				return;
			}
			// pa is assigned before the pulses, so any thread woken from a wait on a queue runs
			// after the new value is stored.
			pa = LMR.FX(4716) != 0;
			try {
				System.Collections.Generic.Queue<byte[]> queue;
				// PulseAll on each queue wakes threads blocked in Monitor.Wait on that queue, so
				// the Join calls below can return. Each step swallows its own exception, so a
				// failure in one does not skip the rest.
				System.Threading.Monitor.Enter(queue = FX);
				try {
					System.Threading.Monitor.PulseAll(FX);
				} finally {
					System.Threading.Monitor.Exit(queue);
				}
			} catch {
			}
			try {
				System.Collections.Generic.Queue<XLR.FLR> reportQueue;
				System.Threading.Monitor.Enter(reportQueue = ox);
				try {
					System.Threading.Monitor.PulseAll(ox);
				} finally {
					System.Threading.Monitor.Exit(reportQueue);
				}
			} catch {
			}
			try {
				// Joining a thread that was never started throws ThreadStateException, and the
				// empty catch absorbs it.
				oz.Join();
			} catch {
			}
			try {
				XX.Join();
			} catch {
			}
			EX();
			DMR.FX(this, disposing);
		}

		internal override void PX() {
			// ReleaseHandle runs while oy still holds the open handle, and oy is reset only
			// afterwards.
			GZR.FX(new System.Func<int>(ReleaseHandle));
			oy = LMR.FX(4720);
		}

		public override int Read(byte[] buffer, int offset, int count) {
			return MX(buffer, offset, count, FX);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			MX(buffer, offset, count, ox, LMR.FX(4844) != 0, get_MX().YX());
		}

		private int ReleaseHandle() {
			return GZR.afg(oy);
		}
	}

	/// <summary>
	/// Represents a serial port stream.
	/// </summary>
	internal sealed partial class QTR : HGR {
		/// <summary>
		/// Initializes a new instance of the <see cref="QTR"/> class.
		/// </summary>
		/// <param name="options">The stream options.</param>
		internal QTR(ZLR options) : base(options) {
			syncRoot = new object();
			settings = DGR.cx;
			settingsChanged = LMR.FX(6872) != 0;
			int result;
			GZR.FZR error;
			string path = options.OX();
			// The open and error-reporting steps match YQR.MX, using the path from options.
			int openedHandle = GZR.FX(() => GZR.FX(path, (GZR.XZR)LMR.FX(7972)));
			if (openedHandle < LMR.FX(6876)) {
				error = (GZR.FZR)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				if ((int)error == LMR.FX(6880)) {
					throw MYR.afq((PGR)options, GMR.FX(3618) + path + GMR.FX(3697));
				}
				throw MYR.FX((PGR)options, GMR.FX(2579) + error.ToString() + GMR.FX(2640));
			}
			// If this call fails, the handle is closed before throwing, so nothing stays open.
			result = GZR.FX(() => GZR.XX(openedHandle, GZR.fv));
			if (result < LMR.FX(6884)) {
				GZR.FX(() => GZR.afg(openedHandle));
				throw new System.IO.IOException(GMR.FX(3700));
			}
			result = GZR.FX(() => GZR.FX(openedHandle, out savedCommState));
			if (result < LMR.FX(6888)) {
				// This undoes the setup call with GZR.fv before closing, because that call already
				// succeeded.
				GZR.FX(() => GZR.XX(openedHandle, GZR.fw));
				GZR.FX(() => GZR.afg(openedHandle));
				throw new System.IO.IOException(GMR.FX(3783));
			}
			// savedCommState is kept unchanged so Dispose can write it back, and only commState is
			// adjusted for this stream.
			commState = savedCommState;
			GZR.FX(ref commState);
			// handle is set before MX and KX run, so a failure there lets Dispose(true) restore
			// and close this handle before the exception is rethrown.
			handle = openedHandle;
			try {
				MX();
				KX();
			} catch {
				Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="QTR"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			bool closed = (byte)LMR.FX(6628) != 0;
			try {
				object syncObject;
				System.Threading.Monitor.Enter(syncObject = syncRoot);
				try {
					// Interlocked.Exchange takes the handle out of the field before it is closed,
					// so a later reader such as Flush sees the replacement value rather than a
					// closed handle.
					int oldHandle = System.Threading.Interlocked.Exchange(ref handle, LMR.FX(6632));
					if (oldHandle >= LMR.FX(6636)) {
						// The original comm state is restored before the GZR.fw call and the
						// close.
						GZR.FX(() => GZR.FX(oldHandle, LMR.FX(7976), ref savedCommState));
						GZR.FX(() => GZR.XX(oldHandle, GZR.fw));
						GZR.FX(() => GZR.afg(oldHandle));
						closed = (byte)LMR.FX(6640) != 0;
					}
				} finally {
					System.Threading.Monitor.Exit(syncObject);
				}
			} catch {
			}
			if (closed) {
				// JX runs only when this call actually closed a handle.
				JX();
			}
			DMR.FX(this, disposing);
		}

		/// <summary>
		/// Clears buffers for this stream and causes any buffered data to be written to the underlying device.
		/// </summary>
		public override void Flush() {
			// Reading handle once into a local keeps the check and the call on the same value if
			// Dispose swaps the field in between.
			int currentHandle = handle;
			if (currentHandle >= LMR.FX(6644)) {
				GZR.FX(() => GZR.XX(currentHandle));
			}
		}

		/// <summary>
		/// Returns the wait left for an operation that began at startTime. For startTime 1000,
		/// timeout 500 and TickCount 1200 it gives 300, capped by the upper bound and rejected with
		/// TimeoutException when below the lower bound. A timeout below the threshold gives a fixed
		/// value and never times out.
		/// </summary>
		private static int MX(int startTime, int timeout) {
			int remaining;
			if (timeout < LMR.FX(6648)) {
				remaining = LMR.FX(6652);
			} else {
				remaining = System.Math.Min(LMR.FX(6656), startTime + timeout - System.Environment.TickCount);
				if (remaining < LMR.FX(6660)) {
					throw new System.TimeoutException(GMR.FX(3260));
				}
			}
			return remaining;
		}

		private void KX() {
			int result, dataBits;
			VHR stopBits;
			int parity;
			uint flags;
			object syncObject;
			System.Threading.Monitor.Enter(syncObject = syncRoot);
			try {
				int currentHandle = handle;
				if (currentHandle >= LMR.FX(6804)) {
					if (settingsChanged) {
						int baudRate = settings.cy;
						dataBits = settings.cz;
						stopBits = settings.da;
						parity = settings.db;
						// The baud rate is raised to at least a lower bound before it goes into
						// commState.
						result = GZR.FX(() => GZR.FX(ref commState, (uint)System.Math.Max(LMR.FX(7988), baudRate)));
						if (result < LMR.FX(6808)) {
							throw new System.IO.IOException(GMR.FX(3515));
						}
						// Each field is first cleared with a mask, then its bits are set. For stop
						// bits, only two values set bits, and any other value leaves the field
						// cleared.
						flags = commState.CX;
						flags &= (uint)LMR.FX(6812);
						if (dataBits == LMR.FX(6816)) {
							flags |= (uint)LMR.FX(6820);
						} else {
							flags |= (uint)LMR.FX(6824);
						}
						flags &= (uint)LMR.FX(6828);
						if ((int)stopBits == LMR.FX(6832)) {
							flags |= (uint)LMR.FX(6836);
						} else if ((int)stopBits == LMR.FX(6840)) {
							flags |= (uint)LMR.FX(6844);
						}
						flags &= (uint)LMR.FX(6848);
						if (parity == LMR.FX(6852)) {
							flags |= (uint)LMR.FX(6856);
						}
						commState.CX = flags;
						result = GZR.FX(() => GZR.FX(currentHandle, LMR.FX(7980), ref commState));
						if (result < LMR.FX(6860)) {
							throw new System.IO.IOException(GMR.FX(3552));
						}
						result = GZR.FX(() => GZR.FX(currentHandle, LMR.FX(7984)));
						if (result < LMR.FX(6864)) {
							throw new System.IO.IOException(GMR.FX(3587));
						}
						// The flag is cleared only after every native call succeeds. If any call
						// throws, the flag stays set and the next KX retries the whole update.
						settingsChanged = LMR.FX(6868) != 0;
					}
				}
			} finally {
				System.Threading.Monitor.Exit(syncObject);
			}
		}

		/// <summary>
		/// The baud rate of this stream.
		/// </summary>
		public sealed override int FX {
			get {
				return settings.cy;
			}
			// The getter returns the cached setting. The setter hands the value, syncRoot and
			// settingsChanged to settings, and KX later sends the change to the device. The other
			// three settings properties work the same way.
			set {
				settings.FX(value, syncRoot, ref settingsChanged);
			}
		}

		/// <summary>
		/// Gets or sets the data bits of this stream.
		/// </summary>
		public sealed override int XX {
			get {
				return settings.cz;
			}
			set {
				settings.XX(value, syncRoot, ref settingsChanged);
			}
		}

		/// <summary>
		/// Gets or sets the stop bits of this stream.
		/// </summary>
		public sealed override VHR CX {
			get {
				return settings.da;
			}
			set {
				settings.FX(value, syncRoot, ref settingsChanged);
			}
		}

		/// <summary>
		/// Gets or sets the parity of this stream.
		/// </summary>
		public sealed override int OX {
			get {
				return settings.db;
			}
			set {
				settings.CX(value, syncRoot, ref settingsChanged);
			}
		}

		/// <summary>
		/// Gets or sets a value, in milliseconds, that determines how long the stream
		/// will attempt to read before timing out.
		/// </summary>
		public sealed override int ReadTimeout {
			get {
				return readTimeout;
			}
			set {
				// The value is stored without range checks.
				readTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets a value, in milliseconds, that determines how long the stream
		/// will attempt to write before timing out.
		/// </summary>
		public sealed override int WriteTimeout {
			get {
				return writeTimeout;
			}
			set {
				writeTimeout = value;
			}
		}
	}
}
