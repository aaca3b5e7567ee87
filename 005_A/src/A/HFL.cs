/*
 * Sealed internal class whose static readonly field SN holds an instance created at type
 * initialisation.
 */
namespace A
{
    internal sealed class HFL
    {
        protected internal static readonly HFL SN = new HFL();
    }
}
