using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Win32
{
    /// <summary>
    /// Windows BLE device whose service list is loaded from a device handle when it is needed.
    /// </summary>
    sealed class WinBleDevice : BleDevice
    {
        string _path;
        string _id;
        string _friendlyName;
        IGR[] _services;
        object _syncRoot;

        public WinBleDevice()
        {
        }

        internal static WinBleDevice TryCreate(string path, string id, string friendlyName)
        {
            var device = new WinBleDevice()
            {
                _path = path,
                _id = id,
                _friendlyName = friendlyName,
                _syncRoot = new object()
            };
            return device;
        }

        internal bool TryOpenToGetInfo(Func<IntPtr, bool> action)
        {
            return SHR.FX(_path, action);
        }

        IGR GetServiceFromConfiguration(GYR configuration)
        {
            return (IGR)configuration.XX(YYR.BX);
        }

        /// <summary>
        /// Finds the device interface path for the chosen service by walking the child device nodes
        /// and enumerating each one's interfaces for that service's UUID.
        /// </summary>
        protected override string JX(GYR configuration)
        {
            IGR service = GetServiceFromConfiguration(configuration);
            if (service == null) { throw MYR.FX(this, GMR.FX(4092)); }
            // Rejects a service that belongs to another device, since its UUID would then be
            // searched under the wrong device node.
            if (service.OX != this) { throw MYR.FX(this, GMR.FX(4145)); }

            uint devInst;
            if (SHR.FX(out devInst, _id, LMR.FX(1368)) == 0)
            {
                if (SHR.FX(out devInst, devInst, LMR.FX(1372)) == 0)
                {
                    int result;
                    do
                    {
                        string childID;
                        if (SHR.FX(devInst, out childID) == 0)
                        {
                            // Each child gets its own info list, which is freed in the finally
                            // block even on an early return.
                            SHR.MQR deviceInfoList = SHR.FX(GUR.XX(service.RX), childID, IntPtr.Zero, (SHR.HQR)LMR.FX(1376));
                            if (deviceInfoList.FX)
                            {
                                try
                                {
                                    var deviceInfo = new SHR.GNR();
                                    deviceInfo.FX = Marshal.SizeOf(deviceInfo);
                                    int deviceIndex = LMR.FX(1380);
                                    while (SHR.FX(deviceInfoList, deviceIndex, ref deviceInfo))
                                    {
                                        var interfaceData = new SHR.LNR();
                                        interfaceData.FX = Marshal.SizeOf(interfaceData);
                                        int interfaceIndex = LMR.FX(1384);
                                        while (SHR.FX(deviceInfoList, ref deviceInfo, GUR.XX(service.RX), interfaceIndex, ref interfaceData))
                                        {
                                            string path;
                                            if (SHR.FX(deviceInfoList, ref interfaceData, out path))
                                            {
                                                return path;
                                            }
                                            interfaceIndex += LMR.FX(1388);
                                        }
                                        deviceIndex += LMR.FX(1392);
                                    }
                                }
                                finally
                                {
                                    SHR.FX(deviceInfoList);
                                }
                            }
                        }

                        // Moves on to the next sibling; the loop ends once the sibling lookup
                        // returns non-zero.
                        result = SHR.CX(out devInst, devInst, LMR.FX(1396));
                    } while (result == 0);
                }
            }

            // Reached only when no child node exposes an interface path for the service.
            throw MYR.FX(this, string.Format(GMR.FX(4220), service.RX));
        }

        /// <summary>
        /// If opening the stream fails it is closed before the exception is rethrown, so no handle
        /// leaks.
        /// </summary>
        protected override WGR XX(GYR configuration)
        {
            string path = JX(configuration);
            var stream = new ETR(this, GetServiceFromConfiguration(configuration));
            try
            {
                stream.MX(path);
                return stream;
            }
            catch
            {
                stream.Close();
                throw;
            }
        }

        /// <summary>
        /// Reloads the services on every call while holding the lock, so concurrent callers never
        /// see _services half-written.
        /// </summary>
        void RequireServices()
        {
            lock (_syncRoot)
            {
                if (!TryOpenToGetInfo(TryLoadServices))
                {
                    throw MYR.FX(this, GMR.FX(4273));
                }
            }
        }

        public override EGR[] GetServices()
        {
            RequireServices();
            // Returns a copy so callers cannot alter the cached array.
            return (EGR[])_services.Clone();
        }

        public override bool HasService(GUR uuid)
        {
            RequireServices();
            foreach (IGR service in _services)
            {
                if (GUR.XX(service.RX, uuid)) { return LMR.FX(1404) != 0; }
            }
            return LMR.FX(1412) != 0;
        }

        public override bool TryGetService(GUR uuid, out EGR service)
        {
            RequireServices();
            foreach (IGR current in _services)
            {
                if (GUR.XX(current.RX, uuid))
                {
                    service = current;
                    return LMR.FX(1420) != 0;
                }
            }

            service = null;
            return LMR.FX(1428) != 0;
        }

        public override string CX()
        {
            return _friendlyName;
        }

        public override string OX()
        {
            return RX;
        }

        public override bool LX(Guid s)
        {
            return base.LX(s) ? LMR.FX(1432) != 0 : s == CUR.FX;
        }

        public override string RX
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// Returns false when no service information could be read, leaving _services as it was.
        /// </summary>
        bool TryLoadServices(IntPtr handle)
        {
            SHR.OWR[] serviceInfos = SHR.ahs(handle);
            if (serviceInfos == null) { return LMR.FX(1436) != 0; }

            var services = new List<IGR>();
            foreach (SHR.OWR serviceInfo in serviceInfos)
            {
                var service = new IGR(this, serviceInfo);
                services.Add(service);
            }
            _services = services.ToArray();

            return LMR.FX(1448) != 0;
        }
    }
}
