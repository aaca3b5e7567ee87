/*
 * Internal interface whose implementers provide a read-only DPZ through the II property.
 */
namespace A
{
    internal interface QTZ
    {
        DPZ II { get; }
    }
}
