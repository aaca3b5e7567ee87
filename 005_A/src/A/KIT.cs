/*
 * Sealed class, so its protected internal RI field behaves as internal because no subclass can
 * exist.
 */
namespace A
{
    internal sealed class KIT
    {
        protected internal static readonly KIT RI;
    }
}
