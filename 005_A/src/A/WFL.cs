/*
 * Sealed internal class keeping a static readonly instance of itself in field SN.
 */
namespace A
{
    internal sealed class WFL
    {
        protected internal static readonly WFL SN = new WFL();
    }
}
