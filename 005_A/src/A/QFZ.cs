/*
 * Byte-backed enumeration with the four values 0–3.
 */
namespace A
{
    public enum QFZ : byte
    {
        RI, II, BI, QI
    }
}
