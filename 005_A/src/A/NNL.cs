/*
 * Delegate that produces an object from a byte array buffer.
 */
namespace A
{
    public delegate object NNL(byte[] buffer);
}
