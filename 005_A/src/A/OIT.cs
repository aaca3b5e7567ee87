/*
 * Sealed class exposing one static readonly OIT in RI, which is effectively internal.
 */
namespace A
{
    internal sealed class OIT
    {
        protected internal static readonly OIT RI;
    }
}
