/*
 * Delegate that takes a PME and returns a bool, so it can serve as a predicate.
 */
namespace A
{
    public delegate bool GXL(PME device);
}
