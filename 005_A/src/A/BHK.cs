using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class BHK : PHK
    {
        public BHK(TUK entry, AQK.QYK device)
        {
            keDevEntry = entry;
            dh = device;
            ObjLock = new object();
        }

        /// <summary>
        /// Children are read from udev once and cached under the lock. A failed read leaves the
        /// cache null, so the next call tries again.
        /// </summary>
        public override NFK[] DL()
        {
            lock (ObjLock)
            {
                if (children == null)
                {
                    if (!keDevEntry.WI(ReadChildren))
                    {
                        throw TGK.DL((ZKK)keDevEntry, "Could not enumerate HID children from udev.");
                    }
                }
            }

            // Callers get a copy, so changes to the returned array do not touch the cache.
            return (NFK[])children.Clone();
        }

        public override GUK WL
        {
            get { return keDevEntry; }
        }
        public override JGK KL
        {
            get { return dh.DL.DL(); }
        }

        /// <summary>
        /// Returns false if any level of the udev listing fails, and then the cache is left unset.
        /// </summary>
        bool ReadChildren(IntPtr list)
        {
            var entries = AQK.DL(list, ref dh);
            if (entries == null) { return false; }

            List<ZFK> hidDevices = new List<ZFK>();

            foreach (var entry in entries)
            {
                var device = new ZFK(entry);
                hidDevices.Add(device);

                // Each child device's reports are listed through the same udev list.
                var reports = AQK.DL(list, ref device.lj);
                if (reports == null) { return false; }

                List<ZVK> hidReports = new List<ZVK>();
                foreach (var report in reports)
                {
                    var hidReport = new ZVK(report);
                    hidReports.Add(hidReport);
                }
                device.lk = hidReports.ToArray();
            }

            children = hidDevices.ToArray();
            return true;
        }

        internal AQK.QYK dh;
        ZFK[] children;
        TUK keDevEntry;
        object ObjLock;
    }
}
