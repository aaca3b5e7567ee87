/*
 * Delegate that turns a byte array into an object, the reverse shape of MFZ.
 */
namespace A
{
    public delegate object VFZ(byte[] buffer);
}
