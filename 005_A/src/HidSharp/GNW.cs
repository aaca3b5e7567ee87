/*
 * Abstract device type that exposes its services through KF, looks them up by UUID, and opens a
 * stream bound to one chosen service.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace HidSharp
{
	[Guid("A7AEE7B8-893D-41B6-84F7-6BDA4EE3AA3F")]
	[ComVisible(true)]
	public abstract class GNW : HWW
	{
		protected GNW()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TBW MS()
		{
			return (TBW)base.MS();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TBW MS(VHW configuration)
		{
			return (TBW)base.MS(configuration);
		}

		public TBW MS(TOW service)
		{
			return MS(service, new VHW());
		}

		public TBW MS(TOW service, VHW configuration)
		{
			// Both arguments are passed through ZYW.FI before they are used.
			ZYW.FI(ZYW.FI(TYW.II, service), configuration);
			configuration = configuration.FI();
			// The service is stored under BHW.EI so that the configuration-only overload, and
			// subclasses opening the stream, can read the requested service back.
			configuration.XI(BHW.EI, service);
			return MS(configuration);
		}

		public TOW LS(VLW uuid)
		{
			TOW service;
			if (!IS(uuid, out service))
			{
				return null;
			}
			return service;
		}

		public virtual bool EF(VLW uuid)
		{
			TOW service;
			return IS(uuid, out service);
		}

		public virtual bool IS(VLW uuid, out TOW service)
		{
			TOW[] services = KF();
			// This is a linear scan, so the first service whose TI matches is returned and any
			// later duplicates are never reached.
			for (int i = 0; i < services.Length; i++)
			{
				TOW candidate = services[i];
				if (VLW.TI(candidate.TI, uuid))
				{
					service = candidate;
					return true;
				}
			}
			service = null;
			return false;
		}

		public override bool GF(Guid detail)
		{
			if (!base.GF(detail))
			{
				// Accepts one more detail on top of whatever the base accepts.
				return detail == QLW.JI;
			}
			return true;
		}

		public abstract TOW[] KF();

		public override string ToString()
		{
			// This fallback is returned when BA throws, because every exception from BA is
			// swallowed.
			string name = "HID Library";
			try
			{
				name = BA();
			}
			catch
			{
			}
			return name;
		}
	}
}
