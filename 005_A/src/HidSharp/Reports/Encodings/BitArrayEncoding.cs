namespace HidSharp.Reports.Encodings
{
    /// <summary>
    /// Represents a callback for manually decoding a data value.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="bitOffset">The bit offset of the data item in the buffer.</param>
    /// <param name="dataItem">The <see cref="DataItem"/> containing the data. This is exposed
    /// so the encoding function can find the most appropriate encoding scheme for the data.</param>
    /// <param name="indexOfDataItem">The index in the decoded array of this DataItem.</param>
    public delegate void BitArrayEncoding(byte[] buffer, int bitOffset, DataItem dataItem, int indexOfDataItem);
}
