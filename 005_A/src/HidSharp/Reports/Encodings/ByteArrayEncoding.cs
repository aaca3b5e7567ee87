namespace HidSharp.Reports.Encodings
{
    /// <summary>
    /// Represents a callback for manually decoding a data value.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    public delegate object ByteArrayEncoding(byte[] buffer);
}
