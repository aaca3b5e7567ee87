/*
 * Byte-backed enum of four members numbered implicitly from SN = 0 to XN = 3.
 */
namespace A
{
    public enum QSL : byte
    {
        SN,
        NN,
        KN,
        XN
    }
}
