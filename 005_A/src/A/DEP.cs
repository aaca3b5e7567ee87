/*
 * Represents one device known by a path, an id and a friendly name, and resolves the path to open
 * for one of its items. Item lists are loaded on demand: EnsureDeviceItems runs LoadDeviceItems
 * through PA, which hands JOO.ZH the device path and the callback. ZA, HA and AA then read the
 * loaded UVP array. YH walks related device nodes looking for an interface that matches the item's
 * type and returns its path, and HH opens a FYO stream on that path, closing it again if opening
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace A
{
    internal sealed class DEP : YEP
    {
        private string devicePath;

        private string deviceId;

        private string friendlyName;

        private UVP[] deviceItems;

        private object syncRoot;

        public DEP()
        {
        }

        /// <summary>
        /// Factory that also creates the lock object; an instance made with new DEP() has a null
        /// syncRoot, and the lock in EnsureDeviceItems would throw on it.
        /// </summary>
        internal static DEP PA(string path, string id, string name)
        {
            return new DEP
            {
                devicePath = path,
                deviceId = id,
                friendlyName = name,
                syncRoot = new object()
            };
        }

        /// <summary>
        /// Hands the device path and the callback to JOO.ZH and returns its result; LoadDeviceItems
        /// and UVP.LoadReports get their IntPtr handle only through this call.
        /// </summary>
        internal bool PA(Func<IntPtr, bool> callback)
        {
            return JOO.ZH(this.devicePath, callback);
        }

        private UVP GetDeviceItem(RKP configuration)
        {
            return (UVP)configuration.HH(KKP.DH);
        }

        /// <summary>
        /// Checks first that the item belongs to this device. The first JOO call resolves deviceId
        /// and the second moves from it to a starting node. Each loop pass reads that node's id,
        /// enumerates its devices and their interfaces of the item's type, and returns the first
        /// path that can be read. JOO.AH advances devInst, and the loop ends when it returns
        /// nonzero; finishing without a path throws.
        /// </summary>
        protected override string YH(RKP configuration)
        {
            UVP item = this.GetDeviceItem(configuration);
            if (item == null)
            {
                throw DQP.ZH(this, CDO.ZH(3478));
            }
            if (item.PH != this)
            {
                throw DQP.ZH(this, CDO.ZH(3531));
            }
            uint devInst;
            if (JOO.ZH(out devInst, this.deviceId, GDO.ZH(1228)) == 0)
            {
                if (JOO.ZH(out devInst, devInst, GDO.ZH(1232)) == 0)
                {
                    int result;
                    do
                    {
                        string childId;
                        if (JOO.ZH(devInst, out childId) == 0)
                        {
                            // An invalid info set is skipped rather than treated as an error, so
                            // the search moves on to the next node.
                            JOO.PAO infoSet = JOO.ZH(RQP.HH(item.OH), childId, IntPtr.Zero, (JOO.HAO)GDO.ZH(1236));
                            if (infoSet.ZH)
                            {
                                try
                                {
                                    JOO.IAO deviceInfo = default(JOO.IAO);
                                    // The size field is filled in before enumeration, because
                                    // these structures carry their own size.
                                    deviceInfo.ZH = Marshal.SizeOf(deviceInfo);
                                    int deviceIndex = 0;
                                    while (JOO.ZH(infoSet, deviceIndex, ref deviceInfo))
                                    {
                                        JOO.TAO interfaceData = default(JOO.TAO);
                                        interfaceData.ZH = Marshal.SizeOf(interfaceData);
                                        int interfaceIndex = 0;
                                        while (JOO.ZH(infoSet, ref deviceInfo, RQP.HH(item.OH), interfaceIndex, ref interfaceData))
                                        {
                                            string path;
                                            if (JOO.ZH(infoSet, ref interfaceData, out path))
                                            {
                                                return path;
                                            }
                                            // A path that cannot be read does not end the search;
                                            // the next interface index is tried.
                                            interfaceIndex++;
                                        }
                                        deviceIndex++;
                                    }
                                }
                                finally
                                {
                                    // Runs on both the early return and an exception, so the info
                                    // set is released even when a path is found.
                                    JOO.ZH(infoSet);
                                }
                            }
                        }
                        result = JOO.AH(out devInst, devInst, GDO.ZH(1256));
                    }
                    while (result == 0);
                }
            }
            throw DQP.ZH(this, string.Format(CDO.ZH(3606), item.OH));
        }

        protected override OVP HH(RKP configuration)
        {
            // The path is resolved before the stream is created, so a failed lookup throws without
            // allocating a stream.
            string path = this.YH(configuration);
            FYO stream = new FYO(this, this.GetDeviceItem(configuration));
            try
            {
                stream.VH(path);
                return stream;
            }
            catch
            {
                // Closing before rethrowing releases the stream when VH fails; on success the
                // caller owns the returned stream.
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Reloads the items on every call, not just the first; the lock keeps concurrent reloads
        /// from interleaving their writes to deviceItems.
        /// </summary>
        private void EnsureDeviceItems()
        {
            lock (this.syncRoot)
            {
                if (!this.PA(new Func<IntPtr, bool>(this.LoadDeviceItems)))
                {
                    throw DQP.ZH(this, CDO.ZH(3659));
                }
            }
        }

        public override NVP[] ZA()
        {
            this.EnsureDeviceItems();
            // Returns a copy so callers cannot replace entries in the cached array.
            return (NVP[])this.deviceItems.Clone();
        }

        public override bool HA(RQP type)
        {
            this.EnsureDeviceItems();
            // Copied to a local so the loop works on one array even if another thread reloads
            // deviceItems meanwhile.
            UVP[] items = this.deviceItems;
            for (int i = 0; i < items.Length; i++)
            {
                if (RQP.HH(items[i].OH, type))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool AA(RQP type, out NVP item)
        {
            this.EnsureDeviceItems();
            UVP[] items = this.deviceItems;
            for (int i = 0; i < items.Length; i++)
            {
                if (RQP.HH(items[i].OH, type))
                {
                    item = items[i];
                    return true;
                }
            }
            item = null;
            return false;
        }

        public override string AH()
        {
            return this.friendlyName;
        }

        public override string PH()
        {
            return this.OH;
        }

        /// <summary>
        /// Accepts whatever the base class accepts, plus LQP.ZH.
        /// </summary>
        public override bool DH(Guid guid)
        {
            if (!base.DH(guid))
            {
                return guid == LQP.ZH;
            }
            return true;
        }

        public override string OH
        {
            get
            {
                return this.devicePath;
            }
        }

        private bool LoadDeviceItems(IntPtr handle)
        {
            // A null result makes this return false, which makes EnsureDeviceItems throw and
            // leaves deviceItems unchanged.
            JOO.UPO[] rawItems = JOO.aga(handle);
            if (rawItems == null)
            {
                return false;
            }
            List<UVP> items = new List<UVP>();
            JOO.UPO rawItem;
            UVP item;
            for (int i = 0; i < rawItems.Length; i++)
            {
                rawItem = rawItems[i];
                item = new UVP(this, rawItem);
                items.Add(item);
            }
            this.deviceItems = items.ToArray();
            return true;
        }
    }
}
