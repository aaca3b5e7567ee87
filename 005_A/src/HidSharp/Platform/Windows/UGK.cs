/*
 * Wraps an MMK.DDK and returns what its ti member's IW gives.
 */
namespace HidSharp.Platform.Windows
{
    sealed partial class UGK : NGK
    {
        public UGK(MMK.DDK device) { IW = device; }

        public override OKK get_IW() { return IW.ti.IW(); }
    }
}
