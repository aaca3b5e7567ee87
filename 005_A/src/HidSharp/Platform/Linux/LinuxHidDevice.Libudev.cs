/*
 * Builds a Linux HID device from a sysfs path with libudev and reads its identity from a parent
 * device's attributes. TryCreate returns a device only when a device node, that parent and
 * parseable vendor, product and version values all exist; otherwise it returns null. Report
 * lengths and the raw descriptor are loaded lazily: OpenDeviceDirectly and the length and
 * descriptor getters call RequiresGetInfo, which reads the descriptor through hidraw ioctls once
 * under _getInfoLock and caches the results. The name getters throw when udev supplied no value.
 */
using System;
using System.IO;
using Libudev = HidSharp.NativeLibraryInstance;
using LinuxHidNativeMethods = HidSharp.NativeMethods;

namespace HidSharp.Platform.Linux
{
    sealed partial class LinuxHidDevice : HidDevice
    {
        /// <summary>
        /// Private, so instances come from the class's own code such as TryCreate; the lock created
        /// here serializes the lazy descriptor load.
        /// </summary>
        private LinuxHidDevice()
        {
            _getInfoLock = new object();
        }

        /// <summary>
        /// The nested try/finally blocks release the udev device and the udev context on every
        /// path, including the successful return from inside them.
        /// </summary>
        internal static LinuxHidDevice TryCreate(string syspath)
        {
            var device = new LinuxHidDevice() { _path = syspath };

            IntPtr udev = Libudev.Instance.udev_new();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    IntPtr udevDevice = Libudev.Instance.udev_device_new_from_syspath(udev, device._path);
                    if (udevDevice != IntPtr.Zero)
                    {
                        try
                        {
                            // A null devnode means the entry has no device node, and the method
                            // falls through to return null.
                            string devnode = Libudev.Instance.udev_device_get_devnode(udevDevice);
                            if (devnode != null)
                            {
                                device._fileSystemName = devnode;

                                // Identity attributes are read from the parent found by subsystem
                                // and devtype, not from the node itself.
                                IntPtr parent = Libudev.Instance.udev_device_get_parent_with_subsystem_devtype(udevDevice, StringTable.Get(687), StringTable.Get(694));
                                // The parent is not unreferenced separately because libudev ties
                                // its lifetime to udevDevice. That is why every attribute is read
                                // before udevDevice is released below.
                                if (IntPtr.Zero != parent)
                                {
                                    string manufacturer = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(715));
                                    string productName = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(740));
                                    string serialNumber = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(755));
                                    string idVendor = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(768));
                                    string idProduct = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(785));
                                    string bcdDevice = Libudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(804));

