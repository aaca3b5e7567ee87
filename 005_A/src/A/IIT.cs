/*
 * Sealed internal class holding one static readonly instance of itself in RI.
 */
namespace A
{
    internal sealed class IIT
    {
        internal static readonly IIT RI;
    }
}
