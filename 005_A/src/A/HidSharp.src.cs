/*
 * Represents one HID device reached by a path and an instance id. The factory opens the device
 * once to read its identifying attributes; strings and report capabilities are fetched later, on
 * demand, under a lock, and cached behind a set of loaded flags. A nested struct rebuilds a report
 * descriptor from the preparsed data. It loads value and button capabilities for three report
 * types and finds each item's bit position by setting it in a zeroed scratch report. It then
 * writes collection, global, local and main items through a builder that drops repeated global
 * values.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    internal sealed class TCP : DZP
    {
        /// <summary>
        /// Each kind of info is a distinct bit, so one call can request several kinds and _loaded
        /// can record them together.
        /// </summary>
        [Flags]
        private enum InfoFlags
        {
            Manufacturer = 1,
            ProductName = 2,
            SerialNumber = 4,
            ReportInfo = 8
        }

        /// <summary>
        /// Records which info has been read successfully; it only gains bits, and only inside
        /// RequireInfo under _lock.
        /// </summary>
        private InfoFlags _loaded;
        private string _path;
        private string _id;
        private string _manufacturer;
        private string _productName;
        private string _serialNumber;
        /// <summary>
        /// These three are set once by ND and never refreshed, unlike the lazily loaded fields.
        /// </summary>
        private int _vendorID;
        private int _productID;
        private int _version;
        /// <summary>
        /// Filled, together with _reportDescriptor, the first time ReportInfo is loaded.
        /// </summary>
        private int _maxInput;
        private int _maxOutput;
        private int _maxFeature;
        /// <summary>
        /// Stays null when reconstruction threw NotImplementedException; MM then throws instead of
        /// returning it.
        /// </summary>
        private byte[] _reportDescriptor;
        /// <summary>
        /// Cached only after a successful lookup in EM; a failed lookup is repeated on every call.
        /// </summary>
        private NodeInfo _parent;
        /// <summary>
        /// Serializes RequireInfo so concurrent callers don't both open the device to fill the same
        /// fields.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Instances are created only through ND, which fills path, id and attributes before
        /// returning one.
        /// </summary>
        private TCP()
        {
        }

        /// <summary>
        /// Returns null instead of throwing when the device can't be opened or the attribute query
        /// fails, so a caller can skip that device.
        /// </summary>
        internal static TCP ND(string path, string id)
        {
            var device = new TCP();
            device._path = path;
            device._id = id;
            if (!device.TryOpenToGetInfo(new Func<IntPtr, bool>(handle =>
            {
                var attributes = default(JAP.KWP);
                attributes.FN = Marshal.SizeOf(attributes);
                if (!JAP.VE(handle, ref attributes))
                    return false;
                device._productID = attributes.ON;
                device._vendorID = attributes.NN;
                device._version = attributes.MN;
                return true;
            })))
                return null;
            return device;
        }

        /// <summary>
        /// Every info query in this class goes through this helper with the stored path; callers
        /// treat a false result as access denied or, in ND, as no device.
        /// </summary>
        private bool TryOpenToGetInfo(Func<IntPtr, bool> action)
        {
            return JAP.RJ(_path, action);
        }

        /// <summary>
        /// Manufacturer info is loaded first, so a device that can't be queried fails with an
        /// access-denied exception before any stream exists. If BD throws, the stream is closed and
        /// the exception rethrown, so no half-opened stream is returned.
        /// </summary>
        protected override PZP UO(DPP settings)
        {
            RequireInfo(InfoFlags.Manufacturer);
            var stream = new CPP(this);
            try
            {
                stream.BD(_path);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Masks out flags already loaded. Example: with _loaded = Manufacturer|ReportInfo (9) and
        /// a request for Manufacturer|SerialNumber (5), 5 &amp; ~9 leaves 4, so only the serial
        /// number is read. If any read fails the method throws and _loaded is left unchanged, so
        /// the next call retries every requested flag.
        /// </summary>
        private void RequireInfo(InfoFlags flags)
        {
            lock (_lock)
            {
                flags &= ~_loaded;
                if (flags == 0)
                    return;
                if (!TryOpenToGetInfo(new Func<IntPtr, bool>(delegate (IntPtr handle)
                {
                    if ((flags & InfoFlags.Manufacturer) != 0)
                    {
                        // TryGetString can return true with a null string, so a loaded flag does
                        // not guarantee a non-null field.
                        if (!TryGetString(handle, new Func<IntPtr, char[], int, bool>(JAP.ZE), out _manufacturer))
                            return false;
                    }
                    if ((flags & InfoFlags.ProductName) != 0)
                    {
                        if (!TryGetString(handle, new Func<IntPtr, char[], int, bool>(JAP.QE), out _productName))
                            return false;
                    }
                    if ((flags & InfoFlags.SerialNumber) != 0)
                    {
                        if (!TryGetString(handle, new Func<IntPtr, char[], int, bool>(JAP.BE), out _serialNumber))
                            return false;
                    }
                    if ((flags & InfoFlags.ReportInfo) != 0)
                    {
                        IntPtr preparsed;
                        // The preparsed handle is released in the finally block below on every
                        // path, including early returns and exceptions.
                        if (!JAP.XE(handle, out preparsed))
                            return false;
                        try
                        {
                            JAP.JWP caps;
                            var status = JAP.IE(preparsed, out caps);
                            if (status != JAP.XM)
                                return false;

                            _maxInput = caps.ON;
                            _maxOutput = caps.MN;
                            _maxFeature = caps.DN;

                            // A NotImplementedException from reconstruction leaves the descriptor
                            // null but still counts as a successful load, so the three size values
                            // stay usable; any other exception fails the whole load.
                            try
                            {
                                var reconstructor = default(DescriptorReconstructor);
                                _reportDescriptor = reconstructor.Build(preparsed, caps);
                            }
                            catch (NotImplementedException)
                            {
                                _reportDescriptor = null;
                            }
                            catch
                            {
                                return false;
                            }
                        }
                        finally
                        {
                            JAP.YE(preparsed);
                        }
                    }
                    return true;
                })))
                    throw XPP.FN(this, "Access denied");
                // Marked loaded only after every requested read succeeded inside the single open.
                _loaded |= flags;
            }
        }

        /// <summary>
        /// Uses a fixed 1024-char buffer and passes its size in bytes (for example 2 × 1024 = 2048
        /// when the system char size is 2). On failure the string is null, and the result is true
        /// only when the last Win32 error equals 0x7A. On success the buffer is converted by VL.
        /// </summary>
        private bool TryGetString(IntPtr handle, Func<IntPtr, char[], int, bool> getter, out string value)
        {
            char[] buffer = new char[1024];
            if (!getter(handle, buffer, Marshal.SystemDefaultCharSize * buffer.Length))
            {
                value = null;
                return Marshal.GetLastWin32Error() == 0x7A;
            }
            else
            {
                value = JAP.VL(buffer);
                return true;
            }
        }

        /// <summary>
        /// Reads straight from the device and doesn't touch the cached fields; throws when the open
        /// or the read fails.
        /// </summary>
        private string GetFreshString(Func<IntPtr, char[], int, bool> getter)
        {
            string value = null;

            if (!TryOpenToGetInfo(new Func<IntPtr, bool>(handle => TryGetString(handle, getter, out value))))
                throw XPP.FN(this, "Access denied");
            return value;
        }

        /// <summary>
        /// RequireInfo runs even when a fresh read is requested, so the cached load and its access
        /// check always happen first. The NN option bit selects a fresh read over the cached value.
        /// </summary>
        public override string AO(QGP options)
        {
            RequireInfo(InfoFlags.Manufacturer);
            if ((options & QGP.NN) != 0)
                return GetFreshString(new Func<IntPtr, char[], int, bool>(JAP.ZE));
            else
                return _manufacturer;
        }

        public override string GO(QGP options)
        {
            RequireInfo(InfoFlags.ProductName);
            if ((options & QGP.NN) != 0)
                return GetFreshString(new Func<IntPtr, char[], int, bool>(JAP.QE));
            else
                return _productName;
        }

        /// <summary>
        /// The options are ignored here; the cached serial number is always returned.
        /// </summary>
        public override string SO(QGP options)
        {
            RequireInfo(InfoFlags.SerialNumber);
            return _serialNumber;
        }

        /// <summary>
        /// All three size getters share the ReportInfo flag, so the first call to any of them also
        /// loads the other two and the descriptor.
        /// </summary>
        public override int FM()
        {
            RequireInfo(InfoFlags.ReportInfo);
            return _maxInput;
        }

        public override int NM()
        {
            RequireInfo(InfoFlags.ReportInfo);
            return _maxOutput;
        }

        public override int OM()
        {
            RequireInfo(InfoFlags.ReportInfo);
            return _maxFeature;
        }

        /// <summary>
        /// Returns a copy, so callers can't change the cached descriptor.
        /// </summary>
        public override byte[] MM()
        {
            RequireInfo(InfoFlags.ReportInfo);
            var descriptor = _reportDescriptor;
            if (descriptor == null)
                throw new NotSupportedException(@"The HID descriptor is not accessible. On Windows 8, it can be obtained using BackdoorHidDescriptor.GetDescriptor. On other platforms, it may not be supported.");
            return (byte[])descriptor.Clone();
        }

        /// <summary>
        /// The callback builds a NodeInfo from the reported name and value. If none is reported,
        /// the base result is returned and nothing is cached.
        /// </summary>
        public override JZP EM()
        {
            if (_parent != null)
                return _parent;
            NodeInfo found = null;
            JAP.GK(_id, new JAP.DAP((handle, type, name, value) =>
            {
                found = new NodeInfo(name, value);
                return true;
            }));
            if (found != null)
            {
                _parent = found;
                return found;
            }
            else
            {
                return base.EM();
            }
        }

        /// <summary>
        /// Looks up a node from _id, then calls ZD once and CD repeatedly, each call replacing
        /// node, until a call returns nonzero. For each node whose instance ID can be read, XK runs
        /// with one callback that is created on first use and then reused. The callback adds a
        /// "REG_SZ: "-prefixed string when both CK and UK succeed. The result is empty if the first
        /// lookups fail.
        /// </summary>
        public override string[] KM()
        {
            uint node;

            string instanceID;

            JAP.OAP callback = null;

            var results = new List<string>();

            if (JAP.WK(_id, out node))
            {
                if (JAP.ZD(out node, node, 0) == 0)
                {
                    do
                    {
                        if (JAP.QD(node, out instanceID) == 0)
                        {
                            if (callback == null)
                                callback = new JAP.OAP((infoSet, infoData, propertyKey, keyName, valueName) =>
                                {
                                    string ignored;
                                    if (JAP.CK(infoSet, ref infoData, out ignored))
                                    {
                                        string text;
                                        if (JAP.UK(infoSet, ref infoData, out text))
                                        {
                                            results.Add(@"REG_SZ: " + text);
                                        }
                                    }
                                });
                            JAP.XK(JAP.PM, instanceID, callback);
                        }
                    } while (JAP.CD(out node, node, 0) == 0);
                }
            }
            return results.ToArray();
        }

        public override string YO()
        {
            return WO;
        }

        /// <summary>
        /// True when the base accepts the guid, or else when it equals SPP.LN.
        /// </summary>
        public override bool HO(Guid guid)
        {
            if (!base.HO(guid))
            {
                return guid == SPP.LN;
            }
            else
            {
                return true;
            }
        }

        public override string WO
        {
            get
            {
                return _path;
            }
        }

        public override int VM
        {
            get { return _vendorID; }
        }

        public override int LM
        {
            get { return _productID; }
        }

        public override int JM
        {
            get { return _version; }
        }

        /// <summary>
        /// Immutable name/value pair returned by EM and cached in _parent.
        /// </summary>
        private sealed class NodeInfo : JZP
        {
            private string _name;
            private int _value;

            public NodeInfo(string name, int value)
            {
                _name = name;
                _value = value;
            }

            public override string ON
            {
                get
                {
                    return _name;
                }
            }

            public override int MN
            {
                get { return _value; }
            }
        }

        /// <summary>
        /// A struct used through a local default value; Build sets every field, so it must be
        /// called before any other member.
        /// </summary>
        private struct DescriptorReconstructor
        {

            private DescriptorBuilder _builder;
            private IntPtr _preparsed;
            /// <summary>
            /// Stack of node indices currently open in the builder, outermost first;
            /// SetCollectionPath keeps it in step with the emitted begin and end items.
            /// </summary>
            private List<ushort> _collectionPath;
            private JAP.VWP[] _nodes;
            /// <summary>
            /// Indexed by the report type cast to int; Build fills all three entries before any
            /// EmitReport call.
            /// </summary>
            private ReportItemSet[] _itemSets;

            private static void ClearReport(byte[] report, byte reportID)
            {
                // Get rid of unused value entries.
                Array.Clear(report, 0, report.Length);

                // Set the report ID.
                report[0] = reportID;
            }

            /// <summary>
            /// Bits are numbered from the least significant bit of each byte. Example: bitIndex 10
            /// → byte 10 &gt;&gt; 3 = 1, mask 1 &lt;&lt; (10 &amp; 7) = 4.
            /// </summary>
            private static bool IsBitSet(byte[] report, int bitIndex)
            {
                return ((report[bitIndex >> 3] & (1 << (bitIndex & 7))) == 0) == false;
            }

            /// <summary>
            /// Scanning starts at bit 8, skipping the report ID byte, so the offset counts from the
            /// start of the data. It stops at the first set bit, or at bitEnd when none is set.
            /// Example: with bitEnd 16 and byte 1 equal to 0x04, bit 10 is set, so the offset is 2.
            /// </summary>
            private void FindBitOffset(byte[] report, ReportItem item, int bitEnd)
            {
                var bitIndex = 0;
                while (bitIndex < bitEnd && !IsBitSet(report, bitIndex + 8))
                    bitIndex++;
                item.BitOffset = bitIndex;
            }

            /// <summary>
            /// Writes fixed values for eight global tags, with the bit count last. Used both for
            /// buttons and for padding; the builder drops values that haven't changed.
            /// </summary>
            private void SetButtonGlobals(int count)
            {
                _builder.SetSignedGlobal((NCP)0x81, 1);
                _builder.SetSignedGlobal((NCP)0x82, 0);
                _builder.SetSignedGlobal((NCP)0x83, 2);
                _builder.SetSignedGlobal((NCP)0x84, 0);
                _builder.SetUnsignedGlobal((NCP)0x85, 0);
                _builder.SetUnsignedGlobal((NCP)0x86, 0);
                _builder.SetUnsignedGlobal((NCP)0x87, 0);
                _builder.SetUnsignedGlobal((NCP)0x88, (uint)count);
            }

            /// <summary>
            /// Throws if output already passed the target. Otherwise emits one main item with value
            /// 1 covering the gap. Example: bitOffset 5 and target 8 give 3 bits of padding, and
            /// bitOffset becomes 8.
            /// </summary>
            private void EmitPadding(OGP mainItem, int targetOffset, ref int bitOffset)
            {
                if (bitOffset > targetOffset)
                    throw new NotImplementedException();
                var padding = targetOffset - bitOffset;
                if (padding > 0)
                {
                    SetButtonGlobals(padding);
                    _builder.AddMain(mainItem, 1);
                    bitOffset = bitOffset + padding;
                }
            }

            /// <summary>
            /// Works through each report ID separately. It probes every item to find its bit
            /// offset, then emits the located items in ascending offset order with padding between
            /// and after them.
            /// </summary>
            private void EmitReport(JAP.EWP type, OGP mainItem)
            {
                var itemSet = _itemSets[(int)type];
                var report = new byte[itemSet.ReportLength];
                var allItems = itemSet.Items;
                foreach (var reportGroup in allItems.GroupBy(x => x.Caps.NN).ToArray())
                {
                    var reportID = reportGroup.Key;
                    var items = reportGroup.ToArray();
                    // Report ID 0 writes no ID global.
                    if (reportID != 0)
                        _builder.SetUnsignedGlobal((NCP)0x89, reportID);

                    // Number of data bits after the ID byte; for example, a 9-byte report gives
                    // 64. The same value also marks an item as not located.
                    var bitEnd = (report.Length - 1) * 8;

                    foreach (var item in items)
                    {
                        var isButton = item.IsButton;
                        var caps = item.Caps;

                        if (caps.ON != 0)
                            throw new NotImplementedException();

                        // Range width when the item covers a range, else 1. Example: bounds 4 and
                        // 7 give 4.
                        var count = caps.LN != 0 ? (caps.DO - caps.MO + 1) : 1;
                        if (isButton)
                        {
                            item.Count = count;
                            item.Size = 1;
                        }
                        else
                        {
                            item.Count = caps.PN;
                            item.Size = caps.BN;
                        }

                        ClearReport(report, reportID);

                        // Buttons always take this branch, since their Count was just set to
                        // count. A single entry at the lower index is set. On success the offset
                        // is found; a WM status marks the item as absent from this report.
                        if (count == item.Count)
                        {
                            var data = new JAP.ZWP { FN = caps.MO, ON = 1 };
                            var dataCount = 1;
                            var status = JAP.WE(type, ref data, ref dataCount, _preparsed, report, report.Length);
                            if (status == JAP.XM)
                                FindBitOffset(report, item, bitEnd);
                            else if (status == JAP.WM)
                                item.BitOffset = bitEnd;
                            else
                                throw new NotImplementedException();
                        }
                        else if (count == 1)
                        {
                            var bitCount = item.Count * item.Size;
                            // Rounds up to whole bytes; 12 bits need 2. All bits are set so the
                            // first set bit in the report marks the field start.
                            var usageValue = new byte[(bitCount + 7) / 8];
                            for (int index = 0; index < usageValue.Length; index++)
                                usageValue[index] = 0xFF;
                            var status = JAP.AE(type, caps.FN, caps.DN, caps.GN, usageValue, (ushort)usageValue.Length, _preparsed, report, report.Length);
                            if (status == JAP.XM)
                                FindBitOffset(report, item, bitEnd);
                            else
                                throw new NotImplementedException();
                        }
                        else
                        {
                            // Neither probe applies, so the item is marked not located and is left
                            // out of the descriptor.
                            item.BitOffset = bitEnd;
                        }
                    }

                    var bitOffset = 0;

                    // ReportItem is a class, so the offsets set in the loop above are visible
                    // through the group's elements here.
                    var located = reportGroup.Where(x => x.BitOffset != bitEnd);

                    var offsetGroups = located.GroupBy(x => x.BitOffset).OrderBy(x => x.Key).ToArray();

                    foreach (var offsetGroup in offsetGroups)
                    {
                        var groupItems = offsetGroup.ToArray();
                        var first = groupItems[0];
                        // Items sharing an offset must agree on type, the listed caps fields,
                        // count and size; they are emitted as one main item with several usages.
                        if (groupItems.Skip(1).Any(x => x.IsButton != first.IsButton || x.Caps.VN != first.Caps.VN || x.Caps.ON != first.Caps.ON || x.Caps.RN != first.Caps.RN || x.Caps.LN != first.Caps.LN || x.Caps.JN != first.Caps.JN || x.Count != first.Count || x.Size != first.Size))
                            throw new NotImplementedException();
                        var caps = first.Caps;
                        var offset = first.BitOffset;
                        var bits = first.Count * first.Size;
                        // An item starting before bits already emitted would overlap, so this
                        // throws.
                        if (bitOffset > offset)
                            throw new NotImplementedException();
                        // The collection is entered before padding, so the padding lands inside
                        // the item's collection.
                        EnterCollection(caps.DN);
                        EmitPadding(mainItem, offset, ref bitOffset);
                        for (var index = 0; index < groupItems.Length; index++)
                        {
                            var itemCaps = groupItems[index].Caps;
                            _builder.SetUnsignedGlobal((NCP)0x8E, itemCaps.FN);

                            var usageMinimum = itemCaps.GN;
                            // A range writes a minimum/maximum local pair, a single usage writes
                            // one local.
                            var usageMaximum = itemCaps.LN != 0 ? itemCaps.SN : usageMinimum;
                            if (itemCaps.LN != 0)
                            {
                                _builder.AddLocal((JCP)0x8F, usageMinimum);
                                _builder.AddLocal((JCP)0x90, usageMaximum);
                            }
                            else
                            {
                                _builder.AddLocal((JCP)0x8C, usageMinimum);
                            }
                        }

                        if (first.IsButton)
                        {
                            SetButtonGlobals(first.Count);
                        }
                        else
                        {
                            _builder.SetSignedGlobal((NCP)0x8A, caps.YN);
                            _builder.SetSignedGlobal((NCP)0x8B, caps.WN);
                            _builder.SetSignedGlobal((NCP)0x8D, caps.TN);
                            _builder.SetSignedGlobal((NCP)0x8E, caps.AN);
                            _builder.SetUnsignedGlobal((NCP)0x98, caps.XN);
                            _builder.SetSignedGlobal((NCP)0x8C, caps.UN);
                            _builder.SetUnsignedGlobal((NCP)0x99, (uint)first.Size);
                            _builder.SetUnsignedGlobal((NCP)0x94, (uint)first.Count);
                        }
                        // The main item takes caps.MN as its value; the offset then advances by
                        // count × size, for example 3 × 8 = 24.
                        _builder.AddMain(mainItem, caps.MN);
                        bitOffset = bitOffset + bits;
                    }
                    // Pads to bitEnd so each report's emitted bits add up to its full data length.
                    EmitPadding(mainItem, bitEnd, ref bitOffset);
                }
            }

            /// <summary>
            /// Nodes with a nonzero VN are not handled. Writes one global and one local, then the
            /// begin main item with node.KN.
            /// </summary>
            private void BeginCollection(ushort index)
            {
                var node = _nodes[index];
                if (node.VN != 0)
                    throw new NotImplementedException();
                _builder.SetUnsignedGlobal((NCP)0x9A, node.NN);
                _builder.AddLocal((JCP)0x9B, node.FN);
                _builder.AddMain((OGP)0xB5, node.KN);
            }

            private void EndCollection()
            {
                _builder.AddMain((OGP)0xB0, 0);
            }

            /// <summary>
            /// Keeps the longest common prefix, closes deeper open collections innermost first,
            /// then opens the rest outermost first. Example: open [0,2,5], target [0,3] → common
            /// depth 1, close 5 then 2, open 3.
            /// </summary>
            private void SetCollectionPath(List<ushort> path)
            {
                var common = Math.Min(_collectionPath.Count, path.Count);
                var depth = 0;
                for (; depth < common; depth++)
                    if (_collectionPath[depth] != path[depth])
                        break;
                while (_collectionPath.Count > depth)
                {
                    EndCollection();
                    _collectionPath.RemoveAt(_collectionPath.Count - 1);
                }
                for (var index = depth; index < path.Count; index++)
                {
                    var node = path[index];
                    _collectionPath.Add(node);
                    BeginCollection(node);
                }
            }

            /// <summary>
            /// Returns at once when the index is already innermost. Otherwise it follows ON parent
            /// links up to node 0 and reverses the list. Example: 5 → 2 → 0 gives [5,2,0], which
            /// becomes [0,2,5].
            /// </summary>
            private void EnterCollection(ushort index)
            {
                var current = _collectionPath;
                if (current.Count >= 1)
                {
                    if (current[current.Count - 1] == index)
                        return;
                }

                var path = new List<ushort>();
                while (true)
                {
                    path.Add(index);
                    if (index == 0) break;
                    index = _nodes[index].ON;
                }
                path.Reverse();
                SetCollectionPath(path);
            }

            /// <summary>
            /// The first array holds value items and the second button items, stored in that order.
            /// A query returning anything other than XM or fewer entries than asked throws; zero
            /// counts skip the query.
            /// </summary>
            private void LoadItems(JAP.EWP type, ushort firstCount, ushort secondCount, ushort reportLength)
            {
                var itemSet = new ReportItemSet();
                ushort count;
                var firstCaps = new JAP.BWP[firstCount];
                var secondCaps = new JAP.BWP[secondCount];

                count = firstCount;
                if (count > 0)
                    if (!(JAP.SE(type, firstCaps, ref count, _preparsed) == JAP.XM && count == firstCount))
                        throw new NotImplementedException();

                count = secondCount;
                if (count > 0)
                    if (!(JAP.HE(type, secondCaps, ref count, _preparsed) == JAP.XM && count == secondCount))
                        throw new NotImplementedException();

                itemSet.Items = firstCaps.Select(caps => new ReportItem { IsButton = false, Caps = caps }).Concat(
                        secondCaps.Select(caps => new ReportItem { IsButton = true, Caps = caps })).ToArray();
                itemSet.ReportLength = reportLength;
                _itemSets[(int)type] = itemSet;
                return;
            }

            /// <summary>
            /// Loads the nodes and all three item sets first. It then opens root node 0, so every
            /// later path shares it. The three report types are emitted in a fixed order, each
            /// starting from the collections the previous one left open, and the empty path at the
            /// end closes them all.
            /// </summary>
            public byte[] Build(IntPtr preparsed, JAP.JWP caps)
            {
                _builder = new DescriptorBuilder();
                _preparsed = preparsed;
                _nodes = new JAP.VWP[caps.KN];
                var nodeCount = _nodes.Length;
                if (JAP.GE(_nodes, ref nodeCount, preparsed) != JAP.XM || nodeCount != _nodes.Length)
                    throw new NotImplementedException();
                _itemSets = new ReportItemSet[3];
                LoadItems(JAP.EWP.FN, caps.LN, caps.JN, caps.ON);
                LoadItems(JAP.EWP.NN, caps.VN, caps.ZN, caps.MN);
                LoadItems(JAP.EWP.ON, caps.BN, caps.PN, caps.DN);
                _collectionPath = new List<ushort>();
                SetCollectionPath(new List<ushort> { 0 });
                EmitReport(JAP.EWP.FN, (OGP)0x80);
                EmitReport(JAP.EWP.NN, (OGP)0x90);
                EmitReport(JAP.EWP.ON, (OGP)0xB0);
                SetCollectionPath(new List<ushort>());

                return _builder.GetBytes();
            }

            /// <summary>
            /// A class rather than a struct, so changes made during probing are kept in the arrays
            /// that are grouped later.
            /// </summary>
            private sealed class ReportItem
            {
                public bool IsButton;
                public int BitOffset;
                public int Count;
                public int Size;
                public JAP.BWP Caps;
            }

            private sealed class ReportItemSet
            {
                public ReportItem[] Items;
                public int ReportLength;
            }
        }

        /// <summary>
        /// Remembers the last value of each global so a repeated value is skipped; locals and main
        /// items are always appended.
        /// </summary>
        private sealed class DescriptorBuilder
        {
            private Dictionary<NCP, uint> _globals;
            private List<IAP> _items;

            public DescriptorBuilder()
            {
                _globals = new Dictionary<NCP, uint>();
                _items = new List<IAP>();
            }

            /// <summary>
            /// Example: setting the same tag to 0 twice appends only one item.
            /// </summary>
            public void SetUnsignedGlobal(NCP tag, uint value)
            {
                uint current;
                if (_globals.TryGetValue(tag, out current))
                    if (current == value)
                        return;
                _globals[tag] = value;
                _items.Add(new IAP { YN = (VBP)0x75, CN = tag, QN = value });
            }

            /// <summary>
            /// Stored as uint and compared after casting back, so -1 round-trips as 0xFFFFFFFF and
            /// still matches -1.
            /// </summary>
            public void SetSignedGlobal(NCP tag, int value)
            {
                uint current;
                if (_globals.TryGetValue(tag, out current))
                    if ((int)current == value)
                        return;
                _globals[tag] = (uint)value;

                _items.Add(new IAP { YN = (VBP)0x55, CN = tag, BN = value });
            }

            public void AddLocal(JCP tag, uint value)
            {
                _items.Add(new IAP { YN = (VBP)0xA6, UN = tag, QN = value });
            }

            public void AddMain(OGP tag, uint value)
            {
                _items.Add(new IAP { YN = (VBP)0xA4, XN = tag, QN = value });
            }

            /// <summary>
            /// Serializes all recorded items, in the order added, through IAP.RN.
            /// </summary>
            public byte[] GetBytes()
            {
                var bytes = new List<byte>();
                IAP.RN(_items, bytes);
                return bytes.ToArray();
            }
        }
    }
}
