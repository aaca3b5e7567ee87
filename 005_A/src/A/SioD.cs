/*
 * Declares a callback given a buffer, a bit offset, an FIO item and its index.
 */
namespace A { 
	public delegate void SIO(byte[] buffer, int bitOffset, FIO dataItem, int indexOfDataItem);
}
