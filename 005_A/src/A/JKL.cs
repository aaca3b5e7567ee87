/*
 * Plain enum of two members, numbered implicitly as SN = 0 and NN = 1.
 */
namespace A
{
    public enum JKL
    {
        SN,
        NN
    }
}
