/*
 * Holds an SHR.LWR; FX returns _deviceInfo.um.FX() on every read.
 */
namespace HidSharp.Platform.MacOS
{
    sealed class PYR : BYR
    {
        SHR.LWR _deviceInfo;

        public PYR(SHR.LWR s)
        {
            _deviceInfo = s;
        }

        public override GUR FX => _deviceInfo.um.FX();
    }
}
