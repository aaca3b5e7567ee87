/*
 * Sealed internal class holding a static readonly instance of itself in field SN.
 */
namespace A
{
    internal sealed class MFL
    {
        protected internal static readonly MFL SN = new MFL();
    }
}
