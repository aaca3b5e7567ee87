/*
 * Plain enum of two members, SN = 0 and NN = 1, SN being default.
 */
using System.Runtime.CompilerServices;

namespace A
{
    public enum OYL
    {
        SN,
        NN
    }
}
