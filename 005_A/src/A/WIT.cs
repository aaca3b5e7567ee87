/*
 * Sealed class exposing a static readonly WIT in RI, which is effectively internal.
 */
namespace A
{
    internal sealed class WIT
    {
        protected internal static readonly WIT RI;
    }
}
