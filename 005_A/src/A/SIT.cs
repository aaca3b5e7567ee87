/*
 * Sealed class whose single RI field is static, readonly and typed as SIT itself.
 */
namespace A
{
    internal sealed class SIT
    {
        protected internal static readonly SIT RI;
    }
}
