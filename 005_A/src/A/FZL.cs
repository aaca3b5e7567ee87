/*
 * Callback signature taking a byte buffer, a bit offset, a YZL item and an index, returning
 * nothing.
 */
namespace A
{
    public delegate void FZL(byte[] buffer, int bitOffset, YZL dataItem, int indexOfDataItem);
}
