/*
 * A pair of delegates that convert raw data bytes to an object and back again.
 */
namespace HidSharp
{
    public delegate object DataBytesToObject(byte[] buffer);
    public delegate byte[] ObjectToDataBytes(object value);
}
