/*
 * Byte-backed enumeration with the seven consecutive values 0–6.
 */
namespace A
{
    public enum VJZ : byte
    {
        RI, II, BI, QI, WI, KI, OI
    }
}
