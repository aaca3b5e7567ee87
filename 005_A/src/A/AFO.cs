/*
 * Holds nothing but one static readonly AFO field named II.
 */
namespace A {
internal sealed class AFO {
    internal static readonly AFO II;
}
}
