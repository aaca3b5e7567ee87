/*
 * Holds nothing but one static readonly CFO field named II.
 */
namespace A {
internal sealed class CFO {
    protected internal static readonly CFO II;
}
}
