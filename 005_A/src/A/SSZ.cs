/*
 * Three-member enumeration with implicit values 0, 1 and 2.
 */
namespace A
{
    public enum SSZ
    {
        RI, II, BI
    }
}
