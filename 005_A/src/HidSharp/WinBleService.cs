/*
 * Wraps a native Windows GATT service record and exposes its UUID converted to the library's
 * BleUuid type.
 */
namespace HidSharp
{
    internal sealed partial class WinBleService : BleService 
    {
        public WinBleService(WinNativeMethods.BTH_LE_GATT_SERVICE nativeService) 
        {
            _nativeService = nativeService;
        }

        public override BleUuid Uuid 
        {
            get 
            {
                return _nativeService.ServiceUuid.ToBleUuid();
            }
        }
    }
}
