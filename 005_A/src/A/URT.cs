/*
 * Two-valued enumeration used as the first argument of the NRT delegate.
 */
namespace A
{
    public enum URT
    {
        RI,
        II
    }
}
