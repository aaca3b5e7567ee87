/*
 * Two-member enumeration with values 0 and 1; RI is the default.
 */
namespace A
{
    public enum RHZ
    {
        RI, II
    }
}
