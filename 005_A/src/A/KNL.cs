/*
 * Delegate that turns an object value into a byte array.
 */
namespace A
{
    public delegate byte[] KNL(object value);
}
