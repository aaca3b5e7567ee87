/*
 * Sealed class whose protected internal static readonly RI field is effectively internal.
 */
namespace A
{
    internal sealed class TIT
    {
        protected internal static readonly TIT RI;
    }
}
