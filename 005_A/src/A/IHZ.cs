/*
 * Byte-backed enumeration with values 0–5, then OI = 7, then NI, GI and XI as 8–10.
 */
namespace A
{
    public enum IHZ : byte
    {
        RI, II, BI, QI, WI, KI, OI = 7, NI, GI, XI
    }
}
