using System;
using System.Collections.Generic;

namespace HidSharp.DeviceItems
{
    sealed class HidStreamDeviceItem : DeviceItem
    {
        internal SHR.OWR _Capabilities;

        public HidStreamDeviceItem(MLR device, SHR.OWR capabilities)
        {
            _Device = device;
            _Capabilities = capabilities;
            _Lock = new object();
        }

        /// <summary>
        /// Enumeration happens once under the lock; later calls reuse the cached items.
        /// </summary>
        public override PVR[] GetReports()
        {
            lock (_Lock)
            {
                if (_Items == null) 
                { 
                    if (!_Device.OC(EnumerateItems))
                    { throw MYR.FX(_Device, GMR.FX(3066)); }
                }
            }

            // A copy of the array is returned so callers cannot replace cached entries.
            return (PVR[])_Items.Clone();
        }

        public override TLR Device
        {
            get { return _Device; }
        }

        public override GUR ReportDescriptor
        {
            get { return _Capabilities.FX.FX(); }
        }

        /// <summary>
        /// Builds all items and their fields before publishing, so a failure partway leaves _Items
        /// null and the next call retries.
        /// </summary>
        bool EnumerateItems(IntPtr pointer)
        {
            SHR.RWR[] reportItems = SHR.FX(pointer, ref _Capabilities);
            if (reportItems == null) { return LMR.FX(696) != 0; }

            var hidStreamItems = new List<GVR>();
            for (int i = LMR.FX(700); i < reportItems.Length; i += LMR.FX(716))
            {
                var hidStreamItem = new GVR(reportItems[i]);
                hidStreamItems.Add(hidStreamItem);

                SHR.LWR[] reportFields = SHR.FX(pointer, ref hidStreamItem.ls);
                if (reportFields == null) { return LMR.FX(704) != 0; }

                var hidStreamFields = new List<PYR>();
                for (int j = LMR.FX(708); j < reportFields.Length; j += LMR.FX(712))
                {
                    var hidStreamField = new PYR(reportFields[j]);
                    hidStreamFields.Add(hidStreamField);
                }
                // Fields are attached to each item before the item array is assigned to _Items.
                hidStreamItem.lt = hidStreamFields.ToArray();
            }
            _Items = hidStreamItems.ToArray();

            return LMR.FX(720) != 0;
        }

        private GVR[] _Items;
        private MLR _Device;
        private object _Lock;
    }
}
