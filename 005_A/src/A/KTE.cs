/*
 * Plain enum of three members numbered implicitly 0 to 2, SN being zero.
 */
namespace A
{
    public enum KTE
    {
        SN,
        NN,
        KN
    }
}
