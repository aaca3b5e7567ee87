/*
 * Sealed internal class whose static readonly field SN holds an instance of itself.
 */
namespace A
{
    internal sealed class VFL
    {
        protected internal static readonly VFL SN = new VFL();
    }
}
