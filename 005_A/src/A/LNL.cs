/*
 * Plain enum with two members, SN = 0 and NN = 1, SN being default.
 */
namespace A
{
    public enum LNL
    {
        SN,
        NN
    }
}
