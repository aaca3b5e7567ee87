/*
 * Sealed internal class holding a static readonly instance of itself in field SN.
 */
namespace A
{
    internal sealed class YFL
    {
        protected internal static readonly YFL SN = new YFL();
    }
}
