using System;

namespace HidSharp
{
    /// <summary>
    /// A device the platform backend found. <see cref="Open()"/> gives a stream to talk to it.
    /// </summary>
    public abstract class Device
    {
        public DeviceStream Open()
        {
            return Open(null);
        }

        /// <summary>
        /// A null configuration opens with every option at its default.
        /// </summary>
        public DeviceStream Open(OpenConfiguration openConfig)
        {
            return OpenDeviceDirectly(openConfig ?? new OpenConfiguration());
        }

        protected abstract DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig);

        /// <summary>
        /// The path of the device on the operating system: on Linux the udev syspath of the hidraw node.
        /// </summary>
        public abstract string DevicePath { get; }

        /// <summary>
        /// The node the stream opens, such as /dev/hidraw0.
        /// </summary>
        public abstract string GetFileSystemName();

        public virtual bool HasImplementation(Guid implementationID)
        {
            return false;
        }

        public override string ToString()
        {
            return DevicePath;
        }
    }

    /// <summary>
    /// IDs that <see cref="Device.HasImplementation"/> answers for.
    /// </summary>
    public static class ImplementationGuids
    {
        public static readonly Guid Linux = new Guid("3b8a5e0e-4c0a-4d2b-9a57-0f4b6c1d2e31");
        public static readonly Guid Hidraw = new Guid("7d1f2c44-9b3e-4a6f-8c21-5e0d9a7b3f62");
    }
}
