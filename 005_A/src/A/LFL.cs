/*
 * Sealed internal class exposing a static readonly instance of itself through field SN.
 */
namespace A
{
    internal sealed class LFL
    {
        protected internal static readonly LFL SN = new LFL();
    }
}
