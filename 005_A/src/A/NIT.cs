/*
 * Sealed internal class with one static readonly self-typed field RI; protected adds nothing,
 * since the class is sealed.
 */
namespace A
{
    internal sealed class NIT
    {
        protected internal static readonly NIT RI;
    }
}
