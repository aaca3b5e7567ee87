/*
 * Callback that receives a byte buffer, a bit offset, a WMZ item and that item's index, and
 * returns nothing.
 */
namespace A
{
    public delegate void KMZ(byte[] buffer, int bitOffset, WMZ dataItem, int indexOfDataItem);
}
