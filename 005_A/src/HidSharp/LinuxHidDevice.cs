/*
 * Builds a HID device on Linux from a udev syspath, and reads the report descriptor from the
 * device node only when it is first needed. TryCreate climbs from the syspath to a matching parent
 * device. From that parent it takes the vendor, product and version numbers and the three
 * descriptive strings, and where it can it also records the grandparent's syspath and a port
 * number. RequireDeviceInfo opens the node once under a lock, parses the descriptor and caches the
 * report lengths and the report-ID flag. The length getters, GetRawReportDescriptor and
 * OpenDeviceDirectly all call it first. Every udev context, device and enumerate handle the
 * methods create is released in a finally block.
 */
namespace HidSharp
{
    using System;
    using System.Collections.Generic;

    internal sealed partial class LinuxHidDevice : HidDevice 
    {
        /// <summary>
        /// The constructor is private, so instances come only from TryCreate, and the info lock
        /// exists before any RequireDeviceInfo call can use it.
        /// </summary>
        private LinuxHidDevice() 
        {
            _getInfoLock = new object();
        }

        /// <summary>
        /// Returns null when the context or device cannot be made, the device has no node, the
        /// status check fails, no matching parent exists, or any of the three numeric attributes
        /// fails to parse as hex. Manufacturer, product and serial strings are kept even when null;
        /// the string getters then throw. The grandparent path and port are optional and never
        /// cause a null result.
        /// </summary>
        internal static LinuxHidDevice TryCreate(string path) 
        {
            LinuxHidDevice device = new LinuxHidDevice();
            device._path = path;

            // A fresh udev context is made on each call and released in the outer finally. The
            // early return below still passes through both finally blocks, so the device and the
            // context are released on success as well.
            IntPtr udev = LibUdev.Instance.CreateContext();
            if (IntPtr.Zero != udev) 
            {
                try 
                {
                    IntPtr udevDevice = LibUdev.Instance.DeviceFromSyspath(udev, device._path);
                    if (udevDevice != IntPtr.Zero) 
                    {
                        try 
                        {
                            string devnode = LibUdev.Instance.GetDevnode(udevDevice);
                            if (devnode != null) 
                            {
                                // The node name is stored before the later checks. If a later
                                // check fails, the whole object is discarded anyway.
                                device._fileSystemName = devnode;
                                // The parent lookup happens only when the device status is above a
                                // table constant.
                                if (LibUdev.Instance.GetStatus(udevDevice) > ConstantTable.Get(212)) 
                                {
                                    // GetRelatedDevicePaths uses the same subsystem and devtype
                                    // strings, so both methods resolve the same kind of parent.
                                    IntPtr parent = LibUdev.Instance.GetParentWithSubsystemDevtype(udevDevice, StringTable.Get(922), StringTable.Get(929));
                                    if (IntPtr.Zero != parent) 
                                    {
                                        string manufacturer = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(950));
                                        string productName = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(975));
                                        string serialNumber = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(990));
                                        string vidText = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(1003));
                                        string pidText = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(1020));
                                        string versionText = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(1039));
                                        int vid;
                                        int pid;
                                        int version;
                                        // The three hex parses are nested, so the device is
                                        // rejected as soon as any one of the vendor, product or
                                        // version texts is null or not hex.
                                        if (LinuxNativeMethods.TryParseHex(vidText, out vid)) 
                                        {
                                            if (LinuxNativeMethods.TryParseHex(pidText, out pid)) 
                                            {
                                                if (LinuxNativeMethods.TryParseHex(versionText, out version)) 
                                                {
                                                    device._vid = vid;
                                                    device._pid = pid;
                                                    device._version = version;
                                                    device._manufacturer = manufacturer;
                                                    device._productName = productName;
                                                    device._serialNumber = serialNumber;
                                                    // The grandparent step is best-effort: any missing
                                                    // piece leaves _parentPath null, and the device is
                                                    // still returned below.
                                                    IntPtr grandparent = LibUdev.Instance.GetParent(parent);
                                                    if (grandparent != IntPtr.Zero) 
                                                    {
                                                        string grandparentPath = LibUdev.Instance.GetSyspath(grandparent);
                                                        if (grandparentPath != null) 
                                                        {
                                                            string grandparentAttribute = LibUdev.Instance.GetSysattrValue(grandparent, StringTable.Get(1058));
                                                            // Parent info is recorded only when this grandparent
                                                            // attribute equals a specific table string.
                                                            if (grandparentAttribute == StringTable.Get(1083)) 
                                                            {
                                                                string portText = LibUdev.Instance.GetSysattrValue(parent, StringTable.Get(1088));
                                                                if (portText != null) 
                                                                {
                                                                    // Only the text after the last occurrence of a table
                                                                    // separator character is kept, shifted by a table
                                                                    // offset. If the separator is absent, LastIndexOf
                                                                    // gives -1, so the start index is that offset minus
                                                                    // one.
                                                                    portText = portText.Substring(portText.LastIndexOf((char)ConstantTable.Get(216)) + ConstantTable.Get(220));
                                                                    int port;
                                                                    // The port must parse as an integer and be at least
                                                                    // a table minimum; otherwise no parent path or port
                                                                    // is stored.
                                                                    if (int.TryParse(portText, out port) && port >= ConstantTable.Get(224)) 
                                                                    {
                                                                        device._parentPath = grandparentPath;
                                                                        device._parentPort = port;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // This is reached whenever the three hex values
                                                    // parse, whatever the grandparent step found.
                                                    return device;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally 
                        {
                            LibUdev.Instance.UnrefDevice(udevDevice);
                        }
                    }
                }
                finally 
                {
                    LibUdev.Instance.UnrefContext(udev);
                }
            }

            // Every failed step falls through to this null.
            return null;
        }

        /// <summary>
        /// Returns candidate paths whose udev device has a device node and whose syspath matches
        /// an entry enumerated under the same parent.
        /// </summary>
        public override string[] GetRelatedDevicePaths() 
        {
            // The candidate list is fetched once. It is then scanned in full for every enumerated
            // entry, with each candidate resolved again through FindDevice, so the cost is entries
            // times candidates lookups.
            object[] candidates = LinuxDeviceFinder.GetCandidatePaths();
            List<string> paths = new List<string>();
            IntPtr udev = LibUdev.Instance.CreateContext();
            if (IntPtr.Zero != udev) 
            {
                try 
                {
                    IntPtr udevDevice = LibUdev.Instance.DeviceFromSyspath(udev, _path);
                    if (udevDevice != IntPtr.Zero) 
                    {
                        try 
                        {
                            // The status gate uses its own table constant. Below it, the method
                            // returns an empty array.
                            if (LibUdev.Instance.GetStatus(udevDevice) > ConstantTable.Get(228)) 
                            {
                                IntPtr parent = LibUdev.Instance.GetParentWithSubsystemDevtype(udevDevice, StringTable.Get(922), StringTable.Get(929));
                                if (IntPtr.Zero != parent) 
                                {
                                    IntPtr enumerate = LibUdev.Instance.CreateEnumerate(udev);
                                    if (IntPtr.Zero != enumerate) 
                                    {
                                        try 
                                        {
                                            // Each enumeration step must return zero before the
                                            // next one runs. Any nonzero result ends the search
                                            // with an empty list.
                                            if (LibUdev.Instance.AddMatchParent(enumerate, parent) == 0) 
                                            {
                                                if (LibUdev.Instance.AddMatchSubsystem(enumerate, StringTable.Get(1103)) == 0) 
                                                {
                                                    if (LibUdev.Instance.ScanDevices(enumerate) == 0) 
                                                    {
                                                        IntPtr entry = LibUdev.Instance.GetListEntry(enumerate);
                                                        while (entry != IntPtr.Zero) 
                                                        {
                                                            string name = LibUdev.Instance.GetListEntryName(entry);
                                                            if (name != null) 
                                                            {
                                                                int i = ConstantTable.Get(232);
                                                                while (i < candidates.Length) 
                                                                {
                                                                    string candidate = (string)candidates[i];
                                                                    IntPtr candidateDevice = LinuxDeviceFinder.FindDevice(udev, candidate);
                                                                    if (candidateDevice != IntPtr.Zero) 
                                                                    {
                                                                        string candidateNode = LibUdev.Instance.GetDevnode(candidateDevice);
                                                                        // A candidate counts only if it has a device node
                                                                        // and its syspath equals the enumerated entry's
                                                                        // name. A candidate is added once for each entry it
                                                                        // matches.
                                                                        if (candidateNode != null && name == LibUdev.Instance.GetSyspath(candidateDevice)) 
                                                                        {
                                                                            paths.Add(candidate);
                                                                        }
                                                                        // Each candidate device is unreferenced right after
                                                                        // the comparison, whether it matched or not.
                                                                        LibUdev.Instance.UnrefDevice(candidateDevice);
                                                                    }
                                                                    // The index advances by a table step, not by a
                                                                    // literal.
                                                                    i = i + ConstantTable.Get(236);
                                                                }
                                                            }

                                                            entry = LibUdev.Instance.GetNextListEntry(entry);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        finally 
                                        {
                                            LibUdev.Instance.UnrefEnumerate(enumerate);
                                        }
                                    }
                                }
                            }
                        }
                        finally 
                        {
                            LibUdev.Instance.UnrefDevice(udevDevice);
                        }
                    }
                }
                finally 
                {
                    LibUdev.Instance.UnrefContext(udev);
                }
            }

            // Failures produce an empty array, never null.
            return paths.ToArray();
        }

        /// <summary>
        /// A parent built from the path TryCreate found is cached in _parentInfo and returned on
        /// later calls. Without such a path, the call goes to the base implementation every time,
        /// and that result is not cached.
        /// </summary>
        public override DeviceParentInfo GetParentInfo() 
        {
            if (_parentInfo != null) 
            {
                return _parentInfo;
            }

            if (_parentPath != null) 
            {
                _parentInfo = new LinuxParentInfo(_parentPath, _parentPort);
                return _parentInfo;
            }

            return base.GetParentInfo();
        }

        /// <summary>
        /// RequireDeviceInfo runs before the stream exists, so a descriptor read failure surfaces
        /// first and ReportsUseID is known by the time the stream uses it.
        /// </summary>
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) 
        {
            RequireDeviceInfo();
            LinuxHidStream stream = new LinuxHidStream(this);
            try 
            {
                stream.Init(_path);
                return stream;
            }
            catch 
            {
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// The value comes from the udev attribute captured in TryCreate. A null capture is
        /// reported as an IO exception rather than returned.
        /// </summary>
        public override string GetManufacturer(StringOptions options) 
        {
            if (_manufacturer == null) 
            {
                throw DeviceException.CreateIOException(this, StringTable.Get(1110));
            }

            return _manufacturer;
        }

        /// <summary>
        /// Same rule as the manufacturer: the product string captured by TryCreate, or an IO
        /// exception when it was null.
        /// </summary>
        public override string GetProductName(StringOptions options) 
        {
            if (_productName == null) 
            {
                throw DeviceException.CreateIOException(this, StringTable.Get(1153));
            }

            return _productName;
        }

        /// <summary>
        /// Same rule again for the serial number captured by TryCreate.
        /// </summary>
        public override string GetSerialNumber(StringOptions options) 
        {
            if (_serialNumber == null) 
            {
                throw DeviceException.CreateIOException(this, StringTable.Get(1186));
            }

            return _serialNumber;
        }

        /// <summary>
        /// The first call among the length getters may open the device node to read the descriptor.
        /// Later calls return cached values.
        /// </summary>
        public override int GetMaxInputReportLength() 
        {
            RequireDeviceInfo();
            return _maxInput;
        }

        public override int GetMaxOutputReportLength() 
        {
            RequireDeviceInfo();
            return _maxOutput;
        }

        public override int GetMaxFeatureReportLength() 
        {
            RequireDeviceInfo();
            return _maxFeature;
        }

        public override byte[] GetRawReportDescriptor() 
        {
            RequireDeviceInfo();
            // A clone is returned so callers cannot change the cached descriptor that
            // RequireDeviceInfo uses as its loaded marker.
            return (byte[])_reportDescriptor.Clone();
        }

        /// <summary>
        /// The steps run in order: open the node, ask for the descriptor size, reject sizes over a
        /// table limit, fetch the descriptor, trim it, then parse. Each failure returns a
        /// table-derived result and leaves both outputs null. The outputs are set only on the final
        /// path. The open happens outside the try/finally, so an open that throws has nothing to
        /// close. A missing node is rethrown as a DeviceException.
        /// </summary>
        private bool TryReadReportDescriptor(out ReportDescriptor descriptor, out byte[] rawDescriptor) 
        {
            uint size;
            LinuxNativeMethods.ReportDescriptorBuffer buffer;
            HandleCloser closer = new HandleCloser();
            descriptor = null;
            rawDescriptor = null;
            try 
            {
                closer.Handle = LinuxHidStream.DeviceHandleFromPath(_path, this, (LinuxNativeMethods.OpenFlags)ConstantTable.Get(240));
            }
            catch (System.IO.FileNotFoundException) 
            {
                throw DeviceException.CreateIOException(this, StringTable.Get(1221));
            }

            try 
            {
                if (LinuxNativeMethods.Ioctl(closer.Handle, LinuxNativeMethods.HIDIOCGRDESCSIZE, out size) < ConstantTable.Get(244)) 
                {
                    return ConstantTable.Get(248) != 0;
                }

                // Oversized descriptors are rejected before the second ioctl.
                if (size > (uint)ConstantTable.Get(252)) 
                {
                    return ConstantTable.Get(256) != 0;
                }

                buffer = new LinuxNativeMethods.ReportDescriptorBuffer();
                // Size must be filled in before HIDIOCGRDESC, because that call reads it to know
                // how many bytes to copy.
                buffer.Size = size;
                if (LinuxNativeMethods.Ioctl(closer.Handle, LinuxNativeMethods.HIDIOCGRDESC, ref buffer) < ConstantTable.Get(260)) 
                {
                    return ConstantTable.Get(264) != 0;
                }

                // Trimming the array to the reported size means the parser and the cached raw
                // bytes see only descriptor bytes.
                System.Array.Resize(ref buffer.Value, (int)size);
                descriptor = new ReportDescriptor(buffer.Value);
                rawDescriptor = buffer.Value;
                return ConstantTable.Get(268) != 0;
            }
            finally 
            {
                // The handle is closed through the closer's method group. This runs on every
                // return path after a successful open.
                LinuxNativeMethods.Retry(closer.Close);
            }
        }

        /// <summary>
        /// _reportDescriptor doubles as the loaded flag and is assigned last, after all the
        /// lengths. A failed read therefore leaves it null, and the next call tries again. The lock
        /// makes concurrent first callers wait for one read.
        /// </summary>
        private void RequireDeviceInfo() 
        {
            lock (_getInfoLock) 
            {
                if (_reportDescriptor != null) 
                {
                    return;
                }

                ReportDescriptor descriptor;
                byte[] rawDescriptor;
                if (!TryReadReportDescriptor(out descriptor, out rawDescriptor)) 
                {
                    throw DeviceException.CreateIOException(this, StringTable.Get(1221));
                }

                _maxInput = descriptor.MaxInputReportLength;
                _maxOutput = descriptor.MaxOutputReportLength;
                _maxFeature = descriptor.MaxFeatureReportLength;
                _reportsUseID = descriptor.ReportsUseID;
                _reportDescriptor = rawDescriptor;
            }
        }

        /// <summary>
        /// This is the device node path TryCreate got from udev. It may be null only if the object
        /// was built outside TryCreate.
        /// </summary>
        public override string GetFileSystemName() 
        {
            return _fileSystemName;
        }

        /// <summary>
        /// A detail the base class recognises, and the Linux detail, both return the table-derived
        /// result. Any other detail answers only whether it equals HidrawApi.
        /// </summary>
        public override bool HasImplementationDetail(System.Guid detail) 
        {
            if (!base.HasImplementationDetail(detail)) 
            {
                if (!(detail == ImplementationDetail.Linux)) 
                {
                    return detail == ImplementationDetail.HidrawApi;
                }
            }

            return ConstantTable.Get(272) != 0;
        }

        public override string DevicePath 
        {
            get 
            {
                return _path;
            }
        }

        public override int VendorID 
        {
            get 
            {
                return _vid;
            }
        }

        public override int ProductID 
        {
            get 
            {
                return _pid;
            }
        }

        /// <summary>
        /// This is the number parsed as hex from the version attribute in TryCreate.
        /// </summary>
        public override int ReleaseNumberBcd 
        {
            get 
            {
                return _version;
            }
        }

        /// <summary>
        /// This is set from the parsed descriptor by RequireDeviceInfo.
        /// </summary>
        internal bool ReportsUseID 
        {
            get 
            {
                return _reportsUseID;
            }
        }

        private sealed partial class LinuxParentInfo : DeviceParentInfo
        {
            /// <summary>
            /// Holds the grandparent syspath and the port parsed in TryCreate. Both are fixed at
            /// construction.
            /// </summary>
            public LinuxParentInfo(string path, int port) 
            {
                _path = path;
                _port = port;
            }

            public override string Path 
            {
                get 
                {
                    return _path;
                }
            }

            public override int Port 
            {
                get 
                {
                    return _port;
                }
            }
        }

        private sealed partial class HandleCloser
        {
            /// <summary>
            /// Wraps the close call as a parameterless method returning an int, so it can be handed
            /// to the Retry helper with the handle as state.
            /// </summary>
            public int Close() 
            {
                return LinuxNativeMethods.Close(Handle);
            }
        }
    }
}
