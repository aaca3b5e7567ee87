/*
 * Describes one device found by path through the XUR.OC API. The static OC factory fills in
 * vendor, product, release, the device strings and an optional connection name and number from a
 * parent device. It returns null unless all three numeric attributes parse. Report descriptor data
 * is fetched lazily: RequireInfo, guarded by _lock, opens the path with YQR.MX, reads the
 * descriptor and caches the report lengths and the ID flag. The length, descriptor and
 * stream-opening members all call RequireInfo first, while DX walks the parent's children and
 * matches them against names from ZLR.OC().
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HidSharp.Platform.MacOS
{
    sealed class YGR : GGR
    {
        object _lock;
        string _path;
        string _fileSystemName;
        int _vendorId;
        int _productId;
        int _releaseNumber;
        string _manufacturer;
        string _productName;
        string _serialNumber;
        string _connectionName;
        int _connectionNumber;
        UGR _connectionInfo;
        byte[] _reportDescriptor;
        int _maxInputReportLength;
        int _maxOutputReportLength;
        int _maxFeatureReportLength;
        bool _reportsUseId;

        YGR()
        {
            _lock = new object();
        }

        /// <summary>
        /// Each context and device handle obtained is passed to XUR.OC.OX or KX in a finally block,
        /// so the return at the innermost level still runs those calls.
        /// </summary>
        internal static YGR OC(string s)
        {
            YGR device = new YGR() { _path = s };

            nint udev = XUR.OC.XX();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    nint hidDevice = XUR.OC.HX(udev, device._path);
                    if (hidDevice != IntPtr.Zero)
                    {
                        try
                        {
                            string fileSystemName = XUR.OC.EX(hidDevice);
                            if (fileSystemName != null)
                            {
                                device._fileSystemName = fileSystemName;

                                // The device must report an XUR.OC.CC value above LMR.FX(212)
                                // before its parent is looked up; otherwise the method falls
                                // through to return null.
                                if (XUR.OC.CC(hidDevice) > LMR.FX(212))
                                {
                                    nint parent = XUR.OC.FC(hidDevice, GMR.FX(922), GMR.FX(929));
                                    if (IntPtr.Zero != parent)
                                    {
                                        // These strings may come back null and are stored as they
                                        // are; BX, PX and GX turn a null into an exception.
                                        string manufacturer = XUR.OC.XC(parent, GMR.FX(950));
                                        string productName = XUR.OC.XC(parent, GMR.FX(975));
                                        string serialNumber = XUR.OC.XC(parent, GMR.FX(990));
                                        string vendorIdText = XUR.OC.XC(parent, GMR.FX(1003));
                                        string productIdText = XUR.OC.XC(parent, GMR.FX(1020));
                                        string releaseNumberText = XUR.OC.XC(parent, GMR.FX(1039));
                                        int vendorId, productId, releaseNumber;
                                        // All three numeric attributes must parse through GZR.FX.
                                        // If any fails, null is returned, even though
                                        // _fileSystemName was already set on the discarded object.
                                        if (GZR.FX(vendorIdText, out vendorId) &&
                                            GZR.FX(productIdText, out productId) &&
                                            GZR.FX(releaseNumberText, out releaseNumber))
                                        {
                                            device._vendorId = vendorId;
                                            device._productId = productId;
                                            device._releaseNumber = releaseNumber;
                                            device._manufacturer = manufacturer;
                                            device._productName = productName;
                                            device._serialNumber = serialNumber;

                                            // Connection details are optional: any failed check
                                            // below leaves _connectionName null, and the device is
                                            // still returned.
                                            nint connectionDevice = XUR.OC.AX(parent);
                                            if (connectionDevice != IntPtr.Zero)
                                            {
                                                string connectionName = XUR.OC.IX(connectionDevice);
                                                if (connectionName != null)
                                                {
                                                    string connectionKind = XUR.OC.XC(connectionDevice, GMR.FX(1058));
                                                    if (connectionKind == GMR.FX(1083))
                                                    {
                                                        string numberText = XUR.OC.XC(parent, GMR.FX(1088));
                                                        if (numberText != null)
                                                        {
                                                            // The number is the text starting LMR.FX(220)
                                                            // characters past the last occurrence of
                                                            // (char)LMR.FX(216). When that character is absent,
                                                            // LastIndexOf gives -1, so the start index becomes
                                                            // LMR.FX(220) minus one.
                                                            numberText = numberText.Substring(numberText.LastIndexOf((char)LMR.FX(216)) + LMR.FX(220));
                                                            int number;
                                                            // Name and number are stored together only when the
                                                            // text parses and the value is at least LMR.FX(224).
                                                            if (Int32.TryParse(numberText, out number) && number >= LMR.FX(224))
                                                            {
                                                                device._connectionName = connectionName;
                                                                device._connectionNumber = number;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            return device;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            XUR.OC.KX(hidDevice);
                        }
                    }
                }
                finally
                {
                    XUR.OC.OX(udev);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the parent device's children and collects names whose devices report a file system
        /// name and a syspath matching a child entry; returns an empty array when any step fails.
        /// </summary>
        public override string[] DX()
        {
            // The name list is taken once, but each name is looked up again with ZLR.OC(udev,
            // name) for every child entry, so the work grows with entries times names.
            object[] names = ZLR.OC();

            var results = new List<string>();

            nint udev = XUR.OC.XX();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    nint hidDevice = XUR.OC.HX(udev, _path);
                    if (hidDevice != IntPtr.Zero)
                    {
                        try
                        {
                            if (XUR.OC.CC(hidDevice) > LMR.FX(228))
                            {
                                nint parent = XUR.OC.FC(hidDevice, GMR.FX(922), GMR.FX(929));
                                if (IntPtr.Zero != parent)
                                {
                                    nint enumerator = XUR.OC.ZX(udev);
                                    if (IntPtr.Zero != enumerator)
                                    {
                                        try
                                        {
                                            // SX, VX and DX on the enumerator must each return 0;
                                            // any other result skips the walk and leaves results
                                            // empty.
                                            if (XUR.OC.SX(enumerator, parent) == 0)
                                            {
                                                if (XUR.OC.VX(enumerator, GMR.FX(1103)) == 0)
                                                {
                                                    if (XUR.OC.DX(enumerator) == 0)
                                                    {
                                                        for (nint entry = XUR.OC.QX(enumerator); entry != IntPtr.Zero; entry = XUR.OC.NX(entry))
                                                        {
                                                            string entryName = XUR.OC.WX(entry);
                                                            if (entryName != null)
                                                            {
                                                                for (int i = LMR.FX(232); i < names.Length; i += LMR.FX(236))
                                                                {
                                                                    string name = (string)names[i];
                                                                    nint namedDevice = ZLR.OC(udev, name);
                                                                    if (namedDevice != IntPtr.Zero)
                                                                    {
                                                                        string namedFileSystemName = XUR.OC.EX(namedDevice);
                                                                        // A name is added once for every entry whose name
                                                                        // matches, so entries that share a name produce
                                                                        // repeated results.
                                                                        if (namedFileSystemName != null && XUR.OC.IX(namedDevice) == entryName)
                                                                        {
                                                                            results.Add(name);
                                                                        }
                                                                        // Every looked-up device is passed to KX, whether or
                                                                        // not it matched.
                                                                        XUR.OC.KX(namedDevice);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            XUR.OC.UX(enumerator);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            XUR.OC.KX(hidDevice);
                        }
                    }
                }
                finally
                {
                    XUR.OC.OX(udev);
                }
            }

            return results.ToArray();
        }

        public override UGR VX()
        {
            // Only a ConnectionInfo built here is cached; while _connectionName is null, base.VX()
            // is called again on each call.
            if (_connectionInfo != null)
                return _connectionInfo;

            if (_connectionName != null)
            {
                _connectionInfo = new ConnectionInfo(_connectionName, _connectionNumber);
                return _connectionInfo;
            }
            else
                return base.VX();
        }

        protected override WGR XX(GYR s)
        {
            // RequireInfo runs first, so a device whose descriptor can't be read throws before any
            // stream exists. If MX fails, the new stream is closed and the exception is rethrown.
            RequireInfo();
            YQR stream = new YQR(this);
            try { stream.MX(_path); return stream; } catch { stream.Close(); throw; }
        }

        public override string BX(NTR s)
        {
            if (_manufacturer == null)
                throw MYR.FX((PGR)this, GMR.FX(1110));

            return _manufacturer;
        }

        public override string PX(NTR s)
        {
            if (_productName == null)
                throw MYR.FX((PGR)this, GMR.FX(1153));

            return _productName;
        }

        public override string GX(NTR s)
        {
            if (_serialNumber == null)
                throw MYR.FX((PGR)this, GMR.FX(1186));

            return _serialNumber;
        }

        public override int ZX()
        {
            // The first call may open the device to fetch the descriptor; later calls return the
            // cached length.
            RequireInfo();
            return _maxInputReportLength;
        }

        public override int YX()
        {
            RequireInfo();
            return _maxOutputReportLength;
        }

        public override int UX()
        {
            RequireInfo();
            return _maxFeatureReportLength;
        }

        public override byte[] SX()
        {
            RequireInfo();
            // A clone is returned so callers cannot alter the cached array that RequireInfo uses
            // as its loaded marker.
            return (byte[])_reportDescriptor.Clone();
        }

        bool TryGetReportDescriptor(out QYR parser, out byte[] rawDescriptor)
        {
            uint size;
            GZR.RZR descriptor;
            int handle;
            parser = null;
            rawDescriptor = null;

            try
            {
                // A missing file becomes the same MYR.FX device exception that RequireInfo throws
                // when this method returns false.
                handle = YQR.MX(_path, this, (GZR.XZR)LMR.FX(240));
            }
            catch (FileNotFoundException)
            {
                throw MYR.FX((PGR)this, GMR.FX(1221));
            }

            try
            {
                // Each failed query returns false with parser and rawDescriptor still null. A size
                // above LMR.FX(252) is refused before any descriptor data is requested.
                if (GZR.FX(handle, GZR.ft, out size) < LMR.FX(244))
                    return LMR.FX(248) != 0;

                if (size > (uint)LMR.FX(252))
                    return LMR.FX(256) != 0;

                descriptor = new GZR.RZR() { FX = size };
                if (GZR.FX(handle, GZR.fu, ref descriptor) < LMR.FX(260))
                    return LMR.FX(264) != 0;

                // descriptor.gd is resized to the reported size; for example, a size of 60 leaves
                // a 60-byte array for both the parser and the cache.
                Array.Resize(ref descriptor.gd, (int)size);

                parser = new QYR(descriptor.gd);
                rawDescriptor = descriptor.gd;

                return LMR.FX(268) != 0;
            }
            finally
            {
                // The handle is passed to GZR.afg on every exit, including the early false
                // returns.
                GZR.FX(() => GZR.afg(handle));
            }
        }

        void RequireInfo()
        {
            lock (_lock)
            {
                if (_reportDescriptor != null)  // Cached?
                    return;

                QYR parser;
                byte[] rawDescriptor;
                // A false result and a missing file end in the same exception, so callers cannot
                // tell the two apart.
                if (!TryGetReportDescriptor(out parser, out rawDescriptor))
                    throw MYR.FX((PGR)this, GMR.FX(1221));

                _maxInputReportLength = parser.MaxInputReportLength;
                _maxOutputReportLength = parser.MaxOutputReportLength;
                _maxFeatureReportLength = parser.MaxFeatureReportLength;
                _reportsUseId = parser.ReportsUseID;
                // _reportDescriptor is assigned last, so it marks the cache as filled only once
                // every length and the ID flag are set. The lock makes concurrent first callers
                // load the descriptor just once.
                _reportDescriptor = rawDescriptor;
            }
        }

        public override string OX()
        {
            return _fileSystemName;
        }

        public override bool LX(Guid s)
        {
            // Matches when the base does or the GUID is CUR.CX; otherwise only CUR.BX matches.
            if (base.LX(s) || s == CUR.CX)
                return LMR.FX(272) != 0;

            return s == CUR.BX;
        }

        public override string RX => _path;

        public override int HX => _vendorId;
        public override int QX => _productId;
        public override int NX => _releaseNumber;

        /// <summary>
        /// Stays false until RequireInfo has run, since only RequireInfo sets it.
        /// </summary>
        internal bool ReportsUseId => _reportsUseId;

        /// <summary>
        /// Fixed pair of name and number, created by VX from the values OC found.
        /// </summary>
        sealed class ConnectionInfo : UGR
        {
            string _name;
            int _number;

            public ConnectionInfo(string name, int number)
            {
                _name = name;
                _number = number;
            }

            public override string FX => _name;

            public override int XX => _number;
        }
    }
}
