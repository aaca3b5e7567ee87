namespace HidSharp
{
    /// <summary>
    /// Turns a value into bytes; paired with ValueDeserializer.
    /// </summary>
    public delegate byte[] ValueSerializer(object value);

    public delegate void DataValueCallback(DataValue dataValue);

#if FILE2_REPEAT // DeviceFilter stands in DeviceList.cs.
    public delegate bool DeviceFilter(Device device);
#endif

    /// <summary>
    /// Rebuilds a value from bytes produced by a ValueSerializer.
    /// </summary>
    public delegate object ValueDeserializer(byte[] buffer);
}
