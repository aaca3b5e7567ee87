/*
 * Five-member enumeration with values 0 to 4; RI is the default.
 */
namespace A
{
    public enum VHZ
    {
        RI, II, BI, QI, WI
    }
}
