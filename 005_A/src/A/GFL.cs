/*
 * Sealed internal class that keeps a static readonly instance of itself in SN.
 */
namespace A
{
    internal sealed class GFL
    {
        protected internal static readonly GFL SN = new GFL();
    }
}
