/*
 * Three-member enumeration with the implicit values 0, 1 and 2.
 */
namespace A
{
    public enum IMZ
    {
        RI, II, BI
    }
}
