/*
 * Abstract device list: subclasses supply TS, the array of devices. Lookups by NHV id scan that
 * array in order and take the first device whose AE matches through NHV.AE. The MS overloads cast
 * base results to UEP. The device overloads check the device and the config with ARV.QE, store the
 * device under YFV.HE in the config returned by QE, and open it through the config-only MS.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace A
{
    [ComVisible(true), Guid("A7AEE7B8-893D-41B6-84F7-6BDA4EE3AA3F")]
    public abstract class CYV : XXV
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new UEP MS()
        {
            return (UEP)base.MS();
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new UEP MS(NFV config)
        {
            return (UEP)base.MS(config);
        }
        public UEP MS(UGV device)
        {
            return this.MS(device, new NFV());
        }
        public UEP MS(UGV device, NFV config)
        {
            ARV.QE<NFV>(ARV.QE<UGV>(URV.BE, device), config);
            config = config.QE();
            config.KE(YFV.HE, device);
            return this.MS(config);
        }
        public UGV RS(NHV id)
        {
            UGV result;
            if (!this.IS(id, out result))
            {
                // RS returns null when no device matches, instead of throwing.
                return null;
            }
            return result;
        }
        public virtual bool LS(NHV id)
        {
            UGV device;
            return this.IS(id, out device);
        }
        public virtual bool IS(NHV id, out UGV device)
        {
            // TS is called once per lookup, and the first match wins, so later devices with the
            // same id are never returned.
            UGV[] devices = this.TS();
            for (int i = 0; i < devices.Length; i++)
            {
                UGV candidate = devices[i];
                if (NHV.AE(candidate.AE, id))
                {
                    device = candidate;
                    return true;
                }
            }
            device = null;
            return false;
        }
        public abstract UGV[] TS();
        public override bool ZQ(Guid guid)
        {
            // Also accepts IHV.TE on top of the base match.
            return base.ZQ(guid) || guid == IHV.TE;
        }
        public override string ToString()
        {
            string result = "DeviceList";
            try
            {
                // If AQ throws, the exception is swallowed and "DeviceList" is returned.
                result = this.AQ();
            }
            catch
            {
            }
            return result;
        }
    }
}
