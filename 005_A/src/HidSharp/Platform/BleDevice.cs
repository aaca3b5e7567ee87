using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace HidSharp.Platform
{
    /// <summary>
    /// Base for Bluetooth Low Energy devices, with lookup of services by UUID.
    /// </summary>
    [ComVisible(true), Guid("A7AEE7B8-893D-41B6-84F7-6BDA4EE3AA3F")]
    public abstract class BleDevice : PGR
    {
		public abstract EGR[] GetServices();

		protected BleDevice()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new EDR OC()
        {
            return (EDR)base.OC();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new EDR OC(GYR configuration)
        {
            return (EDR)base.OC(configuration);
        }

        public EDR OC(EGR service)
        {
            return OC(service, new GYR());
        }

		/// <summary>
		/// Copies the configuration before attaching the service, so the caller's object is left
		/// unchanged.
		/// </summary>
		public EDR OC(EGR service, GYR configuration)
		{
			ISR.FX<GYR>(ISR.FX<EGR>(ESR.FX, service), configuration);
			configuration = configuration.XX();
			configuration.XX(YYR.BX, service);

			return OC(configuration);
		}

		public EGR GetServiceOrNull(GUR uuid)
		{
			EGR service;
			if (!TryGetService(uuid, out service)) { return null; }
			return service;
		}

		public virtual bool HasService(GUR uuid)
        {
			EGR service;
			return TryGetService(uuid, out service);
        }

        /// <summary>
        /// Linear search that returns the first service whose UUID matches; subclasses may override
        /// it.
        /// </summary>
        public virtual bool TryGetService(GUR uuid, out EGR service)
        {
			foreach (var current in GetServices())
			{
				if (GUR.XX(current.RX, uuid))
				{
					service = current;
					return LMR.FX(1352) != 0;
				}
			}

			service = null;
			return LMR.FX(1360) != 0;
		}

		public override bool LX(Guid s)
		{
			return base.LX(s) ? LMR.FX(1364) != 0 : s == CUR.OX;
		}

		/// <summary>
		/// Falls back to a fixed string when the name lookup throws, so ToString never throws.
		/// </summary>
		public override string ToString()
        {
            var text = GMR.FX(4045);

            try
            {
                text = CX();
            }
            catch
            {
            }

            return text;
        }
    }
}
