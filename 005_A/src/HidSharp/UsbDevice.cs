/*
 * Wraps a device path, friendly name and file system name into a HidDevice, with the Create
 * factory filling them in once. Opening builds a UsbDeviceStream for this device and initializes
 * it with DevicePath, which is the stored path. The open configuration is not used.
 */
namespace HidSharp
{
    sealed class UsbDevice : HidDevice
    {
        string _path;
        string _friendlyName;
        string _fileSystemName;

        protected override HidStream OpenCore(OpenConfiguration openConfig)
        {
            var stream = new UsbDeviceStream(this);
            stream.Init(DevicePath);
            return stream;
        }

        internal static UsbDevice Create(string path, string friendlyName, string fileSystemName)
        {
            var device = new UsbDevice();
            device._path = path;
            device._friendlyName = friendlyName;
            device._fileSystemName = fileSystemName;
            return device;
        }

        public override string GetFriendlyName()
        {
            return _friendlyName;
        }

        public override string GetFileSystemName()
        {
            return _fileSystemName;
        }

        public override string DevicePath
        {
            get { return _path; }
        }
    }
}
