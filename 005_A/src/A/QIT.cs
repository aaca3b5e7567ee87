/*
 * Internal sealed class holding one static readonly instance of its own type in RI.
 */
namespace A
{
    internal sealed class QIT
    {
        internal static readonly QIT RI;
    }
}
