/*
 * Wraps one Windows GATT service and loads its characteristics, each with its descriptors, on the
 * first request. GetCharacteristics opens the device through TryOpenToGetInfo, lets
 * TryLoadCharacteristics fill the cache from the handle, and afterwards returns copies of the
 * cached array.
 */
using System;
using System.Collections.Generic;
using HidSharp.Experimental;

namespace HidSharp.Platform.Windows
{
    sealed class WinBleService : BleService
    {
        internal NativeMethods.BTH_LE_GATT_SERVICE NativeData;
        WinBleCharacteristic[] _characteristics;
        WinBleDevice _device;
        object _syncRoot;

        public WinBleService(WinBleDevice device, NativeMethods.BTH_LE_GATT_SERVICE nativeData)
        {
            _device = device;
            NativeData = nativeData;
            _syncRoot = new object();
        }

        public override BleCharacteristic[] GetCharacteristics()
        {
            lock (_syncRoot)
            {
                // Loading runs at most once at a time under _syncRoot. A failure leaves the cache
                // null, so this call throws IOException and the next call tries again.
                if (_characteristics == null)
                {
                    if (!_device.TryOpenToGetInfo(new Func<IntPtr, bool>(TryLoadCharacteristics)))
                    {
                        throw DeviceException.CreateIOException(_device, StringTable.Get(3049));
                    }
                }
            }

            // Clone gives the caller its own array, so changing it leaves the cache intact; the
            // characteristic objects themselves are shared.
            return (BleCharacteristic[])_characteristics.Clone();
        }

        public override BleDevice Device
        {
            get { return _device; }
        }

        public override BleUuid Uuid
        {
            get { return NativeData.ServiceUuid.ToBleUuid(); }
        }

        /// <summary>
        /// Fills the cache only when the descriptors of every characteristic also load. Any null
        /// result returns false before _characteristics is assigned, so a partial list is never
        /// kept.
        /// </summary>
        bool TryLoadCharacteristics(IntPtr handle)
        {
            NativeMethods.BTH_LE_GATT_CHARACTERISTIC[] nativeCharacteristics = NativeMethods.BluetoothGATTGetCharacteristics(handle, ref NativeData);
            if (nativeCharacteristics == null) { return false; }

            var characteristics = new List<WinBleCharacteristic>();
            foreach (NativeMethods.BTH_LE_GATT_CHARACTERISTIC nativeCharacteristic in nativeCharacteristics)
            {
                var characteristic = new WinBleCharacteristic(nativeCharacteristic);
                characteristics.Add(characteristic);

                NativeMethods.BTH_LE_GATT_DESCRIPTOR[] nativeDescriptors = NativeMethods.BluetoothGATTGetDescriptors(handle, ref characteristic.NativeData);
                if (nativeDescriptors == null) { return false; }

                var descriptors = new List<WinBleDescriptor>();
                foreach (NativeMethods.BTH_LE_GATT_DESCRIPTOR nativeDescriptor in nativeDescriptors)
                {
                    var descriptor = new WinBleDescriptor(nativeDescriptor);
                    descriptors.Add(descriptor);
                }

                characteristic.Descriptors = descriptors.ToArray();
            }

            _characteristics = characteristics.ToArray();
            return true;
        }
    }
}
