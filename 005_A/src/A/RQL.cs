/*
 * Enum starting at SN = -2, so KN is 0 and default, and QN is 3.
 */
namespace A
{
    public enum RQL
    {
        SN = -2,
        NN = -1,
        KN,
        XN,
        JN,
        QN
    }
}
