/*
 * Sealed internal class whose internal static readonly field SN holds an instance of itself.
 */
namespace A
{
    internal sealed class ZFL
    {
        internal static readonly ZFL SN = new ZFL();
    }
}
