/*
 * Delegate that converts an arbitrary object into a byte array.
 */
namespace A
{
    public delegate byte[] MFZ(object value);
}
