/*
 * Sealed internal class exposing a static readonly instance of itself through field SN.
 */
namespace A
{
    internal sealed class UFL
    {
        protected internal static readonly UFL SN = new UFL();
    }
}
