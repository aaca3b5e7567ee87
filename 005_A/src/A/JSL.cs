/*
 * Plain enum of three members, numbered implicitly 0 to 2, with SN as default.
 */
namespace A
{
    public enum JSL
    {
        SN,
        NN,
        KN
    }
}
