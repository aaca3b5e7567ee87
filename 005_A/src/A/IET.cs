/*
 * PZT subclass for a device addressed by a path and an identifier. TP creates it and caches its
 * attributes. EnsureInfo lazily loads strings, report lengths and a rebuilt descriptor under a
 * lock, and gotInfo records which parts are done. ReportDescriptorBuilder probes the preparsed
 * data item by item to place each field, then writes collections, globals, usages and main items
 * through DescriptorWriter. Every device query runs as a callback through DoWithDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace A
{
    sealed partial class IET : PZT
    {
        /// <summary>
        /// Serializes EnsureInfo, so two callers never load the same part at once or update gotInfo
        /// concurrently.
        /// </summary>
        object lockObject;
        string devicePath;
        string identifier;
        string manufacturer;
        string productName;
        string serialNumber;
        int vendorID;
        int productID;
        int version;
        int maxInputReportLength;
        int maxOutputReportLength;
        int maxFeatureReportLength;
        byte[] reportDescriptor;
        MZT parentEntry;
        /// <summary>
        /// Bit mask of the ZET parts already loaded. It is set only after every requested part has
        /// been fetched successfully.
        /// </summary>
        ZET gotInfo;

        private IET()
        {
            lockObject = new object();
        }

        /// <summary>
        /// Returns null unless DoWithDevice reports success, so a caller never receives an instance
        /// whose attributes were not read.
        /// </summary>
        internal static IET TP(string devicePath, string identifier)
        {
            IET device = new IET();
            device.devicePath = devicePath;
            device.identifier = identifier;
            if (!device.DoWithDevice(handle =>
            {
                WDT.KJT attributes = default(WDT.KJT);
                // The struct's size field is filled with its unmanaged size before the attributes
                // query.
                attributes.YY = Marshal.SizeOf(attributes);
                if (!WDT.YY(handle, ref attributes))
                    return CUT.YY(7516) != 0;
                device.productID = attributes.PY;
                device.vendorID = attributes.sf;
                device.version = attributes.CY;
                return CUT.YY(7520) != 0;
            }))
                return null;
            return device;
        }

        /// <summary>
        /// Every query in this class reaches the device through this call with the stored path,
        /// passing its work as a callback that receives a handle.
        /// </summary>
        private bool DoWithDevice(Func<IntPtr, bool> action)
        {
            return WDT.YY(devicePath, action);
        }

        protected override EZT PY(PVT access)
        {
            // Loads the part selected by this CUT value before opening. If OY throws, the stream
            // is closed before the exception is rethrown, so it does not stay open.
            EnsureInfo((ZET)CUT.YY(3128));
            FVT stream = new FVT(this);
            try
            {
                stream.OY(devicePath);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Only the parts in flags that are not yet cached are fetched, all inside one DoWithDevice
        /// call. On failure gotInfo is left unchanged, so the next call retries every missing part.
        /// </summary>
        private void EnsureInfo(ZET flags)
        {
            lock (lockObject)
            {
                // For example, requesting A|B when A is cached leaves only B. Requesting only
                // cached parts returns at once.
                flags &= ~gotInfo;
                if (flags == 0)
                    return;
                if (!DoWithDevice(handle =>
                {
                    if (((int)flags & CUT.YY(7524)) != 0)
                    {
                        // TryGetString writes straight into the field. A failed read ends the
                        // callback before any later part is queried.
                        if (!TryGetString(handle, WDT.YY, out manufacturer))
                            return CUT.YY(7528) != 0;
                    }
                    if (((int)flags & CUT.YY(7532)) != 0)
                    {
                        if (!TryGetString(handle, WDT.PY, out productName))
                            return CUT.YY(7536) != 0;
                    }
                    if (((int)flags & CUT.YY(7540)) != 0)
                    {
                        if (!TryGetString(handle, WDT.CY, out serialNumber))
                            return CUT.YY(7544) != 0;
                    }
                    if (((int)flags & CUT.YY(7548)) != 0)
                    {
                        IntPtr preparsed;
                        if (!WDT.YY(handle, out preparsed))
                            return CUT.YY(7552) != 0;
                        // The finally block releases the preparsed data on every exit, including
                        // the early returns inside it.
                        try
                        {
                            WDT.WJT caps;
                            int result = WDT.YY(preparsed, out caps);
                            if (result != WDT.qx)
                                return CUT.YY(7556) != 0;
                            maxInputReportLength = caps.CY;
                            maxOutputReportLength = caps.TY;
                            maxFeatureReportLength = caps.KY;
                            // A NotImplementedException from the builder leaves the descriptor
                            // null while the three lengths stay cached, so HY later throws
                            // NotSupportedException. Any other exception fails the whole
                            // EnsureInfo call.
                            try
                            {
                                reportDescriptor = new ReportDescriptorBuilder().Build(preparsed, caps);
                            }
                            catch (NotImplementedException)
                            {
                                reportDescriptor = null;
                            }
                            catch
                            {
                                return CUT.YY(7560) != 0;
                            }
                        }
                        finally
                        {
                            WDT.TY(preparsed);
                        }
                    }
                    return CUT.YY(7564) != 0;
                }))
                    throw BVT.YY(this, PUT.YY(7822));
                gotInfo |= flags;
            }
        }

        /// <summary>
        /// The getter's third argument is the buffer size in bytes: the char count times
        /// Marshal.SystemDefaultCharSize, for example 128 chars times 2 gives 256. On failure value
        /// is null, and the result is true only when the last Win32 error equals a CUT constant.
        /// </summary>
        private bool TryGetString(IntPtr handle, Func<IntPtr, char[], int, bool> getter, out string value)
        {
            char[] buffer = new char[CUT.YY(3132)];
            if (!getter(handle, buffer, Marshal.SystemDefaultCharSize * buffer.Length))
            {
                value = null;
                return Marshal.GetLastWin32Error() == CUT.YY(3136);
            }
            value = WDT.YY(buffer);
            return CUT.YY(3140) != 0;
        }

        /// <summary>
        /// Reads the string again from the device without touching the cached field. A failure
        /// throws the same error that EnsureInfo uses.
        /// </summary>
        private string GetString(Func<IntPtr, char[], int, bool> getter)
        {
            string result = null;
            if (!DoWithDevice(handle =>
            {
                if (!TryGetString(handle, getter, out result))
                    return CUT.YY(7568) != 0;
                return CUT.YY(7572) != 0;
            }))
                throw BVT.YY(this, PUT.YY(7822));
            return result;
        }

        /// <summary>
        /// The cache is always loaded first. When options has the CUT-selected bit, the
        /// manufacturer is read again from the device instead of from the cached field.
        /// </summary>
        public override string WY(VIT options)
        {
            EnsureInfo((ZET)CUT.YY(3144));
            if (((int)options & CUT.YY(3148)) != 0)
                return GetString(WDT.YY);
            return manufacturer;
        }

        /// <summary>
        /// Same pattern as WY, applied to the product name.
        /// </summary>
        public override string ZY(VIT options)
        {
            EnsureInfo((ZET)CUT.YY(3152));
            if (((int)options & CUT.YY(3156)) != 0)
                return GetString(WDT.PY);
            return productName;
        }

        /// <summary>
        /// Unlike WY and ZY, options has no effect here. The cached value can be null when
        /// TryGetString accepted a failed read.
        /// </summary>
        public override string RY(VIT options)
        {
            EnsureInfo((ZET)CUT.YY(3160));
            return serialNumber;
        }

        /// <summary>
        /// Each length getter loads its part on demand, then reads the field without holding the
        /// lock.
        /// </summary>
        public override int VY()
        {
            EnsureInfo((ZET)CUT.YY(3164));
            return maxInputReportLength;
        }

        public override int EY()
        {
            EnsureInfo((ZET)CUT.YY(3168));
            return maxOutputReportLength;
        }

        public override int FY()
        {
            EnsureInfo((ZET)CUT.YY(3172));
            return maxFeatureReportLength;
        }

        /// <summary>
        /// The array is read into a local once. Callers get a clone, so changing it cannot alter
        /// the cached descriptor.
        /// </summary>
        public override byte[] HY()
        {
            EnsureInfo((ZET)CUT.YY(3176));
            byte[] descriptor = reportDescriptor;
            if (descriptor == null)
                throw new NotSupportedException(PUT.YY(7861));
            return (byte[])descriptor.Clone();
        }

        /// <summary>
        /// After the first successful lookup the entry is kept in parentEntry. The callback
        /// overwrites found each time it runs, so the last reported entry is kept. If nothing is
        /// found, base.BY is returned and nothing is cached, so later calls search again.
        /// </summary>
        public override MZT BY()
        {
            if (parentEntry != null)
                return parentEntry;
            ParentEntry found = null;
            WDT.YY(identifier, new WDT.CDT((handle, info, path, index) =>
            {
                found = new ParentEntry(path, index);
                return CUT.YY(7576) != 0;
            }));
            if (found != null)
            {
                parentEntry = found;
                return found;
            }
            return base.BY();
        }

        /// <summary>
        /// Starts from the node found for identifier and keeps advancing with WDT.CY while it
        /// returns 0. For each node's instance id, every entry that yields both an id and a parent
        /// id adds a PUT prefix followed by the parent id. If the first lookup fails, the array is
        /// empty.
        /// </summary>
        public override string[] GY()
        {
            uint node;
            string instanceId;
            List<string> paths = new List<string>();
            if (WDT.YY(identifier, out node))
            {
                if (WDT.YY(out node, node, CUT.YY(3180)) == 0)
                {
                    int result;
                    do
                    {
                        if (WDT.YY(node, out instanceId) == 0)
                        {
                            WDT.YY(WDT.qu, instanceId, new WDT.YDT((devInfo, data, interfaceData, description, path) =>
                            {
                                string id;
                                if (WDT.YY(devInfo, ref data, out id))
                                {
                                    string parentId;
                                    if (WDT.PY(devInfo, ref data, out parentId))
                                        paths.Add(PUT.YY(14511) + parentId);
                                }
                            }));
                        }
                        result = WDT.CY(out node, node, CUT.YY(3184));
                    } while (result == 0);
                }
            }
            return paths.ToArray();
        }

        public override string TY()
        {
            return KY;
        }

        /// <summary>
        /// When the base rejects the guid, the result is whether it equals OVT.get_YY(). When the
        /// base accepts it, a CUT constant decides.
        /// </summary>
        public override bool SY(Guid guid)
        {
            if (!base.SY(guid))
                return guid == OVT.get_YY();
            return CUT.YY(3188) != 0;
        }

        public override string KY
        {
            get { return devicePath; }
        }

        public override int IY
        {
            get { return vendorID; }
        }

        public override int JY
        {
            get { return productID; }
        }

        public override int LY
        {
            get { return version; }
        }

        /// <summary>
        /// Fixed path and index pair as reported by the enumeration in BY.
        /// </summary>
        sealed class ParentEntry : MZT
        {
            string path;
            int index;

            public ParentEntry(string path, int index)
            {
                this.path = path;
                this.index = index;
            }

            public override string YY
            {
                get { return path; }
            }

            public override int PY
            {
                get { return index; }
            }
        }

        /// <summary>
        /// Mutable struct whose methods share writer, nodes, reports and currentPath. Build sets
        /// all of these up first, so it must be the entry point, and it must be called on the same
        /// instance that holds that state.
        /// </summary>
        struct ReportDescriptorBuilder
        {
            DescriptorWriter writer;
            IntPtr preparsed;
            List<ushort> currentPath;
            WDT.RJT[] nodes;
            ReportItems[] reports;

            /// <summary>
            /// Zeroes the buffer and writes reportID at a CUT index, so each probe starts from an
            /// empty report.
            /// </summary>
            static void ClearReport(byte[] report, byte reportID)
            {
                Array.Clear(report, CUT.YY(3192), report.Length);
                report[CUT.YY(3196)] = reportID;
            }

            /// <summary>
            /// Selects the byte by shifting bit right and the position within it by masking. The
            /// shift, mask and comparison values come from the CUT table.
            /// </summary>
            static bool IsBitSet(byte[] report, int bit)
            {
                return ((report[bit >> CUT.YY(3200)] & CUT.YY(3204) << (bit & CUT.YY(3208) & CUT.YY(3212))) == CUT.YY(3216) ? 1 : 0) == CUT.YY(3220);
            }

            /// <summary>
            /// Steps bit upward, testing bit plus a fixed CUT offset, until a set bit is found or
            /// limit is reached. Stopping at limit gives the same totalBits value that WriteReports
            /// uses for fields it cannot place.
            /// </summary>
            void FindBitOffset(byte[] report, ItemInfo item, int limit)
            {
                int bit = CUT.YY(3224);
                while (bit < limit && !IsBitSet(report, bit + CUT.YY(3232)))
                    bit += CUT.YY(3228);
                item.BitOffset = bit;
            }

            /// <summary>
            /// Writes a fixed set of globals and then the count. DescriptorWriter drops any global
            /// that repeats its last value, so a repeated call adds only what changed.
            /// </summary>
            void WriteBitGlobals(int count)
            {
                writer.Add((QVT)CUT.YY(3236), CUT.YY(3240));
                writer.Add((QVT)CUT.YY(3244), CUT.YY(3248));
                writer.Add((QVT)CUT.YY(3252), CUT.YY(3256));
                writer.Add((QVT)CUT.YY(3260), CUT.YY(3264));
                writer.Add((QVT)CUT.YY(3268), (uint)CUT.YY(3272));
                writer.Add((QVT)CUT.YY(3276), (uint)CUT.YY(3280));
                writer.Add((QVT)CUT.YY(3284), (uint)CUT.YY(3288));
                writer.Add((QVT)CUT.YY(3292), (uint)count);
            }

            /// <summary>
            /// Writes a filler main item of gap units when gap exceeds a CUT threshold. If gap is
            /// not larger, nothing is written and position does not move. For example, position 8
            /// and target 16 give gap 8; if 8 is above the threshold, position becomes 16.
            /// </summary>
            void WritePadding(YIT mainItem, int target, ref int position)
            {
                if (position > target)
                    throw new NotImplementedException();
                int gap = target - position;
                if (gap > CUT.YY(3296))
                {
                    WriteBitGlobals(gap);
                    writer.Add(mainItem, (uint)CUT.YY(3300));
                    position += gap;
                }
            }

            /// <summary>
            /// For one report type, items are grouped by report ID. Each item is probed for its bit
            /// offset, then the items are written in offset order with padding before each one and
            /// after the last.
            /// </summary>
            void WriteReports(WDT.TJT type, YIT mainItem)
            {
                ReportItems items = reports[(int)type];
                byte[] report = new byte[items.ReportLength];
                IGrouping<byte, ItemInfo>[] groups = items.Items.GroupBy(GetReportID).ToArray();
                for (int g = CUT.YY(3304); g < groups.Length; g += CUT.YY(3452))
                {
                    IGrouping<byte, ItemInfo> group = groups[g];
                    byte reportID = group.Key;
                    ItemInfo[] groupItems = group.ToArray();
                    if (reportID != 0)
                        writer.Add((QVT)CUT.YY(3308), (uint)reportID);
                    // Bits in the report after a CUT prefix. An item whose offset equals this
                    // value is treated differently by the filter below.
                    int totalBits = (report.Length - CUT.YY(3312)) * CUT.YY(3316);

                    for (int i = CUT.YY(3320); i < groupItems.Length; i += CUT.YY(3368))
                    {
                        ItemInfo item = groupItems[i];
                        bool isButton = item.IsButton;
                        WDT.EJT caps = item.Caps;
                        if (caps.PY != 0)
                            throw new NotImplementedException();
                        // When caps.so is set, the usage span (BY minus HY plus a CUT constant) is
                        // used; otherwise a CUT default. For buttons this count becomes
                        // ElementSize.
                        int count = caps.so != 0 ? caps.BY - caps.HY + CUT.YY(3328) : CUT.YY(3324);
                        if (isButton)
                        {
                            item.ElementSize = count;
                            item.ElementCount = CUT.YY(3332);
                        }
                        else
                        {
                            item.ElementSize = caps.ss;
                            item.ElementCount = caps.sr;
                        }
                        ClearReport(report, reportID);
                        // The probe depends on count. A count equal to ElementSize sets usage HY
                        // and looks for the changed bit, and a status of ra marks the item at
                        // totalBits. A count equal to a CUT constant writes a full value buffer.
                        // Any other count goes straight to totalBits.
                        if (count == item.ElementSize)
                        {
                            WDT.SJT usage = default(WDT.SJT);
                            usage.YY = caps.HY;
                            usage.sl = (uint)CUT.YY(3336);
                            int usageCount = CUT.YY(3340);
                            int status = WDT.YY(type, ref usage, ref usageCount, preparsed, report, report.Length);
                            if (status == WDT.qx)
                                FindBitOffset(report, item, totalBits);
                            else if (status == WDT.ra)
                                item.BitOffset = totalBits;
                            else
                                throw new NotImplementedException();
                        }
                        else if (count == CUT.YY(3344))
                        {
                            int bits = item.ElementSize * item.ElementCount;
                            // The buffer length is derived from bits with two CUT constants, and
                            // every byte is filled with the same CUT value.
                            byte[] values = new byte[(bits + CUT.YY(3348)) / CUT.YY(3352)];
                            for (int j = CUT.YY(3356); j < values.Length; j += CUT.YY(3364))
                                values[j] = (byte)CUT.YY(3360);
                            int status = WDT.YY(type, caps.YY, caps.CY, caps.ta, values, (ushort)values.Length, preparsed, report, report.Length);
                            if (status == WDT.qx)
                                FindBitOffset(report, item, totalBits);
                            else
                                throw new NotImplementedException();
                        }
                        else
                            item.BitOffset = totalBits;
                    }

                    int position = CUT.YY(3372);
                    // Items are filtered on whether their offset equals totalBits, compared
                    // against a CUT constant, then grouped by offset in ascending order. Items
                    // sharing an offset must match on every compared caps field, size and count.
                    IGrouping<int, ItemInfo>[] offsetGroups = group
                        .Where(entry => (entry.BitOffset == totalBits ? 1 : 0) == CUT.YY(7580))
                        .GroupBy(GetBitOffset)
                        .OrderBy(GetKey)
                        .ToArray();
                    for (int k = CUT.YY(3376); k < offsetGroups.Length; k += CUT.YY(3448))
                    {
                        ItemInfo[] sameOffset = offsetGroups[k].ToArray();
                        ItemInfo first = sameOffset[CUT.YY(3380)];
                        for (int m = CUT.YY(3384); m < sameOffset.Length; m += CUT.YY(3388))
                        {
                            ItemInfo other = sameOffset[m];
                            if (other.IsButton != first.IsButton || other.Caps.MY != first.Caps.MY || other.Caps.PY != first.Caps.PY || other.Caps.sq != first.Caps.sq || other.Caps.so != first.Caps.so || other.Caps.sp != first.Caps.sp || other.ElementSize != first.ElementSize || other.ElementCount != first.ElementCount)
                                throw new NotImplementedException();
                        }

                        bool isButton = first.IsButton;
                        WDT.EJT caps = first.Caps;
                        int offset = first.BitOffset;
                        int bits = first.ElementSize * first.ElementCount;
                        // An offset behind the current position means overlapping fields, which
                        // are not supported.
                        if (position > offset)
                            throw new NotImplementedException();
                        // The collection chain is switched before padding, so the filler is
                        // written inside the first item's collection.
                        SetCollection(caps.CY);
                        WritePadding(mainItem, offset, ref position);
                        // Each item at this offset adds its usage page, then a usage range or a
                        // single usage chosen by caps.so. The shared size fields are written once
                        // afterwards.
                        for (int n = CUT.YY(3392); n < sameOffset.Length; n += CUT.YY(3412))
                        {
                            WDT.EJT itemCaps = sameOffset[n].Caps;
                            writer.Add((QVT)CUT.YY(3396), (uint)itemCaps.YY);
                            uint usageMin = itemCaps.ta;
                            uint usageMax = itemCaps.so != 0 ? itemCaps.RY : usageMin;
                            if (itemCaps.so != 0)
                            {
                                writer.Add((WET)CUT.YY(3400), usageMin);
                                writer.Add((WET)CUT.YY(3404), usageMax);
                            }
                            else
                            {
                                writer.Add((WET)CUT.YY(3408), usageMin);
                            }
                        }
                        if (isButton)
                        {
                            WriteBitGlobals(first.ElementSize);
                        }
                        else
                        {
                            writer.Add((QVT)CUT.YY(3416), caps.sw);
                            writer.Add((QVT)CUT.YY(3420), caps.sx);
                            writer.Add((QVT)CUT.YY(3424), caps.sy);
                            writer.Add((QVT)CUT.YY(3428), caps.sz);
                            writer.Add((QVT)CUT.YY(3432), caps.sv);
                            writer.Add((QVT)CUT.YY(3436), caps.su);
                            writer.Add((QVT)CUT.YY(3440), (uint)first.ElementCount);
                            writer.Add((QVT)CUT.YY(3444), (uint)first.ElementSize);
                        }
                        writer.Add(mainItem, (uint)caps.sn);
                        // For example, two 8-bit values advance position by 16.
                        position += bits;
                    }
                    // Pads the tail so each report ID's fields reach totalBits.
                    WritePadding(mainItem, totalBits, ref position);
                }
            }

            /// <summary>
            /// Writes the node's global and local items, then opens it with a main item. A node
            /// whose get_YY() is nonzero throws.
            /// </summary>
            void WriteCollection(ushort index)
            {
                WDT.RJT node = nodes[index];
                if (node.get_YY() != 0)
                    throw new NotImplementedException();
                writer.Add((QVT)CUT.YY(3456), (uint)node.PY);
                writer.Add((WET)CUT.YY(3460), (uint)node.YY);
                writer.Add((YIT)CUT.YY(3464), (uint)node.sh);
            }

            void EndCollection()
            {
                writer.Add((YIT)CUT.YY(3468), (uint)CUT.YY(3472));
            }

            /// <summary>
            /// Finds the common prefix of the two paths, closes the collections beyond it from the
            /// innermost outward, then opens the new ones from the outermost inward. For example,
            /// going from [0,2,5] to [0,3] closes 5 and then 2, then opens 3.
            /// </summary>
            void SetPath(List<ushort> path)
            {
                int common = Math.Min(currentPath.Count, path.Count);
                int i = CUT.YY(3476);
                for (; i < common; i += CUT.YY(3480))
                {
                    if (currentPath[i] != path[i])
                        break;
                }
                while (currentPath.Count > i)
                {
                    EndCollection();
                    currentPath.RemoveAt(currentPath.Count - CUT.YY(3484));
                }
                int j = i;
                while (j < path.Count)
                {
                    ushort index = path[j];
                    currentPath.Add(index);
                    WriteCollection(index);
                    j += CUT.YY(3488);
                }
            }

            /// <summary>
            /// Returns early when a CUT-selected entry of currentPath already equals index.
            /// Otherwise it follows each node's CY up to node 0 and reverses the chain into
            /// root-first order. The walk relies on every parent chain reaching 0.
            /// </summary>
            void SetCollection(ushort index)
            {
                List<ushort> current = currentPath;
                if (current.Count >= CUT.YY(3492))
                {
                    if (current[current.Count - CUT.YY(3496)] == index)
                        return;
                }
                List<ushort> path = new List<ushort>();
                while (true)
                {
                    path.Add(index);
                    if (index == 0)
                        break;
                    index = nodes[index].CY;
                }
                path.Reverse();
                SetPath(path);
            }

            /// <summary>
            /// A returned count that differs from the expected one throws. Buttons are stored
            /// before values in reports, indexed by type.
            /// </summary>
            void ReadItems(WDT.TJT type, ushort buttonCount, ushort valueCount, ushort reportLength)
            {
                ReportItems items = new ReportItems();
                WDT.EJT[] buttonCaps = new WDT.EJT[buttonCount];
                WDT.EJT[] valueCaps = new WDT.EJT[valueCount];
                ushort count = buttonCount;
                if (count > CUT.YY(3500))
                {
                    if (WDT.YY(type, buttonCaps, ref count, preparsed) != WDT.qx || count != buttonCount)
                        throw new NotImplementedException();
                }
                count = valueCount;
                if (count > CUT.YY(3504))
                {
                    if (WDT.PY(type, valueCaps, ref count, preparsed) != WDT.qx || count != valueCount)
                        throw new NotImplementedException();
                }
                // ReportItems holds the buttons and values as one array, so GroupBy in
                // WriteReports sees both kinds together.
                items.Items = buttonCaps.Select(CreateButtonItem).Concat(valueCaps.Select(CreateValueItem)).ToArray();
                items.ReportLength = reportLength;
                reports[(int)type] = items;
            }

            /// <summary>
            /// The order matters. Nodes and all three report types are loaded before any writing.
            /// The root path is opened, each type is written, and SetPath with an empty list closes
            /// every collection still open before the bytes are produced.
            /// </summary>
            public byte[] Build(IntPtr preparsed, WDT.WJT caps)
            {
                writer = new DescriptorWriter();
                this.preparsed = preparsed;
                nodes = new WDT.RJT[caps.MY];
                int count = nodes.Length;
                // A node count that differs from caps.MY throws NotImplementedException, which
                // EnsureInfo turns into a null descriptor.
                if (WDT.YY(nodes, ref count, preparsed) != WDT.qx || count != nodes.Length)
                    throw new NotImplementedException();
                reports = new ReportItems[CUT.YY(3508)];
                ReadItems((WDT.TJT)CUT.YY(3512), caps.WY, caps.ZY, caps.CY);
                ReadItems((WDT.TJT)CUT.YY(3516), caps.SY, caps.VY, caps.TY);
                ReadItems((WDT.TJT)CUT.YY(3520), caps.FY, caps.HY, caps.KY);
                currentPath = new List<ushort>();
                SetPath(new List<ushort>() { (ushort)CUT.YY(3524) });
                WriteReports((WDT.TJT)CUT.YY(3528), (YIT)CUT.YY(3532));
                WriteReports((WDT.TJT)CUT.YY(3536), (YIT)CUT.YY(3540));
                WriteReports((WDT.TJT)CUT.YY(3544), (YIT)CUT.YY(3548));
                SetPath(new List<ushort>());
                return writer.ToArray();
            }

            static byte GetReportID(ItemInfo item)
            {
                return item.Caps.sm;
            }

            static int GetBitOffset(ItemInfo item)
            {
                return item.BitOffset;
            }

            static int GetKey(IGrouping<int, ItemInfo> group)
            {
                return group.Key;
            }

            static ItemInfo CreateButtonItem(WDT.EJT caps)
            {
                ItemInfo item = new ItemInfo();
                item.IsButton = CUT.YY(3552) != 0;
                item.Caps = caps;
                return item;
            }

            static ItemInfo CreateValueItem(WDT.EJT caps)
            {
                ItemInfo item = new ItemInfo();
                item.IsButton = CUT.YY(3556) != 0;
                item.Caps = caps;
                return item;
            }

            sealed class ItemInfo
            {
                public int BitOffset;
                public WDT.EJT Caps;
                public bool IsButton;
                public int ElementSize;
                public int ElementCount;
            }

            sealed class ReportItems
            {
                public ItemInfo[] Items;
                public int ReportLength;
            }
        }

        /// <summary>
        /// Keeps items in order. The QVT overloads remember each global's last value and drop an
        /// exact repeat; WET and YIT items are always appended.
        /// </summary>
        sealed class DescriptorWriter
        {
            Dictionary<QVT, uint> globals;
            List<LDT> items;

            public DescriptorWriter()
            {
                globals = new Dictionary<QVT, uint>();
                items = new List<LDT>();
            }

            public void Add(QVT type, uint value)
            {
                uint last;
                if (globals.TryGetValue(type, out last))
                {
                    if (last == value)
                        return;
                }
                globals[type] = value;
                LDT item = new LDT();
                item.set_YY((ZST)CUT.YY(3560));
                item.set_YY(type);
                item.set_YY(value);
                items.Add(item);
            }

            public void Add(QVT type, int value)
            {
                uint last;
                if (globals.TryGetValue(type, out last))
                {
                    // The comparison casts the stored uint, so the same bits given as int or uint
                    // count as a repeat.
                    if ((int)last == value)
                        return;
                }
                globals[type] = (uint)value;
                LDT item = new LDT();
                item.set_YY((ZST)CUT.YY(3564));
                item.set_YY(type);
                item.set_PY(value);
                items.Add(item);
            }

            public void Add(WET type, uint value)
            {
                LDT item = new LDT();
                item.set_YY((ZST)CUT.YY(3568));
                item.set_YY(type);
                item.set_YY(value);
                items.Add(item);
            }

            public void Add(YIT type, uint value)
            {
                LDT item = new LDT();
                item.set_YY((ZST)CUT.YY(3572));
                item.set_YY(type);
                item.set_YY(value);
                items.Add(item);
            }

            /// <summary>
            /// Serialization is done by LDT.YY, which receives the full item list and fills the
            /// output list.
            /// </summary>
            public byte[] ToArray()
            {
                List<byte> bytes = new List<byte>();
                LDT.YY(items, bytes);
                return bytes.ToArray();
            }
        }
    }
}
