/*
 * Holds nothing but one static readonly DFO field named II.
 */
namespace A {
internal sealed class DFO {
    protected internal static readonly DFO II;
}
}
