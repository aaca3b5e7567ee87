/*
 * Adapts a native device API to the VAR base class. It lists device keys for two subsystems and
 * wraps each key into a ZPR through NSR or TAR. It also runs a caller's action while a native
 * context with a hotplug callback is active, and every event from that callback is forwarded to
 * XNR.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
	internal sealed class AAR : VAR
	{
		public AAR()
		{
		}

		protected override ICR EQ()
		{
			return new RDR();
		}

		/// <summary>
		/// Sets up a context and a subsystem handle and registers HotplugCallback on the context.
		/// It then runs action between paired setup and teardown calls on a state object; the
		/// finally block undoes the state change even if action throws.
		/// </summary>
		protected override void QQ(Action action)
		{
			using (var context = RPR.EQ(RPR.acc(IntPtr.Zero, (RPR.AJR)VQL.EQ(1884))))
			{
				VAR.JQ(context.Handle, PQL.EQ(4528));
				using (var result = RPR.EQ(RPR.HQ(PQL.EQ(4599))))
				{
					VAR.JQ(result.Handle, PQL.EQ(4622));
					var callback = new RPR.MJR(HotplugCallback);

					RPR.QQ(context.Handle, result.Handle);
					RPR.EQ(context.Handle, callback, IntPtr.Zero);
					RPR.QQ(context.Handle, callback, IntPtr.Zero);

					var state = RPR.abw();
					RPR.ZQ(state);
					RPR.GQ(RPR.HPR.QQ(context), state, RPR.ae);
					try
					{
						action();
						RPR.abu();
					}
					finally
					{
						RPR.WQ(RPR.HPR.QQ(context), state, RPR.ae);
						RPR.LQ(state);
					}

					// Keeps the delegate reachable until here, so the collector cannot reclaim it
					// while native code may still call it.
					GC.KeepAlive(callback);
				}
			}
		}

		/// <summary>
		/// Ignores all of its arguments; every event only notifies XNR.Instance.
		/// </summary>
		private static void HotplugCallback(IntPtr context, RPR.YJR eventType, IntPtr device, IntPtr userData)
		{
			XNR.Instance.aeg();
		}

		/// <summary>
		/// Returns an empty array when the subsystem handle is invalid or the enumeration call
		/// fails. Otherwise it walks the native list until it reaches an invalid entry, keeping
		/// only keys whose lookup returns zero.
		/// </summary>
		private object[] GetDeviceKeys(string subsystem)
		{
			var list = new List<RPR.CJR>();

			var result = RPR.EQ(RPR.HQ(subsystem));
			if (result.IsValid)
			{
				int ptr;
				if (RPR.EQ(VQL.EQ(1888), RPR.HPR.QQ(result), out ptr) == 0)
				{
					using (var list2 = RPR.EQ(ptr))
					{
						while (true)
						{
							using (var dev = RPR.EQ(RPR.ZQ(RPR.QPR.QQ(list2))))
							{
								if (!dev.IsValid)
									break;

								RPR.CJR v;
								if (RPR.EQ(RPR.QPR.QQ(dev), PQL.EQ(4691), out v) == 0)
									list.Add(v);
							}
						}
					}
				}
			}

			return list.Cast<object>().ToArray();
		}

		protected override object[] RQ()
		{
			return new object[VQL.EQ(1892)];
		}

		protected override object[] LQ()
		{
			return GetDeviceKeys(PQL.EQ(4599));
		}

		protected override object[] ZQ()
		{
			return GetDeviceKeys(PQL.EQ(4710));
		}

		protected override bool FQ(object key, out ZPR v)
		{
			v = NSR.RH((RPR.CJR)key);
			// Success depends on whether NSR produced a value, compared with an expected state
			// taken from VQL.
			return (v == null ? 1 : 0) == VQL.EQ(1896);
		}

		protected override bool GQ(object key, out ZPR v)
		{
			v = TAR.RH((RPR.CJR)key);
			return (v == null ? 1 : 0) == VQL.EQ(1900);
		}

		public override string MQ { get { return PQL.EQ(4745); } }

		public override bool IQ
		{
			get
			{
				if ((int)Environment.OSVersion.Platform == VQL.EQ(1904))
				{
					// Any exception from the native queries is swallowed, and control falls
					// through to the default result below.
					try
					{
						IntPtr vendor;
						var vret = RPR.EQ((RPR.VJR)(uint)VQL.EQ(1908), out vendor);
						IntPtr version;
						var iret = RPR.EQ((RPR.VJR)(uint)VQL.EQ(1912), out version);
						if (vret == 0 && iret == 0)
						{
							return ((long)vendor >= VQL.EQ(1916) ? VQL.EQ(1936) :
								(long)vendor != VQL.EQ(1920) ? VQL.EQ(1932) :
								((long)version < VQL.EQ(1924) ? 1 : 0) == VQL.EQ(1928) ? 1 : 0) != 0;
						}
					}
					catch { }
				}

				return VQL.EQ(1940) != 0;
			}
		}
	}
}
