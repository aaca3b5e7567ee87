/*
 * Byte-backed enum of twelve members numbered implicitly from SN = 0 to BN = 11.
 */
namespace A
{
    public enum MNL : byte
    {
        SN,
        NN,
        KN,
        XN,
        JN,
        QN,
        AN,
        CN,
        ZN,
        YN,
        FN,
        BN
    }
}
