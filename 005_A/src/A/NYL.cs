/*
 * Enum numbered from SN = 1 to QN = 6, so default value 0 has no name.
 */
namespace A
{
    public enum NYL
    {
        SN = 1,
        NN,
        KN,
        XN,
        JN,
        QN
    }
}
