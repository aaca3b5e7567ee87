using System;
using System.Collections.Generic;
using System.IO;

namespace HidSharp.Platform.Linux
{
    sealed partial class LinuxHidDevice : HidDevice
    {
        object _getInfoLock = new object();
        string _path, _fileSystemName;
        string _manufacturer, _productName, _serialNumber;
        int _vid, _pid, _version;
        byte[] _reportDescriptor;
        int _maxInput, _maxOutput, _maxFeature;
        bool _reportsUseID;
#if LINUXHIDDEVICE_UDEV_WRAPPER // The rest is a repeat written against a udev wrapper (Udev, Numbers, Texts) that no file holds; LinuxHidDevice.Libudev.cs is built.
        string _interfacePath;
        int _interfaceNumber;
        UsbInterface _interface;

        LinuxHidDevice()
        {
        }

        internal static LinuxHidDevice TryCreate(string path)
        {
            // The instance is built first so its path can be used below; any failed lookup returns
            // null, meaning this syspath is not treated as a usable HID device.
            var device = new LinuxHidDevice() { _path = path };

            IntPtr udev = Udev.Instance.CreateContext();
            if (IntPtr.Zero == udev) { return null; }

            try
            {
                // Each udev handle is released in a finally block, so every early return below
                // still frees the device and the context.
                IntPtr udevDevice = Udev.Instance.CreateDeviceFromSyspath(udev, device._path);
                if (udevDevice == IntPtr.Zero) { return null; }

                try
                {
                    string devnode = Udev.Instance.GetDeviceNode(udevDevice);
                    if (devnode == null) { return null; }
                    device._fileSystemName = devnode;

                    // Devices that udev has not finished initializing are skipped, so sysattrs are
                    // never read from a half-set-up node.
                    if (Udev.Instance.GetIsInitialized(udevDevice) <= Numbers.Get(212)) { return null; }

                    // The parent is found through udevDevice and is not released here, so it is
                    // only used while udevDevice is held.
                    IntPtr parent = Udev.Instance.GetParentWithSubsystemDevtype(udevDevice, Texts.Get(922), Texts.Get(929));
                    if (IntPtr.Zero == parent) { return null; }

                    string manufacturer = Udev.Instance.GetSysattrValue(parent, Texts.Get(950));
                    string productName = Udev.Instance.GetSysattrValue(parent, Texts.Get(975));
                    string serialNumber = Udev.Instance.GetSysattrValue(parent, Texts.Get(990));
                    string vidString = Udev.Instance.GetSysattrValue(parent, Texts.Get(1003));
                    string pidString = Udev.Instance.GetSysattrValue(parent, Texts.Get(1020));
                    string versionString = Udev.Instance.GetSysattrValue(parent, Texts.Get(1039));

                    int vid, pid, version;
                    // All three of vendor ID, product ID and release number must parse as hex, or
                    // the device is rejected as a whole.
                    if (!LinuxNative.TryParseHex(vidString, out vid) ||
                        !LinuxNative.TryParseHex(pidString, out pid) ||
                        !LinuxNative.TryParseHex(versionString, out version))
                    {
                        return null;
                    }

                    device._vid = vid;
                    device._pid = pid;
                    device._version = version;
                    device._manufacturer = manufacturer;
                    device._productName = productName;
                    device._serialNumber = serialNumber;

                    // The interface path is optional: if any check fails, _interfacePath stays
                    // null and GetUsbInterface falls back to the base class.
                    IntPtr interfaceDevice = Udev.Instance.GetParent(parent);
                    if (interfaceDevice != IntPtr.Zero)
                    {
                        string interfacePath = Udev.Instance.GetSyspath(interfaceDevice);
                        if (interfacePath != null &&
                            Udev.Instance.GetSysattrValue(interfaceDevice, Texts.Get(1058)) == Texts.Get(1083))
                        {
                            string interfaceNumberString = Udev.Instance.GetSysattrValue(parent, Texts.Get(1088));
                            int interfaceNumber;
                            // Only a number that parses and passes the lower bound is kept, so a
                            // missing or negative interface number is never recorded.
                            if (int.TryParse(interfaceNumberString, out interfaceNumber) && interfaceNumber >= Numbers.Get(216))
                            {
                                device._interfacePath = interfacePath;
                                device._interfaceNumber = interfaceNumber;
                            }
                        }
                    }

                    return device;
                }
                finally
                {
                    Udev.Instance.ReleaseDevice(udevDevice);
                }
            }
            finally
            {
                Udev.Instance.ReleaseContext(udev);
            }
        }

