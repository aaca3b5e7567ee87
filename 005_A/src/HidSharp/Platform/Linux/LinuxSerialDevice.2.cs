/*
 * Represents a Linux serial port and fills in its description from udev. GetDeviceKeys lists
 * candidate port paths from a table directory. Create then resolves each path to a udev device,
 * walks to the parent with a given subsystem and devtype, and copies manufacturer, product, serial
 * number and hex vendor and product IDs into fields. The getters later serve those cached fields,
 * throwing an IOException when a string was not found, and opening yields a LinuxSerialStream.
 */
using System;
using System.IO;
using System.Linq;

namespace HidSharp.Platform.Linux
{
    sealed class LinuxSerialDevice : SerialDevice
    {
        string _portName;
        string _manufacturer;
        string _productName;
        string _serialNumber;
        int _vid;
        int _pid;

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new LinuxSerialStream(this);
        }

        /// <summary>
        /// Any failure listing the directory yields an empty key array instead of an exception.
        /// Only paths that pass IsSerialDeviceName are kept as keys.
        /// </summary>
        internal static object[] GetDeviceKeys()
        {
            try
            {
                string[] fileNames = Directory.GetFiles(StringTable.Get(3837));
                return fileNames.Where(IsSerialDeviceName).Cast<object>().ToArray();
            }
            catch
            {
                return new object[0];
            }
        }

        /// <summary>
        /// Strips the table directory prefix from the port path to get the udev sysname. Paths
        /// outside that prefix give IntPtr.Zero, which Create treats as "no udev data". Create
        /// releases a non-zero result with udev_device_unref.
        /// </summary>
        internal static IntPtr CreateUdevDevice(IntPtr udev, string portName)
        {
            if (portName.StartsWith(StringTable.Get(3837)))
            {
                string sysname = portName.Substring(StringTable.Get(3837).Length);
                IntPtr device = NativeMethodsLibudev.Instance.udev_device_new_from_subsystem_sysname(udev, StringTable.Get(1103), sysname);
                return device;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Always returns a device. If the udev context, the device lookup, initialization or the
        /// parent lookup fails, the strings stay null and the IDs keep their table defaults.
        /// </summary>
        internal static LinuxSerialDevice Create(string portName)
        {
            string manufacturer = null;
            string productName = null;
            string serialNumber = null;
            int vid = ConstantTable.Get(1028);
            int pid = ConstantTable.Get(1032);

            IntPtr udev = NativeMethodsLibudev.Instance.udev_new();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    IntPtr device = CreateUdevDevice(udev, portName);
                    if (device != IntPtr.Zero)
                    {
                        try
                        {
                            // Attributes are read only from an initialized device; an
                            // uninitialized one keeps every default.
                            if (NativeMethodsLibudev.Instance.udev_device_get_is_initialized(device) > ConstantTable.Get(1036))
                            {
                                // libudev ties a parent found this way to its child, so the parent
                                // is not unreffed here. It is read only before the device unref in
                                // the finally below.
                                IntPtr parent = NativeMethodsLibudev.Instance.udev_device_get_parent_with_subsystem_devtype(device, StringTable.Get(922), StringTable.Get(929));
                                if (IntPtr.Zero != parent)
                                {
                                    manufacturer = NativeMethodsLibudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(950));
                                    productName = NativeMethodsLibudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(975));
                                    serialNumber = NativeMethodsLibudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(990));
                                    string idVendor = NativeMethodsLibudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(1003));
                                    string idProduct = NativeMethodsLibudev.Instance.udev_device_get_sysattr_value(parent, StringTable.Get(1020));

                                    int vidValue, pidValue;
                                    // Vendor and product IDs are assigned together only when both
                                    // hex strings parse, so a device never reports one parsed ID
                                    // beside one default.
                                    if (HexParser.TryParse(idVendor, out vidValue))
                                    {
                                        if (HexParser.TryParse(idProduct, out pidValue))
                                        {
                                            vid = vidValue;
                                            pid = pidValue;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            NativeMethodsLibudev.Instance.udev_device_unref(device);
                        }
                    }
                }
                finally
                {
                    // Runs even when device lookup fails, so the udev context is released on every
                    // path that created one.
                    NativeMethodsLibudev.Instance.udev_unref(udev);
                }
            }

            var serialDevice = new LinuxSerialDevice();
            serialDevice._portName = portName;
            serialDevice._manufacturer = manufacturer;
            serialDevice._productName = productName;
            serialDevice._serialNumber = serialNumber;
            serialDevice._vid = vid;
            serialDevice._pid = pid;
            return serialDevice;
        }

        public override string GetFileSystemName()
        {
            return _portName;
        }

        public override bool HasImplementationId(Guid id)
        {
            return base.HasImplementationId(id) || id == ImplementationIds.Linux;
        }

        public override string GetManufacturer(DeviceInfoOptions options)
        {
            // A null field means the attribute was not found at creation, so the getter throws
            // rather than returning null. The options argument does not change the result.
            if (_manufacturer == null) { throw DeviceException.CreateIOException(this, StringTable.Get(1110)); }
            return _manufacturer;
        }

        public override string GetProductName(DeviceInfoOptions options)
        {
            if (_productName == null) { throw DeviceException.CreateIOException(this, StringTable.Get(1153)); }
            return _productName;
        }

        public override string GetSerialNumber(DeviceInfoOptions options)
        {
            if (_serialNumber == null) { throw DeviceException.CreateIOException(this, StringTable.Get(1186)); }
            return _serialNumber;
        }

        public override string DevicePath
        {
            get { return _portName; }
        }

        public override int VendorID
        {
            get { return _vid; }
        }

        public override int ProductID
        {
            get { return _pid; }
        }

        /// <summary>
        /// Directory.GetFiles returns full paths, so both table prefixes are compared against the
        /// directory-qualified path, not a bare file name.
        /// </summary>
        static bool IsSerialDeviceName(string path)
        {
            return path.StartsWith(StringTable.Get(3848)) || path.StartsWith(StringTable.Get(3871));
        }
    }
}
