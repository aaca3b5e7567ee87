/*
 * Wraps a native Windows Bluetooth LE GATT descriptor and returns its UUID, converted to BleUuid
 * on every read.
 */
namespace HidSharp.Platform.Win32
{
    sealed class Win32BleDescriptor : BleDescriptor
    {
        NativeMethods.BthLeGattDescriptor _native;

        public Win32BleDescriptor(NativeMethods.BthLeGattDescriptor native)
        {
            _native = native;
        }

        public override BleUuid Uuid
        {
            get { return _native.DescriptorUuid.ToUuid(); }
        }
    }
}
