/*
 * Opens a serial device node through native calls, takes exclusive access, saves its terminal
 * attributes and switches a copy of them to raw mode, then writes baud rate, data bits, parity and
 * stop bits into the terminal. The constructor runs open, the exclusive ioctl and tcgetattr in
 * that order, and undoes the earlier steps before throwing whenever one fails. If applying
 * settings fails after that, the stream is disposed. The property setters hand SyncRoot and
 * _settingsChanged to SerialSettings. ApplySettings runs under SyncRoot and acts only while
 * _settingsChanged is set. Dispose restores the saved attributes, drops exclusive access and
 * closes the handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.Unix
{
	sealed partial class IoStream : CommonStream
	{
		readonly object SyncRoot;
		SerialSettings _settings;
		bool _settingsChanged;
		int _handle;
		NativeMethods.termios _oldSettings;
		NativeMethods.termios _newSettings;
		int _readTimeout;
		int _writeTimeout;
		
		internal IoStream(SerialDevice device)
			: base(device)
		{
			SyncRoot = new object();
			_settings = SerialSettings.Default;
			_settingsChanged = Constants.Int32(6908) != 0;
			
			string fileName = device.GetFileSystemName();
			// retryWithIdleTimeout wraps every native call here, so each call goes through the
			// same retry helper.
			int handle = NativeMethods.retryWithIdleTimeout(delegate
			{
				return NativeMethods.open(fileName, (NativeMethods.OpenFlags)Constants.Int32(8008));
			});
			
			if (handle < Constants.Int32(6912))
			{
				// Reads the error number left by the failed open. One specific code becomes a
				// peer-not-communicating exception, and any other code becomes an I/O exception
				// carrying the code's name.
				NativeMethods.IOReturn communicationsResult = (NativeMethods.IOReturn)Marshal.GetLastWin32Error();
				if ((int)communicationsResult == Constants.Int32(6916))
				{
					throw StreamUtility.CreatePeerNotCommunicatingException(device, Strings.Get(3618) + fileName + Strings.Get(3697));
				}
				else
				{
					throw StreamUtility.CreateIOException(device, Strings.Get(2579) + communicationsResult.ToString() + Strings.Get(2640));
				}
			}
			
			// TIOCEXCL puts the terminal in exclusive mode. If it fails, the handle is closed
			// because nothing else owns it yet.
			int result = NativeMethods.retryWithIdleTimeout(delegate
			{
				return NativeMethods.ioctl(handle, NativeMethods.TIOCEXCL);
			});
			if (result < Constants.Int32(6920))
			{
				NativeMethods.retryWithIdleTimeout(delegate
				{
					return NativeMethods.close(handle);
				});
				throw new IOException(Strings.Get(3700));
			}
			
			// The attributes saved in _oldSettings are the ones Dispose writes back.
			result = NativeMethods.retryWithIdleTimeout(delegate
			{
				return NativeMethods.tcgetattr(handle, out _oldSettings);
			});
			if (result < Constants.Int32(6924))
			{
				// Undoes the steps in reverse order: exclusive mode is released, then the handle
				// is closed.
				NativeMethods.retryWithIdleTimeout(delegate
				{
					return NativeMethods.ioctl(handle, NativeMethods.TIOCNXCL);
				});
				NativeMethods.retryWithIdleTimeout(delegate
				{
					return NativeMethods.close(handle);
				});
				throw new IOException(Strings.Get(3783));
			}
			
			// Raw mode is applied to a copy, so _oldSettings stays unchanged for the restore.
			_newSettings = _oldSettings;
			NativeMethods.cfmakeraw(ref _newSettings);
			// _handle is set before InitializeStream and ApplySettings because both read the
			// stream's handle.
			_handle = handle;
			InitializeStream();
			try
			{
				ApplySettings();
			}
			catch
			{
				// Dispose restores the attributes, clears exclusive mode and closes the handle
				// that was just stored.
				Dispose();
				throw;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			bool closed = Constants.Int32(6664) != 0;
			try
			{
				lock (SyncRoot)
				{
					// Exchange takes the handle and replaces it in one step. The teardown below
					// acts only on the value this call removed.
					int handle = Interlocked.Exchange(ref _handle, Constants.Int32(6668));
					
					if (handle >= Constants.Int32(6672))
					{
						NativeMethods.retryWithIdleTimeout(delegate
						{
							return NativeMethods.tcsetattr(handle, Constants.Int32(8012), ref _oldSettings);
						});
						NativeMethods.retryWithIdleTimeout(delegate
						{
							return NativeMethods.ioctl(handle, NativeMethods.TIOCNXCL);
						});
						NativeMethods.retryWithIdleTimeout(delegate
						{
							return NativeMethods.close(handle);
						});
						closed = Constants.Int32(6676) != 0;
					}
				}
			}
			catch
			{
			}
			
			if (closed)
			{
				OnClosed();
			}
			
			base.Dispose(disposing);
		}
		
		public override void Flush()
		{
			int handle = _handle;
			if (handle >= Constants.Int32(6680))
			{
				NativeMethods.retryWithIdleTimeout(delegate
				{
					return NativeMethods.tcdrain(handle);
				});
			}
		}
		
		/// <summary>
		/// startTime is an Environment.TickCount snapshot. For example, startTime 1000, timeout 500
		/// and current tick 1200 give 300, which is then capped by the constant. int arithmetic
		/// wraps consistently across a tick rollover. A timeout below the threshold returns a fixed
		/// value without checking the clock.
		/// </summary>
		static int GetTimeout(int startTime, int timeout)
		{
			int remaining;
			if (timeout < Constants.Int32(6684))
			{
				remaining = Constants.Int32(6688);
			}
			else
			{
				remaining = Math.Min(Constants.Int32(6692), startTime + timeout - Environment.TickCount);
				if (remaining < Constants.Int32(6696))
				{
					throw new TimeoutException(Strings.Get(3260));
				}
			}
			return remaining;
		}
		
		void ApplySettings()
		{
			lock (SyncRoot)
			{
				int handle = _handle;
				if (handle >= Constants.Int32(6840))
				{
					if (_settingsChanged)
					{
						int baudRate = _settings.BaudRate;
						int dataBits = _settings.DataBits;
						SerialParity parity = _settings.Parity;
						int stopBits = _settings.StopBits;
						
						int result = NativeMethods.retryWithIdleTimeout(delegate
						{
							// The requested rate is raised to at least a constant floor before
							// cfsetspeed.
							return NativeMethods.cfsetspeed(ref _newSettings, (uint)Math.Max(Constants.Int32(8024), baudRate));
						});
						if (result < Constants.Int32(6844))
						{
							throw new IOException(Strings.Get(3515));
						}
						
						// Each &= clears one field of the control flags before the chosen bits are
						// ORed in. Parity values other than the two tested, and stop-bit counts
						// other than the one tested, leave their field cleared.
						uint cflag = _newSettings.c_cflag;
						cflag &= (uint)Constants.Int32(6848);
						if (dataBits == Constants.Int32(6852))
						{
							cflag |= (uint)Constants.Int32(6856);
						}
						else
						{
							cflag |= (uint)Constants.Int32(6860);
						}
						cflag &= (uint)Constants.Int32(6864);
						if ((int)parity == Constants.Int32(6868))
						{
							cflag |= (uint)Constants.Int32(6872);
						}
						else if ((int)parity == Constants.Int32(6876))
						{
							cflag |= (uint)Constants.Int32(6880);
						}
						cflag &= (uint)Constants.Int32(6884);
						if (stopBits == Constants.Int32(6888))
						{
							cflag |= (uint)Constants.Int32(6892);
						}
						_newSettings.c_cflag = cflag;
						
						result = NativeMethods.retryWithIdleTimeout(delegate
						{
							return NativeMethods.tcsetattr(handle, Constants.Int32(8016), ref _newSettings);
						});
						if (result < Constants.Int32(6896))
						{
							throw new IOException(Strings.Get(3552));
						}
						
						// tcflush runs after the new attributes are set, discarding data queued
						// under the previous ones.
						result = NativeMethods.retryWithIdleTimeout(delegate
						{
							return NativeMethods.tcflush(handle, Constants.Int32(8020));
						});
						if (result < Constants.Int32(6900))
						{
							throw new IOException(Strings.Get(3587));
						}
						
						_settingsChanged = Constants.Int32(6904) != 0;
					}
				}
			}
		}
		
		/// <summary>
		/// These setters never touch the terminal; the values reach it only through ApplySettings.
		/// </summary>
		public sealed override int BaudRate
		{
			get
			{
				return _settings.BaudRate;
			}
			set
			{
				_settings.SetBaudRate(value, SyncRoot, ref _settingsChanged);
			}
		}
		
		public sealed override int DataBits
		{
			get
			{
				return _settings.DataBits;
			}
			set
			{
				_settings.SetDataBits(value, SyncRoot, ref _settingsChanged);
			}
		}
		
		public sealed override SerialParity Parity
		{
			get
			{
				return _settings.Parity;
			}
			set
			{
				_settings.SetParity(value, SyncRoot, ref _settingsChanged);
			}
		}
		
		public sealed override int StopBits
		{
			get
			{
				return _settings.StopBits;
			}
			set
			{
				_settings.SetStopBits(value, SyncRoot, ref _settingsChanged);
			}
		}
		
		/// <summary>
		/// The timeouts are stored as given, with no range check.
		/// </summary>
		public sealed override int ReadTimeout
		{
			get
			{
				return _readTimeout;
			}
			set
			{
				_readTimeout = value;
			}
		}
		
		public sealed override int WriteTimeout
		{
			get
			{
				return _writeTimeout;
			}
			set
			{
				_writeTimeout = value;
			}
		}
	}
}
