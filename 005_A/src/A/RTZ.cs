/*
 * Three-member enumeration with values 0–2; RI is the default.
 */
namespace A
{
    public enum RTZ
    {
        RI, II, BI
    }
}
