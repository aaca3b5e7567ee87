using System;
using System.IO;
using System.Linq;

namespace HidSharp.Platform.Linux
{
    /// <summary>
    /// Serial port found under a device directory, with vendor, product and serial details read
    /// from udev when they can be found.
    /// </summary>
    sealed class LinuxSerialDevice : SGR
    {
        string _fileSystemName;
        string _manufacturer;
        string _productName;
        string _serialNumber;
        int _vendorID;
        int _productID;

        public LinuxSerialDevice()
        {
        }

        protected override WGR XX(GYR configuration)
        {
            return new QTR(this);
        }

        internal static object[] GetDevicePaths()
        {
            try
            {
                // Any failure to list the directory, such as a missing or unreadable folder, falls
                // to the catch and yields an empty-sized result instead of throwing.
                string[] paths = Directory.GetFiles(GMR.FX(3854));

                return paths.Where(name => name.StartsWith(GMR.FX(3865)) ? LMR.FX(1052) != 0 : name.StartsWith(GMR.FX(3888)))
                    .Cast<object>().ToArray();
            }
            catch
            {
                return new object[LMR.FX(1032)];
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero for names outside the device directory so callers can skip the udev
        /// lookup; a non-zero result must be released by the caller.
        /// </summary>
        internal static IntPtr GetUdevDevice(IntPtr udev, string fileSystemName)
        {
            if (fileSystemName.StartsWith(GMR.FX(3854)))
            {
                string sysName = fileSystemName.Substring(GMR.FX(3854).Length);
                return XUR.OC.TX(udev, GMR.FX(1103), sysName);
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Always returns a device, even when udev is unavailable or the lookup fails; the missing
        /// strings then stay null and the IDs keep their defaults.
        /// </summary>
        internal static LinuxSerialDevice TryCreate(string fileSystemName)
        {
            string manufacturer = null; string productName = null; string serialNumber = null;
            int vendorID = LMR.FX(1036);
            int productID = LMR.FX(1040);

            IntPtr udev = XUR.OC.XX();
            if (IntPtr.Zero != udev)
            {
                try
                {
                    IntPtr device = GetUdevDevice(udev, fileSystemName);
                    if (device != IntPtr.Zero)
                    {
                        try
                        {
                            if (XUR.OC.CC(device) > LMR.FX(1044))
                            {
                                IntPtr parent = XUR.OC.FC(device, GMR.FX(922), GMR.FX(929));
                                if (IntPtr.Zero != parent)
                                {
                                    manufacturer = XUR.OC.XC(parent, GMR.FX(950));
                                    productName = XUR.OC.XC(parent, GMR.FX(975));
                                    serialNumber = XUR.OC.XC(parent, GMR.FX(990));
                                    string vendorIDText = XUR.OC.XC(parent, GMR.FX(1003));
                                    string productIDText = XUR.OC.XC(parent, GMR.FX(1020));

                                    int parsedVendorID, parsedProductID;
                                    // Both IDs must parse before either is stored, so a device
                                    // never ends up with a parsed vendor ID paired with a default
                                    // product ID.
                                    if (GZR.FX(vendorIDText, out parsedVendorID))
                                    {
                                        if (GZR.FX(productIDText, out parsedProductID))
                                        {
                                            vendorID = parsedVendorID;
                                            productID = parsedProductID;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            XUR.OC.KX(device);
                        }
                    }
                }
                finally
                {
                    XUR.OC.OX(udev);
                }
            }

            return new LinuxSerialDevice()
            {
                _fileSystemName = fileSystemName,
                _manufacturer = manufacturer,
                _productName = productName,
                _serialNumber = serialNumber,
                _vendorID = vendorID,
                _productID = productID
            };
        }

        public override string OX()
        {
            return _fileSystemName;
        }

        public override bool LX(Guid s)
        {
            return base.LX(s) ? LMR.FX(1048) != 0 : s == CUR.CX;
        }

        /// <summary>
        /// Throws rather than returning null when udev supplied no manufacturer string.
        /// </summary>
        public override string BX(NTR s)
        {
            if (_manufacturer == null)
                throw MYR.FX(this, GMR.FX(1110));
            return _manufacturer;
        }

        public override string PX(NTR s)
        {
            if (_productName == null)
                throw MYR.FX(this, GMR.FX(1153));
            return _productName;
        }

        public override string GX(NTR s)
        {
            if (_serialNumber == null)
                throw MYR.FX(this, GMR.FX(1186));
            return _serialNumber;
        }

        public override string RX
        {
            get
            {
                return _fileSystemName;
            }
        }

        public override int HX
        {
            get
            {
                return _vendorID;
            }
        }

        public override int QX
        {
            get
            {
                return _productID;
            }
        }
    }
}