        /// <summary>
        /// This enumerates the children of the same parent on each call rather than caching, so the
        /// result reflects the nodes present right now.
        /// </summary>
        public override string[] GetFileSystemNames()
        {
            object[] candidates = LinuxUdevHelper.GetCandidateNames();
            var names = new List<string>();

            IntPtr udev = Udev.Instance.CreateContext();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    IntPtr udevDevice = Udev.Instance.CreateDeviceFromSyspath(udev, _path);
                    if (udevDevice != IntPtr.Zero)
                    {
                        try
                        {
                            if (Udev.Instance.GetIsInitialized(udevDevice) > Numbers.Get(220))
                            {
                                IntPtr parent = Udev.Instance.GetParentWithSubsystemDevtype(udevDevice, Texts.Get(922), Texts.Get(929));
                                if (IntPtr.Zero != parent)
                                {
                                    IntPtr enumerate = Udev.Instance.CreateEnumerate(udev);
                                    if (IntPtr.Zero != enumerate)
                                    {
                                        try
                                        {
                                            // These calls return zero on success, and the scan
                                            // only runs when all three match setups succeed.
                                            if (Udev.Instance.AddMatchParent(enumerate, parent) == 0 &&
                                                Udev.Instance.AddMatchSubsystem(enumerate, Texts.Get(1103)) == 0 &&
                                                Udev.Instance.ScanDevices(enumerate) == 0)
                                            {
                                                for (IntPtr entry = Udev.Instance.GetListEntry(enumerate); entry != IntPtr.Zero; entry = Udev.Instance.GetNextListEntry(entry))
                                                {
                                                    string entryName = Udev.Instance.GetListEntryName(entry);
                                                    if (entryName == null) { continue; }

                                                    for (int i = Numbers.Get(224); i < candidates.Length; i += Numbers.Get(228))
                                                    {
                                                        string candidate = (string)candidates[i];
                                                        // The handle from CreateDeviceFromName is tested
                                                        // here and released at the end of each pass.
                                                        IntPtr candidateDevice = LinuxUdevHelper.CreateDeviceFromName(udev, candidate);
                                                        if (candidateDevice != IntPtr.Zero && Udev.Instance.GetDeviceNode(candidateDevice) != null &&
                                                            Udev.Instance.GetSyspath(candidateDevice) == entryName)
                                                        {
                                                            names.Add(candidate);
                                                        }
                                                        if (candidateDevice != IntPtr.Zero) { Udev.Instance.ReleaseDevice(candidateDevice); }
                                                    }
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            Udev.Instance.ReleaseEnumerate(enumerate);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Udev.Instance.ReleaseDevice(udevDevice);
                        }
                    }
                }
                finally
                {
                    Udev.Instance.ReleaseContext(udev);
                }
            }

            return names.ToArray();
        }

        public override UsbInterface GetUsbInterface()
        {
            // The wrapper is created lazily once and reused, so callers always get the same
            // instance for this device.
            if (_interface != null) { return _interface; }

            if (_interfacePath != null)
            {
                _interface = new LinuxUsbInterface(_interfacePath, _interfaceNumber);
                return _interface;
            }

            return base.GetUsbInterface();
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            // The report descriptor is parsed before opening, so the report lengths and
            // ReportsUseID are ready for the stream.
            RequiresGetInfo();

            var stream = new LinuxHidStream(this);
            try
            {
                // If Init throws, the stream is closed before the exception is rethrown, so a
                // half-opened handle is not leaked.
                stream.Init(_path);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        public override string GetManufacturer(DeviceStringOptions options)
        {
            // These strings come only from TryCreate; a null here means udev had no such
            // attribute, and that is reported as an I/O error.
            if (_manufacturer == null) { throw DeviceException.CreateIOException(this, Texts.Get(1110)); }
            return _manufacturer;
        }

        public override string GetProductName(DeviceStringOptions options)
        {
            if (_productName == null) { throw DeviceException.CreateIOException(this, Texts.Get(1153)); }
            return _productName;
        }

        public override string GetSerialNumber(DeviceStringOptions options)
        {
            if (_serialNumber == null) { throw DeviceException.CreateIOException(this, Texts.Get(1186)); }
            return _serialNumber;
        }

        public override int GetMaxInputReportLength()
        {
            RequiresGetInfo();
            return _maxInput;
        }

        public override int GetMaxOutputReportLength()
        {
            RequiresGetInfo();
            return _maxOutput;
        }

        public override int GetMaxFeatureReportLength()
        {
            RequiresGetInfo();
            return _maxFeature;
        }

        public override byte[] GetRawReportDescriptor()
        {
            RequiresGetInfo();
            // A copy is returned so callers cannot change the cached descriptor that later calls
            // hand out.
            return (byte[])_reportDescriptor.Clone();
        }

        bool TryParseReportDescriptor(out ReportDescriptor parser, out byte[] reportDescriptor)
        {
            parser = null;
            reportDescriptor = null;

            int handle;
            try
            {
                // The hidraw node is opened only for the duration of the descriptor ioctls and is
                // closed in the finally block.
                handle = LinuxHidStream.DeviceHandleFromPath(_path, this, (LinuxNative.OpenFlags)Numbers.Get(232));
            }
            catch (FileNotFoundException)
            {
                throw DeviceException.CreateIOException(this, Texts.Get(1221));
            }

            try
            {
                uint descriptorSize;
                // The size is read first so it can be checked against the upper bound before the
                // descriptor is fetched.
                if (LinuxNative.Ioctl(handle, LinuxNative.HIDIOCGRDESCSIZE, out descriptorSize) < Numbers.Get(236))
                {
                    return Numbers.Get(240) != 0;
                }

                if (descriptorSize > (uint)Numbers.Get(244))
                {
                    return Numbers.Get(248) != 0;
                }

                var descriptor = new LinuxNative.HidrawReportDescriptor() { Size = descriptorSize };
                if (LinuxNative.Ioctl(handle, LinuxNative.HIDIOCGRDESC, ref descriptor) < Numbers.Get(252))
                {
                    return Numbers.Get(256) != 0;
                }

                // The ioctl fills a fixed-size buffer, so it is cut down to the reported size
                // before it is parsed.
                Array.Resize(ref descriptor.Value, (int)descriptorSize);
                parser = new ReportDescriptor(descriptor.Value);
                reportDescriptor = descriptor.Value;
                return Numbers.Get(260) != 0;
            }
            finally
            {
                // Close goes through Retry so an interrupted call does not leave the handle open.
                LinuxNative.Retry(() => LinuxNative.Close(handle));
            }
        }

        /// <summary>
        /// Parsing runs at most once: the lock serializes callers, and the non-null
        /// _reportDescriptor, assigned last, marks success.
        /// </summary>
        void RequiresGetInfo()
        {
            lock (_getInfoLock)
            {
                if (_reportDescriptor != null) { return; }

                ReportDescriptor parser;
                byte[] reportDescriptor;
                if (!TryParseReportDescriptor(out parser, out reportDescriptor))
                {
                    throw DeviceException.CreateIOException(this, Texts.Get(1221));
                }

                _maxInput = parser.MaxInputReportLength;
                _maxOutput = parser.MaxOutputReportLength;
                _maxFeature = parser.MaxFeatureReportLength;
                _reportsUseID = parser.ReportsUseID;
                // This is written after the other fields, so a failed parse never leaves them
                // half-set while looking complete.
                _reportDescriptor = reportDescriptor;
            }
        }

        public override string GetFileSystemName()
        {
            return _fileSystemName;
        }

        public override bool HasImplementationDetail(Guid detail)
        {
            // Linux and hidraw are reported as implementation details on top of whatever the base
            // class already reports.
            if (!base.HasImplementationDetail(detail) && detail != ImplementationDetail.Linux)
            {
                return detail == ImplementationDetail.HidrawApi;
            }

            return Numbers.Get(264) != 0;
        }

        public override string DevicePath
        {
            get { return _path; }
        }

        public override int VendorID
        {
            get { return _vid; }
        }

        public override int ProductID
        {
            get { return _pid; }
        }

        public override int ReleaseNumberBcd
        {
            get { return _version; }
        }

        internal bool ReportsUseID
        {
            get { return _reportsUseID; }
        }

        sealed class LinuxUsbInterface : UsbInterface
        {
            string _path;
            int _interfaceNumber;

            public LinuxUsbInterface(string path, int interfaceNumber)
            {
                _path = path;
                _interfaceNumber = interfaceNumber;
            }

            public override string Path
            {
                get { return _path; }
            }

            public override int InterfaceNumber
            {
                get { return _interfaceNumber; }
            }
        }
#endif
    }
}
