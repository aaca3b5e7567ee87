/*
 * Predicate delegate that takes a DPZ and returns a bool verdict.
 */
namespace A
{
    public delegate bool FSZ(DPZ device);
}
