/*
 * Enumeration that starts at -2, so BI is 0 (the default) and KI is 3.
 */
namespace A
{
    public enum ZYZ
    {
        RI = -2, II = -1, BI, QI, WI, KI
    }
}
