/*
 * Byte-backed enum covering only values 8 to 12, so default value 0 has no name.
 */
namespace A
{
    public enum SYL : byte
    {
        SN = 8,
        NN = 9,
        KN = 10,
        XN = 11,
        JN = 12
    }
}
