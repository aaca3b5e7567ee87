/*
 * Sealed internal class whose internal static readonly field SN holds an instance of itself.
 */
namespace A
{
    internal sealed class OFL
    {
        internal static readonly OFL SN = new OFL();
    }
}
