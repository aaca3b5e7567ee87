using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HidSharp.Platform.Linux;

namespace HidSharp.Platform
{
    /// <summary>
    /// The Linux backend: lists the hidraw nodes udev knows and turns each syspath into a
    /// <see cref="LinuxHidDevice"/>. Without libudev it reports unsupported; with no hidraw nodes
    /// the list is empty.
    /// </summary>
    sealed class LinuxHidManager : HidManager
    {
        public override IEnumerable<HidDevice> GetHidDevices()
        {
            var devices = new List<HidDevice>();
            foreach (string syspath in GetHidrawSyspaths())
            {
                // Nodes whose USB parent or IDs cannot be read are skipped.
                var device = LinuxHidDevice.TryCreate(syspath);
                if (device != null) { devices.Add(device); }
            }
            return devices;
        }

        static List<string> GetHidrawSyspaths()
        {
            var syspaths = new List<string>();
            var udevLib = NativeLibraryInstance.Instance;

            IntPtr udev = udevLib.udev_new();
            if (IntPtr.Zero == udev) { return syspaths; }
            try
            {
                IntPtr enumerate = udevLib.udev_enumerate_new(udev);
                if (IntPtr.Zero == enumerate) { return syspaths; }
                try
                {
                    if (udevLib.udev_enumerate_add_match_subsystem(enumerate, "hidraw") == 0 &&
                        udevLib.udev_enumerate_scan_devices(enumerate) == 0)
                    {
                        for (IntPtr entry = udevLib.udev_enumerate_get_list_entry(enumerate);
                             entry != IntPtr.Zero; entry = udevLib.udev_list_entry_get_next(entry))
                        {
                            string syspath = udevLib.udev_list_entry_get_name(entry);
                            if (syspath != null) { syspaths.Add(syspath); }
                        }
                    }
                }
                finally
                {
                    udevLib.udev_enumerate_unref(enumerate);
                }
            }
            finally
            {
                udevLib.udev_unref(udev);
            }
            return syspaths;
        }

        public override bool IsSupported
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && NativeLibraryInstance.Instance != null; }
        }
    }
}
