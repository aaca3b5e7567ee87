/*
 * Plain enum of three members numbered implicitly 0 to 2, SN being default.
 */
namespace A
{
    public enum MXL
    {
        SN,
        NN,
        KN
    }
}
