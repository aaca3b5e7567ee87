/*
 * Plain enum of five members numbered implicitly from SN = 0 to JN = 4.
 */
namespace A
{
    public enum KXL
    {
        SN,
        NN,
        KN,
        XN,
        JN
    }
}
