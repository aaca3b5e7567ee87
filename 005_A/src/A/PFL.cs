/*
 * Sealed internal class keeping a static readonly instance of itself in field SN.
 */
using A;

namespace A
{
    internal sealed class PFL
    {
        protected internal static readonly PFL SN = new PFL();
    }
}
