/*
 * Sealed internal class whose internal static readonly field SN holds an instance of itself.
 */
namespace A
{
    internal sealed class IFL
    {
        internal static readonly IFL SN = new IFL();
    }
}
