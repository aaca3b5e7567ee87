/*
 * Byte-backed enum with explicit values 0 to 10 that skip 6, so 6 has no name.
 */
namespace A
{
    public enum QKL : byte
    {
        SN = 0,
        NN = 1,
        KN = 2,
        XN = 3,
        JN = 4,
        QN = 5,
        AN = 7,
        CN = 8,
        ZN = 9,
        YN = 10
    }
}
