/*
 * Callback given a report buffer, a bit offset into it, a data item and that item's index.
 */
namespace HidSharp
{
    public delegate void OnHotPluggableReport(byte[] buffer, int bitOffset, DataItem dataItem, int indexOfDataItem);
}
