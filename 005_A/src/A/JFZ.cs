/*
 * Enumeration that starts at 1, with values 1–4, so default(JFZ), which is 0, matches no member.
 */
namespace A
{
    public enum JFZ
    {
        RI = 1, II, BI, QI
    }
}
