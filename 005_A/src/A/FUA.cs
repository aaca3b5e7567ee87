/*
 * A stream over a handle opened by file name through GQL, with port settings held in _settings. RM
 * opens the handle, applies timeouts, stores the handle and starts reference counting with EM.
 * Setters pass new values to _settings under _settingsLock and raise _settingsChanged.
 * UpdateSettings then reads the control block with GQL.BS, rewrites it from _settings, writes it
 * back with GQL.TS and purges with GQL.NS. Flush brackets its native call between HM, which takes
 * a reference and throws once closed, and SM, which releases it; when the last reference goes, HE
 * closes both handles.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
	internal sealed partial class FUA : KUA
	{
		private IntPtr _handle;

		private IntPtr _closeEventHandle;

		private RUA _settings;

		private bool _settingsChanged;

		/// <summary>
		/// Guards both the values in _settings and the _settingsChanged flag, so a change is never
		/// lost between setting and applying.
		/// </summary>
		private object _settingsLock = new object();

		private int _readTimeout;

		private int _writeTimeout;

		public sealed override int QE
		{
			get
			{
				return this._settings.BB;
			}
			set
			{
				this._settings.HB(value, this._settingsLock, ref this._settingsChanged);
			}
		}

		public sealed override int BE
		{
			get
			{
				return this._settings.EB;
			}
			set
			{
				this._settings.SB(value, this._settingsLock, ref this._settingsChanged);
			}
		}

		public sealed override XQL TE
		{
			get
			{
				return this._settings.MB;
			}
			set
			{
				this._settings.IB(value, this._settingsLock, ref this._settingsChanged);
			}
		}

		public sealed override int EE
		{
			get
			{
				return this._settings.NB;
			}
			set
			{
				this._settings.RB(value, this._settingsLock, ref this._settingsChanged);
			}
		}

		public sealed override int ReadTimeout
		{
			get
			{
				return this._readTimeout;
			}
			set
			{
				this._readTimeout = value;
			}
		}

		public sealed override int WriteTimeout
		{
			get
			{
				return this._writeTimeout;
			}
			set
			{
				this._writeTimeout = value;
			}
		}

		internal FUA(EGA device) : base(device)
		{
			// Created in the constructor, so it exists even if RM is never called; the finalizer
			// closes it.
			this._closeEventHandle = GQL.SM();
		}

		internal void RM(string fileName)
		{
			IntPtr handle = GQL.JH(fileName, (GQL.DWA)ATL.EB(464), (GQL.ZWA)ATL.EB(468));
			// On failure, the last Win32 error is turned into an HRESULT and the file name is
			// built into the message.
			if (handle == (IntPtr)ATL.EB(472))
			{
				int hr = Marshal.GetHRForLastWin32Error();
				throw KXA.QB((EUA)this.DE, RTL.BB(2231) + fileName + RTL.BB(2292), hr);
			}
			GQL.IZA timeouts = default(GQL.IZA);
			timeouts.QB = (uint)ATL.EB(476);
			timeouts.EB = (uint)ATL.EB(480);
			timeouts.BB = (uint)ATL.EB(484);
			// _handle is not assigned yet, so HE could not close this handle; it is closed here
			// before throwing.
			if (!GQL.MS(handle, out timeouts))
			{
				int hr2 = Marshal.GetHRForLastWin32Error();
				GQL.YH(handle);
				throw KXA.QB((EUA)this.DE, RTL.BB(2297), hr2);
			}
			this._handle = handle;
			// Reference counting starts only after a usable handle has been stored.
			this.EM();
		}

		~FUA()
		{
			this.Close();
			GQL.YH(this._closeEventHandle);
		}

		protected override void Dispose(bool disposing)
		{
			// MM lets only the first close proceed, so the event is signalled and the reference
			// released at most once.
			if (!this.MM())
			{
				return;
			}
			// Signals the close event before dropping the reference held since RM; HE runs once
			// the count reaches zero.
			GQL.RS(this._closeEventHandle);
			this.SM();
			UTL.BB(this, disposing);
		}

		internal override void HE()
		{
			GQL.YH(ref this._handle);
			GQL.YH(ref this._closeEventHandle);
		}

		public override void Flush()
		{
			// Holding a reference keeps a concurrent close from releasing the handle during the
			// native flush.
			this.HM();
			try
			{
				GQL.HS(this._handle);
			}
			finally
			{
				this.SM();
			}
		}

		private static void InitDcb(ref GQL.SZA dcb)
		{
			dcb.EB = (uint)ATL.EB(520);
			dcb.CB = (ATL.EB(524) != 0);
		}

		private void UpdateSettings()
		{
			object settingsLock = this._settingsLock;
			lock (settingsLock)
			{
				// When nothing has changed, no native calls are made.
				if (!this._settingsChanged)
				{
					return;
				}
				// The flag is cleared before the native calls, so if one of them throws, nothing
				// retries until a setter raises it again.
				this._settingsChanged = (ATL.EB(528) != 0);
				GQL.SZA dcb = default(GQL.SZA);
				// The size field must be filled in before GQL.BS reads the current control block.
				dcb.QB = Marshal.SizeOf(typeof(GQL.SZA));
				if (!GQL.BS(this._handle, ref dcb))
				{
					int hr = Marshal.GetHRForLastWin32Error();
					throw KXA.QB((EUA)this.DE, RTL.BB(2385), hr);
				}
				int baudRate = this._settings.BB;
				XQL parity = this._settings.MB;
				int stopBits = this._settings.NB;
				FUA.InitDcb(ref dcb);
				// Checked casts throw OverflowException, for example for a negative baud rate or a
				// data-bits value above 255.
				dcb.BB = checked((uint)baudRate);
				dcb.SB = checked((byte)this._settings.EB);
				// Parity is compared with two values and mapped to a matching code; every other
				// parity falls through to the third code.
				dcb.IB = (byte)(((int)parity == ATL.EB(532)) ? ATL.EB(548) : (((int)parity == ATL.EB(536)) ? ATL.EB(544) : ATL.EB(540)));
				dcb.RB = (byte)((stopBits == ATL.EB(552)) ? ATL.EB(560) : ATL.EB(556));
				if (!GQL.TS(this._handle, ref dcb))
				{
					int hr2 = Marshal.GetHRForLastWin32Error();
					throw KXA.QB((EUA)this.DE, RTL.BB(2440), hr2);
				}
				// Purging runs only after the new control block has been accepted.
				uint purgeFlags = (uint)ATL.EB(564);
				if (!GQL.NS(this._handle, purgeFlags))
				{
					int hr3 = Marshal.GetHRForLastWin32Error();
					throw KXA.QB((EUA)this.DE, RTL.BB(2495), hr3);
				}
			}
		}
	}
}
