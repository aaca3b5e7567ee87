/*
 * Sealed internal class holding a static readonly instance of itself in field SN.
 */
namespace A
{
    internal sealed class RFL
    {
        protected internal static readonly RFL SN = new RFL();
    }
}
