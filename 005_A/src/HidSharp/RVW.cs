/*
 * Represents one device reached by a path, reading vendor, product and version as soon as it is
 * created and loading its strings and descriptor only when first asked for. ZS creates an instance
 * and fills the identifiers through MatchService, and returns null when no entry matches. Most
 * getters first call RequireProperties, which takes a lock, loads in one MatchService pass only
 * the flags not yet in _loaded, and throws if that pass fails. For the descriptor flag,
 * DescriptorBuilder probes capability data and emits items through ItemWriter into a byte array. A
 * NotImplementedException while building leaves the cached descriptor null, and ZF then reports
 * that as NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace HidSharp
{
    sealed class RVW : LWW
    {
        /// <summary>
        /// Bit set of the LoadedProperties already fetched. It only grows, and only inside
        /// RequireProperties while _syncRoot is held.
        /// </summary>
        LoadedProperties _loaded;
        
        string _path;
        string _entryPath;
        string _manufacturer, _productName, _serialNumber;
        int _vendorID, _productID, _version, _maxInputLength, _maxOutputLength, _maxFeatureLength;
        byte[] _reportDescriptor;
        DeviceTypeInfo _typeInfo;
        /// <summary>
        /// Guards _loaded and the fields RequireProperties writes, so two callers never run the
        /// native lookup for the same properties at once.
        /// </summary>
        object _syncRoot = new object();

        RVW()
        {           
        }

        /// <summary>
        /// Factory that returns null instead of throwing when no entry matches the path. Vendor,
        /// product and version are captured here, which is why OF, CF and QF read their fields
        /// without calling RequireProperties.
        /// </summary>
        internal static RVW ZS(string path, string entryPath)
        {
            var device = new RVW();
            device._path = path;
            device._entryPath = entryPath;
            
            // If EUO.LM fails, the handler returns false and MatchService reports no match. The
            // partly built device is then dropped.
            if (!device.MatchService(entry =>
            {
                var info = default(EUO.BKW);
                // II is set to the struct's marshalled size before the struct is passed by ref.
                info.II = Marshal.SizeOf(info);
                if (!EUO.LM(entry, ref info)) { return false; }
                device._productID = info.FI;
                device._vendorID = info.AI;
                device._version = info.SI;
                return true;
            }))
            {
                return null;
            }

            return device;
        }
        
        /// <summary>
        /// Every lookup goes through here, keyed by _path. The handler's return value decides
        /// whether the lookup counts as successful.
        /// </summary>
        bool MatchService(Func<IntPtr, bool> handler)
        {
            return EUO.YD(_path, handler);
        }

        /// <summary>
        /// On success the caller owns the returned stream. On any failure the stream is closed
        /// before the exception is rethrown, so no half-opened stream leaks.
        /// </summary>
        protected override SOW PA(VHW configuration)
        {
            RequireProperties((LoadedProperties)PAO.FI(3128)); // Get some basic properties in case the device goes away.
                   
            var stream = new MLW(this);
            
            try
            {
                stream.KS(_path);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Example: with _loaded = Manufacturer|ProductName (3) and a request for
        /// Manufacturer|SerialNumber (5), the mask below leaves 5 &amp; ~3 = 4, so only the serial
        /// number is fetched. A request that is already fully loaded returns at once without a
        /// native call.
        /// </summary>
        void RequireProperties(LoadedProperties properties)
        {
            lock (_syncRoot)
            {
                properties &= ~_loaded;
                if (properties == 0) { return; } 

                // Every requested property is filled inside one handler call. The first property
                // that fails makes the handler return false, and the lookup fails as a whole.
                if (!MatchService(entry =>
                {
                    if ((properties & (LoadedProperties)PAO.FI(7488)) != 0) { if (!TryGetString(entry, EUO.VM, out _manufacturer)) { return false; } }
                    if ((properties & (LoadedProperties)PAO.FI(7496)) != 0) { if (!TryGetString(entry, EUO.YM, out _productName)) { return false; } }
                    if ((properties & (LoadedProperties)PAO.FI(7504)) != 0) { if (!TryGetString(entry, EUO.PM, out _serialNumber)) { return false; } }
                    
                    // The descriptor handle returned by EUO.UG is released in the finally block
                    // whether building succeeds, fails or returns early.
                    if ((properties & (LoadedProperties)PAO.FI(7512)) != 0)
                    {
                        IntPtr descriptor;
                        if (!EUO.UG(entry, out descriptor)) { return false; }
                        try
                        {
                            EUO.EKW info;
                            var error = EUO.AG(descriptor, out info);
                            if (error != EUO.EF) { return false; }
                            
                            _maxInputLength = info.FI;
                            _maxOutputLength = info.SI;
                            _maxFeatureLength = info.MI;

                            // Build signals unsupported layouts with NotImplementedException. That
                            // case still marks the flag as loaded, with a null descriptor, while
                            // any other exception fails the whole load.
                            try { _reportDescriptor = new DescriptorBuilder().Build(descriptor, info); } 
                            catch (NotImplementedException) { _reportDescriptor = null; } // Not worth supporting.
                            catch { return false; }
                        }
                        finally { EUO.IG(descriptor); }
                    }

                    return true;
                }))
                {
                    throw XLW.II((HWW)this, "Failed to access the device. It may be a zombie.");
                }

                // This is reached only when the handler succeeded, so a failed load leaves the
                // flags clear and a later call retries it.
                _loaded |= properties;
            }
        }

        /// <summary>
        /// The buffer length in chars is converted to bytes with the system char size before being
        /// handed to the getter.
        /// </summary>
        bool TryGetString(IntPtr entry, Func<IntPtr, char[], int, bool> getter, out string value)
        {
            var chars = new char[PAO.FI(3132)];
            if (!getter(entry, chars, Marshal.SystemDefaultCharSize * chars.Length))
            {
                value = null;
                // One particular last-error value is tolerated. In that case value stays null, but
                // the method reports success, so RequireProperties keeps going and caches the
                // null.
                return Marshal.GetLastWin32Error() == PAO.FI(3136);
            }

            value = EUO.VX(chars);
            return true;
        }

        /// <summary>
        /// Reads the string again from the device without touching the cached field. If the device
        /// can't be reached, it throws the same error as RequireProperties.
        /// </summary>
        string GetFreshString(Func<IntPtr, char[], int, bool> getter)
        {
            string result = null;
            if (!MatchService(entry => { return TryGetString(entry, getter, out result); }))
            {
                throw XLW.II((HWW)this, "Failed to access the device. It may be a zombie.");
            }
            return result;
        }

        /// <summary>
        /// The cached properties are loaded even when the option asks for a fresh read. A fresh
        /// read does not update _manufacturer.
        /// </summary>
        public override string AF(SAO options)
        {
            RequireProperties((LoadedProperties)PAO.FI(3144));

            if ((options & (SAO)PAO.FI(3148)) != 0)
            {
                return GetFreshString(EUO.VM);
            }

            return _manufacturer;
        }

        public override string FF(SAO options)
        {
            RequireProperties((LoadedProperties)PAO.FI(3152));
            if ((options & (SAO)PAO.FI(3156)) != 0)
            {
                return GetFreshString(EUO.YM);
            }

            return _productName;
        }
        
        /// <summary>
        /// Unlike AF and FF, this ignores options and always returns the cached value, which may be
        /// null if the tolerated error occurred.
        /// </summary>
        public override string MF(SAO options)
        {
            RequireProperties((LoadedProperties)PAO.FI(3160));
            return _serialNumber;
        }

        public override int XF() { RequireProperties((LoadedProperties)PAO.FI(3164)); return _maxInputLength; }
        public override int DF() { RequireProperties((LoadedProperties)PAO.FI(3168)); return _maxOutputLength; }
        public override int TF() { RequireProperties((LoadedProperties)PAO.FI(3172)); return _maxFeatureLength; }
        /// <summary>
        /// These three were filled by ZS and never change afterwards.
        /// </summary>
        public override int OF { get { return _vendorID; } }
        public override int CF { get { return _productID; } }
        public override int QF { get { return _version; } }

        /// <summary>
        /// Immutable text and number pair returned by JF.
        /// </summary>
        sealed class DeviceTypeInfo : BWW
        {
            string _text;
            int _value;

            public DeviceTypeInfo(string text, int value)
            {
                _text = text;
                _value = value;
            }

            public override string FI
            {
                get { return _text; }
            }

            public override int SI
            {
                get { return _value; }
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached descriptor. It throws when building
        /// hit an unsupported layout and left the cache null.
        /// </summary>
        public override byte[] ZF() { RequireProperties((LoadedProperties)PAO.FI(3176)); var r = _reportDescriptor; if (r == null) { throw new NotSupportedException("Obtaining the report descriptor failed."); } return (byte[])r.Clone(); }

        /// <summary>
        /// The cached value is read and written without _syncRoot. Concurrent first calls may each
        /// run the lookup, and the last result written wins.
        /// </summary>
        public override BWW JF()
        {
            DeviceTypeInfo cached = _typeInfo;
            if (cached != null) { return cached; }

            DeviceTypeInfo result = null;
            // If the callback runs more than once, the last text and number it receives are kept.
            EUO.SX(_entryPath, (entry, info, text, number) =>
            {
                result = new DeviceTypeInfo(text, number);
                return true;
            });

            // Only a found result is cached. A lookup that finds nothing falls back to base.JF()
            // and is retried on the next call.
            if (result != null) { _typeInfo = result; return result; }

            return base.JF();
        }

        /// <summary>
        /// Walks the child entries under _entryPath while EUO.UM returns 0, collecting one prefixed
        /// string for each child where both nested string lookups succeed. If the iterator cannot
        /// be created, it returns an empty array.
        /// </summary>
        public override string[] RF()
        {
            uint iterator;
            string child;

            List<string> results = new List<string>();
            if (EUO.IX(_entryPath, out iterator))
            {
                if (EUO.PS(out iterator, iterator, PAO.FI(3180)) == 0)
                {
                    do
                    {
                        if (EUO.BS(iterator, out child) == 0)
                        {
                            EUO.KG(EUO.PF, child, (owner, usage, data, key, text) =>
                            {
                                string productString;
                                if (EUO.PG(owner, ref usage, out productString))
                                {
                                    string serialString;
                                    if (EUO.BG(owner, ref usage, out serialString))
                                    {
                                        // Children whose product or serial lookup fails add
                                        // nothing, so the result can be shorter than the number of
                                        // children.
                                        results.Add(YAO.AI(14511) + serialString);
                                    }
                                }
                            });
                        }
                    } while (EUO.UM(out iterator, iterator, PAO.FI(3184)) == 0);
                }
            }

            return results.ToArray();
        }

        public override string KA()
        {
            return EA;
        }
        
        public override string EA
        {
            get { return _path; }
        }

        /// <summary>
        /// Accepts everything the base type accepts plus QLW.DI.
        /// </summary>
        public override bool GF(Guid guid)
        {
            return base.GF(guid) || guid == QLW.DI;
        }

        /// <summary>
        /// Rebuilds a descriptor byte array from native capability data. It probes a scratch report
        /// buffer to find where each field lands, then writes collection, global, local and main
        /// items in bit order. Any layout it can't reproduce throws NotImplementedException, which
        /// the caller turns into a null descriptor.
        /// </summary>
        struct DescriptorBuilder
        {
            ItemWriter _writer;
            IntPtr _descriptor;
            List<ushort> _collectionPath;
            EUO.IEW[] _elements;
            ReportTypeInfo[] _reportTypes;

            /// <summary>
            /// Leaves only the report ID byte set, so after a probe any other set bits come from
            /// the field being probed.
            /// </summary>
            static void ClearReport(byte[] report, byte reportID)
            {
                Array.Clear(report, 0, report.Length);
                report[0] = reportID;
            }

            /// <summary>
            /// Example: bit 11 tests bytes[1] &amp; (1 &lt;&lt; 3).
            /// </summary>
            static bool IsBitSet(byte[] bytes, int bit) 
                { return (bytes[bit >> 3] & 1 << (bit & 7)) != 0; }
                
            public byte[] Build(IntPtr descriptor, EUO.EKW info)
            {
                _writer = new ItemWriter();
                
                _descriptor = descriptor;
                                
                // The element array is sized from info.XI. A short or failed fill aborts with
                // NotImplementedException rather than producing a descriptor with missing
                // collections.
                _elements = new EUO.IEW[info.XI];
                int count = _elements.Length;
                if (EUO.GG(_elements, ref count, descriptor) != EUO.EF || count != _elements.Length) { throw new NotImplementedException(); }
                
                _reportTypes = new ReportTypeInfo[PAO.FI(3508)];

                // Each call stores its result at _reportTypes[(int)type], which WriteReports later
                // reads with the same type value.
                LoadReportType((EUO.PKW)PAO.FI(3512), info.DI, info.TI, info.FI);
                LoadReportType((EUO.PKW)PAO.FI(3516), info.JI, info.RI, info.SI);
                LoadReportType((EUO.PKW)PAO.FI(3520), info.QI, info.WI, info.MI);

                _collectionPath = new List<ushort>();

                // Opens the starting collection path before any report is written, so
                // SelectCollection always has a current path to compare against.
                SetCollectionPath(new List<ushort>() { (ushort)PAO.FI(3524) });
                WriteReports((EUO.PKW)PAO.FI(3528), (LIO)PAO.FI(3532));
                WriteReports((EUO.PKW)PAO.FI(3536), (LIO)PAO.FI(3540));
                WriteReports((EUO.PKW)PAO.FI(3544), (LIO)PAO.FI(3548));

                // Setting an empty path closes every collection still open, so each opened
                // collection gets a matching close before serialization.
                SetCollectionPath(new List<ushort>());

                return _writer.ToArray();
            }

            /// <summary>
            /// Steps through the probed report until the tested bit is set. If none is found before
            /// limit, BitOffset ends at or beyond limit.
            /// </summary>
            void FindOffset(byte[] report, ReportElement element, int limit)
            {
                int bit = 0;
                // The tested bit is shifted by a fixed amount from the counter, so BitOffset is
                // counted from that point rather than from bit 0 of the buffer.
                while (bit < limit && !IsBitSet(report, bit + PAO.FI(3232))) { bit += PAO.FI(3228); }
                element.BitOffset = bit;
            }

            /// <summary>
            /// Writes a fixed set of global values, with the bit count last. Because ItemWriter
            /// skips values that are unchanged, only differing items are actually emitted.
            /// </summary>
            void WritePadding(int bits)
            {
                _writer.SetSigned((NLW)PAO.FI(3236), PAO.FI(3240));
                _writer.SetSigned((NLW)PAO.FI(3244), PAO.FI(3248));
                _writer.SetSigned((NLW)PAO.FI(3252), PAO.FI(3256));
                _writer.SetSigned((NLW)PAO.FI(3260), PAO.FI(3264));
                _writer.Set((NLW)PAO.FI(3268), (uint)PAO.FI(3272));
                _writer.Set((NLW)PAO.FI(3276), (uint)PAO.FI(3280));
                _writer.Set((NLW)PAO.FI(3284), (uint)PAO.FI(3288));
                _writer.Set((NLW)PAO.FI(3292), (uint)bits);
            }

            /// <summary>
            /// A target behind the current position means fields overlap, which is not supported.
            /// Position advances only when the gap exceeds the threshold, and a padding main item
            /// is written in that case.
            /// </summary>
            void PadTo(LIO kind, int target, ref int position)
            {
                if (position > target) { throw new NotImplementedException(); }
                int gap = target - position;
                if (gap > PAO.FI(3296)) { WritePadding(gap); _writer.Add(kind, (uint)PAO.FI(3300)); position = position + gap; }
            }

            /// <summary>
            /// Handles one report type. Elements are grouped by report ID, each element's bit
            /// offset is found by probing, and then fields are written in offset order with padding
            /// between them and up to reportBits.
            /// </summary>
            void WriteReports(EUO.PKW type, LIO kind)
            {
                var reportType = _reportTypes[(int)type];
                var report = new byte[reportType.ByteLength];
                ReportElement[] allElements = reportType.Elements;
                // GroupBy keeps the same ReportElement objects, so the offsets and sizes set in
                // the loop below are visible when the group is enumerated again at the offset
                // grouping.
                var groups = allElements.GroupBy(l => l.Caps.AI).ToArray();
                for (int i = 0; i < groups.Length; i++)
                {
                    var group = groups[i];
                    byte reportID = group.Key;
                    var elements = group.ToArray();
                    // A report ID of zero writes no ID item. A repeated ID may also emit nothing,
                    // because Set removes duplicates.
                    if (reportID != 0) { _writer.Set((NLW)PAO.FI(3308), reportID); }
                    // reportBits is derived from the buffer length. It also serves as a marker
                    // BitOffset for elements whose position could not be found, and those elements
                    // are skipped when writing.
                    int reportBits = (report.Length - PAO.FI(3312)) * PAO.FI(3316);

                    for (int j = 0; j < elements.Length; j++)
                    {
                        var element = elements[j];
                        bool isButton = element.IsButton;
                        var caps = element.Caps;
                        if (caps.FI != 0) { throw new NotImplementedException(); }
                        // With DI nonzero the usage count spans from ZA to JA; otherwise a fixed
                        // count is used. Buttons take their report count from this, while values
                        // use WI and QI from the caps.
                        int usageCount = caps.DI != 0 ? caps.JA - caps.ZA + PAO.FI(3328) : PAO.FI(3324);
                        if (isButton) { 
                            element.ReportCount = usageCount;
                            element.ReportSize = PAO.FI(3332);
                        } else {
                            element.ReportCount = caps.WI;
                            element.ReportSize = caps.QI;
                        }
                        // The buffer is cleared for each element, so earlier probes never leave
                        // bits behind.
                        ClearReport(report, reportID);
                        // When the usage count matches the report count, the field is probed by
                        // setting its first usage. The FS status is treated as "not present" and
                        // gets the marker offset, and any other failure aborts.
                        if (usageCount == element.ReportCount)
                        {
                            var usageInfo = new EUO.AEW { II = caps.ZA, FI = (uint)PAO.FI(3336) };
                            int length = PAO.FI(3340);
                            int status = EUO.FG(type, ref usageInfo, ref length, _descriptor, report, report.Length);
                            if (status == EUO.EF) { FindOffset(report, element, reportBits); }
                            else if (status == EUO.FS) { element.BitOffset = reportBits; }
                            else { throw new NotImplementedException(); }
                        }
                        else if (usageCount == PAO.FI(3344))
                        {
                            int size = element.ReportCount * element.ReportSize;
                            var valueBuffer = new byte[(size + PAO.FI(3348)) / PAO.FI(3352)];
                            // The value buffer is filled with one fixed byte so that the probed
                            // field has set bits for FindOffset to find.
                            for (int k = 0; k < valueBuffer.Length; k++) { valueBuffer[k] = (byte)PAO.FI(3360); }
                            int status = EUO.MG(type, caps.II, caps.MI, caps.KI, valueBuffer, (ushort)valueBuffer.Length, _descriptor, report, report.Length);
                            if (status == EUO.EF) { FindOffset(report, element, reportBits); }                            
                            else { throw new NotImplementedException(); }
                        }
                        else
                        {
                            // Elements matching neither probe form get the marker offset and are
                            // left out of the output.
                            element.BitOffset = reportBits;
                        }
                    }
                    
                    int position = PAO.FI(3372);
                    // Marker elements are dropped, the rest are grouped by offset, and the groups
                    // are sorted ascending. Position therefore only moves forward, and PadTo can
                    // fill each gap.
                    var offsetGroups = group.Where(l => l.BitOffset != reportBits).GroupBy(l => l.BitOffset).OrderBy(l => l.Key).ToArray();
                    for (int x = 0; x < offsetGroups.Length; x++)
                    {
                        ReportElement[] sameOffset = offsetGroups[x].ToArray();
                        ReportElement head = sameOffset[0];
                        // Every element sharing an offset must match the first one's kind, flags,
                        // report count and report size, because only one set of globals and one
                        // main item is written for the whole group.
                        for (int y = 1; y < sameOffset.Length; y++)
                        {
                            ReportElement tail = sameOffset[y];
                            // Are compatible?
                            if (tail.IsButton != head.IsButton || tail.Caps.JI != head.Caps.JI || tail.Caps.FI != head.Caps.FI || tail.Caps.ZI != head.Caps.ZI || tail.Caps.DI != head.Caps.DI || tail.Caps.TI != head.Caps.TI || tail.ReportCount != head.ReportCount || tail.ReportSize != head.ReportSize) { throw new NotImplementedException(); }
                        }
                        bool headIsButton = head.IsButton;
                        var headCaps = head.Caps;
                        int offset = head.BitOffset;
                        int thisSize = head.ReportCount * head.ReportSize;
                        // A start offset behind the position reached so far means fields overlap,
                        // which aborts the build.
                        if (position > offset) { throw new NotImplementedException(); }
                        // Each field is emitted inside its own collection chain, which may close
                        // and reopen collections between fields.
                        SelectCollection(headCaps.MI);
                        PadTo(kind, offset, ref position);
                        // Each element at this offset contributes its usage locals before the
                        // shared main item, so several usages map onto one field.
                        for (int unit = 0; unit < sameOffset.Length; unit++)
                        {
                            ReportElement unitElement = sameOffset[unit];
                            var unitCaps = unitElement.Caps;
                            _writer.Set((NLW)PAO.FI(3396), unitCaps.II);

                            // With DI nonzero the element covers a usage range from KI to EI and
                            // writes a minimum/maximum pair. Otherwise a single local carries KI.
                            uint minimum = unitCaps.KI;
                            uint maximum = unitCaps.DI != 0 ? unitCaps.EI : minimum;
                            if (unitCaps.DI != 0)
                            {
                                _writer.AddLocal((ELW)PAO.FI(3400), minimum);
                                _writer.AddLocal((ELW)PAO.FI(3404), maximum);
                            }
                            else
                            {
                                _writer.AddLocal((ELW)PAO.FI(3408), minimum);
                            }
                        }
                        // Button fields reuse WritePadding's global settings with ReportCount as
                        // the final value, while value fields write their logical, physical and
                        // unit globals from the caps.
                        if (headIsButton)
                        {
                            WritePadding(head.ReportCount);
                        }
                        else
                        {
                            _writer.SetSigned((NLW)PAO.FI(3416), headCaps.LI);
                            _writer.SetSigned((NLW)PAO.FI(3420), headCaps.VI);
                            _writer.SetSigned((NLW)PAO.FI(3424), headCaps.YI);
                            _writer.SetSigned((NLW)PAO.FI(3428), headCaps.BI);
                            _writer.Set((NLW)PAO.FI(3432), headCaps.HI);
                            _writer.SetSigned((NLW)PAO.FI(3436), headCaps.NI);
                            _writer.Set((NLW)PAO.FI(3440), (uint)head.ReportSize);
                            _writer.Set((NLW)PAO.FI(3444), (uint)head.ReportCount);
                        }
                        // One main item per offset group, using the head's SI. Position advances
                        // once by the head's count times size, since the whole group shares those
                        // values.
                        _writer.Add(kind, headCaps.SI);
                        position += thisSize;
                    }
                    // Fills any bits left after the last field up to reportBits.
                    PadTo(kind, reportBits, ref position);
                }
            }

            /// <summary>
            /// Only elements with JI == 0 are supported. The collection is written as a global, a
            /// local and a main item carrying XI.
            /// </summary>
            void OpenCollection(ushort index)
            {
                var element = _elements[index];
                if (element.JI != 0) { throw new NotImplementedException(); }
                _writer.Set((NLW)PAO.FI(3456), element.AI);
                _writer.AddLocal((ELW)PAO.FI(3460), element.II);
                _writer.Add((LIO)PAO.FI(3464), element.XI);
            }

            void CloseCollection()
            {
                _writer.Add((LIO)PAO.FI(3468), (uint)PAO.FI(3472));
            }

            /// <summary>
            /// Example: with the open path [0,2,5] and the new path [0,2,7], same becomes 2, one
            /// collection (5) is closed, and then 7 is opened. Closing happens innermost first, so
            /// items stay nested.
            /// </summary>
            void SetCollectionPath(List<ushort> path)
            {
                int common = Math.Min(_collectionPath.Count, path.Count);
                int same = 0;
                for (; same < common; same++) { if (_collectionPath[same] != path[same]) { break; } }
                while (_collectionPath.Count > same) { CloseCollection(); _collectionPath.RemoveAt(_collectionPath.Count - 1); }
                for (int i = same; i < path.Count; i++) { ushort index = path[i]; _collectionPath.Add(index); OpenCollection(index); }
            }

            /// <summary>
            /// If the requested collection is already the innermost open one, it returns at once.
            /// </summary>
            void SelectCollection(ushort index)
            {
                var current = _collectionPath;
                if (current.Count >= 1) { if (current[current.Count - 1] == index) { return; } }
                var path = new List<ushort>();
                // Follows the FI parent links until index 0. Example: 5 with parent 2, whose
                // parent is 0, gives [5,2,0], reversed to [0,2,5]. This relies on every chain
                // reaching 0.
                while (true) { path.Add(index); if (index == 0) { break; } index = _elements[index].FI; } // Track down to 0.
                path.Reverse();
                SetCollectionPath(path);
            }

            /// <summary>
            /// A zero count skips the native call and leaves an empty array. A fill returning fewer
            /// items than expected aborts the build.
            /// </summary>
            void LoadReportType(EUO.PKW type, ushort buttonCount, ushort valueCount, ushort byteLength)
            {
                var reportType = new ReportTypeInfo();
                var buttons = new EUO.SEW[buttonCount];
                var values = new EUO.SEW[valueCount];

                ushort count = buttonCount;
                if (count > 0)
                {
                    if (EUO.XG(type, buttons, ref count, _descriptor) != EUO.EF || count != buttonCount) { throw new NotImplementedException(); }
                }
                count = valueCount;
                if (count > 0)
                {
                    if (EUO.DG(type, values, ref count, _descriptor) != EUO.EF || count != valueCount) { throw new NotImplementedException(); }
                }
                // Buttons are listed before values, which sets the order of elements inside each
                // report ID group.
                reportType.Elements = buttons.Select(l => new ReportElement() { IsButton = true, Caps = l }).Concat(values.Select(l => new ReportElement() { IsButton = false, Caps = l })).ToArray();
                reportType.ByteLength = byteLength;
                _reportTypes[(int)type] = reportType;
            }

            /// <summary>
            /// Mutable per-element state. BitOffset, ReportCount and ReportSize are filled in by
            /// WriteReports.
            /// </summary>
            sealed class ReportElement
            {
                public bool IsButton;
                public int BitOffset, ReportCount, ReportSize;
                public EUO.SEW Caps;
            }

            sealed class ReportTypeInfo { public ReportElement[] Elements; public int ByteLength; }
        }

        /// <summary>
        /// Collects descriptor items in order. Global values are remembered by tag so that repeated
        /// identical settings are not emitted again.
        /// </summary>
        sealed class ItemWriter
        {
            /// <summary>
            /// Last value written for each global tag. It is never cleared, so deduplication spans
            /// the whole descriptor, across collections and report types.
            /// </summary>
            Dictionary<NLW, uint> _globals;
            List<ZIO> _items;

            public ItemWriter()
            {
                _globals = new Dictionary<NLW, uint>();
                _items = new List<ZIO>();
            }

            /// <summary>
            /// Writes a global only when the tag is new or its value differs from the last one
            /// recorded.
            /// </summary>
            public void Set(NLW tag, uint value)
            {
                uint current;
                if (_globals.TryGetValue(tag, out current)) { if (current == value) { return; } }
                _globals[tag] = value;
                _items.Add(new ZIO() { LI = (UHW)PAO.FI(3560), OI = tag, CI = value });
            }

            /// <summary>
            /// Signed counterpart of Set. It shares the _globals dictionary and compares through an
            /// int cast, so a value equal bit for bit to the stored one is skipped.
            /// </summary>
            public void SetSigned(NLW tag, int value)
            {
                uint current;
                if (_globals.TryGetValue(tag, out current)) { if ((int)current == value) { return; } }
                _globals[tag] = (uint)value;
                _items.Add(new ZIO() { LI = (UHW)PAO.FI(3564), OI = tag, QI = value });
            }
            
            /// <summary>
            /// Local and main items are always appended, with no deduplication.
            /// </summary>
            public void AddLocal(ELW tag, uint value)
                { _items.Add(new ZIO() { LI = (UHW)PAO.FI(3568), NI = tag, CI = value }); }

            public void Add(LIO tag, uint value)
                { _items.Add(new ZIO() { LI = (UHW)PAO.FI(3572), HI = tag, CI = value }); }

            /// <summary>
            /// Passes the items and an empty byte list to ZIO.ZI and returns whatever bytes the
            /// list holds afterwards.
            /// </summary>
            public byte[] ToArray()
            {
                var bytes = new List<byte>();
                ZIO.ZI(_items, bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Flags combined with | in _loaded. Each bit marks a property group fetched by
        /// RequireProperties.
        /// </summary>
        [Flags] enum LoadedProperties
        {
            Manufacturer = 1,
            ProductName = 2,
            SerialNumber = 4,
            ReportDescriptor = 8,
        }
    }
}
