/*
 * Two-member enumeration in which RI is 0, which is also its default value.
 */
namespace A
{
    public enum JEZ
    {
        RI, II
    }
}