                                    int vid, pid, version;
                                    // All three values must parse, or the device is dropped even
                                    // though the names were read.
                                    if (LinuxHidNativeMethods.TryParseHex(idVendor, out vid) &&
                                        LinuxHidNativeMethods.TryParseHex(idProduct, out pid) &&
                                        LinuxHidNativeMethods.TryParseHex(bcdDevice, out version))
                                    {
                                        device._vid = vid;
                                        device._pid = pid;
                                        device._version = version;
                                        // These names may be null; the Get... methods check them
                                        // later.
                                        device._manufacturer = manufacturer;
                                        device._productName = productName;
                                        device._serialNumber = serialNumber;
                                        return device;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Libudev.Instance.udev_device_unref(udevDevice);
                        }
                    }
                }
                finally
                {
                    Libudev.Instance.udev_unref(udev);
                }
            }

            return null;
        }

        /// <summary>
        /// RequiresGetInfo runs first, so a descriptor failure surfaces before any stream exists.
        /// If Init fails, the stream is closed and the original exception is rethrown unchanged.
        /// </summary>
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            RequiresGetInfo();

            var stream = new HidrawStream(this);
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

        public override string GetManufacturer()
        {
            // A null value means udev had no such attribute when the device was created.
            if (_manufacturer == null)
                throw DeviceException.CreateFromOSError(this, StringTable.Get(823));
            return _manufacturer;
        }

        public override string GetProductName()
        {
            if (_productName == null)
                throw DeviceException.CreateFromOSError(this, StringTable.Get(866));
            return _productName;
        }

        public override string GetSerialNumber()
        {
            if (_serialNumber == null)
                throw DeviceException.CreateFromOSError(this, StringTable.Get(899));
            return _serialNumber;
        }

        /// <summary>
        /// The length getters each trigger the lazy descriptor load on first use.
        /// </summary>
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
            // Returns a copy so callers cannot alter the cached descriptor.
            return (byte[])_reportDescriptor.Clone();
        }

        /// <summary>
        /// Opens a temporary hidraw handle, asks for the descriptor size, fetches the descriptor
        /// and parses it. A missing device file becomes a DeviceException. On any ioctl failure or
        /// oversized descriptor, the method exits early with both out values still null.
        /// </summary>
        bool TryParseReportDescriptor(out ReportDescriptor parser, out byte[] reportDescriptor)
        {
            parser = null;
            reportDescriptor = null;

            int handle;
            try
            {
                handle = HidrawStream.DeviceHandleFromPath(_path, this, (LinuxHidNativeMethods.OpenFlags)ConstantTable.Get(200));
            }
            catch (FileNotFoundException)
            {
                throw DeviceException.CreateFromOSError(this, StringTable.Get(934));
            }

            try
            {
                uint descsize;
                if (LinuxHidNativeMethods.ioctl(handle, LinuxHidNativeMethods.HIDIOCGRDESCSIZE, out descsize) < ConstantTable.Get(204))
                    return ConstantTable.Get(208) != 0;
                // A descriptor larger than a fixed limit is rejected before the second ioctl is
                // issued.
                if (descsize > (uint)ConstantTable.Get(212))
                    return ConstantTable.Get(216) != 0;

                // The size field tells the ioctl how many bytes to fill.
                var desc = new LinuxHidNativeMethods.hidraw_report_descriptor() { size = descsize };
                if (LinuxHidNativeMethods.ioctl(handle, LinuxHidNativeMethods.HIDIOCGRDESC, ref desc) < ConstantTable.Get(220))
                    return ConstantTable.Get(224) != 0;

                // Makes the array exactly descsize bytes long, so a descsize of 52 yields a
                // 52-byte array for both the parser and the cache.
                Array.Resize(ref desc.value, (int)descsize);
                parser = new ReportDescriptor(desc.value);
                reportDescriptor = desc.value;
                return ConstantTable.Get(228) != 0;
            }
            finally
            {
                // The temporary handle is closed, with retry, on every path, including the early
                // returns.
                LinuxHidNativeMethods.Retry(() => LinuxHidNativeMethods.close(handle));
            }
        }

        /// <summary>
        /// _reportDescriptor doubles as the loaded marker. It is checked inside the lock, so
        /// concurrent callers load the descriptor only once.
        /// </summary>
        void RequiresGetInfo()
        {
            lock (_getInfoLock)
            {
                if (_reportDescriptor != null)
                    return;

                ReportDescriptor parser;
                byte[] reportDescriptor;
                // On failure nothing is cached, so the next call tries the load again.
                if (!TryParseReportDescriptor(out parser, out reportDescriptor))
                    throw DeviceException.CreateFromOSError(this, StringTable.Get(934));

                _maxInput = parser.MaxInputReportLength;
                _maxOutput = parser.MaxOutputReportLength;
                _maxFeature = parser.MaxFeatureReportLength;
                _reportsUseID = parser.ReportsUseID;
                // Assigned last, so a non-null descriptor means all four fields above are already
                // set.
                _reportDescriptor = reportDescriptor;
            }
        }

        public override string GetFileSystemName()
        {
            return _fileSystemName;
        }

        /// <summary>
        /// Base matches and the Hidraw id take the early return; any other id matches only when it
        /// equals the Linux id.
        /// </summary>
        public override bool HasImplementation(Guid implementationID)
        {
            if (base.HasImplementation(implementationID) || implementationID == ImplementationGuids.Hidraw)
                return ConstantTable.Get(232) != 0;
            return implementationID == ImplementationGuids.Linux;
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

        /// <summary>
        /// Reflects the parsed descriptor only after RequiresGetInfo has run, and this getter does
        /// not call it.
        /// </summary>
        internal bool ReportsUseID
        {
            get { return _reportsUseID; }
        }
    }
}
