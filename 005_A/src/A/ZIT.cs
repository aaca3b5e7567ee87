/*
 * Sealed class with one static readonly self-typed field RI, which is effectively internal.
 */
namespace A
{
    internal sealed class ZIT
    {
        protected internal static readonly ZIT RI;
    }
}
