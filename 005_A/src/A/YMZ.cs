/*
 * Enumeration whose values start at 1 and run to 6, so zero matches no member.
 */
namespace A
{
    public enum YMZ
    {
        RI = 1, II, BI, QI, WI, KI
    }
}
