/*
 * Internal sealed class exposing one static readonly UIT through RI.
 */
namespace A
{
    internal sealed class UIT
    {
        internal static readonly UIT RI;
    }
}
