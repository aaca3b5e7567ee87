/*
 * Byte-backed enum of seven members numbered implicitly from SN = 0 to AN = 6.
 */
namespace A
{
    public enum PHE : byte
    {
        SN,
        NN,
        KN,
        XN,
        JN,
        QN,
        AN
    }
}
